/*
 * Main menu screen. Initialize wires the buttons and starts a task that reopens the age dialog
 * while the age is unset (-1). It also sets the Facebook group's first animation, reports a
 * stashed abandoned level, and starts an automatic play on first run. Update keeps the Facebook
 * animation in step through fbStatus, handles cheat keys and opens UpdateForcer once when the game
 * is locked. The closing flag guards Play, TryLoadCity and the new-content close, so only one exit
 * path starts. Close unhooks the language and bundle callbacks.
 */
using System;
using System.Collections.Generic;
using Lime;
using Exception = System.Exception;
using RainbowDash;
using Match.ScreensAndDialogs;
using Match.ScreensAndDialogs.SceneElements;

namespace Match
{
	public class MainMenu : Dialog
	{
		/// <summary>
		/// fbStatus records the last state animated, so Update starts an animation only when the
		/// social state actually changes.
		/// </summary>
		private enum FBGroupStatus { Disconnected, Connecting, Connected };
		
		private bool forceUpdateDialogActivated;
		private readonly bool isAfterTutorial;
		private bool closing;
		private bool bundleDownloadCallbacksSet;
		private Widget fbGroup;
		private FBGroupStatus fbStatus = FBGroupStatus.Disconnected;
		private bool simulateConnected;
		private AvatarElement avatarElement;
		private string prevPlayerName;
		/// <summary>
		/// Static, so the tag is shared by every MainMenu instance; a recreated menu still adds the
		/// monitoring task to World at most once.
		/// </summary>
		private static readonly object internetConnectionMonitoringTaskTag = new object();

		public MainMenu(bool isAfterTutorial = false) : base("Shell/MainMenu", "Show", Layer.Screen)
		{
			this.isAfterTutorial = isAfterTutorial;
			Initialize();
		}

		public MainMenu(AsyncAsset asset, bool isAfterTutorial = false) : base(asset, "Show", Layer.Screen)
		{
			this.isAfterTutorial = isAfterTutorial;
			Initialize();
		}

		/// <summary>
		/// Non-null while an age dialog is open; its Closed handler sets it back to null so a new
		/// one can be made.
		/// </summary>
		Dialog ageDialog = null;

		/// <summary>
		/// Checks every frame, so if the age dialog closes while the age is still -1, a new one
		/// opens on the next frame.
		/// </summary>
		IEnumerator<object> CheckPlayerAgeTask()
		{
			while (true)
			{
				if (ageDialog == null && The.Progress.PlayerAge == -1)
				{
					TryShowAgeDialog();
				}
				yield return null;
			}
		}

		public void TryShowAgeDialog()
		{
			if (ageDialog == null)
			{
				ageDialog = new EnterAgeDialog();
				ageDialog.Closed += () => ageDialog = null;
			}
		}

		public void Initialize()
		{
			if (The.Progress.PlayerAge == -1)
			{
				TryShowAgeDialog();
			}

			Root.Tasks.Add(CheckPlayerAgeTask);

			FtueTracker.Instance.Log(FtueTracker.Screen.Main);
			
			fbGroup = Root.TryFind<Widget>("BtnFBGroup");

			Root["BtnOptions"].Clicked = delegate {
				FtueTracker.Instance.Log(FtueTracker.Action.Tap_Options);
				new Options();
			};

			Root["BtnPlay"].Clicked = PlayClicked;

			Root.SafeClicked("BtnFacebookLoggedOut", BtnFacebook_Clicked);
			Root.SafeClicked("BtnFacebookLoggedIn", BtnFacebook_Clicked);

			The.SoundManager.PlayMusic("01AndysRoom/Map", true, true);

			avatarElement = new AvatarElement(Root["Avatar"]);
			avatarElement.SetCurrentUserAvatar();
			RemoteStorage.CanShowPopups = true;
			The.SocialManager.CheckFacebookStaleness();
			Toolbox.LogCustomPlacement("mainmenu_shown");

			if (fbGroup != null)
			{
				// Underage players see no Facebook group unless the config allows login behind the
				// age gate; Update re-applies this rule every frame.
				if (The.Progress.IsUnderage() && !The.Config.UnderAgeGateLogin)
				{
					fbGroup.Visible = false;
				}

				fbGroup.Find<SimpleText>("UserName").OverflowMode = TextOverflowMode.Ellipsis;
				
				// The initial state uses the resting "Connected", "Connecting" or "Disconnected"
				// animations, while Update uses "Connect" and "Disconnect" for changes.
				// simulateConnected is always false here, because Initialize runs from the
				// constructor.
				if ((The.SocialManager.IsConnected && The.SocialDatabase.Me.AvatarTextureLoaded) || simulateConnected)
				{
					fbGroup.RunAnimation("Connected");
					FillFacebookInfo();
					fbStatus = FBGroupStatus.Connected;
				}
				else if (The.SocialManager.IsSyncing)
				{
					fbGroup.RunAnimation("Connecting");
					fbStatus = FBGroupStatus.Connecting;
				}
				else
				{
					fbGroup.RunAnimation("Disconnected");
					fbStatus = FBGroupStatus.Disconnected;
				}

				The.SocialManager.LoginGameServer();
			}

			Root.Updating += Update;

			// Removed again in Close; RecreateScreen then builds a fresh menu, so its texts load
			// in the new language.
			SelectLang.OnLanguageChanged += RecreateScreen;

			prevPlayerName = The.Progress.PlayerName;

			// The stash is cleared and saved before the abandon event is fired, so a stash is
			// reported at most once.
			if (The.Progress.LevelStash != null) {
				Statistics.LevelStash levelStash = The.Progress.LevelStash;
				The.Progress.LevelStash = null;
				The.ApplicationData.Save();

				Statistics.Kontagent.FireEvent(Statistics.Kontagent.Category.Saga, "level", "abandon", Statistics.Kontagent.StatsAction.End, 0, new Statistics.GroupStandard(), levelStash.LocationStats, levelStash.UserStats, new Statistics.GroupBalances(), new Statistics.GroupFlags(), new Statistics.GroupAbTest());
			}

			// hack to prevent assembly stripping
			System.Reflection.Assembly.Load(typeof(SpaceRanger.ArtMaterialComponent).Assembly.FullName);

			// First run: the flag is saved off, the UI stays hidden, and ShowAccelerated starts
			// play by itself after the age dialog closes and a configured delay passes.
			if (The.ApplicationData.Progress.IsFirstRun)
			{
				The.ApplicationData.Progress.IsFirstRun = false;
				Root["Window/UI"].Visible = false;
				Root.Tasks.Add(ShowAccelerated);
			}
			Root.Tasks.Add(() => NewContentDialog.CreateContentDialogIfNecessaryTask(this, NewContentDialogClosedHandler));
		}

		// new content dialog closed callback
		void NewContentDialogClosedHandler(bool loaded)
		{
			if (loaded)
			{
				// Setting closing before Close stops Play and TryLoadCity from starting a map load
				// afterwards.
				closing = true;
				Close();
			}
		}
		
		protected override void AfterShow()
		{
			if (!The.World.Tasks.AnyTagged(internetConnectionMonitoringTaskTag))
			{
				The.World.Tasks.Add(InternetConnectionNotification.MonitoringTask(), internetConnectionMonitoringTaskTag);
			}
		}

		static void BtnFacebook_Clicked()
		{
			FtueTracker.Instance.Log(FtueTracker.Action.Tap_Connect);
			The.SocialManager.ShowLoginOrStatusDialog("mainmenu");
		}
		
		protected override bool HandleAndroidBackButton()
		{
			// While closing, the back press is swallowed with no prompt; true is returned in every
			// case.
			if (!closing)
				new Confirmation("[2449]Exit from game placeholder", () =>
				{
					// The flag is raised only around this one OnBackPressed call and lowered right
					// after.
					Application.CallBaseAndroidActivityOnBackPressed = true;
					Lime.ActivityDelegate.Instance.Activity.OnBackPressed(); // Kill app
					Application.CallBaseAndroidActivityOnBackPressed = false;
				}, true);

			return true;
		}

		public override void Close()
		{
			// TryLoadCity set the callback on every city bundle; clearing it stops
			// BundleDownloadFinished from reaching a closed menu.
			if (bundleDownloadCallbacksSet)
			{			
				SetCitiesDownloadCallback(null);
				bundleDownloadCallbacksSet = false;
			}

			RemoteStorage.CanShowPopups = false;
			SelectLang.OnLanguageChanged -= RecreateScreen;

			Closed?.Invoke();
			Hide();
		}

		void FillFacebookInfo()
		{
			Root["UserName"].Text = The.SocialDatabase.Me.Name;
			avatarElement.SetCurrentUserAvatar();
		}

		void RecreateScreen()
		{
			Close();
			new MainMenu(/*isAfterTutorial*/ false);
		}

		void Update(float delta)
		{
			if (fbGroup != null)
				fbGroup.Visible = !The.Progress.IsUnderage() || The.Config.UnderAgeGateLogin;

			if (Root.Input.WasKeyPressed(Key.Escape))
			{
				Lime.Application.Exit();
			}

			if (fbGroup != null)
			{
				// This reads as (IsConnected && !IsSyncing) || simulateConnected, so a connection
				// that is still syncing falls to the Connecting branch.
				if (The.SocialManager.IsConnected && !The.SocialManager.IsSyncing || simulateConnected) {
					if (fbStatus != FBGroupStatus.Connected) {
						fbGroup.RunAnimation("Connect");
						FillFacebookInfo();
						fbStatus = FBGroupStatus.Connected;
					}
				} else if (The.SocialManager.IsSyncing) {
					if (fbStatus != FBGroupStatus.Connecting) {
						fbGroup.RunAnimation("Connecting");
						fbStatus = FBGroupStatus.Connecting;
					}
				} else if (fbStatus != FBGroupStatus.Disconnected) {
					// The "Disconnect" transition plays only when leaving Connected; leaving
					// Connecting jumps straight to the "Disconnected" state.
					fbGroup.RunAnimation(fbStatus == FBGroupStatus.Connected ? "Disconnect" : "Disconnected");
					fbStatus = FBGroupStatus.Disconnected;
				}
			}

			if (Globals.CheatsEnabled)
			{
				if (Root.Input.WasKeyPressed(Key.Space))
				{
					new CitySelector(city =>
					{
						if (city.HasValue)
						{
							TryLoadCity(city.Value);
						}
					});
				}
			}

			// Cycles to the next profile in sorted order, wrapping. Example: keys "a" and "c" with
			// owner "b" sort to a, b, c; the owner's index 1 becomes 2, giving "c". With owner
			// "c", index 2 becomes 3, which wraps to 0, giving "a".
			if (Globals.CheatsEnabled && Root.Input.WasKeyPressed(Key.BackSpace) && The.ApplicationData.ProfilesDB.Count > 0)
			{
				List<string> profiles = new List<string>();
				foreach (var profile in The.ApplicationData.ProfilesDB)
				{
					profiles.Add(profile.Key);
				}

				profiles.Add(The.ApplicationData.ProgressOwner);
				profiles.Sort();
				int i = profiles.IndexOf(The.ApplicationData.ProgressOwner);
				i++;
				if (i >= profiles.Count)
					i = 0;

				The.ApplicationData.SwitchProgress(profiles[i], NewProgressAction.MakeFresh);
			}

			if (Globals.CheatsEnabled && Root.Input.WasKeyPressed(Key.BackSlash))
			{
				// The current owner is counted apart from ProfilesDB, as in the BackSpace cheat
				// above.
				Logger.Write("Total users on this device: {0}", The.ApplicationData.ProfilesDB.Count + 1);
				Logger.Write("1: {0} (current)", The.ApplicationData.ProgressOwner);
				int j = 2;
				foreach (var profile in The.ApplicationData.ProfilesDB)
				{
					Logger.Write("{0}: {1}", j, profile.Key);
					j++;
				}
			}

			// forceUpdateDialogActivated limits this to one UpdateForcer per menu instance, and
			// only while this dialog is on top and no check is running.
			if (!closing && !forceUpdateDialogActivated && IsTopDialog() && !UpdateForcer.IsCheckInProgress() && UpdateForcer.IsGameLocked())
			{
				forceUpdateDialogActivated = true;
				new UpdateForcer(false);
			}
		}

		public override void FillDebugMenuItems(RainbowDash.Menu menu)
		{
			base.FillDebugMenuItems(menu);

			var mainSection = menu.Section("Main");

			mainSection.Item("Reset progress", () =>
			{
				The.ApplicationData.Progress = new GameProgress();
				The.ApplicationData.Progress.Init();
			});

			mainSection.Item("Reset tutorials", () =>
			{
				The.Progress.ShownTutorials.Clear();
			});

			mainSection.Item("Reset Soup of the Day", The.Progress.ResetSoupDropsCheat);

			mainSection.Item("Select Language", () => new SelectLang(null));

			mainSection.Item("Clear DLC cache", DLCBundles.ClearCache);

			mainSection.Item("Simulate authorizing", () =>
			{
				simulateConnected = !simulateConnected;
			});

			mainSection.Item("Crash", () =>
			{
				// Intentional NRE here.
				Node crashNode = null;
				crashNode.Id = "Crash";
			});

			// The label is chosen when the menu is filled, so it shows the setting as it was then.
			mainSection.Item(DLCBundle.UseLocalServer ? "Use default bundle server" : "Use local bundle server", () =>
			{
				DLCBundle.UseLocalServer = !DLCBundle.UseLocalServer;
			});
			
			mainSection.Item("Show Uptime", () =>
			{
				var uptimeDialog = new AlertDialog($"Uptime: {TimeServer.GetDeviceUptime()}");
				// The title is rewritten on every update, so the uptime keeps counting while the
				// alert is open.
				uptimeDialog.Root.Updated += delta => uptimeDialog.Root["Title"].Text = $"Uptime: {TimeServer.GetDeviceUptime()}";
			});

			mainSection.Item("Show Sync Tip dialog", () =>
			{
				Root.Tasks.Add(UnsupportedServerProgressVersion.Show());
			});

			mainSection.Item("Levels Sandbox", () => {
				LevelsSandbox levelsSandbox = LevelsSandbox.Open();
				if (levelsSandbox != null) {
					// The menu is hidden while the sandbox is open; on close it is shown again and
					// the theme music restarts. The Levels Bot item below follows the same
					// pattern.
					Root.Hidden = true;
					levelsSandbox.Closed += () => {
						Root.Hidden = false;
						The.SoundManager.PlayMusic("Theme", true, false);
					};
				}
			});
			
			mainSection.Item("Levels Bot", () => {
				LevelsBotDialog levelsBotDialog = LevelsBotDialog.Open();
				if (levelsBotDialog != null) {
					Root.Hidden = true;
					levelsBotDialog.Closed += () => {
						Root.Hidden = false;
						The.SoundManager.PlayMusic("Theme", true, false);
					};
				}
			});

			var util = menu.Section("Tools");

			util.Item("Fill disk space", () =>
			{
				RainbowDash.Utility.FillDiskSpace();
			});

			// Disk usage is read once, when the menu is built, so the label does not change while
			// the menu is open.
			var filledSpace = RainbowDash.Utility.GetFilledDiskSpace();
			util.Item(filledSpace > 0 ? "Free disk space ({0})".Fmt(filledSpace.FormatBytes()) : "Free disk space", () =>
			{
				RainbowDash.Utility.FreeDiskSpace();
			});

			Section citiesItems = menu.Section("Open city");
			Section citiesCompleteItems = menu.Section("Open city and complete previous");
			foreach (City city in Toolbox.GetEnumValues<City>())
			{
				City cityCopy = city; // работает иначе замыкание
				CreateCityMenuItem(citiesItems, city, () => TryLoadCity(cityCopy));
				CreateCityMenuItem(citiesCompleteItems, city, () => LoadCityAndCompleteAllPrevious(cityCopy));
			}

			Section promoSection = menu.Section("Promo cheats");
			promoSection.Item("Reset seven day promo status", () =>
			{
				
				The.Progress.IsSevenDayPromoClaimed = false;
				The.ApplicationData.Save();
			});

			mainSection.Item("Show AppData path", () => new AlertDialog(ApplicationData.GetDataFilePath()));

			mainSection.Item("Spam notifications", SpamNotifications);
		}

		void SpamNotifications()
		{
			Root.Tasks.Add(SpamNotificationsTask);
		}

		/// <summary>
		/// Clears pending notifications, then schedules ten with yield return 5f between them,
		/// holding a LockingFrame on World for the whole run.
		/// </summary>
		static IEnumerator<object> SpamNotificationsTask()
		{
			LocalNotifications.CancelAll();
			using (new LockingFrame(The.World)) {
				for (int i = 0; i < 10; i++) {
					LocalNotifications.ScheduleNotification($"Message number {i}", 0, 100 + i);
					yield return 5f;
				}
			}
		}

		IEnumerator<object> ShowAccelerated()
		{
			// Waits for any open age dialog to close before the first-run delay starts counting.
			while (ageDialog != null && ageDialog.IsClosed == false)
			{
				yield return null;
			}

			yield return The.Config.FirstRunMainMenuSkipTimeSec;
			Play();
		}

		void CreateCityMenuItem(Section s, City city, Action activated = null) 
		{
			// Called for the first label and again on every update. It shows the download
			// percentage, a trailing " -" when the bundle is not installed, or just the city id.
			Func<string> GetCityText = () =>
			{
				DLCBundle bundle = city.GetMeta().Bundle;
				if (bundle != null && bundle.Downloading)
				{
					return $"{city.Id()} (downloading {bundle.Progress}%)";
				}
				if (bundle != null && !bundle.Installed)
				{
					return $"{city.Id()}  -";
				}
				return city.Id();
			};
			RainbowDash.Item item = s.Item(GetCityText(), activated);
			UpdateHandler itemUpdateHandler = delta => item.Text = GetCityText();
			Root.Updating += itemUpdateHandler;
			// The per-frame label refresh is removed when the debug menu hides, so Root stops
			// updating items nobody can see.
			s.Menu.Hidden += () => Root.Updating -= itemUpdateHandler;
		}

		void BundleDownloadFinished(bool cancelled, Exception error)
		{
			if (error != null && !closing)
			{
				new AlertDialog("Error downloading city: " + error.Message);
			}
		}

		/// <summary>
		/// Returns true only when the bundle is not downloading and Attach succeeds. If Attach
		/// fails, a partial download resumes at once, and a new one is offered through
		/// NeedDownload; both start only if the network is available. A download already running
		/// returns false with no action.
		/// </summary>
		static bool CheckBundle(DLCBundle bundle, string title, string size)
		{
			if (!bundle.Downloading)
			{
				if (!bundle.Attach())
				{
					Action startDownload = () => 
					{ 
						if(!Toolbox.IsNetworkAvailable())
						{
							new NoInternetConnectionDialog();
						}
						else
						{
							bundle.StartDownload();
						}
					};
					if (bundle.PartiallyDownloaded)
					{
						startDownload();
					}
					else
					{
						new NeedDownload(bundle, title, startDownload, true);
					}
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// A city with no bundle needs no download and is always loadable.
		/// </summary>
		public static bool CheckBundle(Match.City city)
		{
			if (city.GetMeta().Bundle != null)
			{
				return CheckBundle(city.GetMeta().Bundle, city.GetLocalizationName(), city.GetMeta().BundleSize.ToString());
			}
			else
			{
				return true;
			}
		}

		void LoadCityAndCompleteAllPrevious(City cityToLoad)
		{
			foreach(City city in CityTools.EnumerateCities())
			{
				// Event cities are skipped; "previous" means a lower enum value than cityToLoad.
				if (!city.Meta().IsEvent && city < cityToLoad)
					CityTools.CheatComplete(city, The.Progress);
			}

			TryLoadCity(cityToLoad);
		}

		private void TryLoadCity(Match.City city)
		{
			if (closing)
				return;

			if (CheckBundle(city))
			{
				closing = true;
				// AfterFadeIn is Close, so the menu stays up until the map loader has faded in.
				new MapLoader(new MapLoaderOptions { City = city, AfterFadeIn = Close,  DeltaThreshold = 200});
			}
			else
			{
				// The completion callback is put on all city bundles only once and is cleared
				// again in Close.
				if (!bundleDownloadCallbacksSet)
				{
					SetCitiesDownloadCallback(BundleDownloadFinished);
					bundleDownloadCallbacksSet = true;
				}
			}
		}

		public static void SetCitiesDownloadCallback(FileDownloader.DownloadCallback callback)
		{
			foreach(City city in Toolbox.GetEnumValues<City>())
			{
				if (city.GetMeta().Bundle != null)
					city.GetMeta().Bundle.DownloadCompletionCallback = callback;
			}
		}

		void CheatSetLanguage(string lang)
		{
			The.Application.SetLanguage(lang);
			Close();
			new MainMenu(/*isAfterTutorial*/ false);
		}

		void OnBtnExitClick()
		{
		}

		void PlayClicked()
		{
			FtueTracker.Instance.Log(FtueTracker.Action.Tap_Play);
			Play();
		}

		void Play()
		{
			if (closing) {
				return;
			}
			closing = true;
			The.Progress.IntroShown = true;
			The.ApplicationData.Save();
			var city = The.Progress.GetCurrentCity();

			// A deeplink such as "x/y" splits into two segments. The second is parsed as a City
			// ignoring case, and it is used only if that city is unlocked and available. The link
			// leaves the queue only when it has exactly two segments; longer links stay queued.
			string dl = DeeplinkManager.Instance.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Map);
			if (!string.IsNullOrWhiteSpace(dl))
			{
				var parts = dl.Split('/');
				if (parts.Length >= 2)
				{
					if (Enum.TryParse(parts[1], true, out City newCity) && CityTools.IsUnlocked(newCity)
														&& newCity.IsAvailable())
					{
						city = newCity;
					}
				}

				if (parts.Length == 2)
				{
					DeeplinkManager.Instance.RemoveDeeplinkFromQueue(dl);
				}
			}

			// On a load error, closing is reset and the UI is shown again, since the first run
			// hides it, so Play can be pressed again.
			new MapLoader(new MapLoaderOptions { City = city, AfterFadeIn = Close,  DeltaThreshold = 200, OnError = () =>{
				closing = false;
				Root["Window/UI"].Visible = true;
			}});
		}
	}
}
