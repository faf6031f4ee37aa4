/*
 * Lists the three booster kinds, numbered from zero in declaration order.
 */
namespace Match
{
	public enum BoosterType
	{
		Energy,
		Lightning,
		Kites
	}
}
