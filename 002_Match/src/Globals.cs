namespace Match
{
	using Lime;

	internal static class Globals
	{
		/// <summary>
		/// City used when no other is chosen.
		/// </summary>
		public const City DefaultCity = City.AndysRoom;

		public const string FacebookAppId = "YOUR_FACEBOOK_APP_ID";

		/// <summary>
		/// Read once at type initialization; later changes are not seen.
		/// </summary>
		public static readonly bool CheatsEnabled = Toolbox.CheatsEnabled();
	}
}
