/*
 * Rearranges the items on a PlayBoard by swapping pairs of cells until the board reaches an
 * acceptable state. Do chooses random or smart mode, and both modes call TryShuffle repeatedly.
 * Each attempt first plants matches (a same-kind group is moved into a match-3 or bonus-shaped
 * position), then pairs up the remaining shufflable cells at random, applies every swap and undoes
 * them all if the result fails the match/move check. The reservedForShuffle flag on cells is the
 * shared state: it is cleared at the start of each attempt and marks cells already used so none is
 * swapped twice. When an attempt is kept, the swapped cells get a flying animation, a sound plays,
 * and a turn starts unless one is already running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match
{
	public class Shuffle
	{
		/// <summary>
		/// True when some attempt was kept; on false every attempt was reverted and the board is
		/// unchanged.
		/// </summary>
		public static bool Do(PlayBoard board, bool allowMatches, bool preferBonus)
		{
			var shuffle = new Shuffle(board);
			if (preferBonus)
			{
				return shuffle.ShuffleSmart(allowMatches);
			}
			else
			{
				return shuffle.ShuffleRandom(allowMatches);
			}
		}

		private readonly PlayBoard board;

		private Shuffle(PlayBoard board)
		{
			this.board = board;
		}

		/// <summary>
		/// Makes up to 10 attempts that forbid matches (only when matches are disallowed), then 10
		/// that allow them with no planted match, then one allowing matches with one planted match,
		/// for at most 21 attempts.
		/// </summary>
		bool ShuffleRandom(bool allowMatches)
		{
			if (!allowMatches)
			{
				for (var i = 0; i < 10; ++i)
				{
					if (TryShuffle(false, 0, false)) return true;
				}
			}
			for (var i = 0; i < 10; ++i)
			{
				if (TryShuffle(true, 0, false)) return true;
			}
			if (TryShuffle(true, 1, false)) return true;
			return false;
		}

		/// <summary>
		/// Each attempt plants up to five matches, preferring bonus shapes; there is no last-chance
		/// attempt, so at most 20 attempts are made.
		/// </summary>
		bool ShuffleSmart(bool allowMatches)
		{
			if (!allowMatches)
			{
				for (var i = 0; i < 10; ++i)
				{
					if (TryShuffle(false, 5, true)) return true;
				}
			}
			for (var i = 0; i < 10; ++i)
			{
				if (TryShuffle(true, 5, true)) return true;
			}
			return false;
		}

		bool TryShuffle(bool allowMatches, int validMovesCount, bool preferBonus)
		{
			// Clears reservations left by the previous attempt, including reverted ones.
			for (int x = 0; x < board.Width; ++x)
			{
				for (int y = 0; y < board.Height; ++y)
				{
					if (board[x, y] != null) board[x, y].reservedForShuffle = false;
				}
			}
			List<SwapPair> swapPairs = new List<SwapPair>();
			// Each call may add no swaps when no kind has three shufflable items or no free target
			// position remains.
			for (int i = 0; i < validMovesCount; ++i)
			{
				AddValidMoveSwaps(swapPairs, preferBonus);
			}
			SwapPair oneSwap;
			// Pairs the remaining free cells at random until fewer than two are left; an odd cell
			// stays in place.
			while (FindSwapPair(out oneSwap))
			{
				swapPairs.Add(oneSwap);
			}
			if (swapPairs.Count == 0)
				return false;
			foreach (SwapPair pair in swapPairs)
			{
				board.SwapItems(pair.pos1, pair.pos2);
			}

			// Keep the swap only when (!allowMatches && board has no matches && has moves)
			//  or (allowMatches && board has matches or moves), otherwise swap back
			if ((allowMatches && !board.HasMatches() && !board.HasMoves()) ||
					(!allowMatches && (board.HasMatches() || !board.HasMoves())))
			{
				// No two pairs share a cell, because every position used is reserved, so applying
				// the same swaps again restores the board.
				foreach (SwapPair pair in swapPairs)
				{
					board.SwapItems(pair.pos1, pair.pos2);
				}
				return false;
			}
			else
			{
				foreach (SwapPair pair in swapPairs)
				{
					// Both cells of a pair animate, each from the other cell's position.
					StartShuffleFlyingEffect(pair.pos1, pair.pos2);
					StartShuffleFlyingEffect(pair.pos2, pair.pos1);
				}
				The.SoundManager.PlaySound("Shuffle", null, 0f, 50, 1f, 0.5f, 1f, false);
				// Begins a turn only when none is already being processed.
				if (!board.processingTurn)
				{
					board.BeginTurn(true);
				}
				return true;
			}
		}

		private struct SwapPair
		{
			public IntVector2 pos1;
			public IntVector2 pos2;
		}

		/// <summary>
		/// Plants one match by swapping items of the largest same-kind group into a target
		/// position. Example: target (0,0),(1,1),(2,0) with group (0,0),(4,4),(5,2): (0,0) is in
		/// both and stays put, (1,1) swaps with (4,4) and (2,0) with (5,2).
		/// </summary>
		private void AddValidMoveSwaps(List<SwapPair> swapPairs, bool preferBonus)
		{
			// Find items for valid match
			IntVector2[] matchItems = FindItemsForValidMatch();
			if (matchItems == null) return;

			// Find suitable place to put match
			var validPosition = FindValidPosition(preferBonus, matchItems.Length);
			if (validPosition == null) return;

			// Reserve items of suitable place for not touching them while shuffling
			for (int i = 0; i < validPosition.Length; ++i)
			{
				for (int j = 0; j < matchItems.Length; ++j)
				{
					if (validPosition[i] == matchItems[j])
						board.GetCell(validPosition[i]).reservedForShuffle = true;
				}
			}

			// Make fake swap pairs
			for (int i = 0; i < validPosition.Length; ++i) // Items in valid position
			{
				// Each unreserved target cell takes the first group item still unreserved.
				var validPositionItem = validPosition[i];
				var matchPositionItem = LogicBoard.InvalidCell;
				if (board.GetCell(validPositionItem).reservedForShuffle) continue; // Skip reserved items
				for (int j = 0; j < matchItems.Length; ++j) // Items for match
				{
					if (board.GetCell(matchItems[j]).reservedForShuffle) continue; // Skip reserved items
					matchPositionItem = matchItems[j];
					break;
				}
				if (matchPositionItem == LogicBoard.InvalidCell) continue; // All items for match are busy
				board.GetCell(matchPositionItem).reservedForShuffle = true;
				board.GetCell(validPositionItem).reservedForShuffle = true;
				swapPairs.Add(new SwapPair { pos1 = matchPositionItem, pos2 = validPositionItem });
			}
		}

		/// <summary>
		/// Reserves a random free cell, then a second one. If no second cell is found, the first
		/// reservation is released and both out positions are LogicBoard.InvalidCell, or the first
		/// position stays set.
		/// </summary>
		private bool FindSwapPair(out SwapPair pair)
		{
			var pos1 = LogicBoard.InvalidCell;
			var pos2 = LogicBoard.InvalidCell;

			if (board.SpecificCellPositions(CanShuffleCell).ForRandomIn(pos => {
				pos1 = pos;
				board.GetCell(pos1).reservedForShuffle = true;
			})) {
				if (board.SpecificCellPositions(CanShuffleCell).ForRandomIn(pos => {
					pos2 = pos;
					board.GetCell(pos2).reservedForShuffle = true;
				})) {
					pair.pos1 = pos1;
					pair.pos2 = pos2;
					return true;
				}
				else {
					board.GetCell(pos1).reservedForShuffle = false;
				}
			}

			pair.pos1 = pos1;
			pair.pos2 = pos2;

			return false;
		}

		private void StartShuffleFlyingEffect(IntVector2 from, IntVector2 to)
		{
			// The destination cell restarts its timer in FlyingTo, with an offset equal to the
			// source center minus its own center.
			var cell = board.GetCell(to);
			cell.state = CellState.FlyingTo;
			cell.timer = 0;
			cell.flyingOffset = board.CellCenter(from) - board.CellCenter(to);
		}

		/// <summary>
		/// True only if every position passes CanShuffleCell; an empty array passes.
		/// </summary>
		bool CanShuffle(IntVector2[] position)
		{
			for (int i = 0; i < position.Length; ++i)
			{
				if (!CanShuffleCell(position[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// With preferBonusPositions it tries bonus shapes having at most maxTargets target cells,
		/// and falls back to match-3 positions when none fits. It returns a random position whose
		/// cells can all be shuffled, or null.
		/// </summary>
		IntVector2[] FindValidPosition(bool preferBonusPositions, int maxTargets)
		{
			List<IntVector2[]> validPositions = new List<IntVector2[]>();
			if (preferBonusPositions)
			{
				validPositions = EnumerateBonusPositions(maxTargets).Where(p => CanShuffle(p)).ToList();
			}
			if (validPositions.Count == 0)
			{
				validPositions =
					(from p in EnumerateMatch3Positions()
					 where CanShuffle(p)
					 select p).ToList();
			}
			if (validPositions.Count > 0)
			{
				return validPositions.Random();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Groups shufflable cells by item kind, skipping negative kinds, and returns one of the
		/// largest groups at random if it has at least 3 cells. Example: A:4, B:4, C:2 gives A or
		/// B.
		/// </summary>
		IntVector2[] FindItemsForValidMatch()
		{
			Dictionary<ItemKind, List<IntVector2>> itemsByKind = new Dictionary<ItemKind, List<IntVector2>>();
			for (int y = 0; y < board.Height; ++y)
			{
				for (int x = 0; x < board.Width; ++x)
				{
					if (!CanShuffleCell(new IntVector2(x, y)))
						continue;
					var itemKind = board[x, y].Item.kind;
					if (itemKind < 0)
						continue;
					List<IntVector2> group;
					if (!itemsByKind.TryGetValue(itemKind, out group))
					{
						group = new List<IntVector2>();
						itemsByKind[itemKind] = group;
					}
					group.Add(new IntVector2(x, y));
				}
			}

			if (itemsByKind.Count > 0)
			{
				var maxGroupSize = itemsByKind.Max(kv => kv.Value.Count);
				if (maxGroupSize >= 3)
				{
					return
						itemsByKind
						.Where(kv => kv.Value.Count == maxGroupSize)
						.Select(kv => kv.Value)
						.GetRandom()
						.ToArray();

				}
			}
			return null;
		}

		/// <summary>
		/// A cell qualifies only if it is unreserved, idle, unblocked, not about to fall or take
		/// damage, and holds an item that is not a cornerstone, flash bomb, blocker bomb, trash or
		/// turn-limited item.
		/// </summary>
		private bool CanShuffleCell(IntVector2 cellPos)
		{
			var cell = board.GetCell(cellPos);
			return cell != null && !cell.reservedForShuffle && cell.Item != null 
				&& cell.state == CellState.Normal 
				&& cell.lockedFromFallingTimer <= 0
				&& !cell.DamagePending
				&& cell.blocked == CellBlocker.None
				&& cell.Item.kind != ItemKind.ItemCornerstoneKind
				&& cell.Item.kind != ItemKind.ItemFlashBombKind
				&& !cell.Item.IsTrash
				&& cell.Item.turnLimit <= 0
				&& cell.Item.kind != ItemKind.ItemBlockerBombKind
				&& !cell.isLockedByLongboard;
		}

		/// <summary>
		/// Yields three-cell sets that a single swap can line up. Triples span three columns (or
		/// rows), with one cell offset by one; the neighbour of the odd cell on the line must hold
		/// a swappable item. Example: u=(1,0,0) gives (x,y+1),(x+1,y),(x+2,y) and requires (x,y).
		/// Doubles are x, x+1, x+3 with x+2 swappable, or the mirror form.
		/// </summary>
		IEnumerable<IntVector2[]> EnumerateMatch3Positions()
		{
			// Horizontal triples
			for (int y = 0; y < board.Height - 1; ++y)
			{
				for (int x = 0; x < board.Width - 2; ++x)
				{
					for (int u1 = 0; u1 < 2; ++u1)
						for (int u2 = 0; u2 < 2; ++u2)
							for (int u3 = 0; u3 < 2; ++u3)
							{
								// All offsets equal would be a straight line that needs no swap,
								// so it is skipped.
								if (u1 == u2 && u1 == u3)
									continue;
								if (u2 == u3 && !CanSwapWith(x, y + 1 - u1))
									continue;
								if (u1 == u3 && !CanSwapWith(x + 1, y + 1 - u2))
									continue;
								if (u1 == u2 && !CanSwapWith(x + 2, y + 1 - u3))
									continue;
								yield return new IntVector2[]
								{
									new IntVector2(x, y + u1),
									new IntVector2(x + 1, y + u2),
									new IntVector2(x + 2, y + u3)
								};
							}
				}
			}

			// Vertical triples
			for (int y = 0; y < board.Height - 2; ++y)
			{
				for (int x = 0; x < board.Width - 1; ++x)
				{
					for (int u1 = 0; u1 < 2; ++u1)
						for (int u2 = 0; u2 < 2; ++u2)
							for (int u3 = 0; u3 < 2; ++u3)
							{
								if (u1 == u2 && u1 == u3)
									continue;
								if (u2 == u3 && !CanSwapWith(x + 1 - u1, y))
									continue;
								if (u1 == u3 && !CanSwapWith(x + 1 - u2, y + 1))
									continue;
								if (u1 == u2 && !CanSwapWith(x + 1 - u3, y + 2))
									continue;
								yield return new IntVector2[]
								{
									new IntVector2(x + u1, y),
									new IntVector2(x + u2, y + 1),
									new IntVector2(x + u3, y + 2)
								};
							}
				}
			}

			// Horizontal doubles
			for (int y = 0; y < board.Height; ++y)
			{
				for (int x = 0; x < board.Width - 3; ++x)
				{
					if (CanSwapWith(x + 2, y))
					{
						yield return new IntVector2[]
						{
							new IntVector2(x, y),
							new IntVector2(x + 1, y),
							new IntVector2(x + 3, y)
						};
					}
					if (CanSwapWith(x + 1, y))
					{
						yield return new IntVector2[]
						{
							new IntVector2(x, y),
							new IntVector2(x + 2, y),
							new IntVector2(x + 3, y)
						};
					}
				}
			}

			// Vertical doubles
			for (int y = 0; y < board.Height - 3; ++y)
			{
				for (int x = 0; x < board.Width; ++x)
				{
					if (CanSwapWith(x, y + 2))
					{
						yield return new IntVector2[]
						{
							new IntVector2(x, y),
							new IntVector2(x, y + 1),
							new IntVector2(x, y + 3)
						};
					}
					if (CanSwapWith(x, y + 1))
					{
						yield return new IntVector2[]
						{
							new IntVector2(x, y),
							new IntVector2(x, y + 2),
							new IntVector2(x, y + 3)
						};
					}
				}
			}
		}

		/// <summary>
		/// Each map is tried in four mirror images (as-is, flipped in X, flipped in Y, flipped in
		/// both) at every offset where it fits the board. It yields the cells marked '#' when every
		/// '*' cell can be swapped and the '#' count is at most maxTargets.
		/// </summary>
		IEnumerable<IntVector2[]> EnumerateBonusPositions(int maxTargets)
		{
			var forms = new List<Func<IntVector2, IntVector2, IntVector2>>()
			{
				(xy, size) => xy,
				(xy, size) => new IntVector2(size.X - xy.X - 1, xy.Y),
				(xy, size) => new IntVector2(xy.X, size.Y - xy.Y - 1),
				(xy, size) => new IntVector2(size.X - xy.X - 1, size.Y - xy.Y - 1),
			};

			foreach (var map in bonusMaps)
			{
				var size = new IntVector2(map.First().Length, map.Length);
				foreach (var form in forms)
				{
					for (int x = 0; x <= board.Width - size.X; ++x)
					{
						for (int y = 0; y <= board.Height - size.Y; ++y)
						{
							bool good = true;
							var offset = new IntVector2(x, y);
							int count = 0;
							for (int x1 = 0; x1 < size.X; ++x1)
							{
								for (int y1 = 0; y1 < size.Y; ++y1)
								{
									var srcpos = new IntVector2(x1, y1);
									var target = form(srcpos, size);
									// Rows are indexed first; size.X comes from the first row, so
									// every row of a map must have that length.
									char c = map[target.Y][target.X];
									good = good && (c != '*' || CanSwapWith(offset + srcpos));
									if (c == '#')
										count++;
								}
							}
							if (good && count <= maxTargets)
							{
								var lst = new List<IntVector2>();
								for (int x1 = 0; x1 < size.X; ++x1)
								{
									for (int y1 = 0; y1 < size.Y; ++y1)
									{
										var srcpos = new IntVector2(x1, y1);
										var target = form(srcpos, size);
										char c = map[target.Y][target.X];
										if (c == '#')
											lst.Add(offset + srcpos);
									}
								}
								yield return lst.ToArray();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Looser than CanShuffleCell: reserved, locked or blocked cells pass as long as they hold
		/// a non-cornerstone item.
		/// </summary>
		bool CanSwapWith(int x, int y)
		{
			return board.IsValidCell(x, y) && board[x, y].Item != null && board[x, y].Item.kind != ItemKind.ItemCornerstoneKind;
		}

		bool CanSwapWith(IntVector2 xy)
		{
			return CanSwapWith(xy.X, xy.Y);
		}

		/// <summary>
		/// In each map '#' marks a cell to receive the group's items and '*' a cell whose item must
		/// be swappable. In the first map, swapping '*' with the '#' below it leaves four targets
		/// in a row.
		/// </summary>
		static List<string[]> bonusMaps = new List<string[]>()
		{
			new string[]
			{
				"##*#",
				"..#.",
			},
			new string[]
			{
				"#.",
				"*#",
				"#.",
				"#.",
			},
			new string[]
			{
				"##*##",
				"..#..",
			},
			new string[]
			{
				"#.",
				"#.",
				"*#",
				"#.",
				"#.",
			},
			new string[]
			{
				"##.",
				"#*#",
			},
			new string[]
			{
				".#",
				"#*",
				"##",
			},
			new string[]
			{
				"..#.",
				"##*#",
				"..#.",
			},
			new string[]
			{
				".#.",
				"#*#",
				".#.",
				".#.",
			},
			new string[]
			{
				"##*#",
				"..#.",
				"..#.",
			},
			new string[]
			{
				"#..",
				"*##",
				"#..",
				"#..",
			},
		};
	}
}
