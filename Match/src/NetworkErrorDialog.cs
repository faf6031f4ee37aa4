/*
 * Shows the network error scene over the interface. The close button closes it, and so does a
 * single Escape press once the root has stopped animating.
 */
using Lime;

namespace Match
{
	public class NetworkErrorDialog : Dialog
	{
		public NetworkErrorDialog() : base("Shell/NetworkError", "Show", Layer.OverInterface)
		{
			Widget btnClose = (Widget) Root["CloseBtn"];
			btnClose.Clicked += Close;
			((IText) Root["Text"]).OverflowMode = TextOverflowMode.Minify;
			bool hidden = false;
			Root.Updating += (delta) => {
				if (!hidden && Root.IsStopped && Root.Input.WasKeyPressed(Key.Escape)) {
					hidden = true;
					Close();
				}
			};
		}
	}
}
