/*
 * Holds the handler coroutines that InvokeTutorial finds by reflection through their
 * TutorialHandler attribute, one per TutorialType, plus a few helpers for the walker tutorials.
 * Most handlers follow one pattern. They locate a usable move with CheckSwap, FindMatch3,
 * FindMatchToMakeBonus or FindAllMoves, restrict play with SqueezePlayToCells and order the pair
 * with SortSwapCells. They then fill a TutorialData with a cell mask, a finger highlight and an
 * UnlockHandler that calls UnsqueezePlay, and yield ShowTutorial until the dialog closes. When the
 * expected board setup is missing they call ReportFailed. Multi-step handlers wait for the field
 * to settle between dialogs and toggle board flags such as DisableParallelMoves or Locked around
 * the sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs.GameScreen;

namespace Match.Tutorial
{
	public partial class InGameTutorial
	{
		/// <summary>
		/// Masks and squeezes play to the whole board, so every cell stays usable inside tutorial
		/// mode. The dialog runs as a separate task so this coroutine can change
		/// GravityWaveInterval while the dialog is on screen. It sets the interval to 3 once the
		/// dialog is shown and to 8 after it closes.
		/// </summary>
		[TutorialHandler(TutorialType.Gravity)]
		private IEnumerator<object> TutorialGravity()
		{
			var allCells = board.EnumerateCells().Select(c => c.Position).ToList();
			board.SqueezePlayToCells(allCells);
			TaskResult<TutorialDialog> dialog = new TaskResult<TutorialDialog>();

			var td = new TutorialData
			{
				Text = "[]It's windy! Items fall up, so move <Jack> </Jack> to the top of the board.",
				UnlockHandler = () =>
				{
					board.UnsqueezePlay();
				},
				BoardCellsMaskFunc = () => allCells
			};

			// ShowTutorial is added to LateTasks rather than yielded, because yielding would only
			// resume after the dialog closes. Running it as a task lets the next lines react to
			// the moment the dialog appears. ShowTutorial fills dialog.Value as soon as it creates
			// the dialog.
			Task task = frame.LateTasks.Add(ShowTutorial(td, false, dialog));
			// dialog.Value stays null until ShowTutorial has finished its own busy-board wait and
			// created the dialog, so both conditions are needed before the interval is changed.
			yield return Task.WaitWhile(() => dialog.Value == null || !dialog.Value.IsShown);

			board.GravityWaveInterval = 3;
			// The task completes when ShowTutorial's loop sees the dialog closed, so the final
			// interval is applied only after the player has met the unlock condition.
			yield return Task.WaitWhile(() => task != null && !task.Completed);
			board.GravityWaveInterval = 8;
		}

		/// <summary>
		/// Requires a Drop goal that still has hit points left. It points an arrow at that goal's
		/// widget above the goals panel and then makes cornerstone-kind items blink.
		/// </summary>
		[TutorialHandler(TutorialType.DropGeneric)]
		private IEnumerator<object> TutorialDropGeneric()
		{
			var goal = gameScreen.GetGoal(GoalType.Drop);
			
			if (goal != null && goal.HitPoints() > 0)
			{
				Lime.Widget popup = gameScreen.GetGoalsWidget();
				TutorialData td = new TutorialData();
				td.Text = "[]Drop Jack down by matching pieces under it.";
				td.Accent = Accent.HeavyFade;
				int goalIdx = gameScreen.Goals.IndexOf(goal);
				// Goal widgets are found by name as "Goal0" followed by the goal's 1-based index,
				// so the goal at list index 1 maps to "Goal02". The arrow sits 20 units up from
				// that widget and the bubble is offset 20 down.
				td.HighlightPositionFunc = () => frame[$"Goal0{goalIdx + 1}"].CalcPositionInSpaceOf(frame) + Vector2.Up * 20;
				td.BubbleWidgetOffsetFunc = w => Vector2.Down * 20;
				td.Highlight = Highlight.ArrowToBottom;
				td.Position = TutorialData.PositionMode.BottomCenter;
				td.PopupWidget = popup;
				yield return ShowTutorial(td);
				// Runs only after the dialog has closed. It pushes the match tip timer to three
				// more than the configured value and gives every cornerstone-kind item a highlight
				// timer of 2.
				board.MatchTipTimer = The.Config.MatchTipTimer + 3;

				foreach (Item item in board.EnumerateItems())
				{
					if (item.kind == ItemKind.ItemCornerstoneKind)
					{
						item.matchHighlightTimer = 2;
					}
				}
			}
			else
			{
				ReportFailed();
			}
		}

		/// <summary>
		/// Same goal arrow as DropGeneric, but for the first resource or marble goal. Afterwards it
		/// highlights ItemMarble6 items.
		/// </summary>
		[TutorialHandler(TutorialType.GoalsAgain)]
		private IEnumerator<object> TutorialGoalsAgain()
		{
			Lime.Widget popup = gameScreen.GetGoalsWidget();
			TutorialData td = new TutorialData();
			BoardGoal goal = null;
			// The ?? keeps the first non-null goal found, and the resource groups are scanned
			// before the marble groups. A level with both kinds therefore points at the resource
			// goal. For example, if Resources yields null then goal X, and Marbles yields goal Y,
			// the result is X.
			GoalTypeGroups.Resources.ToList().ForEach(g => goal = goal ?? gameScreen.GetGoal(g));
			GoalTypeGroups.Marbles.ToList().ForEach(g => goal = goal ?? gameScreen.GetGoal(g));
			// The number shown in the text is the goal's remaining hit points at the time the
			// dialog is built. It is not updated while the dialog is open.
			td.Text = "[]Match {0} blue planets\n to complete this level!".Localize(goal.HitPoints());
			td.Accent = Accent.HeavyFade;
			int goalIdx = gameScreen.Goals.IndexOf(goal);
			td.HighlightPositionFunc = () => frame[$"Goal0{goalIdx + 1}"].CalcPositionInSpaceOf(frame) + Vector2.Up * 20;
			td.BubbleWidgetOffsetFunc = w => Vector2.Down * 20;
			td.Highlight = Highlight.ArrowToBottom;
			td.Position = TutorialData.PositionMode.BottomCenter;
			td.PopupWidget = popup;
			yield return ShowTutorial(td);
			board.MatchTipTimer = The.Config.MatchTipTimer + 3;

			foreach (Item item in board.EnumerateItems())
			{
				if (item.kind == ItemKind.ItemMarble6)
				{
					item.matchHighlightTimer = 2;
				}
			}
		}

		/// <summary>
		/// Uses a fixed horizontal swap whose left cell is (0,7). It is shown only if the resulting
		/// match touches a cell of at least one hidden object, because the text refers to
		/// uncovering one.
		/// </summary>
		[TutorialHandler(TutorialType.HiddenObject)]
		private IEnumerator<object> TutorialHiddenObject()
		{
			PlayBoard.BonusSpawnResult bonusSpawnResult = null;

			if (CheckSwap(new IntVector2(0, 7), true, out var matchCells, out var swapCells, bonusSpawnResult))
			{
				board.SqueezePlayToCells(swapCells);
				SortSwapCells(swapCells, matchCells);
				bool megaMatch = false;

				// Any single overlap is enough. The loop stops at the first hidden object whose
				// cells intersect the match cells.
				foreach (var hidden in board.HiddenObjects)
				{
					if (Toolbox.ContainsAny(matchCells, hidden.Cells))
					{
						megaMatch = true;
						break;
					}
				}

				if (!megaMatch)
				{
					ReportFailed();
					yield break;
				}

				var td = new TutorialData
				{
					Text = "[]Find the hidden object by removing tiles over it.",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
				yield break;
			}
		}

		/// <summary>
		/// Fixed horizontal swap at (1,1) with its right neighbour. The mask covers the match
		/// cells, and play is squeezed to the two swap cells until the board reports the move done.
		/// </summary>
		[TutorialHandler(TutorialType.Chains)]
		private IEnumerator<object> TutorialChains()
		{
			PlayBoard.BonusSpawnResult bonusSpawnResult = null;

			if (CheckSwap(new IntVector2(1, 1), true, out var matchCells, out var swapCells, bonusSpawnResult))
			{
				board.SqueezePlayToCells(swapCells);
				SortSwapCells(swapCells, matchCells);

				var td = new TutorialData
				{
					Text = "[]Make match with<MarbleChainedRocket> </MarbleChainedRocket>to clear it!",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
				yield break;
			}
		}

		/// <summary>
		/// Informational only: the mask covers every cell of every MatchAround and is closed with
		/// the got-it button. There is no squeeze and no UnlockHandler, so the dialog is not tied
		/// to a move.
		/// </summary>
		[TutorialHandler(TutorialType.MatchAroundAgain)]
		private IEnumerator<object> TutorialMatchAroundAgain()
		{
			if (board.MatchArounds.Count > 0)
			{
				List<IntVector2> cells = new List<IntVector2>();

				// Cells are appended without de-duplication, so two pads that share a cell list it
				// twice. The mask function receives the list as is.
				foreach (MatchAround ma in board.MatchArounds)
				{
					cells.AddRange(ma.Cells);
				}

				var td = new TutorialData
				{
					Text = "[]Match next to pads to collect goal items!",
					BoardCellsMaskFunc = () => cells,
					ShowGotItButton = true,
					Position = TutorialData.PositionMode.Top,
					BubbleWidgetOffsetFunc = w => Vector2.Up * 100
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
				yield break;
			}
		}

		/// <summary>
		/// Squeezes play to no cells and allows only the Shovel power-up, so the only action left
		/// is pressing that button. Layer 4 lifts the button above the heavy fade, and PopupWidget
		/// shows it through the accent.
		/// </summary>
		[TutorialHandler(TutorialType.LastMoveUFO)]
		private IEnumerator<object> TutorialLastMoveUFO()
		{
			var button = gameScreen.FindButtonForPowerUp(PowerUpType.Shovel);

			if (button != null)
			{
				board.SqueezePlayToCells(new IntVector2[] {});
				board.AllowedBonusesInSqueeze = new List<PowerUpType> {PowerUpType.Shovel};
				button.Layer = 4;

				var td = new TutorialData
				{
					Text = "[]Use Flying Sauser to don't lose this level!",
					Highlight = Highlight.FingerSingleTap,
					HighlightPositionFunc = () => button.CalcPositionInSpaceOf(frame),
					UnlockHandler = board.UnsqueezePlay,
					HideGotItButton = true,
					Accent = Accent.HeavyFade,
					PopupWidget = button
				};

				// The TaskResult lets this coroutine receive the dialog instance that ShowTutorial
				// creates. The Hidden handler below needs that instance.
				TaskResult<TutorialDialog> dialogRef = new TaskResult<TutorialDialog>();
				yield return ShowTutorial(td, false, dialogRef);

				// Attached after ShowTutorial returns. When the dialog's Hidden event fires, a
				// copy of the button is placed on layer 32 and faded out and removed over 0.2
				// seconds.
				dialogRef.Value.Hidden += () =>
				{
					var temp = button.CloneInplace().AsWidget;
					temp.Layer = 32;
					temp.Id = "Tmp";
					temp.Tasks.Add(Toolbox.FadeOutAndKill(temp, 0.2f));
				};
			}
			else
			{
				ReportFailed();
				yield break;
			}
		}

		/// <summary>
		/// Requires a Score goal and points at its goal widget in the same way as the other goal
		/// arrows. Unlike ScoreGoal, it shows no second scoremeter dialog.
		/// </summary>
		[TutorialHandler(TutorialType.ScoreGoalAgain)]
		private IEnumerator<object> TutorialScoreGoalAgain()
		{
			var goal = gameScreen.GetGoal(GoalType.Score);

			if (goal != null)
			{
				int goalIdx = gameScreen.Goals.IndexOf(goal);
				var td = new TutorialData
				{
					Text = "[]This is another score goal level, don't forget to make combos!",
					Accent = Accent.HeavyFade,
					HighlightPositionFunc = () => frame["Goal0" + (goalIdx + 1)].CalcPositionInSpaceOf(frame) + Vector2.Up*20,
					BubbleWidgetOffsetFunc = _ => Vector2.Down * 20,
					Highlight = Highlight.ArrowToBottom,
					Position = TutorialData.PositionMode.BottomCenter,
					PopupWidget = gameScreen.GetGoalsWidget()
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
			}
		}

		/// <summary>
		/// Fixed vertical swap at (4,4). The mask is widened with trash items that touch the match,
		/// but only for match cells that are part of a line.
		/// </summary>
		[TutorialHandler(TutorialType.Trash)]
		private IEnumerator<object> TutorialTrash()
		{
			PlayBoard.BonusSpawnResult bonusSpawnResult = null;

			if (CheckSwap(new IntVector2(4, 4), false, out var matchCells, out var swapCells, bonusSpawnResult))
			{
				board.SqueezePlayToCells(swapCells);
				SortSwapCells(swapCells, matchCells);
				HashSet<IntVector2> backgroundTrash = new HashSet<IntVector2>();

				// A matched cell counts its matched cells one and two steps away along each prime
				// direction. A cell with one or fewer such cells is skipped. For example, each
				// cell of a straight three-in-a-row scores 2: an end cell sees one cell at
				// distance 1 and one at distance 2, and the middle cell sees one on each side. A
				// lone swap cell next to only one matched cell scores 1, so its trash neighbours
				// are not added.
				foreach (var matchedCoord in matchCells)
				{
					int neigboursMatchCellsCnt = 0;

					foreach (var coordDirection in Toolbox.PrimeDirections)
					{
						for (int i = 1; i <= 2; ++i)
						{
							if (matchCells.Contains(matchedCoord + coordDirection * i))
							{
								neigboursMatchCellsCnt++;
							}
						}
					}

					if (neigboursMatchCellsCnt <= 1)
					{
						continue;
					}

					// Only direct neighbours are tested. GetCellSafe returns null for positions
					// off the board, which is why the null check comes first.
					foreach (var coordDirection in Toolbox.PrimeDirections)
					{
						Cell backgroundCell = board.GetCellSafe(matchedCoord + coordDirection);

						if (backgroundCell != null && backgroundCell.Item != null && backgroundCell.Item.IsTrash)
						{
							backgroundTrash.Add(matchedCoord + coordDirection);
						}
					}
				}

				// The HashSet removes trash cells reached from two match cells. Appending after
				// the loop keeps the new cells out of the loop above, which is still iterating
				// matchCells.
				matchCells.AddRange(backgroundTrash.ToList());

				var td = new TutorialData
				{
					Text = "[]Match next to Plasticine to transform it into items!",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
				yield break;
			}
		}

		/// <summary>
		/// Fixed vertical swap at (2,3). Every cell directly next to any match cell that is slime
		/// or a slime egg joins the mask. Unlike the trash tutorial, there is no neighbour-count
		/// filter.
		/// </summary>
		[TutorialHandler(TutorialType.Slime)]
		private IEnumerator<object> TutorialSlime()
		{
			PlayBoard.BonusSpawnResult bonusSpawnResult = null;

			if (CheckSwap(new IntVector2(2, 3), false, out var matchCells, out var swapCells, bonusSpawnResult))
			{
				board.SqueezePlayToCells(swapCells);
				SortSwapCells(swapCells, matchCells);
				HashSet<IntVector2> backgroundSlimes = new HashSet<IntVector2>();

				foreach (var matchedCoord in matchCells)
				{
					foreach (var coordDirection in Toolbox.PrimeDirections)
					{
						Cell backgroundCell = board.GetCellSafe(matchedCoord + coordDirection);

						if (backgroundCell != null && (backgroundCell.IsGalantine || backgroundCell.IsGalantineEgg))
						{
							backgroundSlimes.Add(matchedCoord + coordDirection);
						}
					}
				}

				matchCells.AddRange(backgroundSlimes.ToList());

				var td = new TutorialData
				{
					Text = "[]Match next to Slime to remove it from the board!",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
				yield break;
			}
		}

		/// <summary>
		/// Two chained lessons with parallel moves disabled for the whole sequence. First it uses
		/// any upward three-match for ItemMarble2. Then it prefers a fixed horizontal swap at (6,4)
		/// for ItemMarble4, with a downward search as fallback. A failure in the first step only
		/// reports; the second step still runs.
		/// </summary>
		[TutorialHandler(TutorialType.Match3)]
		private IEnumerator<object> TutorialMatch3()
		{
			board.DisableParallelMoves = true;

			if (board.FindMatch3(ScrollDirection.Up, out var matchCells, out var swapCells, out var move, ItemKind.ItemMarble2))
			{
				board.SqueezePlayToCells(swapCells);
				SortSwapCells(swapCells, matchCells);

				var td = new TutorialData
				{
					Text = "[]Hey! Swipe the star down to match 3 stars in a line.",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells,
					BubbleWidgetOffsetFunc = w => Vector2.Down * RoomForHand,
					Position = TutorialData.PositionMode.Bottom
				};
				td.Skippable = true;

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
			}

			// Both static checks must hold before the board is searched again. Otherwise
			// FindAllMoves could see items still falling from the first move.
			yield return Task.WaitWhile(() => !board.IsFieldStatic2() || !board.IsFieldStatic());

			List<PlayBoard.FoundMove> moves = board.FindAllMoves();
			// FindIndex returns -1 when no move matches both the cell and the horizontal type. The
			// check below tests for that before indexing.
			int moveIndex = moves.FindIndex(m => m.leftTop == new IntVector2(6, 4) && m.type == PlayBoard.MoveType.HorizontalSwap);

			// The fixed move is accepted only if its left item is ItemMarble4, the item the second
			// text asks for. Otherwise the code falls back to FindMatch3.
			if (moveIndex >= 0 && board.GetCell(moves[moveIndex].leftTop).Item.kind == ItemKind.ItemMarble4)
			{
				move = moves[moveIndex];
				swapCells = new List<IntVector2> {move.leftTop, move.leftTop + IntVector2.Right};
				HashSet<Item> matchedItems = new HashSet<Item>();
				board.CheckMatchForTip(move.leftTop, true, matchedItems);
				// CheckMatchForTip fills the set with the items that would match. Their cell
				// coordinates form the mask, and the right-hand swap cell is added explicitly so
				// both swap cells are visible.
				matchCells = matchedItems.Select(i => i.cell.Coordinate).ToList();
				matchCells.Add(move.leftTop + IntVector2.Right);
			}
			else
			{
				if (!board.FindMatch3(ScrollDirection.Down, out matchCells, out swapCells, out move, ItemKind.ItemMarble4))
				{
					ReportFailed();
					yield break;
				}
			}

			board.SqueezePlayToCells(swapCells);
			SortSwapCells(swapCells, matchCells);

			var td2 = new TutorialData
			{
				Text = "[]Now swipe the hat to match 3 hats in a line.",
				Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
				HighlightPositionFunc = () => GetCellsCenter(swapCells),
				UnlockHandler = () => board.UnsqueezePlay(),
				BoardCellsMaskFunc = () => matchCells
			};
			td2.Skippable = true;

			yield return ShowTutorial(td2);
			// Reached on both success paths. The early yield break after the second FindMatch3
			// fails returns before this line.
			board.DisableParallelMoves = false;
		}

		/// <summary>
		/// Masks every cell that is either a teleport source or a teleport target, marked by a
		/// value other than InvalidCell. The player closes it with the got-it button.
		/// </summary>
		[TutorialHandler(TutorialType.Portals)]
		private IEnumerator<object> TutorialPortals()
		{
			var cells = board.EnumerateCells()
				.Where(c => c.teleportTarget != LogicBoard.InvalidCell || c.teleportSource != LogicBoard.InvalidCell)
				.Select(c => c.Coordinate).ToList();

			if (cells.Count > 0)
			{
				var td = new TutorialData
				{
					Text = "[]Everything that drops into orange portal, falls out of the blue one!",
					BoardCellsMaskFunc = () => cells,
					ShowGotItButton = true,
					Board = board
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
				yield break;
			}
		}

		/// <summary>
		/// Two dialogs. The first is an arrow at the Score goal. The second points at the
		/// scoremeter widget and is shown whenever the scoremeter is enabled, visible and contains
		/// the "ScoreGoal" widget, even if the first dialog failed.
		/// </summary>
		[TutorialHandler(TutorialType.ScoreGoal)]
		private IEnumerator<object> TutorialScoreGoal()
		{
			var goal = gameScreen.GetGoal(GoalType.Score);

			if (goal != null)
			{
				int goalIdx = gameScreen.Goals.IndexOf(goal);
				var td = new TutorialData
				{
					Text = "[]Get 10 score points for each removed or collected piece!",
					Accent = Accent.HeavyFade,
					HighlightPositionFunc = () => frame["Goal0" + (goalIdx + 1)].CalcPositionInSpaceOf(frame) + Vector2.Up*20,
					BubbleWidgetOffsetFunc = _ => Vector2.Down * 20,
					Highlight = Highlight.ArrowToBottom,
					Position = TutorialData.PositionMode.BottomCenter,
					PopupWidget = gameScreen.GetGoalsWidget()
				};

				yield return ShowTutorial(td);

				// After the first dialog closes, the board stays locked for a 0.5 pause so no
				// input lands before the second dialog appears.
				board.Locked = true;
				yield return 0.5f;
				board.Locked = false;
			}
			else
			{
				ReportFailed();
			}

			var scoreText = gameScreen.GetScoremeter().Root.TryFind<Lime.Widget>("ScoreGoal");

			if (Match.ScreensAndDialogs.GameScreen.Scoremeter.IsEnabled(gameScreen.levelIdentity)
			    && gameScreen.GetScoremeter().Root.Visible && scoreText != null)
			{
				var td = new TutorialData
				{
					Text = "[]Improve your score, and you will get Score Goblet!",
					Accent = Accent.HeavyFade,
					PopupWidget = gameScreen.GetScoremeter().Root,
					Highlight = Highlight.Arrow,
					PreferedHightlightAngle = -90,
					HighlightPositionFunc = () =>
						{
							// The anchor is 20 units right of the widget's bounding box, at its
							// vertical middle, in world space. For example, a box with AY 10, BY
							// 50 and BX 200 gives (220, 30). The clamp below then raises Y to 60.
							Rectangle aabb = scoreText.CalcAABBInSpaceOf(The.World);
							Vector2 center = new Vector2(aabb.BX + 20, (aabb.AY + aabb.BY) / 2);
							
							// Clamp to prevent the HUD going outside the screen and being cropped.
							center.Y = Lime.NumericExtensions.Max(center.Y, 60);
							
							return center;
						},

					DontUseHighlightPositionFuncForBubblePositioning = true,
					BubbleWidgetOffsetFunc = w => Vector2.Up*50
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
			}
		}

		/// <summary>
		/// FindHighestPriorityCombo returns a move whose LeftTop is InvalidCell when no combo
		/// exists. Otherwise the partner cell is to the right for a horizontal move and below for a
		/// vertical one. Double tap is disabled during the squeeze so the two bonuses must be
		/// swiped together.
		/// </summary>
		[TutorialHandler(TutorialType.TwoKites)]
		public IEnumerator<object> TutorialTwoKites()
		{
			var move = board.FindHighestPriorityCombo();

			if (move.LeftTop != LogicBoard.InvalidCell)
			{
				var c0 = move.LeftTop;
				var c1 = move.LeftTop + (move.Horizontal ? IntVector2.Right : IntVector2.Down);
				board.SqueezePlayToCells(new[] { c0, c1 });
				board.AllowDoubleTapInSqueeze = false;
				var cells = new[] { c0, c1 };

				var td = new TutorialData
				{
					Text = "[]Swipe two Kites to combine their power!",
					Highlight = move.Horizontal ? Highlight.FingerTwoHorrizontal : Highlight.FingerTwoVertical,
					HighlightPositionFunc = () => GetCellsCenter(c0, c1),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => cells,
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
				yield break;
			}
		}

		/// <summary>
		/// Collects walkers from every path whose cell is not locked by the longboard. It returns
		/// that list only when it holds exactly two walkers, and null for zero, one or three or
		/// more. The list is created lazily, so an empty board also yields null.
		/// </summary>
		private List<Walker> TutorialWalkerBoosts_FindTargets()
		{
			List<Match.Walker> list = null;

			foreach (WalkerPath path in board.Paths)
			{
				foreach (Match.Walker w in path.Walkers)
				{
					if (!board.GetCell(w.GetCell()).isLockedByLongboard)
					{
						Toolbox.CreateListAndAdd(ref list, w);
					}
				}
			}
			if (list != null && list.Count == 2) {
				return list;
			}

			return null;
		}

		/// <summary>
		/// Masks the union of the path cells of both target walkers. The Contains check drops cells
		/// that the two paths share. The dialog is informational and closed with the got-it button.
		/// </summary>
		[TutorialHandler(TutorialType.WalkerBoosts)]
		private IEnumerator<object> TutorialWalkerBoosts()
		{
			var targets = TutorialWalkerBoosts_FindTargets();

			if (targets == null)
			{
				ReportFailed();
				yield break;
			}

			List<IntVector2> cells = new List<IntVector2>();
			
			foreach (var target in targets)
			{
				foreach (IntVector2 cell in target.Parent.Cells)
				{
					if (!cells.Contains(cell))
					{
						cells.Add(cell);
					}
				}
			}

			var td = new TutorialData
			{
				Text = "[]Use boosts to make Woody and Bullseye moving and complete level goal",
				BoardCellsMaskFunc = () => cells,
				ShowGotItButton = true,
				Position = TutorialData.PositionMode.Top,
				BubbleWidgetOffsetFunc = w => Vector2.Up * 70
			};

			yield return ShowTutorial(td);
		}

		/// <summary>
		/// True exactly when TutorialWalkerSmart_FindMove finds a walker. ShowKbTutorialsIfRequired
		/// uses it to decide whether to queue the handler below.
		/// </summary>
		private bool TutorialWalkerSmart_Check()
		{
			Walker walker;
			PlayBoard.FoundMove move;
			TutorialWalkerSmart_FindMove(out move, out walker);
			return walker != null;
		}

		/// <summary>
		/// Both outputs start as "nothing found", with a null walker and a move at InvalidCell.
		/// Every early return leaves them that way.
		/// </summary>
		private void TutorialWalkerSmart_FindMove(out PlayBoard.FoundMove move, out Walker walker)
		{
			walker = null;
			move = new PlayBoard.FoundMove(LogicBoard.InvalidCell, PlayBoard.MoveType.VerticalSwap, 0);

			List<Walker> allWalkers = null;
			List<IntVector2> matchCells;
			HashSet<IntVector2> matchCellsAndNgb = null;

			// Step 1, gather all known walkers in all paths.
			foreach (var path in board.Paths)
			{
				foreach (var w in path.Walkers)
				{
					if (!board.GetCell(w.GetCell()).isLockedByLongboard)
					{
						Toolbox.CreateListAndAdd(ref allWalkers, w);

						// Any unlocked walker already hit by a match aborts the whole search, so
						// this tutorial is only offered before the player has matched next to a
						// walker.
						if (w.WasEverHitByMatch)
						{
							return;
						}
					}
				}
			}

			if (allWalkers == null)
			{
				return;
			}

			// Keeps only walkers whose graphic id has an entry in WalkerTexts. This guarantees the
			// dictionary lookup in TutorialWalkerSmart finds a text.
			allWalkers.RemoveAll(w => !WalkerTexts.ContainsKey(w.Graphic.Id));

			if (allWalkers.Count == 0)
			{
				return;
			}

			// Step 2, check each possible move, and choose first walker found near swap.
			matchCells = new List<IntVector2>();

			foreach (PlayBoard.FoundMove playerMove in board.FindAllMoves())
			{
				if (playerMove.type == PlayBoard.MoveType.DoubleTap)
				{
					continue;
				}

				matchCells.Clear();
				// CheckMatchForTip writes the cells of the match into matchCells. Only plain moves
				// pass: exactly three cells at Regular priority. Four-in-a-row or bonus-making
				// swaps are skipped.
				PlayBoard.MatchTipRec rec = board.CheckMatchForTip(playerMove.leftTop, playerMove.Horizontal, null, null, null, matchCells);

				if (matchCells.Count != 3 || rec.Priority != PlayBoard.SwapPriority.Regular)
				{
					continue;
				}

				// The neighbour set is allocated once and cleared for each candidate move. It
				// holds every cell orthogonally next to a match cell.
				if (matchCellsAndNgb == null)
				{
					matchCellsAndNgb = new HashSet<IntVector2>();
				}

				matchCellsAndNgb.Clear();
				
				foreach (IntVector2 matchCell in matchCells)
				{
					foreach (IntVector2 propagationDirection in Toolbox.PrimeDirections)
					{
						matchCellsAndNgb.Add(matchCell + propagationDirection);
					}
				}

				// Moves are tried in FindAllMoves order, and within a move the walkers in
				// collection order. The first walker standing next to the match decides both
				// outputs.
				foreach (Walker w in allWalkers)
				{
					if (matchCellsAndNgb.Contains(w.GetCell()))
					{
						walker = w;
						move = playerMove;
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// Shows the move found by TutorialWalkerSmart_FindMove. The mask is the match plus every
		/// cell of the chosen walker's path, and the text is looked up by the walker's graphic id.
		/// </summary>
		[TutorialHandler(TutorialType.WalkerSmart)]
		private IEnumerator<object> TutorialWalkerSmart()
		{
			List<IntVector2> swapCells, matchCells;
			Walker walkerForShowHint;
			PlayBoard.FoundMove move;

			TutorialWalkerSmart_FindMove(out move, out walkerForShowHint);

			if (walkerForShowHint == null)
			{
				ReportFailed();
				yield break;
			}

			// CheckSwap recomputes the swap and match cells for the found move. The mask list is
			// then extended in place with path cells that are not already present.
			if (CheckSwap(move.leftTop, move.Horizontal, out matchCells, out swapCells) && walkerForShowHint != null)
			{
				foreach (IntVector2 c in walkerForShowHint.Parent.Cells)
				{
					if (!matchCells.Contains(c))
					{
						matchCells.Add(c);
					}
				}

				board.SqueezePlayToCells(swapCells);
				SortSwapCells(swapCells, matchCells);

				var td = new TutorialData
				{
					Text = WalkerTexts[walkerForShowHint.Graphic.Id],
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
				yield break;
			}
		}

		/// <summary>
		/// Fixed layout: a walker at (2,7) and a kite at (2,6). The first dialog teaches a vertical
		/// swap at (1,4) next to the walker. After the board settles, the second dialog asks the
		/// player to swipe the kite downward. DisableParallelMoves is cleared at the end on every
		/// path.
		/// </summary>
		[TutorialHandler(TutorialType.Walker)]
		private IEnumerator<object> TutorialWalker()
		{
			var walkerCell = new IntVector2(2, 7);
			var kiteCell = new IntVector2(2, 6);

			Walker walker = board.FindWalker(walkerCell);
			board.DisableParallelMoves = true;

			if (CheckSwap(new IntVector2(1, 4), false, out var matchCells, out var swapCells) &&
			    board.IsValidCell(walkerCell) && board.GetCell(walkerCell).blocked == CellBlocker.Walker && walker != null)
			{
				foreach (IntVector2 c in walker.Parent.Cells)
				{
					if (!matchCells.Contains(c))
					{
						matchCells.Add(c);
					}
				}

				board.SqueezePlayToCells(swapCells);
				SortSwapCells(swapCells, matchCells);

				var td = new TutorialData
				{
					Text = "[]Match next to Walker to reach the target!",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells
				};

				yield return ShowTutorial(td);

				Cell kiteTarget1 = board.GetCellSafe(kiteCell);
				Cell kiteTarget2 = board.GetCellSafe(kiteCell + IntVector2.Down);

				// Waits until the board is static and the kite cell holds a Kite with a marble
				// directly below it. Only then is the kite swap a valid move.
				yield return Task.WaitWhile(() =>
					!(board.IsFieldStatic2() && kiteTarget1?.Item != null && kiteTarget2?.Item != null && kiteTarget1.Item.kind == ItemKind.Kite && kiteTarget2.Item.IsMarble));

				if (CheckSwap(kiteCell, false, out matchCells, out swapCells))
				{
					board.SqueezePlayToCells(swapCells);
					board.AllowDoubleTapInSqueeze = false;

					foreach (IntVector2 c in walker.Parent.Cells)
					{
						if (!matchCells.Contains(c))
						{
							matchCells.Add(c);
						}
					}

					// In SelectFingerHighlight the Y values differ here: from (2,6) to a cell with
					// a larger Y gives FingerToBottom. The mask again includes the walker's path.
					td = new TutorialData
					{
						Text = "[]Bonuses helpful too! Swipe Kite down.",
						Highlight = SelectFingerHighlight(kiteCell, kiteCell + IntVector2.Down),
						HighlightPositionFunc = () => GetCellsCenter(swapCells),
						UnlockHandler = () => board.UnsqueezePlay(),
						BoardCellsMaskFunc = () => matchCells
					};

					yield return ShowTutorial(td);
				}
				else
				{
					ReportFailed();
				}
			}
			else
			{
				ReportFailed();
			}

			board.DisableParallelMoves = false;
		}


		/// <summary>
		/// Same goal search as GoalsAgain, resource groups before marble groups. It shows the
		/// remaining count and requires that count to be positive. After the dialog, ItemMarble4
		/// items get a highlight timer.
		/// </summary>
		[TutorialHandler(TutorialType.Goals)]
		private IEnumerator<object> TutorialGoals()
		{
			BoardGoal goal = null;
			GoalTypeGroups.Resources.ToList().ForEach(g => goal = goal ?? gameScreen.GetGoal(g));
			GoalTypeGroups.Marbles.ToList().ForEach(g => goal = goal ?? gameScreen.GetGoal(g));
			var amount = goal.HitPoints();

			if (amount > 0)
			{
				Lime.Widget popup = gameScreen.GetGoalsWidget();
				TutorialData td = new TutorialData();
				td.Text = "[]Match {0} more hats\nto meet the goals!".Localize(amount);
				td.Accent = Accent.HeavyFade;
				int goalIdx = gameScreen.Goals.IndexOf(goal);
				td.HighlightPositionFunc = () => frame["Goal0" + (goalIdx + 1)].CalcPositionInSpaceOf(frame) + Vector2.Up*20;
				td.BubbleWidgetOffsetFunc = w => Vector2.Down*20;
				td.Highlight = Highlight.ArrowToBottom;
				td.Position = TutorialData.PositionMode.BottomCenter;
				td.PopupWidget = popup;
				yield return ShowTutorial(td);
				board.MatchTipTimer = The.Config.MatchTipTimer + 3;

				foreach (Item item in board.EnumerateItems())
				{
					if (item.kind == ItemKind.ItemMarble4)
					{
						item.matchHighlightTimer = 2;
					}
				}
			}
			else
			{
				ReportFailed();
			}
		}

		/// <summary>
		/// Needs a cornerstone-kind item at (1,9) and a Kite at (1,1). Play is squeezed to the kite
		/// alone, and the kite is forced to target the cell under the cornerstone. The mask shows
		/// the cornerstone, its lower neighbour and the kite.
		/// </summary>
		[TutorialHandler(TutorialType.KiteAndDrop)]
		private IEnumerator<object> TutorialKiteAndDrop()
		{
			var soldierCell = new IntVector2(1, 9);
			var kiteCell = new IntVector2(1, 1);

			if (board.GetCellSafe(soldierCell)?.Item != null)
			{
				if (board.GetCellSafe(kiteCell)?.Item != null)
				{
					if (board.GetCell(soldierCell).Item.kind == ItemKind.ItemCornerstoneKind && board.GetCell(kiteCell).Item.kind == ItemKind.Kite)
					{
						board.SqueezePlayToCells(new IntVector2[] { kiteCell });
						board.ForceKiteTargetForTurial = soldierCell + IntVector2.Down;

						IntVector2[] highlightCells = new IntVector2[] { soldierCell, soldierCell + IntVector2.Down, kiteCell };

						var td = new TutorialData
						{
							Text = "[]Launched Kite always targets a piece under Jack. It's very useful!",
							Highlight = Highlight.FingerDoubleTap,
							HighlightPositionFunc = () => GetCellsCenter(kiteCell),
							UnlockHandler = () => board.UnsqueezePlay(),
							BoardCellsMaskFunc = () => highlightCells,
							DontUseBoardCellsMaskFuncForBubblePositioning = true,
							Position = TutorialData.PositionMode.TopCenter,
							BubbleWidgetOffsetFunc = w => Vector2.Down * RoomForHand
						};

						// yield break keeps the success path from reaching the ReportFailed at the
						// end. All three nested checks fall through to that call when they fail.
						yield return ShowTutorial(td);
						yield break;
					}
				}
			}

			ReportFailed();
		}

		/// <summary>
		/// Keeps the board locked for at least minTime, then until the current turn finishes
		/// processing, and unlocks it afterwards. The handlers use it to let a move's effects play
		/// out before the next dialog.
		/// </summary>
		private IEnumerator<object> WaitTurn(float minTime = 0.5f)
		{
			board.Locked = true;
			yield return minTime;
			yield return Task.WaitWhile(() => board.processingTurn);
			board.Locked = false;
		}

		/// <summary>
		/// Two lessons, both requiring that the scripted swap actually spawns an area bomb. The
		/// first is a vertical swap at (1,4), followed by a swipe of the new bomb to the left. The
		/// second is a vertical swap at (6,3), followed by a double tap on the new bomb. The same
		/// BonusSpawnResult instance is passed to both CheckSwap calls.
		/// </summary>
		[TutorialHandler(TutorialType.BombBonus)]
		private IEnumerator<object> TutorialMakeBomb()
		{
			PlayBoard.BonusSpawnResult bonusSpawnResult = new PlayBoard.BonusSpawnResult();
			board.DisableParallelMoves = true;

			if (CheckSwap(new IntVector2(1, 4), false, out var matchCells, out var swapCells, bonusSpawnResult) && bonusSpawnResult.IsAreaBombSpawned)
			{
				board.SqueezePlayToCells(swapCells);
				SortSwapCells(swapCells, matchCells);

				var td = new TutorialData
				{
					Text = "[]Match 5 pieces in L-shape to get Ball bonus.",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells
				};

				yield return ShowTutorial(td);

				Item bonus = null;

				// Polls every frame until an AreaBomb item appears in one of the former match
				// cells. The bonus is created after the dialog closes and the move resolves.
				while (bonus == null)
				{
					yield return null;
					bonus = matchCells.Select(p => board.GetCell(p).Item).FirstOrDefault(i => i != null && i.kind == ItemKind.AreaBomb);
				}

				yield return WaitTurn();

				// The bomb must still be the item in its cell. CheckSwap takes the left neighbour
				// as leftTop and treats the swap as horizontal, so swapCells is [left, bomb]. The
				// finger runs from swapCells[1] to swapCells[0]: from the bomb at X=n to X=n-1,
				// which gives FingerToLeft.
				if (bonus.cell != null && bonus.cell.Item == bonus && CheckSwap(bonus.cell.Coordinate + IntVector2.Left, true, out matchCells, out swapCells))
				{
					board.SqueezePlayToCells(swapCells);
					board.AllowDoubleTapInSqueeze = false;

					td = new TutorialData
					{
						Text = "[]Swiping Ball is useful in moving the area of effect!",
						Highlight = SelectFingerHighlight(swapCells[1], swapCells[0]),
						HighlightPositionFunc = () => GetCellsCenter(swapCells),
						UnlockHandler = () => board.UnsqueezePlay(),
						BoardCellsMaskFunc = () => swapCells,
						BubbleWidgetOffsetFunc = w => Vector2.Up * 50
					};
					yield return ShowTutorial(td);
					yield return WaitTurn(2);
				}
				else
				{
					ReportFailed();
				}
			}
			else
			{
				ReportFailed();
			}

			if (CheckSwap(new IntVector2(6, 3), false, out matchCells, out swapCells, bonusSpawnResult) && bonusSpawnResult.IsAreaBombSpawned)
			{
				board.SqueezePlayToCells(swapCells);
				SortSwapCells(swapCells, matchCells);

				var td = new TutorialData
				{
					Text = "[]Matching in a T-shape makes Ball too!",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells
				};

				yield return ShowTutorial(td);

				Item bonus = null;

				while (bonus == null)
				{
					yield return null;
					bonus = matchCells.Select(p => board.GetCell(p).Item).FirstOrDefault(i => i != null && i.kind == ItemKind.AreaBomb);
				}

				yield return WaitTurn();

				if (bonus.cell != null && bonus.cell.Item == bonus)
				{
					board.SqueezePlayToCells(new IntVector2[] { bonus.cell.Coordinate });

					// The lambdas read bonus.cell each time they run, so the mask and the finger
					// follow the bomb's current cell.
					td = new TutorialData
					{
						Text = "[]You can use Ball as other bonuses. Double-tap it!",
						Highlight = Highlight.FingerDoubleTap,
						HighlightPositionFunc = () => GetCellsCenter(bonus.cell.Coordinate),
						UnlockHandler = () => board.UnsqueezePlay(),
						BoardCellsMaskFunc = () => new IntVector2[] { bonus.cell.Coordinate },
						BubbleWidgetOffsetFunc = w => Vector2.Up * 50
					};

					yield return ShowTutorial(td);
				}
				else
				{
					ReportFailed();
				}
			}
			else
			{
				ReportFailed();
			}

			board.DisableParallelMoves = false;
		}

		/// <summary>
		/// First lesson: any match that makes a flash bomb. After the field settles, a fixed swap
		/// of the flash bomb at (4,8) with the marble below it, shown only if both cells hold the
		/// expected items and neither is blocked. The second step runs even when the first failed.
		/// </summary>
		[TutorialHandler(TutorialType.MakeLightning)]
		private IEnumerator<object> TutorialMakeLightning()
		{
			board.DisableParallelMoves = true;

			if (board.FindMatchToMakeBonus(ItemKind.ItemFlashBombKind, out var matchCells, out var swapCells, out var move))
			{
				board.SqueezePlayToCells(swapCells);
				SortSwapCells(swapCells, matchCells);

				var td = new TutorialData
				{
					Text = "[]Matching 5 in a row gives you a Disco ball bonus.",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells
				};
				td.Skippable = true;

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
			}

			yield return Task.WaitWhile(() => !board.IsFieldStatic2());

			IntVector2 lightningCell = new IntVector2(4, 8);
			IntVector2 soldierCell = lightningCell + IntVector2.Down;

			Cell lightningTarget = board.GetCellSafe(lightningCell);
			Cell soldierTarget = board.GetCellSafe(soldierCell);

			// Both cells must be unblocked and hold the expected items. Otherwise the swap could
			// not be made and the dialog could never be unlocked.
			if (lightningTarget != null && lightningTarget.Item != null && lightningTarget.Item.kind == ItemKind.ItemFlashBombKind && lightningTarget.blocked == CellBlocker.None &&
				soldierTarget != null && soldierTarget.Item != null && soldierTarget.Item.IsMarble && soldierTarget.blocked == CellBlocker.None)
			{
				swapCells = new List<IntVector2>{lightningCell, soldierCell};
				board.SqueezePlayToCells(swapCells);
				board.AllowDoubleTapInSqueeze = false;

				var td = new TutorialData
				{
					Text = "[]Swap the Disco ball bonus with any item to remove all of them from the board.",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => swapCells
				};
				td.Skippable = false;

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
			}
			
			board.DisableParallelMoves = false;
		}

		/// <summary>
		/// The text shows the turns left when the dialog opens. The arrow points at the limits
		/// widget. Afterwards ItemMarble1 items get a highlight timer.
		/// </summary>
		[TutorialHandler(TutorialType.Moves)]
		private IEnumerator<object> TutorialMoves()
		{
			Lime.Widget popup = gameScreen.GetLimitsWidget();
			var td = new TutorialData();
			td.Text = "[]There is a limit of {0} moves\nat this level.".Localize(gameScreen.GetTurnsLeft());
			td.Accent = Accent.HeavyFade;
			td.HighlightPositionFunc = () => popup.CalcPositionInSpaceOf(frame) + Vector2.Up * 20;
			td.BubbleWidgetOffsetFunc = w => Vector2.Down*20;
			td.Highlight = Highlight.ArrowToBottom;
			td.Position = TutorialData.PositionMode.BottomCenter;
			td.PopupWidget = popup;
			yield return ShowTutorial(td);
			board.MatchTipTimer = The.Config.MatchTipTimer + 3;

			foreach (Item item in board.EnumerateItems())
			{
				if (item.kind == ItemKind.ItemMarble1)
				{
					item.matchHighlightTimer = 2;
				}
			}
		}

		/// <summary>
		/// Fixed vertical swap at (3,2), shown only when MatchArounds sit at exactly (2,4) and
		/// (4,4). The mask adds the block x 2..5, y 4..5, which is 4 × 2 = 8 cells, without
		/// checking for duplicates.
		/// </summary>
		[TutorialHandler(TutorialType.MatchAround)]
		private IEnumerator<object> TutorialMatchAround()
		{
			if (CheckSwap(new IntVector2(3, 2), false, out var matchCells, out var swapCells))
			{
				if (board.MatchArounds.Any(ma => ma.Position == new IntVector2(2, 4)))
				{
					if (board.MatchArounds.Any(ma => ma.Position == new IntVector2(4, 4)))
					{
						board.SqueezePlayToCells(swapCells);
						SortSwapCells(swapCells, matchCells);

						for (int x = 2; x <= 5; x++)
						for (int y = 4; y <= 5; y++)
						{
							matchCells.Add(new IntVector2(x, y));
						}


						var td = new TutorialData
						{
							Text = "[]Match next to checkers to collect them!",
							Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
							HighlightPositionFunc = () => GetCellsCenter(swapCells),
							UnlockHandler = () => board.UnsqueezePlay(),
							BoardCellsMaskFunc = () => matchCells
						};

						yield return ShowTutorial(td);
						yield break;
					}
				}
			}

			ReportFailed();
		}

		/// <summary>
		/// Shows any match that makes a kite. After the dialog, the tip timer is shortened to 0.5
		/// and MaximumPriority is set to KiteSpawn.
		/// </summary>
		[TutorialHandler(TutorialType.MakeKite)]
		private IEnumerator<object> TutorialMakeKite()
		{
			if (board.FindMatchToMakeBonus(ItemKind.Kite, out var matchCells, out var swapCells, out var move, 1))
			{
				board.SqueezePlayToCells(swapCells);
				SortSwapCells(swapCells, matchCells);

				var td = new TutorialData
				{
					Text = "[]Do you like Rocket bonuses? Match a square.",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells,
					BubbleWidgetOffsetFunc = w => Vector2.Down * 60,
					Position = TutorialData.PositionMode.Bottom
				};
				td.Skippable = true;

				yield return ShowTutorial(td);
				board.MatchTipTimer = 0.5f;
				board.MaximumPriority = PlayBoard.SwapPriority.KiteSpawn;
			}
			else
			{
				ReportFailed();
			}
		}
		
		/// <summary>
		/// First a swipe that activates a kite, then, once the field is static, a double tap on a
		/// kite. Double tap is disabled during the swipe step so the swipe is the only way to
		/// activate. The two steps fail independently.
		/// </summary>
		[TutorialHandler(TutorialType.FirstKiteBonus)]
		private IEnumerator<object> TutorialFirstKiteBonus()
		{
			if (board.FindSwipeToActivateBonus(out var highlightCells, out _, 0, ItemKind.Kite))
			{
				board.SqueezePlayToCells(highlightCells);
				board.AllowDoubleTapInSqueeze = false;

				var td = new TutorialData
				{
					Text = "[]Swipe <Kite> </Kite> to activate it!",
					Highlight = SelectFingerHighlight(highlightCells[1], highlightCells[0]),
					HighlightPositionFunc = () => GetCellsCenter(highlightCells),
					BubbleWidgetOffsetFunc = w => Vector2.Down * RoomForHand,
					Position = TutorialData.PositionMode.Bottom,
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => highlightCells
				};
				td.Skippable = true;

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
			}

			yield return Task.WaitWhile(() => !board.IsFieldStatic2() || !board.IsFieldStatic());

			if (board.FindDoubleTapToActivateBonus(out var c, 0, ItemKind.Kite))
			{
				board.SqueezePlayToCells(new IntVector2[] { c });

				var td = new TutorialData
				{
					Text = "[]Also, you can double-tap <Kite> </Kite> to activate. Give it a try!",
					Highlight = Highlight.FingerDoubleTap,
					HighlightPositionFunc = () => GetCellsCenter(c),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => new IntVector2[] { c }
				};
				td.Skippable = true;

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
			}
		}
		
		/// <summary>
		/// Picks the first cell, in EnumerateCells order, whose flash bomb has no valid neighbour
		/// cell, as IsIsolatedLightning defines it. Play is squeezed to that cell and a double tap
		/// is taught.
		/// </summary>
		[TutorialHandler(TutorialType.IsolatedLightning)]
		public IEnumerator<object> TutorialIsolatedLightning()
		{
			Cell lightning = board.EnumerateCells().FirstOrDefault(c => IsIsolatedLightning(c));

			if (lightning != null)
			{
				board.SqueezePlayToCells(new IntVector2[] { lightning.Coordinate });

				var td = new TutorialData
				{
					Text = "[]Double tap DiscoBall to collect pieces for the goals.",
					Highlight = Highlight.FingerDoubleTap,
					HighlightPositionFunc = () => GetCellsCenter(lightning.Coordinate),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => new IntVector2[] { lightning.Coordinate }
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
				yield break;
			}
		}
		
		/// <summary>
		/// Needs at least two cells from FindTwoAdjacentLightnings. The pair counts as horizontal
		/// when both cells share a Y value, and that picks the two-finger highlight.
		/// </summary>
		[TutorialHandler(TutorialType.TwoLightningsBonus)]
		public IEnumerator<object> TutorialTwoLightningsBonus()
		{
			List<IntVector2> cells = board.FindTwoAdjacentLightnings();

			if (cells != null && cells.Count > 1)
			{
				IntVector2 c0 = cells[0];
				IntVector2 c1 = cells[1];
				bool horizontal = c0.Y == c1.Y;
				board.SqueezePlayToCells(cells);
				board.AllowDoubleTapInSqueeze = false;

				var td = new TutorialData
				{
					Text = "[]Swipe two bonuses to combine their power!",
					Highlight = horizontal ? Highlight.FingerTwoHorrizontal : Highlight.FingerTwoVertical,
					HighlightPositionFunc = () => GetCellsCenter(cells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => cells,
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
				yield break;
			}
		}

		/// <summary>
		/// Two lessons, ending with the tip timer at 0.5 and MaximumPriority at LineSpawn on every
		/// path. Each lesson first tries a scripted swap and falls back to a searched bonus-making
		/// match. The vertical bomb is then swiped left; the horizontal bomb is double-tapped.
		/// </summary>
		[TutorialHandler(TutorialType.LineBonus)]
		private IEnumerator<object> TutorialLineBonus()
		{
			PlayBoard.BonusSpawnResult bonusSpawnResult = new PlayBoard.BonusSpawnResult();

			board.DisableParallelMoves = true;

			// When CheckSwap succeeds but spawns no line bonus, the || evaluates
			// FindMatchToMakeBonus. That call overwrites matchCells and swapCells through its out
			// parameters.
			if ((CheckSwap(new IntVector2(3, 6), false, out var matchCells, out var swapCells, bonusSpawnResult) && bonusSpawnResult.IsLineSpawned)
			    || board.FindMatchToMakeBonus(ItemKind.VerticalBomb, out matchCells, out swapCells, out _))
			{
				board.SqueezePlayToCells(swapCells);
				SortSwapCells(swapCells, matchCells);

				var td = new TutorialData
				{
					Text = "[]You can match 4 items in a horizontal line to get a vertical line bonus.",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells
				};

				yield return ShowTutorial(td);

				Item bonus = null;

				while (bonus == null)
				{
					yield return null;
					bonus = matchCells.Select(p => board.GetCell(p).Item).FirstOrDefault(i => i != null && i.kind == ItemKind.VerticalBomb);
				}

				yield return Task.WaitWhile(() => !board.IsFieldStatic2());
				
				// As in the area bomb lesson, swapCells becomes [left neighbour, bomb], and the
				// finger is drawn from the bomb toward the left.
				if (bonus.cell != null && bonus.cell.Item == bonus && CheckSwap(bonus.cell.Coordinate + IntVector2.Left, true, out matchCells, out swapCells))
				{
					board.SqueezePlayToCells(swapCells);
					board.AllowDoubleTapInSqueeze = false;

					td = new TutorialData
					{
						Text = "[]Swipe to clear all pieces in a column.",
						Highlight = SelectFingerHighlight(swapCells[1], swapCells[0]),
						HighlightPositionFunc = () => GetCellsCenter(swapCells),
						UnlockHandler = () => board.UnsqueezePlay(),
						BoardCellsMaskFunc = () => swapCells
					};

					yield return ShowTutorial(td);

					yield return Task.WaitWhile(() => !board.IsFieldStatic2());
				}
				else
				{
					ReportFailed();
				}
			}
			else
			{
				ReportFailed();
			}

			if ((CheckSwap(new IntVector2(6, 5), true, out matchCells, out swapCells, bonusSpawnResult) && bonusSpawnResult.IsLineSpawned)
				|| board.FindMatchToMakeBonus(ItemKind.HorizontalBomb, out matchCells, out swapCells, out _))
			{
				board.SqueezePlayToCells(swapCells);
				SortSwapCells(swapCells, matchCells);

				var td = new TutorialData
				{
					Text = "[]You can match 4 items in a vertical line to get a horizontal bonus.",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells
				};

				yield return ShowTutorial(td);

				Item bonus = null;

				while (bonus == null)
				{
					yield return null;
					bonus = matchCells.Select(p => board.GetCell(p).Item).FirstOrDefault(i => i != null && i.kind == ItemKind.HorizontalBomb);
				}

				yield return Task.WaitWhile(() => !board.IsFieldStatic2());

				if (bonus.cell != null && bonus.cell.Item == bonus)
				{
					board.SqueezePlayToCells(new IntVector2[] { bonus.cell.Coordinate });

					td = new TutorialData
					{
						Text = "[]Double-tap to clear all pieces in a row.",
						Highlight = Highlight.FingerDoubleTap,
						HighlightPositionFunc = () => GetCellsCenter(bonus.cell.Coordinate),
						UnlockHandler = () => board.UnsqueezePlay(),
						BoardCellsMaskFunc = () => new IntVector2[] { bonus.cell.Coordinate }
					};

					yield return ShowTutorial(td);
				}
				else
				{
					ReportFailed();
				}
			}
			else
			{
				ReportFailed();
			}
			
			board.DisableParallelMoves = false;
			board.MatchTipTimer = 0.5f;
			board.MaximumPriority = PlayBoard.SwapPriority.LineSpawn;
		}

		/// <summary>
		/// Fixed horizontal swap at (3,2), with the extra cell (2,2) added to the mask. Swap order
		/// is not sorted: the finger runs from swapCells[1] at (4,2) to swapCells[0] at (3,2). The
		/// Y values are equal and X decreases, which gives FingerToLeft.
		/// </summary>
		[TutorialHandler(TutorialType.SlimeUFO)]
		private IEnumerator<object> TutorialSlimeUFO()
		{
			PlayBoard.BonusSpawnResult bonusSpawnResult = null;

			if (CheckSwap(new IntVector2(3, 2), true, out var matchCells, out var swapCells, bonusSpawnResult))
			{
				board.SqueezePlayToCells(swapCells);
				matchCells.Add(new IntVector2(2, 2));

				var td = new TutorialData
				{
					Text = "[]Remove Slime to get UFO out of it!",
					Highlight = SelectFingerHighlight(swapCells[1], swapCells[0]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
				yield break;
			}
		}

		/// <summary>
		/// Squeezes play to nothing, waits 1 second, then allows only Shuffle, makes it free and
		/// lifts its button above the fade. After the dialog closes, it keeps polling until the
		/// board has left power-up mode.
		/// </summary>
		[TutorialHandler(TutorialType.ShuffleBonus)]
		private IEnumerator<object> TutorialShuffleBonus()
		{
			var button = gameScreen.FindButtonForPowerUp(PowerUpType.Shuffle);

			if (button != null)
			{
				board.SqueezePlayToCells(new IntVector2[] { });
				yield return 1f;
				board.AllowedBonusesInSqueeze = new List<PowerUpType> { PowerUpType.Shuffle };
				gameScreen.MakePowerUpFree(PowerUpType.Shuffle);
				button.Layer = 4;

				var td = new TutorialData
				{
					Text = "[]Chooste the Shuffle Etch. Touch the board to mix it up.",
					HighlightPositionFunc = () => button.CalcPositionInSpaceOf(frame),
					UnlockHandler = () => board.UnsqueezePlay()
				};
				td.Skippable = true;
				td.HideGotItButton = true;
				td.Accent = Accent.HeavyFade;
				td.PopupWidget = button;
				yield return ShowTutorial(td);

				while (board.PowerUpMode != null)
				{
					yield return null;
				}
			}
			else
			{
				ReportFailed();
			}
		}

		/// <summary>
		/// Searches the board's moves for a plain swap (no bonus) where some matched cell other
		/// than leftTop has a cornerstone-kind item directly above it. The first such move is used.
		/// The cornerstone cell joins the mask, and afterwards a second dialog lists every
		/// remaining cornerstone item.
		/// </summary>
		[TutorialHandler(TutorialType.DropKB)]
		private IEnumerator<object> TutorialDropKB()
		{
			HashSet<Item> matchedItems = new HashSet<Item>();
			List<IntVector2> matchCells = null, swapCells = null;
			IntVector2 matchedItemTop = IntVector2.Zero;
			ItemKind matchedItem = ItemKind.None;

			foreach (PlayBoard.FoundMove playerMove in board.FindAllMoves())
			{
				if (playerMove.type != PlayBoard.MoveType.VerticalSwap && playerMove.type != PlayBoard.MoveType.HorizontalSwap)
				{
					continue;
				}
				
				bool swapHorizontal = playerMove.type == PlayBoard.MoveType.HorizontalSwap;
				matchedItems.Clear();

				PlayBoard.BonusSpawnResult bonusSpawnResult = new PlayBoard.BonusSpawnResult();
				board.CheckMatchForTip(playerMove.leftTop, swapHorizontal, matchedItems, bonusSpawnResult);
				// Moves that would spawn a bonus are skipped so the lesson shows a simple
				// three-match.
				if (bonusSpawnResult.IsBonusSpawned())
				{
					continue;
				}

				matchCells = matchedItems.Select(item => item.cell.Coordinate).ToList();

				bool found = false;

				// leftTop is skipped. Of the remaining cells, the first with a cornerstone above
				// it gives the highlight cell and the matched item kind.
				foreach (IntVector2 coord in matchCells)
				{
					if (coord == playerMove.leftTop)
					{
						continue;
					}

					if (!board.IsValidCell(coord + IntVector2.Up) || board.GetCell(coord + IntVector2.Up).Item == null || board.GetCell(coord + IntVector2.Up).Item.kind != ItemKind.ItemCornerstoneKind)
					{
						continue;
					}

					matchedItemTop = coord + IntVector2.Up;
					matchedItem = board.GetCell(coord).Item.kind;
					found = true;

					break;
				}

				if (!found)
				{
					continue;
				}

				IntVector2 otherPositionForSwap = playerMove.leftTop + (swapHorizontal ? IntVector2.Right : IntVector2.Down);

				if (!matchCells.Contains(playerMove.leftTop))
				{
					matchCells.Add(playerMove.leftTop);
				}

				if (!matchCells.Contains(otherPositionForSwap))
				{
					matchCells.Add(otherPositionForSwap);
				}

				swapCells = new List<IntVector2> { playerMove.leftTop, otherPositionForSwap };
				break;
			}

			if (swapCells != null)
			{
				// The swap cell holding the matched item kind is moved to the front, so the finger
				// starts on the item that completes the match under the cornerstone.
				if (matchedItem != ItemKind.None)
				{
					if (board.GetCell(swapCells[0]).Item.kind != matchedItem)
					{
						IntVector2 tmp = swapCells[0];
						swapCells[0] = swapCells[1];
						swapCells[1] = tmp;
					}
				}
				else
				{
					SortSwapCells(swapCells, matchCells);
				}

				board.SqueezePlayToCells(swapCells);
				matchCells.Add(matchedItemTop);

				var td = new TutorialData
				{
					Text = "[]Move the crayon down by matching items under it.",
					Highlight = SelectFingerHighlight(swapCells[0], swapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(swapCells),
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => matchCells
				};

				yield return ShowTutorial(td);

				board.MatchTipTimer = The.Config.MatchTipTimer + 3;

				foreach (Item item in board.EnumerateItems())
				{
					if (item.kind == ItemKind.ItemCornerstoneKind)
					{
						item.matchHighlightTimer = 2;
					}
				}

				// Waits at least 4 with the board locked so the cornerstone's drop plays out
				// before the summary dialog.
				yield return WaitTurn(4);
			}
			else
			{
				ReportFailed();
			}

			// Counts the cornerstone items still on the board after the first lesson. With none
			// left, the summary is replaced by a failure report.
			List<IntVector2> remainingDrops = board.EnumerateCells().Where(c => c.Item != null && c.Item.kind == ItemKind.ItemCornerstoneKind).Select(c => c.Coordinate).ToList();

			if (remainingDrops.Count > 0)
			{
				var td = new TutorialData
				{
					Text = "[]Drop the remaining Soldiers to win!",
					BoardCellsMaskFunc = () => remainingDrops,
					ShowGotItButton = true
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
			}
		}

		/// <summary>
		/// Three dialogs. The first presses the Shovel button. The second uses that power-up on the
		/// fixed cell (0,10), which must hold a marble marked as a cornerstone target under an
		/// unblocked cornerstone item. The third asks for the button again.
		/// </summary>
		[TutorialHandler(TutorialType.ShovelBonus)]
		private IEnumerator<object> TutorialShovelBonus()
		{
			var button = gameScreen.FindButtonForPowerUp(PowerUpType.Shovel);

			if (button != null)
			{
				board.SqueezePlayToCells(new IntVector2[] { });
				yield return 1f;
				board.AllowedBonusesInSqueeze = new List<PowerUpType> { PowerUpType.Shovel };
				gameScreen.MakePowerUpFree(PowerUpType.Shovel);
				button.Layer = 4;

				var td = new TutorialData
				{
					Text = "[]Use the UFO to remove an item and a tile under it. Activate it now!",
					Highlight = Highlight.FingerSingleTap,
					HighlightPositionFunc = () => button.CalcPositionInSpaceOf(frame),
					UnlockHandler = () => board.UnsqueezePlay()
				};
				td.Skippable = true;
				td.HideGotItButton = true;
				td.Accent = Accent.HeavyFade;
				td.PopupWidget = button;

				TaskResult<TutorialDialog> dialogRef = new TaskResult<TutorialDialog>();
				yield return ShowTutorial(td, false, dialogRef);

				dialogRef.Value.Hidden += () =>
				{
					var temp = button.CloneInplace().AsWidget;
					temp.Layer = 32;
					temp.Id = "Tmp";
					temp.Tasks.Add(Toolbox.FadeOutAndKill(temp, 0.2f));
				};

				IntVector2 targetCellPos = new IntVector2(0, 10);
				Cell cell = board.GetCellSafe(targetCellPos);
				Cell cellUpper = board.GetCellSafe(targetCellPos + IntVector2.Up);

				if (cellUpper != null && cellUpper.Item != null && cellUpper.Item.kind == ItemKind.ItemCornerstoneKind
				    && cellUpper.blocked == CellBlocker.None && cell != null && cell.Item != null && cell.Item.IsMarble && cell.cornerstoneTarget)
				{
					// Clearing the allowed power-ups and squeezing to the target cell limits the
					// next input to that one cell.
					board.AllowedBonusesInSqueeze.Clear();
					board.SqueezePlayToCells(new IntVector2[] { targetCellPos });

					// td is reused, so UnlockHandler, Skippable and HideGotItButton carry over
					// from the button dialog. Only the fields assigned here change.
					td.PopupWidget = null;
					td.Accent = Accent.Default;
					td.BoardCellsMaskFunc = () => new IntVector2[] { targetCellPos };
					td.HighlightPositionFunc = () => BoardCellPos(targetCellPos);
					td.Text = "";
					td.BubbleWidgetOffsetFunc = w => new Vector2(66666);

					// overPowerUpHint true lets ShowTutorial proceed while the game screen is in
					// its booster-activated state, which this step relies on.
					yield return ShowTutorial(td, true);
					yield return WaitTurn(2);
					button.Layer = 4;
					board.SqueezePlayToCells(new IntVector2[] { });
					board.AllowedBonusesInSqueeze = new List<PowerUpType> { PowerUpType.Shovel };

					td = new TutorialData
					{
						Text = "[]Great, keep using Flying Saucers to complete the level!",
						Highlight = Highlight.FingerSingleTap,
						Accent = Accent.HeavyFade,
						PopupWidget = button,
						HighlightPositionFunc = () => button.CalcPositionInSpaceOf(frame),
						UnlockHandler = board.UnsqueezePlay,
						Skippable = true,
						HideGotItButton = true
					};

					yield return ShowTutorial(td);
				}
				else
				{
					ReportFailed();
				}
			}
			else
			{
				ReportFailed();
			}
		}

		/// <summary>
		/// Among plain three-matches that also involve at least two armoured cells, counting the
		/// swap cells, it keeps the move whose swap pair reaches the smallest Y.
		/// </summary>
		[TutorialHandler(TutorialType.CoveredTiles)]
		private IEnumerator<object> TutorialCoveredTiles()
		{
			HashSet<Item> matchedItems = new HashSet<Item>();
			List<IntVector2> bestMatchCells = null, bestSwapCells = null;

			foreach (PlayBoard.FoundMove playerMove in board.FindAllMoves())
			{
				bool swapHorizontal = playerMove.type == PlayBoard.MoveType.HorizontalSwap;

				matchedItems.Clear();
				PlayBoard.BonusSpawnResult bonusSpawnResult = new PlayBoard.BonusSpawnResult();
				board.CheckMatchForTip(playerMove.leftTop, swapHorizontal, matchedItems, bonusSpawnResult);

				if (bonusSpawnResult.IsBonusSpawned() || matchedItems.Count != 3)
				{
					continue;
				}

				List<IntVector2> matchCells = matchedItems.Select(item => item.cell.Coordinate).ToList();
				IntVector2 otherPositionForSwap = playerMove.leftTop + (swapHorizontal ? IntVector2.Right : IntVector2.Down);

				if (!matchCells.Contains(playerMove.leftTop))
				{
					matchCells.Add(playerMove.leftTop);
				}

				if (!matchCells.Contains(otherPositionForSwap))
				{
					matchCells.Add(otherPositionForSwap);
				}

				int t = matchCells.Count(p => board.GetCell(p).armour > 0);

				if (t <= 1)
				{
					continue;
				}

				List<IntVector2> swapCells = new List<IntVector2> { playerMove.leftTop, otherPositionForSwap };

				// A candidate replaces the current best only when its minimum Y is strictly
				// smaller. For example, with a best of Y=5, a candidate at Y=3 wins, but another
				// at Y=5 is ignored and the earlier move is kept.
				if (bestSwapCells != null && bestSwapCells.Min(p => p.Y) <= swapCells.Min(p => p.Y))
				{
					continue;
				}

				bestSwapCells = swapCells;
				bestMatchCells = matchCells;
			}

			if (bestSwapCells != null)
			{
				SortSwapCells(bestSwapCells, bestMatchCells);

				board.SqueezePlayToCells(bestSwapCells);

				var td = new TutorialData
				{
					Text = "[]Match items over tiles to complete the goal.",
					Highlight = SelectFingerHighlight(bestSwapCells[0], bestSwapCells[1]),
					HighlightPositionFunc = () => GetCellsCenter(bestSwapCells),
					BubbleWidgetOffsetFunc = w => Vector2.Down * RoomForHand,
					UnlockHandler = () => board.UnsqueezePlay(),
					BoardCellsMaskFunc = () => bestMatchCells
				};

				yield return ShowTutorial(td);
			}
			else
			{
				ReportFailed();
			}
		}

		/// <summary>
		/// Same opening as the shovel lesson, but for Wind. It then needs an unblocked
		/// cornerstone-kind item at (0,2) and a marble marked as a cornerstone target at (0,8). Two
		/// text-less dialogs make the player tap the source, then the destination.
		/// </summary>
		[TutorialHandler(TutorialType.WindBonus)]
		private IEnumerator<object> TutorialWindBonus()
		{
			var button = gameScreen.FindButtonForPowerUp(PowerUpType.Wind);

			if (button != null)
			{
				board.SqueezePlayToCells(new IntVector2[] { });
				yield return 1f;
				board.AllowedBonusesInSqueeze = new List<PowerUpType> { PowerUpType.Wind };
				gameScreen.MakePowerUpFree(PowerUpType.Wind);
				button.Layer = 4;
				
				var td = new TutorialData
				{
					Text = "[]Use the Claw booster to swap two items on the board.",
					Highlight = Highlight.FingerSingleTap,
					HighlightPositionFunc = () => button.CalcPositionInSpaceOf(frame),
					HideGotItButton = true,
					Accent = Accent.HeavyFade,
					PopupWidget = button,
					UnlockHandler = () => board.UnsqueezePlay()
				};

				TaskResult<TutorialDialog> dialogRef = new TaskResult<TutorialDialog>();
				yield return ShowTutorial(td, false, dialogRef);

				dialogRef.Value.Hidden += () =>
				{
					var temp = button.CloneInplace().AsWidget;
					temp.Layer = 32;
					temp.Id = "Tmp";
					temp.Tasks.Add(Toolbox.FadeOutAndKill(temp, 0.2f));
				};

				IntVector2 cellFromPos = new IntVector2(0, 2);
				IntVector2 cellToPos = new IntVector2(0, 8);
				Cell cellFrom = board.GetCellSafe(cellFromPos);
				Cell cellTo = board.GetCellSafe(cellToPos);

				if (cellFrom != null && cellFrom.Item != null && cellFrom.Item.kind == ItemKind.ItemCornerstoneKind && cellFrom.blocked == CellBlocker.None && cellTo != null
				    && cellTo.Item != null && cellTo.Item.IsMarble && cellTo.cornerstoneTarget)
				{
					board.AllowedBonusesInSqueeze.Clear();
					board.SqueezePlayToCells(new IntVector2[] { cellFromPos });

					td = new TutorialData
					{
						Text = "",
						Highlight = Highlight.FingerSingleTap,
						BoardCellsMaskFunc = () => new IntVector2[] { cellFromPos },
						HighlightPositionFunc = () => BoardCellPos(cellFromPos),
						HideGotItButton = true,
						BubbleWidgetOffsetFunc = w => new Vector2(66666),
						UnlockHandler = () => board.UnsqueezePlay()
					};

					// Between the two taps, the squeeze moves to the destination cell and the same
					// td instance is changed, so the second dialog keeps every other setting of
					// the first.
					yield return ShowTutorial(td, true);
					board.SqueezePlayToCells(new IntVector2[] { cellToPos });

					td.BoardCellsMaskFunc = () => new IntVector2[] { cellToPos };
					td.HighlightPositionFunc = () => BoardCellPos(cellToPos);

					yield return ShowTutorial(td, true);
				}
				else
				{
					ReportFailed();
				}
			}
			else
			{
				ReportFailed();
			}
		}

		/// <summary>
		/// The source must hold an unblocked VerticalBomb and the destination a marble marked as a
		/// cornerstone target, with neither cell locked by the longboard. AddTutorialForNormalLevel
		/// runs the same check before queueing part 2.
		/// </summary>
		private bool WindPart2Validate(Cell cellFrom, Cell cellTo)
		{
			return cellFrom != null && cellFrom.Item != null && cellFrom.Item.kind == ItemKind.VerticalBomb && cellFrom.blocked == CellBlocker.None && !cellFrom.isLockedByLongboard
				&& cellTo != null && cellTo.Item != null && cellTo.Item.IsMarble && cellTo.cornerstoneTarget && !cellTo.isLockedByLongboard;
		}

		/// <summary>
		/// Repeats the Wind flow for the fixed cells windPart2CellFromPos and windPart2CellToPos,
		/// with a 0.1 pause instead of 1 second. Every dialog in this handler has empty text.
		/// </summary>
		[TutorialHandler(TutorialType.WindBonusPart2)]
		private IEnumerator<object> TutorialWindBonusPart2()
		{
			var button = gameScreen.FindButtonForPowerUp(PowerUpType.Wind);

			if (button != null)
			{
				board.SqueezePlayToCells(new IntVector2[] { });
				yield return 0.1f;
				board.AllowedBonusesInSqueeze = new List<PowerUpType> { PowerUpType.Wind };
				gameScreen.MakePowerUpFree(PowerUpType.Wind);
				button.Layer = 4;

				var td = new TutorialData
				{
					Text = "",
					Highlight = Highlight.FingerSingleTap,
					HighlightPositionFunc = () => button.CalcPositionInSpaceOf(frame),
					HideGotItButton = true,
					Accent = Accent.HeavyFade,
					PopupWidget = button,
					BubbleWidgetOffsetFunc = w => new Vector2(66666),
					UnlockHandler = () => board.UnsqueezePlay()
				};

				TaskResult<TutorialDialog> dialogRef = new TaskResult<TutorialDialog>();
				yield return ShowTutorial(td, false, dialogRef);

				dialogRef.Value.Hidden += () =>
				{
					var temp = button.CloneInplace().AsWidget;
					temp.Layer = 32;
					temp.Id = "Tmp";
					temp.Tasks.Add(Toolbox.FadeOutAndKill(temp, 0.2f));
				};

				Cell cellFrom = board.GetCellSafe(windPart2CellFromPos);
				Cell cellTo = board.GetCellSafe(windPart2CellToPos);

				if (WindPart2Validate(cellFrom, cellTo))
				{
					board.AllowedBonusesInSqueeze.Clear();
					board.SqueezePlayToCells(new IntVector2[] { windPart2CellFromPos });

					td = new TutorialData
					{
						Text = "",
						Highlight = Highlight.FingerSingleTap,
						BoardCellsMaskFunc = () => new IntVector2[] { windPart2CellFromPos },
						HighlightPositionFunc = () => BoardCellPos(windPart2CellFromPos),
						HideGotItButton = true,
						BubbleWidgetOffsetFunc = w => new Vector2(66666),
						UnlockHandler = () => board.UnsqueezePlay()
					};

					yield return ShowTutorial(td, true);
					board.SqueezePlayToCells(new IntVector2[] { windPart2CellToPos });
					td.BoardCellsMaskFunc = () => new IntVector2[] { windPart2CellToPos };
					td.HighlightPositionFunc = () => BoardCellPos(windPart2CellToPos);
					yield return ShowTutorial(td, true);
				}
				else
				{
					ReportFailed();
				}
			}
			else
			{
				ReportFailed();
			}
		}

		/// <summary>
		/// Maps a walker's graphic id to its dialog text. TutorialWalkerSmart_FindMove discards
		/// walkers with other ids, so the lookup in TutorialWalkerSmart always succeeds.
		/// </summary>
		private static Dictionary<string, string> WalkerTexts = new Dictionary<string, string>
		{
			{ "ChibiHamm", "[]Match next to Walker to reach the target!" },
			{ "ChibiWoody", "[]Match next to <WoodyChibi> </WoodyChibi> to move him along his path and help him reach the target!" },
			{ "ChibiPorkChop", "[]Match next to <EvilHamm> </EvilHamm> to move him along his path and help him reach the target!" }
		};
	}
}
