using System.Collections.Generic;
using System.Linq;

namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// What the end-of-level summary shows: the goals with what was collected, and the effects the
	/// summary director plays for the combos of the level.
	/// </summary>
	public static class LevelCompleteSummary
	{
		public class GoalInfo
		{
			public GoalType Type;
			public int Target;
			public int Collected;
		}

		public class Target
		{
			public string Preset;
			public float Weight;
			public int Score;
			public Dictionary<GoalType, float> Visitation = new Dictionary<GoalType, float>();
		}

		/// <summary>
		/// Gives the target the reached part of each goal still on the screen, and lowers its
		/// weight by the least reached goal, so the effect fits how far the level got.
		/// </summary>
		public static void ApplyTargetVisitationParameters(Target target, Dictionary<GoalType, float> visitationFactors, List<BoardGoal> goals)
		{
			target.Visitation.Clear();
			foreach (var goal in goals) {
				if (visitationFactors.TryGetValue(goal.Type, out var factor)) {
					target.Visitation[goal.Type] = factor;
				}
			}
			if (target.Visitation.Count > 0) {
				target.Weight *= target.Visitation.Values.Min();
			}
		}
	}
}
