using System;

namespace Match
{
	public partial class LevelsBotDialog
	{
		/// <summary>
		/// The levels bot's sandbox service on the progress server; it answers POSTed actions.
		/// </summary>
		static Uri GetSandboxURL()
		{
			return new Uri(RemoteStorage.ServerUrl + "/sandbox.php");
		}
	}
}
