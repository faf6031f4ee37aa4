/*
 * Runs a city's map screen as a dialog. Create returns the map together with its init coroutine.
 * That coroutine subscribes to progress loads, fetches the shell and map scenes, builds the UI in
 * Loading, builds the camera, bullets, key buildings, offers and collectibles in SetupControls,
 * and wires events and tasks in Loaded. After loading, Update runs every frame for input, cheats
 * and popup gating, and a one-second PeriodicUpdate offers city completion and alien rewards. Key
 * building flows, rewards and tutorials run as tasks on Root: kbRelatedTaskTag allows one key
 * building task at a time, and nonSignificantActivityTaskTag marks tasks that do not count as
 * blocking activity. Close removes the handlers that InitTask and Loaded added, and Reopen closes
 * the map and rebuilds it through MapLoader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Match.ScreensAndDialogs.GameScreen;
using Match.ScreensAndDialogs.Map;
using Match.ScreensAndDialogs.SceneElements;
using Match.Social;
using Match.Statistics;
using Match.Tutorial;
using RainbowDash;
using SpaceRanger;
using Lime;

namespace Match.ScreensAndDialogs.Map
{
	public class Map : Dialog
	{
		/// <summary>
		/// Added to Root during Loading, so anything holding the map's root node can reach the Map
		/// instance through the node's components.
		/// </summary>
		public class MapInstanceComponent : NodeComponent
		{
			public Map Map { get; }

			public MapInstanceComponent(Map map)
			{
				Map = map;
			}
		}


		/// <summary>
		/// Interval in seconds. PeriodicUpdate runs its checks at most once per interval, counted
		/// from accumulated frame deltas.
		/// </summary>
		private const float PeriodicUpdateInterval = 1f;
		/// <summary>
		/// Shared tag for the on-enter tutorial late task that SetupControls adds, so that task can
		/// be found by tag.
		/// </summary>
		public static readonly object BeforeLevelChangeTag = new object();
		/// <summary>
		/// One static snapshot shared by every map instance. TakeMapSnapshot captures into it, and
		/// dialogs that call AssignMapSnapshot use the capture.
		/// </summary>
		public static readonly Snapshot Snapshot = new Snapshot();

		/// <summary>
		/// Looked up from progress on every read rather than cached. After a sync replaces the
		/// progress, later reads return the new city data.
		/// </summary>
		protected internal CityData cityData
		{
			get
			{
				return The.Progress.GetCityData(City);
			}
		}

		public bool IsLoaded { get; private set; }
		public bool IsInvalid { get; private set; }
		public City City { get; private set; }
		/// <summary>
		/// Set by InitTask only, so a dummy map does not change it.
		/// </summary>
		public static City? LastCity = null;
		protected InGameMenuControl inGameMenuControl;
		private ExclusiveButtonData exclusiveButtonData = null;
		protected LevelsGroup levels;

		protected Widget map;
		/// <summary>
		/// -1 while no map is visible and after Close, otherwise the new request count last
		/// computed by RefreshMessagesButton.
		/// </summary>
		private static int messageCount = -1;
		/// <summary>
		/// While true, CanShowPopups fails, and FirstLevelCompletion plays the ShowMark animation
		/// instead of waiting for flying stuff.
		/// </summary>
		protected bool isWaitingForBox = false;
		/// <summary>
		/// Comes from Create's isAdvanced. It decides whether SetupControls flies to the last
		/// enabled bullet and which avatar flight FlyAvatarOnProgressAdvance starts.
		/// </summary>
		protected bool isProgressAdvanced = false;
		private int cheatShowCutscene;
		/// <summary>
		/// Static flag. FireRewardedFlyingTask sets it when it drops reward resources, and the
		/// flight callback from GetFollowMiddleFlyingResourceLamda clears it when the last resource
		/// departs.
		/// </summary>
		private static bool isAllResourcesDeparted = false;
		private Widget fbGroup;
		protected CityConfig cityConfig;
		private List<PositionalSound> positionalSounds;
		private bool haveDailyEvent;
		/// <summary>
		/// The dialog opened from the map, if any. Update clears it once that dialog is closed, and
		/// CanShowPopups requires it to be null.
		/// </summary>
		protected Dialog childDialog;
		/// <summary>
		/// Once true it stays true for this instance. Reopen, ExitToMapTask, popups, bullet clicks
		/// and the deeplink monitor all check it.
		/// </summary>
		bool closing = false;
		private static bool dontShowKeyBuildingTutorials;
		/// <summary>
		/// Highlighting and its pending settings feed UpdateHighlightTask, which consumes the
		/// settings and sets the timer.
		/// </summary>
		private Highlighting highlighting = null;
		private Highlighting.Settings highlightSettings = null;
		/// <summary>
		/// Seconds left of the current highlight. Update counts it down to 0 each frame, and it is
		/// never negative.
		/// </summary>
		private float highlightTimer = 0f;
		/// <summary>
		/// AfterKeyBuildingConstructedTask invokes every delegate in this multicast individually,
		/// and any true result stops hidden bullets from being shown.
		/// </summary>
		private Func<int, bool> OnAfterKeyBuildingConstructed;
		private Action OnAfterGoldReward = null;
		private static bool terminate = false;
		private bool forceRefresh = false;
		/// <summary>
		/// Invoked at the very end of InitTask, after Loaded and the quest icons.
		/// </summary>
		private Action AfterLoad;
		private MapGoals Goals;
		private bool disableBackButtonHandling = false;
		private bool isDummy;
		private ResourcesBar resourcesBar;
		protected Offers offers;
		protected Bullets bullets;
		protected Camera camera;
		protected GiftBoxes giftBoxes;
		protected KeyBuildings keyBuildings;
		protected FlyingStuff flyingStuff;
		protected TravelPortals travelPortals;
		protected List<KBDialogScenario> kbIntroDialogs;
		protected List<KBDialogScenario> kbOutroDialogs;
		private Collectibles collectibles;
		LivesControl livesControl;
		private static bool shopButtonHighlight;
		private static bool enableShopButtonHighlightNextTime;
		public static bool? CheckInboxLimit = null;
		/// <summary>
		/// While true, a bullet click during a tutorial still needs CanShowPopups.
		/// CompleteLevelsToUnlockOfferTip clears it so the highlighted bullet can be tapped while
		/// its tutorial dialog is open.
		/// </summary>
		private bool lockMarblesDueTutorial = true;
		private Sound playingVO = null;
		private bool isFbButtonEnabled = false;
		private bool leaveMusicPlayingOnClose = false;
		private bool dontSaveOnClose = false;
		/// <summary>
		/// Bullets and key buildings stay disabled while this list holds any key. LockBullets and
		/// UnlockBullets add and remove keys.
		/// </summary>
		private List<BulletLockKey> bulletLocks = new List<BulletLockKey>();
		/// <summary>
		/// Keys 1..31 are handed out from this queue and returned by UnlockButtons. Each key
		/// indexes a button's EnableMask, so a button stays disabled while any key still holds it.
		/// Dequeue throws once all 31 keys are out at the same time.
		/// </summary>
		private Queue<int> buttonsLockKeyQueue = new Queue<int>(Enumerable.Range(1, 31));
		/// <summary>
		/// Tag for key building flow tasks. The buy and build callbacks check AnyTagged with it, so
		/// a second key building tap is ignored while one flow runs.
		/// </summary>
		private readonly object kbRelatedTaskTag = new object();
		/// <summary>
		/// Tasks with this tag are ignored by ExistAnySignificantActivity and are kept when
		/// ProgressUpdated stops the other tasks.
		/// </summary>
		private readonly object nonSignificantActivityTaskTag = new object();
		/// <summary>
		/// When true, BulletClicked first drops clicks made while closing or while popups are
		/// blocked.
		/// </summary>
		private bool checkBulletClickBeforeHandling = true;
		/// <summary>
		/// Starting at the full interval makes the first PeriodicUpdate run on the first frame
		/// rather than one second later.
		/// </summary>
		float timeFromLastPeriodicUpdate = PeriodicUpdateInterval;
		/// <summary>
		/// ShowOnEnterMapTutorials treats it as activity and waits. AfterKBConstructedTask clears
		/// it.
		/// </summary>
		private bool IsBuildingKb = false;
		/// <summary>
		/// Set when a progress sync forces an exit, so ShowOnEnterMapTutorials starts no tutorials.
		/// </summary>
		private bool closingDueToProgressSync;
		/// <summary>
		/// Both flags are passed into bullets.Init, and subclasses may set them before
		/// SetupControls.
		/// </summary>
		protected bool areCoinsAndResourcesDisabledOnTheMap;
		protected bool areTiersDisabledOnTheMap;
		/// <summary>
		/// Start position and held time of the current touch, used by the long-tap cheat in Update.
		/// </summary>
		private Vector2 longTapPosition;
		private float longTapTimer;

		/// <summary>
		/// Gold refreshes only the coin counter and Resources only the resource counter.
		/// RefreshResources still refreshes key building resources under either flag.
		/// </summary>
		[Flags]
		protected enum RefreshFlags
		{
			Gold = 1 << 0,
			Resources = 1 << 1,
			All = Gold | Resources
		}

		public bool ShouldPlayTutorialLevels { get; protected set; }

		/// <summary>
		/// Turns on the dialog's view culling for the map screen.
		/// </summary>
		protected override bool EnableViewCulling => true;

		/// <summary>
		/// The city's meta can supply a subclass, and the base Map is used when CreateMap returns
		/// null. Every creation also stores the current server time as the last run time.
		/// </summary>
		private static Map CreateHelper(City city)
		{
			Map map = city.GetMeta().CreateMap() ?? new Map();
			The.Progress.LastGameRunTimeStamp = TimeServer.GetTime();
			return map;
		}

		/// <summary>
		/// Returns the map together with its init coroutine, and the caller must run that coroutine
		/// for the map to load. Configs are reloaded first so that the city config read during init
		/// is current.
		/// </summary>
		public static (Map, IEnumerator<object>) Create(City city, bool isAdvanced = false, int unlockedNewCard = -1, int cheatShowCutscene = -1, bool backgroundLoading = false)
		{
			CfgManager.CheckUpdatesAndReload();
			var map = CreateHelper(city);
			return (map, map.InitTask(city, isAdvanced, unlockedNewCard, cheatShowCutscene, backgroundLoading));
		}

		/// <summary>
		/// Builds a map around an existing widget without subscribing to events, starting tasks or
		/// building a camera. Close returns at once for such a map.
		/// </summary>
		public static Map CreateDummy(City city, Widget map)
		{
			var m = CreateHelper(city);
			m.InitDummy(city, map);
			return m;
		}

		/// <summary>
		/// Instances come from Create, CreateDummy or subclasses returned by the city meta.
		/// </summary>
		protected Map() { }

		/// <summary>
		/// Runs in order: state and configs, sync subscription, asset fetch, Loading, Loaded, quest
		/// icons and AfterLoad. Loading and Loaded are yielded, so each finishes before the next
		/// step starts.
		/// </summary>
		private IEnumerator<object> InitTask(City city, bool isAdvanced, int unlockedNewCard, int cheatShowCutscene, bool backgroundLoading)
		{
			this.City = city;
			LastCity = city;
			this.isProgressAdvanced = isAdvanced;
			this.cheatShowCutscene = cheatShowCutscene;
			// The config must be read before the intro and outro lists are copied from it.
			// GetIntroKBScenario and GetOutroKBScenario index these lists by key building id.
			cityConfig = CityTools.GetConfig(city);
			kbIntroDialogs = cityConfig.KbIntroDialogs.ToList();
			kbOutroDialogs = cityConfig.KbOutroDialogs.ToList();
			// Popups stay off until Update finds that CanShowPopups holds.
			RemoteStorage.CanShowPopups = false;

			// Any sync still running from an earlier screen is stopped before this map subscribes
			// to progress loads.
			if (The.SocialManager.TryStopSync())
			{
				Logger.Write("Stopped previous sync operation when entering Map screen");
			}

			// Unsubscribed in Close, or in Loaded when a sync arrived during loading.
			The.SocialManager.ProgressLoaded += ProgressUpdated;

			(AsyncAsset progressSceneAsyncAsset, AsyncAsset mapSceneAsyncAsset) =
				GetAsyncAssets();
			// Both scenes are fetched from the asset bundle before Loading instantiates them.
			yield return AsyncAssetExtensions.CreateFromAssetBundleAsyncTask(new[] { mapSceneAsyncAsset, progressSceneAsyncAsset });
			// Returns the screen asset first and the map scene second, so the tuple names on the
			// left match GetAsyncAssets' order.
			yield return Loading(progressSceneAsyncAsset, mapSceneAsyncAsset);

			yield return Loaded();
			// These run even when Loaded stopped early because the map was marked invalid.
			collectibles.ShowQuestIcons();
			AfterLoad.SafeInvoke();
		}

		/// <summary>
		/// The first item is the shell screen and the second is the city's map scene. Callers
		/// destructure them in this order.
		/// </summary>
		public (AsyncAsset, AsyncAsset) GetAsyncAssets()
		{
			var cityMapScreenAsyncAsset = new AsyncAsset("Shell/CityMapScreen", new Dialog.DialogFrame());
			var mapSceneAsyncAsset = new AsyncAsset(City.MapScenePath(), new Dialog.DialogFrame());

			return (cityMapScreenAsyncAsset, mapSceneAsyncAsset);
		}

		/// <summary>
		/// Polls every frame for the moment the first key building in AndysRoom is reached and
		/// collected, with the completed-level count exactly equal to its unlocking level. Drag and
		/// bullets are locked for the tutorial, and the bullets are unlocked inside
		/// ShowFirstKbTutorialTask.
		/// </summary>
		IEnumerator<object> KBTutorialTracker()
		{
			if (TutorialTypeExtensions.IsShown(TutorialType.MapViewFirstKb))
			{
				yield break;
			}

			while (true)
			{
				// All three must hold in the same frame. For example, if the first key building
				// unlocks at level 5, the tutorial starts only with exactly 5 completed levels and
				// that building reached and collected.
				if (City == City.AndysRoom &&
				    cityConfig.KeyBuildings[0].UnlockingLevel == cityData.Levels.Count &&
				    cityData.KeyBuildings[0].State == KbState.ReachedAndCollected)
				{
					camera.SetDragLock(true);

					// The tutorial lock key keeps every bullet and key building disabled until
					// ShowFirstKbTutorialTask removes it.
					LockBullets(BulletLockKey.KeyBuildingTutorial);

					yield return ShowFirstKbTutorialTask();

					camera.SetDragLock(false);

					yield break;
				}

				yield return null;
			}
		}

		/// <summary>
		/// Loads the shell screen from file in one step and takes the given widget as the map.
		/// Levels and collectibles are built, but no camera, bullets or key buildings.
		/// </summary>
		void InitDummy(City city, Widget map)
		{
			isDummy = true;
			this.City = city;
			this.isProgressAdvanced = false;
			this.cheatShowCutscene = -1;
			LoadFromFile("Shell/CityMapScreen", Layer.Screen);
			this.map = map;
			cityConfig = CityTools.GetConfig(city);
			levels = new LevelsGroup(city);
			levels.Load();
			collectibles = new Collectibles(city, map, x => { RefreshMoneyAndResources(); }, camera);
		}

		/// <summary>
		/// Called when the social manager loads progress. Depending on the state, it does nothing,
		/// exits to the menu, marks the map invalid, or reopens the map with the new progress.
		/// </summary>
		void ProgressUpdated(bool manual, bool localPreserved)
		{
			// The local progress was kept, so there is nothing to refresh.
			if (localPreserved)
			{
				return;
			}

			// Every task except the non-significant ones is stopped, so that no pending key
			// building or reward task runs against the replaced progress.
			if (The.Progress.PlayerAge == -1)
			{
				closingDueToProgressSync = true;
				Root.Tasks.Stop(t => (t.Tag != nonSignificantActivityTaskTag));
				Root.Tasks.Add(ExitToMapTask());
				return;
			}

			// A sync that lands before loading finishes only marks the map invalid. Loaded then
			// unsubscribes, and FacebookSynced later exits to the menu.
			if (!IsLoaded)
			{
				IsInvalid = true;
				return;
			}

			// The new progress may lock this city or lack the intro. Then the map leaves for the
			// menu. Otherwise it rebuilds itself in place unless it is already closing.
			if (!CityTools.IsUnlocked(City) || !The.Progress.IntroShown)
			{
				closingDueToProgressSync = true;
				Root.Tasks.Stop(t => (t.Tag != nonSignificantActivityTaskTag));
				Root.Tasks.Add(ExitToMapTask());
			}
			else
			{
				Console.WriteLine("Refreshing map");
				if (!closing)
				{
					Reopen();
				}
			}
		}

		/// <summary>
		/// Exits only after the map has been the top dialog for more than 10 consecutive frames.
		/// The count resets whenever another dialog is on top, so a child dialog still closing does
		/// not trigger the exit.
		/// </summary>
		IEnumerator<object> ExitToMapTask()
		{
			// Counts consecutive frames with the map on top. Eleven such frames are needed before
			// the exit.
			int cnt = 0;
			closingDueToProgressSync = true;
			while (!closing)
			{
				if (IsTopDialog())
				{
					++cnt;
					if (cnt > 10)
					{
						OnBtnExitToMenuClick();
						yield break;
					}
				}
				else
				{
					cnt = 0;
				}

				yield return null;
			}
		}

		/// <summary>
		/// Builds the shell screen from the prefetched asset, or from file when none is given. The
		/// yields between steps spread the work across frames.
		/// </summary>
		IEnumerator<object> Loading(AsyncAsset cityMapScreenAsyncAsset = null, AsyncAsset mapSceneAsyncAsset = null)
		{
			if (cityMapScreenAsyncAsset != null)
			{
				LoadFromAsyncAsset(cityMapScreenAsyncAsset, Layer.Screen);
			}
			else
			{
				LoadFromFile("Shell/CityMapScreen", Layer.Screen);
			}
			// Yielding between steps spreads the loading work across frames.
			yield return null;
			// Added after the shell is loaded, because Root only exists from then on.
			Root.Components.Add(new MapInstanceComponent(this));
			var exitBtn = Root.Find<Button>("BtnOptions");
			exitBtn["CaptionGroup"].RunAnimation("MapS");
			// The menu's exit action is OnBtnExitToMenuClick, so leaving through the menu goes
			// through the same crossfade path as Escape.
			inGameMenuControl = new InGameMenuControl(Root["IngameMenu"], exitBtn, OnBtnExitToMenuClick, true, InGameMenuControl.ExitButtonType.None, true, null);
			// Opening the menu hides the bottom menu and closing it shows it again, so the two
			// never overlap.
			inGameMenuControl.WillShow += delegate { Root["UI"].TryRunAnimation("HideBottomMenu"); };
			inGameMenuControl.WillHide += delegate { Root["UI"].TryRunAnimation("ShowBottomMenu"); };
			levels = new LevelsGroup(City);
			levels.Load();
			SceneCache.WaitForMainAssetsCaching();
			SceneCache.CacheMainAssets();
			SceneCache.RemoveStaleAssets();
			SceneCache.RemoveCityAssets(City);
			yield return null;

			// Both monitors are held across every frame that SetupControls yields.
			lock (The.ApplicationData)
			lock (typeof(CfgManager))
			yield return SetupControls(mapSceneAsyncAsset);

			Root["FacebookGroup"].Visible = true;
			// The inbox button appears and gets its click handler only while the game box setting
			// is non-zero.
			if (The.Config.GameBoxEnabled != 0)
			{
				Root["Inbox"].Visible = true;
				Root["BtnMessages"].Clicked = BtnMessagesClicked;
			}

			// The snapshot is taken before the chapter dialog opens, so it shows the map without
			// hidden overlays. Close is passed so the dialog can close this map.
			Root["BtnChapters"].Clicked += () =>
			{
				TakeMapSnapshot();
				new Chapters(Close);
			};

			Root["BtnCollection"].Clicked += () =>
			{
				TakeMapSnapshot();
				new PlaysetListDialog(Close, City);
			};

			// The achievements node is removed from the screen and disposed.
			Root["Achievements"].UnlinkAndDispose();

			var meta = City.Meta();
			var buttons = Root["ButtonsGroup/Buttons"];
			// Common cities hide the event buttons, bonus and event cities run their own button
			// animations, and any other type leaves the buttons as loaded.
			switch (meta.Type)
			{
			case CityType.Common:
				buttons["InfoEventGroup"].Visible = false;
				buttons["Events"].Visible = false;
				break;
			case CityType.Bonus:
				buttons.RunAnimation("BonusMap");
				break;
			case CityType.Event:
				buttons.RunAnimation("EventMap");
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// True when at least one playset config has at least one unlocked item.
		/// </summary>
		public bool ArePlaysetsUnlocked()
		{
			return PlaysetModel.PlaysetConfigs.Any(config => config.GetUnlockedItems().Count > 0);
		}

		/// <summary>
		/// SyncCollectionVisualsTask calls this every frame, so the collection button follows
		/// playset unlocks without a reload.
		/// </summary>
		public void RefreshCollectionVisuals()
		{
			var isAnyUnlocked = ArePlaysetsUnlocked();
			Root["Collection"].Visible = isAnyUnlocked;
		}

		/// <summary>
		/// Runs the show animation, with or without the bottom menu, and returns the UI widget so a
		/// caller can wait on it.
		/// </summary>
		protected Widget ShowUi(bool withBottomMenu = true)
		{
			var ui = Root["UI"];
			var type = withBottomMenu ? "ShowBottomMenu" : "Show";
			ui.RunAnimation(type);
			return ui;
		}

		/// <summary>
		/// The default immediately = true picks the Hidden variants. SetupKeyBuilding passes false
		/// to get the animated Hide transition and then yields the returned widget.
		/// </summary>
		protected Widget HideUi(bool withBottomMenu = true, bool immediately = true)
		{
			var ui = Root["UI"];
			var type = withBottomMenu ? "HideBottomMenu" : "Hide";
			if (immediately)
			{
				// For example, withBottomMenu true with immediately true runs "HiddenBottomMenu".
				type = withBottomMenu ? "HiddenBottomMenu" : "Hidden";
			}
			Root["UI"].RunAnimation(type);
			return ui;
		}

		/// <summary>
		/// Finishes loading. It shows the dialog, subscribes to application and social events,
		/// starts the per-frame handlers and background tasks, queues bundle downloads and then
		/// forces a garbage collection.
		/// </summary>
		IEnumerator<object> Loaded()
		{
			// Set before the invalid check, so from here on ProgressUpdated takes the normal path.
			IsLoaded = true;
			if (IsInvalid)
			{
				The.SocialManager.ProgressLoaded -= ProgressUpdated;
				yield break;
			}
			// Nothing is shown when the map was invalidated during loading, because the invalid
			// path above returns first.
			Show();
			ApplyLocalization();
			bullets.RefreshAvatar();
			// Each distinct marker id becomes one PositionalSound. The marker root is then
			// unlinked from the map.
			var soundRoot = map.TryFindNode("SoundMarkers");
			if (soundRoot != null)
			{
				// Several marker nodes may share an id, and Distinct keeps one sound per id.
				var soundIds = soundRoot.Nodes.Select(n => n.Id).Distinct();
				positionalSounds = soundIds.Select(sound => new PositionalSound(soundRoot, sound, City)).ToList();
				soundRoot.Unlink();
			}
			// Each subscription made here is removed in Close.
			The.Application.OrientationChanged += OrientationChanged;
			BFGPurchaseManager.ProductPurchased += PurchaseHandler;
			BFGPurchaseManager.RestorePurchasesSuccess += Reopen;
			FBMessages.OnLifeAdded += LivesChanged;
			Request.Synced += RefreshMessagesButton;
			RefreshMessagesButton();
			The.SocialManager.Synced += FacebookSynced;
			// A sync is started on load, and FacebookSynced runs when it finishes.
			The.SocialManager.TrySync();
			Root.RunAnimation("Normal");
			// The highlight loop and camera dragging carry the non-significant tag, so they never
			// block popups, rewards or the city completion check.
			Root.Tasks.Add(UpdateHighlightTask(), nonSignificantActivityTaskTag);
			Root.Updating += Update;
			Root.Tasks.Add(camera.DragTask, nonSignificantActivityTaskTag);
			Root.Updated += camera.Update;
			// LateMapFixTask resets the camera view one frame after loading.
			Root.Tasks.Add(LateMapFixTask());
			var uiRoot = (Frame) Root["UI"];
			uiRoot.RenderChainBuilder = new TextLateRenderOrderChainBuilder(uiRoot);
			if (forceRefresh)
			{
				forceRefresh = false;
				Console.WriteLine("[TimeProfiler]: Reopen()");
				Reopen();
			}

			// A request from an earlier map becomes the shop button highlight on this map, and the
			// request is consumed.
			if (enableShopButtonHighlightNextTime)
			{
				enableShopButtonHighlightNextTime = false;
				shopButtonHighlight = true;
			}

			InitBgBehavior();

			// Prefetches the next city's bundle once more than 55% of the levels are done. For
			// example, with 40 levels this starts at 23 completed.
			if (City.IsInFlow() && !City.Meta().IsBonus &&
				cityData.Levels.Count > cityConfig.Levels.Count * 0.55f &&
				City.TryGetNext(out var nextCity))
			{
				var nextBundle = nextCity.GetMeta().Bundle;
				if (nextBundle != null)
				{
					The.Application.AddBundleToBackgroundDownloadingList(nextBundle);
				}
			}

			foreach (var config in PlaysetModel.PlaysetConfigs)
			{
				// Starts the bonus chapter download once at most one item is still locked. For
				// example, with 6 items this starts at 5 unlocked.
				if (config.GetUnlockedItems().Count() >= config.Items.Length - 1)
				{
					var bundle = config.BonusChapter.GetMeta().Bundle;
					if (bundle != null)
					{
						The.Application.AddBundleToBackgroundDownloadingList(bundle);
					}
				}
			}

			Root.Tasks.Add(PerformanceMonitoringTask(), nonSignificantActivityTaskTag);

			yield return null;
			// Forces a full blocking collection once loading has finished.
			GC.Collect(2, GCCollectionMode.Forced, true, true);
		}

		/// <summary>
		/// Sets up the ribbon path, the locked map area and the per-node tap rewards and key
		/// building unlocks under the scene's Common node. Scenes without Common skip all of it.
		/// </summary>
		protected virtual void InitBgBehavior()
		{
			var pathRoot = map.TryFind<Widget>("Common");
			if (pathRoot == null)
			{
				return;
			}

			// The locked area gets a presenter and render chain built from the LockedGroupMask,
			// which the ribbon component below also uses.
			var lockedMapGroup = pathRoot.Find<Frame>("LockedGroup");
			var presenter = new LockedMapPresenter(lockedMapGroup, "LockedGroupMask");
			lockedMapGroup.Presenter = presenter;
			lockedMapGroup.RenderChainBuilder = new LockedMapRenderChainBuilder(lockedMapGroup, presenter);

			var inputLockingFrame = new Frame()
			{
				Id = "InputLockingFrame",
				Position = lockedMapGroup.Position,
				Rotation = lockedMapGroup.Rotation,
				Scale = lockedMapGroup.Scale,
				Size = lockedMapGroup.Size,
				Pivot = lockedMapGroup.Pivot,
				Anchors = lockedMapGroup.Anchors,
				HitTestTarget = true,
				HitTestMethod = HitTestMethod.BoundingRect
			};

			// The frame copies the locked group's transform so it covers exactly that area for hit
			// testing.
			inputLockingFrame.InsertBefore(lockedMapGroup);

			// The ribbon component gets the roll, the path mask, the locked masks and the input
			// frame, each with its own fixed Y offset.
			var ribbonPathComponent = pathRoot.Components.GetOrAdd<RibbonPathComponent>();
			ribbonPathComponent.RibbonRoll = pathRoot.TryFind<Widget>("RibbonRoll");
			ribbonPathComponent.RibbonPathMask = pathRoot.TryFind<Widget>("RibbonPath");
			ribbonPathComponent.RibbonPathMaskYOffset = -27.5f;
			ribbonPathComponent.LockedMask = lockedMapGroup;
			ribbonPathComponent.LockedMasks = presenter.PartMasks.Select(p => p.MaskImage).ToArray();
			ribbonPathComponent.LockedMaskYOffset = -486f;
			ribbonPathComponent.InputLockingFrame = inputLockingFrame;
			ribbonPathComponent.InputLockingFrameYOffset = -686f;

			// Walks every descendant of Common once. Shadows, tap animation rewards and key
			// building unlocks are all handled in this single pass.
			foreach (Node node in pathRoot.Descendants)
			{
				Button tapAnimationButton = null;
				// Only nodes with at least one component can carry a tap animation or an unlock
				// component, so the two component checks below are skipped for the rest.
				var isComponentized = node.Components.Count > 0;

				// Shadow nodes are forced visible during setup.
				if (Toolbox.NodeIsShadow(node))
				{
					Toolbox.ShadowNodeSetVisible(node, true);
				}

				if (isComponentized)
				{
					// Only buttons can carry tap animation rewards, because the reward flight
					// starts from the button's layer.
					tapAnimationButton = node as Button;
					if (tapAnimationButton != null)
					{
						foreach (var subclass in TapAnimationComponent.Subclasses)
						{
							if (node.Components.Get(subclass) is TapAnimationComponent tapAnimation &&
								tapAnimation.IsUnlockable &&
								!cityData.TapAnimationsUnlocked.ContainsKey(tapAnimation.Id))
							{
								// The handler detaches itself after the first tap, so the reward
								// is paid at most once. The unlocked id is recorded, so after a
								// reload the handler is not attached again.
								Action onTapAnimationClicked = null;
								onTapAnimationClicked = () =>
								{
									// The coin reward is read from config at tap time, not when
									// the handler is attached.
									var bonusCoins = The.Config.RevealTapAnimationRewardCoins;
									cityData.TapAnimationsUnlocked.Add(tapAnimation.Id, DateTime.UtcNow);
									The.Progress.Achievements.FoundMapAnimationsCount++;

									if (bonusCoins > 0)
									{
										The.Progress.GoldShift(bonusCoins);
										Kontagent.FireGoldChangedEvent(Kontagent.Location.Map, bonusCoins, "", "coins", true, false);
										var defferedGoldIncome = new DefferedGoldIncome(bonusCoins, flyingStuff);
										flyingStuff.FlyTapCoins(defferedGoldIncome, The.Window.Input.MousePosition,
											() => RefreshMoney(false), () => { RefreshMoney(false); The.ApplicationData.Save(); },
											map["Common"], tapAnimationButton.Layer);
									}
									else
									{
										The.ApplicationData.Save();
									}

									tapAnimation.Clicked -= onTapAnimationClicked;
								};
								tapAnimation.Clicked += onTapAnimationClicked;
								// Only the first matching unlockable tap animation on a button
								// gets a handler.
								break;
							}
						}
					}
				}

				// The unlock component is handled for any node type, not only buttons.
				if (isComponentized)
				{
					if (node.Components.Get<UnlockByKeyBuildingComponent>() is UnlockByKeyBuildingComponent unlockByKbComponent)
					{
						int kbIndex = unlockByKbComponent.Index;

						Action unlockInstantly;
						// The Button case comes before the general Widget case, so buttons are
						// disabled rather than hidden.
						switch (node)
						{
						case Button button:
							button.Enabled = false;
							unlockInstantly = () => button.Enabled = true;
							break;
						case Widget widget:
							widget.Visible = false;
							unlockInstantly = () => widget.Visible = true;
							break;
						case ImageCombiner imageCombiner:
							imageCombiner.Enabled = false;
							unlockInstantly = () => imageCombiner.Enabled = true;
							break;
						case Node3D node3D:
							node3D.Visible = false;
							unlockInstantly = () => node3D.Visible = true;
							break;
						default:
							// Any node type other than these four makes map init throw.
							throw new ArgumentOutOfRangeException(nameof(node));
						}

						// The node stays locked until the next key building to build has an index
						// of kbIndex or higher, or until none is left to build.
						new ConditionMonitoring
						{
							TaskList = pathRoot.Tasks,
							Condition = () => keyBuildings.NextToBuild == null || keyBuildings.NextToBuild.Index >= kbIndex,
							Action = unlockInstantly
						}.Start();
					}
				}
			}
		}

		/// <summary>
		/// Waits one frame so the camera reset runs after the first layout.
		/// </summary>
		IEnumerator<object> LateMapFixTask()
		{
			yield return null;
			camera.ResetView();
		}

		void PlayCityMusic()
		{
			PlayCityMusic(City);
		}

		/// <summary>
		/// Plays the city's own map music track, named after the city folder, or the shared map
		/// track when that file is missing.
		/// </summary>
		public static void PlayCityMusic(City city)
		{
			PlayMusicSafe(city.FolderName() + "/Map");
		}

		/// <summary>
		/// The file check happens in the current asset bundle before playing, so a missing track
		/// falls back to "Map" instead of failing.
		/// </summary>
		private static void PlayMusicSafe(string musicName)
		{
			var path = "Audio/Music/" + musicName + ".sound";
			if (AssetBundle.Current.FileExists(path))
			{
				The.SoundManager.PlayMusic(musicName);
			}
			else
			{
				The.SoundManager.PlayMusic("Map");
			}
		}

		/// <summary>
		/// Handler for an added life and other life changes. It only refreshes the lives widget.
		/// </summary>
		void LivesChanged()
		{
			livesControl.Update();
		}

		/// <summary>
		/// Passing a zero delta runs the per-frame logic again without advancing the periodic or
		/// highlight timers.
		/// </summary>
		void OrientationChanged()
		{
			camera.ResetView();
			Update(0);
		}

		/// <summary>
		/// The short form reopens without an advance and keeps the music playing.
		/// </summary>
		protected void Reopen()
		{
			Reopen(false, leaveMusicPlaying: true);
		}

		/// <summary>
		/// Closes the map and reloads it through MapLoader. dontSaveOnClose skips saving the camera
		/// view and data on this close. When the map is not visible or not attached, it only
		/// closes.
		/// </summary>
		void Reopen(bool isAdvanced, bool leaveMusicPlaying, Action<Map> afterOpen = null)
		{
			if (closing)
			{
				return;
			}

			// Open tutorial and child dialogs are closed first, so none of them outlives the map
			// being replaced.
			if (TutorialDialog.Instance != null)
			{
				TutorialDialog.Instance.Close();
			}
			if (childDialog != null && !childDialog.IsClosed)
			{
				childDialog.Close();
			}

			// Close will skip saving the view, so the reloaded map starts from the data as it is
			// now.
			dontSaveOnClose = true;
			leaveMusicPlayingOnClose = leaveMusicPlaying;
			// A hidden or detached map is just closed. Only a visible, attached map is reloaded.
			if (Root.Visible && Root.Parent != null)
			{
				Close();
				new MapLoader(new MapLoaderOptions
				{
					City = City,
					IsAdvanced = isAdvanced,
					IgnoreChecksAndLoadFast = true,
					BeforeFadeOut = map =>
					{
						map.FlyAvatarOnProgressAdvance(true, null, false);
						afterOpen?.Invoke(map);
					}
				});
			}
			else
			{
				Close();
			}
		}
		
		/// <summary>
		/// The inbox hides the map while open. On return it shows the map again and refreshes
		/// messages, lives, money and deeplinks.
		/// </summary>
		private void BtnMessagesClicked()
		{
			if (The.Config.GameBoxEnabled != 0)
			{
				TakeMapSnapshot();
				childDialog = Inbox.Show(City, () => map.Visible = false, () => { map.Visible = true; RefreshMessagesButton(); LivesChanged(); RefreshMoneyAndResources(); HandleDeeplinks(); });
			}
		}

		public override void Close()
		{
			// Dummy maps never subscribe to anything, so there is nothing for them to release.
			if (IsClosed || isDummy)
			{
				return;
			}

			// Cleared first, so nothing tries to close the child dialog again during teardown.
			childDialog = null;
			OnClosing();
			inGameMenuControl.DisableClicks = true;
			// -1 means that no count is known.
			messageCount = -1;

			The.SocialManager.ProgressLoaded -= ProgressUpdated;
			Request.Synced -= RefreshMessagesButton;
			The.SocialManager.Synced -= FacebookSynced;
			The.Application.OrientationChanged -= OrientationChanged;
			BFGPurchaseManager.ProductPurchased -= PurchaseHandler;
			BFGPurchaseManager.RestorePurchasesSuccess -= Reopen;
			FBMessages.OnLifeAdded -= LivesChanged;

			if (playingVO != null && !playingVO.IsStopped)
			{
				playingVO.Stop(0.5f);
			}

			// Reopen sets this flag, so a reopen does not save the camera view.
			if (!dontSaveOnClose)
			{
				SaveViewPosAndApplicationData(false);
			}

			if (positionalSounds != null)
			{
				foreach (var ps in positionalSounds)
				{
					ps.Stop();
				}
			}
			base.Close();
		}

		/// <summary>
		/// Runs for the map's lifetime. Each pass waits until there is a request that can be shown
		/// and is on screen, then fades it in, holds it and fades it out.
		/// </summary>
		IEnumerator<object> UpdateHighlightTask()
		{
			// Alpha is zeroed so the highlight stays invisible until it fades in.
			Color4 baseColor = highlighting.Root.Color;
			highlighting.Root.Color = baseColor * Color4.FromFloats(1, 1, 1, 0);
			while (true)
			{
				if (highlightSettings == null || !CanShowHighlight() || !HighlightIsInView())
				{
					// Pending settings are dropped only when the timer is 0, not during the tail
					// of an earlier highlight.
					if (highlightSettings != null && highlightTimer == 0)
					{
						highlightSettings = null;
					}
					yield return null;
					continue;
				}

				// The settings are consumed here, so a non-null value after this point is always a
				// newer request that interrupts the current highlight.
				highlighting.Init(highlightSettings);
				highlightSettings = null;

				yield return Toolbox.FadeIn(highlighting.Root, baseColor, 0.25f);
				highlightTimer = 3f;
				// Shown for 3 seconds, or until a tap or a new highlight request arrives.
				while (highlightTimer > 0f && !(Input.WasMousePressed() || highlightSettings != null))
				{
					yield return null;
				}

				// An interrupted highlight fades out in 0.25 s, and one that timed out fades in
				// 0.8 s.
				yield return Toolbox.FadeOut(highlighting.Root, highlightTimer > 0f ? 0.25f : 0.8f);
				// Waits 0.5 seconds and one more frame before accepting the next highlight.
				yield return 0.5f;
				yield return null;
			}
		}

		/// <summary>
		/// A highlight is shown only while the map is on top, with no tutorial, no camera follow
		/// and no close in progress.
		/// </summary>
		private bool CanShowHighlight()
		{
			return IsTopDialog()
				&& TutorialDialog.Instance == null
				&& !camera.IsFollowingWidget
				&& !closing;
		}

		/// <summary>
		/// Evaluates each position function of the pending settings and returns true if any point
		/// lies inside the world-sized screen rectangle from the origin.
		/// </summary>
		private bool HighlightIsInView()
		{
			if (highlightSettings == null)
			{
				return false;
			}

			// Positions are computed when checked, so moving targets are measured where they are
			// now.
			var positions = highlightSettings.Positions.Select(t => t()).ToArray();
			var screenRect = new Rectangle(Vector2.Zero, The.World.Size);
			return positions.Any(p => screenRect.Contains(p));
		}

		/// <summary>
		/// Stores the camera's target scale, not its current one, along with its position, then
		/// saves. By default it also starts a social sync.
		/// </summary>
		void SaveViewPosAndApplicationData(bool syncFacebook = true)
		{
			cityData.MapViewScale = camera.TargetScale;
			cityData.MapViewPos = camera.Position;

			The.ApplicationData.Save();
			if (syncFacebook)
			{
				The.SocialManager.TrySync();
			}
		}

		/// <summary>
		/// Runs after each completed social sync. It refreshes the avatar, lives and messages, and
		/// two seconds later adds the helper requests for rewards not yet achieved.
		/// </summary>
		void FacebookSynced()
		{
			bullets.RefreshAvatar();
			LivesChanged();

			// Helper requests use fixed ids and are checked for before being added, so each exists
			// at most once.
			Root.Tasks.Add(Task.Delay(2, () =>
			{
				if (!The.Progress.IsFacebookRewardLifeAchieved)
				{
					AddLifeRequestFromHelper();
				}

				if (!The.Progress.IsFacebookRewardMoneyAchieved)
				{
					AddMoneyRequestFromHelper();
				}
			}));

			RefreshMessagesButton();
			// A sync that arrived during loading left the map invalid. This completed sync then
			// sends the player to the main menu.
			if (IsInvalid)
			{
				IsInvalid = false;
				OnBtnExitToMenuClick();
			}
		}

		/// <summary>
		/// Adds the helper's send-life request when none with its id exists, then makes sure the
		/// helper user is known.
		/// </summary>
		private void AddLifeRequestFromHelper()
		{
			var requestId = "Helper_000";	// hardcoded because only few requests happen
			if (The.SocialDatabase.Requests.Find(request => (request.Id == requestId)) == null)
			{
				The.SocialDatabase.AddRequest(new SocialRequest
				{
					Id = requestId,
					FriendId = "@Helper",
					Type = SocialRequestType.SendLife.GetId(),
					Message = SocialRequestType.SendLife.GetMessage()
				});
			}

			AddHelperToSocialUsers();
		}

		private void AddMoneyRequestFromHelper()
		{
			var requestId = "Helper_001";	// hardcoded because only few requests happen
			if (The.SocialDatabase.Requests.Find(request => (request.Id == requestId)) == null)
			{
				The.SocialDatabase.AddRequest(new SocialRequest
				{
					Id = requestId,
					FriendId = "@Helper",
					Type = SocialRequestType.Send500Coins.GetId(),
					Message = SocialRequestType.Send500Coins.GetMessage()
				});
			}

			AddHelperToSocialUsers();
		}

		/// <summary>
		/// The helper user is added only if no user with the same id exists, so repeated syncs
		/// never duplicate it.
		/// </summary>
		private void AddHelperToSocialUsers()
		{
			var helper = SocialUser.CreateHelper();
			var user = The.SocialDatabase.Users.Find(u => u.Id == helper.Id);
			if (user == null)
			{
				The.SocialDatabase.Users.Add(helper);
			}
		}

		/// <summary>
		/// Gold is refreshed only when its flag is set. RefreshResources then checks the resource
		/// flag itself.
		/// </summary>
		protected void RefreshMoneyAndResources(bool immediate = true, RefreshFlags flags = RefreshFlags.All)
		{
			if ((flags & RefreshFlags.Gold) != 0)
			{
				RefreshMoney(immediate);
			}
			
			// Called for every flag value, because key building resources are refreshed whatever
			// the flags are.
			RefreshResources(immediate, flags);
		}

		/// <summary>
		/// Subtracts the coins still held back by flying stuff, so the counter excludes coins that
		/// have not landed yet.
		/// </summary>
		protected void RefreshMoney(bool immediate = true)
		{
			RefreshMoneyWithDefferedGoldIncome(flyingStuff.DefferedGoldIncome, immediate);
		}

		/// <summary>
		/// Turns a gold bunch into a coin amount through config, with hard levels priced
		/// separately, and subtracts it like coins in flight.
		/// </summary>
		protected void RefreshMoneyWithDefferedGoldBunchIncome(int goldBunch, bool isHardLevelReward, bool immediate = true)
		{
			RefreshMoneyWithDefferedGoldIncome(The.Config.GetCoins(goldBunch, isHardLevelReward), immediate);
		}

		protected void RefreshMoneyWithDefferedGoldIncome(int coinsAmount, bool immediate = true)
		{
			// The counter shows gold minus the coins still in flight, so it rises as the coins
			// land. For example, with 1500 gold and 200 in flight it shows 1300.
			resourcesBar.CoinsUpdater.Set(The.Progress.Gold - coinsAmount, immediate);
		}

		/// <summary>
		/// Only the first resource type has a counter in the bar, and it shows the amount minus
		/// what is still flying.
		/// </summary>
		protected void RefreshResources(bool immediate = true, RefreshFlags flags = RefreshFlags.All)
		{
			if ((flags & RefreshFlags.Resources) != 0)
			{
				resourcesBar.Res1Updater.Set(GetResourceValueAccordingFlight(ResourceType.Resource1), immediate);
			}
			// Key buildings refresh their resource display even when only gold was requested.
			keyBuildings.RefreshResources();
		}

		public int GetResourceValueAccordingFlight(ResourceType resource)
		{
			// Resources still flying are subtracted in the same way as gold.
			return cityData.Resources[resource] - flyingStuff.CurrentlyFlyingResources[resource];
		}

		/// <summary>
		/// Builds the map content in frame-sized steps. The yields split it into bar and scene,
		/// flying stuff and bullets, then camera and key buildings, then arrival and late tasks.
		/// Later steps use objects built in earlier ones.
		/// </summary>
		protected virtual IEnumerator<object> SetupControls(AsyncAsset mapSceneAsyncAsset = null)
		{
			resourcesBar = new ResourcesBar(Root["ResBar"], City);
			InitializeChapterName();

			// The BG widget becomes the map. It takes hit tests, ignores the mouse outside its
			// bounds and accepts input through its descendants.
			map = Root["BG"];
			map.Layer = 15;
			map.HitTestTarget = true;
			map.Input.AcceptMouseBeyondWidget = false;
			map.Input.AcceptMouseThroughDescendants = true;
			map.Presenter = new CustomMapPresenter();

			highlighting = new Highlighting(Root["Highlight"]);
			// Uses the prefetched scene instance when given, otherwise loads the city's map scene
			// from the bundle.
			var mapScene = mapSceneAsyncAsset != null ? (Widget)mapSceneAsyncAsset.Instance :
				(Widget)Node.CreateFromAssetBundle(this.City.MapScenePath());
			PreProcessMapScene(mapScene);
			mapScene.Layer = 15;
			// The map widget takes the size of the scene's Map child, which sets the area the
			// camera works over.
			map.Size = mapScene["Map"].Size;
			map.AddNode(mapScene);
			// Moves the scene so that its Map child is centred in the frame. For example, Map at
			// (700,1000) with size (1200,1800) gives an offset of (100,100), so the scene moves to
			// (-100,-100).
			var offset = mapScene["Map"].Position - mapScene["Map"].Size / 2;
			mapScene.Position = offset * -1f;
			
			var common = mapScene["Common"];
			// The Idle marker is applied at once and the animation is then stopped, so Common
			// rests in its idle pose without playing.
			if (common.Animations.TryFind(null, out Animation anim))
			{
				anim.TryRun("Idle");
				common.ApplyAnimationImmediately();
				anim.IsRunning = false;
			}

			// A taken offer drops its article's resources from the offer widget toward the next
			// key building, with the camera following the middle resource.
			offers = new Offers(City, this, map,
				offerVisual =>
				{
					flyingStuff.DropResources(offerVisual.Config.Article, offerVisual.Widget, keyBuildings.NextToBuild,
						() => RefreshMoneyAndResources(false, RefreshFlags.Resources), () => RefreshMoneyAndResources(false, RefreshFlags.Resources),
						GetFollowMiddleFlyingResourceLamda());
					RefreshMoneyAndResources();
				},
				TakeMapSnapshot);

			object bulletTag = null;
			// Yielding a null value waits for one frame.
			yield return bulletTag;
			// A full-size, zero-pivot frame at the map origin holds resources that fly across the
			// map.
			var flyingStuffHandler = new Frame();
			flyingStuffHandler.Size = map.Size;
			flyingStuffHandler.Pivot = Vector2.Zero;
			flyingStuffHandler.Position = Vector2.Zero;
			map.PushNode(flyingStuffHandler);

			// The options bind flight sources and targets to fixed nodes of the shell screen, such
			// as the resource bar, the collection button and the lives indicator.
			flyingStuff = new FlyingStuff(new FlyngStuffOptions
			{
				FlyingResourcesContainer = Root["FlyingResources"],
				FlyingResourceOnMapContainer = flyingStuffHandler,
				FlyingStars = Root["FlyingStars"],
				StopFx = GetCollectFXGroup(),
				Res01FlyingTarget = Root["ResBar/>Res01"],
				PlaysetsButton = Root["BtnCollection"],
				LivesIndicator = Root["BtnLives"]
			});
			// Gift boxes need flying stuff, so they are built after it. Bullets then receive them.
			giftBoxes = new GiftBoxes(City, map, flyingStuff);
			bullets = new Bullets();
			// Whatever bullets.Init returns is yielded next, so the camera is built only after
			// that wait.
			bulletTag = bullets.Init(City, map.Find<Frame>("Bullets"), (level, subLevel) => BulletClicked(level, subLevel), areCoinsAndResourcesDisabledOnTheMap, giftBoxes, areTiersDisabledOnTheMap, levels);

			yield return bulletTag;
			// The camera is created after the bullets, because the start view depends on the last
			// enabled bullet.
			camera = new Camera(Root, map);
			travelPortals = new TravelPortals(map, City, camera, Root.Tasks, Close);
			// Falls back to the camera's own position when no bullet is enabled.
			Vector2 targetCameraPosition = bullets.LastEnabled?.Root.Position ?? camera.Position;
			// The saved view is restored only if its scale is positive and the last enabled bullet
			// is less than 0.66 screen heights from the saved position in Y. For example, with a
			// height of 1000 the difference must be under 660. Otherwise the camera starts at the
			// bullet at minimum scale.
			if (cityData.MapViewScale > 0 && targetCameraPosition.Y - cityData.MapViewPos.Y < The.World.Height * 0.66f)
			{
				camera.SetView(cityData.MapViewPos, cityData.MapViewScale.Clamp(The.Config.MapScaleMin, The.Config.MapScaleMax), cityData.MapViewScale.Clamp(The.Config.MapScaleMin, The.Config.MapScaleMax));
			}
			else
			{
				camera.SetView(targetCameraPosition, The.Config.MapScaleMin, The.Config.MapScaleMin);
			}
	
			// The buy coins button is hidden when the coins shop page is empty for an underage
			// player.
			Root["BtnBuyCoins"].Visible = !Shop.IsEmptyAndUnderage((int) IapIndex.Coins);
			Root["BtnBuyCoins"].Clicked = OnBtnStoreClick;
			livesControl = new LivesControl(Root["LivesGroup"]["Lives"], OnBtnLivesClick);
			// The callbacks, in order, handle buy taps, build taps, a no-op, construction
			// completion, the resource count net of flights, and taps without enough resources.
			keyBuildings = new KeyBuildings(
				City,
				Root,
				map,
				camera,
				bullets,
				giftBoxes,
				offers,
				flyingStuff,
				isProgressAdvanced,
				id =>
				{
					TakeMapSnapshot();
					// Only one key building task can run at a time, and taps made while one runs
					// are ignored.
					if (!Root.Tasks.AnyTagged(kbRelatedTaskTag))
					{
						if (TutorialDialog.Instance != null)
						{
							TutorialDialog.Instance.Close();
							Root.Tasks.Add(SetupKeyBuilding_BuyButtonClick(id), kbRelatedTaskTag);
						}
						else if (!closing && CanShowPopups())
						{
							Root.Tasks.Add(SetupKeyBuilding_BuyButtonClick(id), kbRelatedTaskTag);
						}
					}
				},
				id =>
				{
					if (!Root.Tasks.AnyTagged(kbRelatedTaskTag))
					{
						TakeMapSnapshot();
						if (TutorialDialog.Instance != null)
						{
							TutorialDialog.Instance.Close();
							Root.Tasks.Add(SetupKeyBuilding_BuildButtonClick(id), kbRelatedTaskTag);
						}
						else if (!closing && CanShowPopups())
						{
							Root.Tasks.Add(SetupKeyBuilding_BuildButtonClick(id), kbRelatedTaskTag);
						}
					}
				},
				id => { },
				AfterKBConstructedTask,
				() => GetResourceValueAccordingFlight(ResourceType.Resource1),
				resourcesLeftToCollect =>
				{
					// Without enough resources, the player is sent to a reachable untaken offer if
					// one exists, otherwise to the battery diagram.
					if (offers.FirstReachableAndUntaken != null)
					{
						Root.Tasks.Add(ShowOffer());
					}
					else
					{
						new ResourcesDiagramDialog(UnlockKbDiagramType.Battery);
					}
				});
			// Taking a collectible drops its reward from the collectible toward the next key
			// building, with no camera follow.
			collectibles = new Collectibles(City, map, visual =>
			{
				flyingStuff.DropResources(visual.Сonfig.Reward, visual.Root, keyBuildings.NextToBuild,
					() => RefreshMoneyAndResources(false, RefreshFlags.Resources), () => RefreshMoneyAndResources(false, RefreshFlags.Resources), null);
				RefreshMoneyAndResources();
			}, camera);
			yield return null;
			// The arrival sequence may start here and put the camera in flight, which the check
			// below looks at.
			SetupArrival();

			if (AreUncompletedBulletsShouldBeHidden())
			{
				bullets.EnsureHiddenBulletsAreHidden();
			}

			// Advanced progress flies to the last enabled bullet only when arrival has not already
			// started a camera flight.
			if (!camera.IsInFlight)
			{
				if (isProgressAdvanced)
				{
					var lastEnabled = bullets.LastEnabled;
					if (lastEnabled != null)
					{
						camera.ZoomAndFlyTo(lastEnabled.CameraCenter, -1);
					}
				}
			}

			// On-enter tutorials run as a late task tagged BeforeLevelChangeTag. The collection
			// sync runs every frame.
			Root.LateTasks.Add(ShowOnEnterMapTutorials(), BeforeLevelChangeTag);
			Root.LateTasks.Add(SyncCollectionVisualsTask());

			fbGroup = Root["FBRadioGroup"];
			mapScene.TryRunAnimation("Start");

			// Bonus cities hide the collection button and show a single-use button that returns to
			// the previously visited city.
			if (City.Meta().IsBonus)
			{
				Root["Collection"].Visible = false;
				var group = Root["BackFromBonusChapter"];
				group.Visible = true;
				var button = (Button)group["BtnBackFromBonusChapter"];

				// The handler detaches itself, so a second tap during loading does nothing. The
				// stored previous city is consumed, and AndysRoom is used when none is stored.
				void OnBackFromBonusChapterClicked()
				{
					button.Clicked -= OnBackFromBonusChapterClicked;
					var previouslyVisitedCity = The.World.Components.Get<PreviouslyVisitedCityComponent>();
					var cityToReturnTo = City.AndysRoom;
					if (previouslyVisitedCity != null)
					{
						cityToReturnTo = previouslyVisitedCity.City;
						The.World.Components.Remove(previouslyVisitedCity);
					}
					// The new map closes this one before fading out and opens the playset list on
					// top of itself.
					new MapLoader(new MapLoaderOptions
					{
						City = cityToReturnTo,
						DeltaThreshold = 200,
						BeforeFadeOut = map =>
						{
							leaveMusicPlayingOnClose = true;
							Close();
							new PlaysetListDialog(map.Close, cityToReturnTo);
						}
					});
				}

				button.Clicked += OnBackFromBonusChapterClicked;
			}

			// Deeplinks queued before loading are handled once here, and MonitorDeeplinkingTask
			// keeps polling for new ones.
			HandleDeeplinks();
			Root.LateTasks.Add(MonitorDeeplinkingTask());
			UpdateKnownCities();
			Root.Tasks.Add(NewContentDialog.CreateContentDialogIfNecessaryTask(this, NewContentDialogClosedHandler));

			Root.LateTasks.Add(ShowKBTapAnimation());
		}

		/// <summary>
		/// If any known common city is not completed, the known list is replaced with the whole
		/// configured city order.
		/// </summary>
		void UpdateKnownCities()
		{
			foreach (City city in The.Progress.KnownCommonCities)
			{
				if (!CityTools.IsCompleted(city))
				{
					The.Progress.KnownCommonCities = The.Config.CityOrder.ToList();
					break;
				}
			}
		}

		/// <summary>
		/// A loaded new-content dialog closes the map.
		/// </summary>
		private void NewContentDialogClosedHandler(bool loaded)
		{
			if (loaded)
			{
				// Set before Close so that no child dialog opens in between.
				closing = true; // to avoid opening childDialog
				Close();
			}
		}

		/// <summary>
		/// Never ends by itself and stops only with Root's late tasks.
		/// </summary>
		IEnumerator<object> SyncCollectionVisualsTask()
		{
			while (true)
			{
				RefreshCollectionVisuals();
				yield return null;
			}
		}

		/// <summary>
		/// Returns the per-resource start callback. w is the flying widget, i its index and n the
		/// count in the batch.
		/// </summary>
		FlyingStuff.OnStartFlyingDelegate GetFollowMiddleFlyingResourceLamda()
		{
			return (w, i, n, startPos) =>
			{
				// When the last resource departs, the flag that FireRewardedFlyingTask waits on is
				// cleared.
				if (i == n - 1)
				{
					isAllResourcesDeparted = false;
				}
				// Once the resources cover the next key building, the camera follows the middle
				// resource of an upward flight. For example, with n = 7 it follows index 3.
				// NextToBuild must not be null here.
				if (cityData.Resources[ResourceType.Resource1] >= keyBuildings.NextToBuild.Cost)
				{
					if (i == n / 2 && (startPos - camera.Position).Y < 0)
					{
						w.Tasks.Add(Task.Repeat(() =>
						{
							camera.ZoomAndFlyTo(w["Res"]);
							return true;
						}));
					}
				}
			};
		}
		
		/// <summary>
		/// Shows the offer diagram first. Once it has disappeared, the first reachable untaken
		/// offer is read again and gets either the offer tip or the complete-levels tip.
		/// </summary>
		IEnumerator<object> ShowOffer()
		{
			var dialog = new ResourcesDiagramDialog(UnlockKbDiagramType.Offer);
			yield return dialog.WaitForDisappear();
			// Read after the dialog closes, since the offer state may have changed while it was
			// open.
			var offer = offers.FirstReachableAndUntaken;
			if (offer.IsReached())
			{
				yield return ShowOfferTip(offer);
			}
			
			else
			{
				yield return CompleteLevelsToUnlockOfferTip(offer);
			}
		}
		
		/// <summary>
		/// Marks the branch's unfinished bullets as done, flies to the last one and shows a tap
		/// hint on it. Dragging is locked and the marble lock is lifted until the dialog closes.
		/// </summary>
		IEnumerator<object> CompleteLevelsToUnlockOfferTip(Offers.OfferVisual offer)
		{
			lockMarblesDueTutorial = false;
			// The branch is chosen by the offer's unlocking level in the offer's city. The loop
			// below looks it up again in the current city.
			var offerBranch = CityTools.GetConfig(offer.City).Branches.First(b => b.UnlockingLevel == offer.Config.UnlockingLevel);
			// Bullet levels are zero-based, so the level is UnlockingLevel - 1. The hint goes on
			// the last bullet of the branch.
			var highlightedBullet = bullets.GetBullet(offer.Config.UnlockingLevel - 1, offerBranch.Levels.Count - 1);
			var tapHintWidget = highlightedBullet.Root;
			camera.SetDragLock(true);

			var tutorialData = new TutorialData
			{
				IsCentered = false,
				Position = TutorialData.PositionMode.Automatic,
				Accent = Accent.HeavyFade,
				Highlight = Highlight.FingerSingleTap,
				Text = "[]Complete this level to get more resources for a few coins!",
				HideCloseButton = true,
				HideGotItButton = true,
				HighlightPositionFunc = () => tapHintWidget.CalcCenterInSpaceOf(Root),
				BubbleWidgetOffsetFunc = w => tapHintWidget.CalcAABBInSpaceOf(Root).Height * Vector2.Down * 0.3f,
			};

			// For example, with 1 of 3 branch levels completed, bullets 1 and 2 are marked and
			// only bullet 1 plays the red button animation.
			var completedCount = cityData.BranchLevels[offer.Config.UnlockingLevel - 1].Count;
			var branch = CityTools.GetConfig(City).Branches.First(b => b.UnlockingLevel == offer.Config.UnlockingLevel);
			// Marks every remaining branch bullet as done. The red button animation runs only on
			// the first one.
			for (int i = completedCount; i < branch.Levels.Count; i++)
			{
				var bullet = bullets.GetBullet(offer.Config.UnlockingLevel - 1, i);
				yield return ShowBulletStageDoneTask(bullet.Root, i == completedCount);
			}

			// The camera flies to the hint bullet, and the dialog opens only after the flight
			// ends.
			camera.ZoomAndFlyTo(tapHintWidget);
			yield return Task.WaitWhile(() => camera.IsInFlight);

			var dialog = NewTutorialDialog(tutorialData);
			// Input is limited to the hinted bullet until the dialog is closed. Its button closes
			// the dialog.
			tapHintWidget.Input.RestrictScope();
			yield return ShowAccent(tapHintWidget, dialog.Root["AccentCenter"]);
			var bulletButton = tapHintWidget.Find<Button>("BulletButton");
			bulletButton.Clicked += CloseDialog;
			while (!dialog.IsClosed)
			{
				yield return null;
			}
			tapHintWidget.Input.DerestrictScope();
			bulletButton.Clicked -= CloseDialog;
			camera.SetDragLock(false);
			lockMarblesDueTutorial = true;

			void CloseDialog() => dialog.Close();
		}

		/// <summary>
		/// Each marked bullet waits 0.1 seconds, so the marks appear one after another.
		/// </summary>
		private static IEnumerator<object> ShowBulletStageDoneTask(Widget widget, bool showRedButtonAnimation)
		{
			widget["Ring"].RunAnimation("Stage_2_Done");
			if (showRedButtonAnimation)
			{
				widget["RedButton"].RunAnimation("Stage_2_Done");
			}
			yield return 0.1f;
		}
		
		/// <summary>
		/// Clones the accent, places it on the bullet and scales it from zero to 0.65 over 5
		/// frames. The Show marker starts at frame 0 and Show_Stop stops the animation at frame 5.
		/// </summary>
		IEnumerator<object> ShowAccent(Widget bulletWidget, Widget accentWidget)
		{
			var accent = (Widget) accentWidget.Clone();
			var container = new Widget();

			container.Nodes.Add(accent);
			accent.Visible = true;
			accent.Layer = 22;
			accent.Position = bulletWidget.CalcCenterInSpaceOf(accentWidget.Parent.AsWidget);

			// Two spline keys define the grow animation, and ResetCache makes the animator use the
			// keys just added.
			var scaleAnimator = new Vector2Animator();
			scaleAnimator.TargetPropertyPath = "Scale";
			scaleAnimator.Keys.Add(new Keyframe<Vector2>(0, Vector2.Zero, KeyFunction.Spline));

			var scale = Vector2.One * 0.65f;
			scaleAnimator.Keys.Add(new Keyframe<Vector2>(5, scale, KeyFunction.Spline));
			scaleAnimator.ResetCache();

			// The markers go on the container, whose Show animation drives the accent's scale
			// animator.
			container.Markers.Add(new Marker("Show", 0));
			container.Markers.Add(new Marker("Show_Stop", 5, MarkerAction.Stop));
			accent.Animators.Add(scaleAnimator);

			// The container is added next to the accent template, in the same parent space used
			// for the position above.
			accentWidget.Parent.AddNode(container);
			yield return container.RunAnimation("Show");
		}
		
		/// <summary>
		/// Runs at most once. It is marked shown only when the first reachable untaken offer is
		/// already reached, and the tip follows.
		/// </summary>
		IEnumerator<object> ShowOfferTutorial()
		{
			if (TutorialTypeExtensions.IsShown(TutorialType.OfferReached))
			{
				yield break;
			}

			var offer = offers.FirstReachableAndUntaken;
			if (offer.IsReached())
			{
				// Marked shown before the tip, so it will not repeat even if the tip is cut short.
				TutorialTypeExtensions.SetAsShown(TutorialType.OfferReached);
				yield return ShowOfferTip(offer);
			}
			else
			{
				yield break;
			}
		}
		
		/// <summary>
		/// Flies to the offer, lifts its button into Root at layer 23 for the tutorial, lets only
		/// that button close the dialog, then puts the button back where it was.
		/// </summary>
		IEnumerator<object> ShowOfferTip(Offers.OfferVisual offer)
		{
			var tapHintWidget = offer.Button;
			camera.ZoomAndFlyTo(tapHintWidget);
			// Input is blocked for the whole flight, and the view is then snapped to minimum
			// scale.
			using (new LockingFrame(The.World))
			{
				yield return Task.WaitWhile(() => camera.IsInFlight);
				camera.SetView(camera.Position, The.Config.MapScaleMin, The.Config.MapScaleMin, true);
			}

			var highlightedWidget = offer.Button;
			var savedPosition = highlightedWidget.Position;
			var savedParent = highlightedWidget.ParentWidget;
			// Parent, index, position and layer are saved so the widget can be put back. Meanwhile
			// it is lifted into Root at layer 23 so it draws above the tutorial fade.
			var savedIndex = highlightedWidget.ParentWidget.Nodes.IndexOf(highlightedWidget);
			int savedLayer = highlightedWidget.Layer;
			highlightedWidget.Position = highlightedWidget.CalcPositionInSpaceOf(Root);
			highlightedWidget.Layer = 23;
			highlightedWidget.Unlink();
			Root.PushNode(highlightedWidget);
			var dialog = NewTutorialDialog(
				new TutorialData
				{
					IsCentered = false,
					Position = TutorialData.PositionMode.Automatic,
					Accent = Accent.HeavyFade,
					Highlight = Highlight.FingerSingleTap,
					Text = "[]Get a lot of resources for a few coins here!",
					HideCloseButton = true,
					HideGotItButton = true,
					PreferedHightlightAngle = -90,
					HighlightPositionFunc = () => tapHintWidget.CalcCenterInSpaceOf(Root),
					BubbleWidgetOffsetFunc = w => tapHintWidget.CalcAABBInSpaceOf(Root).Height * Vector2.Down * 0.5f,
					BubbleLayer = Layer.Dialog
				});
			// Only the offer button takes input while the tutorial is open, and tapping it closes
			// the dialog.
			offer.Button.Input.RestrictScope();
			offer.Button.Clicked += dialog.Close;
			while (!dialog.IsClosed)
			{
				yield return null;
			}
			offer.Button.Clicked -= dialog.Close;
			offer.Button.Input.DerestrictScope();
			// Layer, position and parent slot are restored after the dialog closes, in the same
			// order they were changed.
			highlightedWidget.Layer = savedLayer;
			
			highlightedWidget.Position = savedPosition;
			highlightedWidget.Unlink();
			savedParent.Nodes.Insert(savedIndex, highlightedWidget);
		}

		/// <summary>
		/// Points at the Rex button on the third key building. The button layer is raised for the
		/// hint and the tutorial is marked shown afterwards.
		/// </summary>
		IEnumerator<object> ShowTapAnimationTutorial()
		{
			// Index 2 is the third key building in the list.
			var kb = keyBuildings[2];
			var buildingWidget = kb.Widget;
			var tapAnimationButton = buildingWidget.Find<Button>("BtnTapRex");
			var tapAnimationWidget = buildingWidget.Find<Widget>("Char_Rex");

			int savedButtonLayer = tapAnimationButton.Layer;
			tapAnimationButton.Layer = 23;

			// The button is the tap target and the Rex widget is the part lifted above the fade.
			yield return ShowButtonClickTutorial(tapAnimationButton, tapAnimationWidget, "[]Some objects on the map react if you tap them. Try to tap on Rex!");

			tapAnimationButton.Layer = savedButtonLayer;
			TutorialTypeExtensions.SetAsShown(TutorialType.FirstTapAnimation);
		}

		/// <summary>
		/// Same lift-and-restore sequence as ShowOfferTip, but the widget lifted can differ from
		/// the button that receives input, and no click handler closes the dialog here.
		/// </summary>
		IEnumerator<object> ShowButtonClickTutorial(Button button, Widget widget, string text)
		{
			var tapHintWidget = button.ParentWidget;
			camera.ZoomAndFlyTo(tapHintWidget);
			using (new LockingFrame(The.World))
			{
				yield return Task.WaitWhile(() => camera.IsInFlight);
				camera.SetView(camera.Position, The.Config.MapScaleMin, The.Config.MapScaleMin, true);
			}

			var highlightedWidget = widget;
			var savedPosition = highlightedWidget.Position;
			var savedParent = highlightedWidget.ParentWidget;
			var savedIndex = highlightedWidget.ParentWidget.Nodes.IndexOf(highlightedWidget);
			int savedLayer = highlightedWidget.Layer;
			highlightedWidget.Position = highlightedWidget.CalcPositionInSpaceOf(Root);
			highlightedWidget.Layer = 23;
			highlightedWidget.Unlink();
			Root.PushNode(highlightedWidget);
			var dialog = NewTutorialDialog(
				new TutorialData
				{
					IsCentered = false,
					Position = TutorialData.PositionMode.Bottom,
					Accent = Accent.HeavyFade,
					Highlight = Highlight.FingerSingleTap,
					Text = text,
					HideCloseButton = true,
					HideGotItButton = true,
					PreferedHightlightAngle = -90,
					HighlightPositionFunc = () => tapHintWidget.CalcCenterInSpaceOf(Root),
					BubbleWidgetOffsetFunc = w => tapHintWidget.CalcAABBInSpaceOf(Root).Height * Vector2.Down * 0.5f,
					BubbleLayer = Layer.Dialog
				});

			// Input is limited to the button until the dialog closes.
			button.Input.RestrictScope();

			while (!dialog.IsClosed)
			{
				yield return null;
			}

			button.Input.DerestrictScope();
			highlightedWidget.Layer = savedLayer;

			highlightedWidget.Position = savedPosition;
			highlightedWidget.Unlink();
			savedParent.Nodes.Insert(savedIndex, highlightedWidget);
		}

		/// <summary>
		/// Wraps the after-construction task. IsBuildingKb is cleared before it for a non-final
		/// building, and after it in every case.
		/// </summary>
		IEnumerator<object> AfterKBConstructedTask(bool allKeyBuildingsBuilt, int buildingId)
		{
			if (!allKeyBuildingsBuilt)
			{
				IsBuildingKb = false;
			}
			yield return AfterKeyBuildingConstructedTask(buildingId, allKeyBuildingsBuilt);
			IsBuildingKb = false;
		}

		/// <summary>
		/// Pays for a key building. Its state is set and the cost subtracted first, then the
		/// flights animate the cost. The build flow is queued only after every flight has finished.
		/// </summary>
		IEnumerator<object> SetupKeyBuilding_BuyButtonClick(int buildingId)
		{
			var config = cityConfig.KeyBuildings[buildingId];
			// Resources are subtracted and the bar refreshed before the flights start. The flights
			// only animate the cost.
			cityData.KeyBuildings[buildingId].State = KbState.ReachedAndCollected;
			cityData.Resources.Substract(config.Cost);
			Kontagent.FireResourceChangedEvent(Kontagent.Location.Map, -config.Cost[ResourceType.Resource1], "res1", "", false);
			RefreshMoneyAndResources();
			var isFinished = false;
			int collectedCount = 0;
			int partsCount = 0;
			// FlyResources returns the number of flight parts, which the per-flight callback uses.
			partsCount = flyingStuff.FlyResources(config.Cost, keyBuildings[buildingId],
				() =>
				{
					// On each flight finish
					if (!isFinished)
					{
						collectedCount++;
						Mathf.Clamp((float)collectedCount / partsCount, 0, 1);
					}
				},
				() =>
				{
					// On all flights finished
					isFinished = true;
				});
			// Waits until the all-flights callback has fired.
			yield return Task.WaitWhile(() => !isFinished);
			// The state is set again after the flights and then matched by the building's visuals.
			cityData.KeyBuildings[buildingId].State = KbState.ReachedAndCollected;
			yield return keyBuildings[buildingId].MakeStateAndVisualStateConsistent();
			Root.Tasks.Add(SetupKeyBuilding_BuildButtonClick(buildingId), kbRelatedTaskTag);
		}

		/// <summary>
		/// Starts building only when lives allow it. Otherwise NeedLives opens and may queue this
		/// task again on close.
		/// </summary>
		IEnumerator<object> SetupKeyBuilding_BuildButtonClick(int buildingId)
		{
			// With no lives, NeedLives is shown. The build is retried only if lives are above 0
			// when that dialog closes.
			if (The.Progress.Lives == 0 && !The.Progress.InfiniteLives())
			{
				TakeMapSnapshot();
				childDialog = NeedLives.Show(City, () =>
				{
					if (The.Progress.Lives > 0)
					{
						LivesChanged();
						RefreshMoneyAndResources(false, RefreshFlags.Gold);
						Root.Tasks.Add(SetupKeyBuilding_BuildButtonClick(buildingId), kbRelatedTaskTag);
					}
				});
				yield break;
			}
			// The build runs inside a locking frame and under the key building tag, so other key
			// building taps are ignored while it runs.
			Root.Tasks.Add(ExecuteTaskWithLockingFrame(SetupKeyBuilding(buildingId)), kbRelatedTaskTag);
		}

		/// <summary>
		/// Hides the UI, flies to the building, shows its intro dialog and then the start level
		/// dialog. The UI comes back only if the player did not press play.
		/// </summary>
		IEnumerator<object> SetupKeyBuilding(int buildingId)
		{
			// The animated Hide transition is used, and yielding the widget waits for it to end.
			var buildUi = HideUi(true, false);
			yield return buildUi;
			var dialog = new KBDialog(City, buildingId, GetIntroKBScenario(buildingId));
			dialog.Root.Visible = false;
			Dialog.DialogFrame dialogRoot = dialog.Root;
			// The dialog stays hidden and does not update while the camera flies to the building.
			dialogRoot.IsSkipUpdate = true;

			var widget = keyBuildings[buildingId].Widget;
			// The dialog is created before the flight, but it stays hidden and skips updates until
			// the camera arrives.
			camera.ZoomAndFlyTo(widget.CalcPositionInSpaceOf(map), 1, false);
			yield return Task.WaitWhile(() => camera.IsInFlight);
			TakeMapSnapshot();

			dialog.Root.Visible = true;
			dialog.AssignMapSnapshot();
			dialogRoot.IsSkipUpdate = false;
			childDialog = dialog;
			// The map is hidden while the dialog is shown, and made visible again when it closes.
			dialog.OnAfterShow += () => map.Visible = false;
			dialog.Closed += () => map.Visible = true;
			yield return dialog.WaitForDisappear();

			GameScreen.GameScreen gameScreen = null;

			TakeMapSnapshot();

			// Set only by the play callback. It decides the music and UI handling after the dialog
			// closes.
			bool isPlayClicked = false;
			// The play callback builds a tracker for the key building level, with Close passed in,
			// and returns its game screen.
			var startLevelDialog = new StartLevelDialog(
				() =>
				{
					isPlayClicked = true;
					var tracker = new KeyBuildingLevelTracker(
						City,
						levels,
						levels.KeyBuildings[buildingId],
						buildingId,
						Close,
						GetOutroKBScenario(buildingId),
						City.GetKBCharsConfig(buildingId), false, null);
					gameScreen = tracker.GameScreen;
					return gameScreen;
				}, () => RefreshMoneyAndResources(), new TierIdentity(City, 0, buildingId, null, 0), levels.KeyBuildings[buildingId][0],
				GetIntroKBScenario(buildingId).Cues.Last().Character, GetIntroKBScenario(buildingId).Cues.Last().ShowHandler);
			startLevelDialog.AssignMapSnapshot();
			// Closed is set by the dialog's close handler, and the wait below ends on it.
			bool closed = false;
			startLevelDialog.Closed += () =>
			{
				if (!isPlayClicked)
				{
					PlayCityMusic(City);
				}
				closed = true;
			};
			yield return Task.WaitWhile(() => !closed);
			// When play was pressed, the map waits for the game screen to initialise before the
			// task ends.
			if (gameScreen != null)
			{
				yield return gameScreen.WaitForInitialization();
			}
			// A dialog closed without playing restores the UI and the current key building
			// visuals.
			if (!isPlayClicked)
			{
				ShowUi();
				keyBuildings.ShowCurrentVisualStates();
			}
		}

		/// <summary>
		/// Hook for subclasses to change the map scene before it is given a layer, sized and added
		/// to the map.
		/// </summary>
		protected virtual void PreProcessMapScene(Widget map)
		{
		}

		/// <summary>
		/// Returns true when the arrival sequence starts. That happens with no completed levels, no
		/// advance, arrival not yet shown and an arrival widget present, or when the cheat forces
		/// it.
		/// </summary>
		protected virtual bool SetupArrival()
		{
			Widget arrival = map.TryFind<Widget>(ArrivalAnimationName);
			// A cheatShowCutscene value of -2 forces the arrival sequence.
			if ((cityData.Levels.Count == 0 && !isProgressAdvanced && !cityData.ArrivalShown && arrival != null) || cheatShowCutscene == -2)
			{
				Kontagent.FireEvent(Kontagent.Category.Saga, "world", "", Kontagent.StatsAction.Start, 0, new GroupStandard(), new GroupLocation(City), new GroupUserStats(The.Progress), new GroupBalances(null), new GroupFlags(), new GroupAbTest());
				Kontagent.FireEvent(Kontagent.Category.Saga, "scene", "", Kontagent.StatsAction.Start, 0, new GroupStandard(), new GroupLocation(City), new GroupUserStats(The.Progress), new GroupBalances(null), new GroupFlags(), new GroupAbTest());
				ArrivalAnimationBegun();
				StartAnimatedSequence(arrival, () =>
				{
					Root.Tasks.Add(FinishArrival());
				});

				// AndysRoom starts without the intro dialog, and other cities show it alongside
				// the arrival.
				if (City != City.AndysRoom)
				{
					ShowIntroDialog();
				}

				return true;
			}

			// When no arrival plays, its widget is unlinked so it does not stay in the map.
			arrival?.Unlink();
			return false;
		}

		/// <summary>
		/// Ends the sequence, unlocks the buttons, marks arrival as shown so it plays once per
		/// city, and waits until the map is on top again.
		/// </summary>
		IEnumerator<object> FinishArrival()
		{
			StopAnimatedSequence();
			ArrivalAnimationFinished();
			cityData.ArrivalShown = true;
			disableBackButtonHandling = false;
			// The task keeps running until no other dialog is above the map.
			yield return Task.WaitWhile(() => Dialog.Top != this);
		}

		/// <summary>
		/// Polls every second while the map is on top and every 0.5 seconds otherwise. It stops
		/// after a deeplink that loads another city.
		/// </summary>
		IEnumerator<object> MonitorDeeplinkingTask()
		{
			while (true)
			{
				if (!IsTopDialog() || closing)
				{
					yield return 0.5f;
					continue;
				}
				if (HandleDeeplinks())
				{
					break;
				}
				yield return 1f;
			}
		}

		/// <summary>
		/// Checks the shop, inbox, map and gift deeplinks in that order and handles each one
		/// queued. It returns true only when a map deeplink starts loading another city.
		/// </summary>
		bool HandleDeeplinks()
		{
			// Each handled deeplink is removed from the queue, so it is acted on once.
			string shopDeeplink = DeeplinkManager.Instance.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Shop);
			if (!string.IsNullOrWhiteSpace(shopDeeplink))
			{
				OpenShop();
				DeeplinkManager.Instance.RemoveDeeplinkFromQueue(shopDeeplink);
			}

			string inboxDeeplink = DeeplinkManager.Instance.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Inbox);
			if (!string.IsNullOrWhiteSpace(inboxDeeplink))
			{
				BtnMessagesClicked();
				DeeplinkManager.Instance.RemoveDeeplinkFromQueue(inboxDeeplink);
			}

			string mapDeeplink = DeeplinkManager.Instance.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Map);
			if (!string.IsNullOrWhiteSpace(mapDeeplink))
			{
				string[] keyValuArr = mapDeeplink.Split('/');
				// The map deeplink has the form "x/City" or "x/City/tier", and the city name is
				// matched case-insensitively. An unlocked and available other city is loaded, and
				// true is returned so monitoring stops.
				if (keyValuArr.Length >= 2 && Enum.TryParse(keyValuArr[1], true, out City sceneToLoad))
				{
					if (sceneToLoad != City && CityTools.IsUnlocked(sceneToLoad) && sceneToLoad.IsAvailable())
					{
						DeeplinkManager.Instance.RemoveDeeplinkFromQueue(mapDeeplink);
						new MapLoader(new MapLoaderOptions
						{
							City = sceneToLoad,
							AfterFadeIn = Close,
							DeltaThreshold = 200f
						});
						return true;
					}

					if (keyValuArr.Length >= 3)
					{
						int targetTier;
						if (int.TryParse(keyValuArr[2], out targetTier))
						{
							// The tier is one-based. For example, 3 flies to bullets[2], and it
							// must satisfy 0 < tier < bullets.Count.
							if (targetTier > 0 && targetTier < bullets.Count)
							{
								camera.ZoomAndFlyTo(bullets[targetTier - 1].CameraCenter, 1);
							}
						}
						DeeplinkManager.Instance.RemoveDeeplinkFromQueue(mapDeeplink);
					}
				}
			}

			// A gift deeplink of the form "x/code" passes the code to the promo check. The link is
			// removed even when it has no code part.
			string giftDeeplink = DeeplinkManager.Instance.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Gift);
			if (!string.IsNullOrWhiteSpace(giftDeeplink))
			{
				string[] keyValueArr = giftDeeplink.Split('/');
				if (keyValueArr.Length >= 2)
				{
					// Only the second path part is used as the promo code.
					PromoManager.CheckPromoCodes(keyValueArr[1]);
				}

				DeeplinkManager.Instance.RemoveDeeplinkFromQueue(giftDeeplink);
			}

			return false;
		}

		protected string ArrivalAnimationName => "ArrivalAni";

		/// <summary>
		/// Places the camera at minimum scale over the last enabled bullet, or the last visible
		/// one, before the arrival animation.
		/// </summary>
		protected virtual void ArrivalAnimationBegun()
		{
			// Show camera above the last opened bullet.
			var lastEnabled = bullets.LastEnabled ?? bullets.LastVisible;
			
			if (lastEnabled != null)
			{
				// Transforming half the CameraCenter size gives the centre of that widget in the
				// space of the scene's Map node.
				var pos = lastEnabled.CameraCenter.CalcTransitionToSpaceOf(map["Map"]) * (lastEnabled.CameraCenter.Size / 2);
				camera.SetView(pos, The.Config.MapScaleMin, The.Config.MapScaleMin);
			}
		}

		protected virtual void ArrivalAnimationFinished()
		{
		}

		/// <summary>
		/// Always returns true, so the back press never reaches the base handler.
		/// </summary>
		protected override bool HandleAndroidBackButton()
		{
			// An open in-game menu closes first. Otherwise, while back handling is enabled and the
			// map is not closing, the exit confirmation is shown.
			if (inGameMenuControl.Opened)
			{
				inGameMenuControl.Hide();
			}
			else if (!disableBackButtonHandling)
			{
				if (!closing)
				{
					ShowExitFromGameConfirmation();
				}
				return true;
			}
			return true;
		}

		/// <summary>
		/// Confirming passes the back press on to the platform activity.
		/// </summary>
		void ShowExitFromGameConfirmation()
		{
			new ExitConfirmation("[2449]Exit from game placeholder", () =>
			{
				// The flag is set only around this call, so the base activity handles just this
				// one press.
				Application.CallBaseAndroidActivityOnBackPressed = true;
				ActivityDelegate.Instance.Activity.OnBackPressed();
				Application.CallBaseAndroidActivityOnBackPressed = false;
			});
		}

		/// <summary>
		/// Ignored while closing. Otherwise it marks closing, disables menu clicks and crossfades
		/// to a new main menu, closing the map inside the crossfade.
		/// </summary>
		void OnBtnExitToMenuClick()
		{
			if (closing)
			{
				return;
			}
			OnClosing();
			inGameMenuControl.DisableClicks = true;
			// The map closes inside the crossfade callback, so the new menu replaces it only after
			// the fade.
			new ScreenCrossfade(() =>
			{
				Close();
				new MainMenu();
			});
		}

		protected void OnClosing()
		{
			closing = true;
		}

		/// <summary>
		/// NeedLives opens over a hidden map. When it closes, the view is saved, a sync starts and
		/// lives and gold are refreshed.
		/// </summary>
		void OnBtnLivesClick()
		{
			TakeMapSnapshot();
			childDialog = NeedLives.Show(City, () =>
			{
				SaveViewPosAndApplicationData();
				LivesChanged();
				RefreshMoneyAndResources(false, RefreshFlags.Gold);
			});
			// The map is hidden while the dialog is visible and shown again when it closes.
			childDialog.OnAfterShow += () => map.Visible = false;
			childDialog.Closed += () => map.Visible = true;
		}

		void OnBtnStoreClick()
		{
			if (CanShowPopups())
			{
				OpenShop();
			}
		}
		
		/// <summary>
		/// Takes a snapshot and opens the shop once prepared. The shop's close callback either
		/// restores this map or reloads it if it was closed meanwhile.
		/// </summary>
		private void OpenShop()
		{
			TakeMapSnapshot();
			childDialog = Shop.Prepare(price =>
			{
				new Shop(City, (sender, auto) =>
				{
					// The map may have closed while the shop was open. Then a new map is loaded
					// and its root is put into the shop's old slot in the parent.
					if (IsClosed)
					{
						var parent = sender.Root.Parent;
						int dialogIndex = parent.Nodes.IndexOf(sender.Root);
						new MapLoader(
							new MapLoaderOptions
							{
								City = City,
								IgnoreChecksAndLoadFast = true,
								BeforeFadeOut = map => parent.Nodes.Insert(dialogIndex, map.Root)
							});
					}
					else
					{
						// The root was hidden when the shop appeared and is shown again here.
						Root.Visible = true;
						RefreshMoneyAndResources();
						LivesChanged();
					}
					Toolbox.LogCustomPlacement("map_open", Toolbox.CustomPlacementType.Default);
				}).OnAfterShow = () => Root.Visible = false;

				// Clear Shop button highlight
				shopButtonHighlight = false;
			});
		}

		/// <summary>
		/// Runs construction inside a locking frame. The last key building in the list does not
		/// return the camera to the last bullet.
		/// </summary>
		public virtual void ConstructKeyBuilding(int buildingId, KBDialogScenario kbDialogScenario)
		{
			// Returns the camera to the last bullet unless this is the last key building.
			bool requiredReturnToLastBullet = buildingId != keyBuildings.Last().Index;
			Root.Tasks.Add(ExecuteTaskWithLockingFrame(ConstructKeyBuildingTask(buildingId, kbDialogScenario, requiredReturnToLastBullet)));
		}

		/// <summary>
		/// Delegates to KeyBuildings, passing the snapshot action and a finish callback that sends
		/// the scene-end analytics event, refreshes the counters and saves with a sync.
		/// </summary>
		protected IEnumerator<object> ConstructKeyBuildingTask(
			int buildingId,
			KBDialogScenario kbDialogScenario,
			bool requiredReturnToLastBullet = true)
		{
			yield return keyBuildings.ConstructKeyBuildingTask(buildingId, kbDialogScenario, TakeMapSnapshot, requiredReturnToLastBullet,
				() =>
				{
					Kontagent.FireEvent(Kontagent.Category.Saga, "scene", "", Kontagent.StatsAction.End, 0, new GroupStandard(), new GroupLocation(City), new GroupUserStats(The.Progress), new GroupBalances(null), new GroupFlags(), new GroupAbTest());
					RefreshMoneyAndResources();
					SaveViewPosAndApplicationData();
				});
		}

		/// <summary>
		/// Decides whether hidden bullets may be revealed, reveals them unless uncompleted bullets
		/// must stay hidden, then updates collectibles and unlocks tiers for the replay tip.
		/// </summary>
		protected virtual IEnumerator<object> AfterKeyBuildingConstructedTask(int buildingId, bool allKeyBuildingsBuilt)
		{
			// A mutable box, because bullets.EnsureHiddenBulletsAreShown is given the value it
			// holds.
			var hasToShowHiddenBullets = new TaskResult<bool> { Value = true };
			if (allKeyBuildingsBuilt)
			{
				hasToShowHiddenBullets.Value = false;
			}
			else if (OnAfterKeyBuildingConstructed != null)
			{
				// Every subscriber is asked, and one true answer is enough to keep hidden bullets
				// hidden.
				foreach (var d in OnAfterKeyBuildingConstructed.GetInvocationList())
				{
					var res = ((Func<int, bool>)d)(buildingId);
					if (res)
					{
						hasToShowHiddenBullets.Value = false;
					}
				}
			}

			if (!AreUncompletedBulletsShouldBeHidden())
			{
				yield return bullets.EnsureHiddenBulletsAreShown(hasToShowHiddenBullets.Value, camera);
			}
		    
			// Collectibles are told about the construction whatever happened with the bullets.
			collectibles.HandleKeyBuildingConstruction(buildingId);

			// Show Replay button TIP
			bool needToShowReplayTip = buildingId == 2 && !TipTypeExtensions.IsShown(TipType.ReplayLevelsTip) &&
				City == City.AndysRoom;
			// Happens once, after the third key building in AndysRoom, and unlocks bullet tiers.
			if (needToShowReplayTip)
			{
				bullets.UnlockTiers();
			    TipTypeExtensions.SetAsShown(TipType.ReplayLevelsTip);
			}
		}
		
		/// <summary>
		/// True when the most recently opened key building exists and is not built. For example,
		/// two opened gives index 1, and uncompleted bullets stay hidden while that building is
		/// unbuilt.
		/// </summary>
		private bool AreUncompletedBulletsShouldBeHidden()
		{
			// Index of the most recently opened key building. Uncompleted bullets stay hidden
			// while it is not built.
			var currentBullet = KeyBuildings.OpenedCount(City) - 1;
			return currentBullet >= 0 && currentBullet < cityData.KeyBuildings.Count && !cityData.KeyBuildings[currentBullet].IsBuilt;
		}

		/// <summary>
		/// Shows and starts the sequence widget and locks every button under Root. The lock key
		/// goes into one field, so StopAnimatedSequence frees the key of the latest sequence.
		/// </summary>
		void StartAnimatedSequence(Widget ani, Action onFinish, string markerId = "Start")
		{
			ani.Visible = true;
			ani.RunAnimation(markerId);
			Root.Tasks.Add(HandleAnimationSequence(ani, onFinish));
			animationSequenceLockKey = LockButtons();
		}

		/// <summary>
		/// Runs the sequence until its Break marker is passed or it stops, then calls onFinish, or
		/// StopAnimatedSequence when there is none.
		/// </summary>
		IEnumerator<object> HandleAnimationSequence(Widget ani, Action onFinish)
		{
			while (!Toolbox.HasAnimationPassedMarkerOrStopped(ani, "Break"))
			{
				// The animation pauses whenever another dialog covers the map and resumes at
				// normal speed when it is on top again.
				ani.AnimationSpeed = IsTopDialog() ? 1 : 0;
				yield return null;
			}

			ani.AnimationSpeed = 1;
			if (onFinish != null)
			{
				onFinish();
			}
			else
			{
				StopAnimatedSequence();
			}
		}

		/// <summary>
		/// The button lock key taken by StartAnimatedSequence, and released by
		/// StopAnimatedSequence.
		/// </summary>
		int animationSequenceLockKey;
		void StopAnimatedSequence()
		{
			camera.SetCameraWidget(null);
			UnlockButtons(animationSequenceLockKey);
		}

		/// <summary>
		/// Locking twice with the same key disables things once. An exclusive button disables every
		/// other button on the map and saves their previous states.
		/// </summary>
		protected void LockBullets(BulletLockKey lockKey, Button exclusiveButton = null)
		{
			// Bullets and key buildings are disabled only when the key is new to the list.
			if (!bulletLocks.Contains(lockKey))
			{
				bulletLocks.Add(lockKey);
				bullets.SetEnabledAll(false);
				keyBuildings.SetEnableAll(false);
			}
			// A later exclusive button replaces the saved data of an earlier one.
			if (exclusiveButton != null)
			{
				var masks = Toolbox.DisableAllButtonsExcept(map, exclusiveButton);
				exclusiveButtonData = new ExclusiveButtonData(exclusiveButton, masks);
			}
		}

		/// <summary>
		/// Everything is re-enabled only when the last key is removed. Removing a key that is not
		/// held changes nothing unless the list is already empty.
		/// </summary>
		protected void UnlockBullets(BulletLockKey lockKey)
		{
			if (bulletLocks.Contains(lockKey))
			{
				bulletLocks.Remove(lockKey);
			}
			// With no keys left, button states saved by an exclusive lock are restored before
			// bullets and key buildings are enabled again.
			if (bulletLocks.Count == 0)
			{
				if (exclusiveButtonData != null)
				{
					Toolbox.SetEnabledStateBackForButtons(exclusiveButtonData.ButtonLocks);
					exclusiveButtonData = null;
				}
				bullets.SetEnabledAll(true);
				keyBuildings.SetEnableAll(true);
			}
		}

		/// <summary>
		/// Levels not yet completed have tier 0. For example, with 4 completed levels, id 4 returns
		/// 0.
		/// </summary>
		protected int GetTier(int levelId)
		{
			if (levelId >= cityData.Levels.Count)
			{
				return 0;
			}
			return cityData.Levels[levelId].tier;
		}

		/// <summary>
		/// Runs only when the flag is set and clears it, so the warning is checked once per
		/// request.
		/// </summary>
		public void DoCheckInboxLimit()
		{
			if (CheckInboxLimit.HasValue && CheckInboxLimit.Value)
			{
				// Warns when the gift count is within 5 of the limit. For example, with a limit of
				// 100 it warns at 95 or more.
				if (The.SocialDatabase.GiftCount >= The.Config.InboxGiftLimit - 5)
				{
					new AlertDialog(("[6493]You have {0} messages in your envelope and the limit is {1}").Localize(The.SocialDatabase.GiftCount, The.Config.InboxGiftLimit)).WaitForDisappear();
				}
				CheckInboxLimit = false;
			}
		}

		/// <summary>
		/// Empty rewards only check the inbox limit. Rewards for a bullet not on this map are
		/// ignored. Gold or resources start the reward handling.
		/// </summary>
		public void ShowRewards(Rewards rewards, bool updateGoldCountBeforeFly = true)
		{
			if (rewards.AreEmpty)
			{
				DoCheckInboxLimit();
				return;
			}

			// Rewards whose level and sublevel have no bullet on this map stop here, before the
			// inbox check.
			if (bullets[rewards.level, rewards.sublevel] == null)
			{
				return;
			}

			DoCheckInboxLimit();
			// A reward with neither a gold bunch nor resources needs no flights.
			if (rewards.goldBunch > 0 || !rewards.resources.IsEmpty)
			{
				HandleGoldAndResourcesReward(rewards.level, rewards.sublevel, rewards.goldBunch, rewards.resources,
					rewards.FinishMapViewFirstResourcesTutorial, updateGoldCountBeforeFly, rewards.isHardLevelReward);
			}
		}

		/// <summary>
		/// Completes the level visually and plays the coin and resource flights with camera zooms.
		/// The avatar logic waits for those flights through taskWaitTag.
		/// </summary>
		protected void HandleGoldAndResourcesReward(int level, int? sublevel, int goldBunch, Resources resources, bool finishMapViewFirstResourcesTutorial, bool updateGoldCountBeforeFly = true, bool isHardLevelReward = false)
		{
			// A way to wait until both resource and gold animations are finished.
			// Depending on animation times, leveling up music will play either after gold or after resource flight.
			var taskWaitTag = new object();
			// Set inside FireRewardedFlyingTask just before the flights start, and read by the
			// bullet's completion callback.
			bool areResourcesDropped = false;
			// Coin amount of the bunch. Zero coins means no coin flight.
			var coins = The.Config.GetCoins(goldBunch, isHardLevelReward);
			if (updateGoldCountBeforeFly)
			{
				RefreshMoneyWithDefferedGoldBunchIncome(goldBunch, isHardLevelReward);
			}

			// True when goldBunch is exactly one more than the key tier of this level.
			bool firstTimeKey = goldBunch == cityConfig.GetKeyTier(level, sublevel) + 1;
			// Collectibles are updated before the resources are added to the city data.
			collectibles.HandleTierCompletion(flyingStuff, level, sublevel, firstTimeKey, bullets);
			OnAfterGoldReward.SafeInvoke();
			cityData.Resources.Add(resources);
			Kontagent.FireResourceChangedEvent(Kontagent.Location.Map, resources[ResourceType.Resource1], "", "res1", true);
			Root.Tasks.Add(FireRewardedFlyingTask(), taskWaitTag);
			// The callback lets the bullet wait until FireRewardedFlyingTask starts the resource
			// drop.
			bullets.CompleteLevel(level, sublevel, () => areResourcesDropped, goldBunch == 0);
			// taskWaitTag lets avatar flights wait until FireRewardedFlyingTask has finished.
			FlyAvatarOnProgressAdvance(true, taskWaitTag, finishMapViewFirstResourcesTutorial);
			
			// Waits 0.5 seconds, then handles resources, coins and zoom. It waits until every
			// resource has departed and the coins have landed before zooming out.
			IEnumerator<object> FireRewardedFlyingTask()
			{
				yield return 0.5f;
				if (!resources.IsEmpty)
				{
					resourcesBar.Expand();
				}
				// If the next key building is already collected, the resources are shown in the
				// bar at once and cleared, so no drop flight starts.
				if (keyBuildings.NextToBuild != null)
				{
					if (keyBuildings.NextToBuild.Data.State == KbState.Collected || keyBuildings.NextToBuild.Data.State == KbState.ReachedAndCollected)
					{
						RefreshResources(false, RefreshFlags.Resources);
						resources.Clear();
					}
				}
				// Cleared by the coin flight's final callback. The zoom-out waits on it.
				bool isCoinsInFlight = false;
				DefferedGoldIncome defferedGoldIncome = null;
				if (coins > 0)
				{
					defferedGoldIncome = new DefferedGoldIncome(coins, flyingStuff);
				}
				RefreshMoney(true);

				// The camera zooms onto the bullet only when resources will fly toward a key
				// building that is not yet collected.
				if (keyBuildings.NextToBuild != null &&
					keyBuildings.NextToBuild.Data.State != KbState.Collected &&
					keyBuildings.NextToBuild.Data.State != KbState.ReachedAndCollected)
				{
					bulletsAreZoomed = true;
					yield return bullets.ZoomInToBulletTask(level, sublevel);
				}
				// From here the bullet's completion callback returns true, so its animation can
				// continue with the flights.
				areResourcesDropped = true;
				if (defferedGoldIncome != null)
				{
					isCoinsInFlight = true;
					flyingStuff.FlyBulletsCoins(defferedGoldIncome, level, sublevel, () => RefreshMoney(false), () =>
					{
						RefreshMoney(false);
						isCoinsInFlight = false;
					}, bullets);
				}
				if (!resources.IsEmpty)
				{
					resourcesBar.Expand();
					if (keyBuildings.NextToBuild != null &&
						keyBuildings.NextToBuild.Data.State != KbState.Collected &&
						keyBuildings.NextToBuild.Data.State != KbState.ReachedAndCollected)
					{
						// Set before the drop. The flight callback clears it when the last
						// resource departs, which releases the wait below.
						isAllResourcesDeparted = true;
						flyingStuff.DropResources(resources, level, sublevel, keyBuildings.NextToBuild,
							() => RefreshResources(false, RefreshFlags.Resources), () => RefreshResources(false, RefreshFlags.Resources),
							bullets, GetFollowMiddleFlyingResourceLamda());
					}
				}
				// The counter is refreshed again after the flights are queued.
				RefreshMoney(true);
				// Zooms out only after every resource has departed and the coins have landed.
				yield return Task.WaitWhile(() => isAllResourcesDeparted || isCoinsInFlight);
				yield return bullets.ZoomOutFromBulletTask(level, sublevel);
				bulletsAreZoomed = false;
				
				if (!resources.IsEmpty)
				{
					resourcesBar.Collapse();
				}
			}
		}
		
		/// <summary>
		/// True while FireRewardedFlyingTask keeps the camera zoomed on a bullet.
		/// SecondLevelCompletion waits for it to clear.
		/// </summary>
		private bool bulletsAreZoomed;

		/// <summary>
		/// Picks one avatar flow by the last enabled bullet's tier under advanced progress: tier 0
		/// is the first-completion flow and tier 1 the second. Without advance, only the pending
		/// resources tutorial may run.
		/// </summary>
		protected virtual void FlyAvatarOnProgressAdvance(bool openNextLevel, object taskTagToWaitFor, bool finishMapViewFirstResourcesTutorial)
		{
			// Waits until every resource has landed, shows the battery diagram until it closes,
			// then marks the resources tutorial shown.
			IEnumerator<object> FinishMapViewFirstResourcesTutorial()
			{
				yield return 0.5f;
				yield return Task.WaitWhile(() => !flyingStuff.CurrentlyFlyingResources.IsEmpty);
				yield return 0.5f;

				var dialog = new ResourcesDiagramDialog(UnlockKbDiagramType.Battery, true);
				while (!dialog.IsClosed)
				{
					yield return null;
				}

				TutorialTypeExtensions.SetAsShown(TutorialType.MapViewFirstResources);
			}

			// Waits for all reward tasks with the given tag to end before the resources tutorial.
			IEnumerator<object> FinishMapViewFirstResourcesWithFlyTutorialWait()
			{
				yield return Task.WaitWhile(() => Root.Tasks.AnyTagged(taskTagToWaitFor));

				yield return FinishMapViewFirstResourcesTutorial();
			}

			// LastEnabled must exist here. Tier 0 takes the first-completion path and tier 1 the
			// second.
			if (isProgressAdvanced && bullets.LastEnabled.Tier == 0)
			{
				Root.Tasks.Add(ExecuteTaskWithLockingFrame(FirstLevelCompletion()));
			}
			else if (isProgressAdvanced && bullets.LastEnabled.Tier == 1)
			{
				// The current key building may be null, and then no avatar flies.
				var kb = keyBuildings.Current;
				kb?.PrepareAvatarForFlight(bullets.LastEnabled);

				// Waits for the resource flights and the bullet zoom to end and for the
				// notification prompt, then has the camera follow the avatar flying from the
				// bullet until it lands.
				IEnumerator<object> SecondLevelCompletion()
				{
					yield return Task.WaitWhile(() => !flyingStuff.CurrentlyFlyingResources.IsEmpty || bulletsAreZoomed);
					
					yield return NotificationPromt.ShowNotificationPromtIfRequired();

					// The camera follows the avatar container only while the flight runs, and is
					// released afterwards.
					var avatar = kb?.FlyAvatarFrom(bullets.LastEnabled);
					if (avatar != null)
					{
						camera.SetCameraWidget(avatar["AvatarContainer"]);
						yield return avatar;
						camera.SetCameraWidget(null);
					}
				}

				Root.Tasks.Add(ExecuteTaskWithLockingFrame(SecondLevelCompletion()));
			}
			else if (finishMapViewFirstResourcesTutorial)
			{
				// Only the resources tutorial remains when no avatar flow applies.
				Root.Tasks.Add(FinishMapViewFirstResourcesWithFlyTutorialWait());
			}

			// Prepares the avatar on the previous bullet, waits for reward tasks, tutorials and
			// the notification prompt, flies the avatar, and may open the next level
			// automatically.
			IEnumerator<object> FirstLevelCompletion()
			{
				var currentBullet = bullets.LastEnabled;
				currentBullet.PrepareAvatarForFlight(bullets.GetPreviousBullet(currentBullet).Root["AvatarGroup"]);
				yield return Task.WaitWhile(() => Root.Tasks.AnyTagged(taskTagToWaitFor));

				// Used to detect whether any start level dialog opened while this task waited.
				var startLevelCount = StartLevelDialog.ShowPerSessionCounter;

				if (finishMapViewFirstResourcesTutorial)
				{
					yield return FinishMapViewFirstResourcesTutorial();
				}

				// Show notification promt 
				yield return NotificationPromt.ShowNotificationPromtIfRequired();

				yield return currentBullet.FlyAvatarFrom(bullets.GetPreviousBullet(currentBullet), false);

				// While waiting for a box, the mark animation replaces the wait for flights.
				if (isWaitingForBox)
				{
					yield return currentBullet.Root.FindNode("AvatarGroup").RunAnimation("ShowMark");
				}
				else
				{
					yield return Task.WaitWhile(() => flyingStuff.IsSomethingFlying);
				}

				// The next level opens automatically only if no start-level dialog opened in the
				// meantime and no gift box is reached.
				if (StartLevelDialog.ShowPerSessionCounter == startLevelCount && openNextLevel)
				{
					if (!giftBoxes.Any(gb => gb.Data.State == GiftBoxState.Reached))
					{
						var bullet = currentBullet;
						BulletClicked(bullet.Index, null, skipSound: true);
					}
				}
			}
		}

		/// <summary>
		/// Holds a locking frame over Root while the given task runs, and stops the frame's updater
		/// by tag when it ends.
		/// </summary>
		protected IEnumerator<object> ExecuteTaskWithLockingFrame(IEnumerator<object> task)
		{
			using (var lockingFrame = new LockingFrame(Root))
			{
				// The updater is tagged with the frame itself, so stopping it here does not touch
				// other tasks.
				TaskList.Current.Add(UpdateLockingFrameTask(lockingFrame), lockingFrame);
				yield return task;
				TaskList.Current.StopByTag(lockingFrame);
			}

			IEnumerator<object> UpdateLockingFrameTask(LockingFrame frame)
			{
				while (true)
				{
					// The locking frame is active only while the map is the topmost visible
					// dialog, so dialogs above it still get input.
					frame.Enabled = Dialog.VisibleDialogs.LastIndexOf(this) == Dialog.VisibleDialogs.Count - 1;
					yield return null;
				}
			}
		}

		/// <summary>
		/// Each frame reveals the hidden bullets that the ribbon roll has passed, with their gift
		/// boxes and branches, until every hidden bullet is visible.
		/// </summary>
		public IEnumerator<object> ShowHiddenBulletsMonitoring(IReadOnlyList<Bullets.Bullet> hiddenBullets, Dictionary<int, List<Bullets.Bullet>> hiddenBranchBullets, TaskList tasks)
		{
			bool existsHiddenBullets = true;
			var ribbonRollSplineGear = map.Find<RibbonRollSplineGear>("GearRoll");
			// The available gift boxes are listed once at the start. Each one is shown when the
			// bullet at its spawn level is revealed.
			var gifts = giftBoxes.GetAvailable().ToList();
			while (existsHiddenBullets)
			{
				existsHiddenBullets = false;
				foreach (var bullet in hiddenBullets)
				{
					if (bullet.Visible)
					{
						continue;
					}

					if (IsBulletOverRibbonRoll(bullet, ribbonRollSplineGear))
					{
						tasks.Add(bullets.ShowHiddenBullet(bullet.Root));
						// Shown without extra options. A bullet with no gift box on it skips this.
						gifts.FirstOrDefault(g => g.Data.SpawnLevel == bullet.Index)?.Show(false);
						// Branches get their own monitor on a gear named from the branch index.
						// For example, branch index 0 uses "Branch01Gear".
						if (hiddenBranchBullets.ContainsKey(bullet.Index) && bullets.TryGetBranchIndexFor(bullet.Index, out int branchIndex))
						{
							tasks.Add(ShowHiddenBranchBulletsMonitoring(hiddenBranchBullets[bullet.Index], tasks,
								map.Find<RibbonRollSplineGear>($"Branch{branchIndex + 1:D2}Gear"), bullet.Index));
						}
					}
					else
					{
						existsHiddenBullets = true;
					}
				}
				yield return null;
			}
		}

		/// <summary>
		/// Same reveal loop for one branch against its own gear. Afterwards it waits for the roll
		/// to stop and shows the offer tied to that branch.
		/// </summary>
		public IEnumerator<object> ShowHiddenBranchBulletsMonitoring(IReadOnlyList<Bullets.Bullet> hiddenBullets, TaskList tasks, RibbonRollSplineGear gear, int baseLevelIndex)
		{
			bool existsHiddenBullets = true;
			while (existsHiddenBullets)
			{
				existsHiddenBullets = false;
				foreach (var bullet in hiddenBullets)
				{
					if (bullet.Visible)
					{
						continue;
					}

					if (IsBulletOverRibbonRoll(bullet, gear))
					{
						tasks.Add(bullets.ShowHiddenBullet(bullet.Root));
					}
					else
					{
						existsHiddenBullets = true;
					}
				}
				yield return null;
			}

			// The roll counts as stopped once the gear offset is unchanged for two consecutive
			// frames. Then the offer unlocked at level baseLevelIndex + 1 is revealed.
			int unchangedLengthOffsetFrames = 0;
			float lastSplineLength = gear.PolylineLengthOffset;
			do
			{
				yield return null;
				if (gear.PolylineLengthOffset == lastSplineLength)
				{
					unchangedLengthOffsetFrames++;
				}
				else
				{
					unchangedLengthOffsetFrames = 0;
				}
				lastSplineLength = gear.PolylineLengthOffset;
			} while (unchangedLengthOffsetFrames < 2);

			// Offers unlock by one-based level, so the base level index is shifted by one. For
			// example, base index 4 matches UnlockingLevel 5.
			var offer = offers.Reachable.FirstOrDefault(o => o.Config.UnlockingLevel == baseLevelIndex + 1);
			if (offer != null)
			{
				offer.Widget.Visible = true;
				offer.Widget["ResChest"].RunAnimation("Show");
			}
		}

		/// <summary>
		/// Converts the bullet into spline space and measures the spline length to the nearest
		/// point.
		/// </summary>
		public static bool IsBulletOverRibbonRoll(Bullets.Bullet bullet, RibbonRollSplineGear gear)
		{
			// The gear's spline is the path along which the unrolled length is measured.
			var spline = gear.Spline;
			var bulletPosition = bullet.Root.CalcPositionInSpaceOf(spline);
			float lengthToBullet = spline.CalcSplineLengthToNearestPoint(bulletPosition);
			// A bullet counts as over the roll once the unrolled length passes its nearest point
			// on the spline.
			return gear.PolylineLengthOffset > lengthToBullet;
		}

		/// <summary>
		/// Reveals at once every hidden bullet and branch bullet not yet visible, without waiting
		/// for the roll. The branch map may be null.
		/// </summary>
		public static void EnsureHiddenBulletsAreShown(Bullets bullets, List<Bullets.Bullet> hiddenBullets, Dictionary<int, List<Bullets.Bullet>> hiddenBranchBullets, TaskList tasks)
		{
			foreach (var bullet in hiddenBullets)
			{
				if (!bullet.Visible)
				{
					tasks.Add(bullets.ShowHiddenBullet(bullet.Root));
				}
			}

			if (hiddenBranchBullets != null)
			{
				foreach (var bullet in hiddenBranchBullets.SelectMany(pair => pair.Value))
				{
					if (!bullet.Visible)
					{
						tasks.Add(bullets.ShowHiddenBullet(bullet.Root));
					}
				}
			}
		}

		/// <summary>
		/// Per-frame handler, added to Root.Updating by Loaded.
		/// </summary>
		void Update(float delta)
		{
			// The last visible bullet is passed to the camera's check, or null when none is
			// visible.
			camera.CheckForBrokenValues(bullets.LastVisible?.Root);
			if (Root.Input.WasKeyPressed(Key.Escape))
			{
				OnBtnExitToMenuClick();
			}

			// Wheel up or the equals key zooms out, and wheel down or minus zooms in. Both are
			// ignored while the camera is in flight.
			if (!camera.IsInFlight)
			{
				if (Root.Input.WasKeyPressed(Key.MouseWheelUp) || Root.Input.WasKeyPressed(Key.EqualsSign))
				{
					camera.ZoomOut();
				}
				if (Root.Input.WasKeyPressed(Key.MouseWheelDown) || Root.Input.WasKeyPressed(Key.Minus))
				{
					camera.ZoomIn();
				}
			}

			if (Globals.CheatsEnabled && Root.Input.WasKeyPressed(Key.M))
			{
				GetResourcesCheat();
			}

			// H flies to the second bullet, without the cheat gate used by the other debug keys.
			if (Root.Input.WasKeyPressed(Key.H))
			{
				camera.ZoomAndFlyTo(bullets[1].CameraCenter, 1);
			}

			// G opens or closes the goals panel when there is one.
			if (Root.Input.WasKeyPressed(Key.G) && Goals != null)
			{
				Goals.Opened = !Goals.Opened;
			}

			if (Globals.CheatsEnabled && Root.Input.WasKeyPressed(Key.Z))
			{
				AdjustTierCheat(true);
			}
			else if (Globals.CheatsEnabled && Root.Input.WasKeyPressed(Key.X))
			{
				AdjustTierCheat(false);
			}

			// A new touch restarts the long-tap tracking from its position.
			if (Input.WasTouchBegan(0))
			{
				longTapPosition = Input.MousePosition;
				longTapTimer = 0f;
			}

			if (Input.IsTouching(0))
			{
				longTapTimer += delta;
				// Moving more than 3 pixels restarts the long-tap timer. The cheat fires after
				// more than 1 second held still.
				if ((Input.MousePosition - longTapPosition).Length > 3f)
				{
					longTapPosition = Input.MousePosition;
					longTapTimer = 0f;
				}
				if (longTapTimer > 1f && Globals.CheatsEnabled)
				{
					longTapPosition = Input.MousePosition;
					longTapTimer = 0f;
					AdjustTierCheat(true);
				}
			}

			UpdateIndicatorState();

			// L adds a test request of a random type, redrawing until the type is not among the
			// three excluded ones.
			if (Globals.CheatsEnabled && Root.Input.WasKeyPressed(Key.L))
			{
				var excludedTypes = new[] { SocialRequestType.SendLife, SocialRequestType.AskForCoins, SocialRequestType.AskForLife };
				var allTypes = (SocialRequestType[])Enum.GetValues(typeof(SocialRequestType));
				SocialRequestType requestType;
				// Draws until the result is allowed, so at least one type outside the excluded
				// list must exist.
				do
				{
					requestType = allTypes[Mathf.RandomInt(allTypes.Length)];
				} while (excludedTypes.Contains(requestType));

				The.SocialDatabase.AccessToken = "TestToken";
				The.SocialDatabase.AddRequest(new SocialRequest
				{
					Id = "Test_" + Mathf.RandomInt(int.MaxValue),
					FriendId = "Test",
					Type = requestType.GetId(),
					Message = requestType.GetMessage()
				});
				RefreshMessagesButton();
			}

			// Runs every frame but does its work only once per interval.
			PeriodicUpdate(delta);

			// Positional sounds follow the camera position each frame.
			if (positionalSounds != null)
			{
				foreach (var ps in positionalSounds)
				{
					ps.UpdatePosition(camera.Position);
				}
			}

			// A closed child dialog is released here, which lets CanShowPopups pass again.
			if (childDialog != null && childDialog.IsClosed)
			{
				childDialog = null;
			}

			// The highlight countdown is floored at 0.
			highlightTimer = Mathf.Max(highlightTimer - delta, 0f);

			// RemoteStorage.CanShowPopups is written only when it differs from CanShowPopups.
			if (RemoteStorage.CanShowPopups && !CanShowPopups())
			{
				RemoteStorage.CanShowPopups = false;
				return;
			}

			if (!RemoteStorage.CanShowPopups && CanShowPopups())
			{
				RemoteStorage.CanShowPopups = true;
			}
		}

		/// <summary>
		/// Claims the completion reward once the city is complete, only when the map is idle, on
		/// top, can show popups and has nothing flying.
		/// </summary>
		void ShowCityCompletionIfRequired()
		{
			if (CityTools.IsCompleted(City) && !cityData.CityCompletionRewardClaimed && CanShowPopups() &&
				!ExistAnySignificantActivity() && Dialog.Top == this && !flyingStuff.IsSomethingFlying)
			{
				// Set before showing, so the next periodic tick cannot show it a second time.
				cityData.CityCompletionRewardClaimed = true;
				ShowCityCompletion();
			}
		}

		/// <summary>
		/// Runs the completion flow as a task: analytics event, optional final reward box, optional
		/// playset list, then the next city's portal and a map load.
		/// </summary>
		void ShowCityCompletion()
		{
			Root.Tasks.Add(ShowCityCompletionTask());

			IEnumerator<object> ShowCityCompletionTask()
			{
				Kontagent.FireEvent(Kontagent.Category.Saga, "world", "", Kontagent.StatsAction.End, 0, new GroupStandard(), new GroupLocation(City), new GroupUserStats(The.Progress), new GroupBalances(null), new GroupFlags(), new GroupAbTest());
				// Cities without a final reward skip the box and go straight to the portal.
				if (cityConfig.FinalReward != null && cityConfig.FinalReward.Any())
				{
					// Rewards are rolled from the configured list. The dialog shows them, and they
					// are applied only after it closes.
					var rewards = GiftBoxes.CalcRandomRewards(City, cityConfig.FinalReward.ToList());
					var giftBoxDialog = new GiftBoxDialog(rewards, true, City);
					yield return Task.WaitWhile(() => !giftBoxDialog.IsClosed);

					foreach (var reward in rewards)
					{
						reward.Apply();
					}

					// When a playset is among the rewards, the first one opens in the playset list
					// before the claim is saved.
					if (rewards.Any(r => r.Type == GiftBoxRewardType.Playset))
					{
						PlaysetModel.ResolvePlaysetById(rewards.First(r => r.Type == GiftBoxRewardType.Playset).Playset, out var playset, out _);
						var playsetListDialog = new PlaysetListDialog(Close, City, playset);
						yield return Task.WaitWhile(() => !playsetListDialog.IsClosed);
					}

					cityData.ClaimedFinalReward = true;
					ApplicationData.Instance.Save();
				}

				// After the reward, the next city is loaded, or the same city when there is no
				// next one. In both cases this map closes after the fade-in.
				travelPortals.OpenNextCityPortal();
				if (City.TryGetNext(out var nextCity))
				{
					new MapLoader(new MapLoaderOptions { City = nextCity, AfterFadeIn = Close, DeltaThreshold = 200f });
				}
				else
				{
					new MapLoader(new MapLoaderOptions { City = City, AfterFadeIn = Close, DeltaThreshold = 200f });
				}
			}
		}

		/// <summary>
		/// Shows alien rewards when not consumed, enabled by config or cheat, within the configured
		/// dates and level count, and only when the map is idle and on top.
		/// </summary>
		void ShowAlienRewardsIfRequired()
		{
			if (The.Progress.AlienRewardsConsumed)
			{
				return;
			}

			// A zero config value disables them unless the cheat forces them on.
			if (The.Config.AlienRewardsEnabled == 0 && !PromoCustomRewards.ForcedEnabledCheat)
			{
				return;
			}

			// MinValue and default mean unset, and any unset value blocks the rewards.
			if (The.Config.AlienRewardsDateStart != DateTime.MinValue &&
				The.Config.AlienRewardsDateEnd != DateTime.MinValue &&
				The.Config.AlienRewardsCity != default(City) &&
				The.Progress.GetCityData(The.Config.AlienRewardsCity).Levels.Count >= The.Config.AlienRewardsLevels &&
				CanShowPopups() && !ExistAnySignificantActivity() && Dialog.Top == this && !flyingStuff.IsSomethingFlying)
			{
				// Both date bounds are exclusive: exactly at the start or end time nothing is
				// shown.
				var now = TimeServer.GetTime(false);
				if (now > The.Config.AlienRewardsDateStart && now < The.Config.AlienRewardsDateEnd)
				{
					ShowAlienRewards();
				}
			}
		}

		/// <summary>
		/// Any task on Root without the non-significant tag counts, including reward and tutorial
		/// tasks.
		/// </summary>
		public bool ExistAnySignificantActivity()
		{
			// Any task without the non-significant tag counts as significant.
			return Root.Tasks.Any(task => task.Tag != nonSignificantActivityTaskTag);
		}

		/// <summary>
		/// Opens the rewards dialog as the child dialog. After it closes, a reward flies to the
		/// options button under a world input lock, then the aliens tutorial starts.
		/// </summary>
		void ShowAlienRewards()
		{
			var dialog = new PromoCustomRewards();
			childDialog = dialog;
			Root.Tasks.Add(ShowAlienRewardsTask());

			IEnumerator<object> ShowAlienRewardsTask()
			{
				// Coins are refreshed only after the dialog is closed.
				yield return dialog.WaitForClosed();
				RefreshMoney(false);
				using (new LockingFrame(The.World))
				{
					yield return 0.1f;
					flyingStuff.FlyAlienVO(dialog.Root["FlyRewardSource"], Root["BtnOptions"]);
					yield return Task.WaitWhile(() => flyingStuff.IsSomethingFlying);
				}
				new Options(true, null, true).StartAliensTutorial();
			}
		}

		/// <summary>
		/// The overflow past the interval is dropped, because the timer resets to zero and not to
		/// the remainder.
		/// </summary>
		void PeriodicUpdate(float delta)
		{
			timeFromLastPeriodicUpdate += delta;
			if (timeFromLastPeriodicUpdate < PeriodicUpdateInterval)
			{
				return;
			}

			timeFromLastPeriodicUpdate = 0f;
			livesControl.Update();
			ShowCityCompletionIfRequired();
			ShowAlienRewardsIfRequired();
			// The New badge stays visible while any playset item is unseen.
			Root["Collection/New"].Visible = !The.Progress.PlaysetProgress.WasAllItemsSeen();
		}

		/// <summary>
		/// Creates the intro dialog from a task, so it opens on the task run instead of inside the
		/// caller.
		/// </summary>
		protected void ShowIntroDialog()
		{
			Root.Tasks.Add(ShowIntroDialogTask());

			IEnumerator<object> ShowIntroDialogTask()
			{
				new IntroDialog(City);
				yield break;
			}
		}

		/// <summary>
		/// Sets the chapter name animation by city name and starts a task that fades the name when
		/// it overlaps the travel portal.
		/// </summary>
		void InitializeChapterName()
		{
			var chapterNameWidget = Root["SceneNameGroup/ChapterName"];
			// TryRunAnimation leaves the widget as it is when no marker matches the city name.
			chapterNameWidget.TryRunAnimation(City.ToString());
			chapterNameWidget.Tasks.Add(ChapterNameVisibilityTask());

			IEnumerator<object> ChapterNameVisibilityTask()
			{
				if (!City.Meta().IsCommon)
				{
					yield break;
				}

				// The chapter name fading starts only after every key building is built, checked
				// every 1.5 s.
				while (keyBuildings.NextToBuild != null)
				{
					yield return 1.5f;
				}

				// State for the fade loop: overlap, first-frame snap, current alpha and the last
				// camera position measured.
				bool isOverlapped = false;
				bool isFirstFrame = true;
				float alpha = 1f;
				Vector2? lastCameraPosition = null;
				while (true)
				{
					// Overlap is recomputed only after the camera has moved at least 5 units,
					// since the squared length is compared with 25.
					if (!lastCameraPosition.HasValue || (lastCameraPosition.Value - camera.Position).SqrLength >= 25f)
					{
						lastCameraPosition = camera.Position;
						isOverlapped = travelPortals.TravelToNextWidget != null &&
							travelPortals.TravelToNextWidget.CalcAABBInSpaceOf(The.World).Bottom > chapterNameWidget.CalcAABBInSpaceOf(The.World).Top;
					}

					// Fully hidden when overlapped and fully shown otherwise.
					float targetAlpha = isOverlapped ? 0f : 1f;
					float difference = targetAlpha - alpha;
					if (Math.Abs(difference) > 1e-06f)
					{
						if (isFirstFrame)
						{
							alpha = targetAlpha;
						}
						else
						{
							// Fades at 5 alpha per second, so a full fade takes 0.2 s. The first
							// frame snaps to the target instead.
							alpha = Mathf.Clamp(alpha + (difference >= 0f ? 1f : -1f) * 5f * Task.Current.Delta, 0f, 1f);
						}
						var color = chapterNameWidget.Color;
						// Alpha 0..1 becomes a byte. For example, 0.5 gives 127.5, which rounds to
						// 128 or 127 depending on the midpoint rounding used.
						color.A = (byte)(alpha * 255f).Round();
						chapterNameWidget.Color = color;
					}

					isFirstFrame = false;
					yield return null;
				}
			}
		}

		/// <summary>
		/// Cheat that raises or lowers the tier of the bullet under the mouse and reloads the map.
		/// When the node under the mouse is not a bullet, it constructs the key building it belongs
		/// to.
		/// </summary>
		void AdjustTierCheat(bool up)
		{
			if (WidgetContext.Current.NodeUnderMouse == null || closing)
			{
				return;
			}

			// The bullet id is on the parent of the node under the mouse, and a missing id becomes
			// an empty string.
			var bulletId = WidgetContext.Current.NodeUnderMouse.Parent.Id ?? "";
			// Ids are "Bullet_N" or "Bullet_N.M" and one-based. For example, "Bullet_12.2" gives
			// level 11 and sublevel 1.
			if (bulletId.Length > 7 && bulletId.Substring(0, 7) == "Bullet_")
			{
				bulletId = bulletId.Substring(7);
				var parts = bulletId.Split('.');
				int level = 1;
				int? sublevel = null;
				if (parts.Length > 1)
				{
					if (!int.TryParse(parts[0], out level))
					{
						return;
					}
					if (!int.TryParse(parts[1], out int sublevelNumber))
					{
						return;
					}
					sublevel = sublevelNumber - 1;
				}
				else if (!int.TryParse(bulletId, out level))
				{
					return;
				}

				// Converts the one-based bullet number to a zero-based level index.
				level--;
				// Advanced when the level lies beyond the completed count, so the reload plays the
				// advance flow.
				bool isAdvanced = cityData.Levels.Count <= level;
				if (!cityData.IsLevelCompleted(level, sublevel))
				{
					if (!up)
					{
						return;
					}

					// Missing earlier levels are filled with tier 1. For example, level index 5
					// with 3 completed adds two tier-1 entries, and one more entry is added below
					// for level 5 itself.
					while (cityData.Levels.Count < level)
					{
						cityData.Levels.Add(new LevelStats { tier = 1 });
					}

					// A main level gets one new entry. A sublevel pads its branch list up to that
					// sublevel.
					if (!sublevel.HasValue)
					{
						cityData.Levels.Add(new LevelStats());
					}
					else
					{
						var branchLevels = cityData.BranchLevels[level];
						while (branchLevels.Count <= sublevel.Value)
						{
							branchLevels.Add(new LevelStats());
						}
					}
				}

				// The stats now exist whether the level was completed before or was just added.
				var levelStats = cityData.GetLevel(level, sublevel);
				// Tiers stay within 0..3.
				if (levelStats.tier >= 3 && up || levelStats.tier <= 0 && !up)
				{
					return;
				}

				levelStats.tier += up ? 1 : -1;
				// Reaching tier 1 grants the boosters and power-ups unlocked at this level, as a
				// first completion would.
				if (levelStats.tier == 1 && up)
				{
					ResetBoostersAndPowerUps(level, level);
				}

				// The new tier is the gold bunch, so coins match the tier reached.
				int goldBunch = levelStats.tier;
				// The map closes before the gold changes, and the reward plays on the reloaded
				// map.
				Close();
				if (up)
				{
					The.Progress.GoldShift(The.Config.GetCoins(goldBunch, false));
				}

				// The reward flight runs on the new map only when raising the tier.
				new MapLoader(new MapLoaderOptions
				{
					City = City,
					IsAdvanced = isAdvanced,
					IgnoreChecksAndLoadFast = true,
					AfterFadeOut = map =>
					{
						if (up)
						{
							map.HandleGoldAndResourcesReward(level, sublevel, goldBunch, new Resources(), false, true, false);
						}
					}
				});
				return;
			}

			// Not a bullet: if the node belongs to a key building, construction starts with no
			// dialog scenario.
			var kb = keyBuildings.FindKBByWidget(WidgetContext.Current.NodeUnderMouse);
			if (kb != null)
			{
				ConstructKeyBuilding(kb.Index, null);
			}
		}

		/// <summary>
		/// Locks every button under Root except the given containers, and returns the key needed to
		/// unlock them.
		/// </summary>
		int LockButtons(params Node[] exceptContainers)
		{
			return LockButtons(Root, exceptContainers.AsEnumerable());
		}

		/// <summary>
		/// Takes a free key from the queue and locks with it.
		/// </summary>
		int LockButtons(Node root, IEnumerable<Node> exceptContainers)
		{
			// The queue holds 31 keys, so at most 31 locks can be held at the same time.
			int key = buttonsLockKeyQueue.Dequeue();
			LockButtons(key, root, exceptContainers);
			return key;
		}

		/// <summary>
		/// Walks the tree recursively and clears this key's enable bit and hit testing on each
		/// button found.
		/// </summary>
		void LockButtons(int key, Node root, IEnumerable<Node> exceptContainers)
		{
			// The in-game menu is hidden on every recursive call, not only at the top level.
			inGameMenuControl.Hide();
			// Excepted containers and their subtrees are skipped.
			foreach (var node in root.Nodes.Except(exceptContainers))
			{
				// Only Button nodes are changed, but the walk continues into every non-excepted
				// node.
				if (node is Button button)
				{
					button.EnableMask[key] = false;
					button.HitTestTarget = false;
				}
				LockButtons(key, node, exceptContainers);
			}
		}

		void UnlockButtons(int key)
		{
			// Every button below Root gets its hit testing back, whatever its state was before the
			// lock.
			foreach (var button in Root.DescendantsOf<Button>())
			{
				button.EnableMask[key] = true;
				button.HitTestTarget = true;
			}
			// The key goes back to the queue for reuse.
			buttonsLockKeyQueue.Enqueue(key);
		}

		/// <summary>
		/// True only when loaded, not closing, on top, with no tutorial or child dialog, the camera
		/// neither following nor drag-locked, and not waiting for a box.
		/// </summary>
		public bool CanShowPopups()
		{
			return IsLoaded && !closing && IsTopDialog() && TutorialDialog.Instance == null && childDialog == null &&
				!camera.IsFollowingWidget && !camera.IsDragLocked && !isWaitingForBox;
		}

		/// <summary>
		/// Adds 10000 gold and 10000 of each resource type, then refreshes the counters without
		/// snapping.
		/// </summary>
		void GetResourcesCheat()
		{
			The.Progress.GoldShift(10000);
			var resources = new Resources();
			Make.ListOfEnum<ResourceType>().ForEach(r => resources.Add(r, 10000));
			cityData.Resources.Add(resources);
			RefreshMoneyAndResources(false);
		}

		/// <summary>
		/// Restores the backup when the file exists, pausing Root updates during the restore, then
		/// reopens without advance and with music stopped.
		/// </summary>
		IEnumerator<object> TryToRestoreBackupTask()
		{
			if (File.Exists(ApplicationData.GetBackupDataFilePath()))
			{
				// Root skips updates while the backup is loading.
				Root.IsSkipUpdate = true;
				yield return ApplicationData.RestoreBackupTask();
				Root.IsSkipUpdate = false;
				Reopen(false, false);
			}
			else
			{
				new AlertDialog("Fail to restore backup. Do you have one?");
			}
		}

		/// <summary>
		/// Adds progress, resource, playset and alien reward cheat items. Most progress cheats
		/// reopen the map so the changed data is rebuilt.
		/// </summary>
		public override void FillDebugMenuItems(Menu menu)
		{
			base.FillDebugMenuItems(menu);

			var progressSection = menu.Section("Progress management");
			progressSection.Item("Backup profile", ApplicationData.SaveBackup);
			progressSection.Item("Restore profile backup", () => The.World.Tasks.Add(TryToRestoreBackupTask()));
			// AddCheatWithReopen reopens after the action, and this action also reopens with
			// advance itself.
			AddCheatWithReopen(progressSection, "Complete", () =>
			{
				CityTools.CheatComplete(City, The.Progress);
				ResetBoostersAndPowerUps(0, cityData.Levels.Count);
				Reopen(true, false);
			});
			AddCheatWithReopen(progressSection, "Complete 100%", CheatFullCompletion);
			AddCheatWithReopen(progressSection, "Unlock all levels", CheatUnlockAllLevels);
			AddCheatWithReopen(progressSection, "Unlock next KB", CheatUnlockNextKb);
			AddCheatWithReopen(progressSection, "Progress one tier for all levels", CheatProgressAllOneTier);
			AddCheatWithReopen(progressSection, "Regress one tier for all levels", CheatRegressAllOneTier);
			AddCheatWithReopen(progressSection, "Win all tiers of all levels", CheatWinAllLevels);
			AddCheatWithReopen(progressSection, "Win all tiers of ten levels", () => CheatWinNumberOfLevels(10, 3));
			AddCheatWithReopen(progressSection, "Win all tiers of current level", () => CheatWinNumberOfLevels(1, 3));
			AddCheatWithReopen(progressSection, "Win ten levels", () => CheatWinNumberOfLevels(10, 1));
			AddCheatWithReopen(progressSection, "Win current level", () => CheatWinNumberOfLevels(1, 1));
			AddCheatWithReopen(progressSection, "Make all Key buildings built", () => CheatBuildAllKeyBuildings(false));
			AddCheatWithReopen(progressSection, "Make all KB built except last", () => CheatBuildAllKeyBuildings(true));
			progressSection.Item("Reset city progress", () =>
			{
				City.CheatResetCurrentProgress(The.Progress);
				Reopen(false, false);
			});
			progressSection.Item("Reset tutorials", () =>
			{
				The.Progress.ShownTutorials.Clear();
				The.Progress.ShownTips.Clear();
			});
			progressSection.Item("Reset KB", () =>
			{
				for (int i = 0; i < cityData.KeyBuildings.Count; i++)
				{
					cityData.KeyBuildings[i] = new KeyBuildingData();
				}
				Reopen();
			});
			AddCheatWithReopen(progressSection, "Reset last kb", () =>
			{
				int lastIndex = cityData.KeyBuildings.Count - 1;
				cityData.KeyBuildings[lastIndex] = new KeyBuildingData();
				cityData.CityCompletionRewardClaimed = false;
			});
			// Marks closing and raises Closed before closing, then opens the main menu.
			progressSection.Item("Return to main menu", () =>
			{
				closing = true;
				Closed?.Invoke();
				Close();
				new MainMenu();
			});

			var resourceSection = menu.Section("Resource management");
			resourceSection.Item("Add many gold/resources", GetResourcesCheat);
			resourceSection.Item("Add 1000 Gold", () =>
			{
				The.Progress.GoldShift(1000);
				RefreshMoneyAndResources();
			});
			resourceSection.Item("Remove gold", () =>
			{
				The.Progress.GoldShift(-The.Progress.Gold);
				RefreshMoneyAndResources();
				Reopen();
			});
			resourceSection.Item("Remove resources", () =>
			{
				Make.ListOfEnum<ResourceType>().ForEach(r => cityData.Resources.Substract(cityData.Resources));
				Reopen();
			});
			resourceSection.Item("Add 1000 resources", () =>
			{
				Make.ListOfEnum<ResourceType>().ForEach(r => cityData.Resources.Add(r, 1000));
				Reopen();
			});
			resourceSection.Item("Add 500 resources", () =>
			{
				Make.ListOfEnum<ResourceType>().ForEach(r => cityData.Resources.Add(r, 500));
				Reopen();
			});
			resourceSection.Item("Add 100 resources", () =>
			{
				Make.ListOfEnum<ResourceType>().ForEach(r => cityData.Resources.Add(r, 100));
				Reopen();
			});
			resourceSection.Item("Add 50 resources", () =>
			{
				Make.ListOfEnum<ResourceType>().ForEach(r => cityData.Resources.Add(r, 50));
				Reopen();
			});
			resourceSection.Item("Add 10 resources", () =>
			{
				Make.ListOfEnum<ResourceType>().ForEach(r => cityData.Resources.Add(r, 10));
				Reopen();
			});
			resourceSection.Item("Refill lives", () =>
			{
				The.Progress.RestoreLives();
				ApplicationData.Instance.Save();
				LivesChanged();
			});
			resourceSection.Item("Remove all lives", () =>
			{
				The.Progress.Lives = 0;
				ApplicationData.Instance.Save();
				RefreshMoneyAndResources();
				Reopen();
			});
			resourceSection.Item("Remove one life", () =>
			{
				if (The.Progress.Lives > 0)
				{
					The.Progress.Lives--;
					ApplicationData.Instance.Save();
					RefreshMoneyAndResources();
					Reopen();
				}
			});
			resourceSection.Item("Get many boosters", () => SetBoostsAndPowerUpsCheat(100));
			resourceSection.Item("Remove boosters", () => SetBoostsAndPowerUpsCheat(0));

			var playsetsSection = menu.Section("Playsets management");
			playsetsSection.Item("Reset playsets progress", () =>
			{
				The.Progress.PlaysetProgress.ItemsProgress.Clear();
				The.Progress.PlaysetProgress.Unlock("Woody");
			});
			playsetsSection.Item("Unlock all playsets", () =>
			{
				The.Progress.PlaysetProgress.ItemsProgress.Clear();
				foreach (var config in PlaysetModel.PlaysetConfigs)
				{
					The.Progress.PlaysetProgress.Unlock(config, null);
					foreach (var item in config.Items)
					{
						The.Progress.PlaysetProgress.Unlock(config, item);
					}
				}
			});
			// Locked playsets get one unlock item each. Unlocked but incomplete ones get a
			// subsection with one item per locked item.
			foreach (var playset in PlaysetModel.PlaysetConfigs)
			{
				if (!playset.IsUnlocked())
				{
					playsetsSection.Item($"Unlock {playset.Name}", () => The.Progress.PlaysetProgress.Unlock(playset, null));
				}
				else if (!playset.IsComplete())
				{
					var playsetSection = playsetsSection.SubSection($"{playset.Name}");
					foreach (var item in playset.Items)
					{
						if (!item.IsUnlocked(playset))
						{
							playsetSection.Item($"Unlock {playset.Name}.{item.Name}", () => The.Progress.PlaysetProgress.Unlock(playset, item));
						}
					}
				}
			}

			// The menu labels reflect the current cheat and consumed state when the menu is built.
			var alienRewardsSection = menu.Section("Exclusive Alien rewards");
			alienRewardsSection.Item("Show", () => ShowAlienRewards());
			alienRewardsSection.Item(PromoCustomRewards.ForcedEnabledCheat ? "Un-force enable" : "Force enable", () =>
			{
				PromoCustomRewards.ForcedEnabledCheat = !PromoCustomRewards.ForcedEnabledCheat;
			});
			alienRewardsSection.Item(The.Progress.AlienRewardsConsumed ? "Reset consumed flag *" : "Reset consumed flag", () =>
			{
				The.Progress.AlienRewardsConsumed = false;
				The.Progress.AlienRewardsActivated = false;
			});
		}

		/// <summary>
		/// Sets every booster and power-up type to the same count.
		/// </summary>
		static void SetBoostsAndPowerUpsCheat(int count)
		{
			foreach (var booster in Toolbox.GetEnumValues<BoosterType>())
			{
				Boosters.SetCount(booster, count);
			}
			foreach (var powerUp in Toolbox.GetEnumValues<PowerUpType>())
			{
				PowerUps.SetCount(powerUp, count);
			}
		}

		/// <summary>
		/// Each step either builds the pending key building or adds one level with the given tier.
		/// It stops at number steps or when every level exists.
		/// </summary>
		void CheatWinNumberOfLevels(int number, int tier = 1)
		{
			int targetCount = cityData.Levels.Count + number;
			int startCount = cityData.Levels.Count;
			// The level count can grow inside the loop, so the bound is checked on every step.
			for (int i = 0; i < number && cityData.Levels.Count < levels.Count; i++)
			{
				var nextToBuild = keyBuildings.NextToBuild;
				var levelStats = new LevelStats { tier = tier, topScore = 0 };
				// For example, with 4 completed, number 3 and the next key building unlocking at
				// 5, the target is 7 and exceeds 5, so the building is marked built instead of a
				// level being added.
				if (nextToBuild != null && targetCount > nextToBuild.UnlockingLevel)
				{
					cityData.KeyBuildings[nextToBuild.Index].State = KbState.Built;
					cityData.KeyBuildings[nextToBuild.Index].VisualState = KbState.Built;
				}
				else
				{
					cityData.Levels.Add(levelStats);
				}
			}
			// Grants boosters for levels from the old count up to the target minus one.
			ResetBoostersAndPowerUps(startCount, targetCount - 1);
			camera.SetView(bullets[bullets.Count - 1].CameraCenter.Position, camera.ViewScale, camera.TargetScale);
			SaveViewPosAndApplicationData(false);
		}

		/// <summary>
		/// Fills all levels, marks every key building built, claims the completion reward and
		/// reloads the map quickly.
		/// </summary>
		void CheatUnlockAllLevels()
		{
			AddMissingLevels();
			cityData.KeyBuildings.ForEach(kb =>
			{
				kb.State = KbState.Built;
				kb.VisualState = KbState.Built;
			});
			dontShowKeyBuildingTutorials = true;
			cityData.CityCompletionRewardClaimed = true;
			Close();
			new MapLoader(new MapLoaderOptions { City = City, IgnoreChecksAndLoadFast = true });
		}

		/// <summary>
		/// Fills levels with tier 1 up to the next key building's unlocking level. For example,
		/// unlocking level 6 with 4 completed adds levels 4 and 5.
		/// </summary>
		void CheatUnlockNextKb()
		{
			var nextToBuild = keyBuildings.NextToBuild;
			if (nextToBuild != null)
			{
				int unlockingLevel = nextToBuild.UnlockingLevel;
				// Boosters are granted first, for the levels about to be added.
				ResetBoostersAndPowerUps(cityData.Levels.Count, unlockingLevel - 1);
				while (cityData.Levels.Count < unlockingLevel)
				{
					cityData.Levels.Add(new LevelStats { tier = 1 });
				}
			}
		}

		/// <summary>
		/// Raises every level by one tier, capped at 3. Missing levels are added first at tier 0.
		/// </summary>
		void CheatProgressAllOneTier()
		{
			ChangeAllProgress(stats => stats.tier = Math.Min(stats.tier + 1, 3));
		}

		void CheatRegressAllOneTier()
		{
			ChangeAllProgress(stats => stats.tier = Math.Max(stats.tier - 1, 0));
		}

		/// <summary>
		/// Adds missing levels, applies the action to every level's stats and sets the flag that
		/// skips key building tutorials.
		/// </summary>
		void ChangeAllProgress(Action<LevelStats> action)
		{
			AddMissingLevels();
			foreach (var stats in cityData.Levels)
			{
				action(stats);
			}
			dontShowKeyBuildingTutorials = true;
		}

		/// <summary>
		/// Fills levels up to the full level count with the given tier and score.
		/// </summary>
		void AddMissingLevels(int tier = 0, int score = 0)
		{
			int startCount = cityData.Levels.Count;
			while (cityData.Levels.Count < levels.Count)
			{
				cityData.Levels.Add(new LevelStats { tier = tier, topScore = score });
			}
			// Grants boosters for the levels just added.
			ResetBoostersAndPowerUps(startCount, cityData.Levels.Count);
		}

		/// <summary>
		/// The menu item runs the action and then reopens the map without music.
		/// </summary>
		void AddCheatWithReopen(Section section, string name, Action action, bool isAdvanced = false)
		{
			section.Item(name, () =>
			{
				action();
				Reopen(isAdvanced, false);
			});
		}

		/// <summary>
		/// Marks the first count key buildings built. With exceptLast, the last one keeps its
		/// state.
		/// </summary>
		void CheatBuildAllKeyBuildings(bool exceptLast)
		{
			// For example, 5 buildings with exceptLast gives a count of 4.
			int count = cityData.KeyBuildings.Count + (exceptLast ? -1 : 0);
			for (int i = 0; i < count; i++)
			{
				var kbData = cityData.KeyBuildings[i];
				kbData.State = KbState.Built;
				kbData.VisualState = KbState.Built;
			}
		}

		/// <summary>
		/// Gives every level tier 3, adds missing levels at tier 3 and grants boosters for all
		/// levels.
		/// </summary>
		void CheatWinAllLevels()
		{
			for (int i = 0; i < levels.Count; i++)
			{
				if (i >= cityData.Levels.Count)
				{
					cityData.Levels.Add(new LevelStats());
				}
				cityData.Levels[i].tier = 3;
			}
			foreach (var stats in cityData.Levels)
			{
				stats.tier = 3;
			}
			while (cityData.Levels.Count < levels.Count)
			{
				cityData.Levels.Add(new LevelStats { tier = 3 });
			}
			dontShowKeyBuildingTutorials = true;
			ResetBoostersAndPowerUps(0, levels.Count - 1);
		}

		/// <summary>
		/// Adds 3 of each power-up and booster unlocked in this city at a one-based level whose
		/// index lies in the inclusive range. For example, unlock level 5 is index 4 and counts for
		/// the range 0..4.
		/// </summary>
		void ResetBoostersAndPowerUps(int levelStart, int levelEnd)
		{
			foreach (var powerUp in Toolbox.GetEnumValues<PowerUpType>())
			{
				var unlockInfo = UnlockInfo.Get(powerUp);
				// Types without unlock info, or unlocked in another city, are skipped.
				if (unlockInfo != null && unlockInfo.City == City && unlockInfo.Level - 1 >= levelStart && unlockInfo.Level - 1 <= levelEnd)
				{
					PowerUps.SetCount(powerUp, PowerUps.GetCount(powerUp) + 3);
				}
			}
			foreach (var booster in Enum.GetValues(typeof(BoosterType)).Cast<BoosterType>())
			{
				var unlockInfo = UnlockInfo.Get(booster);
				if (unlockInfo != null && unlockInfo.City == City && unlockInfo.Level - 1 >= levelStart && unlockInfo.Level - 1 <= levelEnd)
				{
					Boosters.SetCount(booster, Boosters.GetCount(booster) + 3);
				}
			}
		}

		/// <summary>
		/// All levels at tier 3, then every key building built.
		/// </summary>
		void CheatFullCompletion()
		{
			CheatWinAllLevels();
			CheatBuildAllKeyBuildings(false);
		}

		/// <summary>
		/// Runs every frame and always shows the connected state.
		/// </summary>
		void UpdateIndicatorState()
		{
			fbGroup.SwitchAnimation("Connected");
			isFbButtonEnabled = true;
		}

		Widget GetCollectFXGroup()
		{
			return Root["ResBar/CoinsIcon"];
		}

		/// <summary>
		/// Plays the click sound, drops clicks the map cannot handle now, and shows NeedLives when
		/// out of lives. Otherwise the pre-level dialog opens.
		/// </summary>
		protected virtual void BulletClicked(int level, int? sublevel, bool requiredSnapshot = true, bool skipSound = false)
		{
			if (!skipSound)
			{
				The.SoundManager.PlaySound("BulletClick");
			}

			// During a tutorial with the marble lock lifted, the click passes even when popups are
			// blocked. Clicks while closing are always dropped.
			if (checkBulletClickBeforeHandling)
			{
				if (closing ||
					(TutorialDialog.Instance == null || lockMarblesDueTutorial) && !CanShowPopups())
				{
					return;
				}
			}
			// Without lives, the pre-level dialog opens after NeedLives closes with lives, and no
			// second snapshot is taken.
			if (The.Progress.Lives == 0 && !The.Progress.InfiniteLives())
			{
				TakeMapSnapshot();
				childDialog = NeedLives.Show(City, () =>
				{
					if (The.Progress.Lives > 0)
					{
						LivesChanged();
						RefreshMoneyAndResources(false, RefreshFlags.Gold);
						ShowPrelevelDialog(level, sublevel, false);
					}
				});
				return;
			}

			ShowPrelevelDialog(level, sublevel, requiredSnapshot);
		}

		/// <summary>
		/// Hides the UI and opens the start level dialog. Playing closes the map after the game
		/// screen initialises, and closing the dialog brings the UI back.
		/// </summary>
		protected virtual void ShowPrelevelDialog(int level, int? sublevel, bool requiredSnapshot)
		{
			if (requiredSnapshot)
			{
				TakeMapSnapshot();
			}

			// No goal icon is supplied for any level.
			Func<int, Lime.ITexture> getGoalIcon = levelIndex => null;

			// The tracker is built for the chosen level and sublevel, with the daily event flag.
			var tracker = new NormalLevelTracker(City, levels, level, sublevel, haveDailyEvent, getGoalIcon);
			var ui = HideUi(true, false);
			// The play callback disables menu clicks, starts play and returns the game screen. The
			// other callback refreshes the counters.
			childDialog = tracker.ShowStartLevelDialog(
				() =>
				{
					inGameMenuControl.DisableClicks = true;
					tracker.Play();
					tracker.GameScreen.DoAfterInitialization(() =>
					{
						// The dialog is moved to layer 37 before the map closes.
						childDialog.Root.Layer = 37;
						OnClosing();
						Close();
					});
					return tracker.GameScreen;
				}, () => RefreshMoneyAndResources());
			// Once the hide animation stops, the dialog takes the snapshot and map updates pause
			// until it closes.
			ui.AnimationStopped += () =>
			{
				if (childDialog is StartLevelDialog dialog)
				{
					dialog.AssignMapSnapshot();
					Root.IsSkipUpdate = true;
				}
			};
			// The UI is shown 0.2 seconds after the dialog closes. A tier changed by cheat in the
			// dialog reloads the map.
			childDialog.Closed += () =>
			{
				Root.IsSkipUpdate = false;
				// The delay lets the dialog leave before the UI reappears.
				Root.Tasks.Add(ShowUiWithDelayTask(0.2f));
				// childDialog is assumed to be a StartLevelDialog here.
				if (childDialog != null && ((StartLevelDialog)childDialog).IsTierChangedByCheat)
				{
					((StartLevelDialog)childDialog).IsTierChangedByCheat = false;
					Reopen();
				}
			};
		}

		/// <summary>
		/// Starts a level without the start dialog and closes the map once the game screen is
		/// ready. GameScreenInitialized is set at that point.
		/// </summary>
		protected void PlayLevel(int level, int? sublevel)
		{
			var tracker = new NormalLevelTracker(City, levels, level, sublevel, haveDailyEvent, levelIndex => null);
			inGameMenuControl.DisableClicks = true;
			tracker.Play();

			tracker.GameScreen.DoAfterInitialization(() =>
			{
				// WaitForGameScreen polls this flag.
				GameScreenInitialized = true;
				OnClosing();
				Close();
			});
		}

		/// <summary>
		/// Set by PlayLevel when its game screen has initialised.
		/// </summary>
		public bool GameScreenInitialized { get; private set; }

		/// <summary>
		/// Captures the map area into the shared snapshot. Overlays are hidden during capture and
		/// restored from the saved states afterwards.
		/// </summary>
		public void TakeMapSnapshot()
		{
			// Maps each hidden widget to its visibility before capture.
			var savedVisibilities = new Dictionary<Widget, bool>();

			void SaveAndHideWidget(Widget widget)
			{
				// Only the first visibility recorded for a widget is kept, so restoring brings
				// back its original state.
				if (!savedVisibilities.ContainsKey(widget))
				{
					savedVisibilities[widget] = widget.Visible;
					widget.Visible = false;
				}
			}

			// 3D viewports other than the ribbon roll are hidden during capture, along with
			// bubbles, shadows, bullets, lives and travel widgets. All of them are restored
			// afterwards.
			Snapshot.Take(map.Parent as Widget, () =>
			{
				foreach (Widget d in The.World.Descendants.OfType<Widget>())
				{
					if (d is Viewport3D && d.Id != "RibbonRollViewport")
					{
						SaveAndHideWidget(d);
					}
					else if (d.Id == "OfferBubble" || d.Id == "CollectibleBubble" || d.Id == "FingerSingleTap")
					{
						SaveAndHideWidget(d);
					}
				}

				foreach (var shadow in Toolbox.EnumerateShadowsNodes(this.map))
				{
					if (shadow is Widget widget)
					{
						SaveAndHideWidget(widget);
					}
				}

				SaveAndHideWidget(map["Bullets"]);
				SaveAndHideWidget(Root["LivesGroup"]);

				if (map.TryFind<Widget>("TravelToNext", out var travelToNext))
				{
					SaveAndHideWidget(travelToNext);
				}

				if (map.TryFind<Widget>("TravelToPrev", out var travelToPrev))
				{
					SaveAndHideWidget(travelToPrev);
				}

				// Subclasses can hide more widgets through the same save-and-hide action.
				HideObjectsOnSnapshot(SaveAndHideWidget);
			}, () =>
			{
				// Every widget gets back the state it had before capture.
				foreach (var pair in savedVisibilities)
				{
					pair.Key.Visible = pair.Value;
				}
			});
		}

		/// <summary>
		/// Hook for subclasses. The base map hides nothing extra.
		/// </summary>
		protected virtual void HideObjectsOnSnapshot(Action<Widget> hideWidgetAction)
		{
		}

		/// <summary>
		/// Waits the given seconds, then shows the UI.
		/// </summary>
		public IEnumerator<object> ShowUiWithDelayTask(float delay, bool withBottomMenu = true)
		{
			yield return delay;
			ShowUi(withBottomMenu);
		}

		/// <summary>
		/// Waits a short moment, then until the map has been idle for 3 frames. It then starts
		/// whichever on-enter tutorials apply, unless the map is closing.
		/// </summary>
		IEnumerator<object> ShowOnEnterMapTutorials()
		{
			yield return 0.1f;
			yield return null;

			// Tutorials start only after 3 consecutive idle frames, and any activity resets the
			// count.
			int frames = 0;
			while (true)
			{
				if (!IsTopDialog() || TutorialDialog.Instance != null ||
					camera.IsFollowingWidget || camera.IsDragLocked ||
					!Root.IsStopped || IsBuildingKb || flyingStuff.IsSomethingFlying)
				{
					frames = 0;
				}
				else if (++frames == 3)
				{
					break;
				}

				yield return null;
			}
			
			// A close or sync exit during the wait cancels every tutorial.
			if (closing || closingDueToProgressSync)
			{
				yield break;
			}
			
			// The key building tutorial is tracked only while the first key building's unlocking
			// level is not below the completed count.
			if (cityConfig.KeyBuildings.Any() &&
			    cityConfig.KeyBuildings[0].UnlockingLevel >= cityData.Levels.Count)
			{
				Root.Tasks.Add(KBTutorialTracker(), nonSignificantActivityTaskTag);
			}

			// The offer tutorial task starts when the city has key buildings and a reachable
			// untaken offer.
			if (cityConfig.KeyBuildings.Any() && offers.FirstReachableAndUntaken != null)
			{
				Root.Tasks.Add(ShowOfferTutorial());
			}

			// The tap tutorial appears only in AndysRoom at exactly 18 completed levels, with no
			// tap animation found and a positive tap reward.
			if (!TutorialTypeExtensions.IsShown(TutorialType.FirstTapAnimation) && City == City.AndysRoom &&
				cityData.Levels.Count == 18 && cityData.TapAnimationsUnlocked.Count == 0 &&
				The.Config.RevealTapAnimationRewardCoins > 0)
			{
				Root.Tasks.Add(ShowTapAnimationTutorial());
			}
		}
		
		/// <summary>
		/// Waits until the first key building is reached and collected, unlocks bullets, marks the
		/// tutorial shown, then lifts the building and one cube group into Root for the tap hint.
		/// </summary>
		IEnumerator<object> ShowFirstKbTutorialTask()
		{
			// The tracker calls this only after that state holds, so this wait usually ends at
			// once.
			while (cityData.KeyBuildings[0].State != KbState.ReachedAndCollected)
			{
				yield return null;
			}

			// Bullets unlock here before the hint, removing the lock KBTutorialTracker added.
			UnlockBullets(BulletLockKey.KeyBuildingTutorial);
			TutorialTypeExtensions.SetAsShown(TutorialType.MapViewFirstKb);
			
			// The hint targets the building button's parent.
			var tapHintWidget = keyBuildings[0].Button.ParentWidget;
			camera.ZoomAndFlyTo(tapHintWidget);
			using (new LockingFrame(The.World))
			{
				yield return Task.WaitWhile(() => camera.IsInFlight);
				camera.SetView(camera.Position, The.Config.MapScaleMin, The.Config.MapScaleMin, true);
			}

			// The building, its optional shadow and a cube group are each saved and moved. The
			// shadow layer is set to 1 meanwhile.
			var highlightedWidget = keyBuildings[0].Widget;
			// A missing shadow is allowed, and its saved layer then defaults to 0.
			var shadow = highlightedWidget.TryFind<Widget>("KB_01_cubesSh");
			var savedPosition = highlightedWidget.Position;
			var savedParent = highlightedWidget.ParentWidget;
			var savedIndex = highlightedWidget.ParentWidget.Nodes.IndexOf(highlightedWidget);
			int savedLayer = highlightedWidget.Layer;
			int savedShadowLayer = shadow?.Layer ?? 0;
			var cubesToHide = highlightedWidget["KB_01_cubes2"];
			var savedCubesPosition = cubesToHide.Position;
			var savedCubesParent = cubesToHide.ParentWidget;
			var savedCubesIndexInParent = savedCubesParent.Nodes.IndexOf(cubesToHide);
			cubesToHide.Position = cubesToHide.CalcPositionInSpaceOf(Root);
			highlightedWidget.Position = highlightedWidget.CalcPositionInSpaceOf(Root);
			highlightedWidget.Layer = 23;
			if (shadow != null)
			{
				shadow.Layer = 1;
			}
			cubesToHide.Unlink();
			highlightedWidget.Unlink();
			Root.PushNode(highlightedWidget);
			Root.PushNode(cubesToHide);
			var dialog = NewTutorialDialog(
				new TutorialData
				{
					IsCentered = false,
					Position = TutorialData.PositionMode.Bottom,
					Accent = Accent.HeavyFade,
					Highlight = Highlight.FingerSingleTap,
					Text = "[]The special level is charged with <Res1> </Res1>! Tap it to play.",
					HideCloseButton = true,
					HideGotItButton = true,
					PreferedHightlightAngle = -90,
					HighlightPositionFunc = () => tapHintWidget.CalcCenterInSpaceOf(Root),
					AccentScaleFunc = () => Vector2.One * 1.5f,
					BubbleWidgetOffsetFunc = w => Vector2.Down * 80,
					BubbleLayer = Layer.Dialog
				});
			// Only the building's button takes input until the dialog closes.
			keyBuildings[0].Button.Input.RestrictScope();
			while (!dialog.IsClosed)
			{
				yield return null;
			}
			keyBuildings[0].Button.Input.DerestrictScope();
			// The cube group and the building go back to their saved parents and indices, with
			// their layers and positions restored.
			highlightedWidget.Layer = savedLayer;
			if (shadow != null)
			{
				shadow.Layer = savedShadowLayer;
			}
			highlightedWidget.Position = savedPosition;
			cubesToHide.Position = savedCubesPosition;
			cubesToHide.Unlink();
			highlightedWidget.Unlink();
			savedCubesParent.Nodes.Insert(savedCubesIndexInParent, cubesToHide);
			savedParent.Nodes.Insert(savedIndex, highlightedWidget);
		}

		/// <summary>
		/// Skipped at low quality. Otherwise it samples FPS every frame and checks the average each
		/// second.
		/// </summary>
		static IEnumerator<object> PerformanceMonitoringTask()
		{
			if (GraphicQuality.Current == GraphicQuality.Level.Low)
			{
				yield break;
			}
			
			// The 300 samples are prefilled with 60 so the average does not dip at the start. The
			// check runs each second. Below ComfortableFPS, quality drops to Low once and the task
			// ends. For example, 300 frames at 30 fps average 30.
			var fpsHistory = new float[300];
			for (int i = 0; i < fpsHistory.Length; ++i)
			{
				fpsHistory[i] = 60f;
			}
			
			int index = 0;
			float timer = 0;
			while (true)
			{
				// The sample index wraps after 300 entries, so the buffer always holds the latest
				// 300 frames.
				fpsHistory[index++] = The.Window.FPS;
				index %= fpsHistory.Length;
				timer += Task.Current.Delta;
				if (timer >= 1f)
				{
					timer = 0f;
					float averageFPS = 0;
					foreach (var currentFPS in fpsHistory)
					{
						averageFPS += currentFPS;
					}
					averageFPS /= fpsHistory.Length;
					if (averageFPS.Round() < The.Config.ComfortableFPS)
					{
						GraphicQuality.Current = GraphicQuality.Level.Low;
						yield break;
					}
				}
				yield return null;
			}
		}

		/// <summary>
		/// A successful coin pack purchase refreshes the gold counter. One specific product
		/// refreshes everything, and failures change nothing.
		/// </summary>
		void PurchaseHandler(bool success, string id, string transactionId)
		{
			if (success)
			{
				// A non-negative pack index marks the product as a coin pack.
				if (Purchases.GetCoinPack(id) >= 0)
				{
					RefreshMoneyAndResources(true, RefreshFlags.Gold);
				}
				else if (id == "com.dalrivel.toystorydropgoog.starterpack1")
				{
					RefreshMoneyAndResources();
				}
			}
		}

		/// <summary>
		/// Static so the request sync event can reach it. It updates the inbox icon of the first
		/// visible Map dialog.
		/// </summary>
		private static void RefreshMessagesButton()
		{
			if (The.Application == null || The.Config.GameBoxEnabled == 0)
			{
				return;
			}
			// Only a visible Map dialog gets updated.
			var mapDialog = Dialog.VisibleDialogs.FirstOrDefault(d => d is Map);
			if (mapDialog == null)
			{
				messageCount = -1;
				return;
			}
			// For example, 12 new requests show "12" with the TwoDigit animation.
			messageCount = Request.GetNewRequestsCount();
			var stringCount = messageCount.ToString();
			var messageIcon = mapDialog.Root["Inbox"];
			var messages = messageIcon.Find<Widget>("MessagesGetOnEnvelope");
			// The envelope state shows mail for any positive count and empty otherwise.
			messageIcon["IcoState"].TryRunAnimation(messageCount > 0 ? "YouVeGotMail" : "Empty");
			if (messageCount <= 0)
			{
				messages.Visible = false;
				return;
			}
			messages.Visible = true;
			messages["Counter"].Text = stringCount;
			// One to three digits each have their own animation, and four or more share FourDigit.
			switch (stringCount.Length)
			{
			case 1:
				messages.TryRunAnimation("OneDigit");
				break;
			case 2:
				messages.TryRunAnimation("TwoDigit");
				break;
			case 3:
				messages.TryRunAnimation("ThreeDigit");
				break;
			default:
				messages.TryRunAnimation("FourDigit");
				break;
			}
		}

		/// <summary>
		/// Loads a skin scene once and puts a clone into every SkinContainer on the map, making
		/// each container visible.
		/// </summary>
		void SetupMapSkin(string scenePath)
		{
			// The scene is loaded once, and each container gets its own clone of it.
			Frame content = (Frame)Node.CreateFromAssetBundle(scenePath, null, null, false);
			// Every matching container gets a clone, in map descendant order.
			foreach (Widget node in map.Descendants.OfType<Widget>().Where(i => i.Id == "SkinContainer"))
			{
				node.Visible = true;
				Widget clonedContent = content.Clone<Widget>();
				// The clone goes into the container as a child node.
				clonedContent.PushToNode(node);
				// The node's markers become keys on the clone's Trigger animator, so matching
				// clone markers fire at the node's frames.
				var triggerable = clonedContent.Animators["Trigger", null] as Animator<string>;

				foreach (var marker in node.Markers)
				{
					if (clonedContent.Markers.Any(m => m.Id == marker.Id))
					{
						triggerable.Keys.Add(marker.Frame, marker.Id);
					}
				}
				triggerable.ResetCache();
			}
		}

		/// <summary>
		/// Picks one scene path at random and applies it as the skin.
		/// </summary>
		void SetupRandomMapSkin(string[] scenePaths)
		{
			SetupMapSkin(Toolbox.Random(scenePaths));
		}

		/// <summary>
		/// Indexed by key building id. Subclasses can supply other scenarios.
		/// </summary>
		public virtual KBDialogScenario GetIntroKBScenario(int kbId)
		{
			return kbIntroDialogs[kbId];
		}

		public virtual KBDialogScenario GetOutroKBScenario(int kbId)
		{
			return kbOutroDialogs[kbId];
		}
		
		/// <summary>
		/// Adds the culling behaviour to every key building widget and every collectible root.
		/// </summary>
		void SetupAnimationCuller()
		{
			foreach (var kb in keyBuildings)
			{
				InjectAnimationCuller(kb.Widget);
			}

			foreach (var collectible in collectibles)
			{
				InjectAnimationCuller(collectible.Root);
			}
		}

		/// <summary>
		/// Each call adds a new behaviour instance, and Clone is not supported on it.
		/// </summary>
		void InjectAnimationCuller(Widget widget)
		{
			widget.Components.Add(new CullAnimationBehaviour());
		}

		/// <summary>
		/// Skips drawing a widget that is hidden or clipped out. While culled, its 3D animations
		/// advance without applying animators where that is allowed.
		/// </summary>
		class CullAnimationBehaviour : NodeBehavior
		{
			/// <summary>
			/// Setup runs on the first Update, once the owner's node tree exists.
			/// </summary>
			bool firstUpdate = true;
			
			class Context
			{
				public bool Culled;
			}

			/// <summary>
			/// Shared between the render chain builder and the wrapped engines, so the culled state
			/// found while rendering controls how animations advance.
			/// </summary>
			Context ctx = new Context();
			
			/// <summary>
			/// Runs after all other behaviours.
			/// </summary>
			public override int Order => int.MaxValue;


			/// <summary>
			/// On the first update it wraps the 3D animation engines and replaces the owner's
			/// render chain builder.
			/// </summary>
			public override void Update(float delta)
			{
				if (firstUpdate)
				{
					ApplyAnimationEngine(Owner);
					Owner.RenderChainBuilder = new RenderChainBuilder(Owner.AsWidget, ctx);
					firstUpdate = false;
				}
			}

			/// <summary>
			/// Only animations of Node3D nodes are wrapped, and the walk covers the whole subtree.
			/// </summary>
			void ApplyAnimationEngine(Node node)
			{
				if (node is Node3D)
				{
					foreach (var animation in node.Animations)
					{
						animation.AnimationEngine = new AnimationEngine(ctx, animation.AnimationEngine);
					}
				}

				foreach (var n in node.Nodes)
				{
					ApplyAnimationEngine(n);
				}
			}

			/// <summary>
			/// Cloning a node that carries this behaviour throws.
			/// </summary>
			public override NodeComponent Clone()
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Adds the owner only when it is visible and inside the clip region, and records the
			/// result in the shared context.
			/// </summary>
			class RenderChainBuilder: IRenderChainBuilder
			{
				private Widget owner;
				private Context ctx;

				public RenderChainBuilder(Widget owner, Context ctx)
				{
					this.owner = owner;
					this.ctx = ctx;
				}

				/// <summary>
				/// Runs during render chain building, so the culled state comes from the latest
				/// render pass.
				/// </summary>
				public void AddToRenderChain(RenderChain chain)
				{
					// A node is culled when it is invisible or outside the clip region. The result
					// feeds the animation engine.
					ctx.Culled = !owner.GloballyVisible || !owner.ClipRegionTest(chain.ClipRegion);
					if (ctx.Culled)
					{
						return;
					}
					owner.AddSelfAndChildrenToRenderChain(chain, owner.Layer);
				}

				public IRenderChainBuilder Clone(Node newOwner)
				{
					throw new NotSupportedException();
				}
			}
			
			/// <summary>
			/// Forwards everything to the original engine, except that culled animations with no
			/// marker ahead or a jump ahead advance and fire triggers without applying animators.
			/// </summary>
			class AnimationEngine: DefaultAnimationEngine
			{
				private Context ctx;
				private Lime.AnimationEngine sourceEngine;

				public AnimationEngine(Context ctx, Lime.AnimationEngine sourceEngine)
				{
					this.ctx = ctx;
					this.sourceEngine = sourceEngine;
				}

				/// <summary>
				/// Starting an animation always uses the original engine.
				/// </summary>
				public override bool TryRunAnimation(Animation animation, string markerId, double animationTimeCorrection = 0)
				{
					return sourceEngine.TryRunAnimation(animation, markerId, animationTimeCorrection);
				}

				/// <summary>
				/// Other markers ahead go to the original engine even while culled, so stops still
				/// land on their frames.
				/// </summary>
				public override void AdvanceAnimation(Animation animation, float delta)
				{
					if (ctx.Culled)
					{
						// While culled, animations with no marker ahead or a jump ahead advance
						// without applying animators and only fire triggers. Animations heading
						// for other markers run normally so they still stop where intended.
						if (animation.MarkerAhead == null || animation.MarkerAhead.Action == MarkerAction.Jump)
						{
							base.AdvanceAnimation(animation, delta);
							return;
						}
					}

					sourceEngine.AdvanceAnimation(animation, delta);
				}

				public override bool AreEffectiveAnimatorsValid(Animation animation)
				{
					return sourceEngine.AreEffectiveAnimatorsValid(animation);
				}

				public override void BuildEffectiveAnimators(Animation animation)
				{
					sourceEngine.BuildEffectiveAnimators(animation);
				}

				/// <summary>
				/// While culled, only triggerable animators run over the time range, after the
				/// effective animators are rebuilt if needed.
				/// </summary>
				public override void ApplyAnimatorsAndExecuteTriggers(
					Animation animation, double previousTime, double currentTime, bool executeTriggersAtCurrentTime)
				{
					if (ctx.Culled)
					{
						if (animation.MarkerAhead == null || animation.MarkerAhead.Action == MarkerAction.Jump)
						{
							if (!AreEffectiveAnimatorsValid(animation))
							{
								BuildEffectiveAnimators(animation);
							}

							foreach (var animator in animation.EffectiveTriggerableAnimators)
							{
								animator.ExecuteTriggersInRange(previousTime, currentTime, executeTriggersAtCurrentTime);
							}
							return;
						}
					}
					
					sourceEngine.ApplyAnimatorsAndExecuteTriggers(animation, 
						previousTime, currentTime, executeTriggersAtCurrentTime);
				}
			}
		}

		/// <summary>
		/// Yields frames until PlayLevel's game screen has initialised.
		/// </summary>
		public IEnumerator<object> WaitForGameScreen()
		{
			while (!GameScreenInitialized)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Waits 3 seconds with a key building waiting for a tap. If it is still waiting, a cloned
		/// finger hint is shown next to it until it is tapped, then hidden and disposed.
		/// </summary>
		IEnumerator<object> ShowKBTapAnimation()
		{
			while (true)
			{
				// Only the current key building counts, and only while popups can show and its
				// visuals are in the reached and collected state.
				var kb = GetKeyBuildingAwaitingForInteraction();
				if (kb == null) 
				{ 
					yield return null; 
					continue; 
				}

				// The finger hint appears after 3 s of waiting.
				yield return 3f;
				// The 3-second wait restarts whenever the building changes or has been tapped.
				if (kb == GetKeyBuildingAwaitingForInteraction()) // check to avoid cases when user has tapped on the kb while awating
				{
					// The hint template is looked up among the button parent's descendants.
					// Without one, no hint is shown.
					var tapAnimationWidget = kb.Button.Parent.TryFind<Widget>("FingerSingleTap");
					if (tapAnimationWidget != null)
					{
						// A clone is used, so the template stays hidden and can be cloned again.
						tapAnimationWidget = tapAnimationWidget.CloneInplace().AsWidget;
						tapAnimationWidget.Visible = true;
						tapAnimationWidget.RunAnimation("Show");

						// The hint stays until the building stops waiting for a tap.
						while (kb == GetKeyBuildingAwaitingForInteraction()) { yield return null; }
						
						yield return tapAnimationWidget.RunAnimation("Hide");
						tapAnimationWidget.UnlinkAndDispose();
					}
				}
			}
		}

		/// <summary>
		/// Returns the current key building only when it is waiting for a tap and popups can show,
		/// otherwise null.
		/// </summary>
		private KeyBuilding GetKeyBuildingAwaitingForInteraction()
		{
			if (CanShowPopups() && keyBuildings.Current != null && keyBuildings.Current.Data.VisualState == KbState.ReachedAndCollected)
			{
				return keyBuildings.Current;
			}
			return null;
		}

		/// <summary>
		/// Confirmation used for exiting the game. It sits on a high layer and holds the input
		/// scope until closed.
		/// </summary>
		private class ExitConfirmation : Confirmation
		{
			/// <summary>
			/// The screens behind it stop updating while it is open.
			/// </summary>
			protected override bool DisableBackgroundUpdating => true;

			public ExitConfirmation(string text, Action onOk, bool cancelButtonVisible = true, Action onCancel = null, bool noHeader = false)
				: base(text, onOk, cancelButtonVisible, onCancel, noHeader)
			{
				// The high layer and the restricted scope route input only to this confirmation.
				// The scope is released in Close.
				Root.Layer = 98;
				Root.Input.RestrictScope();
			}

			protected override bool HandleAndroidBackButton()
			{
				// Back presses are ignored while its animation runs.
				return Root.IsRunning || base.HandleAndroidBackButton();
			}

			/// <summary>
			/// The input scope is released before the base close.
			/// </summary>
			public override void Close()
			{
				Root.Input.DerestrictScope();
				base.Close();
			}
		}
	}
}
