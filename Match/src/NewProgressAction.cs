/*
 * Lists the actions available for setting up a new progress record.
 */
namespace Match
{
	public enum NewProgressAction
	{
		MakeFresh,
		AdoptGuest,
		CopyCurrent,
		Reset,
		ResetForTutorial,
		UseExisting
	}
}
