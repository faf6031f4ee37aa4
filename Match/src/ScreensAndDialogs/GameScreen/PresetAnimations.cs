namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// Names of the effects the end-of-level summary can play.
	/// </summary>
	public static class PresetAnimations
	{
		public const string Hoist = "Hoist";
		public const string Dopamine = "Dopamine";
		public const string Xplode = "Xplode";
		public const string Brightening = "Brightening";
	}
}
