/*
 * Maps a hidden-object rotation to quarter-turn vector rotation, a degree angle, a fixed offset
 * and its neighbouring rotations. The enum's integer value n is used as the number of clockwise
 * quarter turns.
 */
using Lime;
using System;

namespace Match
{
    public static class HORotationExtensions
    {
        public static IntVector2 Offset(this HiddenObject.HORotation r)
        {
            // Indexes rotationToOffset by the integer value, so values outside 0–3 throw.
            return rotationToOffset[(int)r];
        }

        public static IntVector2 Rotate(this HiddenObject.HORotation r, IntVector2 v)
        {
            switch (r)
            {
                case HiddenObject.HORotation.CW0: return v;
                // Example: (1,0) becomes (0,-1).
                case HiddenObject.HORotation.CW90: return new IntVector2(v.Y, -v.X);
                case HiddenObject.HORotation.CW180: return -v;
                case HiddenObject.HORotation.CW270: return new IntVector2(-v.Y, v.X);
                default: throw new ArgumentOutOfRangeException("r", r, null);
            }
        }

        public static IntVector2 Rotate(this HiddenObject.HORotation r, int x, int y)
        {
            return r.Rotate(new IntVector2(x, y));
        }

        public static float ToDegrees(this HiddenObject.HORotation r)
        {
            // Value n gives -90·n degrees, the sign convention for clockwise turns.
            return -90 * (int)r;
        }

        public static HiddenObject.HORotation Next(this HiddenObject.HORotation r)
        {
            var next = ((int)r + 1) % 4;
            if (next < 0)
                next += 4;
            return (HiddenObject.HORotation)next;
        }

        public static HiddenObject.HORotation Prev(this HiddenObject.HORotation r)
        {
            // C# % keeps the sign, so (0-1)%4 is -1; adding 4 wraps it to 3.
            var next = ((int)r - 1) % 4;
            if (next < 0)
                next += 4;
            return (HiddenObject.HORotation)next;
        }

        static readonly IntVector2[] rotationToOffset = new[]
        {
            IntVector2.Zero,
            IntVector2.Down,
            IntVector2.One,
            IntVector2.Right,
        };
    }
}
