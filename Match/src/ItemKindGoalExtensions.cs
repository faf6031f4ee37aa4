namespace Match
{
	public static class ItemKindGoalExtensions
	{
		public static GoalType ToGoalType(this ItemKind kind) => BoardGoal.GetGoalType(kind);
	}
}
