// Stand-in for Mono.Android's Android.App: activities (driven by AndroidHost), the application context, pending intents, alarms and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		FirstUser = 1,
		Ok = -1,
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
	}

	[Register ("android/app/Application", DoNotGenerateAcw = true)]
	public class Application : ContextWrapper
	{
		public Application ()
		{
		}

		protected Application (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>The application context (set up by AndroidHost.Start).</summary>
		public static Context Context { get; internal set; }

		public override Context ApplicationContext => this;
	}

	[Register ("android/app/Activity", DoNotGenerateAcw = true)]
	public class Activity : ContextWrapper
	{
		public Activity ()
		{
		}

		protected Activity (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		public Intent Intent { get; set; }

		public Window Window { get; } = new Window ();

		public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

		public bool IsFinishing { get; private set; }

		/// <summary>
		/// Here Finish only sets IsFinishing. On Android, finish also has the system pause, stop
		/// and destroy the activity.
		/// </summary>
		public virtual void Finish () => IsFinishing = true;

		/// <summary>
		/// These lifecycle bodies are empty and check nothing. On Android, an override that skips
		/// the base call throws SuperNotCalledException.
		/// </summary>
		protected internal virtual void OnCreate (Bundle savedInstanceState)
		{
		}

		protected internal virtual void OnStart ()
		{
		}

		protected internal virtual void OnResume ()
		{
		}

		protected internal virtual void OnPause ()
		{
		}

		protected internal virtual void OnStop ()
		{
		}

		protected internal virtual void OnDestroy ()
		{
		}

		protected internal virtual void OnNewIntent (Intent intent)
		{
		}

		public virtual void OnBackPressed ()
		{
			Finish ();
		}

		protected internal virtual void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
		{
		}

		public virtual void OnLowMemory ()
		{
		}

		public virtual void OnWindowFocusChanged (bool hasFocus)
		{
		}

		public virtual bool OnPrepareOptionsMenu (IMenu menu)
		{
			return true;
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 0x40000000,
		NoCreate = 0x20000000,
		CancelCurrent = 0x10000000,
		UpdateCurrent = 0x08000000,
		Immutable = 0x04000000,
	}

	/// <summary>
	/// A kept intent (a broadcast or an activity start) that the system sends later. As on Android,
	/// asking again with the same request code and an equal intent gives the same PendingIntent
	/// unless CancelCurrent or UpdateCurrent says otherwise.
	/// </summary>
	[Register ("android/app/PendingIntent", DoNotGenerateAcw = true)]
	public sealed class PendingIntent : Java.Lang.Object
	{
		static readonly List<PendingIntent> active = new List<PendingIntent> ();

		readonly bool broadcast;
		readonly int requestCode;
		readonly PendingIntentFlags flags;
		Intent intent;

		PendingIntent (bool broadcast, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			this.broadcast = broadcast;
			this.requestCode = requestCode;
			this.intent = new Intent (intent);
			this.flags = flags;
		}

		public Intent Intent => new Intent (intent);

		public static PendingIntent GetBroadcast (Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get (true, requestCode, intent, flags);

		public static PendingIntent GetActivity (Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get (false, requestCode, intent, flags);

		static PendingIntent Get (bool broadcast, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			lock (active) {
				var existing = active.FirstOrDefault (p => p.broadcast == broadcast && p.requestCode == requestCode && p.intent.FilterEquals (intent));
				if (existing != null) {
					if (flags.HasFlag (PendingIntentFlags.CancelCurrent)) {
						existing.Cancel ();
					} else {
						if (flags.HasFlag (PendingIntentFlags.UpdateCurrent))
							existing.intent = new Intent (intent);
						return existing;
					}
				}
				if (flags.HasFlag (PendingIntentFlags.NoCreate))
					return null;
				var p = new PendingIntent (broadcast, requestCode, intent, flags);
				active.Add (p);
				return p;
			}
		}

		internal bool Matches (PendingIntent other) => other == this;

		public void Cancel ()
		{
			lock (active)
				active.Remove (this);
			AndroidHost.CancelAlarm (this);
		}

		public void Send ()
		{
			lock (active) {
				if (!active.Contains (this))
					throw new CanceledException ();
				if (flags.HasFlag (PendingIntentFlags.OneShot))
					active.Remove (this);
			}
			if (broadcast)
				AndroidHost.SendBroadcast (Intent);
			else
				AndroidHost.StartActivity (Application.Context, Intent);
		}

		public class CanceledException : Android.Util.AndroidException
		{
		}
	}

	public enum AlarmType
	{
		RtcWakeup = 0,
		Rtc = 1,
		ElapsedRealtimeWakeup = 2,
		ElapsedRealtime = 3,
	}

	/// <summary>Alarms fire their PendingIntent when the device clock (moved on by AndroidHost.Frame) reaches them.</summary>
	[Register ("android/app/AlarmManager", DoNotGenerateAcw = true)]
	public sealed class AlarmManager : Java.Lang.Object
	{
		internal static readonly AlarmManager Instance = new AlarmManager ();

		AlarmManager ()
		{
		}

		public void Set (AlarmType type, long triggerAtMillis, PendingIntent operation) => AndroidHost.SetAlarm (type, triggerAtMillis, operation);

		public void Cancel (PendingIntent operation) => AndroidHost.CancelAlarm (operation);
	}

	[Register ("android/app/Notification", DoNotGenerateAcw = true)]
	public class Notification : Java.Lang.Object
	{
		public string ContentTitle { get; internal set; }
		public int Icon { get; internal set; }
		public long When { get; internal set; }
		public bool AutoCancel { get; internal set; }
		public PendingIntent ContentIntent { get; set; }
		public Android.Graphics.Bitmap LargeIcon { get; internal set; }
		public Android.Widget.RemoteViews ContentView { get; set; }
		public string ChannelId { get; internal set; }

		internal string Describe ()
		{
			var parts = new List<string> ();
			if (ContentTitle != null) parts.Add ("title: " + ContentTitle);
			if (ContentView != null) parts.AddRange (ContentView.Texts.Select (kv => kv.Key + ": " + kv.Value));
			return string.Join (" | ", parts);
		}
	}

}

namespace Android.Util
{
	public class AndroidException : Java.Lang.Exception
	{
		public AndroidException ()
		{
		}

		public AndroidException (string message) : base (message)
		{
		}
	}
}
