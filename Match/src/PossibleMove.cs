/*
 * Value type for a candidate move, given as a cell and an orientation flag. Equality and hashing
 * use both fields, so two moves are equal only when both the cell and the orientation match.
 */
using Yuzu;
using Lime;

namespace Match
{
	/// <summary>
	/// Possible move is upper-left coordinates of 2-cell rectangle
	/// </summary>
	public struct PossibleMove
	{
		public readonly IntVector2 LeftTop;
		public readonly bool Horizontal;

		/// <summary>
		/// The orientation defaults to false, so a move built from a coordinate alone is not
		/// horizontal.
		/// </summary>
		public PossibleMove(IntVector2 leftTop, bool horizontal = false)
		{
			LeftTop = leftTop;
			Horizontal = horizontal;
		}

		public static bool operator ==(PossibleMove a, PossibleMove b)
		{
			return a.LeftTop == b.LeftTop && a.Horizontal == b.Horizontal;
		}

		public static bool operator !=(PossibleMove a, PossibleMove b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			if (obj is PossibleMove)
			{
				var m = (PossibleMove)obj;
				return this.LeftTop == m.LeftTop && this.Horizontal == m.Horizontal;
			}
			return false;
		}

	    public bool Equals(PossibleMove other)
	    {
			return this.LeftTop == other.LeftTop && this.Horizontal == other.Horizontal;
		}

		public override int GetHashCode()
		{
			// XOR of the two field hashes; moves that differ only in orientation still differ in
			// the low bit, because the bool hash is 1 or 0.
			return LeftTop.GetHashCode() ^ Horizontal.GetHashCode();
		}
	}
}
