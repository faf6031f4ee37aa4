/*
 * Declares callback shapes for a purchase result and for a product's updated price details.
 */
using Lime;

namespace Match
{
	public delegate void ProductPurchasedHandler(bool isSuccess, string productId, string transactionId);
	public delegate void ProductPriceUpdatedHandler(string productId, string priceString, string currency, double value, string title, string description);
}
