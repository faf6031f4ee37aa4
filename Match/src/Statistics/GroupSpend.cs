/*
 * Reports the coins, resource and powerups spent. The int powerup counts are copied into an
 * object-valued dictionary for FillResources, and infinite lives are fixed at 0.
 */
using System.Collections.Generic;

namespace Match.Statistics
{
    public class GroupSpend : StatGroupResources
    {
        public GroupSpend(int coins, int resource, Dictionary<string, int> powerups) : base("spend")
        {
            var powerupsCollection = new Dictionary<string, object>();
            foreach (var e in powerups)
                powerupsCollection[e.Key] = e.Value;

            FillResources(Json,
                          coins,
                          resource,
                          0,
                          powerupsCollection);
        }
    }
}
