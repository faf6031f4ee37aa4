/*
 * Builds the nested "location" statistics group, which describes where the player is. It has a
 * world subgroup for the city and a scene subgroup for one key building's range of levels. When
 * built from a game screen, it also has a tier subgroup for the level being played and an overall
 * level number. The game-screen constructor works from the level identity, while the city
 * constructor infers the scene from progress. Building the subgroups writes missing first-attempt
 * dates back into the city's progress data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Match.ScreensAndDialogs.GameScreen;

namespace Match.Statistics
{
    public class GroupLocation : StatGroup
    {
        [UsedImplicitly]
        public GroupLocation()
        {}

        public GroupLocation(GameScreen gs) : base("location")
	    {
	        // A missing or uninitialized screen leaves the group with no location fields.
	        if(gs == null || !gs.IsInitialized)
	            return;

            var li = gs.levelIdentity;
            var city = li.City;

            {
                // Adds up the levels of each available city ordered before this one. With earlier
                // cities of 30 and 25 levels and a level number of 4, overall_game_level is 55 + 4
                // + 1 = 60. The level number is a float, so sublevels make the result fractional.
                int overallLevel = 0;
                var availableCities = Toolbox.EnumerateAvailableCitiesInFlow();
                foreach (var c in availableCities)
                {
                    if (c < city)
                        overallLevel += c.GetConfig().Levels.Count;
                }
                if (!city.Meta().IsBonus)
                    Json["overall_game_level"] = overallLevel + GetLevelNumberInWorld(li) + 1;
            }

            Json["world"] = CreateSubgroupWorld(city, gs);

            var sceneKbIndex = li.KbIndex;
            // Without a usable key-building index, the scene is the first key building that
            // unlocks after the current level: with unlocking levels 10, 20 and 30 and level index
            // 14, it is index 1. The int? cast makes FirstOrDefault yield null when no building
            // qualifies, and then no scene is written.
            if (!sceneKbIndex.HasValue || city.GetConfig().KeyBuildings.Count <= sceneKbIndex.Value) {
                sceneKbIndex = (from kb in city.GetConfig().KeyBuildings
                                where kb.UnlockingLevel > li.Index
                                select (int?) city.GetConfig().KeyBuildings.ToList().IndexOf(kb))
                                .FirstOrDefault();
            }
            if (sceneKbIndex.HasValue)
            {
                Json["scene"] = CreateSubgroupScene(city, sceneKbIndex.Value, li);
            }

            Json["tier"] = CreateSubgroupTier(gs);
	    }

        public GroupLocation(City city) : base("location")
        {
            Json["world"] = CreateSubgroupWorld(city, null);

            // Picks the first key building whose unlocking level is at least the number of
            // completed levels. It moves on to the next building if that building's level was ever
            // started, so with unlocking levels 10 and 20, 10 completed levels and the second
            // level started, the index becomes 1.
            var sceneKB = city.GetConfig().KeyBuildings.FirstOrDefault(kb => kb.UnlockingLevel >= city.Data(The.Progress).Levels.Count);
            if (sceneKB != null)
            {
                int kbIndex = city.GetConfig().KeyBuildings.ToList().IndexOf(sceneKB);
                if(kbIndex + 1 < city.GetConfig().KeyBuildings.Count)
                    if (city.Data(The.Progress).KeyBuildings[kbIndex + 1].IsLevelForThisKBEverStarted)
                        kbIndex++;

                Json["scene"] = CreateSubgroupScene(city, kbIndex, null);
            }
        }

        /// <summary>
        /// gs may be null, in which case cur_world_level is left out.
        /// </summary>
        private Dictionary<string, object> CreateSubgroupWorld(City city, GameScreen gs)
        {
            var result = new Dictionary<string, object>();
            var data = city.Data(The.Progress);
            if(!data.FirstAttemptDate.HasValue)
                data.FirstAttemptDate = DateTime.Now;
            List<Objective> cityObjectives = Kontagent.GetWorldObjectives(city, data);
            int cityLevelAttemptsCount, cityLevelCompletesCount, cityLevelID;
            Kontagent.CalculateCityLevelsInfo(data, out cityLevelAttemptsCount, out cityLevelCompletesCount, out cityLevelID);

            result["name"] = city.ToString().ToSnakeCase();
            if (gs != null)
            {
                var currentLevelIdentity = gs.levelIdentity;
                // In a bonus city, a level with a key-building index is rebuilt from that index,
                // so its number comes from the key building's unlocking level.
                if (gs.City.Meta().IsBonus && currentLevelIdentity.KbIndex.HasValue)
                {
                    currentLevelIdentity = new LevelIdentity(gs.City, currentLevelIdentity.KbIndex.Value);
                }
                result["cur_world_level"] = GetLevelNumberInWorld(currentLevelIdentity) + 1;
            }
            result["max_world_level"] = city.Data(The.Progress).Levels.Count;
            result["class"] = city.Meta().IsBonus ? "bonus" : "main";
            result["type"] = city.Meta().IsBonus ? "unlock" : "progression";
            result["min_attempt_date"] = data.FirstAttemptDate.Value.ToString("yyyy-MM-dd");
            result["total_level_attempts"] = cityLevelAttemptsCount;
            result["total_level_completes"] = cityLevelCompletesCount;
            result["closeness"] = GetCloseness(cityObjectives);

            return result;
        }

        /// <summary>
        /// Describes the levels from the previous key building's unlocking level up to this one's;
        /// kbIndex must be a valid index into the key buildings.
        /// </summary>
        private Dictionary<string, object> CreateSubgroupScene(City city, int kbIndex, LevelIdentity levelIdentity)
        {
            var result = new Dictionary<string, object>();
            int firstLevelInScene = kbIndex == 0
                ? 0
                : city.GetConfig().KeyBuildings.ToList()[kbIndex - 1].UnlockingLevel;
            var data = city.Data(The.Progress);

            List<Objective> sceneObjectives = Kontagent.GetSceneObjectives(city, kbIndex, firstLevelInScene);

            // If the scene's first level is not completed, temporary stats are built from the
            // top-level attempts with no date, so only a completed first level's date can move the
            // scene date.
            var stats = !data.IsLevelCompleted(firstLevelInScene) ? new LevelStats
            {
                TotalAttempts = data.TopLevelAttempts,
                attempts = data.TopLevelAttempts
            } : data.GetLevel(firstLevelInScene);
            // The stored scene date moves to the first level's date when that date is later.
            // Otherwise, if the level being played is the scene's first, the date is set to now;
            // an unset date also falls back to now and is saved.
            if (stats.FirstAttemptDate.HasValue &&
                data.CurrensSceneFirstAttemptDate < stats.FirstAttemptDate)
            {
                data.CurrensSceneFirstAttemptDate = stats.FirstAttemptDate;
            }
            else if (levelIdentity != null && levelIdentity.Index == firstLevelInScene)
            {
                data.CurrensSceneFirstAttemptDate = DateTime.Now;
            }

            var date = data.CurrensSceneFirstAttemptDate.HasValue ? data.CurrensSceneFirstAttemptDate : DateTime.Now;
            data.CurrensSceneFirstAttemptDate = date;

            result["name"] = $"KB{kbIndex + 1}";
            if (levelIdentity != null)
                result["cur_scene_level"] = GetLevelNumberInWorld(levelIdentity) - firstLevelInScene + 1;
            // Completed levels cap the scene length: first level 10, unlocking level 20 and 14
            // completed levels give min(4, 10) = 4.
            result["max_scene_level"] = Math.Min(city.Data(The.Progress).Levels.Count - firstLevelInScene,
                city.GetConfig().KeyBuildings.ToList()[kbIndex].UnlockingLevel - firstLevelInScene);
            result["class"] = "main";
            result["type"] = "progression";
            result["min_attempt_date"] = date.Value.ToString("yyyy-MM-dd");
            result["closeness"] = GetCloseness(sceneObjectives);

            return result;
        }

        /// <summary>
        /// Needs an initialized game screen; a bonus level with a key-building index is treated as
        /// that key building's level, as in the world subgroup.
        /// </summary>
        private Dictionary<string, object> CreateSubgroupTier(GameScreen gs)
        {
            var result = new Dictionary<string, object>();
            var data = gs.City.Data(The.Progress);
            var currentLevelIndex = gs.levelIdentity;
            if (gs.City.Meta().IsBonus && currentLevelIndex.KbIndex.HasValue)
            {
                currentLevelIndex = new LevelIdentity(gs.City, currentLevelIndex.KbIndex.Value);
            }

            // The top level is the first uncompleted one. Its date is kept on the city data and
            // set to now on the first report, while completed levels use their own stored date.
            bool isTopLevel = !data.IsLevelCompleted(currentLevelIndex.Index, currentLevelIndex.Sublevel);
            DateTime? firstAttemptDate = null;
            if (isTopLevel)
            {
                if (data.TopLevelFirstAttemptDate == null)
                    data.TopLevelFirstAttemptDate = DateTime.Now;
                firstAttemptDate = data.TopLevelFirstAttemptDate;
            }
            else
                firstAttemptDate = data.Levels[currentLevelIndex.Index].FirstAttemptDate;

            LevelStats levelStats = isTopLevel ? new LevelStats
            {
                TotalAttempts = data.TopLevelAttempts,
                attempts = data.TopLevelAttempts,
                FirstAttemptDate = firstAttemptDate
            } : data.GetLevel(currentLevelIndex.Index, currentLevelIndex.Sublevel);
            var objectives = Kontagent.GetTierObjectives(gs);

            result["name"] = GetLevelNumberInWorld(currentLevelIndex) + 1;
            // Tier 2 without a coin reward is reported as 4, and other tiers are reported
            // one-based. Main levels have up to 4 tiers, sublevels 2.
            if (gs.Tier == 2 && gs.NoCoinsReward)
                result["cur_tier_level"] = 4;
            else
                result["cur_tier_level"] = gs.Tier + 1;
            result["max_tier_level"] = currentLevelIndex.Sublevel.HasValue ? 2 : 4;

            result["class"] = currentLevelIndex.Sublevel.HasValue ? "puzzle" : "main";
            bool isMainLevel = !currentLevelIndex.Sublevel.HasValue;
            bool isFirstOfMain = gs.Tier == 0;
            bool marbleUnlocked = gs.board.IsItemKindAllowed(ItemKind.ItemMarble1);
            bool isFirstWithoutMarbles = data.KeyBuildings.FirstOrDefault(kb => kb.State == KbState.NextToUnlock) != null;
            // A main level counts as an objective level on its first tier, or when marbles are
            // allowed and some key building is next to unlock; every other level is grinding.
            result["type"] = isMainLevel && (isFirstOfMain || (marbleUnlocked && isFirstWithoutMarbles))? "objective" : "grinding";
            result["min_attempt_date"] = levelStats.FirstAttemptDate.HasValue
                ? levelStats.FirstAttemptDate.Value.ToString("yyyy-MM-dd")
                : "";
            result["total_level_attempts"] = levelStats.TotalAttempts;
            result["total_level_completes"] = levelStats.TotalCompletes;
            result["cur_version_attempts"] = isTopLevel ? data.TopLevelAttempts : levelStats.attempts;
            result["cur_version_completes"] = levelStats.alreadyCompleteReplays;
            result["version"] = gs.Info.Hash;
            result["dbname"] = gs.Info.StatisticsKey.ToString();
            result["design"] = gs.Info.difficulty;
            result["closeness"] = GetCloseness(objectives);

            return result;
        }

        /// <summary>
        /// Maps each objective's Id to its current number and target; a repeated Id keeps the last
        /// objective.
        /// </summary>
        private Dictionary<string, object> GetCloseness(List<Objective> objectives)
        {
            var closenessResults = new Dictionary<string, object>();
            foreach (var objective in objectives)
            {
                var item = new Dictionary<string, object>();
                item["num"] = objective.Num;
                item["denom"] = objective.Target;
                closenessResults[objective.Id] = item;
            }
            return closenessResults;
        }

	    /// <summary>
	    /// With a valid key-building index, the result is that building's unlocking level plus 0.1
	    /// minus 1, so unlocking level 20 gives 19.1. Otherwise it is the index plus sublevel/100,
	    /// so index 7 with sublevel 3 gives 7.03.
	    /// </summary>
	    private float GetLevelNumberInWorld(LevelIdentity levelIdentity)
	    {
	        if (levelIdentity.KbIndex.HasValue &&
	            levelIdentity.City.GetConfig().KeyBuildings.Count > levelIdentity.KbIndex)
	        {
	            return (levelIdentity.City.GetConfig().KeyBuildings[levelIdentity.KbIndex.Value].UnlockingLevel + 1.0f / 10 - 1);
	        }
	        else
	        {
	            return (levelIdentity.Index + (levelIdentity.Sublevel ?? 0) / 100.0f);
	        }
	    }
	}
}
