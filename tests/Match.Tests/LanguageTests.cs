using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using Lime;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class LanguageTests
	{
		[Fact]
		public void EachLanguageOfTheListInTheGamesBundleSwitchesToItsDictionary() => Game.Play(() => {
			try {
				foreach (var code in new[] { "FR", "DE", "BR", "ES", "RU", "IT", "NL" }) {
					new SelectLang(null).Root.Find<Widget>("LanguageSlot_" + code)["BtnCheck"].Tap();
					Assert.True(Game.RunUntil(() => Match.Application.Instance.CurrentLanguage == code, 5), code + " was not chosen");
				}
			} finally {
				Match.Application.Instance.SetLanguage("EN");
			}
		});

		/// <summary>
		/// A language pack left in unfinished_downloads as its download ends, finished by the bundle's own
		/// callback to the downloader (DownloadFinished): a damaged one is refused and deleted, a sound one
		/// is installed, and choosing its language reads the dictionary from it.
		/// </summary>
		[Fact]
		public void ADamagedLanguagePackIsRefusedASoundOneInstalledAndItsDictionaryRead() => Game.Play(() => {
			var japanese = (DLCBundle)typeof(DLCBundle).Assembly.GetType("Match.DLCBundles").GetField("Japanese").GetValue(null);
			var file = Path.Combine(DLCBundle.GetTemporaryLocalStoragePath(), DLCBundle.MakeId(japanese.Name, japanese.Version) + ".Android");
			var pack = Pack("Dictionary.JP.txt", "[Out of moves!]\nOut of moves! JP\n");
			var damaged = (byte[])pack.Clone();
			damaged[pack.AsSpan().IndexOf(Encoding.UTF8.GetBytes(" JP"))] ^= 1;
			System.Exception error = null;
			japanese.DownloadCompletionCallback = (cancelled, e) => error = e;
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			try {
				File.WriteAllBytes(file, damaged);
				Finish(japanese);
				Assert.True(Game.RunUntil(() => error != null, 5), "the damaged pack was not refused");
				Assert.False(japanese.Installed || japanese.PartiallyDownloaded || File.Exists(file));
				Assert.False(japanese.Attach());

				File.WriteAllBytes(file, pack);
				Finish(japanese);
				Assert.True(Game.RunUntil(() => japanese.Installed, 5), "the pack was not installed");
				Assert.False(File.Exists(file));
				new SelectLang(null).Root.Find<Widget>("LanguageSlot_JP")["BtnCheck"].Tap();
				Assert.True(Game.RunUntil(() => Match.Application.Instance.CurrentLanguage == "JP", 5), "Japanese was not chosen");
				Assert.Equal("Out of moves! JP", "[]Out of moves!".Localize());
			} finally {
				japanese.DownloadCompletionCallback = null;
				Match.Application.Instance.SetLanguage("EN");
			}
		});

		static void Finish(DLCBundle bundle) =>
			typeof(DLCBundle).GetMethod("DownloadFinished", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bundle, new object[] { false, null });

		static byte[] Pack(string path, string text)
		{
			using (var stream = new MemoryStream()) {
				using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
				using (var writer = new StreamWriter(zip.CreateEntry(path, CompressionLevel.NoCompression).Open())) {
					writer.Write(text);
				}
				return stream.ToArray();
			}
		}
	}
}
