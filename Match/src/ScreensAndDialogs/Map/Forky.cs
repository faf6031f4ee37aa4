/*
 * Bonus chapter map with no overrides, behaving as BonusChapterMap.
 */
namespace Match.ScreensAndDialogs.Map
{
	public class Forky : BonusChapterMap
	{
	}
}
