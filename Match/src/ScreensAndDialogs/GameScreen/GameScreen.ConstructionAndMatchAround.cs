/*
 * Sets up the game screen for one run of levels and tunes each level's item mix and trash period
 * by how many times the player has already tried it. Match-around targets on the board get their
 * hit and removal effects here. Collected pieces usually fly to the MatchAround goal view. On
 * character levels, a Rex, Slinky or Woody/Bo Peep coroutine instead queues pickups from hit or
 * completed targets and plays them one at a time. Those coroutines hold targets back from removal
 * and remove each one only after its last queued pickup. Throughout, Bot.FrameSkipMode skips
 * animations and unlinks visuals at once, and a running Bot bypasses the character pickups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.Analytics;
using Match.Social;
using Match.Testing;
using Newtonsoft.Json;
using Yuzu;
using ItemKind = Match.ItemKind;

#pragma warning disable 0162

namespace Match.ScreensAndDialogs.GameScreen
{
	public partial class GameScreen : Dialog
	{
		public static GameScreen Instance { get; private set; }

		public readonly List<BoardGoal> Goals = new List<BoardGoal>();

		public City City
		{
			get { return city; }
			private set { city = value; }
		}

		public event Action BoardSwitched;

		public Frame CharRoot { get; }
		public Frame WoodyRoot { get; }
		public Viewport3D WoodyViewport { get; }
		public Model3D WoodyModel { get; }

		public bool IsInitialized { get; private set; }

		public Director Director { get; private set; }

		public bool UseRandomResources
		{
			// Returns the value of the forceCheatWinFastWithResources flag.
			get { return forceCheatWinFastWithResources; }
		}

		/// <summary>
		/// True while uiState holds a value, i.e. a booster is armed in the UI.
		/// </summary>
		public bool IsInBoosterActivatedState
		{
			get { return uiState.HasValue; }
		}

		private float BonusTime => The.Config.BonusTime;

		public Match.Analytics.Types.LevelPlaySummary LevelPlaySummary { get; set; }

		public Match.Analytics.Types.ComboSummary ComboSummary { get; set;  }

		public LevelPlaySessionData SessionData { get; set; } = new LevelPlaySessionData();

		State state = State.Idle;

		public int Tier { get; private set; } = -1;
		public LevelInfo Info {
			// The level being played is the entry at currentLevelInfoIndex, so levelInfos must
			// hold at least that many entries.
			get { return levelInfos[currentLevelInfoIndex]; }
		}

		public event System.EventHandler<LevelCompleteArgs> LevelCompleted;

		int[] matchedMarbles = new int[11];
		public int LastTimeFoundMovesCount { get; private set; }
		public int TurnsLeft {
			get
			{
				// Clamped at zero, so overshooting the limit never goes negative: a limit of 20
				// with 23 turns made gives 0.
				return Math.Max(turnLimit - board.TurnsMade, 0);
			}
		}

		public bool CanUseBoosters = true;

		int idleUpdatesBeforeTutorialCheck = -1;

		public PowerUpType? FreePowerUp { get; private set; }

		/// <summary>
		/// Stores every argument, resolves the character and Woody nodes from the scene, and then
		/// starts Init.
		/// </summary>
		public GameScreen(City city, LevelInfo[] levelInfos, int previousAttempts, bool hasntBeatenYet, string levelTitle, bool takeLifeOnExit, LevelIdentity levelIdentity, bool asDialog = false, bool rewardVideoWatched = false, bool dontCenterField = false, int tier = -1, int? kbRound = null, int turnLimitOverride = -1, bool isTestMode = false, KBCharsConfig kbCharsConfig = null, bool noCoinsReward = false)
			: base(ScenePath, null, asDialog ? Layer.Dialog : Layer.Screen)
		{
			IsInitialized = false;
			NoCoinsReward = noCoinsReward;
			this.dontCenterField = dontCenterField;
			this.city = city;
			this.levelInfos = levelInfos;
			// With the level helper disabled the attempt count is zeroed, which pins
			// AdjustDifficulty and AdjustTrashPeriod to the first entry of their weight tables.
			this.previousAttempts = The.Application.LevelHelperDisabled ? 0 : previousAttempts;
			this.hasntBeatenYet = hasntBeatenYet;
			this.takeLifeOnExit = takeLifeOnExit;
			this.levelIdentity = levelIdentity;
			this.rewardVideoWatched = rewardVideoWatched;
			this.levelTitle = levelTitle;
			this.kbRound = kbRound;
			this.turnLimitOverride = turnLimitOverride;
			this.isTestMode = isTestMode;
			Tier = tier;
			// Snapshot of the progress object at game start, kept apart from The.Progress.
			progressUsedOnGameStart = The.Progress;
			StartTime = DateTime.Now;
			CharRoot = Root.Find<Frame>("Char");
			WoodyRoot = CharRoot.Find<Frame>("Woody");
			WoodyViewport = WoodyRoot.Find<Viewport3D>("Woody");
			WoodyModel = WoodyRoot.Find<Model3D>("Model3D");
			// Init is started last, after every constructor argument has been stored and the node
			// lookups done.
			InitTask = Init(noCoinsReward, kbCharsConfig);
		}

		private void StartMusic()
		{
			if (Info.IsKbLevel)
				The.SoundManager.PlayMusic("Tutorial/INTRO_SO_KB", true, false, 1f);
			else
				The.SoundManager.PlayMusic("NormalM3", true, false, 1f);
		}

		public BoardGoal GetGoal(GoalType type)
		{
			return Goals.FirstOrDefault(g => g.Type == type);
		}

		protected override bool HandleAndroidBackButton()
		{
			// '&&' binds tighter than '||', so Back is swallowed either in Andy's room with fewer
			// than two levels recorded or during the tutorial. Otherwise Back toggles an open menu
			// or asks to exit. It always reports the button as handled.
			if (city == City.AndysRoom && city.Data(The.Progress).Levels.Count < 2 || IsTutorial())
				return true;
			if (inGameMenuControl.Opened)
				inGameMenuControl.ToggleMenu();
			else
				WantExit();
			return true;
		}

		readonly object loseKbTaskTag = new object();

		int currentResourceAmount = -1;
		int savedBoardTurnsMade = -1;

		Dictionary<int, int> lastCheerPlayed = new Dictionary<int, int>();
		object changeBoardOpacityTagObject = new object();
		object changeUIOpacityTagObject = new object();

		public bool IsTutorial()
		{
			return state == State.Tutorial;
		}

		private bool HaveNextLevel()
		{
			// True while a later level info exists; with three infos it is false at index 2.
			return currentLevelInfoIndex < levelInfos.Length - 1;
		}

		/// <summary>
		/// Builds a weighted item pool string. The first three item characters form the main group
		/// and the rest the other group. Each group is repeated by a weight chosen from the
		/// player's attempt count.
		/// </summary>
		private string AdjustDifficulty(string allowedItems)
		{
			// A null list yields an empty pool.
			if (allowedItems == null)
				return "";
			// Fewer than four items leave no other group, so the list is returned as is.
			if (allowedItems.Length < 4)
				return allowedItems;
			int[] mainWeights, otherWeights;
			// A city entry with OffsetOfDefault -1 supplies its own weights. A non-negative offset
			// shifts the default tables right by padding them with 1s. Any other negative offset
			// drops entries from the front.
			if (The.Config.BoardItemRatio.TryGetValue(city, out var ratio)) {
				if (ratio.OffsetOfDefault == -1) {
					mainWeights = ratio.MainItemWeights;
					otherWeights = ratio.OtherItemWeights;
				} else if (ratio.OffsetOfDefault >= 0) {
					// Example: offset 2 with default weights [3,2,1] gives [1,1,3,2,1], so the
					// first two attempts use weight 1.
					mainWeights = Enumerable.Repeat(1, ratio.OffsetOfDefault).Concat(The.Config.DefaultBoardItemRatio.MainItemWeights).ToArray();
					otherWeights = Enumerable.Repeat(1, ratio.OffsetOfDefault).Concat(The.Config.DefaultBoardItemRatio.OtherItemWeights).ToArray();
				} else {
					// The skip is capped to leave at least one entry. Offset -5 on a five-entry
					// table skips 4 and keeps only the last weight.
					var skip = Math.Min(-ratio.OffsetOfDefault, The.Config.DefaultBoardItemRatio.MainItemWeights.Length - 1);
					mainWeights = The.Config.DefaultBoardItemRatio.MainItemWeights.Skip(skip).ToArray();
					otherWeights = The.Config.DefaultBoardItemRatio.OtherItemWeights.Skip(skip).ToArray();
				}
			} else {
				mainWeights = The.Config.DefaultBoardItemRatio.MainItemWeights;
				otherWeights = The.Config.DefaultBoardItemRatio.OtherItemWeights;
			}
			// A leading '1' is rotated to the end, so "1234" becomes "2341" and item 1 is left out
			// of the main group.
			if (allowedItems.StartsWith("1"))
				allowedItems = allowedItems.Substring(1) + "1";
			// Example: "23456" splits into main "234" and other "56".
			var mainItems = allowedItems.Substring(0, 3);
			var otherItems = allowedItems.Substring(3, allowedItems.Length - 3);
			var goal1 = ItemKind.None;
			var goal2 = ItemKind.None;
			if (Info.MarbleKindGoal > 0 && Info.MarbleCountGoal > 0)
				goal1 = LevelInfo.TransformSavedItemKind(Info.MarbleKindGoal);
			if (Info.MarbleKindGoal2 > 0 && Info.MarbleCountGoal2 > 0)
				goal2 = LevelInfo.TransformSavedItemKind(Info.MarbleKindGoal2);
			// A resource goal counts as a goal on ItemMarble1. It takes the first goal slot if
			// free, else the second.
			if (Info.resource1Goal > 0) {
				if (goal1 == ItemKind.None)
					goal1 = ItemKind.ItemMarble1;
				else
					goal2 = ItemKind.ItemMarble1;
			}
			// When goal items are pulled out of the other group, they are swapped into the main
			// group. An equal number of leading main items, up to the main group's length, moves
			// to the other group.
			var goalItemsFromOther = ExtractGoalMarbles(ref otherItems, goal1, goal2);
			if (!string.IsNullOrEmpty(goalItemsFromOther)) {
				var goalItemsFromMain = ExtractGoalMarbles(ref mainItems, goal1, goal2);
				// Example: main "23" after extraction and goalItemsFromOther "5" give count 1. The
				// result is main = goalItemsFromMain + "3" + "5" and other = other + "2".
				var count = Math.Min(goalItemsFromOther.Length, mainItems.Length);
				var newMainItems = goalItemsFromMain + mainItems.Substring(count) + goalItemsFromOther.Substring(0, count);
				var newOtherItems = otherItems + mainItems.Substring(0, count) + goalItemsFromOther.Substring(count);
				mainItems = newMainItems;
				otherItems = newOtherItems;
			}
			// The attempt count picks the weight column, clamped to the last entry. A KB round
			// always uses column 0.
			var weightIndex = Math.Min(mainWeights.Length - 1, kbRound.HasValue ? 0 : previousAttempts);
			allowedItems = "";
			// Main "234" with weight 3 and other "56" with weight 1 give "234234234" + "56", so
			// each main item appears three times as often.
			for (int i = 0; i < mainWeights[weightIndex]; i++)
				allowedItems += mainItems;
			for (int i = 0; i < otherWeights[weightIndex]; i++)
				allowedItems += otherItems;
			return allowedItems;
		}

		/// <summary>
		/// Scales the trash period by a factor picked by the attempt count, with the same
		/// OffsetOfDefault rules as AdjustDifficulty.
		/// </summary>
		private int AdjustTrashPeriod(int trashPeriod)
		{
			float[] factors;
			if (The.Config.BoardTrashPeriodRatio.TryGetValue(city, out var ratio)) {
				if (ratio.OffsetOfDefault == -1) {
					factors = ratio.Factors;
				} else if (ratio.OffsetOfDefault >= 0) {
					factors = Enumerable.Repeat(1f, ratio.OffsetOfDefault).Concat(The.Config.DefaultBoardTrashPeriodRatio.Factors).ToArray();
				} else {
					var skip = Math.Min(-ratio.OffsetOfDefault, The.Config.DefaultBoardTrashPeriodRatio.Factors.Length - 1);
					factors = The.Config.DefaultBoardTrashPeriodRatio.Factors.Skip(skip).ToArray();
				}
			} else {
				factors = The.Config.DefaultBoardTrashPeriodRatio.Factors;
			}
			// Truncates toward zero: factor 1.5 on a period of 10 gives 15, and factor 0.75 on 10
			// gives 7.
			return (int)(factors[Math.Min(factors.Length - 1, kbRound.HasValue ? 0 : previousAttempts)] * trashPeriod);
		}

		private bool HasBonusHere(IntVector2 pos)
		{
			// Positions outside the board count as having no bonus.
			if (board.IsValidCell(pos)) {
				var cell = board.GetCell(pos);
				return cell.Item != null && cell.Item.IsBonusOrFlash;
			}
			return false;
		}

		private bool HasBonusNear(IntVector2 pos)
		{
			// Checks only the four orthogonal neighbours, not diagonals.
			return HasBonusHere(pos + IntVector2.Right) || HasBonusHere(pos + IntVector2.Left) || HasBonusHere(pos + IntVector2.Down) || HasBonusHere(pos + IntVector2.Up);
		}

		/// <summary>
		/// Wires the per-kind hit effects of a match-around by its Id. Kinds not listed get no hit
		/// handler here.
		/// </summary>
		void DefaultMatchAroundInit(MatchAround ma)
		{
			if (ma.Id.StartsWithSafe("Generic"))
			{
				var savedMA = ma;
				ma.OnHit += () => {
					// The widget index is the number of hits taken, HitCount minus HitRemains.
					var i = savedMA.HitCount - savedMA.HitRemains;
					var w = savedMA.Visual.TryFind<Widget>("Caps0" + i);
					if (w != null && !Bot.FrameSkipMode) {
						w.RunAnimation("Hit");
						StartFlyingCapsAnimation(w, () => { w.RunAnimation("Grab"); });
					}
				};
				//randomize "marbles"
				var colors = new List<string> { "Blue", "Green", "Orange", "LightGreen", "Pink", "Yellow" };
				// Each caps widget Caps01..CapsN gets a distinct colour, since the chosen colour
				// is removed from the list. With more than six caps the rest keep their default.
				for (int i = 1; i <= savedMA.HitCount; i++) {
					if (colors.Count <= 0)
						break;
					var w = savedMA.Visual.TryFind<Widget>("Caps0" + i);
					if (w != null) {
						// Drawing from the list only when more than one colour is left leaves the
						// last colour as the only choice.
						var cInd = colors.Count > 1 ? Mathf.RandomInt (colors.Count) : 0;
						w["Marble"].RunAnimation (colors [cInd]);
						w ["Marble_Shadow"].RunAnimation (colors [cInd]);
						colors.RemoveAt (cInd);

						w.Layer = 34;
					}
				}
			}
			else if (ma.Id == "SlinkyGrass") {
				// The top parts and the Item node are raised to layer 34.
				foreach (var n in ma.Visual.Nodes)
					if (n.Id.Contains ("(top)") || n.Id == "Item")
						n.Layer = 34;
			}
		else if (ma.Id == "Caps") {
				var savedMA = ma;
				ma.OnHit += () => {
					// The index is 3 minus the hits remaining, so this kind assumes three caps.
					var i = 3 - savedMA.HitRemains;
					var w = savedMA.Visual.TryFind<Widget>("Caps0" + i);
					if (w != null && !Bot.FrameSkipMode) {
						StartFlyingCapsAnimation(w);
						w.RunAnimation("Grab");
					}
				};
			}
		else if (ma.Id == "Drawings") {
				var savedMA = ma;
				ma.OnHit += () => {
					var i = 3 - savedMA.HitRemains;
					var w = savedMA.Visual.TryFind<Widget>("Image0" + i);
					if (w != null && !Bot.FrameSkipMode) {
						StartFlyingCapsAnimation(w);
					}
				};
			}
		else if (ma.Id == "HammWithMoney") {
				// Completion of this kind is handled in DefaultMatchAroundCompleted by resetting
				// the board scene instead of unlinking the visual.
				ma.DontAutoRemove = true;
				var savedMA = ma;
				ma.OnHit += () => {
					var i = 3 - savedMA.HitRemains;
					var w = savedMA.Visual.TryFind<Widget>("Bag" + i);
					if (w != null && !Bot.FrameSkipMode) {
						StartFlyingCapsAnimation(w);
						w.RunAnimation("Hit");
					}
				};
			}
		else if (ma.Id == "LGM_tied") {
				// Each tied target starts its loop at a random frame, and the loop length is
				// randomised.
				var g = ma.Visual?.TryFindNode("LGMGroup");
				if (g != null) {
					var m_i = g.Markers.FindIndex(m => m.Action == MarkerAction.Jump);
					if (m_i >= 0) {
						var m = g.Markers[m_i];
						// The first Jump marker's frame is scaled by 0.7 to 1.2. Frame 100 becomes
						// 70 to 120, truncated.
						m.Frame = (int) (m.Frame * Mathf.RandomFloat(0.7f, 1.2f));
						// The start frame falls before the scaled marker frame minus 10.
						g.AnimationFrame = Mathf.RandomInt(m.Frame - 10);
						g.IsRunning = true;
					}
				}
			}
		else if (ma.Id == "Puzzle") {
				var savedMA = ma;
				ma.OnHit += () => {
					// The index is 4 minus the hits remaining, so this kind assumes four puzzle
					// pieces.
					var i = 4 - savedMA.HitRemains;
					var w = savedMA.Visual.TryFind<Widget>("Puzzle_Piece_" + i);
					if (w != null && !Bot.FrameSkipMode) {
						StartFlyingCapsAnimation(w);
					}
				};
			}
		else if (ma.Id == "Lamp3" || ma.Id == "Lamp5") {
				var savedMA = ma;
				ma.OnHit += () => {
					// The lamp index is the number of hits taken. The lamp plays Hit, and its
					// flying anim starts when that animation stops.
					var i = savedMA.HitCount - savedMA.HitRemains;
					var w = savedMA.Visual.TryFind<Widget>("Lamp0" + i);
					if (w != null && !Bot.FrameSkipMode) {
						w.RunAnimation("Hit");
						StartFlyingCapsAnimation(w, () => { w.RunAnimation("Grab"); });
					}
				};
			}
		else if (ma.Id == "SpaceStone") {
				// Nodes whose Id starts with "Item" are raised to layer 34.
				foreach (var n in ma.Visual.Nodes)
					if (n.Id.StartsWith ("Item"))
						n.Layer = 34;
				var savedMA = ma;
				ma.OnHit += () => {
					var i = savedMA.HitCount - savedMA.HitRemains;
					var w = savedMA.Visual.TryFind<Widget>("Item0" + i);
					if (w != null && !Bot.FrameSkipMode) {
						w.RunAnimation("Hit");
						StartFlyingCapsAnimation(w, () => { w.RunAnimation("Grab"); });
					}
				};
			}
		}

		/// <summary>
		/// Listed kinds play Remove and unlink when it stops. HammWithMoney resets the board scene.
		/// Any other kind flies its visual to the MatchAround goal, or unlinks it at once under
		/// frame skip.
		/// </summary>
		void DefaultMatchAroundCompleted(MatchAround ma)
		{
			// Under frame skip the visual is unlinked at once, since Remove would not be played.
			if (ma.Id == "Caps" || ma.Id == "Drawings" || ma.Id.StartsWithSafe("Generic") || ma.Id == "Puzzle" || ma.Id == "Lamp3" || ma.Id == "Lamp5" || ma.Id == "SpaceStone")
			{
				if (!Bot.FrameSkipMode) {
					ma.Visual.RunAnimation("Remove");
					ma.Visual.AnimationStopped += ma.Visual.Unlink;
				} else {
					ma.Visual.Unlink();
				}
			}
			else if (ma.Id == "HammWithMoney")
			{
				// The HammWithMoney visual stays; only a board scene reset task is queued.
				board.tasks.Add(ResetBoardSceneTask());
			}
			else if (!Bot.FrameSkipMode)
			{
				var visual = ma.Visual;
				var from = visual.Position;
				// Requires a MatchAround goal to exist, since First throws when none matches.
				var to = Goals.First(g => g.Type == GoalType.MatchAround).View;

				// A RemoveItem marker on the visual means only its Item child flies. The flight
				// starts from the item's position in the board container.
				var removeItemOnlyMode = visual.Markers.TryFind("RemoveItem", out _);
				if (removeItemOnlyMode)
					from = visual["Item"].CalcPositionInSpaceOf(boardContainer);

				// The anim clone is hidden and its MarbleGroup emptied so that FlyMatchAroundTask
				// can insert the visual.
				var anim = flyingMatchAroundProto.Clone<Widget>();
				anim.Id = GoalType.MatchAround.ToString();
				anim.Visible = false;
				flyingAnimsContainer.AddNode(anim);
				PrepareFlyingSpline(anim, from, to);
				anim["MarbleGroup"].Nodes.Clear();

				Root.Tasks.Add(FlyMatchAroundTask(visual, anim, Info, removeItemOnlyMode));

				dontChangeLongboardAreaTimer = 2;
			}
			else
			{
				ma.Visual.Unlink();
			}
		}

		/// <summary>
		/// After a short pause the match-around's item runs (a lone target) or jumps away, and
		/// the match-around takes its final hit and is removed.
		/// </summary>
		IEnumerator<object> RunAwayMatchAroundTask(MatchAround ma)
		{
			yield return 0.6f;
			ma.Visual["Item"].Layer = 43;
			if (board.MatchArounds.Count == 1) {
				yield return ma.Visual.RunAnimation("Run");
			} else {
				yield return ma.Visual.RunAnimation("Jump");
			}
			board.DisableParallelMovesInThisAreaOnly = true;
			// DontAutoRemove is cleared just before the final Hit, so this hit can complete and
			// remove the target.
			ma.DontAutoRemove = false;
			ma.Hit(board, new DamageReason("Renrolin", null), false);
			yield return ma.Visual.RunAnimationAndDie("Remove");
		}

		/// <summary>
		/// Waits until the visual may fly and reparents it into the flying anim's MarbleGroup. It
		/// then plays the flight and disposes the anim when done.
		/// </summary>
		static IEnumerator<object> FlyMatchAroundTask(Widget visual, Widget anim, LevelInfo info, bool removeItemOnlyMode)
		{
			if (removeItemOnlyMode)
			{
				// In item-only mode the task waits for the RemoveItem marker. The rest of the
				// visual unlinks itself when its animation stops, and only Item flies.
				yield return Toolbox.WaitMarkerPass(visual, "RemoveItem");
				visual.AnimationStopped += visual.Unlink;
				visual = visual["Item"];
			}
			else
				yield return visual;

			// World scales are read before unlinking, because the visual's transform changes once
			// it leaves its parent.
			var vScale = visual.LocalToWorldTransform.ToTransform2().Scale;
			var aScale = anim.LocalToWorldTransform.ToTransform2().Scale;
			visual.Unlink();
			anim.Visible = true;
			// Local scale is the ratio of the two world scales, so the on-screen size is kept. A
			// visual at 1.2 inside an anim at 0.6 gets scale 2.
			visual.Scale = vScale / aScale;
			anim["MarbleGroup"].AddNode(visual);
			visual.CenterOnParent();

			if (!Bot.FrameSkipMode)
				anim.RunAnimation("Start");
			yield return anim;
			anim.UnlinkAndDispose();
		}

		/// <summary>
		/// Spawns one flying caps anim from widget w toward the MatchAround goal view.
		/// </summary>
		void StartFlyingCapsAnimation(Widget w, Action waitAnimationCallback = null)
		{
			var anim = flyingCapsProto.Clone<Widget>();
			anim.Id = GoalType.MatchAround.ToString();
			flyingAnimsContainer.AddNode(anim);
			// With a callback, the anim stays hidden until w's animation stops. The flight starts
			// from w's position at that moment, after the callback has run.
			if (waitAnimationCallback != null) {
				anim.Visible = false;
				w.AnimationStopped += () => {
					waitAnimationCallback?.Invoke();
					PrepareFlyingSpline(anim, w.CalcPositionInSpaceOf(flyingAnimsContainer), Goals.First(g => g.Type == GoalType.MatchAround).View);
					anim.Visible = true;
					anim.RunAnimation("Start");
				};
			} else {
				PrepareFlyingSpline(anim, w.CalcPositionInSpaceOf(flyingAnimsContainer), Goals.First(g => g.Type == GoalType.MatchAround).View);
				anim.RunAnimation("Start");
			}

			dontChangeLongboardAreaTimer = 2 * anim.AnimationSpeed;
		}

		readonly object woodyAnimationsTaskTag = new object();

		/// <summary>
		/// Andy's room Rex level: each completed target is queued, and Rex takes its item on the
		/// board before the target is hit and removed.
		/// </summary>
		IEnumerator<object> AndysRoom_RexKB3Task()
		{
			// Each queued job pairs a completed target with an invisible frame carrying the
			// MatchAround id. The frame stays in the flying-anim container until Rex's pickup
			// ends.
			var jobQueue = new Queue<Tuple<MatchAround, Frame>>();
			foreach (var ma in board.MatchArounds) {
				// While a Bot runs, targets remove themselves and no jobs are queued.
				ma.DontAutoRemove = !Bot.Running;
				ma.Completed += maaa => {
					if (!Bot.Running) {
						var placeholderFlyingAnim = new Frame {
							Id = GoalType.MatchAround.ToString(),
							Visible = false,
						};
						flyingAnimsContainer.AddNode(placeholderFlyingAnim);
						jobQueue.Enqueue(Tuple.Create(maaa, placeholderFlyingAnim));
					}
				};
			}
			var rex = LoadBoardPlaceholderCharacter("Char_Rex");
			var topRex = kbChars.Find(Character.Rex);
			var topRexVisible = true;
			// Rex is later mirrored with a negative X scale, which flips triangle winding, so face
			// culling is turned off for its meshes.
			foreach (var m in rex.DescendantsOf<Mesh3D>())
				m.CullMode = CullMode.None;
			for (; ; )
			{
				// Jobs are played one at a time. The top Rex is hidden only once, for the first of
				// a run of jobs.
				if (jobQueue.Count > 0 && !Bot.Running)
				{
					var job = jobQueue.Dequeue();
					var ma = job.Item1;
					if (topRexVisible) {
						topRex.Hide();
						topRexVisible = false;
					}
					var itemGfx = ma.Visual["Item"];
					rex.Position = itemGfx.CalcPositionInSpaceOf(boardPlaceholder);
					rex.Visible = true;
					rex.RunAnimation("Start");
					var container = rex["ItemContainer"];
					container.Nodes.Clear();
					// The item is moved into Rex's container only when the Take marker passes, so
					// it sits in place until the grab.
					yield return Toolbox.WaitMarkerPass(rex, "Take");
					itemGfx.Unlink();
					container.AddNode(itemGfx);
					itemGfx.CenterOnParent();
					yield return 0.5f;
					// The delayed Hit removes the target. The Remove animation's end unlinks both
					// the visual and the invisible frame.
					ma.DontAutoRemove = false;
					ma.Hit(board, new DamageReason("Samosbor"), false);
					ma.Visual.RunAnimation("Remove");
					ma.Visual.AnimationStopped += () => {
						ma.Visual.Unlink();
						job.Item2.Unlink();
					};
					yield return rex;
					rex.Visible = false;
					// Flipping the X scale after every pickup alternates Rex's facing.
					rex.Scale = rex.Scale * new Vector2(-1, 1);
				}
				else
				{
					// The top Rex is shown again only when the queue is empty.
					if (!topRexVisible) {
						yield return topRex.Show();
						topRexVisible = true;
					}
				}

				yield return null;
			}
		}

		/// <summary>
		/// Slinky collects the pieces of the match-arounds (numPieces each, named piecePrefix1,
		/// piecePrefix2, ...) as they are hit, one pickup per hit. The top Slinky is hidden while
		/// pickups are pending and shown again when none is left.
		/// </summary>
		IEnumerator<object> AndysRoom_SlinkyKB2Task(int numPieces, string piecePrefix)
		{
			// Completed targets must not remove themselves while their pieces are still
			// being collected; RemoveCollectedTargets removes them once every flying piece is gone.
			foreach (var ma in board.MatchArounds) {
				ma.DontAutoRemove = true;
			}
			var matchArounds = board.MatchArounds.ToArray();
			// Pieces are stored flat, with target i's piece j at index i*numPieces+j. With three
			// pieces, target 1's second piece is at index 4.
			var collectibles = new Tuple<Widget, int>[matchArounds.Length * numPieces];
			var fakeFlyingAnims = new List<Widget>[matchArounds.Length];
			for (int i = 0; i < matchArounds.Length; i++) {
				for (int j = 0; j < numPieces; j++) {
					// Piece j of a target is found by the prefix plus j+1, so the scene must name
					// pieces from 1.
					collectibles[i * numPieces + j] = Tuple.Create(matchArounds[i].Visual[piecePrefix + (j + 1)], i);
				}
				var ffa = new List<Widget>();
				fakeFlyingAnims[i] = ffa;
				// Each hit adds one invisible MatchAround frame to the target's list. The list
				// length is the number of pickups still pending, and the frames stay in the
				// flying-anim container until picked.
				matchArounds[i].OnHit += () => {
					if (Bot.Running) {
						return;
					}
					var anim = new Frame {
						Id = GoalType.MatchAround.ToString(),
						Visible = false,
					};
					flyingAnimsContainer.AddNode(anim);
					ffa.Add(anim);
				};
			}
			// RemoveCollectedTargets runs on every Root update.
			Root.Updating += RemoveCollectedTargets;
			var currentTarget = -1;
			var slinkySlot = kbChars.Find(Character.Slinky);
			var slotShown = true;
			var placeholder = LoadBoardPlaceholderCharacter("Char_Slinky");
			var character = placeholder["Char_Slinky"];
			((Frame)character).ClipByWidget = Root["ClipMaskBottom_KB"];
			for (; ; ) {
				// With no target it waits one frame and looks again; the slot is shown again
				// only once there is no target left.
				if (currentTarget < 0) {
					yield return null;
					currentTarget = FindTarget();
					if (!slotShown && currentTarget < 0) {
						yield return slinkySlot.Show();
						slotShown = true;
					}
					continue;
				}
				var collectible = collectibles[currentTarget].Item1;
				var matchAroundIndex = collectibles[currentTarget].Item2;
				if (slotShown) {
					slinkySlot.Hide();
					yield return 0.1f;
					slotShown = false;
				}
				// The piece's position is converted from its parent's space into the character's
				// parent space.
				character.Position = collectible.ParentWidget.CalcTransitionToSpaceOf(character.ParentWidget) * collectible.Position;
				placeholder.Visible = true;
				placeholder.RunAnimation("Grab");
				yield return Toolbox.WaitMarkerPass(placeholder, "Take");
				collectible.Visible = false;
				yield return placeholder;
				// Each pickup consumes one pending flying anim of its target in order, letting
				// RemoveCollectedTargets remove the target after the last one.
				fakeFlyingAnims[matchAroundIndex][0].Unlink();
				fakeFlyingAnims[matchAroundIndex].RemoveAt(0);
				placeholder.Visible = false;
				// A null entry marks the piece as collected, so FindTarget skips it.
				collectibles[currentTarget] = null;
				currentTarget = -1;
				yield return 0.1f;
			}

			// Removes a completed target once it has no pending pickups. The array entry is nulled
			// so it is handled only once.
			void RemoveCollectedTargets(float delta)
			{
				for (int i = 0; i < matchArounds.Length; i++) {
					if (matchArounds[i] != null && matchArounds[i].IsCompleted && fakeFlyingAnims[i].Count == 0) {
						var ma = matchArounds[i];
						matchArounds[i] = null;
						ma.DontAutoRemove = false;
						ma.Hit(board, new DamageReason("Renrolin", null), false);
						ma.Visual.RunAnimation("Remove");
						ma.Visual.AnimationStopped += ma.Visual.Unlink;
					}
				}
			}

			// Returns the first uncollected piece whose target has a pending pickup, or -1. Pieces
			// are therefore taken in array order.
			int FindTarget()
			{
				for (int i = 0; i < collectibles.Length; i++) {
					var arr = collectibles[i];
					if (arr != null && fakeFlyingAnims[arr.Item2].Count > 0) {
						return i;
					}
				}
				return -1;
			}
		}

		/// <summary>
		/// Andy's room drawings level: a hit makes Woody or Bo Peep play their board animation, one
		/// at a time.
		/// </summary>
		IEnumerator<object> AndysRoom_DrawingsKB4Task()
		{
			Goals.Find(g => g.Type == GoalType.MatchAround);
			var topChars = new[] { kbChars.Left, kbChars.Right };
			var chars = LoadIndependentBoardAniCharacters(new[] { "Char_Woody", "Char_BoPeep" });
			var needPlay = new bool[2];
			// The leftmost and rightmost target X positions split targets between the two
			// characters.
			var leftBorder = board.MatchArounds.Min(ma => ma.Position.X);
			var rightBorder = board.MatchArounds.Max(ma => ma.Position.X);
			foreach (var ma in board.MatchArounds) {
				var p = ma.Position.X;
				// A target goes to Woody (0) only if strictly closer to the left border. With
				// borders 2 and 8, X 5 ties and goes to Bo Peep (1).
				var charIdx = ((p - leftBorder).Abs() < (p - rightBorder).Abs()) ? 0 : 1;
				ma.OnHit += () => {
					needPlay[charIdx] = true;
				};
			}
			for (; ; )
			{
				int charIdx = -1;
				// The last set flag wins, so Bo Peep is played first when both are pending.
				for (int i = 0; i < needPlay.Length; i++)
					if (needPlay[i])
						charIdx = i;
				// Flags are booleans, so several hits during one playback lead to one more play,
				// not one per hit. lockWinningAnimations is held for the whole playback.
				if (charIdx >= 0) {
					lockWinningAnimations = true;
					yield return topChars[charIdx].Hide();
					var ani = chars[charIdx];
					ani.Visible = true;
					yield return ani.RunAnimation("Start");
					ani.Visible = false;
					yield return topChars[charIdx].Show();
					lockWinningAnimations = false;
					needPlay[charIdx] = false;
				} else
					yield return null;
			}
		}

		readonly object handleBoosterInfoTaskTag = new object();

		/// <summary>
		/// Bonnie's room Rex level: each hit queues its lamp, and Rex takes lamps one at a time. A
		/// target is removed after its last queued lamp is taken.
		/// </summary>
		IEnumerator<object> BonniesRoom_RexKB3Task()
		{
			var jobQueue = new Queue<Tuple<MatchAround, Frame, Widget>>();
			foreach (var ma in board.MatchArounds) {
				var savedMA = ma;
				savedMA.DontAutoRemove = !Bot.Running;
				// The hit lamp's index is the number of hits taken. The lamp plays Hit at once,
				// and the job keeps that lamp widget.
				savedMA.OnHit += () => {
					if (!Bot.Running) {
						var i = savedMA.HitCount - savedMA.HitRemains;
						var w = savedMA.Visual["Lamp0" + i];
						w.RunAnimation("Hit");
						var placeholderFlyingAnim = new Frame {
							Id = GoalType.MatchAround.ToString(),
							Visible = false,
						};
						flyingAnimsContainer.AddNode(placeholderFlyingAnim);
						jobQueue.Enqueue(Tuple.Create(savedMA, placeholderFlyingAnim, w));
					}
				};
			}
			var rex = LoadBoardPlaceholderCharacter("Char_Rex");
			var topRex = kbChars.Find(Character.Rex);
			var topRexVisible = true;
			foreach (var m in rex.DescendantsOf<Mesh3D>())
				m.CullMode = CullMode.None;
			// Rex speeds up by 0.1 per consecutive pickup, capped at 1.4: five queued lamps play
			// at 1.0, 1.1, 1.2, 1.3, 1.4.
			var speed = 1f;
			for (; ; )
			{
				if (jobQueue.Count > 0 && !Bot.Running)
				{
					var job = jobQueue.Dequeue();
					var ma = job.Item1;
					var fakeFlyingAnim = job.Item2;
					var itemGfx = job.Item3;
					if (topRexVisible) {
						topRex.Hide();
						topRexVisible = false;
					}
					// Rex is offset 40 along Vector2.Up from the lamp. The grabbed lamp is shifted
					// by the same 40 inside the container.
					rex.Position = itemGfx.CalcPositionInSpaceOf(boardPlaceholder) - Vector2.Up * 40;
					rex.Visible = true;
					rex.AnimationSpeed = speed;
					rex.RunAnimation("Start");
					var container = rex["ItemContainer"];
					container.Nodes.Clear();
					yield return Toolbox.WaitMarkerPass(rex, "Take");
					itemGfx.Unlink();
					container.AddNode(itemGfx);
					itemGfx.CenterOnParent();
					itemGfx.RunAnimation("Grab");
					itemGfx.Position += Vector2.Up * 40;
					yield return 0.1f;
					// A target is hit and removed only once it is completed and none of its lamps
					// is still queued, so its last pickup removes it.
					if (ma.IsCompleted && !jobQueue.Any(j => j.Item1 == ma)) {
						ma.DontAutoRemove = false;
						ma.Hit(board, new DamageReason("Samosbor"), false);
						ma.Visual.RunAnimationAndDie("Remove");
					}
					yield return rex;
					fakeFlyingAnim.Unlink();
					rex.Visible = false;
					rex.Scale = rex.Scale * new Vector2(-1, 1);
					speed = (speed + 0.1f).Min(1.4f);
				}
				else
				{
					if (!topRexVisible) {
						yield return topRex.Show();
						topRexVisible = true;
					}
					// An empty queue resets the speed for the next run.
					speed = 1;
				}

				yield return null;
			}
		}

		/// <summary>
		/// Lists this screen's scene path with a new DialogFrame for caching.
		/// </summary>
		public static IEnumerable<(string, Node)> GetScenesForCaching() =>
			new (string, Node)[]{
				(ScenePath, new DialogFrame()),
			};
	}
}
