/*
 * Adds a scroll view's content widget and its children to the chain with no on-screen or
 * visibility check. The post-presenter goes first, then each child's builder, with the last child
 * first when ReverseOrderRendering is set, then the presenter.
 */
namespace Match.ScreensAndDialogs.SceneElements
{
	public class ScrollViewWithoutIsOnScreenTestRenderChainBuilder : Lime.IRenderChainBuilder
	{
		public Lime.ScrollView.ScrollViewContentWidget Owner { private get; set; }

		public void AddToRenderChain(Lime.RenderChain chain)
		{
			if (Owner == null)
			{
				return;
			}

			if (Owner.PostPresenter != null)
			{
				chain.Add(Owner, Owner.PostPresenter);
			}

			if (Owner.ReverseOrderRendering)
			{
				for (int i = Owner.Nodes.Count - 1; i >= 0; i--)
				{
					// Children without a builder add nothing.
					Owner.Nodes[i].AsWidget.RenderChainBuilder?.AddToRenderChain(chain);
				}
			}
			else
			{
				for (var child = Owner.FirstChild; child != null; child = child.NextSibling)
				{
					child.RenderChainBuilder?.AddToRenderChain(chain);
				}
			}

			if (Owner.Presenter != null)
			{
				chain.Add(Owner, Owner.Presenter);
			}
		}

		public Lime.IRenderChainBuilder Clone(Lime.Node newOwner) => new ScrollViewWithoutIsOnScreenTestRenderChainBuilder { Owner = (Lime.ScrollView.ScrollViewContentWidget)newOwner };
	}
}
