/*
 * Holds weighted mystery bag spawn options plus blocker and bonus weights taken from config, built
 * either for the player's progress or for a given city level by keeping each unlocked enum value
 * whose default weight is positive. Equals compares two sets regardless of entry order, and
 * GetHashString builds a string key from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Match
{
	public class MysteryBagSpawnSet
	{
		public List<Tuple<MysteryBagSpawn, float>> Spawns = new List<Tuple<MysteryBagSpawn, float>>();
		public float BlockerSpawnWeight;
		public float BonusSpawnWeight;
		public static MysteryBagSpawnSet FromProgress(GameProgress progress)
		{
			return FromDefaults(unlock => unlock.UnlockedInProgress(progress));
		}

		public static MysteryBagSpawnSet FromLevel(City city, int level)
		{
			return FromDefaults(unlock => unlock.UnlockedInLevel(city, level));
		}

		private static MysteryBagSpawnSet FromDefaults(Func<UnlockInfo, bool> IsUnlocked)
		{
			var result = new MysteryBagSpawnSet();
			result.BlockerSpawnWeight = The.Config.MysteryBagBlockerSpawnWeight;
			result.BonusSpawnWeight = The.Config.MysteryBagBonusSpawnWeight;
			foreach (var bag in Toolbox.GetEnumValues<MysteryBagSpawn>())
			{
				if (IsUnlocked(MysteryBagHelpers.GetUnlock(bag)))
				{
					var w = MysteryBagHelpers.GetDefaultWeight(bag);
					if (w > 0)
						result.Spawns.Add(Tuple.Create(bag, w));
				}
			}
			return result;
		}

		/// <summary>
		/// Spawns are checked in both directions, so each side's positive-weight entries must
		/// appear in the other with equal weight; other must not be null.
		/// </summary>
		public bool Equals(MysteryBagSpawnSet other)
		{
			return BlockerSpawnWeight == other.BlockerSpawnWeight && BonusSpawnWeight == other.BonusSpawnWeight
				&& HasSameSpawns(other) && other.HasSameSpawns(this);
		}

		private bool HasSameSpawns(MysteryBagSpawnSet other)
		{
			foreach (var s1 in Spawns)
				if (s1.Item2 > 0)
				{
					var s2 = other.Spawns.Find(s => s.Item1 == s1.Item1);
					if (s2 == null || s2.Item2 != s1.Item2)
						return false;
				}
			return true;
		}

		public string GetHashString()
		{
			var sb = new StringBuilder();
			sb.Append(BlockerSpawnWeight);
			sb.Append(BonusSpawnWeight);
			// Values are appended without separators and in list order.
			foreach (var s in Spawns)
			{
				sb.Append(s.Item1);
				sb.Append(s.Item2);
			}
			return sb.ToString();
		}
	}
}
