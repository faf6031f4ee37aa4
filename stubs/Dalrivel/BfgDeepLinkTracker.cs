// Stand-in for the vendor's deep link tracker: links that reach the activity are handed to the listener the game set.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Com.Dalrivel.Bfglib.Deeplinking;

namespace Com.Dalrivel.Bfglib
{
	public class BfgDeepLinkTracker
	{
		static readonly BfgDeepLinkTracker instance = new BfgDeepLinkTracker();

		public static BfgDeepLinkTracker Instance => instance;

		readonly object sync = new object();
		readonly List<string> pending = new List<string>();
		ILorvozaDeepLinkListener listener;
		Intent lastIntent;

		BfgDeepLinkTracker()
		{
			AndroidHost.NewIntent += (activity, intent) => HandleIntent(intent);
		}

		/// <summary>
		/// Also hands on the link of the intent that launched the running activity, once.
		/// </summary>
		public void SetDeepLinkListener(ILorvozaDeepLinkListener listener)
		{
			if (listener != null) {
				HandleIntent(AndroidHost.Activity?.Intent);
			}
			string[] links;
			lock (sync) {
				this.listener = listener;
				links = listener == null ? new string[0] : pending.ToArray();
				if (listener != null) {
					pending.Clear();
				}
			}
			foreach (var link in links) {
				Deliver(listener, link);
			}
		}

		/// <summary>
		/// Takes the link of a VIEW intent that reached the activity, once per intent. A link that
		/// comes before a listener is set waits for it.
		/// </summary>
		internal void HandleIntent(Intent intent)
		{
			var link = intent?.Data?.ToString();
			if (intent?.Action != Intent.ActionView || string.IsNullOrEmpty(link)) {
				return;
			}
			ILorvozaDeepLinkListener current;
			lock (sync) {
				if (intent == lastIntent) {
					return;
				}
				lastIntent = intent;
				current = listener;
				if (current == null) {
					pending.Add(link);
				}
			}
			if (current != null) {
				Deliver(current, link);
			}
		}

		static void Deliver(ILorvozaDeepLinkListener listener, string link)
		{
			var metadata = new Dictionary<string, string>();
			if (Uri.TryCreate(link, UriKind.Absolute, out var uri)) {
				metadata["scheme"] = uri.Scheme;
				metadata["host"] = uri.Host;
				metadata["path"] = uri.AbsolutePath;
				foreach (var part in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)) {
					int i = part.IndexOf('=');
					var key = Uri.UnescapeDataString(i < 0 ? part : part.Substring(0, i));
					metadata[key] = i < 0 ? string.Empty : Uri.UnescapeDataString(part.Substring(i + 1));
				}
			}
			listener.OnDeepLinkReceived(link, metadata, null);
		}
	}
}
