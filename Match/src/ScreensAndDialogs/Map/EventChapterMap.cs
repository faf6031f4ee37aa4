/*
 * Map subtype with no members; all behavior comes from Map.
 */
using Lime;
using Match.ScreensAndDialogs.GameScreen;

namespace Match.ScreensAndDialogs.Map
{
	public class EventChapterMap : Map
	{
	}
}
