namespace Match.ScreensAndDialogs
{
	/// <summary>
	/// The icon the in-game menu button shows.
	/// </summary>
	public enum IconType
	{
		Default,
		InGameOptions,
	}
}
