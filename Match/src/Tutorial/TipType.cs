/*
 * Kinds of tutorial tip; replaying levels is the only one declared.
 */
namespace Match.Tutorial
{
    public enum TipType
    {
        ReplayLevelsTip,
    }
}
