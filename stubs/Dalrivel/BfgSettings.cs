// Stand-in for the vendor's settings store: the settings the app ships with (bfg_settings.json among its assets),
// and key/value settings set since, kept in bfg_settings.txt in the app's storage.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;

namespace Com.Dalrivel.Bfglib
{
	public static class BfgSettings
	{
		const string FileName = "bfg_settings.txt";
		const string ShippedFileName = "bfg_settings.json";

		static readonly object sync = new object();
		static Dictionary<string, string> values;
		static Dictionary<string, string> shipped;

		public static void InitializeWithContext(Context context)
		{
			lock (sync) {
				if (context != null && AppStorage.Context == null) {
					AppStorage.Context = context.ApplicationContext ?? context;
				}
				values = Load();
				shipped = LoadShipped();
			}
		}

		public static object Get(string key)
		{
			lock (sync) {
				values = values ?? Load();
				shipped = shipped ?? LoadShipped();
				return key != null && (values.TryGetValue(key, out var value) || shipped.TryGetValue(key, out value)) ? value : null;
			}
		}

		public static void Set(string key, object value)
		{
			lock (sync) {
				values = values ?? Load();
				if (value == null) {
					values.Remove(key);
				} else {
					values[key] = value.ToString();
				}
				Save();
			}
		}

		static Dictionary<string, string> Load()
		{
			var result = new Dictionary<string, string>();
			var path = AppStorage.PathOf(FileName);
			if (path == null || !File.Exists(path)) {
				return result;
			}
			foreach (var line in File.ReadAllLines(path)) {
				int i = line.IndexOf('=');
				if (i > 0) {
					result[Unescape(line.Substring(0, i))] = Unescape(line.Substring(i + 1));
				}
			}
			return result;
		}

		static Dictionary<string, string> LoadShipped()
		{
			using (var stream = (AppStorage.Context ?? Android.App.Application.Context).Assets.Open(ShippedFileName)) {
				return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(stream);
			}
		}

		static void Save()
		{
			var path = AppStorage.PathOf(FileName);
			if (path != null) {
				File.WriteAllLines(path, values.Select(kv => Escape(kv.Key) + "=" + Escape(kv.Value)));
			}
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("=", "\\e").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == '\\' && i + 1 < s.Length) {
					i++;
					sb.Append(s[i] == 'e' ? '=' : s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i]);
				} else {
					sb.Append(s[i]);
				}
			}
			return sb.ToString();
		}
	}
}
