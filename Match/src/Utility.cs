using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lime;
using Yuzu;
#if ANDROID
using Android.Views;
#endif

namespace Match
{
	public static class Utility
	{
		public static void FillDiskSpace()
		{
			Console.WriteLine("Filling disk space");
			Directory.CreateDirectory(GetDiskFillerFolderPath());
			long size = 512 * 1024;
			while (size >= 4) {
				if (!TryCreateTempFile(size * 1024)) {
					size /= 2;
				}
			}
			Console.WriteLine("Done filling disk space");
		}

		public static void FreeDiskSpace()
		{
			if (Directory.Exists(GetDiskFillerFolderPath())) {
				Directory.Delete(GetDiskFillerFolderPath(), true);
			}
		}

		public static long GetFilledDiskSpace()
		{
			if (Directory.Exists(GetDiskFillerFolderPath())) {
				long size = 0;
				var files = Directory.EnumerateFiles(GetDiskFillerFolderPath());
				foreach (var filePath in files) {
					size += new FileInfo(filePath).Length;
				}
				return size;
			}
			return 0;
		}

		private static string GetDiskFillerFolderPath()
		{
			return Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Library), "disk_filler/");
		}

		private static bool TryCreateTempFile(long size)
		{
			string name = Path.GetRandomFileName();
			string path = GetDiskFillerFolderPath() + name;
			try {
				using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
					byte[] buffer = new byte[1024];
					long writeBytes = size;
					fs.Seek(0, SeekOrigin.Begin);
					while (writeBytes > 0) {
						var count = (int)System.Math.Min(writeBytes, buffer.Length);
						fs.Write(buffer, 0, count);
						writeBytes -= count;
					}
					fs.Flush();
				}
				Console.WriteLine("Created file {0}, {1}", name, Toolbox.FormatBytes(size));
				return true;
			} catch (System.Exception e) {
				Console.WriteLine("Failed to create file {0}, {1}: {2}", name, Toolbox.FormatBytes(size), e.Message);
			}
			return false;
		}

		public static IEnumerable<T> Enumerate<T>(this T item)
		{
			yield return item;
		}

		const string LocalizationDocsDirectory = "../../../Tools/Localization/";

		class LocalizationOptions
		{
			[YuzuMember]
			public Dictionary<string, LanguageOptions> Languages = new Dictionary<string, LanguageOptions>();

			public class LanguageOptions
			{
				[YuzuMember]
				public string IncludeCharacters;
				[YuzuMember]
				public string ExcludeCharacters;

				[YuzuMember]
				public List<string> Comments = new List<string>();
			}
		}

		public static void ExtractJapaneseKoreanAndChineseCharacters()
		{
			Directory.CreateDirectory(LocalizationDocsDirectory);
			var localizationOptions = Lime.Serialization.ReadObjectFromFile<LocalizationOptions>(Path.Combine(LocalizationDocsDirectory, "Options.json"));
			ExtractCharacters("Dictionary.JP.txt", "JapaneseCharacters.txt", "JP", localizationOptions);
			ExtractCharacters("Dictionary.KR.txt", "KoreanCharacters.txt", "KR", localizationOptions);
			ExtractCharacters("Dictionary.CN.txt", "ChineseCharacters.txt", "CN", localizationOptions);
			ExtractCharacters("Dictionary.TW.txt", "ChineseTWCharacters.txt", "TW", localizationOptions);
		}

		static void ExtractCharacters(string dictionary, string resultFile, string language, LocalizationOptions localizationOptions)

		{
			var localizationDictionary = new LocalizationDictionary();
			using (var fs = AssetBundle.Current.OpenFile(dictionary)) {
				localizationDictionary.ReadFromStream(fs);
			}
			var allCharacters = new HashSet<char>();
			var charactersToExclude = new HashSet<char>();
			LocalizationOptions.LanguageOptions o = null;
			if (localizationOptions?.Languages?.TryGetValue(language, out o) ?? false)
			{
				foreach (var c in o.IncludeCharacters ?? string.Empty) {
					allCharacters.Add(c);
				}
				foreach (var c in o.ExcludeCharacters ?? string.Empty) {
					charactersToExclude.Add(c);
				}
			}
			foreach (var item in localizationDictionary) {
				var entry = item.Value;
				if (entry.Text != null) {
					foreach (var ch in entry.Text) {
						if (ch != '\n') {
							allCharacters.Add(ch);
						}
					}
				}
			}
			var result = allCharacters.Except(charactersToExclude).ToList();
			result.Sort();
			File.WriteAllText(Path.Combine(LocalizationDocsDirectory, resultFile), new string(result.ToArray()), Encoding.UTF8);
			Logger.Write($"Saved /Tools/Localization/{resultFile}");
		}

		public class AndroidApplicationInitializer : Java.Lang.Object, Android.OS.MessageQueue.IIdleHandler
		{
			readonly Queue<Action> queue;

			public AndroidApplicationInitializer()
			{
				BeforeSplashReady();
				queue = new Queue<Action>();
			}

			public bool QueueIdle()
			{
				if (queue.Any()) {
					queue.Dequeue()();
					return true;
				}
				return false;
			}

			public AndroidApplicationInitializer AddStage(Action action)
			{
				queue.Enqueue(action);
				return this;
			}

			public AndroidApplicationInitializer AddApplicationInitializeStage(Func<Application> action)
			{
				queue.Enqueue(() => action.SafeInvoke().OnSplashReady += OnSplashReady);
				return this;
			}

			static void BeforeSplashReady()
			{
#if STRATAMATCH && ANDROID
				var view = ((View)ActivityDelegate.Instance.GameView);
				view.SetBackgroundColor(ActivityDelegate.Instance.Activity.Resources.GetColor(Resource.Color.splash_blue));
 #endif
			}

			static void OnSplashReady()
			{
#if STRATAMATCH && ANDROID
				var view = ((View)ActivityDelegate.Instance.GameView);
				view.SetBackgroundColor(new Android.Graphics.Color(0, 0, 0));
				view.Background = null;
#endif
			}
		}
	}
}
