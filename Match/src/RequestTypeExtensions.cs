/*
 * Classifies request types: IsServiceMessage returns true only for messages, gifts, deep links,
 * external URLs and the three customer-support kinds, and false for any other value.
 */
using Lime;

namespace Match
{
    public static class RequestTypeExtensions
    {
        public static bool IsServiceMessage(this RequestType requestType)
        {
            return requestType == RequestType.Message ||
                requestType == RequestType.Gift ||
                requestType == RequestType.Deeplink ||
                requestType == RequestType.ExternalUrl ||
                requestType == RequestType.CustomerSupportGift ||
                requestType == RequestType.CustomerSupportPlayset ||
                requestType == RequestType.CustomerSupportProgress;
        }
    }
}
