/*
 * Decides which tutorials a level needs and runs them. ShowIfRequired, ShowKbTutorialsIfRequired
 * and ShowMidGameTutorialsIfRequired build a list of TutorialType values from the level identity,
 * the board content, the shown state of each type and the current free power-up. Each then queues
 * ShowLevelTutorialsTask on the frame's LateTasks. That task waits for a quiet board, runs each
 * type through InvokeTutorial, marks it shown and stops at MaxTutorialsPerLevel per instance.
 * ShowTutorial is the dialog step shared by all handlers, and the remaining methods are geometry
 * and swap helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match.Tutorial
{
	public partial class InGameTutorial
	{
		/// <summary>
		/// Checked against shownCount. Once this many tutorials have run on this instance, the next
		/// one is skipped with a warning and the rest of that list is dropped.
		/// </summary>
		public const int MaxTutorialsPerLevel = 3;

		private readonly Frame frame;
		private readonly PlayBoard board;
		private readonly ScreensAndDialogs.GameScreen.GameScreen gameScreen;
		/// <summary>
		/// Incremented after every InvokeTutorial, including tutorials that reported a failure, and
		/// shared by every list this instance runs.
		/// </summary>
		private int shownCount;
		/// <summary>
		/// Set only while InvokeTutorial runs a handler, so ReportFailed can name the tutorial. It
		/// is null otherwise.
		/// </summary>
		private TutorialType? currentTutorial;

		/// <summary>
		/// False while a queued list is pending. True when nothing was queued or when
		/// ShowLevelTutorialsTask has finished its list.
		/// </summary>
		public bool IsComplete { get; private set; }

		private float RoomForHand = 60f;
		private float RestoreCenteringOffset = 25f;
		/// <summary>
		/// Fixed source and destination for the second Wind lesson. AddTutorialForNormalLevel and
		/// TutorialWindBonusPart2 both read them.
		/// </summary>
		private IntVector2 windPart2CellFromPos = new IntVector2(16, 4);
		private IntVector2 windPart2CellToPos = new IntVector2(10, 8);

		public InGameTutorial(Frame frame, PlayBoard board, ScreensAndDialogs.GameScreen.GameScreen gameScreen)
		{
			this.board = board;
			this.frame = frame;
			this.gameScreen = gameScreen;
		}

		/// <summary>
		/// Splits a comma-separated list such as "Match3,Goals" and adds each parsed type not yet
		/// shown. Unknown names are logged and skipped. A null or empty string adds nothing.
		/// </summary>
		private void AddTutorialsFromString(List<TutorialType> tutorials, string str)
		{
			if (!string.IsNullOrEmpty(str))
			{
				foreach (string s in str.Split(','))
				{
					if (Toolbox.TryParseEnum(s, out TutorialType result))
					{
						if (!result.IsShown())
						{
							tutorials.Add(result);
						}
					}
					else
					{
						Logger.Write("Unknown tutorial: {0}", s);
					}
				}
			}
		}

		private bool CanUsePowerUp(PowerUpType powerUp)
		{
			// A power-up counts as usable when the player owns at least one or it is the current
			// free power-up, and a button for it exists on screen.
			if (PowerUps.GetCount(powerUp) > 0 || gameScreen.FreePowerUp.HasValue && gameScreen.FreePowerUp.Value == powerUp)
			{
				return gameScreen.FindButtonForPowerUp(powerUp) != null;
			}
			return false;
		}

		private bool IsLevel(City city, int level)
		{
			// Level numbers here are 1-based while Index is 0-based, so level 1 matches Index 0.
			// IsKBLevel applies the same offset to KbIndex.
			return gameScreen.levelIdentity.City == city && !gameScreen.levelIdentity.IsKbLevel && gameScreen.levelIdentity.Index == level - 1;
		}

		private bool IsKBLevel(City city, int level)
		{
			return gameScreen.levelIdentity.City == city && gameScreen.levelIdentity.IsKbLevel && gameScreen.levelIdentity.KbIndex.Value == level - 1;
		}

		/// <summary>
		/// Passes the condition through unchanged and shows a warning when it is false. Because it
		/// sits after the level and shown checks, the warning appears only on a level that should
		/// have shown the tutorial.
		/// </summary>
		private bool Ensure(bool condition)
		{
			if (!condition)
			{
				gameScreen.ShowWarningMessage("Warning: Can't start tutorial!");
			}
			return condition;
		}

		private bool IsLevelCompleted()
		{
			// Always false in the editor and when the level identity is null.
			return gameScreen.levelIdentity != null && The.Progress.IsLevelCompleted(gameScreen.levelIdentity) && !Toolbox.IsInEditor();
		}

		/// <summary>
		/// Tutorials run in the order they are added here: strings first, then the level rules,
		/// then the mid-game rules. The optional delay locks the board for its duration only if it
		/// was not already locked, so an existing lock is left to its owner.
		/// </summary>
		public IEnumerator<object> ShowIfRequired(string tutorials1, string tutorials2, float delay)
		{
			List<TutorialType> tutorials = new List<TutorialType>();
			AddTutorialsFromString(tutorials, tutorials1);
			AddTutorialsFromString(tutorials, tutorials2);

			if (IsLevel(City.AndysRoom, 1) && !TutorialType.Match3.IsShown() && Ensure(board.FindMatch3(ScrollDirection.Up, ItemKind.ItemMarble2)))
			{
				tutorials.Add(TutorialType.Match3);
			}

			if (IsLevel(City.AndysRoom, 1) && !TutorialType.Goals.IsShown())
			{
				if (Ensure(gameScreen.Goals.Exists(g => g.IsGenericMarbleGoal || g.IsResourceGoal)))
				{
					tutorials.Add(TutorialType.Goals);
				}
			}

			if (IsLevel(City.AndysRoom, 2) && !TutorialType.GoalsAgain.IsShown())
			{
				if (Ensure(gameScreen.Goals.Exists(g => g.IsGenericMarbleGoal || g.IsResourceGoal)))
				{
					tutorials.Add(TutorialType.GoalsAgain);
				}
			}

			if (IsLevel(City.AndysRoom, 3) && !TutorialType.MakeKite.IsShown() && Ensure(board.FindMatchToMakeBonus(ItemKind.Kite)))
			{
				tutorials.Add(TutorialType.MakeKite);
			}

			if (IsLevel(City.AndysRoom, 4) && !TutorialType.Moves.IsShown() && Ensure(gameScreen.GetTurnLimit() > 0))
			{
				tutorials.Add(TutorialType.Moves);
			}

			if (IsLevel(City.AndysRoom, 5) && !TutorialType.LineBonus.IsShown() && Ensure(board.FindMatchToMakeBonus(ItemKind.VerticalBomb)))
			{
				tutorials.Add(TutorialType.LineBonus);
			}

			if (IsLevel(City.AndysRoom, 6) && !TutorialType.DropGeneric.IsShown() && Ensure(board.HaveCornerstonesOnBoard()))
			{
				tutorials.Add(TutorialType.DropGeneric);
			}

			if (IsLevel(City.AndysRoom, 7))
			{
				// Added when either it has not been shown or the level is not completed yet. Reset
				// clears the shown mark, so replays of an unfinished level show it again.
				if (!TutorialType.MakeLightning.IsShown() || !IsLevelCompleted())
				{
					if (board.CurrentLongboardAreaIndex == 0 && Ensure(board.FindMatchToMakeBonus(ItemKind.ItemFlashBombKind)))
					{
						tutorials.Add(TutorialType.MakeLightning);
						TutorialType.MakeLightning.Reset();
					}
				}
			}

			if (IsLevel(City.AndysRoom, 8))
			{
				// Clears the shown mark on every start of this level, so the last-move lesson can
				// fire again from ShowMidGameTutorialsIfRequired.
				TutorialType.LastMoveUFO.Reset();
			}

			if (IsLevel(City.AndysRoom, 9) && !TutorialType.BombBonus.IsShown())
			{
				tutorials.Add(TutorialType.BombBonus);
			}

			if (IsLevel(City.AndysRoom, 10) && !TutorialType.TwoKites.IsShown() && Ensure(board.FindHighestPriorityCombo().LeftTop != LogicBoard.InvalidCell))
			{
				tutorials.Add(TutorialType.TwoKites);
			}

			if (IsLevel(City.AndysRoom, 11) && !TutorialType.MatchAroundAgain.IsShown() && Ensure(board.MatchArounds.Count > 0))
			{
				tutorials.Add(TutorialType.MatchAroundAgain);
			}

			if (IsLevel(City.AndysRoom, 12) && !TutorialType.KiteAndDrop.IsShown())
			{
				if (Ensure(board.EnumerateCells().Any(c => c.Item != null && c.Item.kind == ItemKind.ItemCornerstoneKind)))
				{
					if (Ensure(board.EnumerateCells().Any(c => c.Item != null && c.Item.kind == ItemKind.Kite)))
					{
						tutorials.Add(TutorialType.KiteAndDrop);
					}
				}
			}

			if (IsLevel(City.AndysRoom, 13) && !TutorialType.TwoLightningsBonus.IsShown() && Ensure(board.FindTwoAdjacentLightnings() != null))
			{
				tutorials.Add(TutorialType.TwoLightningsBonus);
			}

			if (IsLevel(City.AndysRoom, 15) && !TutorialType.ScoreGoal.IsShown())
			{
				if (Ensure(gameScreen.Goals.Exists(g => g.Type == GoalType.Score)) && Ensure(ScreensAndDialogs.GameScreen.Scoremeter.IsEnabled(gameScreen.levelIdentity)))
				{
					tutorials.Add(TutorialType.ScoreGoal);
				}
			}

			if (IsLevel(City.AndysRoom, 16) && !TutorialType.ScoreGoalAgain.IsShown())
			{
				if (Ensure(gameScreen.Goals.Exists(g => g.Type == GoalType.Score)) && Ensure(ScreensAndDialogs.GameScreen.Scoremeter.IsEnabled(gameScreen.levelIdentity)))
				{
					tutorials.Add(TutorialType.ScoreGoalAgain);
				}
			}

			if (IsLevel(City.AndysRoom, 21) && !TutorialType.CoveredTiles.IsShown() && Ensure(board.HaveArmouredTiles(true)))
			{
				tutorials.Add(TutorialType.CoveredTiles);
			}

			if (IsLevel(City.AndysRoom, 26) && !TutorialType.Portals.IsShown())
			{
				if (Ensure(board.EnumerateCells().Any(c => c.teleportTarget != LogicBoard.InvalidCell)))
				{
					tutorials.Add(TutorialType.Portals);
				}
			}

			if (IsLevel(City.PlanetPizza, 1) && !TutorialType.Slime.IsShown())
			{
				if (Ensure(board.EnumerateCells().Any(c => c.IsGalantine)))
				{
					tutorials.Add(TutorialType.Slime);
				}
			}

			if (IsLevel(City.PlanetPizza, 31) && !TutorialType.HiddenObject.IsShown() && Ensure(board.HiddenObjects.Count > 0))
			{
				tutorials.Add(TutorialType.HiddenObject);
			}

			if (IsLevel(City.PlanetPizza, 42) && !TutorialType.SlimeUFO.IsShown())
			{
				if (Ensure(board.EnumerateCells().Any(c => c.IsGalantineEgg)))
				{
					tutorials.Add(TutorialType.SlimeUFO);
				}
			}

			if (IsLevel(City.BonniesRoom, 51) && !TutorialType.Trash.IsShown())
			{
				if (Ensure(board.EnumerateCells().Any(c => c.Item != null && c.Item.IsTrash)))
				{
					tutorials.Add(TutorialType.Trash);
				}
			}

			if (IsLevel(City.AndysBackyard, 6) && !TutorialType.Chains.IsShown())
			{
				if (Ensure(board.EnumerateCells().Any(c => c.Item != null && c.IsChained)))
				{
					tutorials.Add(TutorialType.Chains);
				}
			}

			if (IsLevel(City.AndysBackyard, 21) && !TutorialType.Gravity.IsShown())
			{
				if (Ensure(board.EnumerateCells().Any(c => c.FallDirection != Direction.Down)))
				{
					tutorials.Add(TutorialType.Gravity);
					// The interval is set when the tutorial is queued. The gravity handler later
					// sets it to 3 while its dialog is shown and to 8 afterwards.
					board.GravityWaveInterval = 666;
				}
			}

			AddTutorialForNormalLevel(tutorials);

			if (tutorials.Count == 0)
			{
				IsComplete = true;
			}
			else
			{
				IsComplete = false;

				if (delay > 0)
				{
					if (!board.Locked)
					{
						board.Locked = true;
						yield return delay;
						board.Locked = false;
					}
					else
					{
						yield return delay;
					}
				}

				// The task is queued, not awaited, so this coroutine ends right after queuing.
				frame.LateTasks.Add(ShowLevelTutorialsTask(tutorials));
			}
		}

		public bool ShowKbTutorialsIfRequired()
		{
			// Without a city no KB rule can match, so it returns before building a list. The
			// return value tells the caller whether anything was queued.
			if (gameScreen.City == CityConfig.None)
			{
				return false;
			}

			List<TutorialType> tutorials = new List<TutorialType>();

			if (IsKBLevel(City.AndysRoom, 1) && !TutorialType.DropKB.IsShown() && Ensure(board.HaveCornerstonesOnBoard()))
			{
				tutorials.Add(TutorialType.DropKB);
			}

			if (IsKBLevel(City.AndysRoom, 2) && !TutorialType.MatchAround.IsShown() && Ensure(board.MatchArounds.Count > 0))
			{
				tutorials.Add(TutorialType.MatchAround);
			}

			if (IsKBLevel(City.AndysRoom, 5) && !TutorialType.Walker.IsShown() && !TutorialType.WalkerSmart.IsShown())
			{
				if (Ensure(board.EnumerateCells().Any(c => c.blocked == CellBlocker.Walker)))
				{
					tutorials.Add(TutorialType.Walker);
				}
			}

			// TutorialWalkerBoosts_FindTargets must find exactly two unlocked walkers, the same
			// condition the handler re-checks.
			if (IsKBLevel(City.GrandCanyon, 2) && !TutorialType.Walker.IsShown() && !TutorialType.WalkerBoosts.IsShown() && TutorialWalkerBoosts_FindTargets() != null)
			{
				tutorials.Add(TutorialType.WalkerBoosts);
			}

			if (IsKBLevel(City.GrandCanyon, 6) && !TutorialType.Walker.IsShown() && !TutorialType.WalkerSmart.IsShown() && TutorialWalkerSmart_Check())
			{
				tutorials.Add(TutorialType.WalkerSmart);
			}

			if (tutorials.Count > 0)
			{
				IsComplete = false;
				frame.LateTasks.Add(ShowLevelTutorialsTask(tutorials));
			}
			else
			{
				IsComplete = true;
			}

			return tutorials.Count > 0;
		}

		/// <summary>
		/// Runs only the rules in AddTutorialForNormalLevel. Repeated calls can queue the same type
		/// again, and ShowLevelTutorialsTask skips any type already shown by then.
		/// </summary>
		public bool ShowMidGameTutorialsIfRequired()
		{
			List<TutorialType> tutorials = new List<TutorialType>();

			AddTutorialForNormalLevel(tutorials);

			if (tutorials.Count > 0)
			{
				IsComplete = false;
				frame.LateTasks.Add(ShowLevelTutorialsTask(tutorials));
			}
			else
			{
				IsComplete = true;
			}

			return tutorials.Count > 0;
		}

		/// <summary>
		/// The level-specific rules come first. The three free power-up tutorials are considered
		/// only when the list is still empty. In ShowIfRequired that includes entries added earlier
		/// in the same call, so any other tutorial on the level suppresses them.
		/// </summary>
		private void AddTutorialForNormalLevel(List<TutorialType> tutorials)
		{
			if (IsLevel(City.AndysRoom, 3) && !TutorialType.FirstKiteBonus.IsShown() && board.FindDoubleTapToActivateBonus(ItemKind.Kite))
			{
				tutorials.Add(TutorialType.FirstKiteBonus);
			}

			if (IsLevel(City.AndysRoom, 7))
			{
				if (!TutorialType.IsolatedLightning.IsShown() || !IsLevelCompleted())
				{
					if (board.CurrentLongboardAreaIndex == 1 && board.EnumerateCells().Any(c => IsIsolatedLightning(c)))
					{
						tutorials.Add(TutorialType.IsolatedLightning);
						TutorialType.IsolatedLightning.Reset();
					}
				}
			}

			if (IsLevel(City.AndysRoom, 8) && !TutorialType.LastMoveUFO.IsShown())
			{
				// Offered only with exactly one turn left and Shovel as the free power-up.
				if (gameScreen.TurnsLeft == 1)
				{
					if (gameScreen.FreePowerUp.HasValue && gameScreen.FreePowerUp.Value == PowerUpType.Shovel && CanUsePowerUp(PowerUpType.Shovel))
					{
						tutorials.Add(TutorialType.LastMoveUFO);
					}
				}
			}

			// Offered only after the first Wind lesson and only while the fixed cells pass
			// WindPart2Validate.
			if (gameScreen.FreePowerUp.HasValue && gameScreen.FreePowerUp.Value == PowerUpType.Wind && TutorialType.WindBonus.IsShown() && !TutorialType.WindBonusPart2.IsShown() && CanUsePowerUp(PowerUpType.Wind) && WindPart2Validate(board.GetCellSafe(windPart2CellFromPos), board.GetCellSafe(windPart2CellToPos)))
			{
				tutorials.Add(TutorialType.WindBonusPart2);
			}

			if (tutorials.Count == 0)
			{
				if (gameScreen.FreePowerUp.HasValue && gameScreen.FreePowerUp.Value == PowerUpType.Shuffle && !TutorialType.ShuffleBonus.IsShown() && CanUsePowerUp(PowerUpType.Shuffle))
				{
					tutorials.Add(TutorialType.ShuffleBonus);
				}

				if (gameScreen.FreePowerUp.HasValue && gameScreen.FreePowerUp.Value == PowerUpType.Shovel && !TutorialType.ShovelBonus.IsShown() && CanUsePowerUp(PowerUpType.Shovel))
				{
					tutorials.Add(TutorialType.ShovelBonus);
				}

				if (gameScreen.FreePowerUp.HasValue && gameScreen.FreePowerUp.Value == PowerUpType.Wind && !TutorialType.WindBonus.IsShown() && CanUsePowerUp(PowerUpType.Wind))
				{
					tutorials.Add(TutorialType.WindBonus);
				}
			}
		}

		/// <summary>
		/// Counts, for each swap cell, the match cells holding the same item kind, and puts the
		/// cell with more matches first. For example, c0 with kind A matching 1 cell and c1 with
		/// kind B matching 3 cells are swapped. Ties keep the order. Both swap cells must hold
		/// items.
		/// </summary>
		private void SortSwapCells(IList<IntVector2> swapCells, IEnumerable<IntVector2> matchCells)
		{
			IntVector2 c0 = swapCells[0];
			IntVector2 c1 = swapCells[1];
			int count1 = matchCells.Count(c => board.GetCellSafe(c)?.Item != null && board.GetCell(c).Item.kind == board.GetCell(c0).Item.kind);
			int count2 = matchCells.Count(c => board.GetCellSafe(c)?.Item != null && board.GetCell(c).Item.kind == board.GetCell(c1).Item.kind);

			// Need to swap, so marbles link to c1 go in front.
			if (count1 < count2)
			{
				swapCells[0] = c1;
				swapCells[1] = c0;
			}
		}

		private Vector2 BoardCellPos(IntVector2 pos)
		{
			// Maps a cell centre from board space into the tutorial frame's space. This is the
			// space used for highlights and the converter passed to NewTutorialDialog.
			return board.Frame.CalcTransitionToSpaceOf(frame) * board.CellCenter(pos);
		}

		private Vector2 BoardCellPos(int x, int y)
		{
			return board.Frame.CalcTransitionToSpaceOf(frame) * board.CellCenter(x, y);
		}

		private Vector2 GetCellsCenter(IntVector2 coord)
		{
			return BoardCellPos(coord);
		}

		private Vector2 GetCellsCenter(IntVector2 coord1, IntVector2 coord2)
		{
			return (BoardCellPos(coord1) + BoardCellPos(coord2)) / 2;
		}

		/// <summary>
		/// Averages the frame-space centres of the cells. An empty collection returns Vector2.Zero
		/// instead of dividing by zero.
		/// </summary>
		private Vector2 GetCellsCenter(ICollection<IntVector2> coords)
		{
			Vector2 result = Vector2.Zero;
			foreach (IntVector2 i in coords)
			{
				result += BoardCellPos(i);
			}
			
			if (coords.Count > 0)
			{
				result /= coords.Count;
			}
			
			return result;
		}

		private Vector2 CalcCellSize()
		{
			// The difference between the centres of cells (1,1) and (0,0) gives one cell step
			// along each axis.
			return BoardCellPos(1, 1) - BoardCellPos(0, 0);
		}

		private void HighlightItems(params IntVector2[] coords)
		{
			foreach (IntVector2 coord in coords)
			{
				board.GetCell(coord.X, coord.Y).Item.matchHighlightTimer = 2000;
			}
		}

		private void UnhighlightAllItems()
		{
			for (int x = 0; x < board.Width; x++)
			{
				for (int y = 0; y < board.Height; y++)
				{
					Cell cell = board.GetCell(x, y);

					if (cell != null && cell.Item != null)
					{
						cell.Item.matchHighlightTimer = 0;
					}
				}
			}
		}

		private IEnumerable<IntVector2> EnumerateBoardCoords()
		{
			for (int x = 0; x < board.Width; x++)
			{
				for (int y = 0; y < board.Height; y++)
				{
					yield return new IntVector2(x, y);
				}
			}
		}

		/// <summary>
		/// A change in Y takes precedence over X. For example, from (3,2) to (3,5) gives
		/// FingerToBottom; from (4,2) to (3,2) gives FingerToLeft; equal cells give FingerToRight.
		/// </summary>
		private Highlight SelectFingerHighlight(IntVector2 fromCell, IntVector2 toCell)
		{
			if (fromCell.Y != toCell.Y)
			{
				if (fromCell.Y <= toCell.Y)
				{
					return Highlight.FingerToBottom;
				}
				else
				{
					return Highlight.FingerToTop;
				}
			}
			else
			{
				if (fromCell.X <= toCell.X)
				{
					return Highlight.FingerToRight;
				}
				else
				{
					return Highlight.FingerToLeft;
				}
			}
		}

		/// <summary>
		/// Returns c1 as the start when any match cell in c0's row or column holds c1's item kind
		/// and that kind is one of bonusTypes; otherwise the start is c0.
		/// </summary>
		private void CalcFromAndToCellsForMatch3(out IntVector2 fromCell, out IntVector2 toCell, List<IntVector2> swapCells, List<IntVector2> matchCells, params ItemKind[] bonusTypes)
		{
			IntVector2 c0 = swapCells[0];
			IntVector2 c1 = swapCells[1];

			ItemKind c1Kind = board.GetCell(c1).Item.kind;
			List<ItemKind> bonusTypesList = bonusTypes.ToList();
			int countByX = matchCells.Count(c => c.Y == c0.Y && board.GetCell(c).Item.kind == c1Kind && bonusTypesList.Contains(board.GetCell(c).Item.kind));
			int countByY = matchCells.Count(c => c.X == c0.X && board.GetCell(c).Item.kind == c1Kind && bonusTypesList.Contains(board.GetCell(c).Item.kind));

			if (countByY >= 1 || countByX >= 1)
			{
				fromCell = c1;
				toCell = c0;
			}
			else
			{
				fromCell = c0;
				toCell = c1;
			}
		}

		/// <summary>
		/// A swap is accepted when CheckMatchForTip rates it at Regular priority or higher. The
		/// partner cell is leftTop plus Right for a horizontal swap, or plus Down for a vertical
		/// one. Both swap cells are added to matchCells if missing. On rejection both lists are
		/// null.
		/// </summary>
		private bool CheckSwap(IntVector2 leftTop, bool horizontal, out List<IntVector2> matchCells, out List<IntVector2> swapCells, PlayBoard.BonusSpawnResult bonusSpawnResult = null)
		{
			HashSet<Item> set = new HashSet<Item>();
			PlayBoard.MatchTipRec rec = board.CheckMatchForTip(leftTop, horizontal, set, bonusSpawnResult);

			if (rec.Priority >= PlayBoard.SwapPriority.Regular)
			{
				IntVector2 c1 = leftTop + (horizontal ? IntVector2.Right : IntVector2.Down);
				swapCells = new List<IntVector2>
				{
					leftTop,
					c1
				};
				matchCells = set.Select(i => i.cell.Coordinate).ToList();

				if (!matchCells.Contains(leftTop))
				{
					matchCells.Add(leftTop);
				}

				if (!matchCells.Contains(c1))
				{
					matchCells.Add(c1);
				}

				return true;
			}
			else
			{
				matchCells = null;
				swapCells = null;
				return false;
			}
		}

		private IEnumerator<object> ShowLevelTutorialsTask(List<TutorialType> tutorials)
		{
			foreach (TutorialType type in tutorials)
			{
				// IsShown is checked before and after the wait, because the wait can be long and
				// another queued list may show the same type in the meantime.
				if (type.IsShown())
				{
					continue;
				}

				// Waits for no active booster, no turn in progress, the game screen as the top
				// dialog, and both screen and field static.
				while (gameScreen.IsInBoosterActivatedState || board.processingTurn
				       || !(Dialog.Top is ScreensAndDialogs.GameScreen.GameScreen)
				       || !gameScreen.IsStatic() || !board.IsFieldStatic())
				{
					yield return null;
				}

				if (shownCount >= MaxTutorialsPerLevel) {
					gameScreen.ShowWarningMessage("Warning: skipping tutorial {0}", type.ToString());
					break;
				}

				if (type.IsShown())
				{
					continue;
				}

				yield return InvokeTutorial(type);

				// Marked shown even when the handler called ReportFailed, so a failed tutorial is
				// not retried through this path.
				type.SetAsShown();

				shownCount++;
			}

			IsComplete = true;
		}

		private IEnumerator<object> InvokeTutorial(TutorialType tutorialType)
		{
			currentTutorial = tutorialType;

			// The reflection scan runs on every call. Every method whose attribute matches the
			// type is run in sequence, so two handlers with the same type would both execute.
			var tutorialMethods = GetType()
				.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
				.Where(m => m.GetCustomAttributes
					(typeof(TutorialHandler), false).Length > 0).ToArray();
			foreach (var method in tutorialMethods)
			{
				var attrs = method.GetCustomAttributes(typeof(TutorialHandler), true);
				for (int i = 0; i < attrs.Length; ++i)
				{
					TutorialHandler attr = (TutorialHandler)attrs[i];

					if (attr.TutorialType == tutorialType)
					{
						yield return method.Invoke(method.IsStatic ? null : this, null);
					}
				}
			}

			currentTutorial = null;
		}

		private IEnumerator<object> ShowTutorial(TutorialData td, bool overPowerUpHint = false, TaskResult<TutorialDialog> outDialog = null)
		{
			// overPowerUpHint skips only the booster check. A turn in progress still delays the
			// dialog.
			while ((gameScreen.IsInBoosterActivatedState && !overPowerUpHint) || board.processingTurn)
			{
				yield return null;
			}

			TutorialDialog dialog = gameScreen.NewTutorialDialog(td, BoardCellPos);

			if (outDialog != null)
			{
				outDialog.Value = dialog;
			}

			// When an unlock handler exists, the board's TutorialConditionDone becomes a one-shot
			// callback. It clears itself and closes the dialog, so the dialog ends when the board
			// reports the taught action.
			if (td.UnlockHandler != null)
			{
				board.TutorialConditionDone = () =>
				{
					board.TutorialConditionDone = null;
					dialog.Close();
				};
			}

			board.ResetSelectedCell();

			// Dialogs with no UnlockHandler are not closed from here; this loop just waits until
			// the dialog reports itself closed.
			while (!dialog.IsClosed)
			{
				yield return null;
			}
		}

		private void ReportFailed()
		{
			if (currentTutorial.HasValue)
			{
				gameScreen.ShowWarningMessage("Warning: tutorial failed ({0})", currentTutorial.Value.ToString());
			}
			else
			{
				gameScreen.ShowWarningMessage("Warning: tutorial failed (unknown)");
			}
		}

		/// <summary>
		/// A flash bomb that is not locked by the longboard counts as isolated when none of its
		/// prime-direction neighbours is a valid board cell.
		/// </summary>
		private bool IsIsolatedLightning(Cell cell)
		{
			if (cell?.Item == null || cell.Item.kind != ItemKind.ItemFlashBombKind || cell.isLockedByLongboard)
			{
				return false;
			}

			foreach (var dir in Toolbox.PrimeDirections)
			{
				if (board.IsValidCell(cell.Coordinate + dir))
				{
					return false;
				}
			}

			return true;
		}
	}
}
