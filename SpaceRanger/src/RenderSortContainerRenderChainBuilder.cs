/*
 * Render chain builder for a sort container's owner. It adds only the owner, with its
 * post-presenter and presenter, never the children, and skips owners that are empty, invisible or
 * outside the clip region.
 */
using Lime;

namespace SpaceRanger
{
	public class RenderSortContainerRenderChainBuilder : IRenderChainBuilder
	{
		internal Widget Owner { get; set; }

		public void AddToRenderChain(RenderChain chain)
		{
			if (Owner == null || Owner.Width <= 0 || Owner.Height <= 0 || !Owner.GloballyVisible || !Owner.ClipRegionTest(chain.ClipRegion))
			{
				return;
			}

			if (Owner.PostPresenter != null) {
				chain.Add(Owner, Owner.PostPresenter);
			}

			if (Owner.Presenter != null) {
				chain.Add(Owner, Owner.Presenter);
			}
		}

		public IRenderChainBuilder Clone(Node newOwner) {
			return new RenderSortContainerRenderChainBuilder {
				Owner = (Widget)newOwner
			};
		}
	}
}
