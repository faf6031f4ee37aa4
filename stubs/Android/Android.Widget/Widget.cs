// Stand-in for Mono.Android's Android.Widget: the remote views of a notification (printed by the device).
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Widget
{
	public class RemoteViews : Java.Lang.Object
	{
		readonly Dictionary<string, string> texts = new Dictionary<string, string> ();
		readonly Dictionary<string, Android.Graphics.Bitmap> images = new Dictionary<string, Android.Graphics.Bitmap> ();

		public RemoteViews (string packageName, int layoutId)
		{
		}

		/// <summary>The texts set, by the view id's name.</summary>
		public IReadOnlyDictionary<string, string> Texts => texts;

		public void SetTextViewText (int viewId, string text) => texts [AndroidHost.ResourceName ("id", viewId)] = text;

		public void SetImageViewBitmap (int viewId, Android.Graphics.Bitmap bitmap) => images [AndroidHost.ResourceName ("id", viewId)] = bitmap;
	}
}
