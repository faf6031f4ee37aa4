using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs.SceneElements;
using Match.Testing;

namespace Match.ScreensAndDialogs.GameScreen
{
	public partial class GameScreen : Dialog
	{
		Widget flyingObjectsWidget;
		Widget soupMarbleProto;
		Widget friendsBar;
		LevelScenario levelScenario;
		string gameWasLastPlayed;
		bool isInGameMenuVisible;
		bool isBeingClosed;
		InputSuppressor inputSuppressor;
		Func<bool> bls;
		PowerUpButton clickedPowerUpButton;

		ComboCompleteSummary comboCompleteSummary = new ComboCompleteSummary();
		ComboCompleteSummary combo6CompleteSummary = new ComboCompleteSummary();
		ComboCompleteSummary combo7CompleteSummary = new ComboCompleteSummary();
		ComboCompleteSummary combo8CompleteSummary = new ComboCompleteSummary();
		ComboCompleteSummary comboBonusCascadesSummary = new ComboCompleteSummary();
		int comboBonusCascadesCount;
		int comboBonusCascadesScore;
		int comboCascadeBonusHOTMCells;
		int scoreAtLastCombo;
		int scoreMultiplierForEffects = 1;

		public readonly List<SceneElement> ControlElements = new List<SceneElement>();

		public BonusModel BonusModel { get; private set; }

		public event Action OnTurnStarted;
		public event Action OnTurnEnded;

		/// <summary>
		/// The whole load of the screen: LoadDialog builds the scene, the board and, through
		/// SetupControls, the goals and controls; IsInitialized is set at its end.
		/// </summary>
		IEnumerator<object> Init(bool noCoinsReward, KBCharsConfig kbCharsConfig)
		{
			BonusModel = new BonusModel(this);
			levelScenario = new LevelScenario(this);
			inputSuppressor = new InputSuppressor(Root);
			bls = IsLowMovesHighlighted;
			yield return LoadDialog(noCoinsReward, kbCharsConfig);
		}

		/// <summary>
		/// Runs for every board the screen plays (the first one and each one after a level
		/// transition): the goals, board callbacks and power-ups are set up again for it.
		/// </summary>
		IEnumerator<object> SetupControls()
		{
			// PostShowDialog hooks Update to the root; a later board must not hook it twice.
			Root.Updating -= Update;
			scoreMultiplierForEffects = Math.Max(Info.scoreMultiplier, 1);
			scoreAtLastCombo = 0;
			yield return PostShowDialog();
			// PostShowDialog sets the board callbacks it owns with "="; the screen's own handlers
			// are added after it.
			board.OnMulticombo += OnBoardMulticomboReached;
			board.OnMulticombo += RegisterComboForSummary;
			board.OnBonusSpawned += RegisterBonusCreated;
			board.OnEndTurn += RegisterTurn;
			board.OnEndTurn += UpdateTotalBoardSpaces;
			board.OnAllMovesFound += HandleReshuffle;
			board.OnStartExtraComboHighlight += OnBonusHighlighted;
			board.OnEraseComboHighlight += UnhighlightBonus;
			board.CornerstoneDropped += FlyCornerstoneToGoal;
			board.SuppressMatchTipsFunc = ShouldSuppressMatchTips;
			if (board.GetScoreFlyingTarget == null) {
				board.GetScoreFlyingTarget = GetScoreFlightTarget;
			}
			CenterCell.Update(board);
			flyingObjectsWidget = flyingAnimsContainer;
			soupMarbleProto = flyingMarbleProto;
			friendsBar = topPanelKB["Characters"];
			// The clicked button is remembered ahead of the click handler, so the board mode that
			// the handler starts knows which power-up it is for.
			powerUpsController.ButtonClicked = RememberClickedPowerUp + powerUpsController.ButtonClicked;
			if (soup == null && Root.TryFind<Widget>("Soup") != null) {
				soup = new Soup(Root["Soup"]);
			}
		}

		void RememberClickedPowerUp(object sender, PowerUpButton button)
		{
			clickedPowerUpButton = button;
		}

		/// <summary>
		/// Each finished turn reports its cascade length: it goes to the combo statistics and to
		/// the end-of-level summary of its length, with the score the turn brought. Cascades of
		/// the final bonus cascade are summed apart.
		/// </summary>
		void RegisterComboForSummary(int comboLength)
		{
			if (Bot.MadeTestTurn) {
				return;
			}
			int score = board.Score - scoreAtLastCombo;
			scoreAtLastCombo = board.Score;
			if (board.FinalCascadeActive) {
				comboBonusCascadesCount++;
				comboBonusCascadesScore += score;
				comboBonusCascadesSummary.Add(comboLength, score);
				comboCascadeBonusHOTMCells += board.EnumerateCells().Count(c => c.Item != null && c.Item.IsBonusOrFlash);
				return;
			}
			OnBoardCombo(comboLength);
			if (comboLength >= 8) {
				combo8CompleteSummary.Add(comboLength, score);
			} else if (comboLength == 7) {
				combo7CompleteSummary.Add(comboLength, score);
			} else if (comboLength == 6) {
				combo6CompleteSummary.Add(comboLength, score);
			} else {
				comboCompleteSummary.Add(comboLength, score);
			}
		}

		void HandleLevelComplete(object sender, LevelCompleteArgs e)
		{
			isBeingClosed = true;
			board.PowerUpMode = null;
			HideSelectedBoosterInfo();
			DisableFinalPowerUpHint();
			StopWoodyAnimations();
			inputSuppressor.Suppress = false;
			if (!Bot.MadeTestTurn) {
				ComboSummary.SaveToTsvFileAsync();
			}
		}

		/// <summary>
		/// The cheat bonus button: opens the cheats panel, where the bonus to put on a cell is chosen.
		/// </summary>
		void BtnBonusClick()
		{
			if (cheatsPanel == null) {
				return;
			}
			cheatsPanel.Visible = true;
			cheatsPanel.Opened = true;
		}

		/// <summary>
		/// A power-up that is applied to one tapped cell (shovel, waterfall).
		/// </summary>
		void StartPaintTileMode(Action<IntVector2> applied)
		{
			StartPowerUpMode(applied);
		}

		/// <summary>
		/// A power-up that blows up the cells around the tapped one (stripes, earthquake).
		/// </summary>
		void StartExplodeMode(Action<IntVector2> applied)
		{
			StartPowerUpMode(applied);
		}

		/// <summary>
		/// The wind: two cells are chosen and the claw swaps their items (board.HandleWindPowerup).
		/// </summary>
		void StartWindMode(Action<IntVector2> applied)
		{
			StartPowerUpMode(applied);
		}

		/// <summary>
		/// Puts the board into the clicked power-up's mode; the board applies the power-up on the
		/// next valid tap and then reports it through PowerUpActivated, where the power-up is
		/// charged. A second click on the same button switches the mode off.
		/// </summary>
		void StartPowerUpMode(Action<IntVector2> applied)
		{
			var button = clickedPowerUpButton;
			if (button == null) {
				return;
			}
			var type = button.PowerUp;
			if (!board.TogglePowerUpMode(type)) {
				powerUpsController.SetActivated(button);
				board.PowerUpActivated = null;
				HideSelectedBoosterInfo(type);
				return;
			}
			powerUpsController.SetActivated(button);
			board.PowerUpActivated = pos => {
				board.PowerUpActivated = null;
				if (state == State.Idle || state == State.TurnProcessing || state == State.Tutorial) {
					state = State.TurnProcessing;
				}
				powerUpsController.Deactivate();
				applied?.Invoke(pos);
			};
			ShowSelectedBoosterInfo(button);
		}

		/// <summary>
		/// Out of moves or time: offers more for coins (or a video). onOk gets the gain when the
		/// player takes it (and restarts the music), onLose runs when the player gives up. Coins
		/// spent count as the director's investments. The dialog plays its own music meanwhile,
		/// so the stopped music is not needed here.
		/// </summary>
		void ShowEndOfLimitsDialog(EndOfLimits.Type loseType, Action<int, bool> onOk, Action onLose, Tuple<string, Sound> stoppedMusic)
		{
			new EndOfLimits(city, loseType, (gain, isWoF) => {
				LevelPlaySummary.ExtraTurns += gain;
				onOk?.Invoke(gain, isWoF);
			}, UpdatePowerUp, onLose, endOfLimitsState, lifeTaken, powerUpsController.AvailablePowerUps, Director.RegisterInvestment, GetLimitsWidget(), levelIdentity);
		}

		/// <summary>
		/// The widget a collected marble of this kind flies to: the view of its goal, or the
		/// resource counter when the kind has no goal.
		/// </summary>
		Widget GetMarbleTarget(ItemKind kind)
		{
			var goal = Goals.FirstOrDefault(g => (g.IsResourceGoal || g.IsGenericMarbleGoal) && BoardGoal.GetGoalItemKind(g.Type) == kind);
			if (goal?.View != null) {
				return goal.View;
			}
			return resourceIcon ?? resourceRoot;
		}

		/// <summary>
		/// The ball under the board, where bonuses that leave the board are collected.
		/// </summary>
		Widget GetBonusLevelTarget()
		{
			return Root["BallBack"];
		}

		/// <summary>
		/// The scale a flying widget needs to keep the size it has on the (scaled) board.
		/// </summary>
		Vector2 ConfigureInstanceScale(float scale)
		{
			return boardPlaceholder.Scale * scale;
		}

		/// <summary>
		/// A matched marble sends a copy of itself to the widget that counts its kind.
		/// </summary>
		IEnumerator<object> DoMarblesMatchedEffect(Item marble)
		{
			if (marble.widget != null) {
				marble.widget.Components.GetOrAdd<MarbleAnimationComponent>().HasShownSpirit = true;
			}
			var target = GetMarbleTarget(marble.kind);
			if (Bot.FrameSkipMode || target == null || flyingMarbleProto == null) {
				yield break;
			}
			var anim = flyingMarbleProto.Clone<Widget>();
			flyingAnimsContainer.AddNode(anim);
			ITexture texture;
			Vector2 size;
			board.GetItemTextureAndSize(marble, out texture, out size, Board.MarbleTextureType.OnlyItem);
			var scale = PrepareFlyingSpline(anim, marble.position, target);
			var marbleWidget = anim.TryFind<Widget>("Marble");
			if (marbleWidget != null) {
				marbleWidget.Texture = texture;
				marbleWidget.Size = size * scale;
			}
			anim.Visible = true;
			anim.AnimationSpeed = FlyingAnimationSpeedFactor;
			anim.RunAnimation("Start");
			yield return anim;
			anim.UnlinkAndDispose();
		}

		/// <summary>
		/// For each goal of the finished level, the part of it that was reached (0..1).
		/// </summary>
		Dictionary<GoalType, float> GetGoalVisitationFactors(LevelCompleteSummary.GoalInfo[] goals)
		{
			var factors = new Dictionary<GoalType, float>();
			if (goals == null) {
				return factors;
			}
			foreach (var g in goals) {
				float factor = g.Target > 0 ? Mathf.Clamp((float)g.Collected / g.Target, 0f, 1f) : 1f;
				factors[g.Type] = factors.TryGetValue(g.Type, out var f) ? Math.Min(f, factor) : factor;
			}
			return factors;
		}

		/// <summary>
		/// A completed match-around that stays on the board (HammWithMoney): its scene plays its
		/// reset and the pieces come back for the next hits.
		/// </summary>
		IEnumerator<object> ResetBoardSceneTask()
		{
			foreach (var ma in board.MatchArounds.Where(m => m.IsCompleted && m.DontAutoRemove && m.Visual != null).ToList()) {
				if (!Bot.FrameSkipMode && ma.Visual.TryRunAnimation("Reset")) {
					yield return ma.Visual;
				}
				for (int i = 1; i <= ma.HitCount; i++) {
					var piece = ma.Visual.TryFind<Widget>("Bag" + i);
					if (piece != null) {
						piece.Visible = true;
						piece.TryRunAnimation("Idle");
					}
				}
			}
		}

		/// <summary>
		/// Grand Canyon and Planet Pizza level 4: the flying saucer flies over the board and takes
		/// the hidden object away; the copy then flies to the goal.
		/// </summary>
		IEnumerator<object> AnimateHiddenObjectFlyOverTask(HiddenObject ho, Widget flyAnim)
		{
			lockWinningAnimations = true;
			try {
				if (!Bot.FrameSkipMode) {
					var saucer = LoadIndependentBoardAniCharacter("Char_FlyingSaucer");
					saucer.Visible = true;
					var run = saucer.RunAnimation("Start");
					yield return Toolbox.WaitMarkerPass(saucer, "Take");
					ho.Visible = false;
					yield return run;
					saucer.Visible = false;
				} else {
					yield return 1f;
					ho.Visible = false;
				}
				yield return FlyHiddenObjectCopyToGoal(ho, flyAnim);
			} finally {
				lockWinningAnimations = false;
			}
		}

		/// <summary>
		/// Space Station KB 3: Mr. Potato Head takes the container off the board; his scene plays
		/// instead of the object's own flip, and the copy then flies to the goal.
		/// </summary>
		IEnumerator<object> SS_KB3_AnimateHiddenObjectFlyTask(HiddenObject ho, Widget flyAnim)
		{
			lockWinningAnimations = true;
			try {
				if (!Bot.FrameSkipMode) {
					var ani = LoadIndependentBoardAniCharacter("Char_MrPotatoHead");
					ani.Visible = true;
					var run = ani.RunAnimation("Start");
					yield return Toolbox.WaitMarkerPass(ani, "Take");
					ho.Visible = false;
					yield return run;
					ani.Visible = false;
				} else {
					ho.Visible = false;
				}
				yield return FlyHiddenObjectCopyToGoal(ho, flyAnim);
			} finally {
				lockWinningAnimations = false;
			}
		}

		IEnumerator<object> FlyHiddenObjectCopyToGoal(HiddenObject ho, Widget flyAnim)
		{
			var targetView = Goals.Find(g => g.Type == GoalType.HiddenObject)?.View;
			var hoVisual = ho.GetVisual(board);
			if (Bot.FrameSkipMode || targetView == null || hoVisual == null) {
				flyAnim.UnlinkAndDispose();
				yield break;
			}
			var hoPos = (Vector2)ho.Position * board.CellSize + (Vector2)ho.Rotation.Offset() * board.CellSize;
			var hoPosCenterRotated = hoPos + (Vector2)ho.Rotation.Rotate(ho.Size) * board.CellSize * 0.5f;
			var copy = hoVisual.Clone<Widget>();
			copy.Rotation = ho.Rotation.ToDegrees();
			var container = flyAnim["Container"];
			container.Nodes.Clear();
			container.AddNode(copy);
			container.Size = copy.Size;
			copy.CenterOnParent();
			flyAnim.Visible = true;
			flyAnim.RunAnimation("Start");
			PrepareFlyingSpline(flyAnim, hoPosCenterRotated, targetView);
			yield return flyAnim;
			flyAnim.UnlinkAndDispose();
		}

		/// <summary>
		/// Space Station KB 2: each time the drop goal gets a step, Zurgbot on the board plays
		/// its scene while the HUD character is hidden.
		/// </summary>
		IEnumerator<object> SS_KB2_Zurgbot_Task()
		{
			Widget ani = LoadIndependentBoardAniCharacter("Char_Zurgbot");
			KBCharSlot hudCharacter = kbChars?.Find(Character.Zurg);
			BoardGoal goal = Goals.Find(g => g.Type == GoalType.Drop && g.Target > 1) ?? Goals.Find(g => g.Type == GoalType.Drop);
			if (goal == null) {
				yield break;
			}
			int current = 0;
			while (true) {
				if (current < goal.GetCurrent(true, true)) {
					lockWinningAnimations = true;
					if (hudCharacter != null) {
						yield return hudCharacter.Hide();
					}
					ani.Visible = true;
					yield return ani.RunAnimation("Start");
					ani.Visible = false;
					if (hudCharacter != null) {
						yield return hudCharacter.Show();
					}
					lockWinningAnimations = false;
					current = goal.GetCurrent(true, true);
				}
				yield return null;
			}
		}

		/// <summary>
		/// What the game knows about the level while it plays.
		/// </summary>
		class LevelScenario
		{
			readonly GameScreen screen;

			public LevelScenario(GameScreen screen)
			{
				this.screen = screen;
			}

			public bool LevelFinished
			{
				get {
					var s = screen.state;
					return s == State.WonCascade || s == State.Won || s == State.AboutToLose || s == State.Lose || s == State.Aborted;
				}
			}
		}
	}
}
