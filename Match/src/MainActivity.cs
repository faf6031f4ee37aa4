/*
 * Runs the game inside an Android activity and connects Android lifecycle events to the Lime
 * engine, the Application object and the partner SDKs. The static constructor queues engine and
 * Application setup to run as a main-looper idle handler. OnCreate then configures the window,
 * settings, SDKs, the deep-link listener and local notifications, in that order. Most lifecycle
 * callbacks call the base method first and then forward to ActivityDelegate.Instance. A screen
 * on/off receiver is registered in OnStart and released in OnStop, and local notifications are
 * scheduled as AlarmManager broadcasts.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Com.Dalrivel.Bfglib;
using Com.Dalrivel.Bfglib.Bfgreporting;
using Android.Content.PM;
using CO.Ravesocial.Sdk;
using CO.Ravesocial.Sdk.Core;
using CO.Ravesocial.Sdk.UI;
using Android.Views;
using Com.Dalrivel.Bfglib.Deeplinking;
using System.Collections.Generic;
using Xamarin.Facebook;
using Rave.API.Promo;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Threading;
using RainbowDash;
using Yuzu.Clients;
using Android.Graphics;
using Java.Security;
using Java.Util;
using Java.Util.Concurrent;
using Android;
using Com.Ironsource.Mediationsdk;
using Com.Bfg.Bfgpurchaselib;
using Com.Dalrivel.Bgveganalyticslib.IO.File;
using Android.Gms.Common;
using Lime;
using Android.Gms.Security;
using Java;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Widget;
using Com.Crashlytics.Android;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Android.Support.V4.Content.Res;
using Android.Graphics.Drawables;
using Android.Views.Animations;
using CO.Ravesocial.Sdk.RaveManager;
using Java.Net;
using Com.Hyprmx.Trackingworker;
using Com.Dalrivel.Bfglib.Bfgutils;
using static Android.OS.StrictMode;

namespace Match
{
	/// <summary>
	/// The listed configuration changes do not recreate the activity; OnConfigurationChanged is
	/// called instead. The filters accept an auto-verified https link on the given host and path
	/// prefix, plus three custom schemes, and the "*" host matches any host.
	/// </summary>
	[Activity(Theme = "@style/SplashTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.UserPortrait)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
    Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
    DataScheme = "https",
    DataHost = "links.spacegame.example",
    AutoVerify = true,
    DataPathPrefix = "/8t6d"
    )]

    [IntentFilter(new[] { Android.Content.Intent.ActionView },
    Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
    DataScheme = "com.example.spacegamegoog",
    AutoVerify = false
    )]

    [IntentFilter(new[] { Android.Content.Intent.ActionView },
    Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
    DataScheme = "spacegame",
    DataHost = "*")]

    [IntentFilter(new[] { Android.Content.Intent.ActionView },
    Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
    DataScheme = "bfgspacegame",
    DataHost = "*")]

    public class MainActivity : LorvozaActivity, ILorvozaDeepLinkListener
    {
		// Set to false in OnCreate and to true in OnDestroy.
		bool isDestroyed;
        // Static, so every instance shares it; StrictMode violation callbacks are delivered one at
        // a time on this thread rather than on the main thread.
        static IExecutor penaltyExecutor = Executors.NewSingleThreadExecutor();
        // A new receiver is created on every OnStart and unregistered in OnStop, so each register
        // call has exactly one matching unregister.
        BfgScreenReceiver screenReceiver;

        ////////////////////////////////////////////////////////////////////////////////
        ///
        static MainActivity()
        {
            // The static constructor runs once per process, before the type is first used.
            Lime.Application.SupportedDeviceOrientations = DeviceOrientation.AllPortraits;

            // When the delegate invokes this action, it adds an idle handler to the main looper,
            // so engine setup waits until the main thread's queue is idle. The stages are added in
            // order: engine options, then construction of the Application.
            new ActivityDelegate(new Action(() => {
                Android.OS.Looper.MainLooper.Queue.AddIdleHandler(
                    new Utility.AndroidApplicationInitializer().
                        AddStage(new Action(() =>
                        {
                            Lime.Application.Initialize(new ApplicationOptions { DecodeAudioInSeparateThread = false });
                            Lime.Application.IsInputAccelerationListening = false;
                            // When the GL context is lost, OnContextLost discards the textures and
                            // rebuilds the world.
                            Lime.PlatformRenderer.ContextLost += OnContextLost;
                        })).
                        AddApplicationInitializeStage(new Func<Application>(() => {
                            // The constructor must set Application.Instance, because the next two
                            // lines read it.
                            new Application(new string[] { }); 
                            // OnActivityResult forwards Facebook results through this manager, so
                            // the manager must exist before any activity result arrives.
                            Application.Instance.facebookCallbackMananger = CallbackManagerFactory.Create();
                            return Application.Instance;
                        })));
            }));
            // Runs synchronously in the static constructor, before the queued initialization
            // stages.
            Match.Achievements.Initialize();
        }

        ////////////////////////////////////////////////////////////////////////////////
        /// 
        private static void OnContextLost()
        {
            TexturePool.Instance.DiscardAllTextures();
            // The null-conditional skips the rebuild if the context is lost before the Application
            // exists.
            Match.Application.Instance?.RecreateWorld();
        }

        ////////////////////////////////////////////////////////////////////////////////
        /// 
        protected override void OnCreate (Android.OS.Bundle bundle)
		{
			base.OnCreate (bundle);
            // On API 28 and above, content may extend into the display cutout along the short
            // edges.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                Window.Attributes.LayoutInDisplayCutoutMode = LayoutInDisplayCutoutMode.ShortEdges;
                Window.AddFlags(WindowManagerFlags.Fullscreen);
            }

            BfgSettings.InitializeWithContext(ApplicationContext);

            // The store is derived only when the saved value is the literal text "null" (any
            // case). A real null from Get leaves the value unchanged. For a package named
            // "com.x.google.y" the value becomes "google". A name containing both words ends as
            // "google", because that check runs second.
            if (BfgSettings.Get("app_store") != null && BfgSettings.Get("app_store").ToString().Equals("null", StringComparison.OrdinalIgnoreCase))
            {
                if (ApplicationContext.PackageName.Contains("amazon"))
                {
                    BfgSettings.Set("app_store", "amazon");
                }

                if (ApplicationContext.PackageName.Contains("google"))
                {
                    BfgSettings.Set("app_store", "google");
                }

            }

            RaveToast.SetImplementation (new RaveToastDisplay());
			// Crashlytics' before and after hooks wrap the LorvozaManager initialization, so these
			// three calls must keep their order.
			Crashlytics.BeforeFabricInitialize ();
			LorvozaManager.InitializeWithActivity (this, bundle);
			Crashlytics.AfterFabricInitialize ();
			LorvozaManager.ActivityCreated(this);
			LorvozaRave.SharedInstance().ListenForRaveReady(new RaveReadyListener());
            BFGAndroidNotificationCenter.Instance.Initialize();
            BfgDeepLinkTracker.Instance.SetDeepLinkListener(this);
			InitializeChartboost ();
			InitializeVungle();
            
			// These layout flags only let content draw behind the system bars. The bars are
			// actually hidden in OnWindowFocusChanged.
			Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen);
			InitializeLocalNotifications ();
            Application.OnWindowFocusChanged(true);
            FacebookSdk.SdkInitialize(ApplicationContext);
            ActivityDelegate.Instance.OnCreate(this, bundle);


			isDestroyed = false;


            // PenaltyListener exists only from API 28, so StrictMode is turned on only from that
            // level and only in the Production environment.
            if (Toolbox.GetAndroidSdkVersion() >= 28 && Toolbox.GetExecutionEnvironment() == ExecutionEnvironment.Production)
            {
                TurnStrictModeOn();
            }

        }

        private void TurnStrictModeOn()
        {
            // Detects every thread and VM violation, writes it to the log and passes it to
            // AndroidViolationsListener on the shared executor.
            StrictMode.SetThreadPolicy(new StrictMode.ThreadPolicy.Builder()
                    .DetectAll()
                    .PenaltyListener(penaltyExecutor, AndroidViolationsListener.Instance)
                    .PenaltyLog()
                    .Build());
            StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder()
                    .DetectAll()
                    .PenaltyListener(penaltyExecutor, AndroidViolationsListener.Instance)
                    .PenaltyLog()
                    .Build());
        }

        ////////////////////////////////////////////////////////////////////////////////
        ///
        private void InitializeLocalNotifications()
		{            
            // Game code raises ScheduleNotification, and this handler turns each event into an
            // Android alarm.
            LocalNotifications.ScheduleNotification += SendAndroidNotification;
		}

		// time is a delay in seconds. For time = 60, the alarm fires 60000 ms after the current
		// ElapsedRealtime. ElapsedRealtime alarms do not wake the device, so a sleeping device
		// delivers the broadcast only once it wakes.
		private void SendAndroidNotification(string message, int time, int id)
		{
			Intent intent = new Intent(this, typeof(SpaceRanger.Android.NotificationScheduler));
			intent.PutExtra("message", message);
            intent.PutExtra("title",Resources.GetString(Resource.String.app_name));
            intent.PutExtra("identifier", id);
			// The id is the request code, so alarms with different ids stay separate. Scheduling
			// the same id again matches the earlier PendingIntent, and AlarmManager replaces that
			// alarm.
			PendingIntent pendingIntent = PendingIntent.GetBroadcast(this, id, intent, PendingIntentFlags.OneShot);

			var alarmManager = (AlarmManager)this.GetSystemService(Context.AlarmService);
			alarmManager.Set(AlarmType.ElapsedRealtime, Android.OS.SystemClock.ElapsedRealtime() + (time * 1000L), pendingIntent);
		}

		private void CancelNotifications()
		{
			// Removes only notifications that are already posted; alarms that are already set
			// still fire.
			Android.Support.V4.App.NotificationManagerCompat.From(this).CancelAll();
		}

		private void InitializeChartboost()
		{
		}

		private void InitializeVungle()
		{
		}

        ////////////////////////////////////////////////////////////////////////////////
        /// 
        protected override void OnStart()
        {
			base.OnStart();
            // Screen on/off broadcasts reach only receivers registered at runtime, so the receiver
            // is registered here and not in the manifest.
            IntentFilter filter = new IntentFilter(Intent.ActionScreenOff);
            filter.AddAction(Intent.ActionScreenOn);
            screenReceiver = new BfgScreenReceiver();
            RegisterReceiver(screenReceiver, filter);

            ActivityDelegate.Instance.OnStart();
        }

        ////////////////////////////////////////////////////////////////////////////////
        /// 
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "HAA0301:Closure Allocation Source", Justification = "Runs on OnBackPressed.")]
        public override void OnBackPressed()
        {
            // When the flag is set, the default behaviour (finishing the activity) runs; otherwise
            // the game handles the back press.
            if (Match.Application.CallBaseAndroidActivityOnBackPressed)
            {
                base.OnBackPressed();
            }
            else
            {
                ActivityDelegate.Instance.OnBackPressed();
            }
        }

        ////////////////////////////////////////////////////////////////////////////////
        /// 
        protected override void OnPause()
        {
            base.OnPause();

            IronSource.OnPause(this);
            ActivityDelegate.Instance.OnPause();
        }

        ////////////////////////////////////////////////////////////////////////////////
        /// 
        protected override void OnResume()
        {
            base.OnResume();

            // Requests user-portrait orientation again on every resume.
            RequestedOrientation = ScreenOrientation.UserPortrait;

            IronSource.OnResume(this);
            ActivityDelegate.Instance.OnResume();
            // The Rave session is stopped and then started again on each resume.
            RaveSocial.OnStop(this);
            RaveSocial.OnStart(this);

            if(Intent.Extras != null)
            {
                // A non-blank "message" extra in the launching intent is logged as a notification
                // open.
                string message = Intent.Extras.GetString("message", "");
                if(!message.IsNullOrWhiteSpace())
                {
                    Logger.Write("Opened with notification {0}", message);
                    Task.Run(() => { Thread.Sleep(5000); });
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////////
        /// 
        public override void OnLowMemory()
        {
            base.OnLowMemory();
            ActivityDelegate.Instance.OnLowMemory();
            Lime.Debug.Write("Low memory");
        }

        ////////////////////////////////////////////////////////////////////////////////
        ///
        protected override void OnDestroy()
        {
            base.OnDestroy();

            BFGAndroidNotificationCenter.Instance.Terminate();
            VideoAdManager.Dispose();
            ActivityDelegate.Instance.OnDestroy();

            isDestroyed = true;
        }

        protected override void OnStop()
        {
			base.OnStop();
            
            // Pairs with the RegisterReceiver call in OnStart.
            this.UnregisterReceiver(screenReceiver);
            ActivityDelegate.Instance.OnStop();
        }
        ////////////////////////////////////////////////////////////////////////////////
        /// 
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            ActivityDelegate.Instance.OnActivityResult(requestCode, resultCode, data);
            // Depends on the Application.Instance created by the static initializer stages.
            Application.Instance.facebookCallbackMananger.OnActivityResult(requestCode, (int)resultCode, data);
        }

        ////////////////////////////////////////////////////////////////////////////////
        ///
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            ActivityDelegate.Instance.OnConfigurationChanged(newConfig);
        }

        // The base method is not called. Focus is reported to the Application first.
        public override void OnWindowFocusChanged(bool focus)
        {
            Application.OnWindowFocusChanged(focus);

            if (focus)
            {
                View decorView = Window.DecorView;

                // ORs the hide flags onto the current value, so the layout flags set in OnCreate
                // are kept. Immersive-sticky mode hides the status and navigation bars and brings
                // them back only briefly on a swipe. The flags are applied again each time focus
                // returns.
                int uiOptions = (int)decorView.SystemUiVisibility;
                uiOptions |= (int)SystemUiFlags.Fullscreen;
                uiOptions |= (int)SystemUiFlags.HideNavigation;
                uiOptions |= (int)SystemUiFlags.ImmersiveSticky;
                decorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
            }
        }

        public override bool OnPrepareOptionsMenu(Android.Views.IMenu menu)
        {
            // Returning false means the options menu is never shown.
            return false;
        }

        public void DidReceiveDeferredDeepLink(String deepLink, String error, int providerId, long timeSinceLaunchInMillis)
        {
            string providerName = "Unknown";

            // A link takes priority over an error. When both are empty, nothing is logged.
            if (!string.IsNullOrEmpty(deepLink))
            {
                string logMsg = $"Received Deferred Deep link: {deepLink} from provider: {providerName}, "
                    + $"time in millis since provider launch: {timeSinceLaunchInMillis}";
                BfgLog.D(GetType().Name, logMsg);
            }
            else if (!string.IsNullOrEmpty(error))
            {
                string logMsg = $"Deferred Deep link retrieve error: {error} from provider: {providerName}, " 
                    + $"time in millis since provider launch: {timeSinceLaunchInMillis}";
                BfgLog.D(GetType().Name, logMsg);
            }
        }
        public void OnDeepLinkReceived(String deepLink, IDictionary<String, String> deepLinkMetadata, String error)
        {
            // A link is passed on only when there is no error and the link is not blank. The
            // result of IsGameDeeplink is not used.
            if (error.IsNullOrWhiteSpace() && !deepLink.IsNullOrWhiteSpace())
            {
                Match.DeeplinkManager.Instance.IsGameDeeplink(deepLink);
            }
        }

        [BroadcastReceiver(Enabled = true)]
        [IntentFilter(new[] { Android.Content.Intent.ActionBootCompleted })]
        public class BootReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Android.Content.Intent intent)
            {
                BfgSettings.InitializeWithContext(context);

            }
        }
    }

    /// <summary>
    /// Both methods are empty, so toasts routed through RaveToast show nothing.
    /// </summary>
    public class RaveToastDisplay :Java.Lang.Object, IRaveToastDisplay
    {
        public void ShowToast(Android.Content.Context p0, string p1)
        {
        }

        public void ShowWelcomeUserToast(Android.Content.Context p0, string p1)
        {
        }
    }
}
