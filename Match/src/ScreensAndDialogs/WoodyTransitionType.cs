/*
 * Woody transitions come in two kinds, falling or running.
 */
namespace Match.ScreensAndDialogs
{
    public enum WoodyTransitionType
    {
        Fall,
        Run
    }
}
