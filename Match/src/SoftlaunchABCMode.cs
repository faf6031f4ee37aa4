/*
 * Lists three modes: full scale, help only and disabled.
 */
namespace Match
{
	public enum SoftlaunchABCMode
	{
		FullScale,
		HelpOnly,
		Disabled
	}
}
