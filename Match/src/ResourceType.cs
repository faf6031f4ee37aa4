/*
 * Lists three resource slots, valued zero to two; Gun aliases Resource1.
 */
namespace Match
{
	public enum ResourceType
	{
		Resource1,
		Resource2,
		Resource3,
		Gun = Resource1
	}
}
