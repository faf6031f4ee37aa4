// Stand-in for the vendor's Java class com.dalrivel.bfglib.bfgreporting.lorvozaGameReporting: every event and placement it is sent goes to bfg_reporting.log in the app's storage.
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace Com.Dalrivel.Bfglib.Replacements
{
	public class LorvozaGameReportingJava
	{
		public const string FileName = "bfg_reporting.log";

		static readonly LorvozaGameReportingJava instance = new LorvozaGameReportingJava();

		readonly object sync = new object();

		public static LorvozaGameReportingJava SharedInstance()
		{
			return instance;
		}

		public static string LogPath => AppStorage.PathOf(FileName);

		public void LogCustomPlacement(string placement)
		{
			Write("placement " + placement);
		}

		public bool LogCustomEvent(string name, object value, object level, string details1, string details2, string details3, object data)
		{
			Write("event " + name + " value=" + Text(value) + " level=" + Text(level) + " details1=" + Text(details1)
				+ " details2=" + Text(details2) + " details3=" + Text(details3) + " data=" + Text(data));
			return true;
		}

		public void LogRewardedVideoSeenWithProvider(string provider, string placement)
		{
			Write("rewarded_video provider=" + provider + " placement=" + placement);
		}

		static string Text(object value)
		{
			switch (value) {
			case null:
				return "null";
			case string s:
				return s;
			case IDictionary d:
				return "{" + string.Join(", ", d.Keys.Cast<object>().OrderBy(k => k.ToString(), StringComparer.Ordinal).Select(k => k + "=" + Text(d[k]))) + "}";
			default:
				return value.ToString();
			}
		}

		void Write(string entry)
		{
			var line = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + entry + Environment.NewLine;
			var path = LogPath;
			lock (sync) {
				if (path == null) {
					Console.Write("Reporting: " + line);
				} else {
					File.AppendAllText(path, line);
				}
			}
		}
	}
}
