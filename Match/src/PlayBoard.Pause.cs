namespace Match
{
	public partial class PlayBoard : Board
	{
		private bool paused;
		private float speedBeforePause = 1;

		/// <summary>
		/// Freezes the board while the in-game menu is open: its update runs with a zero delta.
		/// </summary>
		public void Pause()
		{
			if (paused) {
				return;
			}
			paused = true;
			speedBeforePause = Speed;
			Speed = 0;
		}

		public void Resume()
		{
			if (!paused) {
				return;
			}
			paused = false;
			Speed = speedBeforePause;
		}
	}
}
