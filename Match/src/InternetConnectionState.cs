/*
 * Names the two connection events: lost and returned.
 */
namespace Match
{
	public enum InternetConnectionState
	{
		Lost,
		Returned
	}
}
