/*
 * Adds a presenter to a node's compound presenter that calls the delegate on its next render and
 * then removes itself.
 */
using Lime;

namespace Match.ScreensAndDialogs.SceneElements
{
	public class OneTimeDelegatePresenter : CustomPresenter
	{
		public delegate void RenderDelegate(Node node);

		private readonly Node owner;
		private readonly RenderDelegate render;

		public static void AddTo(Node owner, RenderDelegate render)
		{
			owner.CompoundPresenter.Add(new OneTimeDelegatePresenter(owner, render));
		}

		private OneTimeDelegatePresenter(Node owner, RenderDelegate render)
		{
			this.owner = owner;
			this.render = render;
		}

		public override void Render(Node node)
		{
			try
			{
				render?.Invoke(node);
			}
			finally
			{
				// Removal runs in finally, so the presenter is removed even when the delegate
				// throws.
				owner.CompoundPresenter.Remove(this);
			}
		}
	}
}
