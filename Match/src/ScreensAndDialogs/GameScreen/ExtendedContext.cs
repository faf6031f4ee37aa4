namespace Match
{
	/// <summary>
	/// Ids of the play modes the profile keeps medals for.
	/// </summary>
	public static class ExtendedContext
	{
		public const string MARBLES_CLASSIC_MODE_ID = "marbles_classic";
	}
}
