/*
 * Runs the end-of-level sequence before Win: it waits for the screen, plays the characters' done
 * animations and a cheer, then turns the remaining finishTurns into bonuses spawned one at a time
 * on random normal marbles. After that it fires all power-ups and keeps detonating leftover
 * bonuses through Autowin until no bonus is left. It yields delays, wait conditions, or null to
 * step a single frame. The board's FinalCascadeActive flag stays set from the first delay until
 * just before Win, and forceCheatWinFast cuts every loop short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match.ScreensAndDialogs.GameScreen
{
	public partial class GameScreen : Dialog
	{
		private IEnumerator<object> FinalCascadeTask(int movesLeft)
		{
			yield return 0.3f;
			board.FinalCascadeActive = true;
			// Waits until Root's animation has stopped before the character animations start.
			yield return Task.WaitWhile(() => Root.IsRunning);
			if (kbChars != null) {
				if (kbChars.Left.DoneAnimation != null) {
					kbChars.Left.RunAnimation(kbChars.Left.DoneAnimation);
				}
				if (kbChars.Right.DoneAnimation != null) {
					kbChars.Right.RunAnimation(kbChars.Right.DoneAnimation);
				}
			}
			var cheerEffect = CheerForVictory(movesLeft);
			if (cheerEffect != null) {
				yield return Toolbox.WaitMarkerPass(cheerEffect, "Shown");
			}

			board.TurnAllTimeBonusesToAreaBombs();
			board.SetAllowedItems("");
			var delayBetweenBombs = 0.3f;
			var pitchStep = 1f;
			var hitCells = new HashSet<IntVector2>();
			var spawnCnt = 0;
			var runningAnims = 0;
			GetLimitsWidget().RunAnimation("StartShine");
			// A bonus spawns only on a frame where the field is static; otherwise the loop waits
			// one frame. It stops when no unhit normal marble is left or finishTurns is spent, and
			// then sets finishTurns to 0.
			while (!forceCheatWinFast) {
				if (board.IsFieldStatic()) {
					// hitCells stops a cell from being picked twice.
					var freeSpace = board.NormalMarbles().Where(cell => !hitCells.Contains(cell));
					if (freeSpace.Any() && finishTurns > 0) {
						++runningAnims;
						var cell = Toolbox.GetRandom(freeSpace);
						hitCells.Add(cell);
						var effect = turnToBonusFx.Clone<Widget>();
						effect.AddToNode(board.overlays);
						// The effect is stretched between the LimitsText position and the cell
						// center, both in the overlays' space: the rotation is the angle of the
						// difference vector and the width is its length, so the effect spans the
						// two points.
						var transition = boardContainer.CalcTransitionToSpaceOf(board.overlays);
						var startPos = topPanel["LimitsText"].CalcPositionInSpaceOf(board.overlays);
						var endPos = board.CellCenter(cell) * transition;
						effect.Position = startPos;
						effect.Rotation = (float)(endPos - startPos).Atan2Deg;
						effect.Width = (endPos - startPos).Length;
						effect.RunAnimation("Start");
						var offset = delayBetweenBombs;
						// The delay shrinks by 0.05 per spawn and stops at 0.1, giving 0.3, 0.25,
						// 0.2, 0.15, 0.1, 0.1… The yield uses the value from before the decrement.
						delayBetweenBombs = Mathf.Max(0.1f, delayBetweenBombs - 0.05f);
						var m = effect.Markers["SpawnBonus"];
						// The item changes when the effect reaches its SpawnBonus marker. spawnCnt
						// is pre-incremented, so with three kinds the indices run 1, 2, 0, 1…
						m.CustomAction += delegate {
							board.ReplaceItemKind(board.GetCell(cell),
								FinalCascadeBonuses[++spawnCnt % FinalCascadeBonuses.Length]);
						};
						var m2 = effect.Markers["Hidden"];
						// runningAnims counts effects that have not reached Hidden yet. The wait
						// after the loop depends on this counter.
						m2.CustomAction += () => {
							--runningAnims;
							effect.UnlinkAndDispose();
						};
						--finishTurns;
						// With a time limit, each spent turn takes BonusTime off timeLimit, and
						// the last spent turn sets it to zero.
						if (hasTimeLimit) {
							if (finishTurns > 0) {
								timeLimit -= BonusTime;
							} else {
								timeLimit = 0;
							}
						}
						The.SoundManager.PlaySound("LightningAppear", null, 0f, 50, pitchStep, 0.5f);
						// Pitch rises by 0.08 per spawn and is capped at 4.3.
						pitchStep = Mathf.Min(4.3f, pitchStep + 0.08f);
						yield return offset;
					} else {
						finishTurns = 0;
						break;
					}
				} else {
					yield return null;
				}
			}

			GetLimitsWidget().RunAnimation("StopShine");
			yield return Task.WaitWhile(() => runningAnims > 0);
			// Kites and flash bombs fire first. Only if that call returns true does the code wait
			// one second, fire the bombs, and then wait until the field has stayed static for 0.2
			// seconds in a row. Any movement restarts that timer.
			if (board.FireAllPowerUps(new List<ItemKind> {ItemKind.Kite, ItemKind.ItemFlashBombKind})) {
				yield return 1f;
				board.FireAllPowerUps(new List<ItemKind>
					    {ItemKind.HorizontalBomb, ItemKind.VerticalBomb, ItemKind.AreaBomb});
				var stableTime = 0f;
				while (stableTime < 0.2f) {
					if (board.IsFieldStatic2()) {
						stableTime += Task.Current.Delta;
					} else {
						stableTime = 0f;
					}
					yield return null;
				}
			}

			var blockParam = false;
			// Each round runs Autowin, locks the board, and waits until the field is static. The
			// rounds repeat while any cell not locked by a longboard still holds a bonus or flash
			// item.
			while (!forceCheatWinFast) {
				yield return Autowin(blockParam);
				blockParam = false;
				board.Locked = true;
				yield return 0.1f;
				while (!board.IsFieldStatic2()) {
					yield return null;
				}
				if (!board.EnumerateCells().Where(c => !c.isLockedByLongboard && c.Item?.IsBonusOrFlash == true).Any()) {
					break;
				}
			}

			// Skipped in frame-skip mode. The shake and explosion sound happen only when
			// SpecialLosingEffect returns more than zero.
			if (!Match.Testing.Bot.FrameSkipMode) {
				if (board.SpecialLosingEffect() > 0) {
					targetShakeAmplitude = 7.0f;
					The.SoundManager.PlaySound("ExplosionLevelEnd");
					yield return 1.5f;
				}
			}
			board.FinalCascadeActive = false;
			Win();

			// Steps through blastOrder. While the current kind still fires, or the field is
			// moving, it stays on that kind. Once nothing fires and the field is static, it moves
			// to the next kind. After the last kind it unlocks the board and ends if no turn is
			// processing; otherwise it starts over from the first kind with Locked set to @lock.
			IEnumerator<object> Autowin(bool @lock)
			{
				var blastKindIndex = 0;
				while (!forceCheatWinFast) {
					if (!board.FireRandomPowerUp(blastOrder[blastKindIndex]) && board.IsFieldStatic2()) {
						++blastKindIndex;
						if (blastKindIndex < blastOrder.Length) {
							continue;
						}
						board.Locked = false;
						if (!board.IsProcessingTurn()) {
							break;
						}
						if (blastKindIndex == blastOrder.Length) {
							blastKindIndex = 0;
						}
						board.Locked = @lock;
					}
					yield return 0.0;
				}
			}
		}

		private struct BeforePowerUpInfoOpeningUiState
		{
			public PowerUpButton Button;
			public Dictionary<Lime.Button, bool> WasEnabled;
		}

		private enum State
		{
			Greetings,
			Tutorial,
			BoosterPlacement,
			Idle,
			TurnProcessing,
			MovingToNextLongboardArea,
			LevelTransition,
			Aborted,
			AboutToLose,
			Lose,
			WonCascade,
			Won,
			WaitingFreezerPowerUp,
			Reshuffling,
			Testing,
			SpecialTurn,
		}

		private enum TimeFrozenType
		{
			None,
			Temporarily,
			Permanent
		}

		private enum WoodyState
		{
			Unknown,
			Normal,
			Thinking,
			Fear,
			Victory
		}
	}
}
