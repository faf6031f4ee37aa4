/*
 * Draws another frame's content as part of this widget's render pass and hides that frame from its
 * own place. It unlinks itself once the frame is no longer under the given root.
 */
using Lime;

namespace Match
{
	internal class RenderProxyWidget : Widget
	{
		Frame origin;
		Node root;
		bool hackApplied = false;

		public RenderProxyWidget(Frame origin, Node root)
		{
			this.root = root;
			this.origin = origin;
		}

		public override void Update(float delta)
		{
			base.Update(delta);
			if (!hackApplied) {
				// Done once, on the first update, so the origin stops rendering where it sits.
				origin.ClipChildren = ClipMethod.NoRender;
				hackApplied = true;
			}
		}

		public override void AddToRenderChain(RenderChain chain)
		{
			if (origin.IsDescendantOf(root)) {
				if (hackApplied) {
					// Clipping is lifted only while origin joins this chain, then restored so it
					// stays hidden elsewhere.
					origin.ClipChildren = ClipMethod.None;
					origin.AddToRenderChain(chain);
					origin.ClipChildren = ClipMethod.NoRender;
				}
			} else {
				// Origin has left root's subtree, so the proxy removes itself.
				Unlink();
			}
		}
	}
}
