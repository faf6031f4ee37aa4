using System.Collections.Generic;
using System.Linq;
using Match.ScreensAndDialogs.GameScreen;

namespace Match.Source.Game
{
	/// <summary>
	/// Looks at a board whose limits ran out and tells how close the player came: whether one
	/// more move or one hammer (shovel) would have won.
	/// </summary>
	public class BoardAnalyzer
	{
		/// <summary>
		/// The most a single move can take off a goal counted in items (a match of three).
		/// </summary>
		const int ItemsPerMove = 3;

		readonly PlayBoard board;
		readonly PowerUpsController powerUps;
		readonly List<BoardGoal> goals;

		public BoardAnalyzer(PlayBoard board, PowerUpsController powerUps, List<BoardGoal> goals)
		{
			this.board = board;
			this.powerUps = powerUps;
			this.goals = goals;
		}

		/// <summary>
		/// One goal is left and one more move could finish it: the board has a move, and the goal
		/// lacks one unit (a match of three units for goals counted in items).
		/// </summary>
		public bool CheckMonetizationPoint()
		{
			var goal = SingleUnfinishedGoal();
			if (goal == null || board.movesFinder == null || board.movesFinder.FoundMoves.Count == 0) {
				return false;
			}
			int left = goal.Target - goal.GetCurrent(true, false);
			if (goal.IsResourceGoal || goal.IsGenericMarbleGoal) {
				ItemKind kind = BoardGoal.GetGoalItemKind(goal.Type);
				return left <= ItemsPerMove && board.EnumerateCells().Count(c => c.Item != null && c.Item.kind == kind) >= left;
			}
			return left == 1;
		}

		/// <summary>
		/// One goal is left, it lacks one unit, and the shovel is at hand and has a cell whose
		/// break finishes the goal.
		/// </summary>
		public bool CalculateHammer()
		{
			if (powerUps == null || !powerUps.IsAvailable(PowerUpType.Shovel)) {
				return false;
			}
			var goal = SingleUnfinishedGoal();
			if (goal == null || goal.Target - goal.GetCurrent(true, false) != 1) {
				return false;
			}
			if (goal.IsResourceGoal || goal.IsGenericMarbleGoal) {
				ItemKind kind = BoardGoal.GetGoalItemKind(goal.Type);
				return board.EnumerateCells().Any(c => c.Item != null && c.Item.kind == kind && c.blocked == CellBlocker.None);
			}
			switch (goal.Type) {
			case GoalType.Tile:
				return board.EnumerateCells().Count(c => c.armour > 0) == 1 && board.EnumerateCells().Any(c => c.armour == 1 && c.blocked == CellBlocker.None);
			case GoalType.Sand:
				return board.EnumerateCells().Count(c => c.sand && c.blocked == CellBlocker.None) == 1;
			case GoalType.Trash:
				return board.EnumerateCells().Any(c => c.Item != null && c.Item.IsTrash);
			case GoalType.Eggs:
				return board.EnumerateCells().Count(c => c.IsGalantineEgg) == 1;
			case GoalType.MatchAround:
				return board.MatchArounds.Count(m => !m.IsCompleted) == 1 && board.MatchArounds.First(m => !m.IsCompleted).HitRemains == 1;
			case GoalType.Obstacle:
			case GoalType.Ice:
			case GoalType.Waffle:
				return board.EnumerateCells().Any(c => c.blocked != CellBlocker.None && board.IsBreakableByShovel(c));
			default:
				return false;
			}
		}

		BoardGoal SingleUnfinishedGoal()
		{
			BoardGoal found = null;
			foreach (var g in goals) {
				if (!g.IsCompleted) {
					if (found != null || g.Current == null) {
						return null;
					}
					found = g;
				}
			}
			return found;
		}
	}
}
