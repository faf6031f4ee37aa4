/*
 * Converts the state of one waffle on a board to a base64 string and applies such a string back
 * onto a board. EncodeWaffle takes the bounding box of the waffle's cells and maps every non-null
 * cell in it to a code from 0 to 15. It then orders the codes present by frequency and writes the
 * box, the code table and, for each cell, the index of its code in that table. DecodeWaffle reads
 * the fields in the same order and walks the box the same way, x outer and y inner, skipping null
 * cells. It sets each cell's blockers and links the cell to a new Waffle. Decoding stays aligned
 * only if the board has null cells in the same places as the board that was encoded.
 */
namespace Match
{
	using System;
	using System.Collections.Generic;
	using Lime;

	public static class WaffleHelper
	{
		public static string EncodeWaffle(Waffle waffle, LogicBoard board)
		{
			// Min starts at int.MaxValue and max at int.MinValue, so the first matching cell sets
			// both. If no cell matches, min stays above max and the check below throws.
			IntVector2 minPoint = new IntVector2(int.MaxValue);
			IntVector2 maxPoint = new IntVector2(int.MinValue);
			for (int xCell = 0; xCell < board.Width; xCell++) {
				for (int yCell = 0; yCell < board.Height; yCell++) {
					var cell = board.Cells[xCell, yCell];
					if (cell != null && cell.waffle == waffle) {
						if (!cell.IsWaffle) {
							throw new Lime.Exception("Waffle incostistency");
						}
						var cellPoint = new IntVector2(xCell, yCell);
						minPoint = IntVector2.Min(minPoint, cellPoint);
						maxPoint = IntVector2.Max(maxPoint, cellPoint);
					}
				}
			}
			if (minPoint.X > maxPoint.X || minPoint.Y > maxPoint.Y) {
				throw new Lime.Exception("No cells for waffle");
			}
			// Example: waffle cells spanning x 2..4 and y 5..6 give a 3 by 2 box with origin
			// (2,5).
			var boundsWidth = maxPoint.X - minPoint.X + 1;
			var boundsHeight = maxPoint.Y - minPoint.Y + 1;

			// Counts every non-null cell in the box, including cells outside this waffle, which
			// get code 0.
			var codeHistogram = new int[16];
			for (int x = 0; x < boundsWidth; x++) {
				for (int y = 0; y < boundsHeight; y++) {
					var cell = board.Cells[minPoint.X + x, minPoint.Y + y];
					if (cell != null) {
						codeHistogram[CellToCode(cell, waffle)]++;
					}
				}
			}

			var quickMap = new List<Tuple<int, int>>();
			for (int i = 0; i < codeHistogram.Length; i++) {
				if (codeHistogram[i] > 0) {
					quickMap.Add(Tuple.Create(i, codeHistogram[i]));
				}
			}
			// Most frequent code first, so it gets index 0. Ties may come in any order, which is
			// harmless because the table itself is written to the stream.
			quickMap.Sort((a, b) => b.Item2.CompareTo(a.Item2));
			if (quickMap.Count == 0) {
				throw new Lime.Exception("EncodeWaffle internal error");
			}
			// Example: 5 cells with code 3 and 1 with code 0 give quickMap [(3,5),(0,1)], maxCode
			// 1, reverseMap[3]=0 and reverseMap[0]=1.
			int maxCode = quickMap.Count - 1;

			var reverseMap = new int[16];
			var bs = new BitStream(16);
			bs.WriteDimension(minPoint.X);
			bs.WriteDimension(minPoint.Y);
			// Sizes are stored minus one, and DecodeWaffle adds the one back.
			bs.WriteDimension(boundsWidth - 1);
			bs.WriteDimension(boundsHeight - 1);
			bs.WriteDimension(maxCode);
			for (int i = 0; i < quickMap.Count; i++)
			{
				// Four bits hold any code from 0 to 15.
				bs.WriteInt(quickMap[i].Item1, 4);
				reverseMap[quickMap[i].Item1] = i;
			}
			for (int x = 0; x < boundsWidth; x++) {
				for (int y = 0; y < boundsHeight; y++) {
					var cell = board.Cells[minPoint.X + x, minPoint.Y + y];
					if (cell != null) {
						// Writes the cell's table index with maxCode as its bound. DecodeWaffle
						// passes the same maxCode to ReadFlexible. Null cells write nothing.
						bs.WriteFlexible(reverseMap[CellToCode(cell, waffle)], maxCode);
					}
				}
			}

			return Toolbox.ToBase64Sensible(bs.GetBytes());
		}

		public static void DecodeWaffle(string data, LogicBoard board)
		{
			var bs = new BitStream(Toolbox.FromBase64Sensible(data));
			int startX = bs.ReadDimension();
			int startY = bs.ReadDimension();
			int width = bs.ReadDimension() + 1;
			int height = bs.ReadDimension() + 1;
			int maxCode = bs.ReadDimension();
			// The table has maxCode+1 entries, one 4-bit code each, in frequency order.
			var quickMap = new int[maxCode + 1];
			for (int i = 0; i < quickMap.Length; i++) {
				quickMap[i] = bs.ReadInt(4);
			}
			var waffle = new Waffle();
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					// No value is read for null cells, matching the encoder, which writes none for
					// them.
					var cell = board.GetCell(startX + x, startY + y);
					if (cell != null) {
						CodeToCell(quickMap[bs.ReadFlexible(maxCode)], cell, waffle);
					}
				}
			}
		}

		/// <summary>
		/// Returns 0 for a cell of another waffle. Otherwise, with levels WaffleEmpty=0 through
		/// Waffle4=4, original level n and current level k≤n give n(n+1)/2+k+1. For example,
		/// Waffle3 reduced to Waffle1 is 6+1+1=8. Any other pair throws.
		/// </summary>
		private static int CellToCode(Cell cell, Waffle waffle)
		{
			if (cell.waffle != waffle) {
				return 0;
			}
    		if (cell.originallyBlocked == CellBlocker.WaffleEmpty && cell.blocked == CellBlocker.WaffleEmpty) {
				return 1;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle1 && cell.blocked == CellBlocker.WaffleEmpty) {
				return 2;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle1 && cell.blocked == CellBlocker.Waffle1) {
				return 3;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle2 && cell.blocked == CellBlocker.WaffleEmpty) {
				return 4;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle2 && cell.blocked == CellBlocker.Waffle1) {
				return 5;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle2 && cell.blocked == CellBlocker.Waffle2) {
				return 6;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle3 && cell.blocked == CellBlocker.WaffleEmpty) {
				return 7;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle3 && cell.blocked == CellBlocker.Waffle1) {
				return 8;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle3 && cell.blocked == CellBlocker.Waffle2) {
				return 9;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle3 && cell.blocked == CellBlocker.Waffle3) {
				return 10;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle4 && cell.blocked == CellBlocker.WaffleEmpty) {
				return 11;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle4 && cell.blocked == CellBlocker.Waffle1) {
				return 12;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle4 && cell.blocked == CellBlocker.Waffle2) {
				return 13;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle4 && cell.blocked == CellBlocker.Waffle3) {
				return 14;
			}
			if (cell.originallyBlocked == CellBlocker.Waffle4 && cell.blocked == CellBlocker.Waffle4) {
				return 15;
			}
			throw new Lime.Exception("Invalid waffle blocked/originallyBlocked settings");
		}

		/// <summary>
		/// Inverse of CellToCode. Code 0 leaves the cell untouched and uncounted. Any other code
		/// sets both blockers, links the cell to the waffle and adds it to the totals.
		/// </summary>
		private static void CodeToCell(int code, Cell cell, Waffle waffle)
		{
			switch (code) {
				case 0: return;
				case 1: cell.originallyBlocked = CellBlocker.WaffleEmpty; cell.blocked = CellBlocker.WaffleEmpty; break;
				case 2: cell.originallyBlocked = CellBlocker.Waffle1; cell.blocked = CellBlocker.WaffleEmpty; break;
				case 3: cell.originallyBlocked = CellBlocker.Waffle1; cell.blocked = CellBlocker.Waffle1; break;
				case 4: cell.originallyBlocked = CellBlocker.Waffle2; cell.blocked = CellBlocker.WaffleEmpty; break;
				case 5: cell.originallyBlocked = CellBlocker.Waffle2; cell.blocked = CellBlocker.Waffle1; break;
				case 6: cell.originallyBlocked = CellBlocker.Waffle2; cell.blocked = CellBlocker.Waffle2; break;
				case 7: cell.originallyBlocked = CellBlocker.Waffle3; cell.blocked = CellBlocker.WaffleEmpty; break;
				case 8: cell.originallyBlocked = CellBlocker.Waffle3; cell.blocked = CellBlocker.Waffle1; break;
				case 9: cell.originallyBlocked = CellBlocker.Waffle3; cell.blocked = CellBlocker.Waffle2; break;
				case 10: cell.originallyBlocked = CellBlocker.Waffle3; cell.blocked = CellBlocker.Waffle3; break;
				case 11: cell.originallyBlocked = CellBlocker.Waffle4; cell.blocked = CellBlocker.WaffleEmpty; break;
				case 12: cell.originallyBlocked = CellBlocker.Waffle4; cell.blocked = CellBlocker.Waffle1; break;
				case 13: cell.originallyBlocked = CellBlocker.Waffle4; cell.blocked = CellBlocker.Waffle2; break;
				case 14: cell.originallyBlocked = CellBlocker.Waffle4; cell.blocked = CellBlocker.Waffle3; break;
				case 15: cell.originallyBlocked = CellBlocker.Waffle4; cell.blocked = CellBlocker.Waffle4; break;
				default: throw new Lime.Exception("Invalid waffle code: {0}", code);
			}
			cell.waffle = waffle;
			waffle.NumTotalCells++;
			if (cell.IsWaffleFull) {
				waffle.NumFilledCells++;
			}
		}
	}
}
