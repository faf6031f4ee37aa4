using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Lime;
using Match.ScreensAndDialogs;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class LanguageTests
	{
		/// <summary>
		/// A language chosen in the language list, opened from the options as the title screen opens them, reads its dictionary in the game's bundle (laid over here: the
		/// shipped ones are empty) and keeps the texts it lacks; English comes back with its own texts.
		/// </summary>
		[Fact]
		public void ALanguageChosenInTheListReadsItsDictionaryAndKeepsTheTextsItLacks() => Game.Play(() => {
			var dictionary = new Dictionary<string, string> {
				["Dictionary.FR.txt"] = "[Play Level {0} to unlock!]\nJouez au niveau {0} pour le débloquer !\n",
			};
			using (Game.Bundle(dictionary)) {
				try {
					new Options().Root["BtnLangs"].Tap();
					SelectLang list = null;
					Assert.True(Game.RunUntil(() => (list = Dialog.VisibleDialogs.OfType<SelectLang>().FirstOrDefault()) != null, 5), "the title screen's options offered no language list");
					list.Root.Find<Widget>("LanguageSlot_FR")["BtnCheck"].Tap();
					Assert.True(Game.RunUntil(() => list.IsClosed, 5), "the list did not close on its choice");

					Assert.Equal("FR", Match.Application.Instance.CurrentLanguage);
					Assert.Equal("FR", ApplicationData.Instance.CurrentLanguage);
					Assert.Equal("Jouez au niveau 4 pour le débloquer !", "[517]Play Level {0} to unlock!".Localize(4));
					Assert.Equal("Out of moves!", "[]Out of moves!".Localize());
				} finally {
					Match.Application.Instance.SetLanguage("EN");
				}
			}
			Assert.Equal("Play Level 4 to unlock!", "[517]Play Level {0} to unlock!".Localize(4));
		});

		/// <summary>
		/// A language pack chosen in the language list is downloaded from the server (NeedDownload's
		/// BtnDownload): a damaged one is refused and deleted; a cut download left in unfinished_downloads
		/// is finished with the rest (Range), so only that part of the server's damaged copy is read, and
		/// the sound pack is installed, its language chosen and its dictionary read.
		/// </summary>
		[Fact]
		public void ADamagedLanguagePackIsRefusedASoundOneInstalledAndItsDictionaryRead() => Game.Play(() => {
			var name = DLCBundle.MakeId("Japanese", BuildSettings.JapaneseBundleVersion) + ".Android";
			var partial = DLCBundle.GetTemporaryLocalStoragePath() + name;
			var pack = Pack("Dictionary.JP.txt", "[Out of moves!]\nOut of moves! JP\n");
			var damaged = (byte[])pack.Clone();
			var at = pack.AsSpan().IndexOf(Encoding.UTF8.GetBytes(" JP"));
			damaged[at] ^= 1;
			var list = new SelectLang(null);
			using (Server.Put("assets/release/DLC/" + name, damaged)) {
				Download(list);
				Assert.True(Game.RunUntil(() => Dialog.VisibleDialogs.OfType<AlertDialog>().Any(), 10), "the damaged pack was not refused");
				Dialog.VisibleDialogs.OfType<AlertDialog>().ToList().ForEach(d => d.Close());
				Assert.False(File.Exists(partial) || File.Exists(DLCBundle.GetLocalStoragePath() + name));

				File.WriteAllBytes(partial, pack.AsSpan(0, at + 1).ToArray());
				Download(list);
				Assert.True(Game.RunUntil(() => Match.Application.Instance.CurrentLanguage == "JP", 10), "the pack was not installed and chosen");
			}
			Assert.False(File.Exists(partial));
			Assert.Equal(pack, File.ReadAllBytes(DLCBundle.GetLocalStoragePath() + name));
			Assert.Equal("Out of moves! JP", "[]Out of moves!".Localize());
		});

		static void Download(SelectLang list)
		{
			list.Root.Find<Widget>("LanguageSlot_JP")["BtnCheck"].Tap();
			Assert.True(Game.RunUntil(() => Dialog.Top is NeedDownload, 1), "no download was offered");
			Dialog.Top.Root["BtnDownload"].Tap();
		}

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
