namespace Match
{
	using Lime;

	internal static class Globals
	{
		/// <summary>
		/// City used when no other is chosen.
		/// </summary>
		public const City DefaultCity = City.AndysRoom;

		/// <summary>
		/// The game's servers (progress, time, configs, downloads, statistics, promotions) are under this
		/// address: the MATCH_GAME_SERVER setting, else a server on this machine.
		/// </summary>
		public static readonly string GameServer = System.Environment.GetEnvironmentVariable("MATCH_GAME_SERVER") ?? "http://127.0.0.1:8490";

		public const string FacebookAppId = "YOUR_FACEBOOK_APP_ID";

		/// <summary>
		/// Read once at type initialization; later changes are not seen.
		/// </summary>
		public static readonly bool CheatsEnabled = Toolbox.CheatsEnabled();
	}
}
