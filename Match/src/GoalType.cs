/*
 * Lists level goal kinds, including numbered resource and marble variants alongside score, tile
 * and obstacle goals.
 */
namespace Match
{
	public enum GoalType
	{
		HiddenObject,
		Drop,
		MatchAround,
		Res1,
		Res2,
		Res3,
		Marble1,
		Marble2,
		Marble3,
		Marble4,
		Marble5,
		Marble6,
		Marble7,
		Marble8,
		BonusLine,
		BonusBomb,
		BonusKite,
		BonusLightning,
		Trash,
		Obstacle,
		Tile,
		Score,
		Eggs,
		Butter,
		Waffle,
		Ice,
		Wall,
		Desert,
		Walker,
		Sand,
	}
}
