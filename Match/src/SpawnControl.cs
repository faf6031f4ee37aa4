/*
 * Lists spawn control settings: default, none and three restriction levels.
 */
namespace Match
{
	public enum SpawnControl
	{
		Default,
		None,
		Restrict_2_0,
		Restrict_1_5,
		Restrict_1_0
	}
}
