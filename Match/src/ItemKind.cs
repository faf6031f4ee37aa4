/*
 * Gives each item kind a fixed integer, with alias names that reuse a value defined above.
 */
namespace Match
{
	/// <summary>
	/// Negative values are bonuses, blockers and random slots; zero to fifteen are the sixteen
	/// marble colours, and ItemRandom follows at 16.
	/// </summary>
	public enum ItemKind
	{
		/// <summary>
		/// At -17, None is below every other distinct value; ItemEmpty shares it.
		/// </summary>
		None = -17,

		HorizontalBomb = -16,
		VerticalBomb = -15,
		AreaBomb = -14,
		Kite = -13,

		ItemCornerstoneKind = -12,
		ItemFlashBombKind = -11,
		ItemBlockerBombKind = -10,

		ItemTrash1Kind = -9,
		ItemTrash2Kind = -8,
		ItemTrash3Kind = -7,
		ItemTrash4Kind = -6,
		ItemSticker1Kind = -5,
		ItemSticker2Kind = -4,
		ItemSticker3Kind = -3,

		ItemRandom1 = -2,
		ItemRandom2 = -1,

		ItemMarble1 = 0,
		ItemMarble2 = 1,
		ItemMarble3 = 2,
		ItemMarble4 = 3,
		ItemMarble5 = 4,
		ItemMarble6 = 5,
		ItemMarble7 = 6,
		ItemMarble8 = 7,
		ItemMarble9 = 8,
		ItemMarble10 = 9,
		ItemMarble11 = 10,
		ItemMarble12 = 11,
		ItemMarble13 = 12,
		ItemMarble14 = 13,
		ItemMarble15 = 14,
		ItemMarble16 = 15,
		/// <summary>
		/// Defined from the last colour, so it stays at 16; the two members after it count on to 17
		/// and 18.
		/// </summary>
		ItemRandom = ItemMarble16 + 1,
		AreaBomb_Blocker,
		ItemScaleMarbleKind,

		/// <summary>
		/// Aliases add no values: ItemMarbleRed is ItemMarble8, value 7, while ItemRedMarbleKind is
		/// ItemMarble1, value 0.
		/// </summary>
		ItemEmpty = None,
		ItemBonusH = HorizontalBomb,
		ItemBonusV = VerticalBomb,
		LineHorizontalBonusKind = HorizontalBomb,
		LineVerticalBonusKind = VerticalBomb,
		Start = ItemMarble1,
		Item1Kind = ItemMarble1,
		ItemRedMarbleKind = ItemMarble1,
		Res1 = ItemMarble1,
		ItemResource1BlueKind = ItemMarble1,
		ItemResource4YellowKind = ItemMarble3,
		ItemMarbleRed = ItemMarble8,
		ItemCollectableKind = ItemRandom
	}
}
