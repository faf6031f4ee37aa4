/*
 * Static helpers for power-ups. They decide which power-ups are unlocked or free at a level, look
 * up pack data in The.Config and counts in The.Progress per type, change counts while firing
 * analytics events, and map a power-up to its chest bonus. Unlocking is driven by UnlockLevels, a
 * fixed map from power-up to a level index in AndysRoom. GetUnlocked merges that map with the list
 * that UnlockPowerUp fills on the progress. Add and Spend both go through GetCount and SetCount,
 * which touch The.Progress directly.
 */
using Lime;
using Match.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;
using Yuzu;

namespace Match {
	public static class PowerUps {
		/// <summary>
		/// Level index in AndysRoom at which each listed power-up unlocks. Types not listed here
		/// reach GetUnlocked(City, ...) only through progress.UnlockedPowerUps.
		/// </summary>
		public static readonly Dictionary<PowerUpType, int> UnlockLevels = new Dictionary<PowerUpType, int>() {
			{ PowerUpType.Shovel, 7 },
			{ PowerUpType.Wind, 23 },
			{ PowerUpType.Shuffle, 34 }
		};

		/// <summary>
		/// When set, GetUnlocked(City, ...) returns every UnlockLevels key without looking at
		/// progress.
		/// </summary>
		public static bool UnlockAllCheat = false;

		/// <summary>
		/// True only on a power-up's exact unlock level in AndysRoom, and not on a key-building
		/// level. Example: Wind on AndysRoom level 23 is free if level 23 is current, in the
		/// editor, or when notCurrentWorksToo is set. Level 22, or any other city, gives false
		/// whatever notCurrentWorksToo is.
		/// </summary>
		public static bool IsFree(this PowerUpType powerUpType, LevelIdentity levelIdentity, GameProgress progress = null, bool notCurrentWorksToo = false)
		{
			progress = progress ?? The.Progress;

			if (UnlockLevels.ContainsKey(powerUpType) &&
				levelIdentity != null &&
				levelIdentity.City == City.AndysRoom &&
				!levelIdentity.IsKbLevel &&
				levelIdentity.Index == UnlockLevels[powerUpType])
			{
				// The parentheses make notCurrentWorksToo bypass both the editor check and the
				// current-level check.
				return (Toolbox.IsInEditor() || progress.GetCityData(City.AndysRoom).IsLevelCurrent(UnlockLevels[powerUpType])) || notCurrentWorksToo;
			}

			return false;
		}

		/// <summary>
		/// Apart from the None check, city does not choose which data is read; both the config and
		/// the progress come from AndysRoom.
		/// </summary>
		public static List<PowerUpType> GetUnlocked(City city = City.AndysRoom, GameProgress progress = null)
		{
			progress = progress ?? The.Progress;

			var result = new List<PowerUpType>();
			if (city == CityConfig.None)
			{
				return result;
			}

			if (UnlockAllCheat)
			{
				result.AddRange(UnlockLevels.Select(kv => kv.Key));
				return result;
			}

			var cityConfig = CityTools.GetConfig(City.AndysRoom);
			var cityData = progress.GetCityData(City.AndysRoom);

			foreach (var kv in UnlockLevels)
			{
				// A table power-up counts only when its level is unlocked and every key building
				// whose UnlockingLevel is at or below that level is built. Example: Shuffle (34)
				// needs every key building that unlocks at level 34 or below to be constructed.
				if (cityData.IsLevelUnlocked(kv.Value))
				{
					var allKB = true;
					for (var i = 0; i < cityConfig.KeyBuildings.Count; i++)
					{
						if (cityConfig.KeyBuildings[i].UnlockingLevel <= kv.Value && !cityData.IsKeyBuildingConstructed(i))
						{
							allKB = false;
							break;
						}
					}
					if (allKB)
					{
						result.Add(kv.Key);
					}
				}
			}

			// Entries added by UnlockPowerUp are appended after the table results, skipping
			// duplicates.
			foreach (var powerUp in progress.UnlockedPowerUps)
			{
				if (!result.Contains(powerUp))
				{
					result.Add(powerUp);
				}
			}

			return result;
		}

		/// <summary>
		/// Works from the level alone, not progress. In AndysRoom it returns the types whose unlock
		/// level is at or below the level index, or at or below the building's UnlockingLevel for
		/// key-building levels. Any other city gets every table type.
		/// </summary>
		public static List<PowerUpType> GetUnlocked(LevelIdentity levelIdentity) {
			var result = new List<PowerUpType>();
			if (levelIdentity == null || levelIdentity.City == CityConfig.None) {
				return result;
			}

			if (levelIdentity.City == City.AndysRoom) {
				int currentLevel;
				if(levelIdentity.IsKbLevel) {
					var cityConfig = CityTools.GetConfig(City.AndysRoom);
					// KbIndex must hold a value on key-building levels; Nullable.Value throws
					// otherwise.
					currentLevel = cityConfig.KeyBuildings[levelIdentity.KbIndex.Value].UnlockingLevel;
				}
				else {
					currentLevel = levelIdentity.Index;
				}
				// Example: level 30 yields Shovel (7) and Wind (23) but not Shuffle (34).
				result.AddRange(UnlockLevels.Where(kv => kv.Value <= currentLevel).Select(kv => kv.Key));
			}
			else {
				result.AddRange(UnlockLevels.Select(kv => kv.Key));
			}

			return result;
		}

		/// <summary>
		/// Calling it again for the same type adds no second entry.
		/// </summary>
		public static void UnlockPowerUp(this PowerUpType powerUpType, GameProgress progress = null)
		{
			progress = progress ?? The.Progress;
			if (!progress.UnlockedPowerUps.Contains(powerUpType))
			{
				progress.UnlockedPowerUps.Add(powerUpType);
			}
		}

		public static void ShowPacksPurchaseDialog(City city, PowerUpType type, BuyPacks.OnPurchaseHandler onPurchase)
		{
			new BuyPacks(city, type.ToString(), type.GetPackQuantities(), type.GetPackPrices(), type.GetPopularPack(), onPurchase, false);
		}

		/// <summary>
		/// Returns null for types without a case, and GetPackPrices does the same; GetPopularPack
		/// returns 0 instead.
		/// </summary>
		public static int[] GetPackQuantities(this PowerUpType type)
		{
			switch (type) {
			case PowerUpType.Stripes: return The.Config.UpgradeStripesPackQuantities;
			case PowerUpType.Earthquake: return The.Config.UpgradeEarthquakePackQuantities;
			case PowerUpType.Wind: return The.Config.UpgradeWindPackQuantities;
			case PowerUpType.Waterfall: return The.Config.UpgradeWaterfallPackQuantities;
			case PowerUpType.Shovel: return The.Config.UpgradeShovelPackQuantities;
			case PowerUpType.Shuffle: return The.Config.UpgradeShufflePackQuantities;
			default:
				return null;
			}
		}

		public static int[] GetPackPrices(this PowerUpType type)
		{
			switch (type) {
			case PowerUpType.Stripes: return The.Config.UpgradeStripesPackPrices;
			case PowerUpType.Earthquake: return The.Config.UpgradeEarthquakePackPrices;
			case PowerUpType.Wind: return The.Config.UpgradeWindPackPrices;
			case PowerUpType.Waterfall: return The.Config.UpgradeWaterfallPackPrices;
			case PowerUpType.Shovel: return The.Config.UpgradeShovelPackPrices;
			case PowerUpType.Shuffle: return The.Config.UpgradeShufflePackPrices;
			default:
				return null;
			}
		}

		public static int GetPopularPack(this PowerUpType type)
		{
			switch (type) {
			case PowerUpType.Stripes: return The.Config.UpgradeStripesPopularPack;
			case PowerUpType.Earthquake: return The.Config.UpgradeEarthquakePopularPack;
			case PowerUpType.Wind: return The.Config.UpgradeWindPopularPack;
			case PowerUpType.Waterfall: return The.Config.UpgradeWaterfallPopularPack;
			case PowerUpType.Shovel: return The.Config.UpgradeShovelPopularPack;
			case PowerUpType.Shuffle: return The.Config.UpgradeShufflePopularPack;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Returns -1 for types with no stored count; SetCount ignores such types.
		/// </summary>
		public static int GetCount(this PowerUpType type) {
			switch (type) {
			case PowerUpType.Shovel: return The.Progress.PowerUpShovelCount;
			case PowerUpType.Earthquake: return The.Progress.PowerUpEarthquakeCount;
			case PowerUpType.Wind: return The.Progress.PowerUpWindCount;
			case PowerUpType.Waterfall: return The.Progress.PowerUpWaterfallCount;
			case PowerUpType.Stripes: return The.Progress.PowerUpStripesCount;
			case PowerUpType.Shuffle: return The.Progress.PowerUpShuffleCount;
			default: return -1;
			}
		}

		public static void SetCount(this PowerUpType type, int value)
		{
			switch (type) {
			case PowerUpType.Shovel: The.Progress.PowerUpShovelCount = value; break;
			case PowerUpType.Earthquake: The.Progress.PowerUpEarthquakeCount = value; break;
			case PowerUpType.Wind: The.Progress.PowerUpWindCount = value; break;
			case PowerUpType.Waterfall: The.Progress.PowerUpWaterfallCount = value; break;
			case PowerUpType.Stripes: The.Progress.PowerUpStripesCount = value; break;
			case PowerUpType.Shuffle: The.Progress.PowerUpShuffleCount = value; break;
			}
		}

		/// <summary>
		/// Always reads and writes The.Progress; the progress argument is not consulted. The type
		/// name goes in the gained slot of the event, with the spent slot empty.
		/// </summary>
		public static void Add(this PowerUpType type, int value, Kontagent.Location location, bool isFree, bool isIap, GameProgress progress = null)
		{
			SetCount(type, GetCount(type) + value);

			Kontagent.FireBoosterOrPowerupChangedEvent(location, value, "", type.ToString().ToLower(), isFree, isIap);
		}

		public static void Spend(this PowerUpType type, Kontagent.Location location)
		{
			// The count is clamped at 0, but the event is still fired with -1 and the type name in
			// the spent slot.
			SetCount(type, Math.Max(GetCount(type) - 1, 0));

			Kontagent.FireBoosterOrPowerupChangedEvent(location, -1, type.ToString().ToLower(), "", false, false);
		}

		/// <summary>
		/// Returns null for types without a case.
		/// </summary>
		public static string GetKontagentName(this PowerUpType type)
		{
			string kontagentName = null;

			switch (type)
			{
			case PowerUpType.Shovel:
				kontagentName = "shovel";
				break;
			case PowerUpType.Earthquake:
				kontagentName = "earthquake";
				break;
			case PowerUpType.Wind:
				kontagentName = "wind";
				break;
			case PowerUpType.Waterfall:
				kontagentName = "waterfall";
				break;
			case PowerUpType.Stripes:
				kontagentName = "stripes";
				break;
			case PowerUpType.Shuffle:
				kontagentName = "shuffle";
				break;
            default:
                break;
            }

			return kontagentName;
		}

		/// <summary>
		/// Scans every ChestBonusType for the first one whose mapped power-up equals this one, and
		/// throws Lime.Exception if none maps.
		/// </summary>
		public static ChestBonusType ConvertToChestBonus(this PowerUpType powerUp)
		{
			foreach (var chestBonus in (ChestBonusType[])Enum.GetValues(typeof(ChestBonusType))) {
				PowerUpType pow;
				if (ChestBonus.TryGetPowerUpType(chestBonus, out pow) && powerUp == pow) {
					return chestBonus;
				}
			}
			throw new Lime.Exception("No ChestBonusType for PowerUp " + powerUp.ToString());
		}
	}
}
