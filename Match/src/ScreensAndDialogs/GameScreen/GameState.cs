using System.Collections.Generic;
using Match.ScreensAndDialogs;

namespace Match
{
	/// <summary>
	/// State of the running game that lives for the session, beside the saved progress.
	/// </summary>
	public class GameState
	{
		public class StateData
		{
			public readonly Dictionary<Character, ChibiState> FriendsChibi = new Dictionary<Character, ChibiState>();
		}

		public StateData Data { get; } = new StateData();
	}
}
