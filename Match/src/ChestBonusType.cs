/*
 * Lists chest reward kinds, including the chest tiers themselves, and a separate enum of the four
 * chest tiers.
 */
namespace Match
{
	public enum ChestBonusType
	{
		Coins,
		InfiniteLives,
		Shovel,
		Earthquake,
		Wind,
		Waterfall,
		Stripes,
		Shuffle,
		Energy,
		Lightning,
		Kites,
		Lives,

		BronzeChest,
		SilverChest,
		GoldChest,
		DiamondChest,
	}

	public enum ChestKind
	{
		Bronze,
		Silver,
		Gold,
		Diamond
	}
}
