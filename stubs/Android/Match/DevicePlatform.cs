// Stand-in for the device services the game screen asks the platform for: the vibrator counts the vibrations the game asked for.
namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// The device services the game screen asks for directly.
	/// </summary>
	public interface INativePlatform
	{
		static INativePlatform Instance { get; set; } = new DevicePlatform();

		void Vibrate();
	}

	class DevicePlatform : INativePlatform
	{
		public int Vibrations { get; private set; }

		public void Vibrate() => Vibrations++;
	}
}
