/*
 * Shows the player's score and a progress bar toward a score goal on the game screen. The
 * constructor derives a default goal from the turn count and keeps the widget hidden. Initialize
 * with a positive goal replaces it and makes the widget visible if the level allows it.
 * UpdateScore, called with frame deltas, then moves the bar's animation time between two markers
 * and plays the completion animation once. Without a positive goal the root stays hidden and
 * UpdateScore does nothing.
 */
using System;
using System.Linq;
using Lime;

namespace Match.ScreensAndDialogs.GameScreen
{
	public class Scoremeter
	{
		private const int UnlockLevel = 14;

		/// <summary>
		/// In the editor the level must have a defined city; for its key-building levels the
		/// building's unlocking level is compared instead of the index. In play, level 14 of the
		/// city must be unlocked in progress.
		/// </summary>
		public static bool IsEnabled(LevelIdentity currentLevel)
		{
			if (Toolbox.IsInEditor())
			{
				if (currentLevel == null || !currentLevel.City.IsDefined())
				{
					return false;
				}

				if (currentLevel.City == City.AndysRoom)
				{
					int unlockingLevel;
					if (currentLevel.IsKbLevel)
					{
						var ch = CityTools.GetConfig(City.AndysRoom).KeyBuildings[currentLevel.KbIndex.Value];
						
						unlockingLevel = ch.UnlockingLevel;
					}
					else
					{
						unlockingLevel = currentLevel.Index;
					}
					return unlockingLevel >= UnlockLevel;
				}
				return true;
			}
			return The.Progress.GetCityData(City.AndysRoom).IsLevelUnlocked(UnlockLevel, null);
		}

		private readonly Lime.Widget scoreText;
		private readonly Lime.Widget scoreGroup;

		private float timeSinceLastScoreGroupAni;

		private bool haveScoreGoal;

		private bool playedScoreGoalCompleteAnimation;

		public Widget Root { get; }

		public Widget ScoreGoalWidget { get; }

		public Widget FlyingScoreTarget => scoreText;

		public bool Enabled = true;

		private bool initialized;

		public Scoremeter(Widget root, int randSeed, int turnCount, LevelIdentity levelIdentity)
		{
			this.levelIdentity = levelIdentity;
			Root = root;
			root.Visible = false;
			if (turnCount > 0)
			{
				// About 90 points per turn, rounded by RoundScore, e.g. 20 turns give 1800 on a
				// step of 50.
				goal = RoundScore(turnCount * 90);
			}
			else
			{
				goal = 500;
			}
			scoreGroup = root["PlayerScoreGroup"];
			scoreText = root["PlayerScore"];
			ScoreGoalWidget = root["ScoreGoalGroup"];
			ScoreGoalWidget.Visible = false;
			minScoreBarTime = root.Markers["ScoreGoalProgress"].Time;
			maxScoreBarTime = root.Markers["ScoreGoalComplete"].Time;
		}

		public void ScoreAdded()
		{
			// The Add animation only runs once more than 0.1 of UpdateScore delta has accumulated.
			if (timeSinceLastScoreGroupAni > 0.1f)
			{
				scoreGroup.RunAnimation("Add");
			}
		}

		/// <summary>
		/// Before an explicit goal is set, a friend's higher score raises the default goal; the
		/// picture is not used.
		/// </summary>
		public void AddFriend(int score, ITexture picture)
		{
			if (!haveScoreGoal)
			{
				goal = Mathf.Max(goal, score);
			}
		}

		public void Initialize(int scoreGoal)
		{
			if (scoreGoal > 0)
			{
				goal = scoreGoal;
				haveScoreGoal = true;
				ScoreGoalWidget.Visible = true;
				Root["ScoreGoal"].Text = scoreGoal.Localize("N0");
				Root.Visible = Enabled && IsEnabled(levelIdentity);
			}
			initialized = true;
		}

		int goal;
		readonly LevelIdentity levelIdentity;

		double minScoreBarTime, maxScoreBarTime;
		double curScoreBarValue;
		public void UpdateScore(int realScore, int displayScore, float delta, bool comboActivated)
		{
			if (!initialized || !Root.Visible)
			{
				return;
			}
			if (!playedScoreGoalCompleteAnimation && goal > 0)
			{
				bool animateBar = false;
				// Target fill fraction, e.g. displayScore 500 and goal 1000 give 0.5.
				float value = (displayScore / (float)goal).Clamp(0, 1);
				if (curScoreBarValue < value)
				{
					// The bar catches up by delta per call, so filling it entirely takes one unit
					// of accumulated delta.
					curScoreBarValue = curScoreBarValue + delta;
					if (curScoreBarValue >= value)
					{
						curScoreBarValue = value;
						if (curScoreBarValue >= 1)
						{
							animateBar = true;
						}
					}
					// Maps the fraction onto the marker times, e.g. markers at 1.0 and 2.0 and
					// fraction 0.5 give time 1.5.
					Root.AnimationTime = minScoreBarTime + (curScoreBarValue * (maxScoreBarTime - minScoreBarTime));
				}

				// The completion animation fires only when the bar catches up to a full fraction
				// of 1, and the flag stops all further bar updates.
				if (animateBar)
				{
					playedScoreGoalCompleteAnimation = true;
					Root.RunAnimation("ScoreGoalComplete");
				}
			}

			scoreText.Text = displayScore.Localize("N0");
			timeSinceLastScoreGroupAni = timeSinceLastScoreGroupAni + delta;
		}

		public void OnOrientationChanged()
		{
		}

		private int RoundScore(int score)
		{
			// Step 50 below 5000, 500 below 50000, else 5000.
			int scoreRounder = (score < 50000) ? ((score < 5000) ? 50 : 500) : 5000;
			return Toolbox.RoundTo(score, scoreRounder);
		}
	}
}
