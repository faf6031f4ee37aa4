#define USE_TIMESTAMP

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lime;
using Orange;
using Yuzu;
using Match.Debug;


namespace Match
{
	public class ApplicationData
	{
		public const int BFGSignificatEventsToRatePrompt = 6;

		[YuzuOptional]
		public float MusicVolume = 1;

		[YuzuOptional]
		public float EffectsVolume = 1;

		[YuzuOptional]
		public float Fullscreen = 1;

		[YuzuOptional]
		public GameProgress Progress = new GameProgress();

		[YuzuOptional]
		public float VoiceVolume = 1;

		[YuzuOptional]
		public bool ShowTutorials = true;

		[YuzuOptional]
		public bool ShowNotifications = true;

		[YuzuOptional]
		public string ProgressOwner = GuestId;

		[YuzuOptional]
		public DateTime LastSharedLifeDate;

		[YuzuOptional]
		public int SharedLivesCounter;

		[YuzuOptional]
		public Dictionary<string, GameProgress> ProfilesDB = new Dictionary<string, GameProgress>();

		[YuzuOptional]
		public DateTime HelpStuckFriendsTimestamp;

		[YuzuOptional]
		public int FreeTurnsOnWheelCount;

		[YuzuOptional]
		public string CustomID = "";

		[YuzuOptional]
		public bool NetworkErrorMessageDisplayed;
		[YuzuOptional]
		public bool ServersAreUnreachableMessageDisplayed;

		[YuzuOptional]
		public Dictionary<string, GameProgressExtraData> ExtraProgressDataDB = new Dictionary<string, GameProgressExtraData>();

		[YuzuOptional]
		public bool AskedForPushNotifications;

		[YuzuOptional]
		public int BFGSignificantEventsCount;

		[YuzuOptional]
		public DateTime ConnectCTASessionStartTime;
		[YuzuOptional]
		public int ConnectCTAEventCounter;
		[YuzuOptional]
		public int ConnectCTADisplays;

		[YuzuOptional]
		public string CurrentLanguage;

		[YuzuMember]
		public string AvatarPictureURL;

		public bool FirstSession
		{
			get;
			internal set;
		}

		[YuzuOptional]
		public DateTime LastRequestedLifeDate;

		[YuzuOptional]
		public int RequestedLivesCounter;

		public bool playWelcomeBack;

		[YuzuOptional]
		public DateTime PromptFacebookSignInDate;

		[YuzuOptional]
		public DateTime? GiveFreeMovesTimeStamp;

		[YuzuMember]
		public LocalNotifications.SessionHistory SessionHistory = new LocalNotifications.SessionHistory();

		[YuzuMember]
		public LocalNotifications.NotificationStats NotificationStats = new LocalNotifications.NotificationStats();

		[YuzuOptional]
		public string OverridedPlayerName;

		public static ApplicationData Instance;

		[YuzuOptional]
		public TimeSpan LastRegisteredUptime; 

		[YuzuOptional]
		public DateTime LastRegisteredUptimeTime;

		[YuzuOptional]
		public DebugInfoMode DebugInfoMode;

		public const string GuestId = "[guest]";

		static string dataFilePath;

		public static void setDataFilePath(string customDataFilePath)
		{
			dataFilePath = customDataFilePath;
		}

		public static string GetDataFilePath()
		{
			if (String.IsNullOrEmpty(dataFilePath))
				return Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Documents), "AppData");
			return dataFilePath;
		}

		public static string GetBackupDataFilePath()
		{
			return Path.ChangeExtension(GetDataFilePath(), "backup");
		}

		volatile bool isInitialized;
		public bool IsInitialized
		{
			get { return isInitialized; }
		}

		public WaitPredicate WaitForInitialized()
		{
			return Lime.Task.WaitWhile(() => !IsInitialized);
		}

		public async System.Threading.Tasks.Task InitAsync(bool empty, bool disableIntro, Action<ApplicationData> onInitialized = null)
		{
			string path = GetDataFilePath();
			playWelcomeBack = false;
			bool init = false;
			await System.Threading.Tasks.Task.Run(() =>
			{
				try
				{
					if (!empty && File.Exists(path))
					{
						YuzuWrapper.ReadObjectFromFile(path, this);
						playWelcomeBack = true;
						FirstSession = false;
						init = true;
					}
				}
				catch (System.Exception mainException)
				{
					Lime.Logger.Write(mainException.ToString());
					init = false;
				}
				if (!init)
				{
					try
					{
						if (!empty && File.Exists(path + ".bak"))
						{
							YuzuWrapper.ReadObjectFromFile(path + ".bak", this);
							playWelcomeBack = true;
							FirstSession = false;
							init = true;
						}
					}
					catch (System.Exception backupException)
					{
						Lime.Logger.Write(backupException.ToString());
						init = false;
					}
				}
			});
			if (!init)
			{
				Progress.Init();
				FirstSession = true;
			}
			AudioSystem.SetGroupVolume(AudioChannelGroup.Music, MusicVolume);
			AudioSystem.SetGroupVolume(AudioChannelGroup.SoundEffect, EffectsVolume);
			AudioSystem.SetGroupVolume(AudioChannelGroup.Voice, VoiceVolume);
			if (disableIntro)
				Progress.IntroShown = true;

			foreach(var record in ExtraProgressDataDB)
			{
				if (record.Value.LocalProgressCheckSum == 0)
					record.Value.LocalProgressCheckSum = record.Value.ServerProgressCheckSum;
			}

			TimeServer.SetLastRegisteredUptime(LastRegisteredUptime, LastRegisteredUptimeTime);
			TimeServer.TimeUpdated += (TimeServer.UptimeRecord uptimeRecord) =>
			{
				LastRegisteredUptime = uptimeRecord.Uptime;
				LastRegisteredUptimeTime = uptimeRecord.Time;
			};

			isInitialized = true;

			if (onInitialized != null)
				onInitialized(this);
		}

		public ApplicationData()
		{
		}

		public ApplicationData(bool empty, bool disableIntro, Action<ApplicationData> onInitialized = null)
		{
			InitAsync(empty, disableIntro, onInitialized);
		}

		public void UpgradeAllProfiles()
		{
			foreach (KeyValuePair<string, GameProgress> pair in ProfilesDB)
				pair.Value.Upgrade(pair.Key);
			Progress.Upgrade(ProgressOwner);
		}

		public static void SaveBackup()
		{
			The.ApplicationData.Save(GetBackupDataFilePath());
		}
		
		public static IEnumerator<object> RestoreBackupTask()
		{
			string savedDataFilePath = dataFilePath;
			dataFilePath = GetBackupDataFilePath();
			ApplicationData.Instance = new ApplicationData(false, false);
			yield return ApplicationData.Instance.WaitForInitialized();
			dataFilePath = savedDataFilePath;
		}

		public void Save(string filePath = null)
		{
			EffectsVolume = AudioSystem.GetGroupVolume(AudioChannelGroup.SoundEffect);
			MusicVolume = AudioSystem.GetGroupVolume(AudioChannelGroup.Music);
			VoiceVolume = AudioSystem.GetGroupVolume(AudioChannelGroup.Voice);
#if USE_TIMESTAMP
			DateTime currentTime = TimeServer.GetTime();

			Progress.UpdatedTimeStamp = currentTime;
			Progress.InfiniteLivesStarted = currentTime;

			if (currentTime > Progress.LastTimeSeen)
				Progress.LastTimeSeen = currentTime;
#endif
			Progress.Version = "2";

			try
			{
				string path = filePath ?? GetDataFilePath();

				// First, serialize yuzu data into here.
				using (var memoryStream = new MemoryStream())
				{
					YuzuWrapper.WriteObject(memoryStream, this, YuzuWrapper.CurrentFormat);

					memoryStream.Seek(0, SeekOrigin.Begin);

					// Don't allow an empty file to be written out.
					if (memoryStream.Length == 0)
						throw new Lime.Exception("stream length is 0");

					// Write contents of memory stream to disk
					using (var fileStream = new FileStream(path + ".tmp", FileMode.Create, FileAccess.Write, FileShare.None))
						memoryStream.CopyTo(fileStream);

					if (File.Exists(path))
						File.Replace(path + ".tmp", path, path + ".bak");
					else
						File.Move(path + ".tmp",path);
				}
			}
			catch (System.Exception e)
			{
				Lime.Logger.Write("Save failed: " + e.Message);
			}
		}

		public static void Delete()
		{
			string path = GetDataFilePath();
			if (File.Exists(path))
				File.Delete(path);
			path += ".bak";
			if (File.Exists(path))
				File.Delete(path);
		}

		/// <summary>
		/// Switch progress to specified owner. If no such progress found in ProfilesDB,
		/// new game progress is created.
		/// </summary>
		/// <returns><c>true</c> if progress switched, <c>false</c> if progress owner is
		/// already same</returns>
		/// <param name="owner">Owner.</param>
		public bool SwitchProgress(string owner, NewProgressAction newProgressAction = NewProgressAction.MakeFresh)
		{
			if (ProgressOwner != owner)
			{
				var oldProgress = Progress;
				var oldOwner = ProgressOwner;
				// Store previous progress in profile DB.
				ProfilesDB[ProgressOwner] = Progress;
				// Change current progress owner
				ProgressOwner = owner;
				// Acquire a progress from profile DB or create new one.
				GameProgress newProgress;
				if (ProfilesDB.TryGetValue(owner, out newProgress))
				{
					ProfilesDB.Remove(owner);
					Progress = newProgress;
					Logger.Write("Switched progress to user {0}", owner);
				}
				else if (newProgressAction == NewProgressAction.CopyCurrent)
				{
					Progress = oldProgress.Clone();
				}
				else if (newProgressAction == NewProgressAction.UseExisting)
				{
					ProfilesDB.Remove(oldOwner);
					Progress = oldProgress;
					Logger.Write("Current progress passed to user {0}", owner);
				}
				else if (newProgressAction == NewProgressAction.AdoptGuest && ProfilesDB.TryGetValue(GuestId, out newProgress))
				{
					ProfilesDB.Remove(GuestId);
					Progress = newProgress;
					Logger.Write("Local guest progress linked to user {0}", owner);
				}
				else
				{
					Progress = new GameProgress();
					Progress.Init();
					// A reset skips the intro, as the ResetGameProgress flag does; ResetForTutorial
					// starts over with it.
					if (newProgressAction == NewProgressAction.Reset)
						Progress.IntroShown = true;
					Logger.Write("Created fresh progress for user {0}", owner);
				}

				// Make sure that loaded that acquired progress are compatible
				// with current progress format.
				Progress.Upgrade(ProgressOwner);

				Logger.Write("Total users on this device: {0}", ProfilesDB.Count + 1);
				Logger.Write("1: {0} (current)", ProgressOwner);

				int i = 2;
				foreach (var profile in ProfilesDB)
				{
					Logger.Write("{0}: {1}", i, profile.Key);
					i++;
				}

				return true;
			}
			return false;
		}

		public GameProgressExtraData GetProgressExtraData()
		{
			GameProgressExtraData result;
			if (!ExtraProgressDataDB.TryGetValue(ProgressOwner, out result))
			{
				result = new GameProgressExtraData();
				ExtraProgressDataDB[ProgressOwner] = result;
			}
			return result;
		}

		public int GetLivesByTime(bool lifeTakenOnLevel = false)
		{
			var livesFromPast = Progress.GetLivesByTime(lifeTakenOnLevel);

			if (livesFromPast > 0)
				Save();

			return livesFromPast;
		}

		public bool CanShareLifeToday()
		{
			// If we get new date from LastSharedLifeDate - reset SharedLivesCounter
			if (LastSharedLifeDate.Date != TimeServer.GetTime().Date)
				SharedLivesCounter = 0;

			return LastSharedLifeDate.Date != TimeServer.GetTime().Date || SharedLivesCounter < The.Config.LivesSharedWithFriendsPerDay;
		}

		public TimeSpan TimeUntilNextLifeShareOrRequest()
		{
			var serverTime = TimeServer.GetTime();
			var today = serverTime.Date;
			var tomorrow = today.AddDays(1);
			return tomorrow - serverTime;
		}

		public void IncrementSharedLivesCounter()
		{
			// If it new day - reset with
			if (LastSharedLifeDate.Date != TimeServer.GetTime().Date)
				SharedLivesCounter = 0;

			LastSharedLifeDate = TimeServer.GetTime();
			SharedLivesCounter++;
		}

		public bool CanRequestLifeToday()
		{
			// If we get new date from LastRequestedLifeDate - reset RequestedLivesCounter
			if (LastRequestedLifeDate.Date != TimeServer.GetTime().Date)
				RequestedLivesCounter = 0;

			return LastRequestedLifeDate.Date != TimeServer.GetTime().Date || RequestedLivesCounter < The.Config.LivesRequestedFromFriendsPerDay;
		}

		public int GetRemainedLifeRequestCount()
		{
			return The.Config.LivesRequestedFromFriendsPerDay - The.ApplicationData.RequestedLivesCounter;
		}

		public void IncrementRequestedLivesCounter()
		{
			// If it new day - reset with
			if (LastRequestedLifeDate.Date != TimeServer.GetTime().Date)
				RequestedLivesCounter = 0;

			LastRequestedLifeDate = TimeServer.GetTime();
			RequestedLivesCounter++;
		}

		public IEnumerator<object> ShowNetworkErrorMessage(bool force)
		{
			if (!NetworkErrorMessageDisplayed || force)
			{
				NetworkErrorMessageDisplayed = true;
				Save();
				//To prevent appear message on splash loading progress bar at initial loading
				yield return Lime.Task.WaitWhile(() => Dialog.Top is Splash);

				if (force)
				{
					Dialog dialog = new NoInternetConnectionDialog();
					yield return dialog.WaitForDisappear();
				}
				else
				{
					Dialog dialog = new NetworkErrorDialog();
					yield return dialog.WaitForDisappear();
				}
			}
		}

		public IEnumerator<object> ShowServersAreUnreachableErrorMessage(bool force)
		{
			if (!ServersAreUnreachableMessageDisplayed || force)
			{
				ServersAreUnreachableMessageDisplayed = true;
				Save();
				//To prevent appear message on splash loading progress bar at initial loading
				yield return Lime.Task.WaitWhile(() => Dialog.Top is Splash);

				Dialog dialog = new ServersAreUnreachableDialog();
				yield return dialog.WaitForDisappear();
			}
		}
			

		public void ClearNetworkErrorMessage()
		{
			if (NetworkErrorMessageDisplayed)
			{
				NetworkErrorMessageDisplayed = false;
				Save();
			}
		}

		public void CleaServersAreUnreachableMessage()
		{
			if (ServersAreUnreachableMessageDisplayed)
			{
				ServersAreUnreachableMessageDisplayed = false;
				Save();
			}
		}

		public IEnumerator<object> SetProgressSafe(GameProgress progress)
		{
			yield return this.ExecuteLocked(() =>
			{
				Progress = progress;
				Progress.Upgrade(ProgressOwner);
			});
		}

		public IEnumerator<object> SwitchProgressSafe(string owner, NewProgressAction newProgressAction)
		{
			yield return this.ExecuteLocked(() =>
			{
				SwitchProgress(owner, newProgressAction);
			});
		}
	}
}
