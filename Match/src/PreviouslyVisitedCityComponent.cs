/*
 * Node component holding one City; the playset list dialog attaches it to the world with the city
 * it was opened from.
 */
using Lime;
using Yuzu;
using RainbowDash;
using Match.ScreensAndDialogs.Map;
using static Match.ScreensAndDialogs.Map.Map;

namespace Match
{
	public class PreviouslyVisitedCityComponent : NodeComponent
	{
		public City City;
	}
}
