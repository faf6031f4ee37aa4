/*
 * Lists KbState stages; Disabled aliases FarAhead and CompletedLevel aliases Built.
 */
namespace Match
{
	public enum KbState
	{
		FarAhead,
		NextToUnlock,
		Collected,
		ReachedAndCollected,
		Built,
		Disabled = FarAhead,
		CompletedLevel = Built
	}
}
