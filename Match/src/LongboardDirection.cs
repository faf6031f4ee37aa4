/*
 * Names the two longboard orientations: vertical and horizontal.
 */
namespace Match
{
	public enum LongboardDirection
	{
		Vertical,
		Horizontal
	}
}
