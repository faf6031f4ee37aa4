/*
 * Event arguments that describe how a level ended as settable flags; NormalLevelCompleteArgs adds
 * no members.
 */
using System;

namespace Match.ScreensAndDialogs.GameScreen
{
	public class LevelCompleteArgs : EventArgs
	{
		public bool IsWon { get; set; }
		public bool IsLose { get; set; }
		public bool IsReplay { get; set; }
		public bool IsOneTurnOrHammerLeftToWin { get; set; }
		public bool IsInvested { get; set; }
	}

	public class NormalLevelCompleteArgs : LevelCompleteArgs
	{
	}
}
