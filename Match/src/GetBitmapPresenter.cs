/*
 * A one-shot post-presenter: on its first render it asks the renderer for a bitmap of a chosen
 * widget, then detaches itself.
 */
using System;
using Lime;

namespace Match
{
	public class GetBitmapPresenter : CustomPresenter
	{
		readonly Widget widget;
		readonly Action<Bitmap> action;

		public GetBitmapPresenter(Widget widget, Action<Bitmap> action)
		{
			this.widget = widget;
			this.action = action;
		}

		public override void Render(Node node)
		{
			RendererWrapper.Current.GetBitmap(widget, action);
			// Removing itself here makes the capture happen once; it assumes this presenter was
			// added to this node's CompoundPostPresenter.
			node.AsWidget.CompoundPostPresenter.Remove(this);
		}
	}
}
