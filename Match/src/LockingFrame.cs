/*
 * Covers the world with a frame pushed onto root and restricts input scope to it while Enabled is
 * true. Turning Enabled off or calling Dispose releases the scope and unlinks the frame.
 */
using Lime;

namespace Match
{
	class LockingFrame : System.IDisposable
	{
		readonly Frame lockingFrame;
		readonly Widget root;
		bool enabled;

		public LockingFrame(Widget root)
			: this(root, layer: 97)
		{ }

		public LockingFrame(Widget root, int layer)
		{
			this.root = root;
			lockingFrame = new Frame {
				Size = The.World.Size,
				Position = The.World.CalcCenterInSpaceOf(root),
				Anchors = Anchors.LeftRightTopBottom,
				Layer = layer,
				Tag = "InputLocker"
			};
			// The enabled field starts false, so this setter runs and pushes the frame during
			// construction.
			Enabled = true;
		}

		public bool Enabled
		{
			get => enabled;
			set
			{
				if (enabled != value) {
					enabled = value;
					if (enabled) {
						lockingFrame.PushToNode(root);
						lockingFrame.Input.RestrictScope();
					} else {
						// The scope is released before unlinking, which is the reverse of the
						// enable order.
						lockingFrame.Input.DerestrictScope();
						lockingFrame.Unlink();
					}
				}
			}
		}

		public void Dispose()
		{
			Enabled = false;
			lockingFrame.UnlinkAndDispose();
		}
	}
}
