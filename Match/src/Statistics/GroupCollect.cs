/*
 * Reports what the player collected: coins, resource, infinite lives and optional powerup counts,
 * copied into an object-valued dictionary for FillResources.
 */
using System.Collections.Generic;

namespace Match.Statistics
{
    public class GroupCollect : StatGroupResources
    {
        public GroupCollect(int coins,
                            int resource,
                            int infiniteLives,
                            Dictionary<string, int> powerups) : base("collect")
	    {
	        var powerupsCollection = new Dictionary<string, object>();
	        if (powerups != null)
	        {
                foreach (var e in powerups)
                    powerupsCollection[e.Key] = e.Value;
            }
	        else
	        {
	            // A null powerups argument is passed on as null, not as an empty dictionary.
	            powerupsCollection = null;
	        }

	        FillResources(Json,
	                      coins,
	                      resource,
	                      infiniteLives,
	                      powerupsCollection);
	    }
	}
}
