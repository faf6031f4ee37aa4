/*
 * Declares A/B test groups and test kinds, and an interface with an optional forced group and
 * cohort lookups from a Config.
 */
using System.Collections.Generic;

namespace Match
{
	public enum ABTestGroup
	{
		A,
		B,
		C,
		D
	}

	public enum ABTests
	{
		TierPayouts,
		RvVideo
	}

	public interface IABTest
	{
		ABTestGroup? ForcedGroup { get; set; }
		List<char[]> GetCohortGroups(Config config);
		char? GetCohort(Config config);
	}
}
