/*
 * Stores a collectible's widget name and whether it was introduced and rewarded.
 */
using Yuzu;

namespace Match
{
	public class Collectible
	{
		[YuzuMember] public string WidgetName;
		[YuzuMember] public bool IsIntroduced;
		[YuzuMember] public bool IsRewarded;

		public Collectible(){}

		public Collectible(string widgetName)
		{
			WidgetName = widgetName;
		}
	}
}
