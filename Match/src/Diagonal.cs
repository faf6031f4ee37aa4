/*
 * Names a single diagonal, plus a flags enum that combines several diagonals as separate bits.
 */
using System;

namespace Match
{
	public enum Diagonal
	{
		Undefined,
		LeftTop,
		RightTop,
		RightBottom,
		LeftBottom,
	}

	[Flags]
	public enum Diagonals
	{
		None = 0,
		LeftTop = 1,
		RightTop = 2,
		RightBottom = 4,
		LeftBottom = 8,
	}
}
