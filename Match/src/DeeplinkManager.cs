/*
 * Queues incoming game deeplinks so that game screens can pick up the ones meant for them later.
 * IsGameDeeplink filters a URL by known scheme markers and reduces it to host plus path. It checks
 * that the first segment names a DeepLinkEvents value and stores the link once. ProcessDeeplinks
 * finds a stored link for a screen, and RemoveDeeplinkFromQueue drops it. The queue is shared
 * through the lazily created Instance.
 */
using RainbowDash;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Match
{
	public class DeeplinkManager
	{
		#region Public Variables and Properties
		public enum DeepLinkEvents
		{
			Shop,
			Map,
			Inbox,
			Gift
		}

		/// <summary>
		/// Created on first access to Instance; the public constructor still allows separate
		/// instances, each with its own queue.
		/// </summary>
		private static DeeplinkManager instance;
		public static DeeplinkManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new DeeplinkManager();
				}
				return instance;
			}
		}
		#endregion

		#region Private Variables
		/// <summary>
		/// Holds normalized links such as "map/AndysRoom/31" in arrival order; entries stay until
		/// RemoveDeeplinkFromQueue removes them.
		/// </summary>
		List<DeepLinkQueueItem> pendingDeeplinks = new List<DeepLinkQueueItem>();

		private class DeepLinkQueueItem
		{
			public string deeplink;
			public bool used;
		}
		#endregion

		public DeeplinkManager() { }

		#region Public Methods
		public bool IsGameDeeplink(string deeplinkURL)
		{
			if (deeplinkURL.Contains("toystorydrop") || deeplinkURL.Contains("bfgtoystorydrop") || deeplinkURL.Contains("com.dalrivel.toystorydrop") || deeplinkURL.Contains("spacegame"))
			{
				Lime.Logger.Write("[Deeplink] Recevied deeplink: " + deeplinkURL);

				string deeplinkActionable = string.Empty;
				var uri = new Uri(deeplinkURL);
				deeplinkActionable = uri.Host + uri.AbsolutePath;

				var queryParts = deeplinkActionable.Split('/');
				if (queryParts.Length < 1)
				{
					Lime.Logger.Write("Deeplink - failed to parse deeplink type.");
					return false;
				}

				//add into a buffer for the game view to decide upon once it loads
				DeepLinkEvents deepLinkType;
				if (!Toolbox.TryParseEnum(queryParts[0], true, out deepLinkType))
				{
					Lime.Logger.Write("Deeplink - Unknown deeplink type.");
					return false;
				}

				//Cut the deeplink off at the first character that is not a letter, digit or '/'
				int pos = Regex.Match(deeplinkActionable, @"[^A-Za-z0-9/]").Index;
				// A failed regex match reports index 0, so 0 means no stray character was found
				// and the string is kept whole.
				if (pos != 0)
				{
					deeplinkActionable = deeplinkActionable.Remove(pos);
				}

				// A link that is already queued is not added again and the call returns false, so
				// only a newly queued link yields true.
				if (!pendingDeeplinks.Any(item => item.deeplink == deeplinkActionable))
				{
					pendingDeeplinks.Add(new DeepLinkQueueItem { deeplink = deeplinkActionable, used = false });
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the first queued link whose first segment names the given location, or an empty
		/// string; the link stays queued after being returned.
		/// </summary>
		public string ProcessDeeplinks(DeepLinkEvents location)
		{
			foreach (var item in pendingDeeplinks)
			{
				DeepLinkEvents deepLinkType;
				if (Toolbox.TryParseEnum(item.deeplink.Split('/')[0], true, out deepLinkType) && deepLinkType == location)
				{
					return item.deeplink;
				}
			}
			return string.Empty;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Expects the normalized form returned by ProcessDeeplinks, not the raw URL, and removes
		/// every matching entry.
		/// </summary>
		public void RemoveDeeplinkFromQueue(string deeplinkURL)
		{
			pendingDeeplinks.RemoveAll(item => item.deeplink == deeplinkURL);
		}
		#endregion

		#region Debug Methods
		public void AddDeeplinkDebugMenu(Menu menu)
		{
			var deeplinkSection = menu.Section("Deeplink");

			deeplinkSection.Item("Shop", () => { IsGameDeeplink("toystorydrop://shop"); });
			deeplinkSection.Item("GameBox", () => { IsGameDeeplink("toystorydrop://inbox"); });

			var gotoLocationSection = deeplinkSection.SubSection("Go To Location");
			// Each city gets a map link named after it; the per-iteration foreach variable keeps
			// each menu item bound to its own city.
			foreach (var location in Enum.GetValues(typeof(City)) as City[])
			{
				gotoLocationSection.Item(location.ToString(), () => { IsGameDeeplink("toystorydrop://map/" + location.ToString()); });
			}

			deeplinkSection.Item("Promo FizzBuzz", () => { IsGameDeeplink("toystorydrop://gift/fizzbuzz"); });
			deeplinkSection.Item("Go To Andy 31", () => { IsGameDeeplink("toystorydrop://map/" + City.AndysRoom.ToString() + "/31"); });
		}
		#endregion
	}
}
