/*
 * Chooses the player's A/B test cohort as one character of their Rave id, to be matched against
 * three cohort groups taken from config.
 */
using Match.Analytics;
using Match.Social;
using Match.Statistics;
using System.Collections.Generic;

namespace Match
{
    public class RvAbTest : IABTest
    {
        public ABTestGroup? ForcedGroup { get; set; } = null;

        public List<char[]> GetCohortGroups(Config config)
        {
            return new List<char[]>() { config.RvCohortGroupA, config.RvCohortGroupB, config.RvCohortGroupC };
        }

        public char? GetCohort(Config config)
        {
            var raveId = Kontagent.GetRaveId();

            if (string.IsNullOrWhiteSpace(raveId))
            {
                return null;
            }

            // Counts back from the end: with id "ab7f" and index 1, this yields '7'.
            return raveId[raveId.Length - 1 - config.RvCohortIndexInRaveId];
        }
    }
}
