/*
 * Tracks one walker's progress along its parent path. CurrentOffset indexes Parent.Cells, and
 * HasArrived, StepsLeft and GetCell are all derived from it, so the offset must stay within the
 * list. The walker also holds its graphics and charge animation state. IsFlipped picks a facing
 * from the X coordinates of nearby path cells.
 */
using Lime;

namespace Match
{
    public class Walker
    {
        public WalkerPath Parent;
        public int CurrentOffset;
        public Widget Graphic;
        public Widget ChargeGfx;
        public string ChargeGfxCurrentAnimation;
        public int PendingSteps;
        public bool HaveFreeStep;
        public float MoveFrac;

        public bool WasEverHitByMatch;
        public Color4 TrackColor = Color4.White;

        public void ChargeGfxRunAnimation(string animation)
        {
            ChargeGfx.RunAnimation(animation);
            // Records the started animation name so other code can check which charge animation
            // was last run.
            ChargeGfxCurrentAnimation = animation;
        }

        public Walker(WalkerPath parent)
        {
            Parent = parent;
        }

        public bool HasArrived
        {
            get
            {
                // An empty path counts as arrived, because 0 >= -1.
                return CurrentOffset >= Parent.Cells.Count - 1;
            }
        }

        public bool IsMoving
        {
            get
            {
                return MoveFrac > 0;
            }
        }

        public bool InAnimation(string ani)
        {
            return Graphic.IsRunning && Graphic.CurrentAnimation == ani;
        }

        public bool InHitOrBlockedAnimation()
        {
            return InAnimation("Hit") || InAnimation("CantMove") || InAnimation("CantMoveUp") || InAnimation("CantMoveDown");
        }

        public IntVector2 GetCell(int offset = 0)
        {
            // Offset is relative to the current position, so GetCell(1) is the next cell. An index
            // that lands outside the list throws.
            return Parent.Cells[CurrentOffset + offset];
        }

        public int StepsLeft
        {
            // Example: five cells at offset 2 leave 2 steps.
            get { return Parent.Cells.Count - CurrentOffset - 1; }
        }

        /// <summary>
        /// True if walker shall be flipped horizontally so that he always faces to the right.
        /// For cells connected diagonally, the walker gets the direction of the cell following next,
        /// or the cell before, if there is no cell next.
        /// </summary>
        public bool IsFlipped
        {
            get
            {
                // Returns true when the walker is heading toward smaller X. The previous cell is
                // checked first. If it has the same X, as on a vertical step, the later cells are
                // scanned, then the earlier ones, and the first differing X decides. Example:
                // previous (3,1), current (2,1) gives true.
                var currentCell = GetCell(0);

                // Consult previous cell
                if (CurrentOffset > 0)
                {
                    var prevCell = Parent.Cells[CurrentOffset - 1];
                    if (prevCell.X < currentCell.X)
                        return false;
                    if (prevCell.X > currentCell.X)
                        return true;
                }

                // Consult next cells
                for (var i = CurrentOffset + 1; i < Parent.Cells.Count; ++i)
                {
                    var cell = Parent.Cells[i];
                    if (cell.X > currentCell.X)
                        return false;
                    if (cell.X < currentCell.X)
                        return true;
                }

                // Consult previous clels
                for (var i = CurrentOffset - 1; i >= 0; --i)
                {
                    var cell = Parent.Cells[i];
                    if (cell.X < currentCell.X)
                        return false;
                    if (cell.X > currentCell.X)
                        return true;
                }

                // Every cell shares one X, so the default facing is kept.
                return false;
            }
        }
    }
}
