/*
 * Names a single direction, plus a bit-flag enum combining several; Empty aliases None.
 */
using System;

namespace Match
{
	public enum Direction
	{
		Undefined,
		Left,
		Up,
		Right,
		Down,
	}

	[Flags]
	public enum Directions
	{
		None = 0,
		Left = 1,
		Up = 2,
		Right = 4,
		Down = 8,
		Empty = None,
	}
}
