using Lime;

namespace Match
{
	public class ConnectingDialog : Dialog
	{
		public ConnectingDialog() : base("Shell/Connecting", "Show", Layer.Alert)
		{
		}
	}
}
