/*
 * Resolves and opens game config and level files from three sources in priority order: files
 * downloaded from the asset server, a writable local directory, and the app bundle. Downloaded
 * files carry an HMAC-MD5 header that is checked on every read. CheckUpdatesAndReload throttles a
 * background task that compares the server Version.txt with the current one and downloads the
 * archive into a temporary folder. It then moves that folder over the downloaded one and raises
 * the dirty flag. ReloadConfigsIfNecessary consumes that flag to reload The.Config and invalidate
 * CityConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Lime;
using System.Collections;
using Exception = System.Exception;

namespace Match
{
	public static class CfgManager
	{
		/// <summary>
		/// Minimum time between two update checks started by CheckUpdatesAndReload.
		/// </summary>
		private static readonly TimeSpan checkUpdatesInterval = TimeSpan.FromMinutes(5);
		private const string VersionFile = "Version.txt";
		private const string ArchiveFile = "Levels.zip";

		/// <summary>
		/// Relative defaults in use until SetConfigsDirectories changes them;
		/// ResetConfigsDirectories restores them.
		/// </summary>
		private const string DefaultDictionaryDir = "../../../Data/";
		private const string DefaultConfigsDir = "../../../Data/Levels/";
		private const string DefaultLevelsDir = "../../../Data/Levels/Pool/";

		public static string LocalConfigsDir { get; private set; } = DefaultConfigsDir;
		public static string LocalLevelsDir { get; private set; } = DefaultLevelsDir;

		/// <summary>
		/// The path includes the app version, so each app version reads only the configs downloaded
		/// under its own version folder.
		/// </summary>
		private static string DownloadedConfigsDir { get { return Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Library), $"Levels/{The.Application.GetVersion()}/"); } }
		private static string InternalConfigsDir { get { return $"Levels/"; } }
		private static string DownloadedLevelsDir { get { return Path.Combine(DownloadedConfigsDir, "Pool/"); } }
		private static string InternalLevelsDir { get { return Path.Combine(InternalConfigsDir, "Pool/"); } }
		public static string GitPoolDir { get { return $"Data/Levels/Pool/"; } }
		public static string ThumbnailsDir { get { return Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Cache), $"Thumbnails/"); } }
		private static string TempConfigsDir { get { return Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Cache), "Levels_tmp/"); } }
		private static string ServerUrl { get { return RemoteStorage.AssetServerUrl + $"daily/"; } }

		/// <summary>
		/// Starts at DateTime's default, so the first CheckUpdatesAndReload call is not held back
		/// by the interval.
		/// </summary>
		private static DateTime checkStartedAt;
		/// <summary>
		/// Non-null while an update coroutine runs; its finally block clears it, so a failed check
		/// does not block later ones.
		/// </summary>
		private static Lime.Task checkUpdatesTask;
		/// <summary>
		/// Written by the update coroutine and cleared by ReloadConfigsIfNecessary; it is the only
		/// hand-off between the two.
		/// </summary>
		private static volatile bool dirty;

		/// <summary>
		/// Drops downloaded configs whose version is not higher than the bundle's. For example, a
		/// download at 12 against a bundle at 12 or 13 is deleted, while one at 14 is kept. An
		/// unparsable downloaded version reads as -1 and is deleted as well.
		/// </summary>
		static CfgManager()
		{
			int downloadedVer;
			if (TryReadDownloadedVersion(out downloadedVer)) {
				int internalVer = 0;
				using (var stream = AssetBundle.Current.OpenFile(InternalConfigsDir + VersionFile)) {
					internalVer = ReadInteger(stream);
				}
				if (downloadedVer <= internalVer) {
					Directory.Delete(DownloadedConfigsDir, true);
					Logger.Write($"Deleted downloaded config files (ver {downloadedVer}) because bundle has newer ones (ver {internalVer})");
				}
			}
		}

		/// <summary>
		/// Invalidates CityConfig so derived data is rebuilt from the new paths; The.Config is not
		/// reloaded here.
		/// </summary>
		public static void SetConfigsDirectories(string configsDirectory, string levelsDirectory)
		{
			LocalConfigsDir = configsDirectory;
			LocalLevelsDir = levelsDirectory;
			CityConfig.Invalidate();
		}

		public static void ResetConfigsDirectories()
		{
			LocalConfigsDir = DefaultConfigsDir;
			LocalLevelsDir = DefaultLevelsDir;
			CityConfig.Invalidate();
		}

		private static void ReloadConfigs()
		{
			The.Config.Reload();
			CityConfig.Invalidate();
		}

		public static void ReloadConfigsIfNecessary()
		{
			if (dirty) {
				ReloadConfigs();
				dirty = false;
			}
		}

		public static string GetLocalConfigPath(string fileName)
		{
			return Path.Combine(LocalConfigsDir, fileName);
		}

		public static string GetLocalLevelPath(string fileName)
		{
			return Path.Combine(LocalLevelsDir, fileName);
		}

		/// <summary>
		/// Collects versioned variants of a config from the downloaded folder plus the base name
		/// itself. A downloaded file qualifies when it is named base.version.ext and
		/// IsSecondVersionGreaterThanFirst does not report its version as above the app version.
		/// For base Balance.json, the file Balance.1.4.json gives start 8 and length 16 - 5 - 8 =
		/// 3, so "1.4" is parsed. Only names are returned; the base name is added if it exists in
		/// any source.
		/// </summary>
		public static List<string> GetConfigFileNames(string baseFileName, bool onlyLocal = false)
		{
			List<string> matchingFiles = new List<string>();

			if (!onlyLocal) {
				string dir = DownloadedConfigsDir;
				string configNameBase = Path.GetFileNameWithoutExtension(baseFileName);
				string configExt = Path.GetExtension(baseFileName);

				int[] currentVer = Toolbox.TryParseVersion(The.Application.GetVersion());
				if (currentVer != null && Directory.Exists(dir)) {
					string[] downloadedFiles = Directory.GetFiles(dir);
					foreach (var downloadedFile in downloadedFiles) {
						string downloadedFileName = Path.GetFileName(downloadedFile);
						if (downloadedFileName.StartsWith(configNameBase) && Path.GetExtension(downloadedFileName) == configExt) {
							if (downloadedFileName.Length > configNameBase.Length && downloadedFileName[configNameBase.Length] == '.') {
								int start = configNameBase.Length + 1;
								int length = downloadedFileName.Length - configExt.Length - start;
								if (length > 0) {
									int[] ver = Toolbox.TryParseVersion(downloadedFileName.Substring(start, length));
									if (ver != null && !Toolbox.IsSecondVersionGreaterThanFirst(currentVer, ver)) {
										matchingFiles.Add(downloadedFileName);
									}
								}
							}
						}
					}
				}
			}
			if (ConfigFileExists(baseFileName, onlyLocal))
				matchingFiles.Add(baseFileName);

			// Sorts by name without extension, so the plain base name comes before its longer
			// versioned variants.
			matchingFiles.Sort((x, y) => {
				var xWithoutExt = Path.GetFileNameWithoutExtension(x);
				var yWithoutExt = Path.GetFileNameWithoutExtension(y);
				return xWithoutExt.CompareTo(yWithoutExt);
			});
			return matchingFiles;
		}

		public static bool ConfigFileExists(string fileName, bool onlyLocal = false)
		{
			return ManagedFileExists(DownloadedConfigsDir, LocalConfigsDir, InternalConfigsDir, fileName, onlyLocal);
		}

		public static bool LevelFileExists(string fileName, bool onlyLocal = false)
		{
			return ManagedFileExists(DownloadedLevelsDir, LocalLevelsDir, InternalLevelsDir, fileName, onlyLocal);
		}

		/// <summary>
		/// Checks the same sources as the open methods; onlyLocal skips only the downloaded folder,
		/// and the bundle is still consulted.
		/// </summary>
		private static bool ManagedFileExists(string downloadDir, string localDir, string internalDir, string fileName, bool onlyLocal)
		{
			return (!onlyLocal && File.Exists(Path.Combine(downloadDir, fileName))) || File.Exists(Path.Combine(localDir, fileName)) || AssetBundle.Current.FileExists(Path.Combine(internalDir, fileName));
		}

		public static Stream OpenDictionaryFileRead(string fileName, bool onlyLocal = false)
		{
			// Dictionaries come from the downloaded configs folder, the relative data folder, or
			// the bundle root; the bundle lookup uses the localized opener.
			return OpenReadManagedFile(DownloadedConfigsDir, DefaultDictionaryDir, "", fileName, onlyLocal, true);
		}

		public static Stream OpenConfigFileRead(string fileName, bool onlyLocal = false)
		{
			return OpenReadManagedFile(DownloadedConfigsDir, LocalConfigsDir, InternalConfigsDir, fileName, onlyLocal);
		}

		public static Stream OpenConfigFileWrite(string fileName)
		{
			return OpenWriteManagedFile(LocalConfigsDir, fileName);
		}

		public static Stream OpenLevelFileRead(string fileName, bool onlyLocal = false)
		{
			return OpenReadManagedFile(DownloadedLevelsDir, LocalLevelsDir, InternalLevelsDir, fileName, onlyLocal);
		}

		public static Stream OpenLevelFileWrite(string fileName)
		{
			return OpenWriteManagedFile(LocalLevelsDir, fileName);
		}

		/// <summary>
		/// File.Delete does not throw for a missing file, so that case also returns true; any other
		/// failure returns false.
		/// </summary>
		public static bool RemoveLevelFile(string fileName)
		{
			try {
				File.Delete(Path.Combine(LocalLevelsDir, fileName));
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Precedence is a downloaded file that passes its hash check, then the local directory,
		/// then the bundle. A downloaded file that fails its check is skipped here without deleting
		/// anything. The caller owns and disposes the returned stream.
		/// </summary>
		private static Stream OpenReadManagedFile(string downloadDir, string localDir, string internalDir, string fileName, bool onlyLocal, bool localized = false)
		{
			if (!onlyLocal) {
				var downloadedFile = OpenReadDownloadedFile(downloadDir, fileName);
				if (downloadedFile != null) {
					return downloadedFile;
				}
			}
			string localPath = Path.Combine(localDir, fileName);
			if (!File.Exists(localPath)) {
				return localized ? AssetBundle.Current.OpenFileLocalized(Path.Combine(internalDir, fileName)) :
					AssetBundle.Current.OpenFile(Path.Combine(internalDir, fileName));
			}
			return File.Open(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		private static Stream OpenWriteManagedFile(string localDir, string fileName)
		{
			// FileMode.Create truncates an existing file or creates a new one; the directory must
			// already exist.
			return File.Open(Path.Combine(localDir, fileName), FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
		}

		private static string GetServerConfigFilePath(string fileName)
		{
			string platform = "Android";
			// Builds ServerUrl/Android/<app version>/<fileName>, joining the URL segments with
			// Path.Combine.
			return Path.Combine(ServerUrl, platform, The.Application.GetVersion(), fileName);
		}

		/// <summary>
		/// Reads through OpenDownloadedConfigFile, so a damaged Version.txt clears the download
		/// folder and yields false.
		/// </summary>
		private static bool TryReadDownloadedVersion(out int downloadedVersion)
		{
			using (Stream stream = OpenDownloadedConfigFile(VersionFile)) {
				if (stream != null) {
					downloadedVersion = ReadInteger(stream);
					return true;
				}
			}
			downloadedVersion = 0;
			return false;
		}

		/// <summary>
		/// Starts a check only when none is running and at least five minutes have passed since the
		/// last start. checkStartedAt is updated before the task runs, so a failing check still
		/// waits out the interval.
		/// </summary>
		public static void CheckUpdatesAndReload()
		{
			if (checkUpdatesTask == null) {
				var currentTime = TimeServer.GetTime();
				if (currentTime - checkStartedAt >= checkUpdatesInterval) {
					checkStartedAt = currentTime;
					checkUpdatesTask = The.World.LateTasks.Add(CheckUpdatesAndReloadTask);
				}
			}
		}

		public static void ReloadConditionalParameters()
		{
			// Queues The.Config.ReloadConditional as a late task, wrapped by Toolbox.ExecuteLocked
			// on the CfgManager type.
			The.World.LateTasks.Add(Toolbox.ExecuteLocked(typeof(CfgManager), The.Config.ReloadConditional));
		}

		private static IEnumerator<object> CheckUpdatesAndReloadTask()
		{
			try {
				var updateTask = CheckUpdatesAsync();
				yield return updateTask.YieldUntilCanceledOrCompleted();
				// Only a check that ran to completion and reported new files marks configs dirty;
				// cancellation, faults or a false result leave the flag alone.
				if (updateTask.Status == TaskStatus.RanToCompletion && updateTask.Result)
					dirty = true;
			} finally {
				checkUpdatesTask = null;
			}
		}

		private static async Task<bool> CheckUpdatesAsync()
		{
			Logger.Write("Checking for config files updates");

			string serverVersionFilePath = GetServerConfigFilePath(VersionFile);
			var versionFile = await The.HttpClient.GetStringAsync(serverVersionFilePath);
			if (versionFile.Value == null)
				return false;

			int latestVersion = 0;
			using (StringReader strReader = new StringReader(versionFile.Value)) {
				// Only the first line is parsed; a failed parse leaves 0, which the next check
				// rejects.
				int.TryParse(strReader.ReadLine(), out latestVersion);
			}

			if (latestVersion <= 0) {
				Logger.Write("Invalid server config version");
				return false;
			}

			// Reads the version from the highest-priority source. An unparsable value gives -1 and
			// is only logged, so any valid server version then triggers a download.
			int currentVersion = GetCurrentVersion();
			if (currentVersion < 0) {
				Logger.Write("Invalid local config version");
			}

			if (latestVersion <= currentVersion) {
				if (latestVersion == currentVersion)
					Logger.Write($"Config files are up to date (ver {currentVersion})");
				else
					Logger.Write($"Local config files (ver {currentVersion}) are newer than server's ones (ver {latestVersion})");
				return false;
			}

			// A leftover temp folder is removed and recreated empty before extraction.
			if (Directory.Exists(TempConfigsDir)) {
				Directory.Delete(TempConfigsDir, true);
				await System.Threading.Tasks.Task.Delay(2000);
			}
			Directory.CreateDirectory(TempConfigsDir);

			// The old download folder is replaced only after the whole archive has extracted into
			// the temp folder, so a failed download leaves the current configs in place.
			if (await DownloadAndExtractConfigToTempAsync()) {
				if (Directory.Exists(DownloadedConfigsDir)) {
					Directory.Delete(DownloadedConfigsDir, true);//at this point either versions in the archive are newer than current or all configs were damaged; in the latter case we have to remove damaged files
					await System.Threading.Tasks.Task.Delay(2000);
				}
				// Directory.Move needs the parent folder to exist before the move.
				var downloadedParentDir = Path.Combine(DownloadedConfigsDir, "..");
				if (!Directory.Exists(downloadedParentDir)) {
					Directory.CreateDirectory(downloadedParentDir);
				}
				Directory.Move(TempConfigsDir, DownloadedConfigsDir);
				Toolbox.SetSkipBackupAttribute(DownloadedConfigsDir, true);
				Logger.Write($"Config files updated to version {latestVersion}");
				return true;
			} else {
				Logger.Write($"Failed to update config files");
				Directory.Delete(TempConfigsDir, true);
				return false;
			}
		}

		private static async Task<bool> DownloadAndExtractConfigToTempAsync()
		{
			Logger.Write($"Config Manager. Downloading config archive: {ArchiveFile}");
			var configArchiveFile = GetServerConfigFilePath(ArchiveFile);
			var archiveStream = await The.HttpClient.GetStreamCopyAsync(configArchiveFile);
			// A null result means the download failed; extraction then runs on a thread-pool task,
			// and any exception it throws is logged and turned into false.
			if (archiveStream == null)
				return false;
			using (archiveStream.Value) {
				try {
					return await System.Threading.Tasks.Task.Run(() => ExtractConfig(archiveStream.Value));
				} catch (Exception e) {
					Logger.Write($"Config Manager. Error extracting downloaded zip file: " + e.Message);
					return false;
				}
			}
		}

		/// <summary>
		/// Walks the central directory. Any entry resolving outside the temp folder, or any file
		/// failing to extract, aborts with false and leaves earlier output for the caller to
		/// delete. Entries ending in '/' become folders; files are buffered in memory and written
		/// with their signature header.
		/// </summary>
		private static bool ExtractConfig(Stream zipStream)
		{
			using (ZipStorer zip = ZipStorer.Open(zipStream, FileAccess.Read)) {
				var dir = zip.ReadCentralDir();
				foreach (ZipStorer.ZipFileEntry fileEntry in dir) {
					if (!IsInsideTempConfigsDir(fileEntry.FilenameInZip)) {
						Logger.Write($"Config Manager. Invalid entry path in config archive: {fileEntry.FilenameInZip}");
						return false;
					}
					if (fileEntry.FilenameInZip.EndsWith("/")) {
						Directory.CreateDirectory(TempConfigsDir + fileEntry.FilenameInZip);
					} else {
						var extractedFileContents = new MemoryStream();
						if (!zip.ExtractFile(fileEntry, extractedFileContents))
							return false;

						extractedFileContents.Seek(0, SeekOrigin.Begin);

						string fileName = Path.GetFileName(fileEntry.FilenameInZip);
						string relativeToTempConfigsDirPath = Path.GetDirectoryName(fileEntry.FilenameInZip);

						SaveDownloadedConfigToTempDir(extractedFileContents, fileName, relativeToTempConfigsDirPath);
					}
				}
				Logger.Write($"Extracted {dir.Count} files from config archive");
			}
			return true;
		}

		private static bool IsInsideTempConfigsDir(string relativePath)
		{
			// GetFullPath resolves ".." segments, so an entry such as "../x.txt" lands above the
			// base and fails the ordinal prefix test.
			string baseDir = Path.GetFullPath(TempConfigsDir);
			string fullPath = Path.GetFullPath(Path.Combine(baseDir, relativePath));
			return fullPath.StartsWith(baseDir, StringComparison.Ordinal);
		}

		/// <summary>
		/// get HMAC key which is used for a signature of downloaded files
		/// </summary>
		private static byte[] GetFileHMACKey(string fileName)
		{
			byte[] key = new byte[] {
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00
				};
			// Copies the ASCII bytes of the file name over the start of the 64-byte buffer,
			// truncating longer names, so each file name yields its own key.
			var bytes = Encoding.ASCII.GetBytes(fileName);
			for (int i = 0; i < bytes.Length && i < key.Length; ++i) {
				key[i] = bytes[i];
			}
			return key;
		}

		private static void SaveDownloadedConfigToTempDir(MemoryStream contents, string fileName)
		{
			SaveDownloadedConfigToTempDir(contents, fileName, string.Empty);
		}
		/// <summary>
		/// Writes the format that OpenReadDownloadedFile checks: the 16-byte HMAC-MD5 of the
		/// contents, then CR (13) and LF (10), then the contents. The target subfolder must already
		/// exist.
		/// </summary>
		private static void SaveDownloadedConfigToTempDir(MemoryStream contents, string fileName, string relativeToTempConfigsDirPath)
		{
			using (HMACMD5 md5 = new HMACMD5(GetFileHMACKey(fileName))) {
				contents.Seek(0, SeekOrigin.Begin);
				var hash = md5.ComputeHash(contents);
				using (FileStream fs = new FileStream(Path.Combine(Path.Combine(TempConfigsDir, relativeToTempConfigsDirPath), fileName), FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
					fs.Write(hash, 0, hash.Length);
					fs.WriteByte(13);
					fs.WriteByte(10);
					contents.WriteTo(fs);
				}
			}
		}

		/// <summary>
		/// Unlike OpenReadManagedFile, a null result here deletes the whole downloaded folder when
		/// it exists; null also covers a file that is simply absent.
		/// </summary>
		private static Stream OpenDownloadedConfigFile(string fileName)
		{
			var result = OpenReadDownloadedFile(DownloadedConfigsDir, fileName);
			if (result == null && Directory.Exists(DownloadedConfigsDir)) {
				Lime.Logger.Write($"Downloaded config file {fileName} has failed hash check");
				Directory.Delete(DownloadedConfigsDir, true); // some files can be dmged (throw away everything)
			}
			return result;
		}

		/// <summary>
		/// Returns an open stream positioned just past the header, or null. The first 18 bytes must
		/// be the 16-byte MAC followed by CR LF. The rest is hashed from that position, then the
		/// stream is sought back so the caller reads only the payload. Read errors dispose the
		/// stream and rethrow.
		/// </summary>
		private static Stream OpenReadDownloadedFile(string downloadDir, string fileName)
		{
			string path = Path.Combine(downloadDir, fileName);
			if (File.Exists(path)) {
				using (HMACMD5 md5 = new HMACMD5(GetFileHMACKey(fileName))) {
					Stream result = null;
					try {
						result = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
						var hashBytes = new byte[(md5.HashSize / 8) + 2]; // check for file signature integrity
						if (result.Read(hashBytes, 0, hashBytes.Length) == hashBytes.Length && hashBytes[hashBytes.Length - 2] == 13 && hashBytes[hashBytes.Length - 1] == 10) {
							Array.Resize(ref hashBytes, hashBytes.Length - 2);
							long pos = result.Position;
							var hash = md5.ComputeHash(result);
							result.Seek(pos, SeekOrigin.Begin);
							if (hashBytes.AreByteArraysEqual(hash)) {
								return result;
							}
						}
					} catch {
						result?.Dispose();
						throw;
					}
					// Reached on a short header, a missing CR LF or a hash mismatch.
					result?.Dispose(); // file damage detected
				}
			}
			return null;
		}

		public static int GetCurrentVersion()
		{
			// Follows the same source precedence as OpenConfigFileRead and returns -1 when the
			// version text cannot be parsed.
			using (var stream = OpenConfigFileRead(VersionFile)) {
				return ReadInteger(stream);
			}
		}

		private static int ReadInteger(Stream stream)
		{
			try {
				// Parses only the first line; the StreamReader is not disposed, so closing the
				// stream stays with the caller. Any exception, including one from a null stream or
				// a null line, is logged and gives -1.
				return int.Parse(new StreamReader(stream).ReadLine());
			} catch (Exception ex) {
				Logger.Write("Error parsing config version: {0}", ex.Message);
			}
			return -1;
		}
	}
}
