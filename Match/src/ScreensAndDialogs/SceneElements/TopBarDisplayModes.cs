/*
 * Top bar display choice: show all of its items, or coins only.
 */
using Lime;
using Match.ScreensAndDialogs.Map;

namespace Match.ScreensAndDialogs.SceneElements
{
	public enum TopBarDisplayModes
	{
		All,
		OnlyCoins
	}
}
