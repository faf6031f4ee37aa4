using System;
using System.Linq;
using Lime;
using Match.Scenario.Types;

namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// Steers the difficulty of one play of a level. It compares how much of the goals is done
	/// with how much of the limits (moves or time) is used, and turns the difference into the
	/// board's helper intensity: positive helps the player, negative holds the player back.
	/// </summary>
	public class Director
	{
		readonly GameScreen screen;
		readonly float desiredLimit;
		readonly bool startingCascades;
		readonly bool endingCascades;

		public Director(GameScreen screen, DirectorStrategy strategy, int tier, int previousAttempts, int difficulty)
		{
			this.screen = screen;
			Strategy = ToResult(strategy);
			LiverScenario = Strategy == StrategyResult.Liver ? ChooseLiverScenario(previousAttempts) : LiverScenario.EW;
			string name = LiverScenario.ToString();
			startingCascades = Strategy != StrategyResult.Liver || name.Substring(2).Contains("S");
			endingCascades = Strategy != StrategyResult.Liver || name.Substring(2).Contains("E");
			float limit, simplify;
			// Liver picks its colour from the scenario, the other strategies from the level's
			// difficulty; later tiers count as harder levels.
			int colour = Strategy == StrategyResult.Liver ? LiverColour(LiverScenario) : Math.Max(difficulty, 0) + Math.Max(tier, 0);
			var cfg = The.Config;
			switch (Math.Min(colour, 3)) {
			case 0:
				limit = cfg.DirectorBlueStrategyDesiredLimit;
				simplify = cfg.DirectorBlueStrategySimplifyPerAttempt;
				break;
			case 1:
				limit = cfg.DirectorGreenStrategyDesiredLimit;
				simplify = cfg.DirectorGreenStrategySimplifyPerAttempt;
				break;
			case 2:
				limit = cfg.DirectorRedStrategyDesiredLimit;
				simplify = cfg.DirectorRedStrategySimplifyPerAttempt;
				break;
			default:
				limit = cfg.DirectorPurpleStrategyDesiredLimit;
				simplify = cfg.DirectorPurpleStrategySimplifyPerAttempt;
				break;
			}
			// Each failed attempt lowers the part of the limits the goals should take, so the
			// level gets easier; it never drops below a tenth. With no limit configured the goals
			// should take the whole limits.
			desiredLimit = limit > 0 ? Math.Max(limit - simplify * Math.Max(previousAttempts, 0), 0.1f) : 1f;
		}

		public StrategyResult Strategy { get; private set; }

		public LiverScenario LiverScenario { get; private set; }

		/// <summary>
		/// Coins the player spent on this play (power-ups, boosters).
		/// </summary>
		public int Investments { get; private set; }

		public void RegisterInvestment(int coins)
		{
			Investments += coins;
		}

		/// <summary>
		/// -1..1 for the board's colour choices; 0 when the director is off.
		/// </summary>
		public float CalcHelperIntensity()
		{
			if (Strategy == StrategyResult.Off) {
				return 0;
			}
			var cfg = The.Config;
			if (cfg.DirectorInvestmentsToSetHelperOnMaximum > 0 && Investments >= cfg.DirectorInvestmentsToSetHelperOnMaximum) {
				return 1;
			}
			float limits = GetLimitsFactor();
			float completion = GetBoardCompletionFactor();
			if (startingCascades && limits < cfg.DirectorStartingCascadesDuration && completion < cfg.DirectorStartingCascadesStopAtCompletion) {
				return Mathf.Clamp(cfg.DirectorStartingCascadesIntensity, -1f, 1f);
			}
			if (endingCascades && limits > 1f - cfg.DirectorEndingCascadesDuration && completion < cfg.DirectorEndingCascadesStopAtCompletion) {
				return Mathf.Clamp(cfg.DirectorEndingCascadesIntensity, -1f, 1f);
			}
			float desiredCompletion = limits / desiredLimit;
			if (Strategy == StrategyResult.HelpThenLinear && limits < desiredLimit * 0.5f) {
				// The first half of the way helps in full, then the linear rule takes over.
				desiredCompletion = 1f;
			}
			float intensity = Mathf.Clamp(desiredCompletion, 0f, 1f) - completion;
			int moves = screen.LastTimeFoundMovesCount;
			if (cfg.DirectorMakeHarderIfMovesMoreThan > 0 && moves > cfg.DirectorMakeHarderIfMovesMoreThan) {
				intensity -= (moves - cfg.DirectorMakeHarderIfMovesMoreThan) * cfg.DirectorMakeHarderFactorPerMove;
			}
			if (moves < cfg.DirectorMakeEasierIfMovesLessThan) {
				intensity += (cfg.DirectorMakeEasierIfMovesLessThan - moves) * cfg.DirectorMakeEasierFactorPerMove;
			}
			if (screen.board != null && cfg.DirectorPenaltyPerBonus > 0) {
				int bonuses = screen.board.EnumerateCells().Count(c => c.Item != null && c.Item.IsBonusOrFlash);
				intensity -= bonuses * cfg.DirectorPenaltyPerBonus;
			}
			return Mathf.Clamp(intensity, -1f, 1f);
		}

		/// <summary>
		/// The used part of the level's limits, 0..1: moves made of the move limit, or time spent of
		/// the time limit.
		/// </summary>
		public float GetLimitsFactor()
		{
			int turnLimit = screen.GetTurnLimit();
			if (turnLimit > 0) {
				return Mathf.Clamp((float)(turnLimit - screen.TurnsLeft) / turnLimit, 0f, 1f);
			}
			int timeLimit = screen.Info.timeLimit;
			if (timeLimit > 0) {
				return Mathf.Clamp(1f - screen.timeLimit / timeLimit, 0f, 1f);
			}
			return 0;
		}

		/// <summary>
		/// The done part of the goals, 0..1, the mean over all goals. With special cell values each
		/// goal also counts the hit points already taken off its cells.
		/// </summary>
		public float GetBoardCompletionFactor(bool considerSpecialCellValues = false)
		{
			var goals = screen.Goals;
			if (goals.Count == 0) {
				return 1;
			}
			float sum = 0;
			foreach (var goal in goals) {
				float done;
				if (goal.IsCompleted || goal.Target <= 0) {
					done = 1;
				} else if (goal.Current == null) {
					done = 0;
				} else {
					done = Mathf.Clamp((float)goal.GetCurrent(true, false) / goal.Target, 0f, 1f);
				}
				if (considerSpecialCellValues) {
					done = Math.Max(done, Mathf.Clamp(goal.CompletionInHitPoints, 0f, 1f));
				}
				sum += done;
			}
			return sum / goals.Count;
		}

		static StrategyResult ToResult(DirectorStrategy strategy)
		{
			switch (strategy) {
			case DirectorStrategy.Linear:
				return StrategyResult.Linear;
			case DirectorStrategy.HelpThenLinear:
				return StrategyResult.HelpThenLinear;
			case DirectorStrategy.Liver:
				return StrategyResult.Liver;
			default:
				return StrategyResult.Off;
			}
		}

		/// <summary>
		/// A player who lost the last level one move or hammer short without spending anything
		/// gets a must-lose play; otherwise the win gets easier with the attempts: hard, close,
		/// then easy. A lost last level adds starting cascades, a long fight ending cascades.
		/// </summary>
		static LiverScenario ChooseLiverScenario(int previousAttempts)
		{
			var progress = The.Progress;
			var lastLose = progress?.LastLevelLoseInfo;
			string head;
			if (lastLose != null && lastLose.IsPlayerGreedy && !lastLose.IsPunishedForGreediness) {
				head = "ML";
			} else if (previousAttempts <= 0) {
				head = "HW";
			} else if (previousAttempts == 1) {
				head = "CW";
			} else {
				return LiverScenario.EW;
			}
			string tail = "";
			if (lastLose != null) {
				tail += "S";
			}
			if (previousAttempts > 2 || lastLose != null && lastLose.Attempt > 2) {
				tail += "E";
			}
			return (LiverScenario)Enum.Parse(typeof(LiverScenario), head + tail);
		}

		static int LiverColour(LiverScenario scenario)
		{
			switch (scenario.ToString().Substring(0, 2)) {
			case "EW":
				return 0;
			case "CW":
				return 1;
			case "HW":
				return 2;
			default:
				return 3;
			}
		}
	}
}
