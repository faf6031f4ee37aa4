/*
 * Holds one city's saved player progress: completed main levels in order, branch sublevel stats
 * keyed by main level, key buildings, reward flags, unlock timing and the active daily event.
 * Level queries rely on Levels.Count being the index of the current level, and the LevelIdentity
 * overloads just forward to them. GenerateDailyEvent reads word lists from config files and picks
 * a word. It spreads the word's letters over eligible completed levels through
 * SymbolPlaceableLevels, stores the result in DailyEvent and appends the word to the global
 * PastDailyEvents. AddPromoUnlockTime extends UnlockedUntil by a promo's length, tracking the
 * bonus already granted so overlapping promos are not counted twice.
 */
using System.Collections.Generic;
using Yuzu;
using System.Linq;
using System;   
using System.Text.RegularExpressions;
using Lime;

namespace Match
{
	public class CityData
	{
		[YuzuMember] public List<LevelStats> Levels = new List<LevelStats>();
		[YuzuMember] public List<KeyBuildingData> KeyBuildings = new List<KeyBuildingData>();
		/// <summary>
		/// Attempts on the current main level; GetLevelAttempts returns this for the level at index
		/// Levels.Count, while completed levels read attempts from their own LevelStats.
		/// </summary>
		[YuzuMember] public int TopLevelAttempts;
		[YuzuMember] public Vector2 MapViewPos;
		[YuzuMember] public float MapViewScale;

		[YuzuMember] public List<GiftBoxData> GiftBoxes = new List<GiftBoxData>();

		[YuzuMember] public List<Offer> Offers = new List<Offer>();

		[YuzuMember] public Dictionary<int, LevelStats> KbLevels = new Dictionary<int, LevelStats>();
		//branch level
		[YuzuMember] public Dictionary<int, List<LevelStats>> BranchLevels = new Dictionary<int, List<LevelStats>>();
		/// <summary>
		/// True when any tier or 100-percent flag is set or at least one key building reward is
		/// counted.
		/// </summary>
		public bool LessAnyReward()
		{
			return LessTier1Reward || LessTier2Reward || LessTier3Reward || Less100PercentReward || LessKeyBuildingsRewards > 0;
		}

		/// <summary>
		/// A sublevel index at or past the branch's stored entries has no stats yet, so 0 is
		/// returned, but the branch list for level must exist. Completed main levels read their
		/// stats, and the current one uses TopLevelAttempts.
		/// </summary>
		public int GetLevelAttempts(int level, int? sublevel)
		{
			bool isCurrent = IsLevelCurrent(level, sublevel);
			if (sublevel != null) {
				if (sublevel.Value >= BranchLevels[level].Count) {
					return 0;
				}
				return GetLevel(level, sublevel).attempts;
			}
			else if (!isCurrent) {
				return GetLevel(level, sublevel).attempts;
			}
			else {
				return TopLevelAttempts;
			}
		}

		[YuzuMember] public List<bool> ShownKeyBuildingsInvitations = new List<bool>();
		[YuzuMember] public int LastResourceBoostKeyBuildingId = -1;

		[YuzuMember] public List<Collectible> Collectibles = new List<Collectible>();

		[YuzuMember] public bool HasNewGoals = true;

		[YuzuMember] public bool ClaimedTier1Reward;
		[YuzuMember] public bool ClaimedTier2Reward;
		[YuzuMember] public bool ClaimedTier3Reward;
		[YuzuMember] public bool Claimed100PercentReward;
		[YuzuMember] public bool ArrivalShown;
		[YuzuMember] public bool LessTier1Reward;
		[YuzuMember] public bool LessTier2Reward;
		[YuzuMember] public bool LessTier3Reward;
		[YuzuMember] public bool Less100PercentReward;
		[YuzuMember] public int LessKeyBuildingsRewards;
		[YuzuMember] public bool CityCompletionRewardClaimed;
		[YuzuMember] public bool AtLeastOneDailyEventHasBeenComplete;
		[YuzuMember] public bool ClaimedFinalReward;
		[YuzuMember] public DateTime? TopLevelFirstAttemptDate;
		[YuzuMember] public DateTime? CurrensSceneFirstAttemptDate;
		[YuzuMember] public DateTime? FirstAttemptDate;

		/// <summary>
		/// Tier is zero-based: 0 reads tier 1, 1 reads tier 2, and any other value reads tier 3.
		/// SetClaimedTierReward maps tiers the same way.
		/// </summary>
		public bool HasClaimedTierReward(int tier)
		{
			if (tier == 0)
				return ClaimedTier1Reward;
			else if (tier == 1)
				return ClaimedTier2Reward;
			return ClaimedTier3Reward;
		}

		public void SetClaimedTierReward(int tier, bool value)
		{
			if (tier == 0)
				ClaimedTier1Reward = value;
			else if (tier == 1)
				ClaimedTier2Reward = value;
			else
				ClaimedTier3Reward = value;
		}

		/// <summary>
		/// Incomplete levels report tier 0; completed ones return the tier stored on the main
		/// level's entry.
		/// </summary>
		public int GetTier(int level, int? sublevel)
		{
			if (!IsLevelCompleted(level, sublevel))
				return 0;
			return Levels[level].tier;
		}

		/// <summary>
		/// Levels holds one entry per completed main level in order, so its count is the index of
		/// the current level; with 7 entries, levels 0 to 6 are completed and 7 is current. A
		/// sublevel counts as completed when the main level is done and its branch list has more
		/// entries than the sublevel index.
		/// </summary>
		public bool IsLevelCompleted(int level, int? sublevel = null)
		{
			if (sublevel != null) {
				return level < Levels.Count && BranchLevels.ContainsKey(level) && sublevel < BranchLevels[level].Count;
			}
			else {
				return level < Levels.Count;
			}
		}

		/// <summary>
		/// Only main levels can be current; a sublevel never is.
		/// </summary>
		public bool IsLevelCurrent(int level, int? sublevel = null)
		{
			return level == Levels.Count && sublevel == null;
		}

		/// <summary>
		/// Beyond completed or current levels, the next unplayed sublevel of a completed main level
		/// is unlocked: with 2 branch entries, sublevels 0 and 1 are completed, 2 is unlocked and 3
		/// is not.
		/// </summary>
		public bool IsLevelUnlocked(int level, int? sublevel = null)
		{
			return (
			       IsLevelCompleted(level, sublevel)
			       || IsLevelCurrent(level, sublevel)
			       )
			|| sublevel != null && IsLevelCompleted(level, null) && sublevel <= BranchLevels[level].Count;
		}

		public LevelStats GetLevel(int level, int? sublevel = null)
		{
			if (sublevel == null)
				return Levels[level];
			// First throws if level has no branch entry, and sublevel must lie within that
			// branch's list.
			return BranchLevels.First(b => b.Key == level).Value[sublevel.Value];
		}

		public bool IsCityCompleted()
		{
			// An empty key building list counts as not completed.
			return KeyBuildings.Any() && KeyBuildings.All(b => b.IsBuilt);
		}

		public bool IsKeyBuildingConstructed(int id)
		{
			// Ids at or past the list count report false.
			return KeyBuildings.Count > id && KeyBuildings[id].IsBuilt;
		}

		[YuzuMember] public DateTime UnlockedUntil = DateTime.MinValue;
		[YuzuMember] public bool UnlockTimeoutHandled = true;
		[YuzuMember] public TimeSpan AddedTimeFromPromoUnlock = TimeSpan.Zero;
		[YuzuMember] public DateTime PromoForWhichTimeWasAddedEnds = DateTime.MinValue;
		[YuzuMember] public List<DateTime> SeenPromoPopups = new List<DateTime>();
		[YuzuMember] public DateTime AnnouncementOmissionDate = DateTime.MinValue;

		/// <summary>
		/// Returns the promo's full length when it raised the stored bonus, otherwise zero. For
		/// example, with a 2-day bonus stored from one promo, an overlapping 3-day promo grows
		/// UnlockedUntil by 1 day, sets the stored bonus to 3 days and returns 3 days.
		/// </summary>
		public TimeSpan AddPromoUnlockTime(DateTime now, CityUnlockRange promo)
		{
			// Time is added only while the promo is effective, the city is not permanently
			// unlocked and the current unlock has not run out.
			if (promo.IsEffective(now, The.Progress) &&
			    !UnlockedUntil.Permanently() &&
			    now < UnlockedUntil) {
				var currentBonus = AddedTimeFromPromoUnlock;
				// A promo starting after the previous promo's end is treated as new, so none of
				// the stored bonus counts against it.
				if (promo.Begin > PromoForWhichTimeWasAddedEnds) {
					currentBonus = TimeSpan.Zero;
				}
				var bonus = promo.End - promo.Begin;
				if (currentBonus < bonus) {
					AddedTimeFromPromoUnlock = bonus;
					PromoForWhichTimeWasAddedEnds = promo.End;
					UnlockedUntil += bonus - currentBonus;
					return bonus;
				}
			}
			return TimeSpan.Zero;
		}

		[YuzuMember] public bool FirstDailyEvent = true;
		[YuzuMember] public Resources Resources = new Resources();

		[YuzuMember] public Dictionary<string, DateTime> TapAnimationsUnlocked = new Dictionary<string, DateTime>();

		[YuzuMember] public DailyEvent DailyEvent;

		[YuzuMember] public bool EndOfContentShown;

		public bool GenerateDailyEvent(CityConfig config)
		{
			// Tier-3 levels are excluded at first and are allowed only when fewer than the
			// configured number of levels qualify without them.
			var allowOnReplayableLevels = false;
			int eventLevels = 0;
			foreach (var cc in SymbolPlaceableLevels(config, allowOnReplayableLevels)) {
				eventLevels++;
			}
			if (eventLevels < The.Config.NumReplayableLevelsForDailyEvent) {
				allowOnReplayableLevels = true;
				eventLevels = 0;
				foreach (var by in SymbolPlaceableLevels(config, allowOnReplayableLevels)) {
					eventLevels++;
				}
				if (eventLevels < The.Config.NumReplayableLevelsForDailyEvent) {
					return false;
				}
			}
			// The localized file holds sections headed by a bracketed language tag, defaulting to
			// [EN]. If that section is missing or empty, the plain DailyEvents.txt list is used.
			var langTag = The.Application.CurrentLanguage != null ? $"[{The.Application.CurrentLanguage}]" : "[EN]";
			var lines = ReadConfigLines("DailyEventsLoc.txt");
			lines = FilterLinesByTag(lines, langTag);
			if (lines.Count == 0) {
				lines = ReadConfigLines("DailyEvents.txt");
			}
			// Each letter needs its own level, so words longer than the number of eligible levels
			// are dropped. The first event is further limited to 3 letters and payers to 4.
			lines.RemoveAll(line => line.Length > eventLevels);
			if (FirstDailyEvent) {
				lines.RemoveAll(line => line.Length > 3);
			}
			if (The.Progress.IsPayer()) {
				lines.RemoveAll(line => line.Length > 4);
			}
			var words = The.Progress.FilterDailyEvents(lines);
			// If FilterDailyEvents returns nothing, PastDailyEvents is cut to its newest
			// lines.Count/2 words and the filter is retried, then the history is cleared entirely.
			// With 10 lines and 8 past words, the last 5 are kept.
			if (words.Count == 0) {
				var pastEventsCount = The.Progress.PastDailyEvents.Count;
				var pastEventsReplaceCount = lines.Count / 2;
				if (pastEventsCount > pastEventsReplaceCount) {
					The.Progress.PastDailyEvents = The.Progress.PastDailyEvents.GetRange(pastEventsCount - pastEventsReplaceCount, pastEventsReplaceCount);
				}
				words = The.Progress.FilterDailyEvents(lines);
			}
			if (words.Count == 0) {
				The.Progress.PastDailyEvents = new List<string>();
				words = The.Progress.FilterDailyEvents(lines);
			}
			if (words.Count == 0) {
				Console.WriteLine("Failed to generate daily event.");
				return false;
			}
			var word = words [Mathf.RandomInt(words.Count)];
			var selectedLevels = new List<int>();
			// Picks one random eligible level per letter, passing the levels already picked as the
			// ignore list so no level holds two symbols. The lazy SymbolPlaceableLevels runs again
			// each time and sees the updated list.
			for (int i = 0; i < word.Length; i++) {
				if (!SymbolPlaceableLevels(config, allowOnReplayableLevels, selectedLevels).ForRandomIn(level => {
					selectedLevels.Add(level);
				})) {
					Console.WriteLine("Failed to generate daily event #2.");
					return false;
				}
			}
			DailyEvent = new DailyEvent();
			DailyEvent.StartTime = TimeServer.GetTime(false);
			DailyEvent.Word = word;
			DailyEvent.IsGoldFever = The.Progress.TriggerGoldFever();
			FirstDailyEvent = false;
			The.Progress.PastDailyEvents.Add(word);
			var date = DailyEvent.StartTime.ToLocalTime();
			// Duration runs to the next local midnight: an event started at 18:00 local time lasts
			// 21600 seconds.
			DailyEvent.Duration = (int)(date.Date.AddDays(1) - date).TotalSeconds;
			if (DailyEvent.IsGoldFever) {
				Console.WriteLine("Generated daily event with word {0} (Gold fever)", word);
			} else {
				Console.WriteLine("Generated daily event with word {0}", word);
			}
			// Symbol i goes to the i-th selected level, so the letters keep word order across the
			// chosen levels.
			for (int i = 0; i < selectedLevels.Count; i++) {
				var symbol = new DailyEventSymbol();
				symbol.LevelIndex = selectedLevels[i];
				symbol.Symbol = word[i];
				symbol.Collected = false;
				DailyEvent.Symbols.Add(symbol);
			}
			return true;
		}

		/// <summary>
		/// Blank and whitespace-only lines are removed after reading.
		/// </summary>
		static List<string> ReadConfigLines(string configName)
		{
			List<string> lines;
			using (var configStream = CfgManager.OpenConfigFileRead(configName)) {
				lines = Toolbox.ReadStrings(configStream);
			}
			lines.RemoveAll(line => line.IsNullOrWhiteSpace());
			return lines;
		}

		/// <summary>
		/// Returns the lines between the tag line and the next bracketed line or the end of the
		/// list. Tag [EN] in [EN], w1, w2, [DE], w3 gives w1, w2, and a missing tag or one on the
		/// last line gives an empty list.
		/// </summary>
		static List<string> FilterLinesByTag(List<string> lines, string tag)
		{
			var dailyEventsStart = lines.FindIndex(line => line == tag);
			if (dailyEventsStart < 0 || dailyEventsStart == lines.Count - 1) {
				return new List<string>();
			}
			var dailyEventsEnd = lines.FindIndex(dailyEventsStart + 1, line => line.StartsWith("[") && line.EndsWith("]"));
			if (dailyEventsEnd < 0) {
				dailyEventsEnd = lines.Count;
			}
			return lines.GetRange(dailyEventsStart + 1, dailyEventsEnd - dailyEventsStart - 1);
		}

		/// <summary>
		/// Returns the first uncollected symbol placed on that main level, or null when there is no
		/// event or the symbol is already collected.
		/// </summary>
		public char? GetDailyEventSymbolForLevel(int levelIndex)
		{
			if (DailyEvent != null) {
				foreach (var symbol in DailyEvent.Symbols) {
					if (symbol.LevelIndex == levelIndex && !symbol.Collected) {
						return symbol.Symbol;
					}
				}
			}
			return null;
		}
	
		/// <summary>
		/// Lazily yields completed main levels whose player tier is above 0, below 3 unless replays
		/// are allowed, and different from the config's key tier for that level, skipping any in
		/// ignoreLevels.
		/// </summary>
		private IEnumerable<int> SymbolPlaceableLevels(CityConfig config, bool allowOnReplays, List<int> ignoreLevels = null)
		{
			for (int i = 0; i < Levels.Count; i++) {
				var playerLevelTier = Levels[i].tier;
				var configLevelTier = config.GetKeyTier(i, null);
				if (playerLevelTier > 0 && (allowOnReplays || playerLevelTier < 3) && playerLevelTier != configLevelTier) {
					if (ignoreLevels == null || !ignoreLevels.Contains(i)) {
						yield return i;
					}
				}
			}
		}
		#region LevelIdentity interface aliases

		public bool IsLevelCompleted(LevelIdentity levelIdentity)
		{
			return IsLevelCompleted(levelIdentity.Index, levelIdentity.Sublevel);
		}

		public bool IsLevelCurrent(LevelIdentity levelIdentity)
		{
			return IsLevelCurrent(levelIdentity.Index, levelIdentity.Sublevel);
		}

		public bool IsLevelUnlocked(LevelIdentity levelIdentity)
		{
			return IsLevelUnlocked(levelIdentity.Index, levelIdentity.Sublevel);
		}

		public LevelStats GetLevel(LevelIdentity levelIdentity)
		{
			return GetLevel(levelIdentity.Index, levelIdentity.Sublevel);
		}

		#endregion LevelIdentity interface aliases
	}
}
