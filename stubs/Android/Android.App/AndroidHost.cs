// Stand-in for the Android device and OS: the host drives the activity lifecycle, the clock, alarms and the main looper through AndroidHost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
	/// <summary>
	/// What the device does for the host: Start (the app folder, e.g. Match), Launch (create the
	/// activity and run create, start, resume, focus), Pause/Resume, Back, OpenUrl (a VIEW intent),
	/// Frame (a finishing activity ends, the clock moves on, due alarms fire, the main looper's idle
	/// handlers run), Quit (pause, stop, destroy).
	/// Private storage lives under the folder named by MATCH_APP_STORAGE, else under the user's local
	/// application data.
	/// </summary>
	public static class AndroidHost
	{
		static readonly object sync = new object ();
		static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)> ();
		static readonly List<(AlarmType type, long at, PendingIntent operation)> alarms = new List<(AlarmType, long, PendingIntent)> ();
		static readonly Dictionary<int, Notification> notifications = new Dictionary<int, Notification> ();
		static AndroidManifest manifest;
		static Dictionary<string, Dictionary<string, string>> resourceValues;
		static Assembly appAssembly;
		static bool resumed, started;

		/// <summary>The app's folder: Properties/AndroidManifest.xml, Assets/, Resources/values/.</summary>
		public static string AppFolder { get; private set; }

		/// <summary>The app's private storage: MATCH_APP_STORAGE, else a folder under the user's local app data.</summary>
		public static string StorageFolder {
			get {
				var s = Environment.GetEnvironmentVariable ("MATCH_APP_STORAGE");
				if (!string.IsNullOrEmpty (s))
					return Path.GetFullPath (s);
				var root = Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
				if (string.IsNullOrEmpty (root))
					root = Path.Combine (Path.GetTempPath (), Environment.UserName);
				return Path.Combine (root, "Match", Manifest.Package);
			}
		}

		/// <summary>The running activity, once launched.</summary>
		public static Activity Activity { get; private set; }

		/// <summary>Raised when a new intent reaches the running activity (after its OnNewIntent).</summary>
		public static event Action<Activity, Intent> NewIntent;

		/// <summary>What the device shows outside the game (the browser, notifications); printed to standard output by default.</summary>
		public static Action<string> Output { get; set; } = Console.WriteLine;

		public static IReadOnlyDictionary<int, Notification> Notifications {
			get {
				lock (sync)
					return new Dictionary<int, Notification> (notifications);
			}
		}

		public static void Start (string appFolder)
		{
			AppFolder = Path.GetFullPath (appFolder);
			manifest = null;
			resourceValues = null;
			Application.Context = new Application ();
			System.Threading.SynchronizationContext.SetSynchronizationContext (new MainThreadSynchronizationContext ());
		}

		internal static AndroidManifest Manifest {
			get {
				if (manifest == null) {
					if (AppFolder == null)
						throw new InvalidOperationException ("AndroidHost.Start (appFolder) has not been called");
					manifest = AndroidManifest.Load (Path.Combine (AppFolder, "Properties", "AndroidManifest.xml"));
				}
				return manifest;
			}
		}

		internal static int SdkLevel => AppFolder == null ? 28 : Manifest.TargetSdk;

		internal static Java.IO.File StorageDir (string name)
		{
			var dir = Path.Combine (StorageFolder, name);
			Directory.CreateDirectory (dir);
			return new Java.IO.File (dir);
		}

		// ---- the lifecycle ----

		public static Activity Launch (Type activityType, Intent intent = null)
		{
			if (Application.Context == null)
				throw new InvalidOperationException ("AndroidHost.Start (appFolder) has not been called");
			appAssembly = activityType.Assembly;
			var activity = (Activity) System.Activator.CreateInstance (activityType);
			activity.Intent = intent ?? new Intent (Intent.ActionMain).AddCategory (Intent.CategoryLauncher);
			Activity = activity;
			activity.OnCreate (null);
			Resume ();
			return activity;
		}

		public static void Pause ()
		{
			var a = Activity;
			if (a == null || !resumed)
				return;
			a.OnPause ();
			resumed = false;
			a.OnWindowFocusChanged (false);
			a.OnStop ();
			started = false;
		}

		public static void Resume ()
		{
			var a = Activity;
			if (a == null || resumed)
				return;
			if (!started) {
				a.OnStart ();
				started = true;
			}
			a.OnResume ();
			resumed = true;
			a.OnWindowFocusChanged (true);
			FinishIfAsked ();
		}

		public static void Back ()
		{
			Activity?.OnBackPressed ();
			FinishIfAsked ();
		}

		/// <summary>A link opened outside the app: it reaches the activity only if one of its intent filters matches it.</summary>
		public static void OpenUrl (string url)
		{
			var a = Activity;
			if (a == null)
				return;
			var intent = new Intent (Intent.ActionView, Android.Net.Uri.Parse (url)).AddCategory (Intent.CategoryBrowsable).AddCategory (Intent.CategoryDefault);
			if (!a.GetType ().GetCustomAttributes (typeof (IntentFilterAttribute), true).Cast<IntentFilterAttribute> ().Any (f => Matches (f, intent))) {
				Output ("[device] no activity handles " + intent);
				return;
			}
			if (resumed)
				a.OnPause ();
			a.Intent = intent;
			a.OnNewIntent (intent);
			NewIntent?.Invoke (a, intent);
			if (resumed)
				a.OnResume ();
			FinishIfAsked ();
		}

		public static void Quit ()
		{
			var a = Activity;
			if (a == null)
				return;
			Pause ();
			a.OnDestroy ();
			Activity = null;
		}

		/// <summary>An intent filter's test: the action, every category, and the data's scheme, host (* for any) and path.</summary>
		static bool Matches (IntentFilterAttribute filter, Intent intent)
		{
			var data = intent.Data;
			if (!filter.Actions.Contains (intent.Action) || !intent.Categories.All (c => filter.Categories?.Contains (c) == true))
				return false;
			if (filter.DataScheme == null || data == null)
				return filter.DataScheme == null && data == null;
			// Scheme and host compare here without regard to case, while Android's intent filters
			// compare them case-sensitively.
			if (!string.Equals (filter.DataScheme, data.Scheme, StringComparison.OrdinalIgnoreCase))
				return false;
			if (filter.DataHost == null)
				return true;
			if (filter.DataHost != "*" && !string.Equals (filter.DataHost, data.Host, StringComparison.OrdinalIgnoreCase))
				return false;
			return (filter.DataPath == null || data.Path == filter.DataPath) && (filter.DataPathPrefix == null || data.Path?.StartsWith (filter.DataPathPrefix, StringComparison.Ordinal) == true);
		}

		static void FinishIfAsked ()
		{
			if (Activity != null && Activity.IsFinishing)
				Quit ();
		}

		/// <summary>One frame of the device: an activity that asked to finish in the last frame ends, the clock moves on, due alarms fire, the main looper's idle handlers run.</summary>
		public static void Frame (double seconds)
		{
			FinishIfAsked ();
			SystemClock.Advance ((long) Math.Round (seconds * 1000));
			FireAlarms ();
			Looper.MainLooper.Queue.RunPosted ();
			Looper.MainLooper.Queue.RunIdleHandlers ();
		}

		// ---- system services ----

		internal static Java.Lang.Object SystemService (string name)
		{
			// Only the alarm and connectivity services exist here; any other name, such as the
			// notification service Android provides, gives null.
			switch (name) {
			case Context.AlarmService: return AlarmManager.Instance;
			case Context.ConnectivityService: return Android.Net.ConnectivityManager.Instance;
			}
			return null;
		}

		internal static Intent RegisterReceiver (BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (sync)
				receivers.Add ((receiver, filter));
			return null;
		}

		internal static void UnregisterReceiver (BroadcastReceiver receiver)
		{
			lock (sync) {
				if (receivers.RemoveAll (r => r.receiver == receiver) == 0)
					throw new Java.Lang.IllegalArgumentException ("Receiver not registered: " + receiver);
			}
		}

		/// <summary>
		/// Receivers run at once on the calling thread, before this method returns, whereas
		/// Android's sendBroadcast returns first and delivers later on the main thread.
		/// </summary>
		internal static void SendBroadcast (Intent intent)
		{
			var context = Application.Context;
			if (intent.Component != null) {
				if (typeof (BroadcastReceiver).IsAssignableFrom (intent.Component))
					((BroadcastReceiver) System.Activator.CreateInstance (intent.Component)).OnReceive (context, intent);
				return;
			}
			List<BroadcastReceiver> targets;
			lock (sync)
				targets = receivers.Where (r => intent.Action != null && r.filter.HasAction (intent.Action)).Select (r => r.receiver).ToList ();
			foreach (var r in targets)
				r.OnReceive (context, intent);
		}

		internal static void StartActivity (Context from, Intent intent)
		{
			if (intent.Action == Intent.ActionView && intent.Data != null && intent.Component == null) {
				var scheme = intent.Data.Scheme;
				if (scheme == "http" || scheme == "https") {
					Output ("[browser] " + intent.Data);
					return;
				}
			}
			// The intent's flags are ignored: the running activity gets OnNewIntent whenever the
			// component is its own class, while Android starts a new instance unless single-top
			// launching applies.
			if (intent.Component != null && Activity != null && intent.Component == Activity.GetType ()) {
				Activity.Intent = intent;
				Activity.OnNewIntent (intent);
				NewIntent?.Invoke (Activity, intent);
				return;
			}
			Output ("[activity] " + intent);
		}

		internal static void SetAlarm (AlarmType type, long at, PendingIntent operation)
		{
			lock (sync) {
				alarms.RemoveAll (a => a.operation.Matches (operation));
				alarms.Add ((type, at, operation));
			}
		}

		internal static void CancelAlarm (PendingIntent operation)
		{
			lock (sync)
				alarms.RemoveAll (a => a.operation.Matches (operation));
		}

		static void FireAlarms ()
		{
			List<PendingIntent> due;
			lock (sync) {
				var elapsed = SystemClock.ElapsedRealtime ();
				var wall = Java.Lang.JavaSystem.CurrentTimeMillis ();
				var fired = alarms.Where (a => a.at <= (a.type == AlarmType.Rtc || a.type == AlarmType.RtcWakeup ? wall : elapsed)).OrderBy (a => a.at).ToList ();
				foreach (var a in fired)
					alarms.Remove (a);
				due = fired.Select (a => a.operation).ToList ();
			}
			foreach (var op in due)
				op.Send ();
		}

		internal static void Notify (int id, Notification notification)
		{
			lock (sync)
				notifications [id] = notification;
			Output ($"[notification {id}] {notification.Describe ()}");
		}

		internal static void CancelNotification (int? id)
		{
			lock (sync) {
				if (id == null)
					notifications.Clear ();
				else
					notifications.Remove (id.Value);
			}
		}

		// ---- resources ----

		static IEnumerable<Type> ResourceClasses (string kind)
		{
			var nested = kind switch { "string" => "String", "bool" => "Boolean", "color" => "Color", "integer" => "Integer", "layout" => "Layout", "id" => "Id", "drawable" => "Drawable", _ => kind };
			var assemblies = appAssembly != null ? new [] { appAssembly } : AppDomain.CurrentDomain.GetAssemblies ();
			foreach (var a in assemblies) {
				Type[] types;
				try {
					types = a.GetTypes ();
				} catch (ReflectionTypeLoadException e) {
					types = e.Types.Where (t => t != null).ToArray ();
				}
				foreach (var t in types.Where (t => t.Name == "Resource" && !t.IsNested)) {
					var n = t.GetNestedType (nested, BindingFlags.Public | BindingFlags.NonPublic);
					if (n != null)
						yield return n;
				}
			}
		}

		internal static string ResourceName (string kind, int id)
		{
			foreach (var t in ResourceClasses (kind))
				foreach (var f in t.GetFields (BindingFlags.Public | BindingFlags.Static))
					if (f.FieldType == typeof (int) && (int) f.GetValue (null) == id)
						return f.Name;
			throw new Android.Content.Res.Resources.NotFoundException ($"Resource ID #0x{id:x}");
		}

		internal static string ResourceValue (string kind, int id)
		{
			var name = ResourceName (kind, id);
			// Only Resources/values is read, with no locale or configuration folders, whereas
			// Android picks among such qualified folders for the device.
			if (resourceValues == null) {
				var all = new Dictionary<string, Dictionary<string, string>> ();
				var dir = Path.Combine (AppFolder, "Resources", "values");
				if (Directory.Exists (dir)) {
					foreach (var file in Directory.GetFiles (dir, "*.xml").OrderBy (f => f, StringComparer.Ordinal)) {
						foreach (var e in XDocument.Load (file).Root.Elements ()) {
							var k = e.Name.LocalName;
							if (!all.TryGetValue (k, out var d))
								all [k] = d = new Dictionary<string, string> ();
							d [(string) e.Attribute ("name")] = e.Value.Trim ();
						}
					}
				}
				resourceValues = all;
			}
			if (resourceValues.TryGetValue (kind, out var values) && values.TryGetValue (name, out var v))
				return v;
			throw new Android.Content.Res.Resources.NotFoundException ($"{kind}/{name} (#0x{id:x})");
		}
	}

	/// <summary>The parts of AndroidManifest.xml the device reads: package, version, target SDK, application meta-data.</summary>
	internal sealed class AndroidManifest
	{
		static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

		public string Package;
		public string VersionName;
		public int VersionCode;
		public int TargetSdk = 28;
		public Dictionary<string, string> MetaData = new Dictionary<string, string> ();

		public static AndroidManifest Load (string path)
		{
			if (!File.Exists (path))
				throw new FileNotFoundException ("The app's AndroidManifest.xml is missing", path);
			var root = XDocument.Load (path).Root;
			var m = new AndroidManifest {
				Package = (string) root.Attribute ("package"),
				VersionName = (string) root.Attribute (A + "versionName"),
				VersionCode = int.TryParse ((string) root.Attribute (A + "versionCode"), out var code) ? code : 0,
			};
			if (int.TryParse ((string) root.Element ("uses-sdk")?.Attribute (A + "targetSdkVersion"), out var sdk))
				m.TargetSdk = sdk;
			foreach (var e in root.Element ("application")?.Elements ("meta-data") ?? Enumerable.Empty<XElement> ())
				m.MetaData [(string) e.Attribute (A + "name")] = (string) e.Attribute (A + "value");
			return m;
		}
	}
}
