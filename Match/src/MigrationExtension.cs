/*
 * Widget and node extensions for rendering and hit testing. They copy a widget's transform,
 * blending and shader into the renderer, attach callbacks that run when a widget's presenter chain
 * renders, and find or test the node under a screen or mouse point. Each render callback is
 * wrapped in a presenter, and removal finds that presenter by its delegate.
 */
using System;
using Lime;

namespace Match
{
	public static class MigrationExtension
	{
		public static void PrepareRendererState(this Widget widget)
		{
			RendererWrapper.Current.Transform1 = widget.LocalToWorldTransform;
			RendererWrapper.Current.Blending = widget.GlobalBlending;
			RendererWrapper.Current.Shader = widget.GlobalShader;
		}

		public static void AddEventOnRendered(this Widget widget, Action action)
		{
			// Each call pushes another presenter, so adding the same action twice makes it run
			// twice per render until both are removed.
			widget.CompoundPresenter.Push(new OnRenderedPresenter(widget, action));
		}

		public static void RemoveEventOnRendered(this Widget widget, Action action)
		{
			// Matching uses delegate equality, so only a delegate equal to the one added is found,
			// and only the first match is removed.
			var i = widget.CompoundPresenter.FindIndex(p => p is OnRenderedPresenter && ((OnRenderedPresenter)p).Action == action);
			if (i >= 0) {
				widget.CompoundPresenter.RemoveAt(i);
			}
		}

		class OnRenderedPresenter : CustomPresenter
		{
			readonly Widget widget;
			public readonly Action Action;

			public OnRenderedPresenter(Widget widget, Action action)
			{
				this.widget = widget;
				Action = action;
			}

			public override void Render(Node node)
			{
				// Renderer state comes from the captured widget, not from the node being rendered,
				// and is set before the callback draws.
				this.widget.PrepareRendererState();
				Action.SafeInvoke();
			}

			public override bool PartialHitTest(Node node, ref HitTestArgs args)
			{
				// Never reports a hit, so the callback presenter does not change hit testing.
				return false;
			}

			public override IPresenter Clone()
			{
				return new OnRenderedPresenter(widget, Action);
			}
		}

		public static bool NewHitTest(this Node node, Vector2 point)
		{
			var obj = GetNodeByScreenPoint(WidgetContext.Current, point);
			if (obj == null) {
				return false;
			}
			// True when the topmost hit node is this node or one of its descendants, so a sibling
			// covering the point makes it false.
			return ReferenceEquals(obj, node) || obj.DescendantOf(node);
		}

		public static Node GetNodeByScreenPoint(this WidgetContext context, Vector2 point)
		{
			var args = new HitTestArgs(point);
			if (!context.Root.LocalHitTest(ref args)) {
				return null;
			}
			return args.Node;
		}

		public static bool IsMouseOverLegacy(this Widget widget)
		{
			if (!widget.GloballyVisible) {
				return false;
			}
			switch (widget.HitTestMethod) {
				case HitTestMethod.BoundingRect:
					// Tests the mouse position, converted to local space, against the rectangle
					// from (0,0) to Size.
					return new Rectangle(Vector2.Zero, widget.Size).Contains(widget.CalcMousePositionInWidgetSpace());
				case HitTestMethod.Contents:
					if (widget is Lime.Image) {
						return ((Widget)widget).LocalHitTest(The.Window.Input.MousePosition);
					}
					// Contents mode is true if any child widget is under the mouse, checked
					// recursively so that hidden children drop out.
					for (var i = 0; i < widget.Nodes.Count; i++) {
						if (widget.Nodes[i] is Widget node && node.IsMouseOverLegacy()) {
							return true;
						}
					}
					return false;
				case HitTestMethod.Disabled:
					return false;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public static Vector2 CalcMousePositionInWidgetSpace(this Widget widget)
		{
			return widget.CalcPositionInWidgetSpace(The.Window.Input.MousePosition);
		}

		public static Vector2 CalcPositionInWidgetSpace(this Widget widget, Vector2 position)
		{
			var matrix = widget.LocalToWorldTransform;
			// Inverting the local-to-world matrix maps a world point back into widget space.
			matrix = matrix.CalcInversed();
			return matrix.TransformVector(position);
		}
	}
}
