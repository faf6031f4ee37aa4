using Lime;

namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// While Suppress is on, input is restricted to a blank widget on the screen, so no button or
	/// cell of the screen takes a tap.
	/// </summary>
	public class InputSuppressor
	{
		readonly Widget root;
		Widget blocker;
		bool suppress;

		public InputSuppressor(Widget root)
		{
			this.root = root;
		}

		public bool Suppress
		{
			get { return suppress; }
			set {
				if (suppress == value) {
					return;
				}
				suppress = value;
				if (value) {
					blocker = new Frame { Id = "InputSuppressor" };
					root.PushNode(blocker);
					blocker.Input.RestrictScope();
				} else {
					blocker.Input.DerestrictScope();
					blocker.UnlinkAndDispose();
					blocker = null;
				}
			}
		}
	}
}
