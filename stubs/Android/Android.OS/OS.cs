// Stand-in for Mono.Android's Android.OS: bundles, build info, the device clock and the main looper the host runs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Java.Interop;

namespace Android.OS
{
	[Register ("android/os/Bundle", DoNotGenerateAcw = true)]
	public sealed class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object> ();

		public Bundle ()
		{
		}

		public Bundle (Bundle other)
		{
			if (other != null)
				foreach (var kv in other.values)
					values [kv.Key] = kv.Value;
		}

		public Bundle (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		/// <summary>
		/// A null key throws ArgumentNullException in every Put here, since values is a Dictionary;
		/// Android's Bundle keeps an ArrayMap, which accepts a null key.
		/// </summary>
		public void PutString (string key, string value) => values [key] = value;
		public void PutInt (string key, int value) => values [key] = value;
		public void PutBoolean (string key, bool value) => values [key] = value;
		public void PutByteArray (string key, byte[] value) => values [key] = value;

		T Get<T> (string key, T defaultValue) => key != null && values.TryGetValue (key, out var v) && v is T t ? t : defaultValue;

		public string GetString (string key) => Get<string> (key, null);
		public string GetString (string key, string defaultValue) => Get (key, defaultValue);
		public int GetInt (string key) => Get (key, 0);
		public int GetInt (string key, int defaultValue) => Get (key, defaultValue);
		public long GetLong (string key) => Get (key, 0L);
		public long GetLong (string key, long defaultValue) => Get (key, defaultValue);
		public bool GetBoolean (string key) => Get (key, false);
		public bool GetBoolean (string key, bool defaultValue) => Get (key, defaultValue);
		public Java.Lang.Object Get (string key) => values.TryGetValue (key, out var v) ? (Java.Lang.Object) JavaReplacements.ConvertTo (v, typeof (Java.Lang.Object)) : null;

		public override string ToString () => "Bundle[{" + string.Join (", ", values.Select (kv => kv.Key + "=" + kv.Value)) + "}]";
	}

	public enum BuildVersionCodes
	{
		Base = 1,
		IceCreamSandwich = 14,
		JellyBean = 16,
		Kitkat = 19,
		Lollipop = 21,
		M = 23,
		N = 24,
		O = 26,
		P = 28,
		Q = 29,
	}

	public static class Build
	{
		/// <summary>
		/// Fixed strings here, the same on every run; on Android these come from the device's build
		/// properties.
		/// </summary>
		public static string Brand => "generic";
		public static string Device => "generic_x86_64";
		public static string Model => "Android SDK built for x86_64";
		public static IList<string> SupportedAbis => new [] { System.Runtime.InteropServices.RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm64 ? "arm64-v8a" : "x86_64" };

		/// <summary>The device's API level: the manifest's targetSdkVersion, else 28.</summary>
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => (BuildVersionCodes) Android.App.AndroidHost.SdkLevel;
			/// <summary>
			/// Only two answers: any level from P up gives "9", so Q reports "9" here where Android
			/// 10 reports "10", and anything below P gives "8.1.0".
			/// </summary>
			public static string Release => SdkInt >= BuildVersionCodes.P ? "9" : "8.1.0";
		}
	}

	/// <summary>The device clock: the host moves it on (AndroidHost.Frame); it starts a minute after boot.</summary>
	public static class SystemClock
	{
		static long elapsed = 60000;

		/// <summary>
		/// Between Advance calls the value stands still, while Android's clock keeps running on its
		/// own.
		/// </summary>
		public static long ElapsedRealtime () => System.Threading.Interlocked.Read (ref elapsed);

		internal static void Advance (long milliseconds) => System.Threading.Interlocked.Add (ref elapsed, milliseconds);
	}

	public sealed class Looper : Java.Lang.Object
	{
		static readonly Looper main = new Looper ();

		Looper ()
		{
			Queue = new MessageQueue ();
		}

		public static Looper MainLooper => main;

		public MessageQueue Queue { get; }
	}

	/// <summary>The main thread's queue: its idle handlers run once a frame, when the host calls AndroidHost.Frame.</summary>
	public sealed class MessageQueue : Java.Lang.Object
	{
		readonly object sync = new object ();
		readonly List<IIdleHandler> idleHandlers = new List<IIdleHandler> ();
		readonly Queue<Action> posted = new Queue<Action> ();

		internal MessageQueue ()
		{
		}

		internal void Post (Action action)
		{
			lock (sync)
				posted.Enqueue (action);
		}

		/// <summary>Runs the work posted to the main thread (its SynchronizationContext) before this frame.</summary>
		internal void RunPosted ()
		{
			Action[] actions;
			lock (sync) {
				actions = posted.ToArray ();
				posted.Clear ();
			}
			foreach (var a in actions)
				a ();
		}

		public void AddIdleHandler (IIdleHandler handler)
		{
			lock (sync)
				idleHandlers.Add (handler);
		}

		public void RemoveIdleHandler (IIdleHandler handler)
		{
			lock (sync)
				idleHandlers.Remove (handler);
		}

		/// <summary>Runs each idle handler once; a handler that returns false is removed.</summary>
		internal void RunIdleHandlers ()
		{
			IIdleHandler[] handlers;
			lock (sync)
				handlers = idleHandlers.ToArray ();
			foreach (var h in handlers)
				if (!h.QueueIdle ())
					RemoveIdleHandler (h);
		}

		[Register ("android/os/MessageQueue$IdleHandler", "", "")]
		public interface IIdleHandler : IJavaObject
		{
			[Register ("queueIdle", "()Z", "")]
			bool QueueIdle ();
		}
	}

	/// <summary>The main thread's SynchronizationContext, as on a device: posted work runs on the main looper, on the host's frames.</summary>
	sealed class MainThreadSynchronizationContext : System.Threading.SynchronizationContext
	{
		readonly System.Threading.Thread mainThread = System.Threading.Thread.CurrentThread;

		public override void Post (System.Threading.SendOrPostCallback d, object state) => Looper.MainLooper.Queue.Post (() => d (state));

		public override void Send (System.Threading.SendOrPostCallback d, object state)
		{
			if (System.Threading.Thread.CurrentThread == mainThread) {
				d (state);
				return;
			}
			using (var done = new System.Threading.ManualResetEventSlim ()) {
				Post ((s) => { try { d (s); } finally { done.Set (); } }, state);
				done.Wait ();
			}
		}

		public override System.Threading.SynchronizationContext CreateCopy () => this;
	}

	/// <summary>The policies are kept; this device reports no violations of its own.</summary>
	public sealed class StrictMode : Java.Lang.Object
	{
		StrictMode ()
		{
		}

		public static ThreadPolicy CurrentThreadPolicy { get; private set; }
		public static VmPolicy CurrentVmPolicy { get; private set; }

		public static void SetThreadPolicy (ThreadPolicy policy) => CurrentThreadPolicy = policy;
		public static void SetVmPolicy (VmPolicy policy) => CurrentVmPolicy = policy;

		[Register ("android/os/StrictMode$OnThreadViolationListener", "", "")]
		public interface IOnThreadViolationListener : IJavaObject
		{
			void OnThreadViolation (Strictmode.Violation v);
		}

		[Register ("android/os/StrictMode$OnVmViolationListener", "", "")]
		public interface IOnVmViolationListener : IJavaObject
		{
			void OnVmViolation (Strictmode.Violation v);
		}

		public sealed class ThreadPolicy : Java.Lang.Object
		{
			/// <summary>
			/// This builder and the VmPolicy one record nothing: DetectAll, PenaltyLog and
			/// PenaltyListener ignore their arguments and Build returns a bare policy, whereas
			/// Android's builders keep each choice in the policy they build.
			/// </summary>
			public sealed class Builder : Java.Lang.Object
			{
				public Builder DetectAll () => this;
				public Builder PenaltyLog () => this;
				public Builder PenaltyListener (Java.Util.Concurrent.IExecutor executor, IOnThreadViolationListener listener) => this;
				public ThreadPolicy Build () => new ThreadPolicy ();
			}
		}

		public sealed class VmPolicy : Java.Lang.Object
		{
			public sealed class Builder : Java.Lang.Object
			{
				public Builder DetectAll () => this;
				public Builder PenaltyLog () => this;
				public Builder PenaltyListener (Java.Util.Concurrent.IExecutor executor, IOnVmViolationListener listener) => this;
				public VmPolicy Build () => new VmPolicy ();
			}
		}
	}
}

namespace Android.OS.Strictmode
{
	[Register ("android/os/strictmode/Violation", DoNotGenerateAcw = true)]
	public abstract class Violation : Java.Lang.Throwable
	{
		protected Violation (string message) : base (message)
		{
		}
	}

	public sealed class DiskReadViolation : Violation { public DiskReadViolation () : base ("DiskReadViolation") { } }
	public sealed class DiskWriteViolation : Violation { public DiskWriteViolation () : base ("DiskWriteViolation") { } }
	public sealed class NetworkViolation : Violation { public NetworkViolation () : base ("NetworkViolation") { } }
	public sealed class SqliteObjectLeakedViolation : Violation { public SqliteObjectLeakedViolation (string message) : base (message) { } }
}
