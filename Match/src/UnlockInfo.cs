using System;

namespace Match
{
	/// <summary>
	/// Where a feature unlocks: a city and a 1-based level number in it. Always (level 0) is
	/// unlocked everywhere. Config values read "Always" or "City Level", e.g. "AndysRoom 11".
	/// </summary>
	public class UnlockInfo
	{
		public static readonly UnlockInfo Always = new UnlockInfo(City.Tutorial, 0);

		public readonly City City;
		public readonly int Level;

		public UnlockInfo(City city, int level)
		{
			City = city;
			Level = level;
		}

		public bool IsAlways => Level <= 0;

		/// <summary>
		/// Power-ups unlock on their AndysRoom level index, so the level number is one more.
		/// </summary>
		public static UnlockInfo Get(PowerUpType powerUp)
		{
			return PowerUps.UnlockLevels.TryGetValue(powerUp, out var index) ? new UnlockInfo(City.AndysRoom, index + 1) : null;
		}

		public static UnlockInfo Get(BoosterType booster)
		{
			return Boosters.UnlockLevels.TryGetValue(booster, out var index) ? new UnlockInfo(City.AndysRoom, index + 1) : null;
		}

		public static bool TryParse(string s, out UnlockInfo result)
		{
			result = null;
			if (s == null) {
				return false;
			}
			var parts = s.Split(new[] { ' ', '\t', ',', ':' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 1 && parts[0].Equals("Always", StringComparison.OrdinalIgnoreCase)) {
				result = Always;
				return true;
			}
			if (parts.Length != 2) {
				return false;
			}
			if (!Enum.TryParse(parts[0], true, out City city) || !Enum.IsDefined(typeof(City), city)) {
				return false;
			}
			if (!int.TryParse(parts[1], out var level) || level < 1) {
				return false;
			}
			result = new UnlockInfo(city, level);
			return true;
		}

		/// <summary>
		/// Whether the feature is open while playing the level with this 0-based index. A level of
		/// another city counts when that city comes after the unlock city in the city order.
		/// </summary>
		public bool UnlockedInLevel(City city, int level)
		{
			if (IsAlways) {
				return true;
			}
			if (city == City) {
				return level >= Level - 1;
			}
			var order = The.Config?.CityOrder;
			if (order == null) {
				return false;
			}
			var unlockIndex = order.IndexOf(City);
			var cityIndex = order.IndexOf(city);
			return unlockIndex >= 0 && cityIndex > unlockIndex;
		}

		public bool UnlockedInProgress(GameProgress progress)
		{
			if (IsAlways) {
				return true;
			}
			return progress.GetCityData(City).IsLevelUnlocked(Level - 1, null);
		}

		public override string ToString()
		{
			return IsAlways ? "Always" : $"{City} {Level}";
		}
	}
}
