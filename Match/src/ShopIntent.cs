/*
 * Shop intents: a regular visit is zero, and purchasing a product is one.
 */
namespace Match
{
	public enum ShopIntent
	{
		Regular = 0,
		PurchaseProduct = 1
	}
}
