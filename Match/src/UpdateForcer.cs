/*
 * Locks the game behind an update alert when the server asks for a newer version. Check first
 * reads the local lock file synchronously, then starts an async server check. Both can set the
 * static lock message and update URL. IsGameLocked reports whether a message is set, and the
 * constructor shows that message in an alert whose button opens the URL. The lock file stores
 * three lines in order: required version, message and URL. The server check writes it and
 * CheckLocalLock reads it back, so a lock survives restarts while offline.
 */
using System.IO;
using Lime;

namespace Match
{
	public class UpdateForcer : Dialog
	{
		static readonly object checkServerVersionTask = new object();

		static string gameLockMessage;
		static string updateGameURL;
		/// <summary>
		/// Non-null while a server check runs. The continuation clears it, which lets Check start
		/// again.
		/// </summary>
		static System.Threading.Tasks.Task checkTask;

		public UpdateForcer(bool inBootstrap = false)
		{
			var path = inBootstrap ? "BootstrapShell/Alert" : "Shell/Alert";
			LoadFromFile(path, Layer.Alert);
			Show("Show");
			// Needs gameLockMessage to be set. Literal backslash-n pairs from the server text
			// become real line breaks.
			Root["Title"].Text = gameLockMessage.Replace("\\n", "\n");
			Root["BtnOk"].Clicked = () => {
				Environment.OpenBrowser(updateGameURL);
			};
			// Keeps sync coroutines that wait on CanShowPopups from opening dialogs over the
			// alert.
			RemoteStorage.CanShowPopups = false;
		}

		static string GetServerFolder()
		{
			return RemoteStorage.AssetServerUrl + "daily/force_updating/Android";
		}

		public static void Check()
		{
			if (IsCheckInProgress()) {
				return;
			}
			CheckLocalLock();
			// The local lock is applied before the network answer arrives, so a locked game stays
			// locked without a connection.
			checkTask = Toolbox.ContinueWithStandard(CheckServerVersionAsync(), (t) => {
				checkTask = null;
			});
		}

		public static bool IsCheckInProgress()
		{
			return checkTask != null;
		}

		public static bool IsGameLocked()
		{
			return gameLockMessage != null;
		}

		static string GetLockFilePath()
		{
			return Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Cache), "force_update.txt");
		}

		static void CheckLocalLock()
		{
			if (!File.Exists(GetLockFilePath())) {
				return;
			}
			var gameVersionStr = The.Application.GetVersion();
			var gameVersion = Toolbox.TryParseVersion(gameVersionStr);
			if (gameVersion == null) {
				Logger.Write("Error: Can't parse local game version ({0})", gameVersionStr);
				return;
			}
			System.Collections.Generic.List<string> lines;
			using (var stream = new FileStream(GetLockFilePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				lines = Toolbox.ReadStrings(stream);
			}
			// Any exception, such as a file with fewer than three lines, counts as an invalid
			// format. The lock is then cleared and the file deleted.
			try {
				var requiredGameVersionStr = lines[0];
				var requiredGameVersion = Toolbox.TryParseVersion(requiredGameVersionStr);
				// The lock is lifted once the required version is no longer greater than the
				// installed one.
				if (!Toolbox.IsSecondVersionGreaterThanFirst(gameVersion, requiredGameVersion)) {
					Logger.Write("Game is updated, removing local lock");
					File.Delete(GetLockFilePath());
				} else {
					gameLockMessage = lines[1];
					updateGameURL = lines[2];
					Logger.Write("Game is locked. Update to version {0} is required (current version is {1}).",
							requiredGameVersionStr, gameVersionStr);
				}
			} catch (System.Exception) {
				gameLockMessage = null;
				updateGameURL = null;
				Logger.Write("Invalid local lock file format, deleting");
				File.Delete(GetLockFilePath());
			}
		}

		public static async System.Threading.Tasks.Task CheckServerVersionAsync()
		{
			Logger.Write("Checking latest game version");
			if (!Toolbox.IsNetworkAvailable()) {
				Logger.Write("Error: Can't download game version file (network connection is not available).");
				return;
			}
			var result = await The.HttpClient.GetStringAsync(GetServerFolder() + "/version.txt");
			if (result.Value == null) {
				Logger.Write("Error: Can't download game version file.");
				return;
			}
			string latestVersion;
			using (var sr = new StringReader(result.Value)) {
				latestVersion = sr.ReadLine();
			}
			var latestGameVersion = Toolbox.TryParseVersion(latestVersion);
			if (latestGameVersion == null) {
				Logger.Write(string.Format("Error: Can't parse latest game version ({0})", latestVersion));
				return;
			}
			var gameVersionStr = The.Application.GetVersion();
			var gameVersion = Toolbox.TryParseVersion(gameVersionStr);
			if (gameVersion == null) {
				Logger.Write("Error: Can't parse local game version ({0})", gameVersionStr);
				return;
			}
			// Being up to date clears any lock held in memory or on disk.
			if (!Toolbox.IsSecondVersionGreaterThanFirst(gameVersion, latestGameVersion)) {
				gameLockMessage = null;
				updateGameURL = null;
				Logger.Write("Game is up to date.");
				File.Delete(GetLockFilePath());
				return;
			}
			Logger.Write("Game must be updated to {0} (current version is {1})", latestVersion, gameVersionStr);
			var resultMessage = await The.HttpClient.GetStringAsync(GetServerFolder() + "/message.txt");
			if (resultMessage.Value == null) {
				Logger.Write("Error: Can't download update message file.");
				return;
			}
			using (var sr = new StringReader(resultMessage.Value)) {
				var msg = sr.ReadLine();
				var url = sr.ReadLine();
				// The message file must give a message on its first line and a URL on its second.
				// If either is blank, the stored values are left unchanged.
				if (string.IsNullOrWhiteSpace(msg) || string.IsNullOrWhiteSpace(url)) {
					Logger.Write("UpdateForcer. Error: Update message file has invalid format. First line must contain a message, second line must contain an URL");
				} else {
					gameLockMessage = msg;
					updateGameURL = url;
				}
			}
			// Writes the lines in the order CheckLocalLock reads them: version, then message, then
			// URL.
			using (var stream = new FileStream(GetLockFilePath(), FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
				using (var sw = new StreamWriter(stream)) {
					sw.WriteLine(latestVersion);
					sw.WriteLine(gameLockMessage);
					sw.WriteLine(updateGameURL);
				}
			}
		}
	}
}
