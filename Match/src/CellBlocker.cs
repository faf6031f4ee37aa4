/*
 * Numbers cell blockers: chain and desert kinds are negative, None is zero, and the rest are
 * positive, with each graded kind numbered in sequence. The trailing members are aliases, so Wall1
 * and Blocker1 both equal Obstacle1, which is 1.
 */
namespace Match
{
	public enum CellBlocker
	{
		DeepDesert = -3,
		Desert = -2,
		Chain = -1,
		None = 0,
		Obstacle1 = 1,
		Obstacle2 = 2,
		Obstacle3 = 3,
		Sticker1 = 4,
		Sticker2 = 5,
		Sticker3 = 6,
		IceCube1 = 7,
		IceCube2 = 8,
		IceCube3 = 9,
		Galantine1 = 10,
		Galantine2 = 11,
		Galantine3 = 12,
		Galantine1Egg = 13,
		Galantine2Egg = 14,
		Galantine3Egg = 15,
		DoubleChain = 16,
		WaffleEmpty = 17,
		Waffle1 = 18,
		Waffle2 = 19,
		Waffle3 = 20,
		Waffle4 = 21,
		Lock = 22,
		Walker = 23,
		MatchAround = 24,

		Empty = None,
		Blocker1 = Obstacle1,
		Wall1 = Obstacle1,
		DestroyableStickers = Sticker1,
		Sand1 = IceCube1,
		DestroyableIce = IceCube1,
		Egg1 = Galantine1Egg,
		GalantineEgg1 = Galantine1Egg,
		WaffleOrigin1 = Waffle1,
		WaffleFirstLevel = Waffle1,
	}
}
