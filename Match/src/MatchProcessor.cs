/*
 * Finds groups of same-kind items on a PlayBoard and reports each group to a callback as its
 * top-left and bottom-right cells. A group is either a horizontal or vertical run of three or more
 * cells, or a 2x2 square. FindMatches scans the whole board, first filling a per-cell matchability
 * cache and switching it on for that scan. The per-cell queries and FindMatchesForTip scan only
 * the rows, columns and squares that can touch the given cells. Every scan reports a group only if
 * at least one of its cells is not frozen.
 */
using System;
using Lime;

namespace Match
{
	public class MatchProcessor
	{
		public delegate void MatchCallback(IntVector2 lt, IntVector2 rb);

		readonly PlayBoard board;
		/// <summary>
		/// Matchable flag per cell, indexed [x, y], allocated on the first FindMatches call with
		/// the board size at that time; it is read only while isCacheEnabled is true.
		/// </summary>
		bool[,] cellsMatchableCache;
		/// <summary>
		/// True only during a FindMatches scan, and not even then when dontUseCache is set, so
		/// every other entry point computes matchability directly.
		/// </summary>
		bool isCacheEnabled;

		public MatchProcessor(PlayBoard board)
		{
			this.board = board;
		}

		public void FindMatches(MatchCallback callback, bool dontUseCache = false)
		{
			if (cellsMatchableCache == null)
			{
				cellsMatchableCache = new bool[board.Width, board.Height];
			}

			for (var y = 0; y < board.Height; y++)
			{
				for (var x = 0; x < board.Width; x++)
				{
					// isCacheEnabled is still false at this point, so this computes the real value
					// (with ignoreCellStates false) rather than reading the old cache.
					cellsMatchableCache[x, y] = IsMatchableCell(board[x, y], false);
				}
			}
			isCacheEnabled = !dontUseCache;

			for (var y = 0; y < board.Height; y++)
				FindMatchesInLine(new IntVector2(0, y), IntVector2.Right, callback);

			for (var x = 0; x < board.Width; x++)
				FindMatchesInLine(new IntVector2(x, 0), IntVector2.Down, callback);

			for (var y = 0; y < board.Height - 1; y++)
			for (var x = 0; x < board.Width - 1; x++)
				FindMatches2x2(new IntVector2(x, y), callback);

			isCacheEnabled = false;
		}

		public bool IsMatchForCellExists(IntVector2 cell, bool ignoreCellStates)
		{
			bool result = false;

			// Sets result if any reported rectangle contains the cell; the cell's row and column
			// plus the four 2x2 squares holding it cover every match that can include it.
			void MatchCallback(IntVector2 lt, IntVector2 rb) => result |= cell.X >= lt.X && cell.X <= rb.X && cell.Y >= lt.Y && cell.Y <= rb.Y;

			FindMatchesInLine(new IntVector2(0, cell.Y), new IntVector2(1, 0), MatchCallback, ignoreCellStates);
			FindMatchesInLine(new IntVector2(cell.X, 0), new IntVector2(0, 1), MatchCallback, ignoreCellStates);
			FindAll2x2MatchesForCell(cell, MatchCallback, ignoreCellStates);

			return result;
		}

		public int GetMatchLengthForCell(IntVector2 cell, bool ignoreCellStates)
		{
			int result = 0;

			void MatchCallback(IntVector2 lt, IntVector2 rb)
			{
				if (cell.X < lt.X || cell.X > rb.X || cell.Y < lt.Y || cell.Y > rb.Y)
					return;

				// Area of the match rectangle: a row run from x=2 to x=4 gives d=(3,1), so 3; a
				// 2x2 square gives 4.
				var d = rb - lt + IntVector2.One;
				result = Math.Max(result, d.X.Abs() * d.Y.Abs());
			}

			FindMatchesInLine(new IntVector2(0, cell.Y), new IntVector2(1, 0), MatchCallback, ignoreCellStates);
			FindMatchesInLine(new IntVector2(cell.X, 0), new IntVector2(0, 1), MatchCallback, ignoreCellStates);
			FindAll2x2MatchesForCell(cell, MatchCallback, ignoreCellStates);

			return result;
		}

		/// <summary>
		/// Scans the lines and 2x2 squares through leftTop and its right (horizontal) or lower
		/// neighbour, so a square holding both cells may be reported twice.
		/// </summary>
		public void FindMatchesForTip(IntVector2 leftTop, bool horizontal, MatchCallback matchFunc)
		{
			if (horizontal)
			{
				FindMatchesInLine(new IntVector2(0, leftTop.Y), new IntVector2(1, 0), matchFunc);
				FindMatchesInLine(new IntVector2(leftTop.X, 0), new IntVector2(0, 1), matchFunc);
				FindMatchesInLine(new IntVector2(leftTop.X + 1, 0), new IntVector2(0, 1), matchFunc);
				FindAll2x2MatchesForCell(leftTop, matchFunc);
				FindAll2x2MatchesForCell(leftTop + IntVector2.Right, matchFunc);
			}
			else
			{
				FindMatchesInLine(new IntVector2(leftTop.X, 0), new IntVector2(0, 1), matchFunc);
				FindMatchesInLine(new IntVector2(0, leftTop.Y), new IntVector2(1, 0), matchFunc);
				FindMatchesInLine(new IntVector2(0, leftTop.Y + 1), new IntVector2(1, 0), matchFunc);
				FindAll2x2MatchesForCell(leftTop, matchFunc);
				FindAll2x2MatchesForCell(leftTop + IntVector2.Down, matchFunc);
			}
		}

		void FindAll2x2MatchesForCell(IntVector2 cell, MatchCallback matchFunc, bool ignoreCellStates = false)
		{
			// Squares whose top-left is the cell or its left, upper or upper-left neighbour; those
			// off the board are dropped by FindMatches2x2.
			for (var dx = -1; dx <= 0; dx++)
				for (var dy = -1; dy <= 0; dy++)
					FindMatches2x2(cell + new IntVector2(dx, dy), matchFunc, ignoreCellStates);
		}

		void FindMatches2x2(IntVector2 cur, MatchCallback callback, bool ignoreCellStates = false)
		{
			if (!board.IsValidCell(cur))
				return;

			var c0 = board[cur.X, cur.Y];

			if (!IsMatchableCell(c0, ignoreCellStates))
				return;

			var kind = c0.Item.kind;
			bool isNotFrozen = false;

			for (var dy = 0; dy < 2; dy++)
			{
				for (var dx = 0; dx < 2; dx++)
				{
					if (!board.IsValidCell(cur.X + dx, cur.Y + dy))
						return;

					var c = board[cur.X + dx, cur.Y + dy];
					if (!IsMatchableCell(c, ignoreCellStates) || c.Item.kind != kind)
						return;

					if (!c.IsItemFrozen)
						isNotFrozen = true;
				}
			}

			if (isNotFrozen)
				callback(cur, cur + IntVector2.One);
		}

		/// <summary>
		/// Walks from cur by step until leaving the board, tracking the current run's kind and
		/// length; when a cell breaks the run, a run of three or more is reported from cur -
		/// step*len to cur - step, e.g. kinds A A A B at x=0..3 report (0,y) to (2,y).
		/// </summary>
		void FindMatchesInLine(IntVector2 cur, IntVector2 step, MatchCallback callback, bool ignoreCellStates = false)
		{
			var currentKind = ItemKind.None;
			var currentLen = 0;
			bool isNotFrozen = false;
			for (; cur.X >= 0 && cur.X < board.Width && cur.Y >= 0 && cur.Y < board.Height; cur += step)
			{
				var c = board[cur.X, cur.Y];
				if (IsMatchableCell(c, ignoreCellStates) && c.Item.kind == currentKind)
				{
					currentLen++;

					if (!c.IsItemFrozen)
						isNotFrozen = true;

					continue;
				}
				if (currentLen > 2 && isNotFrozen)
					callback(cur - step * currentLen, cur - step);
				if (!IsMatchableCell(c, ignoreCellStates))
				{
					currentKind = ItemKind.None;
					currentLen = 0;
					isNotFrozen = false;
					continue;
				}
				currentKind = c.Item.kind;
				currentLen = 1;
				isNotFrozen = !c.IsItemFrozen;
			}
			// A run that reaches the board edge is reported here, where cur is one step past its
			// last cell.
			if (currentLen > 2 && isNotFrozen)
				callback(cur - step * currentLen, cur - step);
		}

		bool IsMatchableCell(Cell c, bool ignoreCellStates)
		{
			if (isCacheEnabled)
			{
				// Cached values ignore the ignoreCellStates argument.
				return c != null && cellsMatchableCache[c.X, c.Y];
			}

			return
				c != null &&
				c.Item != null &&
				!c.Item.autoDestroyBonus &&
				c.Item.IsMarble &&
				c.blocked != CellBlocker.Desert &&
				c.blocked != CellBlocker.Lock &&
				!c.IsGalantine &&
				!c.isLockedByLongboard &&
				c.Item.DontMatchTimer == 0 &&
				(ignoreCellStates ||
				c.state == CellState.None ||
				c.state == CellState.TestingForMatch ||
				c.state == CellState.Falling ||
				c.state == CellState.Landed);
		}
	}
}
