/*
 * Extension methods that convert the four-way Direction and Diagonal enums into vectors, angles,
 * flags and each other, and rotate them by 90 or 45 degrees. Up is negative Y, so the grid's Y
 * axis points down, which is why Up is 270 degrees and LeftTop is (-1,-1). Unknown inputs fall
 * back to Undefined, None or zero vectors, except ToAngleDeg, which throws.
 */
using System;
using Lime;
using Yuzu;

namespace Match
{
	public static class DirectionHelpers
	{
		/// <summary>
		/// Listed clockwise, so stepping through the array follows RotateCW.
		/// </summary>
		public static Direction[] AllDirections = new[] { Direction.Left, Direction.Up, Direction.Right, Direction.Down };
		/// <summary>
		/// Also clockwise, and entry i equals Rotate45CW applied to AllDirections[i].
		/// </summary>
		public static Diagonal[] AllDiagonals = new[] { Diagonal.LeftTop, Diagonal.RightTop, Diagonal.RightBottom, Diagonal.LeftBottom };

		public static Vector2 ToVector(this Direction dir)
		{
			switch (dir) {
				case Direction.Left:
					return Vector2.Left;
				case Direction.Up:
					return Vector2.Up;
				case Direction.Right:
					return Vector2.Right;
				case Direction.Down:
					return Vector2.Down;
			}
			// Undefined or any other value yields the zero vector instead of throwing.
			return Vector2.Zero;
		}

		public static IntVector2 ToIntVector(this Direction dir)
		{
			switch (dir) {
				case Direction.Left:
					return IntVector2.Left;
				case Direction.Up:
					return IntVector2.Up;
				case Direction.Right:
					return IntVector2.Right;
				case Direction.Down:
					return IntVector2.Down;
			}
			return IntVector2.Zero;
		}

		/// <summary>
		/// Only axis-aligned vectors give a direction, whatever their length: (-3,0) is Left, while
		/// (1,1) and (0,0) give Undefined.
		/// </summary>
		public static Direction ToDirection(this IntVector2 vec)
		{
			if (vec.X < 0 && vec.Y == 0) {
				return Direction.Left;
			}
			if (vec.X > 0 && vec.Y == 0) {
				return Direction.Right;
			}
			if (vec.X == 0 && vec.Y < 0) {
				return Direction.Up;
			}
			if (vec.X == 0 && vec.Y > 0) {
				return Direction.Down;
			}
			return Direction.Undefined;
		}

		/// <summary>
		/// Angles run clockwise from the positive X axis in a Y-down frame, so Down is 90 and Up is
		/// 270.
		/// </summary>
		public static float ToAngleDeg(this Direction dir)
		{
			switch (dir) {
				case Direction.Left:
					return 180;
				case Direction.Up:
					return 270;
				case Direction.Right:
					return 0;
				case Direction.Down:
					return 90;
			}
			// Unlike the other helpers, an unknown direction throws here rather than returning a
			// default.
			throw new Lime.Exception("ToAngleDeg({0})", dir);
		}

		public static Direction Inverse(this Direction dir)
		{
			switch (dir) {
				case Direction.Left:
					return Direction.Right;
				case Direction.Up:
					return Direction.Down;
				case Direction.Right:
					return Direction.Left;
				case Direction.Down:
					return Direction.Up;
			}
			return Direction.Undefined;
		}

		public static Direction RotateCW(this Direction dir)
		{
			switch (dir) {
				case Direction.Left:
					return Direction.Up;
				case Direction.Up:
					return Direction.Right;
				case Direction.Right:
					return Direction.Down;
				case Direction.Down:
					return Direction.Left;
			}
			return Direction.Undefined;
		}

		public static Direction RotateCCW(this Direction dir)
		{
			switch (dir) {
				case Direction.Left:
					return Direction.Down;
				case Direction.Down:
					return Direction.Right;
				case Direction.Right:
					return Direction.Up;
				case Direction.Up:
					return Direction.Left;
			}
			return Direction.Undefined;
		}

		public static bool IsHorizontal(this Direction dir)
		{
			return dir == Direction.Left || dir == Direction.Right;
		}

		public static bool IsVertical(this Direction dir)
		{
			return dir == Direction.Up || dir == Direction.Down;
		}

		/// <summary>
		/// Maps one direction to its bit in the Directions flags enum, which Contains tests
		/// against.
		/// </summary>
		public static Directions GetFlag(this Direction dir)
		{
			switch (dir) {
				case Direction.Left:
					return Directions.Left;
				case Direction.Up:
					return Directions.Up;
				case Direction.Right:
					return Directions.Right;
				case Direction.Down:
					return Directions.Down;
			}
			return Directions.None;
		}

		public static bool Contains(this Directions flags, Direction value)
		{
			return (flags & value.GetFlag()) != 0;
		}

		/// <summary>
		/// Turning 45 degrees clockwise from an axis lands on the next diagonal clockwise: Up
		/// becomes RightTop.
		/// </summary>
		public static Diagonal Rotate45CW(this Direction dir)
		{
			switch (dir) {
				case Direction.Left:
					return Diagonal.LeftTop;
				case Direction.Up:
					return Diagonal.RightTop;
				case Direction.Right:
					return Diagonal.RightBottom;
				case Direction.Down:
					return Diagonal.LeftBottom;
			}
			return Diagonal.Undefined;
		}

		/// <summary>
		/// Counter-clockwise counterpart: Up becomes LeftTop, and Right becomes RightTop.
		/// </summary>
		public static Diagonal Rotate45CCW(this Direction dir)
		{
			switch (dir) {
				case Direction.Left:
					return Diagonal.LeftBottom;
				case Direction.Down:
					return Diagonal.RightBottom;
				case Direction.Right:
					return Diagonal.RightTop;
				case Direction.Up:
					return Diagonal.LeftTop;
			}
			return Diagonal.Undefined;
		}

		/// <summary>
		/// Diagonal offsets follow the same Y-down convention, so both top corners have Y = -1.
		/// </summary>
		public static IntVector2 ToIntVector(this Diagonal dir)
		{
			switch (dir) {
				case Diagonal.LeftTop:
					return new IntVector2(-1, -1);
				case Diagonal.RightTop:
					return new IntVector2(1, -1);
				case Diagonal.RightBottom:
					return new IntVector2(1, 1);
				case Diagonal.LeftBottom:
					return new IntVector2(-1, 1);
			}
			return IntVector2.Zero;
		}

		public static Vector2 ToVector(this Diagonal dir)
		{
			switch (dir) {
				case Diagonal.LeftTop:
					return new Vector2(-1, -1);
				case Diagonal.RightTop:
					return new Vector2(1, -1);
				case Diagonal.RightBottom:
					return new Vector2(1, 1);
				case Diagonal.LeftBottom:
					return new Vector2(-1, 1);
			}
			return Vector2.Zero;
		}

		public static Diagonal Inverse(this Diagonal dir)
		{
			switch (dir) {
				case Diagonal.LeftTop:
					return Diagonal.RightBottom;
				case Diagonal.RightTop:
					return Diagonal.LeftBottom;
				case Diagonal.RightBottom:
					return Diagonal.LeftTop;
				case Diagonal.LeftBottom:
					return Diagonal.RightTop;
			}
			return Diagonal.Undefined;
		}

		public static Diagonals GetFlag(this Diagonal dir)
		{
			switch (dir) {
				case Diagonal.LeftTop:
					return Diagonals.LeftTop;
				case Diagonal.RightTop:
					return Diagonals.RightTop;
				case Diagonal.RightBottom:
					return Diagonals.RightBottom;
				case Diagonal.LeftBottom:
					return Diagonals.LeftBottom;
			}
			return Diagonals.None;
		}

		public static bool Contains(this Diagonals flags, Diagonal value)
		{
			return (flags & value.GetFlag()) != 0;
		}

		/// <summary>
		/// Continues the clockwise turn to the next axis, so Direction.Rotate45CW followed by this
		/// equals RotateCW: Left goes to LeftTop, then to Up.
		/// </summary>
		public static Direction Rotate45CW(this Diagonal dir)
		{
			switch (dir) {
				case Diagonal.LeftTop:
					return Direction.Up;
				case Diagonal.RightTop:
					return Direction.Right;
				case Diagonal.RightBottom:
					return Direction.Down;
				case Diagonal.LeftBottom:
					return Direction.Left;
			}
			return Direction.Undefined;
		}

		/// <summary>
		/// Inverts Direction.Rotate45CW: LeftTop returns to Left, and RightTop returns to Up.
		/// </summary>
		public static Direction Rotate45CCW(this Diagonal dir)
		{
			switch (dir) {
				case Diagonal.LeftTop:
					return Direction.Left;
				case Diagonal.RightTop:
					return Direction.Up;
				case Diagonal.RightBottom:
					return Direction.Right;
				case Diagonal.LeftBottom:
					return Direction.Down;
			}
			return Direction.Undefined;
		}
	}
}
