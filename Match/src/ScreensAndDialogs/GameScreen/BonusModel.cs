namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// The power-up state of a game screen: IsUsing while a power-up waits for its target on the
	/// board.
	/// </summary>
	public class BonusModel
	{
		readonly GameScreen screen;

		public BonusModel(GameScreen screen)
		{
			this.screen = screen;
		}

		public bool IsUsing => screen.board?.PowerUpMode != null;
	}
}
