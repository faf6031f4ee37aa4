/*
 * Lists cell mod types; None and Normal are both zero, and MysteryBag is one.
 */
namespace Match
{
	public enum ModType
	{
		None = 0,
		MysteryBag,
		Normal = None,
	}
}
