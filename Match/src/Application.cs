using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content.PM;
using Lime;
using Match.Analytics;
using Match.Analytics.Types;
using Match.Debug;
using Match.Source;
using Match.Statistics;
using Match.Testing;
using Match.Testing.Flow;
using Match.Tutorial;
using Newtonsoft.Json;
using AssetBundle = Lime.AssetBundle;
using Exception = System.Exception;
using FileMode = System.IO.FileMode;
using Orange.Plugin;
using Path = System.IO.Path;
using WindowState = Lime.WindowState;
using Com.Dalrivel.Bfglib.LorvozaGdpr;
using Match.SocialManager;
using Xamarin.Facebook;

namespace Match
{
	public class Application
	{
		public class GDPRPolicyListener : Java.Lang.Object, ILorvozaPolicyListener
		{
			public void OnPoliciesCompleted()
			{
				if (Application.Instance == null)
					return;

				Application.Instance.isPolicyShown = true;

				bool gdprRestrictionApplied = Com.Dalrivel.Bfglib.LorvozaManager.DidAcceptPolicyControl("THIRDPARTYTARGETEDADVERTISING");
				FacebookSdk.SetLimitEventAndDataUsage(Lime.ActivityDelegate.Instance.Activity.ApplicationContext, !gdprRestrictionApplied);
				Com.Ironsource.Mediationsdk.IronSource.SetConsent(gdprRestrictionApplied);
				VideoAdManager.Init(Lime.ActivityDelegate.Instance.Activity);
			}

			public void WillShowPolicies()
			{
			}
		}

		private readonly Vector2 worldSize = new Vector2(1024, 768);
		public readonly IWindow Window;
		public readonly LetterboxingWindowWidget World;
		private string gameVersion;
		private string buildNumber;
		public static Application Instance;
		public CommandLineArguments CommandLineArguments;
		public Func<bool> ShouldDisplayAdsHandler;
		public bool SpeedUpAnimations = false;
		public static bool CallBaseAndroidActivityOnBackPressed = false;
		public bool StarterPackActiveForcedly = false;
		public bool LevelHelperDisabled = false;
		private bool isPolicyShown = true;
		private Match.Debug.DebugInfo debugInfo;
		private static readonly object applicationTaskTag = new object();
		private string languageToDownload;
		public ICallbackManager facebookCallbackMananger;

		private readonly List<DLCBundle> bundlesToDownloadInBackground = new List<DLCBundle>();
		private object AndroidBackButtonEventLocker = new object();
		private static readonly Color4 SplashColor = new Color4(85, 159, 216, 255);

		public Application(string[] commandLineArgs)
		{
			Logger.OnWrite += Crashlytics.Log;
			CrashReporter.Init();
			Instance = this;
			WidgetContext.NodeCaptureKeys.Remove(Key.Mouse1);
			WidgetContext.NodeCaptureKeys.Remove(Key.Mouse2);
			Window = new Window(new WindowOptions { Visible = true, UseTimer = false, AsyncRendering = true });

			Window.Activated += TimeServer.OnAppStartedOrActivated;
			Window.Closed += OnTerminate;
			Window.Updating += OnUpdateFrameWhileTheAppIsNotInitialized;

			Node.SceneLoading = new ThreadLocal<Node.SceneLoadingDelegate>();
			Node.SceneLoaded = new ThreadLocal<Node.SceneLoadedDelegate>();
			AnimationData.Loading = new ThreadLocal<AnimationData.LoadingDelegate>();
			AnimationData.Loaded = new ThreadLocal<AnimationData.LoadedDelegate>();
			SceneCache.InitializeSceneCacheForCurrentThread();

			Widget.EnableViewCulling = false;
			World = new LetterboxingWindowWidget(Window);
			World.CompoundPresenter.Add(new WidgetFlatFillPresenter(SplashColor));
			World.Tasks.Add(
				Task.Repeat(() =>
				{
					WidgetInput.InputScopeStack.RemoveAll(w => w.Parent == null || !w.GloballyVisible);
					return true;
				}),
				applicationTaskTag
			);
			CommandLineArguments = new CommandLineArguments(commandLineArgs);
			Window.Activated += OnActivated;
			Window.Deactivated += NetworkMonitor.Instance.Reset;
			The.World.IsRunning = true;
			The.World.Size = worldSize;
			Window.Fullscreen = false;
			OnDeviceResized(true);
			World.Tasks.Add(InitializeTask);
		}

		private IEnumerator<object> InitializeTask()
		{
			ResolutionExtendedManager.Instance.Init(true);
			ResolutionWorldCoordinator.Instance.Init(new Size((int)worldSize.X, (int)worldSize.Y));
			Window.Resized += OnDeviceResized;

			DLCBundles.CreateBundles();
			DLCBundles.DeletePreviousVersions();
			yield return null;

			System.Net.ServicePointManager.ServerCertificateValidationCallback =
				(sender, certificate, chain, sslPolicyErrors) =>
				{
					return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
				};

			debugInfo = new DebugInfo(World);
			TimeServer.OnAppStartedOrActivated();
			yield return null;

			Texture2D.IsStubTextureTransparent = !Cheats.Enabled;

			AssetBundle.Current = GetAssetBundle();
			World.Tasks.Add(Splash.Show(OnSplashReady));
			World.Tasks.Add(OnCreate);
		}

		private IEnumerator<object> OnCreate()
		{
			Logger.Write("--- Application.OnCreate enter ---");
			var resetProgress = The.Application.CommandLineArguments[CommandLineFlag.ResetGameProgress];
			new ApplicationData(resetProgress, resetProgress, applicationData => ApplicationData.Instance = applicationData);

			yield return null;

			string packageName = Lime.ActivityDelegate.Instance.Activity.PackageName;
			PackageInfo packageInfo = Lime.ActivityDelegate.Instance.Activity.PackageManager.GetPackageInfo(packageName, 0);
			gameVersion = packageInfo.VersionName;
			buildNumber = packageInfo.VersionCode.ToString();
			The.Config = new Config();
			OnConfigReload();
			The.Config.OnReload += OnConfigReload;

			UpdateForcer.Check();
			yield return Initialize();

			if (Cheats.Enabled)
			{
				Cheats.DebugInfoMode = ApplicationData.Instance.DebugInfoMode;
			}

			Logger.Write("--- Application.OnCreate exit ---");

			The.World.LateTasks.Add(InfiniteLivesMonitoringTask, applicationTaskTag);
		}

		private static System.Globalization.CultureInfo GetCultureInfoFromLanguageName(string name)
		{
			switch (name.ToLower())
			{
				case "fr":
				case "de":
				case "es":
				case "it":
				case "nl":
				case "br":
				case "ru":
				case "en":
					return new System.Globalization.CultureInfo(name);
				case "cn": return new System.Globalization.CultureInfo("zh-CN");
				case "tw": return new System.Globalization.CultureInfo("zh-TW");
				case "kr": return new System.Globalization.CultureInfo("ko-KR");
				case "jp": return new System.Globalization.CultureInfo("ja-JP");
			}
			return null;
		}

		/// <param name="languageName">language code in ISO 639-1</param>
		/// <param name="regionName">subculture: scripts for Chinese and countries in other cases</param>
		private static string TranslateISOLanguageName(string languageName, string regionName)
		{
			switch (languageName)
			{
				case "fr":
				case "de":
				case "es":
				case "it":
				case "nl":
					return languageName.ToUpper();
				case "pt":
					return "BR";
				case "ja":
				case "jp":
					return "JP";
				case "ru":
				case "uk":
				case "be":
				case "kk":
				case "ky":
					return "RU";
				case "ko":
					return "KR";
				case "zh":
					if (string.IsNullOrEmpty(regionName) || regionName == "hans" || regionName == "cn" || regionName == "sg")
						return "CN";
					if (regionName == "hant" || regionName == "tw" || regionName == "hk" || regionName == "mo")
						return "TW";
					break;
			}

			return null;
		}

		private static string TranslateISOLanguageName(System.Globalization.CultureInfo cultureInfo)
		{
			if (cultureInfo == null)
			{
				return TranslateISOLanguageName(Localization.GetCurrentCultureInfo());
			}

			System.String zhScript = null;
			int scriptSplitterIndex = cultureInfo.Name.IndexOf('-');
			if (scriptSplitterIndex >= 0)
			{
				zhScript = cultureInfo.Name.Substring(scriptSplitterIndex + 1).ToLower();
			}

			string code = TranslateISOLanguageName(cultureInfo.TwoLetterISOLanguageName, zhScript);
			if (!string.IsNullOrEmpty(code))
				return code;

			code = TranslateISOLanguageName(zhScript, null);
			return string.IsNullOrEmpty(code) ? "EN" : code;
		}

		private string GetCurrentLanguage()
		{
			if (!string.IsNullOrEmpty(The.ApplicationData.CurrentLanguage))
				return The.ApplicationData.CurrentLanguage;

			return TranslateISOLanguageName(CurrentCultureInfo);
		}

		private System.Globalization.CultureInfo GetCurrentCultureInfo()
		{
			if (!string.IsNullOrEmpty(The.ApplicationData.CurrentLanguage))
				return GetCultureInfoFromLanguageName(The.ApplicationData.CurrentLanguage);

			return Localization.GetCurrentCultureInfo();
		}

		private void DetectCurrentLang()
		{
			if (!SelectLang.IsLocalizationEnabled)
			{
				CurrentLanguage = "EN";
				CurrentCultureInfo = GetCultureInfoFromLanguageName(CurrentLanguage);
				return;
			}

			if (!string.IsNullOrEmpty(CurrentLanguage))
				return;

			CurrentCultureInfo = GetCurrentCultureInfo();
			CurrentLanguage = GetCurrentLanguage();
			Localization.UseNumericKeys = false;
		}

		private IEnumerator<object> Initialize()
		{
		    yield return Task.WaitWhile(() => The.ApplicationData == null);

		    Window.Activated += LocalNotifications.OnWindowActivated;
			LocalNotifications.OnWindowActivated();
			Window.Deactivated += LocalNotifications.Schedule;
			Window.Deactivated += Window_Deactivated;
			CfgManager.CheckUpdatesAndReload();
			Window.Activated += CfgManager.CheckUpdatesAndReload;

			ProcessCommandLineArgs();
		
			DetectCurrentLang();

			if (CurrentLanguage == "JP" && !DLCBundles.Japanese.Attach() ||
					CurrentLanguage == "KR" && !DLCBundles.Korean.Attach() ||
					CurrentLanguage == "CN" && !DLCBundles.Chinese.Attach() ||
					CurrentLanguage == "TW" && !DLCBundles.ChineseTW.Attach())
			{
				languageToDownload = CurrentLanguage;
				CurrentLanguage = "EN";
			}

			ReloadLocalizationDictionary();
		    InvalidateFonts();

			yield return null;

			Purchases.Initialize();
		    Purchases.Register();

		    yield return null;

			BFGPurchaseManager.StartUsingService(Lime.ActivityDelegate.Instance.Activity);

			if (Com.Dalrivel.Bfglib.LorvozaManager.IsInitialized)
			{
				Logger.Write("bfgManager is initialized");
			}
			else {
				Logger.Write("bfgManager not initialized");
			}

			isPolicyShown = false;
			Com.Dalrivel.Bfglib.LorvozaManager.AddPolicyListener(new GDPRPolicyListener());

			World.LateTasks.Add(DownloadLanguagesAndCreatefirstScreen());
			yield return null;

			AddBundleToBackgroundDownloadingList(DLCBundles.Transitions);
			World.LateTasks.Add(BackgroundBundlesDownloadTask(), applicationTaskTag);

			ActivityDelegate.Instance.BackPressed += HandleAndroidBackButton;
			Request.Initialize();

			The.SocialManager.StartUp();
#if ANDROID
			(The.SocialManager as CommonSocialManager)?.SetupWorkflow(The.World);
#endif

			yield return null;
			The.ApplicationData.UpgradeAllProfiles();

			Window.Updating -= OnUpdateFrameWhileTheAppIsNotInitialized;
			Window.Updating += OnUpdateFrame;
			Window.Rendering += OnRenderFrame;
			Window.Visible = true;
		}

		private void HandleAndroidBackButton(Lime.ActivityDelegate.BackButtonEventArgs args)
		{
			args.Handled = TryHandleAndroidBackButton();
		}

		private bool TryHandleAndroidBackButton()
		{
			lock (AndroidBackButtonEventLocker)
			{
				if (AndroidBackButtonPressed != null)
				{
					foreach (Func<bool> f in AndroidBackButtonPressed.GetInvocationList())
					{
						if (f())
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		private void InvalidateFonts()
		{
			SerializableCompoundFont serializableCompoundFont = FontPool.Instance["SDFLabelsCompound"] as SerializableCompoundFont;
			if (serializableCompoundFont == null)
			{
				return;
			}

			Toolbox.ForceFont(serializableCompoundFont, "SDFLabels");

			switch (CurrentLanguage)
			{
				case "JP":
					Toolbox.ForceFont(serializableCompoundFont, "Japanese/Rounded_Mplus_JP");
					break;
				case "KR":
					Toolbox.ForceFont(serializableCompoundFont, "KoreanOther/Jua_KR");
					break;
				case "CN":
					Toolbox.ForceFont(serializableCompoundFont, "Chinese/ZCOOL_CN");
					break;
				case "TW":
					Toolbox.ForceFont(serializableCompoundFont, "ChineseTW/NotoSansTC_TW");
					break;
			}

			serializableCompoundFont.ClearCache();
		}

		private IEnumerator<object> DownloadLanguagesAndCreatefirstScreen()
		{
			while (!isPolicyShown)
			{
				yield return null;
			}
			if (Toolbox.CheatsEnabled())
			{
				yield return null;
				yield return null;
			}

			string langToDownload = languageToDownload ?? GetCurrentLanguage();
			if (CurrentLanguage != langToDownload)
			{
				DLCBundle bundle = null;
				if (langToDownload == "JP")
					bundle = DLCBundles.Japanese;
				else if (langToDownload == "CN")
					bundle = DLCBundles.Chinese;
				else if (langToDownload == "TW")
					bundle = DLCBundles.ChineseTW;
				else if (langToDownload == "KR")
					bundle = DLCBundles.Korean;

				Action startAction = () =>
					{
						if (!Toolbox.IsNetworkAvailable())
						{
							new NoInternetConnectionDialog();
							return;
						}
						bundle.StartDownload();
					};

				if (bundle != null)
				{
					var d = new DownloadingLanguagePack(startAction, bundle, langToDownload);
					yield return d.WaitForDisappear();
				}
			}

			yield return null;

			if (profileWasCorrupted)
			{
				profileWasCorrupted = false;
				var d = new AlertDialog("[]The profile was corrupted and has been deleted.");
				yield return d.WaitForDisappear();
			}

		    if (CommandLineArguments[CommandLineFlag.InitializeTesting] || CommandLineArguments.TestScript != null)
			{
				Toolbox.InitializeTesting();

                if (CommandLineArguments.TestScript != null)
                {
					if (CommandLineArguments[CommandLineFlag.TestLocal])
					{
						Driver.LoadAndRunTestFromBundle(CommandLineArguments.TestScript, CommandLineArguments[CommandLineFlag.TestFast]);
					}
					else
					{
						Driver.LoadAndRunTestFromServer(CommandLineArguments.TestScript, CommandLineArguments[CommandLineFlag.TestFast]);
					}
				}
            }

            if (CommandLineArguments[CommandLineFlag.EnableStatsLogging] ||
				(CommandLineArguments.StatisticsFile != null))
			{
				LevelPlaySummary.Enabled = true;
			}

			LevelPlaySummary.Enabled |= Match.Globals.CheatsEnabled;

			Toolbox.LogCustomPlacement("load_game", Toolbox.CustomPlacementType.Default);
		}

		public void PrepareWorldToRenderAndInvalidate()
		{
			The.World.PrepareToRender();
			Lime.Window.Current.Invalidate();
		}

		void OnTerminate()
		{
			The.SocialManager.Dispose();
		}

		void ProcessCommandLineArgs()
		{
		}

		private static string GetOrangeCommandLineArgumentsFilePath()
		{
			return Path.Combine(Lime.Environment.GetDataDirectory("RaltaVel", "Space Ranger Orange Plugin", "0.1"), "config.xml");
		}

		private void OnActivated()
		{
			if (Statistics.SessionStash.Instance != null && TimeServer.GetTime(true) - Statistics.SessionStash.Instance.LastDeactivationTimestamp >= Statistics.Kontagent.SessionKeepAliveTimeout)
			{
				Statistics.Kontagent.FireSessionEnd();
				LocalNotifications.OnSessionStart();
			}
		}

		static void Window_Deactivated()
		{
			if (Dialog.Top != null)
				Statistics.SessionStash.Instance = new Statistics.SessionStash();
		}

		private void OnDeviceResized(bool rotated)
		{
			if (!rotated)
			{
				return;
			}

			OrientationChanged.SafeInvoke();
		}

		bool IsTripleTouch()
		{
			return Window.Input.IsTouching(0) && Window.Input.IsTouching(1) && Window.Input.IsTouching(2);
		}

		void OnUpdateFrameWhileTheAppIsNotInitialized(float delta)
		{
			World.Update(delta);
		}

		public static bool IsWindowFocused { get; internal set; } = true;

		void OnUpdateFrame(float delta)
		{
			if (Window.Input.IsKeyPressed(Key.Alt) && Window.Input.WasKeyPressed(Key.Enter))
			{
				ResolutionExtendedManager.Instance.MainWindowState =
					ResolutionExtendedManager.Instance.MainWindowState != WindowState.Fullscreen
					? WindowState.Fullscreen
					: WindowState.Normal;
			}

			float deltaFactor = 1;

			if (Globals.CheatsEnabled)
			{
				if (Window.Input.WasKeyPressed(Key.F10))
				{
					TexturePool.Instance.DiscardTexturesUnderPressure();
				}

				if (Window.Input.WasKeyPressed(Key.S) && Window.Input.IsKeyPressed(Key.Shift))
				{
					speedMode = !speedMode;
				}

				if (Window.Input.IsKeyPressed(Key.Tilde))
				{
					deltaFactor = 0.1f;
				}
				else if (
					Window.Input.IsKeyPressed(Key.Shift) ||
					Window.Input.IsKeyPressed(Key.Mouse1) ||
					SpeedUpAnimations ||
					IsTripleTouch() ||
					speedMode)
				{
					deltaFactor = 10;
				}
			}

			if (BeforeUpdateOnce != null)
			{
				var handler = BeforeUpdateOnce;
				BeforeUpdateOnce = null;
				handler();
			}

			int iterationCount = 1;
			delta *= deltaFactor;
			bool applyFactorToDeltaOnly = false;
			if (Globals.CheatsEnabled)
			{
				if (Driver.Running && Driver.SpeedUp && !Driver.Paused)
				{
					delta = Driver.FrameDeltaTime * 0.001f;
					iterationCount = Driver.UpdateIterationCount;
				}
			}

			if (Bot.Running)
			{
				delta = 0.016f;
				if (Window.Input.IsKeyPressed(Key.Tilde))
				{
					delta = 0.001f;
				}
				else if (Window.Input.IsKeyPressed(Key.Shift))
				{
					iterationCount = 10;
				}
				if (Bot.FrameSkipMode)
				{
					delta = 0.016f;
					iterationCount = 1000;
					if (Bot.IsBotTestActive)
					{
						iterationCount = 10000;
					}
				}
			}

			if (iterationCount == 1)
			{
				if (Toolbox.TestsInitialized)
				{
					Driver.Update(delta);
				}

				const float maxDelta = 0.0300003f; // Limit to more or less 33FPS
				var tmpDelta = Mathf.Clamp(delta, 0, maxDelta);
				iterationCount = (int)(delta / tmpDelta);
				var tmpLastIterationDelta = delta - tmpDelta * iterationCount;

				for (int i = 0; i < iterationCount; i++)
				{
					UpdateFrame(tmpDelta, (i + 1 < iterationCount) || (tmpLastIterationDelta > 0));
				}

				if (tmpLastIterationDelta > 0 && !applyFactorToDeltaOnly)
				{
					UpdateFrame(tmpLastIterationDelta);
				}
			}
			else if (Bot.IsHitTestDetectionCanBeDisabled)
			{
				if (Toolbox.TestsInitialized)
				{
					Driver.Update(delta);
				}

				var renderChainBuilder = The.World.RenderChainBuilder;
				The.World.RenderChainBuilder = null;
				IsTurboUpdate = true;

				for (int i = 0; i < iterationCount - 1; i++)
				{
					UpdateFrame(delta);
				}

				IsTurboUpdate = false;
				The.World.RenderChainBuilder = renderChainBuilder;
				UpdateFrame(delta);
			}
			else
			{
				for (int i = 0; i < iterationCount; i++)
				{
					if (Toolbox.TestsInitialized)
					{
						Driver.Update(delta);
					}

					UpdateFrame(delta, i + 1 < iterationCount);
				}
			}

			The.World.PrepareToRender();
		}

		public bool IsTurboUpdate { get; private set; }

		void UpdateFrame(float delta, bool requiredInputSimulation = false)
		{
			Cheats.ProcessCheatKeys();
			The.World.Update(delta);

			if (requiredInputSimulation)
			{
				Lime.Application.Input.Simulator.OnBetweenFrames(delta);
			}
		}


    public bool IsPortraitOrientation => ResolutionExtendedManager.Instance.GetMainWindowOrientationIsPortrait();

    void OnRenderFrame()
		{
			RendererWrapper.Current.BeginFrame();
			SetupViewport();
			The.World.RenderAll();
			RendererWrapper.Current.EndFrame();
			DrawCalls = Renderer.DrawCalls;
		}

		void SetupViewport()
		{
			WindowRect? viewport = The.World.IsLetterboxing ? (WindowRect?)The.World.CustomViewport : null;
			Vector2 viewportSize, viewportOffset;
			if (viewport == null)
			{
				viewportSize = The.Window.ClientSize;
				viewportOffset = Vector2.Zero;
			}
			else
			{
				var scale = The.Window.PixelScale;
				viewportSize = new Vector2(viewport.Value.Width / scale, viewport.Value.Height / scale);
				viewportOffset = new Vector2(viewport.Value.X / scale, viewport.Value.Y / scale);
			}

			var width = The.World.Width;
			var height = The.World.Height;

			RendererWrapper.Current.SetOrthogonalProjection(0, 0, width, height);
			var t1 = Matrix32.Scaling(width / viewportSize.X, height / viewportSize.Y);

			The.Window.Input.MousePositionTransform = Matrix32.Translation(-viewportOffset) * t1;
		}

		void SuppressException(Exception exception)
		{
			Console.WriteLine($"Suppress unhandled exception of type {exception.GetType()} at {DateTime.Now}: ");
			Console.WriteLine(exception);
			Crashlytics.HandleException(exception, false);
			RecreateWorld();
		}

		public void RecreateWorld()
		{
			int attemptCount = 0;
			bool isWorldClean;
			var componentsToRemove = new List<NodeComponent>();
			Predicate<Task> stopNonApplicationTask = task =>
			{
				if (task.Tag == applicationTaskTag)
				{
					return false;
				}
				isWorldClean = false;
				return true;
			};
			do
			{
				attemptCount++;
				isWorldClean = true;
				foreach (var dialog in Dialog.VisibleDialogs.ToArray())
				{
					isWorldClean = false;
					dialog.Root.UnlinkAndDispose();
					Dialog.VisibleDialogs.Remove(dialog);
				}

				var nodes = The.World.Nodes.ToArray();
				foreach (var node in nodes)
				{
					if (node != debugInfo.Container)
					{
						isWorldClean = false;
						node.UnlinkAndDispose();
					}
				}

				foreach (var c in The.World.Components)
				{
					if (
						!(c is SoundManager) &&
						!(c is AwakeBehavior) &&
						!(c is UpdateBehaviour) &&
						!(c is UpdatedBehaviour) &&
						!(c is TasksBehaviour) &&
						!(c is LateTasksBehaviour)
					)
					{
						componentsToRemove.Add(c);
					}
				}
				foreach (var c in componentsToRemove)
				{
					isWorldClean = false;
					The.World.Components.Remove(c);
				}
				componentsToRemove.Clear();

				The.World.Updating = null;
				The.World.Updated = null;
				The.World.Tasks.Stop(stopNonApplicationTask);
				The.World.LateTasks.Stop(stopNonApplicationTask);
			}
			while (!isWorldClean && attemptCount < 5);
			System.GC.Collect(2, GCCollectionMode.Forced, blocking: true, compacting: true);
			new MainMenu(false);
			new AlertDialog("[]Something went wrong. We are working on getting this fixes as soon as we can.");
			Console.WriteLine("Successfully restore application after unhandled exception.");
		}

		public event Action BeforeUpdateOnce;

		private void OnConfigReload()
		{
			if (!allowExceptionsSuppression && The.Config.AllowExceptionsSuppression != 0)
			{
				allowExceptionsSuppression = true;
				Window.UnhandledExceptionOnUpdate += SuppressException;
			}
			else if (allowExceptionsSuppression && The.Config.AllowExceptionsSuppression == 0)
			{
				allowExceptionsSuppression = false;
				Window.UnhandledExceptionOnUpdate -= SuppressException;
			}
		}

		public string GetVersion()
		{
			string r = gameVersion;
			if (r.EndsWith("d"))
			{
				r = r.Substring(0, r.Length - 1);
			}
			return r;
		}

		public string GetBuildNumber()
		{
			return buildNumber;
		}

		private bool speedMode;

		private bool allowExceptionsSuppression;

		public static string GetBuiltInVersion()
		{
			return "1.2.0d";
		}

		public static AssetBundle GetAssetBundle()
		{
			return new PackedAssetBundle("Assets.Google.Data.Android", "Assets.Google");
		}

		private bool profileWasCorrupted;

		public event Action OrientationChanged;

		public event Action OnSplashReady;

		private bool GetIsPadResolution()
		{
			var orientedResolution = ResolutionExtendedManager.Instance.GetMainWindowResolution();

			var big = Mathf.Max(orientedResolution.Width, orientedResolution.Height);
			var small = Mathf.Min(orientedResolution.Width, orientedResolution.Height);
			var ratio = (float)big / small;

			return ratio < 1.6f;
		}

		private bool GetIsExtraWide()
		{
			var orientedResolution = ResolutionExtendedManager.Instance.GetMainWindowResolution();

			var big = Mathf.Max(orientedResolution.Width, orientedResolution.Height);
			var small = Mathf.Min(orientedResolution.Width, orientedResolution.Height);
			var ratio = (float)small / big;

			return ratio < 0.4865f;
		}

		private bool GetIs16x10()
		{
			var orientedResolution = ResolutionExtendedManager.Instance.GetMainWindowResolution();

			var big = Mathf.Max(orientedResolution.Width, orientedResolution.Height);
			var small = Mathf.Min(orientedResolution.Width, orientedResolution.Height);
			var ratio = (float)small / big;

			return Mathf.Abs(ratio - (10.0f/16.0f)) < 0.01f;
		}

		public bool IsWindowSize4x3
		{
			get
			{
				return GetIsPadResolution();
			}
		}

		public bool IsWindowExtraWide
		{
			get
			{
				return GetIsExtraWide();
			}
		}

		public bool IsWindowSize16x10
		{
			get
			{
				return GetIs16x10();
			}
		}

		public int DrawCalls { get; private set; }

		public event Action LanguageChanged;

		/// <summary>
		/// Reloads the localization dictionary for the current language.
		/// </summary>
		public void ReloadLocalizationDictionary()
		{
			var fileName = "Dictionary";

			var txtFileName = fileName + ".txt";
			if (!string.IsNullOrEmpty(The.Application.CurrentLanguage) &&
				The.Application.CurrentLanguage != "EN")
			{
				txtFileName = fileName + "." + The.Application.CurrentLanguage + ".txt";
			}

			using (var stream = CfgManager.OpenDictionaryFileRead(txtFileName))
			{
				Localization.Dictionary.ReadFromStream(stream);
			}
		}

		public void SetLanguage(string lang)
		{
			CurrentCultureInfo = GetCultureInfoFromLanguageName(lang);
			The.ApplicationData.CurrentLanguage = lang != TranslateISOLanguageName((System.Globalization.CultureInfo)null) ? lang : null;

			CurrentLanguage = lang;
			Localization.Dictionary = new LocalizationDictionary();
			ReloadLocalizationDictionary();
			InvalidateFonts();
			The.Window.InvokeOnRendering (TexturePool.Instance.DiscardAllTextures);

			foreach (var n in The.World.Descendants)
			{
				Toolbox.ResetFont(n);
			}

			Window.Title = "[]Toy Story Drop!".Localize();
			The.ApplicationData.Save();
			LanguageChanged.SafeInvoke();
		}

		public void ApplyDictionary(System.IO.Stream stream)
		{
			Localization.Dictionary = new LocalizationDictionary();
			Localization.Dictionary.ReadFromStream(stream);
			FontPool.Instance.Clear(false);
			The.Window.InvokeOnRendering (TexturePool.Instance.DiscardAllTextures);

			Window.Title = "[]Toy Story Drop!".Localize();
		}


		public string CurrentLanguage
		{
			get { return Lime.Application.CurrentLanguage; }
			set { Lime.Application.CurrentLanguage = value; }
		}

		public System.Globalization.CultureInfo CurrentCultureInfo
		{
			get { return Lime.Application.CurrentCultureInfo; }
			set { Lime.Application.CurrentCultureInfo = value; }
		}

		public static void OnWindowFocusChanged(bool focus)
		{
			IsWindowFocused = focus;
		}

		public event Func<bool> AndroidBackButtonPressed;


		public void AddBundleToBackgroundDownloadingList(DLCBundle bundle)
		{
			lock (bundlesToDownloadInBackground)
			{
				if (!bundlesToDownloadInBackground.Contains(bundle))
				{
					bundlesToDownloadInBackground.Add(bundle);
				}
			}
		}

		private IEnumerator<object> BackgroundBundlesDownloadTask()
		{
			var bundles = new List<DLCBundle>();
			while (true)
			{
				lock (bundlesToDownloadInBackground)
				{
					bundles.Clear();
					bundles.AddRange(bundlesToDownloadInBackground);
				}

				foreach (var bundle in bundles)
				{
					bundle.Attach();
				}

				foreach (var bundle in bundles)
				{
					if (!bundle.Installed)
					{
						bundle.StartDownload();
						while (!bundle.Installed)
						{
							if (bundle.DownloadFail)
							{
								yield return 5;
								bundle.StartDownload();
							}
							yield return null;
						}
					}

					bundle.Attach();
				}

				yield return 5;
			}
		}

		public void InvokeOrientationChangedEvent()
		{
			OrientationChanged.SafeInvoke();
		}

		private IEnumerator<object> InfiniteLivesMonitoringTask()
		{
			while (true)
			{
				var now = TimeServer.GetTime(false);
				if (The.Progress.InfiniteLivesUntil > now && now < The.Progress.InfiniteLivesStarted)
				{
					The.Progress.InfiniteLivesUntil = now + (The.Progress.InfiniteLivesUntil - The.Progress.InfiniteLivesStarted);
					The.Progress.InfiniteLivesStarted = now;
					ApplicationData.Instance.Save();
				}

				yield return null;
			}
		}
	}
}
