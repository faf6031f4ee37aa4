/*
 * Lists the director strategies, with None first at zero.
 */
namespace Match
{
	public enum DirectorStrategy
	{
		None,
		Linear,
		HelpThenLinear,
		Liver,
	}
}
