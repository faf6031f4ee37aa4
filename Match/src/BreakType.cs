/*
 * Lists the ways a cell can be broken. The last six members are aliases that reuse the values of
 * line-clearing members, so for example StripedVertical equals LineVerticalCenter.
 */
namespace Match
{
	public enum BreakType
	{
		Default,
		Earthquake,
		Waterfall,
		Kite,
		Shovel,
		Flash,
		FlashAndFlash,
		FlashAndFlashFinish,
		Tornado,
		LineVerticalUp,
		LineVerticalDown,
		LineVerticalCenter,
		LineHorizontalLeft,
		LineHorizontalRight,
		LineHorizontalCenter,
		LineBoxClearLeft,
		LineBoxClearUp,
		LineBoxClearRight,
		LineBoxClearDown,
		MatchTwoAreaBombs,
		Tap,
		AutoVertUp = LineVerticalUp,
		AutoVertDown = LineVerticalDown,
		AutoHorzLeft = LineHorizontalLeft,
		AutoHorzRight = LineHorizontalRight,
		StripedVertical = LineVerticalCenter,
		StripedHorizontal = LineHorizontalCenter,
	}
}
