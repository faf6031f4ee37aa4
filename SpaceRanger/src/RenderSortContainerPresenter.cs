/*
 * Presenter installed by RenderSortContainerComponent. It turns the owner into one pooled render
 * object holding the component's collected and sorted objects, and it hit-tests by building a
 * chain from the widget's children.
 */
using System;
using Lime;

namespace SpaceRanger
{
	public class RenderSortContainerPresenter : IPresenter
	{
		private readonly RenderChain renderChain = new RenderChain();

		public RenderObject GetRenderObject(Node node) {
			var component = node.Components.Get<RenderSortContainerComponent>();
			if (component == null) {
				// Works only on a node that carries the component; any other node throws.
				throw new InvalidOperationException();
			}

			var ro = RenderObjectPool<RenderSortContainerRenderObject>.Acquire();
			try {
				// The clip region covers the whole root. The shared chain is cleared in finally,
				// so the next call starts empty even if collecting throws.
				renderChain.ClipRegion = new Rectangle(Vector2.Zero, WidgetContext.Current.Root.Size);
				component.GetOwnerRenderObjects(renderChain, ro.Objects);
			} finally {
				renderChain.Clear();
			}

			return ro;
		}

		public bool PartialHitTest(Node node, ref HitTestArgs args)
		{
			var widget = (Widget)node;
			if (!widget.BoundingRectHitTest(args.Point))
			{
				return false;
			}

			var currentLayer = renderChain.CurrentLayer;
			try
			{
				// The layer is switched for the children, then restored in finally along with
				// clearing the chain.
				renderChain.CurrentLayer = widget.Layer;
				for (var child = widget.FirstChild; child != null; child = child.NextSibling)
				{
					child.RenderChainBuilder?.AddToRenderChain(renderChain);
				}
				return renderChain.HitTest(ref args) || DefaultPresenter.Instance.PartialHitTest(widget, ref args);
			}
			finally
			{
				renderChain.Clear();
				renderChain.CurrentLayer = currentLayer;
			}
		}

		public IPresenter Clone() {
			return new RenderSortContainerPresenter();
		}

		internal class RenderSortContainerRenderObject : RenderObject
		{
			public readonly RenderObjectList Objects = new RenderObjectList();

			protected override void OnRelease() {
				Objects.Clear();
			}

			public override void Render()
			{
				Objects.Render();
			}
		}
	}
}
