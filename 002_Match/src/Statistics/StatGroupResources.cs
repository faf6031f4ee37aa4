using System.Collections.Generic;
using System.Linq;

namespace Match.Statistics
{
    public class StatGroupResources : StatGroup
    {
        public StatGroupResources()
        {
        }

        public StatGroupResources(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Leaves out zero amounts and empty power-ups, so only real changes are sent. Infinite
        /// lives are written only when positive, while coins and res1 may be negative.
        /// </summary>
        protected void FillResources(Dictionary<string, object> json, int coins, int res1, int infiniteLives, Dictionary<string, object> powerups)
        {
            if (coins != 0)
            {
                var premium = new Dictionary<string, object>();
                premium["coins"] = coins;
                json["premium"] = premium;
            }

            if (res1 != 0)
            {
                var soft = new Dictionary<string, object>();
                soft["res1"] = res1;
                json["soft"] = soft;
            }

            if (powerups != null && powerups.Any())
                json["powerups"] = powerups;

            if (infiniteLives > 0)
                json["infinite_lives"] = infiniteLives;
        }
    }
}
