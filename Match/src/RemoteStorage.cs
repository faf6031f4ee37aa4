/*
 * Keeps the player's game progress in step with a server copy. Progress travels as Base64 text of
 * a deflate-compressed Yuzu serialization. Downloads fill a caller-owned
 * GameProgressDownloadResult, because coroutines cannot return values. The sync coroutines then
 * compare stored checksums with fresh ones to decide whether to keep local data, take the server
 * copy, upload, or ask the player through SaveConflictDialog. Shared static state includes
 * SyncError, CanShowPopups and the last upload time. That time is also persisted in a cache file,
 * so it can throttle downloads to one per three minutes across restarts.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using Lime;
using Exception = System.Exception;
using SpaceRanger;

namespace Match
{
	public static class RemoteStorage
	{
		/// <summary>
		/// Account fields sent with each upload as the fb_id, username and email form values.
		/// </summary>
		public class UserInfo
		{
			public string facebookId;
			public string userName;
			public string email;
		};

		/// <summary>
		/// DownloadGameProgress fills this. CompressedData holds the raw response body only when
		/// Status is Ok, and NetworkErrorMessage only when Status is NetworkError.
		/// </summary>
		public class GameProgressDownloadResult
		{
			public enum StatusCode
			{
				Ok,
				NotExists,
				NetworkError
			};

			public string CompressedData;
			public StatusCode Status;
			public string NetworkErrorMessage;
		};
		
		/// <summary>
		/// Marker written into SyncError when new-user sync rejects server progress saved by a
		/// newer game version.
		/// </summary>
		public const string UnsupportedServerProgressVersion = "<UnsupportedServerProgressVersion>";

		// Need to adjust progress (i.e. get current time etc) only after this method has returned true,
		// because progress synchronization coroutines may take considerable amount of time before
		// popping up a dialog.
		public static bool CanShowPopups;

		/// <summary>
		/// Holds the last download error message or the version marker. Nothing in this class
		/// clears it.
		/// </summary>
		public static string SyncError;

		/// <summary>
		/// Recomputed on every access from the current execution environment.
		/// </summary>
		public static string ServerUrl { get { return GetServerUrl(); } }
		public static string AssetServerUrl { get { return GetAssetServerUrl(); } }

		/// <summary>
		/// Null means the cache file has not been read yet. MinValue means no upload is known,
		/// which lets the next download check pass.
		/// </summary>
		static DateTime? LastTimeProgressUploaded;
		
		/// <summary>
		/// Appends a QA path or a Stage path to Globals.GameServer, and a third path for any other
		/// environment.
		/// </summary>
		public static string GetServerUrl()
		{
			if (Toolbox.GetExecutionEnvironment() == ExecutionEnvironment.QA) {
				return Globals.GameServer + "/qa/php331";
			}
			if (Toolbox.GetExecutionEnvironment() == ExecutionEnvironment.Stage) {
				return Globals.GameServer + "/stage/php33";
			}
			return Globals.GameServer + "/php33";
		}

		/// <summary>
		/// Same environment switch as GetServerUrl, with an assets folder appended.
		/// </summary>
		private static string GetAssetServerUrl()
		{
			if (Toolbox.GetExecutionEnvironment() == ExecutionEnvironment.QA) {
				return Globals.GameServer + "/qa/php331/assets/";
			}
			if (Toolbox.GetExecutionEnvironment() == ExecutionEnvironment.Stage) {
				return Globals.GameServer + "/stage/php33/assets/";
			}
			return Globals.GameServer + "/php33/assets/";
		}

		/// <summary>
		/// Check 3 minutes wait time in between download requests
		/// We only want to overwrite local progress every 3 minutes
		/// </summary>
		static bool CanDownloadProgress()
		{
			// Reads the cache file only on the first call. A missing file, or text that fails to
			// parse, leaves MinValue in place.
			if (LastTimeProgressUploaded == null) {
				LastTimeProgressUploaded = DateTime.MinValue;
				
				string path = Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Cache), "UploadProgressTimeStamp");
				if (System.IO.File.Exists(path)) {
					using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Open)) {
						using (var reader = new StreamReader(stream)) {
							long ticks;
							// The range check keeps the DateTime constructor from throwing on
							// out-of-range tick values.
							if (long.TryParse(reader.ReadLine(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks) &&
									ticks >= DateTime.MinValue.Ticks && ticks <= DateTime.MaxValue.Ticks) {
								LastTimeProgressUploaded = new DateTime(ticks);
							}
						}
					}
				}
			}

			// An upload 2 minutes ago gives 2 and returns false, while 4 minutes gives 4 and
			// returns true. If the clock moved backwards, diff is negative and downloads stay
			// blocked.
			var diff = (DateTime.Now - LastTimeProgressUploaded.Value).TotalMinutes;

			return diff > 3;
		}

		/// <summary>
		/// Used by new-user sync so its download always proceeds. Deleting the file stops the lazy
		/// load from restoring the old time after a restart.
		/// </summary>
		static void ClearDownloadProgressTimer()
		{
			LastTimeProgressUploaded = DateTime.MinValue;			
			string path = Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Cache), "UploadProgressTimeStamp");
			if (System.IO.File.Exists(path)) {
				//If we need to reset this - the file is no longer needed.
				System.IO.File.Delete(path);
			}
		}

		/// <summary>
		/// Writes the ticks as invariant-culture digits, the format CanDownloadProgress parses
		/// back. FileMode.Create truncates any earlier value.
		/// </summary>
		static void SetDownloadProgressTimer()
		{
			LastTimeProgressUploaded = DateTime.Now;
			string path = Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Cache), "UploadProgressTimeStamp");
			
			// Serialize the last upload time to the file.
			using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Create)) {
				using (var writer = new StreamWriter(stream)) {
					writer.Write(LastTimeProgressUploaded.Value.Ticks.ToString(CultureInfo.InvariantCulture));
				}
			}
		}

		private static void NotifyAboutProgressLoaded(bool manual, bool localPreserved)
		{
			The.SocialManager.NotifyAboutProgressLoaded(manual, localPreserved);
		}

		/// <summary>
		/// Loads the progress for a newly signed-in user, handling each download status separately.
		/// Every path ends in NotifyAboutProgressLoaded. progressLost switches the fallback action
		/// to CopyCurrent, so the current progress is carried over rather than replaced.
		/// </summary>
		public static IEnumerator<object> SyncGameProgressForNewUser(string userId, UserInfo info, bool progressLost)
		{
			ClearDownloadProgressTimer();
			
			var result = new GameProgressDownloadResult();
			yield return DownloadGameProgressByUserId(userId, result);
			switch (result.Status)
			{
				case GameProgressDownloadResult.StatusCode.NetworkError:
					GameProgress cachedProgress;
					// On a network error, the player is asked only if the device has a cached
					// profile for this user that differs from the current progress by checksum.
					if (The.ApplicationData.ProfilesDB.TryGetValue(userId, out cachedProgress) &&
							cachedProgress.CalcCheckSum() != The.Progress.CalcCheckSum()) {
						var dialog = new SaveConflictDialog(The.Progress, cachedProgress);
						// The dialog's Server side shows the cached copy here, so both buttons are
						// relabelled. Choosing Remote means choosing the cached profile.
						dialog.Root["Server"]["ButonText"].Text = "[]Saved".Localize();
						dialog.Root["Device"]["ButonText"].Text = "[]Current".Localize();
						dialog.Root["Title"].Text = "[]The saved game on this device is different from current progress.".Localize();
						yield return dialog.Run();
						if (dialog.Choice == SaveConflictDialog.PlayerChoice.Remote) {
							yield return The.ApplicationData.SwitchProgressSafe(userId, NewProgressAction.MakeFresh);
						} else {
							yield return Toolbox.ExecuteLocked(The.ApplicationData, () => {
								The.ApplicationData.ProfilesDB.Remove(userId);
								The.ApplicationData.SwitchProgress(userId, NewProgressAction.CopyCurrent);
							});
						}
						yield return ShowEnterAgeDialogIfRequired();
					} else {
						yield return The.ApplicationData.SwitchProgressSafe(userId,
								progressLost ? NewProgressAction.CopyCurrent : NewProgressAction.MakeFresh);
					}
					// Set after the dialog, so the network error is still reported whichever copy
					// the player kept.
					SyncError = result.NetworkErrorMessage;
					NotifyAboutProgressLoaded(true, progressLost);
					break;

				case GameProgressDownloadResult.StatusCode.NotExists:
					yield return The.ApplicationData.SwitchProgressSafe(userId,
							progressLost ? NewProgressAction.CopyCurrent : NewProgressAction.MakeFresh);
					NotifyAboutProgressLoaded(true, progressLost);
					// The server has nothing for this user, so the chosen local progress is
					// uploaded to create the copy.
					yield return UploadAndUpdateServerProgress(userId, info);
					break;

				case GameProgressDownloadResult.StatusCode.Ok:
					GameProgress downloadedProgress;
					// An undecodable server copy is ignored and overwritten by the upload below.
					if (!TryDecompressGameProgress(result.CompressedData, out downloadedProgress)) {
						yield return The.ApplicationData.SwitchProgressSafe(userId,
								progressLost ? NewProgressAction.CopyCurrent : NewProgressAction.UseExisting);
						NotifyAboutProgressLoaded(true, progressLost);
						yield return UploadAndUpdateServerProgress(userId, info);
						break;
					}
					if (!VerifyDownloadedProgressVersion(downloadedProgress)) {
						yield return The.ApplicationData.SwitchProgressSafe(userId,
								progressLost ? NewProgressAction.CopyCurrent : NewProgressAction.UseExisting);
						SyncError = RemoteStorage.UnsupportedServerProgressVersion;
						NotifyAboutProgressLoaded(true, progressLost);
						// Leaves without uploading, saving or showing the age dialog, so the newer
						// server copy stays untouched.
						yield break;
					}
					var profileChanged = false;
					GameProgress localProgress;
					if (!The.ApplicationData.ProfilesDB.TryGetValue(userId, out localProgress)) {
						// Falls back to the current progress when the device has no cached profile
						// for this user.
						localProgress = The.Progress;
					}
					var saveChooser = new SaveConflictDialog(localProgress, downloadedProgress);
					yield return saveChooser.Run();
					var playerChoice = saveChooser.Choice;
					if (playerChoice == SaveConflictDialog.PlayerChoice.Local) {
						if (localProgress != The.Progress) {
							The.ApplicationData.SwitchProgress(userId, NewProgressAction.MakeFresh);
							profileChanged = true;
						}
						yield return Toolbox.ExecuteLocked(The.ApplicationData, () => {
							The.ApplicationData.ProgressOwner = userId;
						});
						yield return UploadAndUpdateServerProgress(userId, info);
					} else {
						// we may have "unmirrored" our data and updated the remote copy
						// we now want to load the fresh remote data
						yield return Toolbox.ExecuteLocked(The.ApplicationData, () => {
							var city = The.Progress.GetCurrentCity();
							var localProgressData = city.Data(The.Progress);
							var sessionProgressData = city.Data(downloadedProgress);

							// Even when Remote is chosen, the current progress is kept if the
							// current city is City.AndysRoom and both copies have under 2 levels
							// there, with local having more. For example, local 1 and remote 0
							// keeps the current progress.
							if (playerChoice == SaveConflictDialog.PlayerChoice.Remote
								&& city == City.AndysRoom
								&& localProgressData.Levels.Count < 2
								&& sessionProgressData.Levels.Count < 2
								&& (localProgressData.Levels.Count > sessionProgressData.Levels.Count)) {
								The.ApplicationData.ProfilesDB.Remove(userId);
								The.ApplicationData.SwitchProgress(userId, NewProgressAction.CopyCurrent);
							} else {
								The.ApplicationData.SwitchProgress(userId, NewProgressAction.MakeFresh);
								profileChanged = true;
								// The server checksum is taken before Upgrade, so it matches what
								// the server returns next time. The local checksum is taken after
								// Upgrade, so later comparisons flag only player changes.
								The.ApplicationData.GetProgressExtraData().ServerProgressCheckSum = downloadedProgress.CalcCheckSum();

								The.ApplicationData.Progress = downloadedProgress;
								The.ApplicationData.Progress.Upgrade(The.ApplicationData.ProgressOwner);
								The.ApplicationData.GetProgressExtraData().LocalProgressCheckSum = The.ApplicationData.Progress.CalcCheckSum();
							}
						});
					}
					Logger.Write("Loaded progress from server for user {0}", userId);
					yield return ShowEnterAgeDialogIfRequired();
					The.ApplicationData.Save();
					// The second argument is true only when no profile switch happened.
					NotifyAboutProgressLoaded(true, !profileChanged);
					break;
			}
		}

		private static IEnumerator<object> ShowEnterAgeDialogIfRequired()
		{
			// Waits frame by frame until the age dialog reports closed. It returns at once for
			// players who are not underage.
			if (!The.Progress.IsUnderage())
				yield break;
			var enterAgeDialog = new EnterAgeDialog();
			while (!enterAgeDialog.IsClosed)
				yield return null;
		}
		
		/// <summary>
		/// Within three minutes of the last successful upload it only uploads, and only when the
		/// checksum shows local changes. Otherwise it downloads and merges. A network error is
		/// dropped here because DownloadGameProgress has already set SyncError.
		/// </summary>
		public static IEnumerator<object> SyncGameProgress(string userId, UserInfo info)
		{
			if (!CanDownloadProgress()) {
				if (The.ApplicationData.GetProgressExtraData().LocalProgressCheckSum != The.Progress.CalcCheckSum()) {
					yield return UploadAndUpdateServerProgress(userId, info);
				}
			} else {
				var result = new GameProgressDownloadResult();
				yield return DownloadGameProgressByUserId(userId, result);
				switch (result.Status) {
				case GameProgressDownloadResult.StatusCode.NotExists:
					yield return UploadAndUpdateServerProgress(userId, info);
					break;

				case GameProgressDownloadResult.StatusCode.Ok:
					yield return SyncGameProgressHelper(userId, info, result.CompressedData);
					break;

				case GameProgressDownloadResult.StatusCode.NetworkError:
					break;
				}
			}
		}

		/// <summary>
		/// Decides by comparing checksums with those stored at the last sync. If local is
		/// unchanged, the server copy is taken when it differs. If only local changed, local is
		/// uploaded. If both changed, a rule or the player picks.
		/// </summary>
		public static IEnumerator<object> SyncGameProgressHelper(string userId, UserInfo info, string compressedData)
		{
			GameProgress downloadedProgress;
			if (TryDecompressGameProgress(compressedData, out downloadedProgress)) {
				if (!VerifyDownloadedProgressVersion(downloadedProgress)) {
					// We have to wait until all network coroutines have finished.
					while (!CanShowPopups) {
						yield return null;
					}
					new Match.UnsupportedServerProgressVersion();
					yield break;
				}
				var localProgressChecksum = The.Progress.CalcCheckSum();
				var serverProgressChecksum = downloadedProgress.CalcCheckSum();

				var localProgressChanged = The.ApplicationData.GetProgressExtraData().LocalProgressCheckSum !=
						localProgressChecksum;
				var remoteProgressChanged = The.ApplicationData.GetProgressExtraData().ServerProgressCheckSum !=
						serverProgressChecksum;
				if (!localProgressChanged) {
					// Upgrading before the comparison means a server copy that matches local after
					// upgrade causes no reload.
					downloadedProgress.Upgrade(userId);
					if (localProgressChecksum != downloadedProgress.CalcCheckSum()) {
						yield return The.ApplicationData.SetProgressSafe(downloadedProgress);
						// Stores the pre-upgrade checksum, which is the form the server will send
						// back on the next download.
						The.ApplicationData.GetProgressExtraData().ServerProgressCheckSum = serverProgressChecksum;
						UpdateLocalProgressCheckSum();
						NotifyAboutProgressLoaded(false, false);
					}
				} else if (!remoteProgressChanged) {
					yield return UploadAndUpdateServerProgress(userId, info);
				} else {
					SaveConflictDialog.PlayerChoice playerChoice;
					// We have to wait until all network coroutines have finished.
					if (!TryChooseProfileAutomatically(out playerChoice, The.Progress, downloadedProgress)) {
						while (!CanShowPopups) {
							yield return null;
						}
						
						var saveChooser = new SaveConflictDialog(The.Progress, downloadedProgress);
						yield return saveChooser.Run();
						playerChoice = saveChooser.Choice;
					}
					if (playerChoice == SaveConflictDialog.PlayerChoice.Local) {
						yield return UploadAndUpdateServerProgress(userId, info);
					} else {
						yield return The.ApplicationData.SetProgressSafe(downloadedProgress);
						The.ApplicationData.GetProgressExtraData().ServerProgressCheckSum = serverProgressChecksum;
						UpdateLocalProgressCheckSum();
						NotifyAboutProgressLoaded(false, false);
					}
				}
			} else {
				Logger.Write("Warning: received corrupted profile");
				// Most likely progress saved on server is broken, fix it by this hack.
				yield return UploadAndUpdateServerProgress(userId, info);
			}
		}

		/// <summary>
		/// Returns true with a choice when a rule applies. Only one side empty picks the non-empty
		/// side. Otherwise, if local's version parses and the remote version does not parse or is
		/// lower, local wins when it has completed at least as many levels. Example: local newer
		/// with 10 levels against remote with 8 picks Local. Both empty falls through to the
		/// version rule.
		/// </summary>
		private static bool TryChooseProfileAutomatically(out SaveConflictDialog.PlayerChoice choice,
				GameProgress local, GameProgress remote)
		{
			choice = SaveConflictDialog.PlayerChoice.Local;
			if (local.IsEmpty() && !remote.IsEmpty()) {
				choice = SaveConflictDialog.PlayerChoice.Remote;
				Logger.Write("Automatically resolving profile conflict by choosing remote progress (local is empty)");
				return true;
			}
			if (!local.IsEmpty() && remote.IsEmpty()) {
				choice = SaveConflictDialog.PlayerChoice.Local;
				Logger.Write("Automatically resolving profile conflict by choosing local progress (remote is empty)");
				return true;
			}
			var localVersion = Toolbox.TryParseVersion(local.Version);
			var remoteVersion = Toolbox.TryParseVersion(remote.Version);
			if (localVersion != null) {
				if (remoteVersion == null || Toolbox.IsSecondVersionGreaterThanFirst(remoteVersion, localVersion)) {
					// Client version is newer or unknown, so default behavior may be incorrect.
					if (local.CalcTotalLevelsCompleted() >= remote.CalcTotalLevelsCompleted()) {
						// Always prefer local progress if it has at least as many levels completed.
						choice = SaveConflictDialog.PlayerChoice.Local;
						Logger.Write("Automatically resolving profile conflict by choosing local progress (checksum issue workaround)");
						return true;
					}
				}
			}
			return false;
		}

		private static bool VerifyDownloadedProgressVersion(GameProgress downloadedProgress)
		{
			// Compares against the fixed client version string "2". Either side failing to parse
			// skips the check.
			var clientVersion = Toolbox.TryParseVersion("2");
			var serverVersion = Toolbox.TryParseVersion(downloadedProgress.Version);
			// Not verifying when version is unknown.
			if (clientVersion == null || serverVersion == null) {
				return true;
			}
			// Rejects progress only when Toolbox reports the server version as greater than the
			// client one.
			if (Toolbox.IsSecondVersionGreaterThanFirst(clientVersion, serverVersion)) {
				Logger.Write("Sync failed: server progress was uploaded by a newer version of the game.");
				return false;
			}
			return true;
		}

		private static void UpdateLocalProgressCheckSum()
		{
			// Saves right away so the new local baseline survives a restart.
			The.ApplicationData.GetProgressExtraData().LocalProgressCheckSum = The.Progress.CalcCheckSum();
			The.ApplicationData.Save();
		}

		static IEnumerator<object> UploadAndUpdateServerProgress(string userId, UserInfo info)
		{
			// The timestamp is set before the checksum is taken, so the checksum covers it.
			The.Progress.UpdatedTimeStamp = TimeServer.GetTime();
			var checksum = The.Progress.CalcCheckSum();
			yield return UploadGameProgress(userId, info, The.Progress, (result) => {
				// Only a successful upload records both checksums as equal and starts the
				// three-minute download throttle. A failed upload leaves the old baselines, so the
				// next sync retries.
				if (result) {
					The.ApplicationData.GetProgressExtraData().ServerProgressCheckSum = checksum;
					The.ApplicationData.GetProgressExtraData().LocalProgressCheckSum = checksum;
					The.ApplicationData.Save();
					SetDownloadProgressTimer();
				}
			});
		}

		public static IEnumerator<object> UploadGameProgress(
			string userId,
			UserInfo info,
			GameProgress progress,
			Action<bool> onFinish,
			bool throwExceptions = false)
		{
			// Posts the compressed progress with the account fields. onFinish receives whether the
			// response status was Ok.
			string compressedProgress = CompressGameProgress(progress);
			var task = The.HttpClient.PostPlayerProfile(
				userId, new Dictionary<string, string>()
				{
					{ "profile", compressedProgress },
					{ "fb_id", info.facebookId },
					{ "username", info.userName },
					{ "email", info.email },
				}
			);
			yield return task.YieldUntilCanceledOrCompleted();

			// Reached after the post completes or is canceled; onFinish gets whether the server
			// took it.
			Logger.Write("Game progress uploaded");
			onFinish.SafeInvoke(task.Result.Status == GameHttpClient.StatusCode.Ok);
		}

		/// <param name="throwExceptions">Setting flag to false is for debugging purposes only</param>
		public static IEnumerator<object> DownloadGameProgressByUserId(
			string userId,
			GameProgressDownloadResult result,
			bool throwExceptions = false)
		{
			string url = string.Format("{0}/get_profile.php?user_id={1}", ServerUrl, userId);
			yield return DownloadGameProgress(url, result, throwExceptions);
		}

		public static IEnumerator<object> DownloadGameProgressByFacebookId(
			string fbId,
			GameProgressDownloadResult result,
			bool throwExceptions = false)
		{
			string url = string.Format("{0}/get_profile.php?fb_id={1}", ServerUrl, fbId);
			yield return DownloadGameProgress(url, result, throwExceptions);
		}

		private static IEnumerator<object> DownloadGameProgress(
			string url,
			GameProgressDownloadResult result,
			bool throwExceptions = false)
		{
			var task = The.HttpClient.GetStringAsync(url, CancellationToken.None);
			yield return task.YieldUntilCanceledOrCompleted();
			// Any non-Ok status is recorded in both the result and SyncError.
			if (task.Result.Status != GameHttpClient.StatusCode.Ok) {
				// With throwExceptions set, this throws before the result is filled.
				ThrowOrLogException(throwExceptions, task.Result.Exception.Message);
				result.NetworkErrorMessage = task.Result.Exception.Message;
				SyncError = result.NetworkErrorMessage;
				result.Status = GameProgressDownloadResult.StatusCode.NetworkError;
			} else {
				// The NO_PROFILE marker anywhere in the body means the server has no profile. Any
				// other body is kept as compressed data.
				if (task.Result.Value.Contains("NO_PROFILE")) {
					result.CompressedData = null;
					result.Status = GameProgressDownloadResult.StatusCode.NotExists;
				} else {
					result.CompressedData = task.Result.Value;
					result.Status = GameProgressDownloadResult.StatusCode.Ok;
				}
			}
		}

		public static string CompressGameProgress(GameProgress progress)
		{
			using (var memoryStream = new MemoryStream()) {
				// leaveOpen is true, so the MemoryStream is still usable after disposing the
				// DeflateStream flushes its final block.
				using (var deflateStream = new System.IO.Compression.DeflateStream(memoryStream,
						System.IO.Compression.CompressionMode.Compress, true)) {
					YuzuWrapper.WriteObject(deflateStream, progress, YuzuWrapper.CurrentFormat);
				}
				memoryStream.Flush();
				// GetBuffer can return a buffer longer than the written data, so only Length bytes
				// are copied before Base64 encoding.
				var data = new byte[memoryStream.Length];
				Array.Copy(memoryStream.GetBuffer(), data, data.Length);
				return Convert.ToBase64String(data);
			}
		}

		public static bool TryDecompressGameProgress(string data, out GameProgress progress, bool throwExceptions = false)
		{
			progress = null;
			// Reverses CompressGameProgress. Bad Base64, corrupt deflate data or a deserialization
			// error is caught and returns false, unless throwExceptions is set.
			try {
				if (data == null) {
					ThrowOrLogException(throwExceptions, "Progress data can't be null");
					return false;
				}
				var bytes = Convert.FromBase64String(data);
				if (bytes == null || bytes.Length == 0) {
					ThrowOrLogException(throwExceptions, "Progress data can't be empty");
					return false;
				}
				using (var memoryStream = new MemoryStream(bytes)) {
					using (var deflateStream = new System.IO.Compression.DeflateStream(memoryStream,
							System.IO.Compression.CompressionMode.Decompress, true)) {
						progress = YuzuWrapper.ReadObject<GameProgress>(deflateStream, null);
						// A null result from ReadObject also counts as failure.
						return progress != null;
					}
				}
			} catch (Exception e) {
				ThrowOrLogException(throwExceptions, string.Format("Error decompressing game progress (\"{0}\")", data), e);
				return false;
			}
		}

		public static void ThrowOrLogException(bool throwExceptions, string error)
		{
			if (throwExceptions) {
				throw new Exception(error);
			} else {
				Logger.Write(error);
			}
		}

		public static void ThrowOrLogException(bool throwExceptions, string logPrefix, Exception e)
		{
			if (throwExceptions) {
				throw e;
			} else {
				Logger.Write(logPrefix + ": " + e.Message);
			}
		}
	}
}
