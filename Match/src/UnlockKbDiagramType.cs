/*
 * Names the two diagram kinds: battery and offer.
 */
namespace Match
{
	public enum UnlockKbDiagramType
	{
		Battery,
		Offer
	}
}
