using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs.GameScreen;

namespace Match
{
	public partial class PlayBoard : Board
	{
		/// <summary>
		/// The power-up offered for the level about to be lost; cleared when the player gives up.
		/// </summary>
		public int? LosingPowerUpIndex;

		/// <summary>
		/// The goals of the level as the game screen keeps them.
		/// </summary>
		public IList<BoardGoal> Goals;

		/// <summary>
		/// The board's scene: items, effects and overlays are all inside it.
		/// </summary>
		public Widget Content => anims;

		/// <summary>
		/// Each goal of the level with its target and what was collected for it.
		/// </summary>
		public LevelCompleteSummary.GoalInfo[] CompleteGoalsSummary()
		{
			if (Goals == null) {
				return new LevelCompleteSummary.GoalInfo[0];
			}
			return Goals.Select(g => new LevelCompleteSummary.GoalInfo {
				Type = g.Type,
				Target = g.Target,
				Collected = g.Current != null ? g.GetCurrent(false, false) : 0
			}).ToArray();
		}
	}
}
