/*
 * Lists gift box states, from hidden through reached to taken.
 */
namespace Match
{
	public enum GiftBoxState
	{
		Hidden,
		NotReached,
		Reached,
		Taken,
	}
}
