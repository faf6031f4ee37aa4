/*
 * Drives the dialog shown before a level starts: it shows the level number, goals and boosters,
 * optionally swaps in a bonus-level character, and then hands over to the game screen. The
 * constructor sets up the scene from TierIdentity and LevelInfo, builds a Board to derive the
 * goals, and queues tutorials for free boosters whose tutorial is not yet shown. Back and Play
 * share a closed flag, so only the first click acts. Play runs a task that gets the game screen
 * from onPlay, flies the goal slots into it, waits for its initialization and hides the dialog.
 * Debug menu items overwrite the stored tier of the current level.
 */
using System;
using System.Collections.Generic;
using Yuzu;
using Match.Statistics;
using Match.ScreensAndDialogs.GameScreen;
using Match.Tutorial;

namespace Match.ScreensAndDialogs {
	using Button = Lime.Button;
	using Image = Lime.Image;
	using NumericExtensions = Lime.NumericExtensions;
	using SplinePoint = Lime.SplinePoint;
	using StringExtensions = Lime.StringExtensions;
	using Vector2 = Lime.Vector2;
	using Widget = Lime.Widget;

	public class StartLevelDialog : Dialog
	{
		/// <summary>
		/// Set to true by SetTierCheat; this class never reads it.
		/// </summary>
		public bool IsTierChangedByCheat;

		const string ScenePath = "Shell/StartLevelDialog";

		/// <summary>
		/// Static, so it counts constructions across all instances; the constructor increments it
		/// and nothing here resets it.
		/// </summary>
		public static int ShowPerSessionCounter { get; private set; }
		
		/// <summary>
		/// Pairs each scene path this dialog uses with a node of the type it is loaded as, for a
		/// caller to preload.
		/// </summary>
		public static IEnumerable<(string path, Lime.Node node)> GetScenesForCaching()
		{
			yield return (ScenePath, new Dialog.DialogFrame());
			yield return ("Shell/Chars/Char_Woody", new Lime.Frame());
		}
		
		/// <summary>
		/// Set by the first Back or Play click; later clicks are ignored, and the booster buttons
		/// get () =&gt; !closed as their enabled check.
		/// </summary>
		bool closed;
		readonly Action onCancel;
		readonly Func<GameScreen.GameScreen> onPlay;
		GameScreen.GameScreen gameScreen;
		List<BoardGoal> goals;
		Widget[] slots;
		bool isKB;
		TierIdentity tierIdentity;
		private WoodyTransitionType woodyTransition;

		public StartLevelDialog(Func<GameScreen.GameScreen> onPlay, Action onCancel, TierIdentity tierIdentity, LevelInfo info, Character? kbCharacter = null, Action<Widget> kbCharacterCreatedHandler = null) : base(ScenePath, "Show", Layer.Dialog)
		{
			this.tierIdentity = tierIdentity;
			this.onPlay = onPlay;
			this.onCancel = onCancel;
			ShowPerSessionCounter++;

			// Fall is the only value assigned in this class; SetupWoodyTransition rewrites trigger
			// keys only for Run.
			woodyTransition = WoodyTransitionType.Fall;
			if (info.IsHard) {
				Root.RunAnimation("HardLevel", "Difficulty");
			}
			var btnBack = Root["BtnBack"];
			btnBack.Clicked += BackButton_Clicked;
			var btnPlay = Root["BtnPlay"];
			btnPlay.Clicked += BtnPlay_Clicked;

			if (info.levelBoostersDisabled) {
				Root["Bonuses"].RunAnimation("LockedBoosts");
			}

			var levelIndex = tierIdentity.Index;
			var sublevelIndex = tierIdentity.Sublevel;
			var kbIndex = tierIdentity.KbIndex;
			var city = tierIdentity.City;
			// Shows 1-based numbers: Index 0 gives "Level 1", and with Sublevel 2 the text becomes
			// "Level 1-3".
			Root["LevelNum"].Text = StringExtensions.Localize("[]Level {0}", string.Format("{0}", levelIndex + 1));
			if (sublevelIndex != null) {
				Root["LevelNum"].Text = StringExtensions.Localize("[]Level {0}", string.Format("{0}-{1}", levelIndex + 1, sublevelIndex.Value + 1));
			}

			// A level counts as bonus when its city is a bonus city or it has a KbIndex; bonus
			// levels skip the goal flight and hide with "Hide".
			isKB = city.Meta().IsBonus;
			if (kbIndex != null) {
				isKB = true;

				// The character asset path is built from kbCharacter, falling back to Klare when
				// it is null.
				var newChar = (Widget)Lime.Node.CreateFromAssetBundle(string.Format("Shell/Chars/Char_{0}", kbCharacter ?? Character.Klare));
				Root["TitleGroupGroup"].Visible = false;
				Root["TitleBar"].Visible = false;
				Root["LevelNum"].Visible = false;

				// For Woody the default character stays. Otherwise the first child of CharRight
				// serves as a template: every other child is removed, and the new character takes
				// the template's position, pivot and a clone of its Trigger animator before the
				// template is hidden.
				if (kbCharacter != Character.Woody) {
					var charRight = Root["CharRight"];
					var template = (Widget)charRight.Nodes[0];
					charRight.Nodes.RemoveAll(n => n != template);
					charRight.Nodes.Add(newChar);
					newChar.Position = template.Position;
					newChar.Pivot = template.Pivot;
					newChar.Pivot = template.Pivot;
					newChar.Animators.Add(template.Animators["Trigger"].Clone());
					newChar.Visible = true;
					template.Visible = false;
					kbCharacterCreatedHandler.SafeInvoke(newChar);

					Root["DefaultChar"].Unlink();
					Root["KBChar"].Visible = true;

					newChar.RunAnimation("UI_Left01", "Cameras");
					newChar.DefaultAnimation.Run("Idle01");
				}
			}

			SetupGoalsAndBoostersPanels(city, info, new LevelIdentity(city, levelIndex, sublevelIndex, kbIndex));
			SetupWoodyTransition();

			OnOrientationChanged();
			Root["FB"].RunAnimation("PlayWithFriends");
			Root["BtnFB2"].Clicked = () => {
				The.SocialManager.ShowLoginOrStatusDialog("levelstart");
			};
			
			Root.ApplyAnimationImmediately(null);
		}
		
		void SetupGoalsAndBoostersPanels(City city, LevelInfo info, LevelIdentity levelIdentity)
		{
			// Every booster starts deselected; the tutorial step and the button setup at the end
			// of this method start from that state.
			foreach (var booster in Toolbox.GetEnumValues<BoosterType>()) {
				Boosters.SetSelected(booster, false);
			}

			var goalsRoot = Root["GoalsRoot"];
			// There are exactly three goal slots, named ToGameScreenPanel1 to ToGameScreenPanel3.
			slots = new Widget[3];
			for (var i = 0; i < slots.Length; i++) {
				slots[i] = goalsRoot["ToGameScreenPanel" + (i + 1)];
			}

			// The board is built from LevelInfo for the city's board version, and the callback
			// assigns levelIdentity to it before it is used for icons and goals.
			var board = info.GetBoard<Board>(Board.VersionFromCity(city), b => {
				b.levelIdentity = levelIdentity;
			});
			
			foreach (var hiddenObject in board.HiddenObjects) {
				hiddenObject.RefreshIcon(board);
			}
			city.SetupLegacyMatchAroundWidget(board, info, levelIdentity);
			if (!string.IsNullOrEmpty(info.Cornerstone) && board.NumCornerstones() > 0) {
				board.ReplaceCornerstoneTexture(city, info.Cornerstone);
			}
			board.SpawnMoreStones = info.stones;
			
			// Indexing slots[i] requires GetGoals to return no more than three goals.
			goals = BoardGoal.GetGoals(info, 3, board);
			for (var i = 0; i < goals.Count; i++) {
				var goal = goals[i];
				BoardGoal.SetupGoalIcon(slots[i], goal, board);
				// Score goals show "1" rather than their target; other targets are localized with
				// N0 grouping, so 12000 becomes "12,000" in English.
				if (goal.Type == GoalType.Score) {
					slots[i]["GoalsText"].Text = "1";
				} else {
					slots[i]["GoalsText"].Text = NumericExtensions.Localize(goal.Target, "N0");
				}
				slots[i].RunAnimation("Show");
			}

			// The animation name uses the goal count minus one, so two goals run "Goals1".
			var ani = $"Goals{goals.Count - 1}";
			goalsRoot.RunAnimation(ani);

			// Each booster that is free at this level and whose tutorial has not been shown is
			// deselected and gets its tutorial queued. GetBoosterTutorial throws for any type
			// other than Energy, Lightning or Kites, so UnlockLevels must hold only those.
			foreach (var unlock in Boosters.UnlockLevels) {
				if (Boosters.IsFree(unlock.Key, levelIdentity)) {
					var tutorialType = GetBoosterTutorial(unlock.Key);
					if (tutorialType.IsShown()) continue;
					Boosters.SetSelected(unlock.Key, false);
					ShowTutorialForBooster(city, unlock.Key, tutorialType, GetBoosterTutorialText(tutorialType));
				}
			}
			
			Boosters.SetupButtons(Root, Boosters.GetUnlocked(city), true, () => !closed, levelIdentity);
		}

		private string GetBoosterTutorialText(TutorialType type)
		{
			switch (type) {
				case TutorialType.LightningBooster:
					return "[]Tap on the Disco ball booster to start a level with a Disco ball bonus.";
				case TutorialType.ComboBooster:
					return "[]Tap on the Combo booster to start a level with Jack-in-the-Box and Ball bonuses.";
				case TutorialType.KitesBooster:
					return "[]Tap the Double Rocket booster to double the rockets launched.";
				default:
					// Only the three booster tutorial types have text; any other type throws.
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		private TutorialType GetBoosterTutorial(BoosterType boosterType)
		{
			switch (boosterType) {
				case BoosterType.Energy:
					return TutorialType.ComboBooster;
				case BoosterType.Lightning:
					return TutorialType.LightningBooster;
				case BoosterType.Kites:
					return TutorialType.KitesBooster;
				default:
					throw new ArgumentOutOfRangeException(nameof(boosterType), boosterType, null);
			}
		}


		/// <summary>
		/// Finds the booster widget by its position in the city's unlocked list, so index 0 maps to
		/// "Bonus1".
		/// </summary>
		public void ShowTutorialForBooster(City city, BoosterType type, TutorialType tutorialType, string text) {
			var index = Boosters.GetUnlocked(city).IndexOf(type);
			var widget = Root[$"Bonus{index + 1}"];
			Root.Tasks.Add(SetupTutorialForBooster(widget, text, tutorialType));
		}

		/// <summary>
		/// Shows a tutorial that points at a booster and blocks until it is dismissed. Input is
		/// restricted to the booster widget, and the tutorial closes when the booster button is
		/// clicked: the local handler lifts the restriction, closes the dialog and unsubscribes
		/// itself, so later clicks act on the button alone.
		/// </summary>
		public IEnumerator<object> SetupTutorialForBooster(Widget widget, string text, TutorialType tutorialType) {
			// Waits until the root stops running its animation, so the tutorial appears after the
			// dialog has finished showing.
			while(Root.IsRunning)
				yield return null;

			var data = new Match.Tutorial.TutorialData {
				IsCentered = false,
				Position = TutorialData.PositionMode.Automatic,
				Accent = Accent.HeavyFade,
				Highlight = Highlight.FingerSingleTap,
				Text = text,
				HideCloseButton = true,
				HideGotItButton = true,
				HighlightPositionFunc = () => widget.CalcCenterInSpaceOf(this.Root),
				BubbleWidgetOffsetFunc = w => w.CalcAABBInSpaceOf(Root).Height * Vector2.Up * 0.3f,
				PopupWidget = widget
			};

			var dialog = NewTutorialDialog(data);
			var btn = widget.TryFind<Button>("BtnBonus");
			widget.Input.RestrictScope();
			dialog.Root["BtnXGroup"].Visible = false;
			btn.Clicked += ClearCallbackAndClose;
			while(!dialog.IsClosed)
				yield return null;
			
			// The tutorial is marked shown only after its dialog closes; if the task ends earlier,
			// it is offered again on a later dialog.
			tutorialType.SetAsShown();

			void ClearCallbackAndClose() {
				widget.Input.DerestrictScope();
				dialog.Close();
				((Widget) btn).Clicked -= ClearCallbackAndClose;
			}
		}

		/// <summary>
		/// Draws the current map snapshot into the placeholder image and reveals its group.
		/// </summary>
		public void AssignMapSnapshot()
		{
			Map.Map.Snapshot.ApplyOnImage(Root.Find<Image>("MapPieceRenderToTextureHere"));
			Root["MapPieceRenderToTextureHereGroup"].RunAnimation("Show");
		}

		void BackButton_Clicked()
		{
			if (!closed) {
				closed = true;
				onCancel.SafeInvoke();
				Close();
			}
		}

		void BtnPlay_Clicked()
		{
			if (!closed) {
				closed = true;
				CloseAndPlay();
			}
		}

		void CloseAndPlay()
		{
			Root.Tasks.Add(CloseAndPlayWhenGameScreenReady);
		}

		/// <summary>
		/// onPlay may return null; the dialog then only raises Closed and hides. With a screen on a
		/// non-bonus level, the transition type is passed on and the goal slots start flying before
		/// the wait for the screen's initialization.
		/// </summary>
		IEnumerator<object> CloseAndPlayWhenGameScreenReady()
		{
			gameScreen = onPlay();
			if (gameScreen != null) {
				if (!isKB) {
					gameScreen.WoodyTransition = woodyTransition;
					RunClosingAnimations();
				}
				yield return gameScreen.WaitForInitialization();
			}
			// Closed is raised before the hide animation starts.
			Closed?.Invoke();
			Hide(isKB ? "Hide" : "ToGameScreen");
		}

		Widget GetFlyingGoalDestination(BoardGoal goal)
		{
			// The goal at list position 0 maps to "Goals/Goal01/GoalTemplate" on the game screen.
			return gameScreen.Root[$"Goals/Goal0{goals.IndexOf(goal) + 1}/GoalTemplate"];
		}

		/// <summary>
		/// Each slot is moved into the world and its destination on the game screen is hidden. On
		/// every update the spline's Finish point and the last Scale key are re-aimed at the
		/// destination, so the flight follows it even if it moves. When Fly stops, the destination
		/// is shown and the slot is removed.
		/// </summary>
		void RunClosingAnimations()
		{
			var animatingSlotsCount = Math.Min(goals.Count, slots.Length);
			for (var i = 0; i < animatingSlotsCount; i++) {
				var slot = slots[i];
				FetchFrameToGameScreen(slot);
				var destination = GetFlyingGoalDestination(goals[i]);
				destination.Visible = false;
				var spline = slot["Spline"];
				var endPoint = spline.Find<SplinePoint>("Finish");
				var flyingGoal = slot["Goal"];
				var scaleAnimator = flyingGoal.Animators["Scale"] as Lime.Animator<Vector2>;
				slot.Updating += (_) => {
					// SplinePoint positions are relative to the spline's size, hence the division.
					endPoint.Position = destination.CalcPositionInSpaceOf(spline) / spline.Size;
					scaleAnimator.Keys.Last().Value = destination.CalcTransitionToSpaceOf(flyingGoal.ParentWidget).ToTransform2().Scale;
					scaleAnimator.ResetCache();
				};
				slot.RunAnimation("Fly");
				slot.AnimationStopped += () => {
					destination.Visible = true;
					slot.Unlink();
				};
			}
		}

		/// <summary>
		/// Reparents a frame to The.World while keeping its on-screen place. World position and
		/// scale are captured first, and the Position and Scale animators are removed so they
		/// cannot overwrite the values, then the frame is moved and both values are reapplied.
		/// </summary>
		private void FetchFrameToGameScreen(Widget frame)
		{
			frame.Layer = (int)Layer.WoodyFlying;
			var globalPosition = frame.CalcPositionInSpaceOf(The.World);
			var globalScale = frame.CalcTransitionToSpaceOf(The.World).ToTransform2().Scale;
			frame.Animators.Remove(frame.Animators["Position"]);
			frame.Animators.Remove(frame.Animators["Scale"]);
			frame.Unlink();
			frame.PushToNode(The.World);
			frame.Position = globalPosition;
			frame.Scale = globalScale;
		}

		protected override bool HandleAndroidBackButton()
		{
			// In AndysRoom with fewer than two level records, Back is consumed and does nothing;
			// otherwise it acts like the Back button, and the press counts as handled either way.
			if (tierIdentity.City == City.AndysRoom && tierIdentity.City.Data(The.Progress).Levels.Count < 2) {
				return true;
			}
			BackButton_Clicked();
			return true;
		}

		/// <summary>
		/// Adds a tier section only for non-bonus levels, marking the current tier; tier 3 is
		/// labelled "Tier 3 replay".
		/// </summary>
		public override void FillDebugMenuItems(RainbowDash.Menu menu)
		{
			base.FillDebugMenuItems(menu);			
			if (!tierIdentity.IsKbLevel) {
				var curTier = tierIdentity.Tier;
				var section = menu.Section("Set Current Tier");
				section.Item(curTier == 0 ? "Tier 1 (current)" : "Tier 1", () => SetTierCheat(0));
				section.Item(curTier == 1 ? "Tier 2 (current)" : "Tier 2", () => SetTierCheat(1));
				section.Item(curTier == 2 ? "Tier 3 (current)" : "Tier 3", () => SetTierCheat(2));
				section.Item(curTier == 3 ? "Tier 3 replay (current)" : "Tier 3 replay", () => SetTierCheat(3));
			}			
		}

		/// <summary>
		/// On an uncompleted level, tier 0 is ignored; any other tier pads city.Levels with empty
		/// LevelStats until the index exists (index 4 with two records adds three) before the tier
		/// is written.
		/// </summary>
		private void SetTierCheat(int newTier) {
			var city = tierIdentity.City.Data(The.Progress);
			var index = tierIdentity.Index;
			var sublevelIndex = tierIdentity.Sublevel;
			if (!city.IsLevelCompleted(index, sublevelIndex)) {
				if (newTier == 0) {
					return;
				}
				while (city.Levels.Count <= index) {
					city.Levels.Add(new LevelStats());
				}
			}
			city.GetLevel(index, sublevelIndex).tier = newTier;
			IsTierChangedByCheat = true;
		}

		/// <summary>
		/// Only Run has an animation: every "LevelGoals01" key of DefaultChar's Trigger animator
		/// becomes "LevelGoals02", and the cache is reset so the new keys are used. A missing
		/// character or animator, or an animator with no keys, leaves things unchanged.
		/// </summary>
		private void SetupWoodyTransition() {
			string animation;
			switch (woodyTransition) {
				case WoodyTransitionType.Fall:
					return;
				case WoodyTransitionType.Run:
					animation = "LevelGoals02";
					break;
				default:
					return;
			}
			var defaultChar = Root.TryFindNode("DefaultChar");
			if (defaultChar == null) return;
			var trigger = defaultChar.Animators["Trigger"] as Lime.Animator<string>;
			if (trigger != null) {
				if (trigger.ReadonlyKeys.Count > 0) {
					foreach (var key in trigger.Keys) {
						if (key.Value == "LevelGoals01") {
							key.Value = animation;
						}
					}
					trigger.ResetCache();
				}
			}
		}
	}
}
