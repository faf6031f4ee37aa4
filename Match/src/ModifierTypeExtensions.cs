/*
 * Counts every modifier type except None and MysteryBag as a bonus.
 */
namespace Match
{
    public static class ModifierTypeExtensions
    {
        public static bool IsBonus(this ModType type)
        {
            return (type != ModType.None && type != ModType.MysteryBag);
        }
    }
}
