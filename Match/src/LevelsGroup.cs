/*
 * Holds one city's tier packs: regular levels, key buildings and branches keyed by a zero-based
 * level index. Load clears the shared cache, builds every pack from the city config and then
 * checks that tier counts are equal; TryLoad turns a Lime.Exception into false. The bool indexer
 * chooses between the key-building list and the level list, and ReplaceTierPack uses it to put
 * packs in place by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match
{
	public class LevelsGroup
	{
		private List<LevelInfoTierPack> Levels;
		public List<LevelInfoTierPack> KeyBuildings;
		public Dictionary<int, List<LevelInfoTierPack>> Branches;

		/// <summary>
		/// Branches is set only in the default case of Load, so passing a sublevel for the other
		/// cities throws.
		/// </summary>
		public LevelInfoTierPack GetLevel(int level, int? sublevel = null)
		{
			if (!sublevel.HasValue)
				return Levels[level];
			return Branches[level][sublevel.Value];
		}

		/// <summary>
		/// True unless the third key building of that city is built, or any available non-bonus
		/// city from (City)2 onward has levels; those other cities are read from The.Progress, not
		/// from the argument.
		/// </summary>
		public static bool IsTierLocked(GameProgress progress)
		{
			var kb = CityExtensions.Data(City.AndysRoom, progress).KeyBuildings;
			return
				!(kb.Count >= 3 && kb[2].IsBuilt
				|| ((from c in Toolbox.EnumerateAvailableCities() where !CityMetaExtensions.Meta(c).IsBonus && c >= (City)2 select c).Any(
					c => CityExtensions.Data(c, The.Progress).Levels.Count > 0)));
		}

		private readonly City city;

		public LevelsGroup(City city)
		{
			this.city = city;
		}

		public void Load(bool onlyLocal = false)
		{
			LevelsConfigCache.Instance.Clear();
			var config = CityConfig.Get(city, false, false);
			switch (this.city)
			{
				// This city has no key buildings, and Branches stays unset.
				case CityConfig.BonusCountry:
					Levels = config.Levels.Select(l => CityConfig.LoadTierPack(l, onlyLocal)).ToList();
					KeyBuildings = new List<LevelInfoTierPack>();
					break;
				case City.AndysRoom:
					// In AndysRoom Branches is left unset.
					Levels = config.Levels.Select(l => CityConfig.LoadTierPack(l, onlyLocal)).ToList();
					KeyBuildings = config.KeyBuildings.Select(l => CityConfig.LoadTierPack(l, onlyLocal)).ToList();
					break;
				default:
					Levels = config.Levels.Select(l => CityConfig.LoadTierPack(l, onlyLocal)).ToList();
					KeyBuildings = config.KeyBuildings.Select(l => CityConfig.LoadTierPack(l, onlyLocal)).ToList();
					Branches = new Dictionary<int, List<LevelInfoTierPack>>();
					foreach (var branch in config.Branches)
						Branches[branch.UnlockingLevel - 1] = branch.Levels.Select(l => CityConfig.LoadTierPack(l, onlyLocal)).ToList();
					break;
			}
			Verify();
		}

		public bool TryLoad(bool onlyLocal = false)
		{
			try {
				Load(onlyLocal);
			} catch (Lime.Exception) {
				return false;
			}

			return true;
		}

		private void Verify()
		{
			// Key buildings are checked only when there are no levels, and branches are never
			// checked.
			if (Levels.Count != 0) {
				var t = Levels[0].Count;
				foreach (var level in Levels)
					if (level.Count != t)
						throw new Lime.Exception($"Tiers count in all levels must be equal (L{level.LevelIndex} - {level.Count} tiers instead {t})");
			} else if (KeyBuildings.Count != 0) {
				var t = KeyBuildings[0].Count;
				foreach (var level in KeyBuildings)
					if (level.Count != t)
						throw new Lime.Exception($"Tiers count in all levels must be equal (L{level.LevelIndex} - {level.Count} tiers instead {t})");
			} else {
				throw new Lime.Exception("No levels loaded");
			}
		}

		public LevelInfoTierPack ReplaceTierPack(LevelInfoTierPack pack, int levelIndex, bool isKB)
		{
			pack.LevelIndex = levelIndex;
			pack.IsKBLevel = isKB;
			// With Count 3 and levelIndex 5, nulls are added at slots 3, 4 and 5, then slot 5 gets
			// the pack; the previous occupant, or null, is returned.
			if (levelIndex >= this[isKB].Count) {
				for (var i = this[isKB].Count; i <= levelIndex; i++)
					this[isKB].Add(null);
			}
			var prev = this[isKB][levelIndex];
			this[isKB][levelIndex] = pack;
			return prev;
		}

		public List<LevelInfoTierPack> this[bool isKB] => isKB ? KeyBuildings : Levels;
		/// <summary>
		/// Counts regular levels only.
		/// </summary>
		public int Count => Levels.Count;
		public int KeyBuildingsCount => KeyBuildings.Count;
		public int TotalCount => Levels.Count + KeyBuildings.Count;
	}
}
