/*
 * Reports coins and resource earned, with infinite lives as 0 and no powerups.
 */
using Match.ScreensAndDialogs.Map;

namespace Match.Statistics
{
    public class GroupReward : StatGroupResources
    {
        public GroupReward(int coins, int resource) : base("reward")
        {
            FillResources(Json, coins, resource, 0, null);
        }
    }
}
