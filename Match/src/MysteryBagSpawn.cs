/*
 * Lists what a mystery bag can spawn: chains, graded obstacles, stickers, galantines, trash items
 * and bonus pieces.
 */
namespace Match
{
	public enum MysteryBagSpawn
	{
		Chain,
		DoubleChain,
		ObstacleLv1,
		ObstacleLv2,
		ObstacleLv3,
		EvilStickerLv2,
		EvilStickerLv3,
		IceCube,
		Desert,
		GalantineLv1,
		GalantineLv2,
		GalantineLv3,
		Trash1,
		Trash2,
		Trash3,
		Trash4,
		VerLineBonus,
		HorLineBonus,
		AreaBomb,
		Kite,
		Lightning
	}
}
