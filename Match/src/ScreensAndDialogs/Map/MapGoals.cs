namespace Match.ScreensAndDialogs.Map
{
	/// <summary>
	/// The map's goals panel; Opened says whether it is unfolded.
	/// </summary>
	public class MapGoals
	{
		public bool Opened { get; set; }
	}
}
