/*
 * Keeps recently used level tier packs in two levels: up to three held strongly, ordered by last
 * use, and older ones held only through weak references that the garbage collector may clear.
 * GetInfoTierPack checks the strong map, then the weak map, and loads from disk only when both
 * miss, moving the least recently used strong entry to the weak map to make room. The single
 * instance is created on the first access to Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Match
{
	// single instance used as singleton
	public class LevelsConfigCache
	{
		private readonly Dictionary<LevelIdentifier, LevelInfoTierPack>              levelInfoTierPacks;
		private readonly Dictionary<LevelIdentifier, WeakReference<LevelInfoTierPack>> weakLevelInfoTierPacks;
		/// <summary>
		/// Holds the strong keys with the least recently used first; it must match
		/// levelInfoTierPacks, because eviction takes its first key.
		/// </summary>
		private readonly LinkedList<LevelIdentifier>                                 history;

		private readonly int MAX_COUNT_ELEMENTS_IN_CONTAINER = 3;

		private LevelsConfigCache()
		{
			levelInfoTierPacks     = new Dictionary<LevelIdentifier, LevelInfoTierPack>();
			weakLevelInfoTierPacks = new Dictionary<LevelIdentifier, WeakReference<LevelInfoTierPack>>();
			history                = new LinkedList<LevelIdentifier>();
		}

		private static readonly Lazy<LevelsConfigCache> instanceHolder = new Lazy<LevelsConfigCache>(() => new LevelsConfigCache());

		public static LevelsConfigCache Instance => instanceHolder.Value;

		public LevelInfoTierPack GetInfoTierPack(TierPackConfig config, bool onlyLocal)
		{
			if (levelInfoTierPacks.ContainsKey(config.Level))
			{
				history.Remove(config.Level);
				history.AddLast(config.Level);

				var result = levelInfoTierPacks[config.Level];
				// Order is one-based and LevelIndex zero-based, so Order 5 sets 4; it is set on
				// each hit because the same pack object is returned for every request with this
				// key.
				result.LevelIndex = config.Order - 1;
				return result;
			}

			if (weakLevelInfoTierPacks.TryGetValue(config.Level, out var refer))
			{
				if (refer.TryGetTarget(out var result))
				{
					// Promotion moves one strong entry out first, so the strong count stays the
					// same.
					MoveOldestToWeak();
					AddToActual(result);

					result.LevelIndex = config.Order - 1;
					return result;
				}

				// The target was collected; all dead weak entries are purged, then a disk load
				// follows.
				CleanWeakDictionary();
			}

			var infoTierPack = CityConfig.LoadTierPackFromDisk(config, onlyLocal);

			if (history.Count >= MAX_COUNT_ELEMENTS_IN_CONTAINER)
			{
				MoveOldestToWeak();
			}

			AddToActual(infoTierPack);

			return infoTierPack;
		}

		public void Add(LevelInfoTierPack levelInfoTierPack)
		{
			MoveOldestToWeak();
			AddToActual(levelInfoTierPack);
		}

		public void Clear()
		{
			levelInfoTierPacks.Clear();
			weakLevelInfoTierPacks.Clear();
			history.Clear();
		}

		private void AddToActual(LevelInfoTierPack levelInfoTierPack)
		{
			// Dictionary.Add throws if this identifier is already held strongly.
			weakLevelInfoTierPacks.Remove(levelInfoTierPack.Identifier);
			history.AddLast(levelInfoTierPack.Identifier);
			levelInfoTierPacks.Add(levelInfoTierPack.Identifier, levelInfoTierPack);
		}

		private void MoveOldestToWeak()
		{
			var identifier     = history.First.Value;
			var levelInfoTpack = levelInfoTierPacks[identifier];
			levelInfoTierPacks.Remove(identifier);
			history.RemoveFirst();
			weakLevelInfoTierPacks.Add(identifier, new WeakReference<LevelInfoTierPack>(levelInfoTpack));
		}

		private void CleanWeakDictionary()
		{
			foreach (var identifier in weakLevelInfoTierPacks.Keys.ToList())
			{
				if (weakLevelInfoTierPacks[identifier].TryGetTarget(out var target) == false)
				{
					weakLevelInfoTierPacks.Remove(identifier);
				}
			}
		}
	}
}
