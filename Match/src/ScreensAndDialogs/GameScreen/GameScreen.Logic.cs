/*
 * Finds a "final power-up" hint near the end of a turn-limited level, plays the fly-off animation
 * for a collected hidden object, and starts per-level story tasks that react to goal progress.
 * TryActivateFinalPowerUpHint calls CalcFinalPowerUp, which uses PickClosestToCenterCell or
 * PickSingleCell to choose a target cell. DisableFinalPowerUpHint undoes the hint and re-arms the
 * attempt for the next turn. CollectedHiddenObject breaks the object's cells and queues an
 * animation task on Root. InitStoryStuff adds coroutines that either subscribe to
 * OnCornerstoneDropped or poll goal counts, and they set lockWinningAnimations while their
 * animations play.
 */
using System.Collections.Generic;
using System;
using Lime;
using Match.Testing;
using Match.Tutorial;

namespace Match.ScreensAndDialogs.GameScreen
{
	public partial class GameScreen : Dialog
	{
		/// <summary>
		/// Per-turn guard: once set, TryActivateFinalPowerUpHint does nothing until
		/// DisableFinalPowerUpHint clears it.
		/// </summary>
		bool attemptedToActivateFinalPowerUpHintOnThisTurn;
		/// <summary>
		/// Non-null only while a hint with both a power-up type and a valid cell has been chosen.
		/// </summary>
		FinalPowerUpHintData activeFinalPowerUpHint;
		bool SS_KB2_BuzzGrabTaskLocked;
		/// <summary>
		/// Story tasks add handlers here. Each handler receives the dropped capsule widget and the
		/// animation it flies with.
		/// </summary>
		Action<Widget, Widget> OnCornerstoneDropped;
		float boardIdleTimer;
		float boardInterruptedTimer;
		WoodyState currentWoodyState;
		Claw[] claws;
		/// <summary>
		/// Story tasks keep this true while their animations are pending or playing, and reset it
		/// when the last one finishes.
		/// </summary>
		bool lockWinningAnimations;
		const string ScenePath = "Shell/GameScreenRE3";
		City city;
		Frame boardContainer;
		public PlayBoard board;
		int clearTilesGoal;
		int armourHits;
		int deliverStoneGoal;
		int eggsGoal;
		int galantineHits;
		int clearWallsGoal;
		int fillWithButterGoal;
		int walkersGoal;
		bool hasTimeLimit;
		bool forceCheatWin;
		bool forceCheatWinFast;
		bool forceCheatWinFastWithResources;
		bool forceCheatLose;
		LevelInfo[] levelInfos;
		Widget topPanelNormal;
		Widget topPanelKB;
		Widget topPanel;
		Widget limitsText;
		readonly DateTime StartTime;
		public float timeLimit;
		float gameClockElapsedTime;
		float elapsedTime;
		float tileLeftForStatistics;
		int extraTime;
		float visibleTimeLimit;
		Scoremeter scoremeter;
		BoEverestHud specialEventHud;
		int finishTurns;
		int finishTurnsInitial;
		bool displayFinishTurns;
		int displayScore;
		float displayScoreUpdateTimer;
		public int previousAttempts;
		bool hasntBeatenYet;
		int turnLimit;
		Widget goalsAndLimits;
		InGameTutorial inGameTutorial;
		bool takeLifeOnExit;
		bool lifeTaken;
		float shakeTimer;
		float shakeAmplitude;
		float shakeOfstLeft;
		float shakeOfsRight;
		bool shakeOfsResetLeft;
		bool isLosingSuppressed;
		CheatsPanel cheatsPanel;
		Soup soup;
		bool isTutorialChecked;
		Widget activeExtraComboHighlight;
		bool suppressMatchTips;
		Widget cheerMessageTemplateAliens;
		Widget cheerMessageTemplateWoody;
		Widget pausable;
		public readonly IEnumerator<object> InitTask;
		TimeFrozenType timeFrozen;
		public LevelIdentity levelIdentity;
		bool isStuck;
		bool mustAbort;
		int numShuffles;
		float targetShakeAmplitude;
		bool losingBecauseOfTimeBombs;
		bool isLosing;
		bool isBoardHidden;
		float blockVoiceTimer;
		bool inExitConfirmation;
		bool rewardVideoWatched;
		bool levelPlaySummaryCollected;
		BeforePowerUpInfoOpeningUiState? uiState;
		InGameMenuControl inGameMenuControl;
		readonly GameProgress progressUsedOnGameStart;
		int currentLevelInfoIndex;
		EndOfLimits.State endOfLimitsState;
		public bool HasSaltOnStart;
		public int? kbRound;
		DirectorChartImage directorChartImage;
		bool isFinalBonusSpawningEnabled;
		public readonly bool NoCoinsReward;
		bool isTestMode;
		Widget boardPlaceholder;
		Widget boosterSelectInfo;
		/// <summary>
		/// Set to DelayLongboardOnCollect when a hidden object is collected through the default
		/// animation path.
		/// </summary>
		float dontChangeLongboardAreaTimer;
		const float DelayLongboardOnCollect = 2f;
		public bool SpawnSoupDrops;
		public WoodyTransitionType WoodyTransition;
		KBChars kbChars;
		Widget resourceRoot;
		Widget resourceIcon;
		Widget resourceAmountAni;
		Widget resourceAmountText;
		Widget flyingAnimsContainer;
		Widget flyingTimeProto;
		Widget flyingMatchAroundProto;
		Widget flyingCornerstoneProto;
		Widget flyingMarbleProto;
		Widget flyingEggProto;
		Widget flyingWalkerProto;
		Widget flyingCapsProto;
		Widget flyingScoreGoal;
		int[,] stonesWayToDropMap;
		int worstStoneSpawnPointPathLength;
		int numSpawningSoupDrops;
		bool receiveOrientationEvents;
		int findHiddenObjectsGoal;
		public BoardGoal scoreGoal;
		bool dontCenterField;
		Widget flyingHiddenObjectProto;
		Widget turnToBonusFx;
		readonly string levelTitle;
		public PowerUpsController powerUpsController;
		readonly int turnLimitOverride;
		int turnsMadeOnPrevBoard;
		bool lifeLoosingLockedByProgress;

		/// <summary>
		/// Runs the calculation at most once per turn. The controller and the hint are updated only
		/// when both outputs are valid, because CalcFinalPowerUp can return Shovel with an invalid
		/// cell.
		/// </summary>
		private void TryActivateFinalPowerUpHint()
		{
			if (attemptedToActivateFinalPowerUpHintOnThisTurn) return;
			attemptedToActivateFinalPowerUpHintOnThisTurn = true;
			CalcFinalPowerUp(out var powerUp, out var cellPos);
			if (powerUp != null && cellPos != LogicBoard.InvalidCell) {
				powerUpsController.FinalPowerUp = powerUp;
				activeFinalPowerUpHint = new FinalPowerUpHintData() { Type = powerUp.Value, CellPos = cellPos };
			}
		}

		/// <summary>
		/// The flag is cleared even when no hint was active, so the next turn can try again.
		/// </summary>
		void DisableFinalPowerUpHint()
		{
			if (activeFinalPowerUpHint != null) {
				powerUpsController.FinalPowerUp = null;
				board.FinalPowerUpHighlightPos = LogicBoard.InvalidCell;
				activeFinalPowerUpHint = null;
			}
			attemptedToActivateFinalPowerUpHintOnThisTurn = false;
		}

		/// <summary>
		/// Both outputs start as "none". Every early return leaves them that way, so the caller
		/// sees no hint.
		/// </summary>
		void CalcFinalPowerUp(out PowerUpType? powerUp, out IntVector2 cellPos)
		{
			powerUp = null;
			cellPos = LogicBoard.InvalidCell;
			// With a free Shovel the turn checks are skipped. Otherwise the level needs a turn
			// limit, at least one turn left, and no more than the configured helper threshold; for
			// example, with a threshold of 3, TurnsLeft 2 passes and TurnsLeft 4 returns.
			if (!(FreePowerUp.HasValue && FreePowerUp.Value == PowerUpType.Shovel)) {
				if (turnLimit <= 0 || TurnsLeft > The.Config.MovesLeftForPowerUpHelper || TurnsLeft <= 0) return;
			}
			// On a longboard only the last active area qualifies.
			if (board.IsLongboard && board.CurrentLongboardAreaIndex < (board.LongboardActiveAreas.Count - 1)) return;
			BoardGoal unfinishedGoal = null;
			// Exactly one goal may be unfinished; a second one aborts the search.
			foreach (var g in Goals) {
				if (!g.IsCompleted) {
					if (unfinishedGoal != null) return;
					unfinishedGoal = g;
				}
			}
			if (unfinishedGoal == null) return;
			// Apart from Drop goals, the goal must be one unit short; for example, Target 10 with
			// Current 9 passes, Current 8 does not.
			if ((unfinishedGoal.Target - unfinishedGoal.Current()) != 1 && unfinishedGoal.Type != GoalType.Drop) return;
			var type = unfinishedGoal.Type;
			Walker walkerGoal = null;
			// Needs exactly one walker across all paths, with one step left and a clear path.
			if (type == GoalType.Walker) {
				foreach (var p in board.Paths) {
					if (p.Walkers == null) continue;
					foreach (var w in p.Walkers) {
						if (walkerGoal != null) return;
						walkerGoal = w;
					}
				}
				if (walkerGoal == null) return;
				if (walkerGoal.StepsLeft != 1 || !board.WalkerPathIsClear(walkerGoal)) return;
			}
			HiddenObject hiddenObject = null;
			// Needs exactly one uncollected hidden object; its cells are used below.
			if (type == GoalType.HiddenObject) {
				foreach (HiddenObject ho in board.HiddenObjects) {
					if (!ho.IsCollected) {
						if (hiddenObject != null) return;
						hiddenObject = ho;
					}
				}
				if (hiddenObject == null) return;
			}
			MatchAround matchAroundGoal = null;
			// Needs exactly one incomplete match-around with exactly one hit remaining.
			if (type == GoalType.MatchAround) {
				foreach (MatchAround ma in board.MatchArounds) {
					if (!ma.IsCompleted) {
						if (matchAroundGoal != null) return;
						matchAroundGoal = ma;
					}
				}
				if (matchAroundGoal == null) return;
				if (matchAroundGoal.HitRemains != 1) return;
			}

			// Only the Shovel is ever suggested. If it is unavailable, both outputs stay empty.
			if (powerUpsController.IsAvailable(PowerUpType.Shovel)) {
				powerUp = PowerUpType.Shovel;
				// For marble or resource goals, the target is the unblocked cell holding the
				// goal's item kind that lies nearest the field centre.
				if (unfinishedGoal.IsGenericMarbleGoal || unfinishedGoal.IsResourceGoal) {
					ItemKind itemKind = BoardGoal.GetGoalItemKind(type);
					cellPos = PickClosestToCenterCell(c => {
						return c.Item != null && c.blocked == CellBlocker.None && c.Item.kind == itemKind;
					});
				} else if (type == GoalType.Tile) {
					// There must be exactly one unblocked cell with armour 1. Any other armoured
					// cell, such as armour 2 or a blocked one, makes failFunc cancel the pick.
					cellPos = PickSingleCell(c => {
						return c.armour == 1 && c.blocked == CellBlocker.None;
					}, c => {
						return c.armour > 0;
					});
				} else if (type == GoalType.Sand) {
					cellPos = PickClosestToCenterCell(c => {
						return c.blocked == CellBlocker.None && c.sand;
					});
				} else if (type == GoalType.HiddenObject) {
					// The cell must lie inside the hidden object and have armour 1 or sand. Any
					// other armoured cell of the object cancels the pick.
					cellPos = PickSingleCell(c => {
						return (c.armour == 1 || c.sand) && hiddenObject.Contains(c.Coordinate);
					}, c => {
						return c.armour > 0 && hiddenObject.Contains(c.Coordinate);
					});
				} else if (type == GoalType.Drop) {
					// Finds the single cornerstone at the bottom of its stack. The target is the
					// next cell along its fall direction, and only when no wall is in between, the
					// cell is not longboard-locked, it is a cornerstone target, and its blocker
					// can be removed.
					var pos = PickSingleCell(IsDropThatDoesNotSitsOnTopOfAnotherDrop);
					if (pos != LogicBoard.InvalidCell) {
						var d = board.GetCell(pos).FallDirection;
						if (!board.IsWallOnDirection(pos, d, LogicBoard.WallDetectionMode.All)) {
							var c = board.GetCellSafe(pos + d.ToIntVector());
							if (c != null && !c.isLockedByLongboard && c.cornerstoneTarget && CanKillBlockingCellByUFO(c)) {
								cellPos = c.Coordinate;
							}
						}
					}
				} else if (type == GoalType.Walker) {
					// The walker's first cell and the match-around's first cell are used directly;
					// their single-step conditions were checked above.
					cellPos = walkerGoal.GetCell(0);
				} else if (type == GoalType.MatchAround) {
					cellPos = matchAroundGoal.Cells[0];
				} else if (type == GoalType.Eggs) {
					// Exactly one galantine egg cell may exist on the board.
					cellPos = PickSingleCell(c => {
						return c.IsGalantineEgg;
					});
				} else if (type == GoalType.Trash) {
					cellPos = PickClosestToCenterCell(c => {
						return c.Item != null && c.Item.IsTrash;
					});
				}
			}
		}

		/// <summary>
		/// Looks at the neighbour along the fall direction. The method returns true when that
		/// neighbour is off the board, blocked, empty, or holds another kind of item, so in a stack
		/// of cornerstones only the lowest one qualifies.
		/// </summary>
		bool IsDropThatDoesNotSitsOnTopOfAnotherDrop(Cell cell)
		{
			if (cell.Item == null || cell.Item.kind != ItemKind.ItemCornerstoneKind)
				return false;
			var prevCell = board.GetCellSafe(cell.Coordinate + cell.FallDirection.ToIntVector());
			if (prevCell == null || prevCell.blocked != CellBlocker.None || prevCell.Item == null || prevCell.Item.kind != ItemKind.ItemCornerstoneKind) {
				// The 1st cornerstone in a row
				return true;
			}
			// Ignore following cornerstones
			return false;
		}

		/// <summary>
		/// True for an unblocked cell with an item, or for any ice, sticker, obstacle, galantine or
		/// galantine-egg cell.
		/// </summary>
		bool CanKillBlockingCellByUFO(Cell cell)
		{
			if (cell.Item != null && cell.blocked == CellBlocker.None) return true;
			if (cell.IsIce || cell.IsSticker || cell.IsObstacle || cell.IsGalantine || cell.IsGalantineEgg) return true;
			return false;
		}

		/// <summary>
		/// The centre is the mean of the cell centres of all cells that exist and are not
		/// longboard-locked. For example, centres (0,0) and (2,0) give (1,0). Distances are
		/// compared as squared lengths; the order does not change when the square root is skipped.
		/// </summary>
		IntVector2 PickClosestToCenterCell(Func<Cell, bool> checkFunc)
		{
			// First we calc the board center
			var center = Vector2.Zero;
			int count = 0;
			for (int x = 0; x < board.Width; x++) {
				for (int y = 0; y < board.Height; y++) {
					var cell = board.GetCell(x, y);
					if (cell != null && !cell.isLockedByLongboard) {
						center += board.CellCenter(x, y);
						count++;
					}
				}
			}
			// An empty or fully locked board has no centre, which avoids dividing by zero.
			if (count == 0) {
				return LogicBoard.InvalidCell;
			}
			center /= (float)count;
			// Counting from the center of the board field, the algorithm goes over all field cells 
			// to find the cell with a coordinate closest to the center
			var closestCell = LogicBoard.InvalidCell;
			var closestDist = 0f;
			for (int x = 0; x < board.Width; x++) {
				for (int y = 0; y < board.Height; y++) {
					var cell = board.GetCell(x, y);
					if (cell != null && !cell.isLockedByLongboard && checkFunc(cell)) {
						var dist = (board.CellCenter(x, y) - center).SqrLength;
						// The comparison is strict, so on a tie the first cell scanned wins (x
						// outer, y inner).
						if (closestCell == LogicBoard.InvalidCell || dist < closestDist) {
							closestCell = new IntVector2(x, y);
							closestDist = dist;
						}
					}
				}
			}
			return closestCell;
		}

		/// <summary>
		/// Returns a position only when exactly one cell satisfies checkFunc, that cell is not
		/// longboard-locked, and failFunc holds for none of the other cells. With no match the
		/// result stays invalid.
		/// </summary>
		IntVector2 PickSingleCell(Func<Cell, bool> checkFunc, Func<Cell, bool> failFunc = null)
		{
			IntVector2 foundPos = LogicBoard.InvalidCell;
			for (int x = 0; x < board.Width; x++) {
				for (int y = 0; y < board.Height; y++) {
					var cell = board.GetCell(x, y);
					if (cell != null) {
						if (checkFunc(cell)) {
							// A second match, or a match on a locked cell, means no unique answer.
							if (foundPos != LogicBoard.InvalidCell || cell.isLockedByLongboard) return LogicBoard.InvalidCell;
							foundPos = new IntVector2(x, y);
						} else if (failFunc != null && failFunc(cell)) {
							return LogicBoard.InvalidCell;
						}
					}
				}
			}
			return foundPos;
		}

		/// <summary>
		/// The fly animation is cloned hidden and added to the container before any branch, so
		/// every branch owns it and must show or dispose it.
		/// </summary>
		void CollectedHiddenObject(HiddenObject ho)
		{
			var anim = flyingHiddenObjectProto.Clone<Widget>();
			anim.Id = GoalType.HiddenObject.ToString();
			anim.Visible = false;
			flyingAnimsContainer.AddNode(anim);
			// replace ShipPieces animation on Grand Canyon 4 with FlyingSaucer
			if ((city == Match.City.GrandCanyon && levelIdentity.KbIndex == 3) || city == Match.City.PlanetPizza && levelIdentity.KbIndex == 3) {
				// Special levels break the cells here with their own lock times and use their own
				// fly tasks. They return before the longboard delay below, so that delay applies
				// only to the default path.
				ExplodeHiddenObjectItems(ho, 2.9f);
				Root.Tasks.Add(AnimateHiddenObjectFlyOverTask(ho, anim));
				return;
			} else if (city == Match.City.SpaceStation && levelIdentity.KbIndex == 2) {
				// kb3 containter with Mr. Potatoe. Explode all items
				ExplodeHiddenObjectItems(ho, 666f);
				Root.Tasks.Add(SS_KB3_AnimateHiddenObjectFlyTask(ho, anim));
				return;
			}
			// In the default path the cells are broken inside AnimateHiddenObjectFlyTask, not
			// here.
			Root.Tasks.Add(AnimateHiddenObjectFlyTask(ho, anim));
			// block longboard panel update (hid stark explosion over action panel container part)
			dontChangeLongboardAreaTimer = DelayLongboardOnCollect;
		}

		/// <summary>
		/// Breaks every valid cell of the object and stops items above from falling in for
		/// lockTime.
		/// </summary>
		void ExplodeHiddenObjectItems(HiddenObject ho, float lockTime = 1f)
		{
			var damageReason = new DamageReason("AnimateHiddenObjectFlyTask");
			foreach (var cellPos in ho.Cells) { 
				if (board.IsValidCell(cellPos)) {
					var cell = board.GetCell(cellPos);
					var breakType = BreakType.Default;
					// Trash cells are broken with the Shovel break type instead of the default
					// one.
					if (cell.Item != null && cell.Item.IsTrash) {
						// shovel blocked by trash. KB fix.
						breakType = BreakType.Shovel;
					}
					cell.AutoBreak(0.01f, damageReason, breakType);
					// block items falling from upper cells during the FS flight
					cell.LockFromFalling(lockTime);
				}
			}
		}
		
		/// <summary>
		/// Breaks the object's cells with a 2 or 1 lock time, waits, hides the object, then builds
		/// a board animation and moves it into the flying widget that travels to the goal view.
		/// </summary>
		IEnumerator<object> AnimateHiddenObjectFlyTask(HiddenObject ho, Widget flyAnim)
		{
			var spaceThingAni = ho.Kind == "space_thing";
			ExplodeHiddenObjectItems(ho, spaceThingAni ? 2 : 1);
			yield return 1f;
			ho.Visible = false;

			if (!Bot.FrameSkipMode) {
				// Pixel position of the object's corner, plus half its rotated size for the
				// centre. For example, Position (2,3), a zero rotation offset, Size (2,1) and
				// CellSize 10 give a corner of (20,30) and a centre of (30,35).
				var hoPos = (Vector2)ho.Position * board.CellSize + (Vector2)ho.Rotation.Offset() * board.CellSize;
				var hoPosCenterRotated = hoPos + (Vector2)ho.Rotation.Rotate(ho.Size) * board.CellSize * 0.5f;

				Widget hoAni;
				if (spaceThingAni) {
					hoAni = ((Frame)board.BoardAnimsFrame)["HiddenObjectAni_KB03_SpaceStation"].Clone<Widget>();
					board.overlays.AddNode(hoAni);
					hoAni.Position = hoPosCenterRotated;
					var triggerBoardSize = (Vector2)ho.Size * board.CellSize;
					// Scales the animation so it covers the object's footprint on the board.
					hoAni.Scale *= triggerBoardSize / hoAni.Size;
					hoAni.RunAnimation("Start");
				} else {
					var template = ((Frame)board.BoardAnimsFrame)["HiddenObjectAniTemplate"].Clone<Widget>();
					var container = template["Container"];
					var highlight = template["Highlight"];
					Widget hoPrev = ho.GetVisual(board);
					// Without a visual there is nothing to fly, so the fly widget is disposed and
					// the task ends.
					if (hoPrev == null) {
						// unsupported case
						flyAnim.UnlinkAndDispose();
						yield break;
					}
					container.Nodes.Clear();
					highlight.Nodes.Clear();
					var hoBase = hoPrev.Clone<Widget>();
					hoBase.Rotation = ho.Rotation.ToDegrees();
					container.AddNode(hoBase);
					board.overlays.AddNode(template);
					template.Position = hoPosCenterRotated;
					highlight.Size = template.Size = (Vector2)ho.Size * board.CellSize;
					container.Size = hoBase.Size = template.Size;
					hoBase.CenterOnParent();
					container.CenterOnParent();
					highlight.CenterOnParent();
					// Only visuals with an animated texture get the flip. At the marker, the
					// texture switches to the animator's second key.
					if (hoBase.Animators.TryFind<ITexture>("Texture", out var textureAnimator)) {
						template.RunAnimation("Flip");
						var marker = template.Markers["FlipHere"];
						marker.CustomAction += () => hoBase.Texture = textureAnimator.ReadonlyKeys[1].Value;
					}
					hoAni = template;
				}
				yield return hoAni;
				// save scale
				var scale = hoAni.LocalToWorldTransform.ToTransform2().Scale;
				hoAni.Unlink();
				hoAni.Position = Vector2.Zero;
				var flyAnimContainer = flyAnim["Container"].AsWidget;
				flyAnimContainer.Nodes.Clear();
				flyAnimContainer.AddNode(hoAni);
				flyAnimContainer.Size = hoAni.Size;
				hoAni.Scale = scale;
				hoAni.CenterOnParent();
				// The goal or its view may be missing, in which case a null target is passed on.
				var goal = Goals.Find(g => g.Type == GoalType.HiddenObject);
				var targetView = goal?.View;
				flyAnim.Visible = true;
				flyAnim.RunAnimation("Start");
				PrepareFlyingSpline(flyAnim, hoPosCenterRotated, targetView);
				flyAnim.AnimationStopped += flyAnim.UnlinkAndDispose;
			} else {
				// In frame-skip mode no visuals are made; the clone is only disposed.
				flyAnim.UnlinkAndDispose();
			}
		}

		/// <summary>
		/// True only for the seven listed city and KbIndex pairs. KbIndex.Value throws if the index
		/// is null.
		/// </summary>
		bool WalkersAppearInKBChars()
		{
			if (!(city == Match.City.AndysRoom && levelIdentity.KbIndex.Value == 4) && 
				!(city == Match.City.PlanetPizza && levelIdentity.KbIndex.Value == 4) &&
				!(city == Match.City.PlanetPizza && levelIdentity.KbIndex.Value == 1) &&
				!(city == Match.City.BonniesRoom && levelIdentity.KbIndex.Value == 4) &&
				!(city == Match.City.BonniesRoom && levelIdentity.KbIndex.Value == 6) &&
				!(city == Match.City.AndysBackyard && levelIdentity.KbIndex.Value == 0) &&
				!(city == Match.City.AndysBackyard && levelIdentity.KbIndex.Value == 5)
				) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// The local IsKB returns false when levelIdentity or its KbIndex is null. More than one
		/// task can be started for a level.
		/// </summary>
		void InitStoryStuff()
		{
			bool IsKB(City city, int id)
			{
				return levelIdentity != null && levelIdentity.City == city && levelIdentity.KbIndex != null && levelIdentity.KbIndex.Value == id;
			};	

			if (IsKB(Match.City.PlanetPizza, 2) && kbChars != null) {
				// Advance(0) runs the task's first step at once, so its OnCornerstoneDropped
				// handler is in place before any drop happens.
				Root.Tasks.Add(PPKB3CharsTask()).Advance(0.0f);
			}
			if (IsKB(Match.City.BonniesRoom, 0) && kbChars != null) {
				Root.Tasks.Add(BRKB1AlienTask()).Advance(0.0f);
			}
			if (IsKB(Match.City.AndysRoom, 0)) {
				Root.Tasks.Add(ARKB1SoldiersTask());
			}
			if (IsKB(Match.City.GrandCanyon, 0)) {
				Root.Tasks.Add(GC_KB1_KB3_LGM_Task(GoalType.MatchAround));
			}
			if (IsKB(Match.City.GrandCanyon, 2)) {
				Root.Tasks.Add(GC_KB1_KB3_LGM_Task(GoalType.Drop));
			}
			if (IsKB(Match.City.GrandCanyon, 5)) {
				Root.Tasks.Add(GC_KB6_Buzz_Task());
			}
			if (IsKB(Match.City.BonniesRoom, 5)) {
				Root.Tasks.Add(BR_KB6_Peas_Task());
			}
			if (IsKB(Match.City.BonniesRoom, 1)) {
				Root.Tasks.Add(BR_KB2_Dolly_Task());
			}
			if (IsKB(Match.City.AndysBackyard, 1)) {
				Root.Tasks.Add(AB_KB2_Slinky_Task());
			}
			if (IsKB(Match.City.AndysBackyard, 2)) {
				// Clearing DoneAnimation keeps the character from being hidden once its animation
				// ends, as the existing comment below notes.
				var rex = kbChars.Find(Character.Rex);
				rex.RunAnimation("RexInSand");
				rex.DoneAnimation = null;
				Root.Tasks.Add(AB_KB3_Jessie_Task());
			}
			if (IsKB(Match.City.AndysBackyard, 3)) {
				var rocky = kbChars.Find(Character.Rocky_Gibraltar);
				rocky.RunAnimation("RockyWithStone");
				rocky.DoneAnimation = null;
				Root.Tasks.Add(AB_KB4_Jessie_Task());
			}
			if (IsKB(Match.City.AndysBackyard, 4)) {
				Root.Tasks.Add(AB_KB5_Wheezy_Task());
			}
			if (IsKB(Match.City.SpaceStation, 0)) {
				Root.Tasks.Add(SS_KB1_Rocky_Task());
			}
			if (IsKB(Match.City.SpaceStation, 1)) {
				Root.Tasks.Add(SS_KB2_Buzz_Task());
				Root.Tasks.Add(SS_KB2_Zurgbot_Task());
			}
			if (IsKB(Match.City.SpaceStation, 4)) {
				// Do not hide Zurg anim. It is part of main anim.
				kbChars.Find(Character.Zurg).DoneAnimation = null;
			}
		}

		/// <summary>
		/// The handler counts each matching capsule at once but enqueues its character only when
		/// the fly animation stops. The loop plays one queued animation at a time and never ends.
		/// For example, two quick drops give a count of 2; the lock stays on after the first
		/// animation (count 1) and turns off after the second.
		/// </summary>
		IEnumerator<object> PPKB3CharsTask()
		{
			var pendingAnimations = new Queue<Character>();
			var charsAni = (Frame)Node.CreateFromAssetBundle("Game/Locations/02PlanetPizza/02PlanetPizzaKB03CharAni");
			((Widget)Root)["PPKB3CharsContainer"].AddNode(charsAni);
			charsAni.CenterOnParent();
			charsAni.ExpandToContainerWithAnchors();
			int playingAnimsCount = 0;
			OnCornerstoneDropped += (dropCapsule, flyAnim) => {
				Character? pendingAni = null;
				// Capsules with other Ids are ignored and do not touch the lock.
				if (dropCapsule.Id == "Box") {
					pendingAni = Character.Buzz;
				} else if (dropCapsule.Id == "Cup") {
					pendingAni = Character.Woody;
				}
				if (pendingAni != null) {
					playingAnimsCount++;
					lockWinningAnimations = true;
					flyAnim.AnimationStopped += () => {
						pendingAnimations.Enqueue(pendingAni.Value);
					};
				}
			};
			while (true) {
				if (pendingAnimations.Count > 0) {
					var anim = pendingAnimations.Dequeue();
					yield return kbChars.Find(anim).Hide();
					yield return charsAni.RunAnimation(anim.ToString() + "Ani");
					playingAnimsCount--;
					lockWinningAnimations = playingAnimsCount > 0;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Flags build up across drops, so the animation name depends on what has been collected so
		/// far. A "Dress" drop first gives "Dress", and a later "Wig" drop gives "Both".
		/// </summary>
		IEnumerator<object> BRKB1AlienTask()
		{
			var pendingAnimations = new Queue<string>();
			bool gotWig = false;
			bool gotDress = false;
			int playingAnimsCount = 0;
			OnCornerstoneDropped += (dropCapsule, flyAnim) => {
				bool found = false;
				if (dropCapsule.Id == "Dress") {
					gotDress = true;
					found = true;
				} else if (dropCapsule.Id == "Wig") {
					gotWig = true;
					found = true;
				}
				if (found) {
					string anim = null;
					if (gotDress && gotWig) {
						anim = "Both";
					} else if (gotDress) {
						anim = "Dress";
					} else if (gotWig) {
						anim = "Wig";
					}
					if (anim != null) {
						playingAnimsCount++;
						lockWinningAnimations = true;
						flyAnim.AnimationStopped += () => {
							pendingAnimations.Enqueue(anim);
						};
					}
				}
			};
			while (true) {
				if (pendingAnimations.Count > 0) {
					var charInHud = kbChars.Find(Character.Alien);
					yield return charInHud.Hide();
					var anim = pendingAnimations.Dequeue();
					// Each queued item hides the HUD character, plays "Start" plus the name on a
					// board-level copy, then shows the HUD character with the matching curtsy
					// animation.
					var alienOnBoard = LoadIndependentBoardAniCharacter("Char_Alien");
					alienOnBoard.Visible = true;
					yield return alienOnBoard.RunAnimation("Start" + anim);
					alienOnBoard.Visible = false;
					charInHud.RunAnimation("AlienCurtsy_" + anim);
					yield return charInHud.Show();
					playingAnimsCount--;
					lockWinningAnimations = playingAnimsCount > 0;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Polls the Drop goal. current trails the goal count, so three drops counted in one frame
		/// play "Start1" three times in a row. The task never ends.
		/// </summary>
		IEnumerator<object> ARKB1SoldiersTask()
		{
			var ani = (Frame)Node.CreateFromAssetBundle("Game/Locations/01AndysRoom/01AndysRoomKB01NEWAddAni");
			Root.PushNode(ani);
			ani.Layer = 10;
			ani.Size = Root.Size;
			ani.CenterOnParent();
			ani.Visible = false;
			var goal = Goals.Find(g => g.Type == GoalType.Drop);
			for (int current = 0; ; ) {
				if (current < goal.GetCurrent(true, true)) {
					lockWinningAnimations = true;
					ani.Visible = true;
					yield return ani.RunAnimation("Start1");
					ani.Visible = false;
					lockWinningAnimations = false;

					current++;
				} else {
					yield return null;
				}
			}
		}

		/// <summary>
		/// Plays three stages as the goal reaches 1, 2 and 3. forceCheatWin ends every wait at
		/// once, and the task finishes after the third stage.
		/// </summary>
		IEnumerator<object> GC_KB1_KB3_LGM_Task(GoalType goalType)
		{
			var goal = Goals.Find(g => g.Type == goalType);
			var topChars = kbChars.Right;
			yield return Task.WaitWhile(() => goal.GetCurrent(true, true) < 1 && !forceCheatWin);
			topChars.CurrentCharacter = Character.Aliens;
			lockWinningAnimations = true;
			topChars.RunAnimation("Aliens1");
			yield return topChars.Show();
			lockWinningAnimations = false;

			yield return Task.WaitWhile(() => goal.GetCurrent(true, true) < 2 && !forceCheatWin);
			lockWinningAnimations = true;
			yield return topChars.RunAnimation("Aliens2");
			lockWinningAnimations = false;

			yield return Task.WaitWhile(() => goal.GetCurrent(true, true) < 3 && !forceCheatWin);
			lockWinningAnimations = true;
			yield return topChars.RunAnimation("Aliens3");
			lockWinningAnimations = false;
		}

		/// <summary>
		/// Same three-stage pattern on the Drop goal. Here Show is started without waiting, while
		/// the first animation is awaited.
		/// </summary>
		IEnumerator<object> BR_KB6_Peas_Task()
		{
			var goal = Goals.Find(g => g.Type == GoalType.Drop);
			var topChars = kbChars.Right;
			yield return Task.WaitWhile(() => goal.GetCurrent(true, true) < 1 && !forceCheatWin);
			topChars.CurrentCharacter = Character.Peas;
			lockWinningAnimations = true;
			topChars.Show();
			yield return topChars.RunAnimation("Peas01");
			lockWinningAnimations = false;

			yield return Task.WaitWhile(() => goal.GetCurrent(true, true) < 2 && !forceCheatWin);
			lockWinningAnimations = true;
			yield return topChars.RunAnimation("Peas02");
			lockWinningAnimations = false;

			yield return Task.WaitWhile(() => goal.GetCurrent(true, true) < 3 && !forceCheatWin);
			lockWinningAnimations = true;
			yield return topChars.RunAnimation("Peas03");
			lockWinningAnimations = false;
		}
	}
}
