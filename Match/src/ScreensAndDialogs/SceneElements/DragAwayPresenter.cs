/*
 * Draws a widget's subtree somewhere else while its own place keeps only hit tests. Setting
 * SourceWidget saves the source's render chain builder and swaps in one that adds the whole
 * subtree with a presenter that draws nothing. Setting another value or null puts the saved
 * builder back. GetRenderObject, called for the node this presenter sits on, collects the source's
 * render chain into a private chain and turns its items into one pooled render object, while this
 * presenter itself takes no hits.
 */
using Lime;

namespace Match.ScreensAndDialogs.SceneElements
{
	public class DragAwayPresenter : IPresenter
	{
		internal class DragAwayRenderObject : RenderObject
		{
			public readonly RenderObjectList Objects = new RenderObjectList();

			protected override void OnRelease() => Objects.Clear();

			public override void Render() => Objects.Render();

		}

		internal class DraggedAwayRenderChainBuilder : IRenderChainBuilder
		{
			public Widget Widget { get; set; }

			public void AddToRenderChain(RenderChain chain)
			{
				if (Widget.GloballyVisible)
				{
					AddToRenderChain(Widget, chain, Widget.Layer);
				}
			}

			private static void AddToRenderChain(Node node, RenderChain chain, int layer)
			{
				if (layer == 0)
				{
					// At its own place the subtree gets a presenter that draws nothing but still
					// takes hit tests, the children before their parent, as they lie on top of it.
					for (var child = node.FirstChild; child != null; child = child.NextSibling)
					{
						AddToRenderChain(child, chain, child.Layer);
					}
					chain.Add(node, DraggedAwayPresenter.Instance);
				}
				else
				{
					// For a nonzero layer the chain switches to that layer for the node's subtree
					// and then back, so siblings keep the caller's layer.
					var prevLayer = chain.CurrentLayer;
					chain.CurrentLayer = layer;
					AddToRenderChain(node, chain, 0);
					chain.CurrentLayer = prevLayer;
				}
			}

			public IRenderChainBuilder Clone(Node newOwner) => new DraggedAwayRenderChainBuilder { Widget = (Widget)newOwner };
		}

		internal class DraggedAwayPresenter : IPresenter
		{
			public static readonly DraggedAwayPresenter Instance = new DraggedAwayPresenter();

			public RenderObject GetRenderObject(Node node)
			{
				return null;
			}

			public bool PartialHitTest(Node node, ref HitTestArgs args)
			{
				return DefaultPresenter.Instance.PartialHitTest(node, ref args);
			}

			public IPresenter Clone() => Instance;
		}

		/// <summary>
		/// Holds the source's own builder while the replacement is installed; it is restored when
		/// SourceWidget changes.
		/// </summary>
		private IRenderChainBuilder savedSourceRenderChainBuilder;

		private Widget sourceWidget;
		public Widget SourceWidget
		{
			get { return sourceWidget; }
			set
			{
				// Re-assigning the same widget must do nothing, or the swapped-in builder would be
				// saved in place of the real one and lost.
				if (sourceWidget == value)
				{
					return;
				}
				if (sourceWidget != null)
				{
					sourceWidget.RenderChainBuilder = savedSourceRenderChainBuilder;
					savedSourceRenderChainBuilder = null;
				}
				sourceWidget = value;
				if (sourceWidget != null)
				{
					savedSourceRenderChainBuilder = sourceWidget.RenderChainBuilder;
					sourceWidget.RenderChainBuilder = new DraggedAwayRenderChainBuilder { Widget = sourceWidget };
				}
			}
		}
		private readonly RenderChain renderChain = new RenderChain();

		public RenderObject GetRenderObject(Node node)
		{
			// The clip region covers the whole root widget.
			renderChain.ClipRegion = new Rectangle(Vector2.Zero, WidgetContext.Current.Root.Size);
			if (SourceWidget == null || SourceWidget.Width <= 0 || SourceWidget.Height <= 0 || !SourceWidget.GloballyVisible)
			{
				return null;
			}
			var ro = RenderObjectPool<DragAwayRenderObject>.Acquire();
			try
			{
				SourceWidget.AddToRenderChain(renderChain);
				foreach (var layer in renderChain.Layers)
				{
					if (layer == null)
					{
						continue;
					}
					// Each layer's list is read from its end, so the item added last is collected
					// first.
					for (var i = layer.Count - 1; i >= 0; i--)
					{
						var item = layer[i];
						var obj = item.Presenter.GetRenderObject(item.Node);
						if (obj != null)
						{
							ro.Objects.Add(obj);
						}
					}
				}
			}
			finally
			{
				// Clearing in finally empties the chain for the next call even when a presenter
				// throws.
				renderChain.Clear();
			}
			return ro;
		}

		public bool PartialHitTest(Node node, ref HitTestArgs args)
		{
			return false;
		}

		public IPresenter Clone() => new DragAwayPresenter();
	}
}
