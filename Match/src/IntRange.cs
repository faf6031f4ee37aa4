/*
 * Half-open integer interval with LeftBound included and RightBound excluded, so [2,5) holds 2, 3
 * and 4 and has Length 3.
 */
using Lime;

namespace Match
{
	public class IntRange
	{
		public int LeftBound;
		public int RightBound;
		public int Length => RightBound - LeftBound;

		public IntRange(int leftBound, int rightBound)
		{
			LeftBound = leftBound;
			RightBound = rightBound;
		}

		public bool Contains(int x)
		{
			return x >= LeftBound && x < RightBound;
		}
	}
}
