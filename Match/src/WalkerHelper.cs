/*
 * Packs a walker path into a bit stream and turns it into text through Toolbox.ToBase64Sensible,
 * and back again. Encode writes the walker count and offsets, the start cell, then one 2-bit code
 * per step, ending with the inverse of the last step as a terminator. Decode reads the same fields
 * and stops at the first code that reverses the step before it.
 */
using System.Collections.Generic;
using Lime;

namespace Match
{
	public static class WalkerHelper
	{
		public static string Encode(WalkerPath path, LogicBoard board)
		{
			// At least two cells are needed, so that there is a last step to invert as the
			// terminator.
			if (path.Cells == null || path.Cells.Count < 2) {
				throw new System.InvalidOperationException();
			}
			var data = new BitStream(16);
			if (path.Walkers != null) {
				data.WriteDimension(path.Walkers.Count);
				foreach (var walker in path.Walkers) {
					data.WriteDimension(walker.CurrentOffset);
				}
			} else {
				data.WriteDimension(0);
			}
			data.WriteDimension(path.Cells[0].X);
			data.WriteDimension(path.Cells[0].Y);
			Direction direction = Direction.Undefined;
			for (int i = 1; i < path.Cells.Count; i++) {
				direction = (path.Cells[i] - path.Cells[i - 1]).ToDirection();
				if (direction == Direction.Undefined) {
					throw new System.InvalidOperationException("bad path");
				}
				// Each direction is stored minus one in 2 bits, and Decode adds one back. A pair
				// of cells that yields Undefined is rejected.
				data.WriteInt((int)direction - 1, 2);
			}
			// For a three-cell path, two step codes are written, then the inverse of the second;
			// Decode reads both steps, sees the reversal and stops with three cells. A path must
			// therefore never step straight back onto the cell it just left, or decoding ends
			// there.
			direction = direction.Inverse();
			data.WriteInt((int)direction - 1, 2);
			return Toolbox.ToBase64Sensible(data.GetBytes());
		}

		public static WalkerPath Decode(string data, LogicBoard board)
		{
			var reader = new BitStream(Toolbox.FromBase64Sensible(data));
			WalkerPath path = new WalkerPath();
			// Walkers are rebuilt with only their offsets, and a null Walkers list on encode comes
			// back as an empty one.
			var walkersCount = reader.ReadDimension();
			path.Walkers = new List<Walker>(walkersCount);
			for (int i = 0; i < walkersCount; i++) {
				Walker walker = new Walker(path);
				walker.CurrentOffset = reader.ReadDimension();
				path.Walkers.Add(walker);
			}
			path.Cells = new List<IntVector2>();
			IntVector2 currCell;
			currCell.X = reader.ReadDimension();
			currCell.Y = reader.ReadDimension();
			path.Cells.Add(currCell);
			var prevDirection = Direction.Undefined;
			while (true) {
				var direction = (Direction)(reader.ReadInt(2) + 1);
				if (prevDirection != Direction.Undefined && direction.Inverse() == prevDirection) {
					break;
				} else {
					path.Cells.Add(path.Cells.Last() + direction.ToIntVector());
					prevDirection = direction;
				}
			}
			return path;
		}
	}
}
