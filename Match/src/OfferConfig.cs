/*
 * Yuzu-serialized offer: what it grants as resources plus gold, what it costs as resources plus
 * gold, its unlocking level, and WidgetName and Char strings.
 */
using Match;
using Yuzu;

namespace Match
{
	public class OfferConfig
	{
		[YuzuMember] public Resources Article;

		[YuzuMember] public int ArticleGold;

		[YuzuMember] public Resources Price;

		[YuzuMember] public int PriceGold;

		[YuzuMember] public int UnlockingLevel;

		[YuzuMember] public string WidgetName;

		[YuzuMember] public string Char;
	}
}
