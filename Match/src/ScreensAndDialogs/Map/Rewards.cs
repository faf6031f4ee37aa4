/*
 * Carries what a level result pays out to the map: gold, a daily event, resources and flags about
 * how it is shown.
 */
using Orange;

namespace Match.ScreensAndDialogs.Map
{    
    public class Rewards
    {
        public int RewardedVideoPercentageBonus;

        public int goldBunch;
        public DailyEvent dailyEvent;
        public int level;
        public int? sublevel;
        public Resources resources = new Resources();
        public bool FinishMapViewFirstResourcesTutorial;
        public bool isHardLevelReward;

        /// <summary>
        /// Empty only with no gold, no daily event and no resources; the level and bonus fields are
        /// not checked.
        /// </summary>
        public bool AreEmpty => goldBunch == 0 && dailyEvent == null && resources.IsEmpty;
    }
}
