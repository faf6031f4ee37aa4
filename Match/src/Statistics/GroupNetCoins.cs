/*
 * Reports the coins spent and earned on a level and their difference, so a reward of 50 against 20
 * invested gives a net of 30. FromGameScreen refreshes the level summary before reading the
 * investments.
 */
using Match.ScreensAndDialogs.GameScreen;

namespace Match.Statistics
{
    public class GroupNetCoins : StatGroup
    {
        private GroupNetCoins(int investments, int goldReward) : base("netcoins")
        {
            Json["net"] = goldReward - investments;
            Json["sink"] = investments;
            Json["source"] = goldReward;
        }

        public static GroupNetCoins FromGameScreen(GameScreen gameScreen, int goldReward)
        {
            gameScreen.UpdateLevelPlaySummary();
            return new GroupNetCoins(gameScreen.Director.Investments, goldReward);
        }
    }
}
