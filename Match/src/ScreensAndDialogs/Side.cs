/*
 * Left or right side, a two-value choice for screens and dialogs.
 */
namespace Match.ScreensAndDialogs
{
    public enum Side
    {
        Left,
        Right,
    }
}
