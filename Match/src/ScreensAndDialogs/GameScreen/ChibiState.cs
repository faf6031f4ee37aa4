namespace Match
{
	/// <summary>
	/// Whether a friend's chibi (the walker that stands for the friend) can be shown.
	/// </summary>
	public enum ChibiState
	{
		UNAVAILABLE,
		AVAILABLE,
	}
}
