/*
 * Maps between level ids and key-building ids and checks key-building progress. City.AndysRoom
 * uses a different split: levels 0..4 map to id 12 and 5..9 map to id 0.
 */
using System;
using System.Linq;

namespace Match.ScreensAndDialogs.SceneElements
{
	static class LockedKB
	{
		public static int CalcFirstNotBuiltKeyBuildingId(CityData cityData)
		{
			var indices = Enumerable.Range(0, 12).ToList();
			// With 13 key buildings, index 12 is checked before 0..11. It returns -1 when every
			// listed one is built.
			if (cityData.KeyBuildings.Count == 13) {
				indices.Insert(0, 12);
			}

			foreach (var i in indices) {
				if (cityData.KeyBuildings.Count > i && !cityData.KeyBuildings[i].IsBuilt) {
					return i;
				}
			}

			return -1;
		}

		public static int CalcFirstNotBuiltKeyBuildingId(City city)
		{
			return CalcFirstNotBuiltKeyBuildingId(The.Progress.GetCityData(city));
		}

		public static int GetKbIdForLevelId(City city, int levelId)
		{
			if (city == City.AndysRoom) {
				if (levelId >= 5 && levelId < 10) {
					return 0;
				}
				if (levelId >= 0 && levelId < 5) {
					return 12;
				}
				// Example: level 23 maps to id 2, and level 7 in AndysRoom maps to id 0.
				return levelId / 10;
			} 
			return levelId / 10;
		}

		public static int GetLevelIdForKbId(City city, int kbId)
		{
			if (city == City.AndysRoom && kbId == 12) {
				return 5;
			}
			// Example: kbId 2 gives 30. CalcKbLevelsIndices gives id 2 the range starting at 20
			// with length 10.
			return (kbId + 1) * 10;
		}

		public static void CalcKbLevelsIndices(City city, int id, out int start, out int length)
		{
			if (city == City.AndysRoom && id == 0) {
				start = 5;
				length = 5;
			} else if (city == City.AndysRoom && id == 12) {
				start = 0;
				length = 5;
			} else {
				start = id * 10;
				length = 10;
			}
		}

		public static bool IsUnlocksKbInProgress(City city, int levelIndex)
		{
			var keyBuildings = city.Data(The.Progress).KeyBuildings;
			var keyBuildingId = GetKbIdForLevelId(city, levelIndex);
			var keyBuilding = keyBuildingId < keyBuildings.Count ? keyBuildings[keyBuildingId] : null;
			var levels = city.Data(The.Progress).Levels;
			var tier = levels.Count > levelIndex ? levels[levelIndex].tier : 0;
			// A level beyond the list counts as tier 0. A built building, tier above 2, or a tier
			// lock with tier above 0 all give false.
			if (keyBuilding != null && keyBuilding.IsBuilt || tier > 2 || (LevelsGroup.IsTierLocked(The.Progress) && tier > 0)) {
				return false;
			}

			return city.GetConfig().GetSaltTier(levelIndex) >= Lime.NumericExtensions.Clamp(tier, 0, 2);
		}
	}
}
