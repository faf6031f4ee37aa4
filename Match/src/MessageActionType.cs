/*
 * Lists message action kinds, from impression and open through payload processing to unknown.
 */
namespace Match
{
	public enum MessageActionType
	{
		IMPRESSION,
		OPEN,
		OPEN_EXTERNAL_URL,
		OPEN_DEEPLINK,
		PROCESS_PAYLOAD,
		UNKOWN
	}
}
