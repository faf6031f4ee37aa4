/*
 * Builds the "userstats" group, which sums up lifetime progress: overall level positions, world
 * and scene counts, level attempt totals, win streaks, purchase history, and coin and powerup
 * totals. One pass over all available cities gathers the cross-world counts, and then the current
 * city alone sets the start, complete and unlocked positions. Reading the recent win history also
 * trims it and may raise the stored streak records, so building this group changes the progress
 * object passed in.
 */
using System.Linq;
using JetBrains.Annotations;

namespace Match.Statistics
{
    public class GroupUserStats : StatGroup
    {
        /// <summary>
        /// Passes no group name to the base and writes no fields.
        /// </summary>
        [UsedImplicitly]
        public GroupUserStats()
        {}

        public GroupUserStats(GameProgress progress) : base("userstats")
        {
            var currentCity = progress.GetCurrentCity();
            var cityData = currentCity.Data(progress);
            var cityConfig = currentCity.GetConfig();

            int overallMax = 0;
            int worldsStart = 0;
            int worldsComplete = 0;
            int scenesStart = 0;
            int scenesComplete = 0;

            int globalLevelAttemptsCount = 0;
            int globalLevelCompletesCount = 0;

            int globalPlayedLevelsCount = 0;

            var availableCities = Toolbox.EnumerateAvailableCitiesInFlow();
            // Each available city adds to the world, scene and attempt totals; only cities ordered
            // before the current one add their level counts to overallMax.
            foreach (var c in availableCities)
            {
                if (c < currentCity)
                {
                    overallMax += c.GetConfig().Levels.Count;
                }

                var cData = c.Data(progress);
                if (cData.Levels.Any())
                    worldsStart++;

                if (cData.IsCityCompleted())
                    worldsComplete++;

                scenesComplete += cData.KeyBuildings
                    .Count(kb => kb.IsBuilt);

                scenesStart += cData.KeyBuildings
                    .Count(kb => kb.IsLevelForThisKBEverStarted);

                int cityLevelAttemptsCount, cityLevelCompletesCount, cityPlayedLevelsCount;
                Kontagent.CalculateCityLevelsInfo(cData, out cityLevelAttemptsCount, out cityLevelCompletesCount, out cityPlayedLevelsCount);

                globalLevelAttemptsCount += cityLevelAttemptsCount;
                globalLevelCompletesCount += cityLevelCompletesCount;
                globalPlayedLevelsCount += cityPlayedLevelsCount;
            }

            int finishedMainLevel = cityData.Levels.Count;
            int maxMainLevelInWorld = cityConfig.Levels.Count;
            // The reachable level count stops at the first unbuilt key building's unlocking level,
            // so with buildings unlocking at 10 and 20 and only the first one built, the limit is
            // 20.
            var firstNotBuiltKb = cityData.KeyBuildings.FirstOrDefault(kb => !kb.IsBuilt);
            if (firstNotBuiltKb != null)
            {
                maxMainLevelInWorld = currentCity.GetConfig().KeyBuildings[cityData.KeyBuildings.IndexOf(firstNotBuiltKb)].UnlockingLevel;
            }

            bool haveUnlockedNewLevelToPlay = finishedMainLevel < maxMainLevelInWorld;
            // With 55 earlier levels and 14 finished here, complete is 69 and unlocked is 70 when
            // a new level is reachable. Start is 70 only if the top level has also been attempted.
            Json["max_overall_level_start"] = overallMax + finishedMainLevel +
                                              (haveUnlockedNewLevelToPlay && cityData.TopLevelAttempts > 0 ? 1 : 0);
            Json["max_overall_level_complete"] = overallMax + finishedMainLevel;
            Json["max_overall_level_unlocked"] = overallMax + finishedMainLevel + (haveUnlockedNewLevelToPlay ? 1 : 0);
            Json["total_world_start"] = worldsStart;
            Json["total_world_complete"] = worldsComplete;
            Json["total_scene_start"] = scenesStart;
            Json["total_scene_complete"] = scenesComplete;

            if(progress.InitializedTimeStamp.HasValue)
                Json["profile_creation_date"] = progress.InitializedTimeStamp.Value.ToString("yyyy-MM-dd");

            var attemptsResults = progress.LevelAttemptsResults;
            if (attemptsResults.Count > 0)
            {
                // The streak counts the trailing results that equal the last one, so win, loss,
                // win, win gives a win streak of 2.
                int currentPlayerStreak = 1;
                var lastValue = attemptsResults.Last();
                for (int i = attemptsResults.Count - 2; i >= 0; i--) {
                    if (attemptsResults[i] != lastValue) {
                        break;
                    }
                    ++currentPlayerStreak;
                }
                if (attemptsResults.Count >= 5)
                {
                    Json["wins_per_last_five"] = attemptsResults.Skip(attemptsResults.Count - 5).Count(e => e);
                }
                if (attemptsResults.Count >= 15)
                {
                    Json["wins_per_last_fifteen"] = attemptsResults.Skip(attemptsResults.Count - 15).Count(e => e);
                }
                // Keeps only the last max(15, streak) results. When fewer exist, Skip gets a
                // negative count and keeps them all.
                int countToSave = System.Math.Max(15, currentPlayerStreak);
                progress.LevelAttemptsResults = new System.Collections.Generic.List<bool>(attemptsResults.Skip(attemptsResults.Count - countToSave));
                Json["cur_player_streak"] = currentPlayerStreak;
                // A record only grows, and the last result decides whether the hot or the cold
                // record is checked.
                if (lastValue && currentPlayerStreak >= progress.MaxHotStreak)
                {
                    progress.MaxHotStreak = currentPlayerStreak;
                }
                if (!lastValue && currentPlayerStreak >= progress.MaxColdStreak)
                {
                    progress.MaxColdStreak = currentPlayerStreak;
                }
            }
            Json["max_hot_streak"] = progress.MaxHotStreak;
            Json["max_cold_streak"] = progress.MaxColdStreak;

            Json["total_level_attempts"] = globalLevelAttemptsCount;
            Json["total_level_completes"] = globalLevelCompletesCount;
            Json["total_played_levels"] = globalPlayedLevelsCount;

            Json["tpt"] = progress.IAPsCount;
            // tps is always 0, and lpb is an empty string when no purchase is recorded.
            Json["tps"] = 0;
            Json["lpb"] = progress.LastIAPId ?? "";
            if (progress.FirstIAPDateTime.HasValue)
                Json["fpd"] = progress.FirstIAPDateTime.Value.ToString("yyyy-MM-dd");
            if (progress.LastIAPDateTime.HasValue)
                Json["lpd"] = progress.LastIAPDateTime.Value.ToString("yyyy-MM-dd");

            Json["total_coins_earned"] = progress.TotalCoinsEarned;
            Json["total_coins_used"] = progress.TotalCoinsSpent;
            Json["total_powerups_used"] = progress.TotalPowerupsUsed;
        }
    }
}
