using Lime;

namespace Match.Source
{
	/// <summary>
	/// State, resolution and orientation of the main window.
	/// </summary>
	public class ResolutionExtendedManager
	{
		public static readonly ResolutionExtendedManager Instance = new ResolutionExtendedManager();

		private static IWindow Window => The.Window;

		public void Init(bool fullscreen)
		{
			MainWindowState = fullscreen ? WindowState.Fullscreen : WindowState.Normal;
		}

		public WindowState MainWindowState
		{
			get => Window.Fullscreen ? WindowState.Fullscreen : WindowState.Normal;
			set => Window.Fullscreen = value == WindowState.Fullscreen;
		}

		/// <summary>
		/// Size of the window's client area in device pixels.
		/// </summary>
		public Size GetMainWindowResolution()
		{
			var size = Window.ClientSize * Window.PixelScale;
			return new Size((int)System.Math.Round(size.X), (int)System.Math.Round(size.Y));
		}

		public bool GetMainWindowOrientationIsPortrait()
		{
			var size = Window.ClientSize;
			return size.Y > size.X;
		}
	}
}
