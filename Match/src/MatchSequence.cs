/*
 * Describes a matched run as an inclusive rectangle of cells from lt to rb, with a colour value,
 * enumerated column by column; MatchGroup tests whether a sequence overlaps any of its members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lime;

namespace Match
{
	public class MatchSequence : IEnumerable<IntVector2>
	{
		public IntVector2 lt, rb, swapPoint;
		public int color;
		public bool bonusSpawned;
		
		/// <summary>
		/// Bounds are inclusive: lt (2,5) to rb (4,5) gives 3 × 1 = 3 cells; a single cell counts
		/// as horizontal.
		/// </summary>
		public int Length { get { return (rb.X - lt.X + 1) * (rb.Y - lt.Y + 1); } }
		public bool Horizontal { get { return lt.Y == rb.Y; } }
		public bool Valid { get { return lt.X <= rb.X && lt.Y <= rb.Y; } }

		public MatchSequence(IntVector2 lt, IntVector2 rb, int color)
		{
			this.lt = lt;
			this.rb = rb;
			this.color = color;
			// Holds no swap position until a caller sets one.
			swapPoint = LogicBoard.InvalidCell;
		}

		public bool Intersects(MatchSequence other)
		{
			return lt.X <= other.rb.X && rb.X >= other.lt.X &&  lt.Y <= other.rb.Y && rb.Y >= other.lt.Y;
		}
		
		/// <summary>
		/// Takes the larger of the two top-left corners: a row (1,3)-(3,3) crossing a column
		/// (2,1)-(2,4) gives (2,3), their shared cell.
		/// </summary>
		public IntVector2 IntersectionPoint(MatchSequence other)
		{
			return new IntVector2(
				Math.Max(lt.X, other.lt.X),
				Math.Max(lt.Y, other.lt.Y)
				);
		}

		public IEnumerator<IntVector2> GetEnumerator()
		{
			for (var x = lt.X; x <= rb.X; ++x) {
				for (var y = lt.Y; y <= rb.Y; ++y) {
					yield return new IntVector2(x, y);
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
	
	/// <summary>
	/// For bonus score
	/// </summary>
	public class MatchGroup : List<MatchSequence>
	{
		public int BreakScore;

		public bool Intersects(MatchSequence sequence)
		{
			foreach (var s in this) {
				if (s.Intersects(sequence)) {
					return true;
				}
			}
			return false;
		}
	}
}
