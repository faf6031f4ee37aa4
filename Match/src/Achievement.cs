/*
 * Keeps a fixed set of tiered achievements. Each entry reaches its saved counters in
 * The.Progress.Achievements and its three target/reward pairs in The.Config through delegates that
 * run on every call, so results always reflect the current progress and config. An entry's tier
 * number, from 0 to 3, decides two things: which target comes next (GetNextTierScore) and which
 * reward belongs to the tier just reached (GetCurrentTierReward). CanBeLeveledUp compares the
 * counter with the next target, and CanAnyBeLeveledUp asks the same question of every entry.
 * GetCurrentTierReward reads the tier after it has been raised: tier 1 maps to the tier 1 reward,
 * and tier 0 throws. So IncreaseTier has to run before the reward is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Match {
	public class Achievement {
		/// <summary>
		/// Registry of all achievements, built once when the class is first used. Each initializer
		/// only stores lambdas, so nothing in The.Progress or The.Config is read at this point.
		/// Values are fetched when a delegate is invoked. The counter each entry tracks and the
		/// config keys it uses are linked only by these lambdas, not by matching names:
		/// "FireworksMaster" counts ActivatedKites but reads AchievementActivatedRockets targets.
		/// Entries are scanned in this order by CanAnyBeLeveledUp.
		/// </summary>
		public static readonly List<Achievement> List = new List<Achievement>() {
			new Achievement() {
				Name = "StepByStep",
				GetCurrentScore = () => The.Progress.Achievements.WinLevelsCount,
				SetCurrentScore = (value) => The.Progress.Achievements.WinLevelsCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.WinLevelsLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.WinLevelsLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.WinLevelsTier,
				IncreaseTier = () => The.Progress.Achievements.WinLevelsTier += 1,
				GetTier1Target = () => The.Config.AchievementWinLevelsTier1Target,
				GetTier1Reward  = () => The.Config.AchievementWinLevelsTier1Reward,
				GetTier2Target = () => The.Config.AchievementWinLevelsTier2Target,
				GetTier2Reward  = () => The.Config.AchievementWinLevelsTier2Reward,
				GetTier3Target = () => The.Config.AchievementWinLevelsTier3Target,
				GetTier3Reward  = () => The.Config.AchievementWinLevelsTier3Reward,
			},
			new Achievement() {
				Name = "NeedEnergy",
				GetCurrentScore = () => The.Progress.Achievements.CollectedBatteriesCount,
				SetCurrentScore = (value) => The.Progress.Achievements.CollectedBatteriesCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.CollectedBatteriesLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.CollectedBatteriesLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.CollectedBatteriesTier,
				IncreaseTier = () => The.Progress.Achievements.CollectedBatteriesTier += 1,
				GetTier1Target = () => The.Config.AchievementCollectedBatteriesTier1Target,
				GetTier1Reward  = () => The.Config.AchievementCollectedBatteriesTier1Reward,
				GetTier2Target = () => The.Config.AchievementCollectedBatteriesTier2Target,
				GetTier2Reward  = () => The.Config.AchievementCollectedBatteriesTier2Reward,
				GetTier3Target = () => The.Config.AchievementCollectedBatteriesTier3Target,
				GetTier3Reward  = () => The.Config.AchievementCollectedBatteriesTier3Reward,
			},
			new Achievement() {
				Name = "FireworksMaster",
				GetCurrentScore = () => The.Progress.Achievements.ActivatedKitesCount,
				SetCurrentScore = (value) => The.Progress.Achievements.ActivatedKitesCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.ActivatedKitesLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.ActivatedKitesLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.ActivatedKitesTier,
				IncreaseTier = () => The.Progress.Achievements.ActivatedKitesTier += 1,
				GetTier1Target = () => The.Config.AchievementActivatedRocketsTier1Target,
				GetTier1Reward  = () => The.Config.AchievementActivatedRocketsTier1Reward,
				GetTier2Target = () => The.Config.AchievementActivatedRocketsTier2Target,
				GetTier2Reward  = () => The.Config.AchievementActivatedRocketsTier2Reward,
				GetTier3Target = () => The.Config.AchievementActivatedRocketsTier3Target,
				GetTier3Reward  = () => The.Config.AchievementActivatedRocketsTier3Reward,
			},
			new Achievement() {
				Name = "SurpriseMe",
				GetCurrentScore = () => The.Progress.Achievements.ActivatedLineBombsCount,
				SetCurrentScore = (value) => The.Progress.Achievements.ActivatedLineBombsCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.ActivatedLineBombsLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.ActivatedLineBombsLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.ActivatedLineBombsTier,
				IncreaseTier = () => The.Progress.Achievements.ActivatedLineBombsTier += 1,
				GetTier1Target = () => The.Config.AchievementActivatedJacksInBoxTier1Target,
				GetTier1Reward  = () => The.Config.AchievementActivatedJacksInBoxTier1Reward,
				GetTier2Target = () => The.Config.AchievementActivatedJacksInBoxTier2Target,
				GetTier2Reward  = () => The.Config.AchievementActivatedJacksInBoxTier2Reward,
				GetTier3Target = () => The.Config.AchievementActivatedJacksInBoxTier3Target,
				GetTier3Reward  = () => The.Config.AchievementActivatedJacksInBoxTier3Reward,
			},
			new Achievement() {
				Name = "BigBounce",
				GetCurrentScore = () => The.Progress.Achievements.ActivatedAreaBombsCount,
				SetCurrentScore = (value) => The.Progress.Achievements.ActivatedAreaBombsCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.ActivatedAreaBombsLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.ActivatedAreaBombsLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.ActivatedAreaBombsTier,
				IncreaseTier = () => The.Progress.Achievements.ActivatedAreaBombsTier += 1,
				GetTier1Target = () => The.Config.AchievementActivatedBallsTier1Target,
				GetTier1Reward  = () => The.Config.AchievementActivatedBallsTier1Reward,
				GetTier2Target = () => The.Config.AchievementActivatedBallsTier2Target,
				GetTier2Reward  = () => The.Config.AchievementActivatedBallsTier2Reward,
				GetTier3Target = () => The.Config.AchievementActivatedBallsTier3Target,
				GetTier3Reward  = () => The.Config.AchievementActivatedBallsTier3Reward,
			},
			new Achievement() {
				Name = "EverybodyDance",
				GetCurrentScore = () => The.Progress.Achievements.ActivatedLightningsCount,
				SetCurrentScore = (value) => The.Progress.Achievements.ActivatedLightningsCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.ActivatedLightningsLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.ActivatedLightningsLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.ActivatedLightningsTier,
				IncreaseTier = () => The.Progress.Achievements.ActivatedLightningsTier += 1,
				GetTier1Target = () => The.Config.AchievementActivatedDiscoBallsTier1Target,
				GetTier1Reward  = () => The.Config.AchievementActivatedDiscoBallsTier1Reward,
				GetTier2Target = () => The.Config.AchievementActivatedDiscoBallsTier2Target,
				GetTier2Reward  = () => The.Config.AchievementActivatedDiscoBallsTier2Reward,
				GetTier3Target = () => The.Config.AchievementActivatedDiscoBallsTier3Target,
				GetTier3Reward  = () => The.Config.AchievementActivatedDiscoBallsTier3Reward,
			},
			new Achievement() {
				Name = "FullSet",
				GetCurrentScore = () => The.Progress.Achievements.CompletedPlaysetsCount,
				SetCurrentScore = (value) => The.Progress.Achievements.CompletedPlaysetsCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.CompletedPlaysetsLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.CompletedPlaysetsLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.CompletedPlaysetsTier,
				IncreaseTier = () => The.Progress.Achievements.CompletedPlaysetsTier += 1,
				GetTier1Target = () => The.Config.AchievementCompletedPlaysetsTier1Target,
				GetTier1Reward  = () => The.Config.AchievementCompletedPlaysetsTier1Reward,
				GetTier2Target = () => The.Config.AchievementCompletedPlaysetsTier2Target,
				GetTier2Reward  = () => The.Config.AchievementCompletedPlaysetsTier2Reward,
				GetTier3Target = () => The.Config.AchievementCompletedPlaysetsTier3Target,
				GetTier3Reward  = () => The.Config.AchievementCompletedPlaysetsTier3Reward,
			},
			new Achievement() {
				Name = "WatchYourStep",
				GetCurrentScore = () => The.Progress.Achievements.DroppedJacksCount,
				SetCurrentScore = (value) => The.Progress.Achievements.DroppedJacksCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.DroppedJacksLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.DroppedJacksLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.DroppedJacksTier,
				IncreaseTier = () => The.Progress.Achievements.DroppedJacksTier += 1,
				GetTier1Target = () => The.Config.AchievementDroppedJacksTier1Target,
				GetTier1Reward  = () => The.Config.AchievementDroppedJacksTier1Reward,
				GetTier2Target = () => The.Config.AchievementDroppedJacksTier2Target,
				GetTier2Reward  = () => The.Config.AchievementDroppedJacksTier2Reward,
				GetTier3Target = () => The.Config.AchievementDroppedJacksTier3Target,
				GetTier3Reward  = () => The.Config.AchievementDroppedJacksTier3Reward,
			},
			new Achievement() {
				Name = "PopIt",
				GetCurrentScore = () => The.Progress.Achievements.ClearedTilesCount,
				SetCurrentScore = (value) => The.Progress.Achievements.ClearedTilesCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.ClearedTilesLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.ClearedTilesLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.ClearedTilesTier,
				IncreaseTier = () => The.Progress.Achievements.ClearedTilesTier += 1,
				GetTier1Target = () => The.Config.AchievementClearedBubbleWrapsTier1Target,
				GetTier1Reward  = () => The.Config.AchievementClearedBubbleWrapsTier1Reward,
				GetTier2Target = () => The.Config.AchievementClearedBubbleWrapsTier2Target,
				GetTier2Reward  = () => The.Config.AchievementClearedBubbleWrapsTier2Reward,
				GetTier3Target = () => The.Config.AchievementClearedBubbleWrapsTier3Target,
				GetTier3Reward  = () => The.Config.AchievementClearedBubbleWrapsTier3Reward,
			},
			new Achievement() {
				Name = "MarbleBalls",
				GetCurrentScore = () => The.Progress.Achievements.DroppedMarblesCount,
				SetCurrentScore = (value) => The.Progress.Achievements.DroppedMarblesCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.DroppedMarblesLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.DroppedMarblesLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.DroppedMarblesTier,
				IncreaseTier = () => The.Progress.Achievements.DroppedMarblesTier += 1,
				GetTier1Target = () => The.Config.AchievementDroppedMarblesTier1Target,
				GetTier1Reward  = () => The.Config.AchievementDroppedMarblesTier1Reward,
				GetTier2Target = () => The.Config.AchievementDroppedMarblesTier2Target,
				GetTier2Reward  = () => The.Config.AchievementDroppedMarblesTier2Reward,
				GetTier3Target = () => The.Config.AchievementDroppedMarblesTier3Target,
				GetTier3Reward  = () => The.Config.AchievementDroppedMarblesTier3Reward,
			},
			new Achievement() {
				Name = "SpaceFleet",
				GetCurrentScore = () => The.Progress.Achievements.DroppedUFOsCount,
				SetCurrentScore = (value) => The.Progress.Achievements.DroppedUFOsCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.DroppedUFOsLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.DroppedUFOsLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.DroppedUFOsTier,
				IncreaseTier = () => The.Progress.Achievements.DroppedUFOsTier += 1,
				GetTier1Target = () => The.Config.AchievementDroppedUFOsTier1Target,
				GetTier1Reward  = () => The.Config.AchievementDroppedUFOsTier1Reward,
				GetTier2Target = () => The.Config.AchievementDroppedUFOsTier2Target,
				GetTier2Reward  = () => The.Config.AchievementDroppedUFOsTier2Reward,
				GetTier3Target = () => The.Config.AchievementDroppedUFOsTier3Target,
				GetTier3Reward  = () => The.Config.AchievementDroppedUFOsTier3Reward,
			},
			new Achievement() {
				Name = "Sticky",
				GetCurrentScore = () => The.Progress.Achievements.ClearedSlimesCount,
				SetCurrentScore = (value) => The.Progress.Achievements.ClearedSlimesCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.ClearedSlimesLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.ClearedSlimesLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.ClearedSlimesTier,
				IncreaseTier = () => The.Progress.Achievements.ClearedSlimesTier += 1,
				GetTier1Target = () => The.Config.AchievementClearedSlimesTier1Target,
				GetTier1Reward  = () => The.Config.AchievementClearedSlimesTier1Reward,
				GetTier2Target = () => The.Config.AchievementClearedSlimesTier2Target,
				GetTier2Reward  = () => The.Config.AchievementClearedSlimesTier2Reward,
				GetTier3Target = () => The.Config.AchievementClearedSlimesTier3Target,
				GetTier3Reward  = () => The.Config.AchievementClearedSlimesTier3Reward,
			},
			new Achievement() {
				Name = "HugeNumbers",
				GetCurrentScore = () => The.Progress.Achievements.GotScoreInTotal,
				SetCurrentScore = (value) => The.Progress.Achievements.GotScoreInTotal = value,
				GetLastSeenScore = () => The.Progress.Achievements.GotScoreInTotalLastSeen,
				SetLastSeenScore = (value) => The.Progress.Achievements.GotScoreInTotalLastSeen= value,
				GetCurrentTier  = () => The.Progress.Achievements.GotScoreInTotalTier,
				IncreaseTier = () => The.Progress.Achievements.GotScoreInTotalTier += 1,
				GetTier1Target = () => The.Config.AchievementGotScoreInTotalTier1Target,
				GetTier1Reward  = () => The.Config.AchievementGotScoreInTotalTier1Reward,
				GetTier2Target = () => The.Config.AchievementGotScoreInTotalTier2Target,
				GetTier2Reward  = () => The.Config.AchievementGotScoreInTotalTier2Reward,
				GetTier3Target = () => The.Config.AchievementGotScoreInTotalTier3Target,
				GetTier3Reward  = () => The.Config.AchievementGotScoreInTotalTier3Reward,
			},
			new Achievement() {
				Name = "BigBang",
				GetCurrentScore = () => The.Progress.Achievements.CombinedTwoBonusesTimes,
				SetCurrentScore = (value) => The.Progress.Achievements.CombinedTwoBonusesTimes = value,
				GetLastSeenScore = () => The.Progress.Achievements.CombinedTwoBonusesLastSeenTimes,
				SetLastSeenScore = (value) => The.Progress.Achievements.CombinedTwoBonusesLastSeenTimes = value,
				GetCurrentTier  = () => The.Progress.Achievements.CombinedTwoBonusesTier,
				IncreaseTier = () => The.Progress.Achievements.CombinedTwoBonusesTier += 1,
				GetTier1Target = () => The.Config.AchievementCombinedTwoBonusesTimesTier1Target,
				GetTier1Reward  = () => The.Config.AchievementCombinedTwoBonusesTimesTier1Reward,
				GetTier2Target = () => The.Config.AchievementCombinedTwoBonusesTimesTier2Target,
				GetTier2Reward  = () => The.Config.AchievementCombinedTwoBonusesTimesTier2Reward,
				GetTier3Target = () => The.Config.AchievementCombinedTwoBonusesTimesTier3Target,
				GetTier3Reward  = () => The.Config.AchievementCombinedTwoBonusesTimesTier3Reward,
			},
			new Achievement() {
				Name = "TreasureHunter",
				GetCurrentScore = () => The.Progress.Achievements.CollectedGiftChestsCount,
				SetCurrentScore = (value) => The.Progress.Achievements.CollectedGiftChestsCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.CollectedGiftChestsLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.CollectedGiftChestsLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.CollectedGiftChestsTier,
				IncreaseTier = () => The.Progress.Achievements.CollectedGiftChestsTier += 1,
				GetTier1Target = () => The.Config.AchievementCollectedGiftChestsTier1Target,
				GetTier1Reward  = () => The.Config.AchievementCollectedGiftChestsTier1Reward,
				GetTier2Target = () => The.Config.AchievementCollectedGiftChestsTier2Target,
				GetTier2Reward  = () => The.Config.AchievementCollectedGiftChestsTier2Reward,
				GetTier3Target = () => The.Config.AchievementCollectedGiftChestsTier3Target,
				GetTier3Reward  = () => The.Config.AchievementCollectedGiftChestsTier3Reward,
			},
			new Achievement() {
				Name = "TappingIn",
				GetCurrentScore = () => The.Progress.Achievements.FoundMapAnimationsCount,
				SetCurrentScore = (value) => The.Progress.Achievements.FoundMapAnimationsCount = value,
				GetLastSeenScore = () => The.Progress.Achievements.FoundMapAnimationsLastSeenCount,
				SetLastSeenScore = (value) => The.Progress.Achievements.FoundMapAnimationsLastSeenCount = value,
				GetCurrentTier  = () => The.Progress.Achievements.FoundMapAnimationsTier,
				IncreaseTier = () => The.Progress.Achievements.FoundMapAnimationsTier += 1,
				GetTier1Target = () => The.Config.AchievementFoundMapAnimationsTier1Target,
				GetTier1Reward  = () => The.Config.AchievementFoundMapAnimationsTier1Reward,
				GetTier2Target = () => The.Config.AchievementFoundMapAnimationsTier2Target,
				GetTier2Reward  = () => The.Config.AchievementFoundMapAnimationsTier2Reward,
				GetTier3Target = () => The.Config.AchievementFoundMapAnimationsTier3Target,
				GetTier3Reward  = () => The.Config.AchievementFoundMapAnimationsTier3Reward,
			}
		};

		/// <summary>
		/// Label for the entry. No member of this class reads it, and nothing here checks that
		/// labels are unique.
		/// </summary>
		public string Name;
		/// <summary>
		/// Reads the running counter for this achievement. SetCurrentScore overwrites the same
		/// saved field. No member of this class calls the setter, so any counting happens outside
		/// these methods.
		/// </summary>
		public Func<int> GetCurrentScore;
		public Action<int> SetCurrentScore;
		/// <summary>
		/// Second counter, stored next to the running one, for the last value recorded as seen. The
		/// getter and setter are kept on each entry, but none of this class's members invoke them.
		/// The value does not affect tier or reward logic.
		/// </summary>
		public Func<int> GetLastSeenScore;
		public Action<int> SetLastSeenScore;
		/// <summary>
		/// Number of tiers already reached: 0 means none, 3 means all. IncreaseTier adds exactly
		/// one to the saved field with no upper bound check. Calling it past 3 gives values that
		/// GetNextTierScore treats as final (null) and GetCurrentTierReward rejects with an
		/// exception.
		/// </summary>
		public Func<int> GetCurrentTier;
		public Action IncreaseTier;
		/// <summary>
		/// Score thresholds and reward lists for tiers 1 to 3, read from config on each call. The
		/// code compares the score against whichever target matches the current tier. It never
		/// checks that the three targets increase.
		/// </summary>
		public Func<int> GetTier1Target;
		public Func<List<ChestBonusConfig>> GetTier1Reward;
		public Func<int> GetTier2Target;
		public Func<List<ChestBonusConfig>> GetTier2Reward;
		public Func<int> GetTier3Target;
		public Func<List<ChestBonusConfig>> GetTier3Reward;

		/// <summary>
		/// True only when a next target exists and the counter has reached it. The comparison is
		/// &gt;=, so landing exactly on the target counts. Example: tier 1, tier 2 target 50, score
		/// 50 gives true; score 49 gives false. Reading this property changes nothing, and the tier
		/// stays the same until IncreaseTier is called.
		/// </summary>
		public bool CanBeLeveledUp {
			get {
				int score = GetCurrentScore();
				// Null here means no further tier (tier 3 or any value outside 0..2). The HasValue
				// check below makes the property false in that case, whatever the score.
				int? nextTierScore = GetNextTierScore();

				return nextTierScore.HasValue && score >= nextTierScore.Value;
			}
		}

		/// <summary>
		/// Uses LINQ Any, which stops at the first entry that can level up. Each entry checked
		/// invokes its score, tier and target delegates. Entries after the first match are not
		/// evaluated.
		/// </summary>
		public static bool CanAnyBeLeveledUp {
			get {
				return List.Any(a => a.CanBeLeveledUp);
			}
		}

		/// <summary>
		/// Gives the upper end of the range the counter is currently moving toward. Before the
		/// final tier this is the next target. Once no next target exists, it falls back to the
		/// tier 3 target, so a finished achievement still reports a fixed maximum. Example: tier 3
		/// with a tier 3 target of 200 returns 200. Tier 1 with a tier 2 target of 50 returns 50.
		/// </summary>
		public int GetCurrentTierMaxScore() {
			int? nextTierScore = GetNextTierScore();

			// HasValue was just checked, so GetValueOrDefault returns the real target here, never
			// the default 0.
			if (nextTierScore.HasValue)
				return nextTierScore.GetValueOrDefault();

			// Reached for tier 3, for any tier above 3, and for a negative tier. In all of these
			// the tier 3 target is returned.
			return GetTier3Target();
		}

		/// <summary>
		/// Maps the number of tiers reached to the threshold of the next one. Tier 0 gives the tier
		/// 1 target, tier 1 the tier 2 target, and tier 2 the tier 3 target. Every other value,
		/// including 3, larger values and negatives, falls through to null. Callers read null as
		/// "nothing left to reach".
		/// </summary>
		public int? GetNextTierScore() {
			int tier = GetCurrentTier();
			switch (tier) {
			case 0:
				return GetTier1Target();
			case 1:
				return GetTier2Target();
			case 2:
				return GetTier3Target();
			}

			return null;
		}

		/// <summary>
		/// Uses &gt;= rather than == 3, so a tier pushed past 3 by extra IncreaseTier calls still
		/// counts as final. This matches GetNextTierScore returning null for those values. A
		/// negative tier is not final here, even though GetNextTierScore also returns null for it.
		/// </summary>
		public bool IsFinalTier {
			get {
				int tier = GetCurrentTier();
				return tier >= 3;
			}
		}

		/// <summary>
		/// Returns the reward for the tier already reached, not the next one. Its index is
		/// therefore one behind GetNextTierScore: tier 1 gives the tier 1 reward. Example: score
		/// reaches the tier 1 target, IncreaseTier moves tier 0 to 1, and this then returns
		/// GetTier1Reward. Calling it before IncreaseTier, while the tier is still 0, throws.
		/// </summary>
		public List<ChestBonusConfig> GetCurrentTierReward() {
			int tier = GetCurrentTier();
			switch (tier) {
			case 1:
				return GetTier1Reward(); 
			case 2:
				return GetTier2Reward();
			case 3:
				return GetTier3Reward();
			}
			// Reached for tier 0, any tier above 3 and negative tiers. The exception carries
			// "GetCurrentTier" as its parameter name, and this method does not catch it.
			throw new ArgumentOutOfRangeException("GetCurrentTier");
		}
	}
}
