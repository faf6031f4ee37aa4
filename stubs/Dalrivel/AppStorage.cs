// Stand-in helper for the vendor library: where its files live in the app's private storage.
using System.IO;
using Android.Content;

namespace Com.Dalrivel.Bfglib
{
	static class AppStorage
	{
		public static Context Context { get; set; }

		public static string PathOf(string fileName)
		{
			var context = Context ?? Android.App.Application.Context;
			var dir = context?.FilesDir?.AbsolutePath;
			if (dir == null) {
				return null;
			}
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, fileName);
		}
	}
}
