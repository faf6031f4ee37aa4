using Lime;

namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// The middle cell of the board being played, in board coordinates; board-wide effects are
	/// measured from it.
	/// </summary>
	public static class CenterCell
	{
		public static Vector2 CenterPosition { get; private set; }

		public static void Update(PlayBoard board)
		{
			CenterPosition = board.CellCenter(board.Width / 2, board.Height / 2);
		}
	}
}
