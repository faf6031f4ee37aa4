// Stand-in for Mono.Android's Android.Content: contexts over the app folder and its private storage, intents and receivers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
	[Register ("android/content/Context", DoNotGenerateAcw = true)]
	public abstract class Context : Java.Lang.Object
	{
		public const string AlarmService = "alarm";
		public const string ConnectivityService = "connectivity";

		protected Context ()
		{
		}

		protected Context (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		public virtual Context ApplicationContext => Android.App.Application.Context;

		public virtual string PackageName => AndroidHost.Manifest.Package;

		public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;

		public virtual Res.AssetManager Assets => Res.AssetManager.Instance;

		public virtual Res.Resources Resources => Res.Resources.Instance;

		public virtual Java.IO.File FilesDir => AndroidHost.StorageDir ("files");

		public virtual Java.IO.File CacheDir => AndroidHost.StorageDir ("cache");

		public virtual Java.Lang.Object GetSystemService (string name) => AndroidHost.SystemService (name);

		public virtual Intent RegisterReceiver (BroadcastReceiver receiver, IntentFilter filter) => AndroidHost.RegisterReceiver (receiver, filter);

		public virtual void UnregisterReceiver (BroadcastReceiver receiver) => AndroidHost.UnregisterReceiver (receiver);

		public virtual void StartActivity (Intent intent) => AndroidHost.StartActivity (this, intent);

		public string GetString (int resId) => Resources.GetString (resId);
	}

	[Register ("android/content/ContextWrapper", DoNotGenerateAcw = true)]
	public class ContextWrapper : Context
	{
		public ContextWrapper ()
		{
		}

		protected ContextWrapper (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// BaseContext is always the application here, whatever this wrapper was made around,
		/// unlike Android, which returns the context it wraps.
		/// </summary>
		public virtual Context BaseContext => Android.App.Application.Context;
	}

	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 0x40000000,
		SingleTop = 0x20000000,
		NewTask = 0x10000000,
		ClearTop = 0x04000000,
		ClearTask = 0x00008000,
	}

	[Register ("android/content/Intent", DoNotGenerateAcw = true)]
	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";
		public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
		public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";

		Bundle extras;

		public Intent ()
		{
		}

		public Intent (string action)
		{
			Action = action;
		}

		public Intent (string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent (Context packageContext, Type type)
		{
			Component = type;
		}

		public Intent (Intent other)
		{
			Action = other.Action;
			Data = other.Data;
			Component = other.Component;
			Flags = other.Flags;
			Categories.UnionWith (other.Categories);
			if (other.extras != null)
				extras = new Bundle (other.extras);
		}

		public Intent (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string DataString => Data?.ToString ();
		public ActivityFlags Flags { get; set; }
		public ISet<string> Categories { get; } = new HashSet<string> ();

		/// <summary>The class the intent names (an activity or a receiver), if any.</summary>
		public Type Component { get; set; }

		public Bundle Extras => extras == null ? null : new Bundle (extras);

		public Intent SetAction (string action) { Action = action; return this; }
		public Intent SetData (Android.Net.Uri data) { Data = data; return this; }
		public Intent SetFlags (ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags (ActivityFlags flags) { Flags |= flags; return this; }
		public Intent AddCategory (string category) { Categories.Add (category); return this; }

		Bundle E => extras ??= new Bundle ();

		public Intent PutExtra (string name, string value) { E.PutString (name, value); return this; }
		public Intent PutExtra (string name, int value) { E.PutInt (name, value); return this; }

		public string GetStringExtra (string name) => extras?.GetString (name);
		public int GetIntExtra (string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt (name, defaultValue);

		/// <summary>Intent.filterEquals: action, data, component and categories (not extras).</summary>
		internal bool FilterEquals (Intent other)
		{
			return other != null && Action == other.Action && DataString == other.DataString && Component == other.Component && Categories.SetEquals (other.Categories);
		}

		public override string ToString ()
		{
			var parts = new List<string> ();
			if (Action != null) parts.Add ("act=" + Action);
			if (Data != null) parts.Add ("dat=" + Data);
			if (Component != null) parts.Add ("cmp=" + Component.FullName);
			if (extras != null) parts.Add ("(has extras)");
			return "Intent { " + string.Join (" ", parts) + " }";
		}
	}

	/// <summary>
	/// Only actions are kept; the categories, data and priority that Android filters also carry are
	/// absent here.
	/// </summary>
	public class IntentFilter : Java.Lang.Object
	{
		readonly List<string> actions = new List<string> ();

		public IntentFilter ()
		{
		}

		public IntentFilter (string action)
		{
			AddAction (action);
		}

		public void AddAction (string action) => actions.Add (action);

		public bool HasAction (string action) => actions.Contains (action);
	}

	[Register ("android/content/BroadcastReceiver", DoNotGenerateAcw = true)]
	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		protected BroadcastReceiver ()
		{
		}

		protected BroadcastReceiver (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		public abstract void OnReceive (Context context, Intent intent);
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = false)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; }
		public bool Exported { get; set; }
		public string Name { get; set; }
		public string Label { get; set; }
		public string Permission { get; set; }
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute (string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
		public string DataPath { get; set; }
		public string DataPathPrefix { get; set; }
		public string DataMimeType { get; set; }
		public bool AutoVerify { get; set; }
		public int Priority { get; set; }
		public string Label { get; set; }
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1,
		MetaData = 128,
	}

	[Flags]
	public enum ConfigChanges
	{
		Keyboard = 16,
		KeyboardHidden = 32,
		Orientation = 128,
		ScreenLayout = 256,
		UiMode = 512,
		ScreenSize = 1024,
		SmallestScreenSize = 2048,
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
		User = 2,
		Behind = 3,
		Sensor = 4,
		Nosensor = 5,
		SensorLandscape = 6,
		SensorPortrait = 7,
		ReverseLandscape = 8,
		ReversePortrait = 9,
		FullSensor = 10,
		UserLandscape = 11,
		UserPortrait = 12,
		FullUser = 13,
		Locked = 14,
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
		public string VersionName { get; internal set; }
		public int VersionCode { get; internal set; }
	}

	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
		public Bundle MetaData { get; internal set; }
	}

	/// <summary>Knows the one installed package: the app's, from its AndroidManifest.xml.</summary>
	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager ();

		public PackageInfo GetPackageInfo (string packageName, PackageInfoFlags flags)
		{
			var m = Find (packageName);
			return new PackageInfo {
				PackageName = m.Package,
				VersionName = m.VersionName,
				VersionCode = m.VersionCode,
			};
		}

		public ApplicationInfo GetApplicationInfo (string packageName, PackageInfoFlags flags)
		{
			var m = Find (packageName);
			Bundle meta = null;
			if (flags.HasFlag (PackageInfoFlags.MetaData)) {
				meta = new Bundle ();
				// Every meta-data value goes in as a string, while Android stores values such as
				// true or 42 as typed booleans and integers.
				foreach (var kv in m.MetaData)
					meta.PutString (kv.Key, kv.Value);
			}
			return new ApplicationInfo { PackageName = m.Package, MetaData = meta };
		}

		static AndroidManifest Find (string packageName)
		{
			var m = AndroidHost.Manifest;
			if (packageName != m.Package)
				throw new NameNotFoundException (packageName);
			return m;
		}

		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException (string name) : base (name)
			{
			}
		}
	}
}

namespace Android.Content.Res
{
	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2,
	}

	public class Configuration : Java.Lang.Object
	{
		/// <summary>
		/// Orientation is fixed at portrait and never follows the device, unlike Android's current
		/// configuration.
		/// </summary>
		public Orientation Orientation { get; set; } = Orientation.Portrait;
	}

	/// <summary>Opens the files under the app's Assets folder.</summary>
	public class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager ();

		string Full (string path) => System.IO.Path.Combine (AndroidHost.AppFolder, "Assets", path.TrimStart ('/'));

		public Stream Open (string fileName)
		{
			var full = Full (fileName);
			if (!File.Exists (full))
				throw new Java.IO.FileNotFoundException (fileName);
			return File.OpenRead (full);
		}

		public string[] List (string path)
		{
			var full = Full (path);
			if (!Directory.Exists (full))
				return new string [0];
			return Directory.EnumerateFileSystemEntries (full).Select (System.IO.Path.GetFileName).OrderBy (x => x, StringComparer.Ordinal).ToArray ();
		}
	}

	/// <summary>The values under the app's Resources/values/*.xml, found by the ids in the app's Resource class.</summary>
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources ();

		public Configuration Configuration { get; } = new Configuration ();

		public string GetString (int id) => AndroidHost.ResourceValue ("string", id);

		/// <summary>
		/// The format string uses .NET placeholders such as {0}, while Android's getString formats
		/// Java-style with %s or %1$s.
		/// </summary>
		public string GetString (int id, params Java.Lang.Object[] formatArgs) => string.Format (GetString (id), formatArgs);

		public bool GetBoolean (int id) => bool.Parse (AndroidHost.ResourceValue ("bool", id));

		public Android.Graphics.Color GetColor (int id) => Android.Graphics.Color.ParseColor (AndroidHost.ResourceValue ("color", id));

		/// <summary>
		/// The theme is ignored.
		/// </summary>
		public Android.Graphics.Color GetColor (int id, Theme theme) => GetColor (id);

		public class Theme : Java.Lang.Object
		{
		}

		public class NotFoundException : Android.Util.AndroidException
		{
			public NotFoundException (string message) : base (message)
			{
			}
		}
	}
}
