/*
 * Finds the moves available to the player and defines the small record types the play board uses
 * for matches, scoring, effects and tornadoes. MovesFinder spreads its scan over many calls: each
 * Advance call checks one candidate swap through the board's CheckMatchForTip, and a final step
 * adds every double-tappable cell, all collected into FoundMoves. FindAllMoves runs the same scan
 * to the end in a single call. FlyingCellScoreEffect moves a widget toward a target through the
 * widget's Updated event and then calls OnFinish.
 */
using System;
using System.Collections.Generic;
using Lime;


namespace Match
{
	public partial class PlayBoard : Board
	{
		public partial class MovesFinder
		{
			/// <summary>
			/// Each call checks the candidate at tipCheckCounter: vertical swaps first, then
			/// horizontal swaps, then one step for all double taps. For example, on a 3x3 board
			/// there are 6 vertical and 6 horizontal swaps, so counters 0 to 5 are vertical, 6 to
			/// 11 are horizontal, and 12 handles double taps.
			/// </summary>
			public bool Advance()
			{
				int width = board.width;
				int height = board.height;
				// A negative counter disables the scan, and the counter is not advanced.
				if (tipCheckCounter < 0) {
					return false;
				}
				int verticalSwapCount = width * (height - 1);
				int horizontalSwapCount = height * (width - 1);
				int swapCount = verticalSwapCount + horizontalSwapCount;
				if (tipCheckCounter == 0) {
					FoundMoves.Clear();
				}
				if (tipCheckCounter < verticalSwapCount) {
					var pos = new IntVector2();
					// Vertical swaps are numbered column by column. With height 3, counter 5 gives
					// X=2, Y=1.
					pos.X = tipCheckCounter / (height - 1);
					pos.Y = tipCheckCounter - pos.X * (height - 1);
					int priority = (int)board.CheckMatchForTip(pos, false, null, null, null, null).Priority;
					// A negative priority means the swap makes no match, so the move is not
					// recorded.
					if (priority >= 0) {
						FoundMoves.Add(new FoundMove(pos, MoveType.VerticalSwap, priority));
					}
				} else if (tipCheckCounter < swapCount) {
					int index = tipCheckCounter - verticalSwapCount;
					var pos = new IntVector2();
					// Horizontal swaps are numbered row by row. With width 3, index 3 gives Y=1,
					// X=1.
					pos.Y = index / (width - 1);
					pos.X = index - pos.Y * (width - 1);
					int priority = (int)board.CheckMatchForTip(pos, true, null, null, null, null).Priority;
					if (priority >= 0) {
						FoundMoves.Add(new FoundMove(pos, MoveType.HorizontalSwap, priority));
					}
				} else if (tipCheckCounter == swapCount) {
					// Every double-tap move gets this same fixed priority.
					const int doubleTapPriority = 7;
					for (int x = 0; x < width; x++) {
						for (int y = 0; y < height; y++) {
							if (board.cells[x, y] != null && board.CanDoubleTapCell(board.cells[x, y])) {
								FoundMoves.Add(new FoundMove(new IntVector2(x, y), MoveType.DoubleTap, doubleTapPriority));
							}
						}
					}
				} else {
					// Calls after the scan has finished return false. If nothing was found, the
					// counter is reset so that the next call starts a new scan and clears the
					// list.
					if (FoundMoves.Count == 0) {
						tipCheckCounter = 0;
					}
					return false;
				}
				tipCheckCounter++;
				// This is true only on the call that finishes the double-tap step.
				return tipCheckCounter == swapCount + 1;
			}

			public bool AreAllMovesFound()
			{
				int verticalSwapCount = board.width * (board.height - 1);
				int horizontalSwapCount = board.height * (board.width - 1);
				int swapCount = verticalSwapCount + horizontalSwapCount;
				return tipCheckCounter == swapCount + 1;
			}

			public void FindAllMoves()
			{
				// Advance is called until the counter reaches swapCount + 1.
				Start();
				while (!AreAllMovesFound()) {
					Advance();
				}
			}
		}

		public class Tornado
		{
			public Widget widget;
			public IntVector2 currentCell;
			public IntVector2 previousCell;
			public bool moving;
			public Vector2 moveSource;
			public Vector2 moveTarget;
			public float moveTime;
		}

		private class CellScore
		{
			public IntVector2 coord;
			public int score;
			public int combo;
			public ItemKind color;
			public CellScoreType type;
			public bool AbovePowerUpEffect;
			public Vector2? floatCoord;
		}

		private class MatchInfo
		{
			public List<IntVector2> OpenedMysteryBoxes;
		}

		private class FlyingCellScoreEffect
		{
			private Widget flyingThing;
			private Vector2 targetPos;
			private float totalTime;
			private float time;
			public Action OnFinish;

			public FlyingCellScoreEffect(Widget flyingThing, Widget target)
			{
				this.flyingThing = flyingThing;
				targetPos = target.CalcCenterInSpaceOf(flyingThing.ParentWidget);
			}

			public void Start()
			{
				// Travel time is distance divided by 1200 units per second, clamped between 0.1
				// and DefaultTurnLimitDieTime. A distance of 600 gives 0.5 if that lies within the
				// clamp.
				totalTime = ((targetPos - flyingThing.Position).Length / 1200f).Clamp(0.1f, DefaultTurnLimitDieTime);
				flyingThing.Updated += Update;
			}

			private void Update(float dt)
			{
				time += dt;
				// Each frame lerps from the current position. The squared factor reaches 1 at
				// totalTime, so the widget lands exactly on the target before the handler
				// unsubscribes.
				float amount = (time / totalTime).Min(1f).Sqr();
				flyingThing.Position = Vector2.Lerp(amount, flyingThing.Position, targetPos);
				if (time >= totalTime) {
					flyingThing.Updated -= Update;
					OnFinish.SafeInvoke();
				}
			}
		}

		public class MatchRec
		{
			public IntVector2 lt;
			public IntVector2 rb;
			public IntVector2 swapPoint;
			public ItemKind color;
			public int breakScore;
			public bool crossSpawn;
			public bool usedInBonusSpawn;
			public bool suspended;

			public MatchRec(IntVector2 lt, IntVector2 rb, ItemKind color)
			{
				this.lt = lt;
				this.rb = rb;
				this.color = color;
				// The swap point stays invalid until the code that finds the match assigns it.
				swapPoint = LogicBoard.InvalidCell;
			}

			public int Length
			{
				// Counts the cells in the inclusive rectangle. For example, lt (2,3) and rb (4,3)
				// give 3.
				get { return (rb.X - lt.X + 1) * (rb.Y - lt.Y + 1); }
			}

			public bool CheckIntersection(MatchRec other)
			{
				// Overlap test with inclusive bounds, so sharing a single cell counts as
				// intersecting.
				return lt.X <= other.rb.X && rb.X >= other.lt.X && lt.Y <= other.rb.Y && rb.Y >= other.lt.Y;
			}

			public MatchType Type
			{
				get
				{
					// A 2x2 rectangle is a square and a single row is horizontal. Any other shape
					// is reported as vertical.
					if (rb - lt == IntVector2.One) {
						return MatchType.Square;
					}
					if (lt.Y == rb.Y) {
						return MatchType.Horizontal;
					}
					return MatchType.Vertical;
				}
			}

			public IEnumerable<IntVector2> Cells
			{
				get
				{
					// Cells are yielded column by column, top to bottom within each column.
					for (int x = lt.X; x <= rb.X; x++) {
						for (int y = lt.Y; y <= rb.Y; y++) {
							yield return new IntVector2(x, y);
						}
					}
				}
			}
		}

		public class MatchedCell
		{
			public IntVector2? spawnsBonus;
			public List<MatchRec> matches = new List<MatchRec>();
		}

		public class SwapData
		{
			public DamageReason swipeBonusActivation;
			public HashSet<IntVector2> hitCellsByMatch;
		}

		public class BonusSpawnResult
		{
			public bool IsLightningSpawned;
			public bool IsKiteSpawned;
			public bool IsLineSpawned;
			public bool IsAreaBombSpawned;

			public bool IsBonusSpawned()
			{
				return IsLightningSpawned || IsKiteSpawned || IsLineSpawned || IsAreaBombSpawned;
			}
		}

		public struct MatchTipRec
		{
			public readonly SwapPriority Priority;
			public readonly List<Item> MatchedItems;

			public MatchTipRec(SwapPriority priority, List<Item> matchedItems = null)
			{
				Priority = priority;
				MatchedItems = matchedItems;
			}
		}

		private class KiteMoveParams
		{
			public float RightLeaning;
			public float Speed;
			public int DelaySteps;
		}
	}
}
