/*
 * A window widget that can render into a viewport set by the caller instead of its own.
 */
using Lime;

namespace Match
{
	public class LetterboxingWindowWidget : WindowWidget
	{
		public LetterboxingWindowWidget(IWindow window) : base(window)
		{
		}

		public WindowRect CustomViewport { get; set; }

		public bool IsLetterboxing { get; set; }

		/// <summary>
		/// The viewport is set before rendering so every object in the list draws into
		/// CustomViewport when IsLetterboxing is true, and into GetViewport() otherwise.
		/// </summary>
		protected override void Render(RenderObjectList renderObjects)
		{
			RendererWrapper.Current.Viewport = new Viewport(IsLetterboxing ? CustomViewport : GetViewport());
			renderObjects.Render();
		}
	}
}
