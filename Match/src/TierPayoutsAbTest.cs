/*
 * Takes a tier-payout A/B test cohort from one character of the player's Rave id, and reports
 * which coin packs take part in the test.
 */
using Match.Analytics;
using Match.Social;
using Match.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Match
{
    public class TierPayoutsAbTest : IABTest
    {
        public ABTestGroup? ForcedGroup { get; set; } = null;

        public List<char[]> GetCohortGroups(Config config)
        {
            return new List<char[]>() {
                config.TierPayoutCohortGroupA, config.TierPayoutCohortGroupB, config.TierPayoutCohortGroupC };
        }

        public char? GetCohort(Config config)
        {
            var raveId = Kontagent.GetRaveId();

            if (string.IsNullOrWhiteSpace(raveId))
            {
                return null;
            }

            // The config index counts back from the last character, so 0 picks the final one.
            return raveId[raveId.Length - 1 - config.TierPayoutsCohortIndexInRaveId];
        }

        public static bool IsABTestingEnabledForPack(int index)
        {
            // A pack joins the test only when its index is listed in the config.
            return The.Config.ABTestingCoinPacks.Contains(index);
        }
    }
}
