/*
 * Describes a span from First to Last in a fixed direction, with flags for which of its four sides
 * are connected.
 */
using Lime;

namespace Match
{
    public class LongboardActiveArea
    {
        public readonly LongboardDirection Direction;
        public int First;
        public int Last;
        public bool IsLeftConnected;
        public bool IsTopConnected;
        public bool IsRightConnected;
        public bool IsBottomConnected;

        public LongboardActiveArea(LongboardDirection direction, int first, int last)
        {
            Direction = direction;
            First = first;
            Last = last;
        }
    }
}
