using System.Collections.Generic;

namespace Match
{
	/// <summary>
	/// The player's medals per play mode for the session.
	/// </summary>
	public class PlayerProfile
	{
		readonly HashSet<string> silverModes = new HashSet<string>();

		public bool HasAchievedSilver(string modeId)
		{
			return silverModes.Contains(modeId);
		}
	}
}
