/*
 * Lists the kinds of reward a gift box can give.
 */
namespace Match
{
	public enum GiftBoxRewardType
	{
		Boosters,
		Coins,
		Resource,
		Lives,
		InfiniteLives,
		Playset,
	}
}
