/*
 * Holds fixed groupings of GoalType values for membership checks. The groups overlap: MatchAround,
 * Butter, Eggs, HiddenObject and Walker are in both Blockers and AutoGoals, while Drop and Tile
 * appear only in AutoGoals.
 */
namespace Match
{
	public static class GoalTypeGroups
	{
		public readonly static GoalType[] Marbles = new GoalType[] {
			GoalType.Marble1,
			GoalType.Marble2,
			GoalType.Marble3,
			GoalType.Marble4,
			GoalType.Marble5,
			GoalType.Marble6,
			GoalType.Marble7,
			GoalType.Marble8,
		};

		public readonly static GoalType[] Resources = new GoalType[] {
			GoalType.Res1,
			GoalType.Res2,
			GoalType.Res3,
		};

		public readonly static GoalType[] Bonuses = new GoalType[] {
			GoalType.BonusLine,
			GoalType.BonusBomb,
			GoalType.BonusKite,
			GoalType.BonusLightning,
		};

		public readonly static GoalType[] Blockers = new GoalType [] {
			GoalType.HiddenObject,
			GoalType.MatchAround,
			GoalType.Trash,
			GoalType.Obstacle,
			GoalType.Eggs,
			GoalType.Butter,
			GoalType.Waffle,
			GoalType.Ice,
			GoalType.Wall,
			GoalType.Desert,
			GoalType.Walker,
			GoalType.Sand,
		};

		public readonly static GoalType[] AutoGoals = new GoalType[] {
			GoalType.MatchAround,
			GoalType.Drop,
			GoalType.Butter,
			GoalType.Eggs,
			GoalType.Tile,
			GoalType.HiddenObject,
			GoalType.Walker
		};
	}
}
