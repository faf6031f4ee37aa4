/*
 * Holds cell counts and the removal effect for a single waffle.
 */
namespace Match
{
    public class Waffle
    {
        public int NumTotalCells;
        public int NumFilledCells;
        public Board.WaffleRemovalEffect RemovalEffect;
    }
}
