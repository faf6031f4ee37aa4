/*
 * Numbers request kinds from zero to eight. The three service members are aliases of the
 * customer-support values, not new numbers.
 */
namespace Match
{
	public enum RequestType
	{
		Message = 0,
		Gift = 1,
		Deeplink = 2,
		ExternalUrl = 3,
		FacebookGift = 4,
		FacebookRequest = 5,
		CustomerSupportGift = 6,
		CustomerSupportPlayset = 7,
		CustomerSupportProgress = 8,
		ServiceMessage = CustomerSupportProgress,
		ServiceGift = CustomerSupportGift,
		DefinedServiceGift = CustomerSupportPlayset,
	}
}
