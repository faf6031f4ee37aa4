/*
 * Keeps a fixed registry of A/B test objects keyed by test id, built once by the static
 * constructor, and decides which group a player falls into for each test. GetGroup uses a test's
 * ForcedGroup when set. Otherwise it asks the test for the player's cohort character and its
 * per-group cohort lists, and picks the first of the first three lists that contains that
 * character. The chosen group is reported through Toolbox when The.Config is set. The debug menu
 * writes ForcedGroup on the tier payout test, and later GetGroup calls return that forced value.
 */
using System;
using System.Collections.Generic;
using RainbowDash;

namespace Match
{
	public static class ABTesting
	{
		private static readonly Dictionary<ABTests, IABTest> tests;

		static ABTesting()
		{
			tests = new Dictionary<ABTests, IABTest>();
			tests.Add (ABTests.TierPayouts, new TierPayoutsAbTest ());
			tests.Add (ABTests.RvVideo, new RvAbTest());
		}

		public static IEnumerable<ABTestGroup> Groups()
		{
			// Enum.GetValues returns every declared ABTestGroup value in an array, which the cast
			// exposes as a sequence.
			return (IEnumerable<ABTestGroup>)Enum.GetValues(typeof(ABTestGroup));
		}

		public static IEnumerable<ABTests> GetRegisteredTestIds()
		{
			return tests.Keys;
		}

		public static IABTest GetTest(ABTests test)
		{
			CheckTestRegistered (test, string.Format ("Unable to get test \" {0}\"", test));

			return tests [test];
		}

		public static T GetTest<T>(ABTests test) where T : IABTest
		{
			return (T)GetTest (test);
		}

		public static ABTestGroup GetGroup(ABTests test)
		{
			return GetGroup(test, The.Config);
		}

		public static char? GetCohortForTest (ABTests test)
		{
			// Skips CheckTestRegistered, so an unregistered id throws the dictionary's
			// KeyNotFoundException instead of the ArgumentException.
			return tests [test].GetCohort (The.Config);
		}

		public static ABTestGroup GetGroup(ABTests test, Config config)
		{
			CheckTestRegistered (test, string.Format ("Unable to get group for test \" {0}\"", test));

			IABTest abTest = tests [test];

			ABTestGroup result = abTest.ForcedGroup.HasValue ?
				abTest.ForcedGroup.Value :
				GetGroup (abTest, config);

			// Tests the global The.Config rather than the config argument, so the report depends
			// only on the global being set.
			if (The.Config != null)
				Toolbox.FireAddAbTest (test, result);

			return result;
		}

		private static ABTestGroup GetGroup(IABTest abTest, Config config)
		{
			char? cohort = abTest.GetCohort (config);
			List<char[]> cohortGroups = abTest.GetCohortGroups (config);

			// A player with no cohort always lands in group A.
			if (cohort == null)
				return ABTestGroup.A;

			// Each index is cast straight to ABTestGroup. For example, cohort 'c' with lists
			// [{'a','b'}, {'c'}, null] matches at index 1. cohortGroups needs at least three
			// entries or the indexer throws.
			for (int groupInt = 0; groupInt < 3; groupInt++)
			{
				if (CohortBelongsToGroup(cohortGroups[groupInt], cohort.Value))
					return (ABTestGroup)groupInt;
			}

			return ABTestGroup.D;
		}

		private static bool CohortBelongsToGroup(char[] cohorts, char cohort)
		{
			// A null list matches no cohort, so that group is skipped.
			return cohorts != null && Array.IndexOf (cohorts, cohort) != -1;
		}

		private static void CheckTestRegistered(ABTests test, string failureText)
		{
			if (tests.ContainsKey (test) == false)
				throw new ArgumentException (failureText + ". This test isn't registered.");
		}


		public static void FillDebugMenuItems(Menu menu)
		{
			// Building the header calls GetGroup, which also fires the Toolbox report when
			// The.Config is set.
			Section section = menu.Section("Current Tier Payout ABCD test bucket: " + GetGroup(ABTests.TierPayouts));
			section.Item("Force Bucket to A", () => {tests[ABTests.TierPayouts].ForcedGroup = ABTestGroup.A;});
			section.Item("Force Bucket to B", () => {tests[ABTests.TierPayouts].ForcedGroup = ABTestGroup.B;});
			section.Item("Force Bucket to C", () => {tests[ABTests.TierPayouts].ForcedGroup = ABTestGroup.C;});
			section.Item("Don't force", () => {tests[ABTests.TierPayouts].ForcedGroup = null;});
		}
	}
}
