/*
 * Lays test config text over the game's bundle, reloads The.Config while it is in place, and
 * checks the values kept once the bundle is gone: durations, a store file overriding the base one,
 * lines that fail to parse, time ranges and split-test sections.
 */
using System.Collections.Generic;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class ConfigTests
	{
		[Fact]
		public void ConfigFilesLoadInLayersWithTimeRangesAndThePlayersSplitTest() => Game.Play(() => {
			var config = Game.Config;
			// Kept to show that rejected lines change nothing: "many" doesn't parse and 999 sits
			// in a time range that is already over.
			var hitWallScore = config.HitWallScore;
			var tier1 = config.GoldRewardTier1;
			var files = new Dictionary<string, string> {
				["Levels/Config.txt"] = string.Join("\n",
					"// settings for the test",
					"LifeAddPeriod: 1h 30m",
					"MatchTipTimer: 2.5",
					"RvVideoReduceTimeStrictScope: 1",
					"RvReduceTimeRaveIds: 0A1B, 2C3D",
					"NoSuchSetting: 1",
					"HitWallScore: many",
					"TimeRange: from 01/01/2000 0:00 until 01/01/2001 0:00",
					"GoldRewardTier1: 999",
					"TimeRange: from 01/01/2000 0:00 until 12/31/2099 23:59",
					"GoldRewardTier2: 222",
					"TierPayoutCohortGroupA: 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, A, B, C, D, E, F",
					"ABTestStart: TierPayouts(A)",
					"GoldRewardTier3: 333",
					"ABTestEnd",
					"ABTestStart: TierPayouts(B)",
					"GoldRewardTier3: 444",
					"ABTestEnd"),
				["Levels/Config.Google.txt"] = "MatchTipTimer: 4 // the store's own\n",
			};
			using (Game.Bundle(files)) {
				// Reload must run inside the using, since disposing the bundle deletes its files.
				config.Reload();
			}
			// "1h 30m" in seconds: 3600 + 1800 = 5400.
			Assert.Equal(5400, config.LifeAddPeriod);
			Assert.Equal(4f, config.MatchTipTimer);
			Assert.True(config.IsAdVideoAvailableForUser(VideoAdManager.VideoLocation.ReduceTime, "2C3D"));
			Assert.False(config.IsAdVideoAvailableForUser(VideoAdManager.VideoLocation.ReduceTime, "4E5F"));
			Assert.Equal(hitWallScore, config.HitWallScore);
			Assert.Equal(tier1, config.GoldRewardTier1);
			// The cohort list names every digit from 0 to F, so the player is in group A, whose
			// 333 applies while B's 444 is skipped.
			Assert.Equal(ABTestGroup.A, ABTesting.GetGroup(ABTests.TierPayouts, config));
			Assert.Equal(222, config.GetCoins(2));
			Assert.Equal(333, config.GetCoins(3));

			// With no bundle laid over it, this reload reads the game's own files, so the test's
			// 5400 no longer holds.
			config.Reload();
			Assert.Equal(1800, config.LifeAddPeriod);
		});

		[Fact]
		public void SplitTestWithNoSectionForThePlayersGroupLeavesItsValues() => Game.Play(() => {
			var config = Game.Config;
			var files = new Dictionary<string, string> {
				["Levels/Config.txt"] = string.Join("\n",
					"GoldRewardTier3: 333",
					"TierPayoutCohortGroupA: 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, A, B, C, D, E, F",
					"ABTestStart: TierPayouts(B)",
					"GoldRewardTier3: 444",
					"ABTestEnd"),
			};
			using (Game.Bundle(files)) {
				config.Reload();
			}
			// There is no section for group A, so the 333 set outside any section stays.
			Assert.Equal(ABTestGroup.A, ABTesting.GetGroup(ABTests.TierPayouts, config));
			Assert.Equal(333, config.GetCoins(3));
		});
	}
}
