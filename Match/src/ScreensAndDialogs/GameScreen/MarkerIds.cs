namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// Marker ids the game screen's animations share.
	/// </summary>
	public static class MarkerIds
	{
		public const string Start = "Start";
	}
}
