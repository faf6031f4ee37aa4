/*
 * Builds single-line text editors over a SimpleText widget, and holds a presenter that fills a
 * widget's rectangle and then outlines it.
 */
using System.Text.RegularExpressions;
using Lime;

namespace Match
{
	public static class EditorHelper
	{
		/// <summary>
		/// Limits input to one line of up to maxLength characters.
		/// </summary>
		public static Editor Create(SimpleText widget, int maxLength = 100, IPresenter framePresenter = null)
		{
			var ep = new EditorParams { MaxLength = maxLength, MaxLines = 1 };
			return new Editor(widget, ep, widget);
		}

		class BorderedFramePresenter : CustomPresenter
		{
			readonly Color4 innerColor;
			readonly Color4 borderColor;

			public BorderedFramePresenter(Color4 innerColor, Color4 borderColor)
			{
				this.innerColor = innerColor;
				this.borderColor = borderColor;
			}

			public override void Render(Node node)
			{
				var widget = node.AsWidget;
				widget.PrepareRendererState();
				// The fill is drawn before the outline so that the border stays visible on top.
				RendererWrapper.Current.DrawRect(Vector2.Zero, widget.Size, innerColor);
				RendererWrapper.Current.DrawRectOutline(Vector2.Zero, widget.Size, borderColor);
			}
		}

		private static void DecorateSimpleText(Widget widget)
		{
		}
	}
}
