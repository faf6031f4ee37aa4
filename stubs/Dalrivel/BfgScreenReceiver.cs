// Stand-in for the vendor's screen on/off receiver: it keeps whether the screen is on.
using Android.Content;

namespace Com.Dalrivel.Bfglib
{
	public class BfgScreenReceiver : BroadcastReceiver
	{
		public static bool IsScreenOn { get; private set; } = true;

		public override void OnReceive(Context context, Intent intent)
		{
			if (intent?.Action == Intent.ActionScreenOff) {
				IsScreenOn = false;
			} else if (intent?.Action == Intent.ActionScreenOn) {
				IsScreenOn = true;
			}
		}
	}
}
