/*
 * Draws a node's normal presentation, then a 2-unit-thick outline of the widget's bounds in a
 * fixed color.
 */
using Lime;

namespace Match
{
	public class DebugBoxPresenter : CustomPresenter
	{
		readonly Color4 color;

		public DebugBoxPresenter(Color4 color)
		{
			this.color = color;
		}

		public override void Render(Node node)
		{
			base.Render(node);
			var w = node.AsWidget;
			// Sets up the widget's renderer state so the rectangle from zero to Size lands on the
			// widget's bounds.
			w.PrepareRendererState();
			RendererWrapper.Current.DrawRectOutline(Vector2.Zero, w.Size, color, 2);
		}
	}
}
