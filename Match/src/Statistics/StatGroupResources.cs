/*
 * Base stat group for records that carry a resources column. Subclasses call FillResources to
 * write coin, resource, timed-life and power-up changes into their JSON.
 */
using System.Collections.Generic;
using System.Linq;

namespace Match.Statistics
{
    /// <summary>
    /// Complimentary group of stats to records Resource column
    /// spends, reward, collect groups.
    /// </summary>
    public class StatGroupResources : StatGroup
    {
        public StatGroupResources()
        {
        }

        public StatGroupResources(string statGroupKey)
            : base(statGroupKey)
        {
        }

        /// <summary>
        /// coinsChanged is written under both "coins" and "reward_gold". Power-up entries are
        /// copied by key afterwards, so a key matching a fixed name overwrites it; a null
        /// dictionary skips them.
        /// </summary>
        protected void FillResources(IDictionary<string, object> json,
                                     int coinsChanged,
                                     int resourcesChanged,
                                     int infiniteLivesChanged,
                                     Dictionary<string, object> powerupsChanged)
        {
            json["coins"] = coinsChanged;
            json["reward_gold"] = coinsChanged;
            json["reward_res1"] = resourcesChanged;
            json["timedlives"] = infiniteLivesChanged;
            if (powerupsChanged != null)
            {
                foreach (var e in powerupsChanged)
                    json[e.Key] = e.Value;
            }
        }
    }
}
