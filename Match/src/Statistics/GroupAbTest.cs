/*
 * Builds the "abtest" statistics group, with one entry per registered test, keyed by the test's
 * name and holding its assigned group.
 */
using SpaceRanger;

namespace Match.Statistics
{
    public class GroupAbTest : StatGroup
    {
        public GroupAbTest()
            : base("abtest")
        {
            foreach (ABTests testId in ABTesting.GetRegisteredTestIds())
                Json[testId.ToString()] = ABTesting.GetGroup(testId);
        }
    }
}
