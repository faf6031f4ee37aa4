/*
 * Downloads a zip archive of levels and lets the user browse its folders as a menu and play any
 * file in it. DownloadLevelsAsync stores the downloaded stream in a static field and rebuilds the
 * menu. RecreateRainbowDash reopens that stream as a zip and maps each entry's directory path to
 * nested sections through GetSection. Choosing an item extracts that entry into memory, loads it
 * as a level and shows a game screen while the dialog's Root is hidden.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Threading.Tasks;
using Lime;
using RainbowDash;
using Task = System.Threading.Tasks.Task;

namespace Match
{
	public class LevelsSandbox : Dialog
	{
		static string GetSandboxURL()
		{
			// With DLCBundle.UseLocalServer set, a fixed relative path is used instead of the
			// asset server's address.
			if (DLCBundle.UseLocalServer) {
				return @".../sandbox/sandbox.zip";
			}
			return RemoteStorage.AssetServerUrl + @"/sandbox/sandbox.zip";
		}

		public static LevelsSandbox Open()
		{
			if (!CheckLastCity()) return null;
			return new LevelsSandbox();
		}

		Menu rainbowDash;
		Section rootSection;
		RainbowDash.Item refreshButton;
		ZipStorer zip;
		bool downloading;
		RainbowDash.Item highlightedItem;

		/// <summary>
		/// Static, so later sandbox dialogs build their menu from the last download without
		/// waiting.
		/// </summary>
		static Stream downloadedFile;

		public LevelsSandbox() : base(CreateProto(), layer: Layer.Dialog)
		{
			The.SoundManager.PlayMusic(null, true);
			RecreateRainbowDash();
			if (zip == null)
				RefreshButtonClick();
		}

		void RecreateRainbowDash()
		{
			if (rainbowDash != null) {
				rainbowDash.Hidden -= Close;
				rainbowDash.Hide();
			}
			rainbowDash = new Menu(Root);
			rootSection = rainbowDash.Section();
			rainbowDash.Hidden += Close;
			zip = null;
			Section botSection = rainbowDash.Section();
			refreshButton = botSection.Item("Reload", RefreshButtonClick);
			// The stream is rewound because the same stream is read again on every rebuild.
			if (downloadedFile != null) {
				Dictionary<string, Section> sections = new Dictionary<string, Section>();
				downloadedFile.Seek(0, SeekOrigin.Begin);
				zip = ZipStorer.Open(downloadedFile, FileAccess.Read);
				foreach (ZipStorer.ZipFileEntry entry in zip.ReadCentralDir()) {
					string name = Path.GetFileName(entry.FilenameInZip);
					Section section = GetSection(Path.GetDirectoryName(entry.FilenameInZip), sections);
					// Directory entries have an empty file name: their section is still created,
					// but no item is added.
					if (!string.IsNullOrEmpty(name)) {
						ZipStorer.ZipFileEntry savedEntry = entry;
						RainbowDash.Item item = null;
						item = section.Item(name, () => OpenLevel(savedEntry, item));
					}
				}
			}
			rainbowDash.Show();
		}

		/// <summary>
		/// Recursively creates the nested sections for a path: for "a/b", "b" becomes a subsection
		/// of "a", and "a" becomes a subsection of the root. Each path is cached, so every folder
		/// is created once.
		/// </summary>
		Section GetSection(string path, Dictionary<string, Section> sections)
		{
			if (string.IsNullOrEmpty(path))
				// Root section is associated with empty string
				return rootSection;
			Section section;
			if (sections.TryGetValue(path, out section))
				return section;
			string key = Path.GetFileName(path);
			string parentPath = Path.GetDirectoryName(path);
			section = GetSection(parentPath, sections).SubSection(key);
			sections[path] = section;
			return section;
		}

		void OpenLevel(ZipStorer.ZipFileEntry entry, RainbowDash.Item item)
		{
			if (!CheckLastCity()) return;
			MemoryStream mem = new MemoryStream();
			if (!zip.ExtractFile(entry, mem)) {
				new AlertDialog($"Error extracting {entry.FilenameInZip}");
				return;
			}
			// Extraction leaves the position at the end, so the stream is rewound before LoadLevel
			// reads it.
			mem.Seek(0, SeekOrigin.Begin);
			LevelInfo levelInfo = LevelInfo.LoadLevel(mem);
			// A null items value is replaced with an empty string before the level is played.
			if (string.IsNullOrEmpty(levelInfo.items))
				levelInfo.items = "";
			string title = "Sandbox";
			var city = Toolbox.EnumerateAvailableCities().Last();
			var gameScreen = new Match.ScreensAndDialogs.GameScreen.GameScreen(
				city, new [] { levelInfo }, 0, true, title, false, new LevelIdentity(city, 0), true
			);
			gameScreen.Initialize();
			Root.Hidden = true;
			gameScreen.LevelCompleted += (s, e) => {
				gameScreen.Close();
				Root.Hidden = false;
			};
			if (highlightedItem != item) {
				highlightedItem = item;
			}
		}

		async Task DownloadLevelsAsync()
		{
			try {
				refreshButton.Text = "Downloading...";
				var r = await The.HttpClient.GetStreamCopyAsync(GetSandboxURL());
				// A null Value marks a failed download; the previous stream and menu stay as they
				// were.
				if (r.Value == null) {
					refreshButton.Text = "Download error, tap here to try again.";
					downloading = false;
					return;
				}
				downloadedFile = r.Value;
				refreshButton.Text = "Reload";
				RecreateRainbowDash();
			} finally {
				downloading = false;
			}
		}

		void RefreshButtonClick()
		{
			if (downloading) return;
			downloading = true;
			// Not awaited; the downloading flag blocks a second start until the finally block
			// clears it.
			DownloadLevelsAsync();
		}

		public static bool CheckLastCity()
		{
			var lastCity = Toolbox.EnumerateAvailableCities().Last();
			if (lastCity.GetMeta().Bundle != null && !lastCity.GetMeta().Bundle.Attach()) {
				new AlertDialog($"Please download {lastCity.Id()} assets first");
				return false;
			}
			return true;
		}

		static DialogFrame CreateProto()
		{
			return new DialogFrame {
				Size = new Vector2(1024, 768),
				Anchors = Anchors.LeftRightTopBottom
			};
		}

		public override void Close()
		{
			base.Close();
			Closed.SafeInvoke();
		}

		public event Action Closed;
		protected override bool HandleAndroidBackButton()
		{
			Close();
			return true;
		}
	}
}
