// Stand-in for Mono.Android's Java.Util and Java.Util.Concurrent types the code uses.
using System;
using System.Collections;
using Android.Runtime;
using Java.Interop;

namespace Java.Util
{
	/// <summary>A java.util.Hashtable: its Java side is a System.Collections.Hashtable of Java values.</summary>
	[Register ("java/util/Hashtable", DoNotGenerateAcw = true)]
	public class Hashtable : Java.Lang.Object
	{
		public Hashtable () : base (new System.Collections.Hashtable ())
		{
		}

		public Hashtable (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		IDictionary Table => (IDictionary) JavaReplacements.JavaObject (this);

		public bool ContainsKey (Java.Lang.Object key) => Table.Contains (JavaReplacements.JavaObject (key));

		public Java.Lang.Object Get (Java.Lang.Object key)
		{
			// A null key gives null here, where java.util.Hashtable.get throws
			// NullPointerException.
			return key == null ? null : (Java.Lang.Object) JavaReplacements.ConvertTo (Table [JavaReplacements.JavaObject (key)], typeof (Java.Lang.Object));
		}

		public Java.Lang.Object Put (Java.Lang.Object key, Java.Lang.Object value)
		{
			var old = Get (key);
			Table [JavaReplacements.JavaObject (key)] = JavaReplacements.JavaObject (value);
			return old;
		}

		public Java.Lang.Object Remove (Java.Lang.Object key)
		{
			var old = Get (key);
			Table.Remove (JavaReplacements.JavaObject (key));
			return old;
		}
	}

	[Register ("java/util/Date", DoNotGenerateAcw = true)]
	public class Date : Java.Lang.Object
	{
		public Date () : this (Java.Lang.JavaSystem.CurrentTimeMillis ())
		{
		}

		public Date (long milliseconds) : base ((object) milliseconds)
		{
		}

		public Date (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		public long Time => Convert.ToInt64 (JavaReplacements.JavaObject (this));

		/// <summary>
		/// This always formats in UTC, where Java's Date.toString uses the default time zone.
		/// </summary>
		public override string ToString () => DateTimeOffset.FromUnixTimeMilliseconds (Time).UtcDateTime.ToString ("ddd MMM dd HH:mm:ss 'UTC' yyyy", System.Globalization.CultureInfo.InvariantCulture);
	}
}

namespace Java.Util.Concurrent
{
	[Register ("java/util/concurrent/Executor", "", "Java.Util.Concurrent.IExecutorInvoker")]
	public interface IExecutor : IJavaObject
	{
		[Register ("execute", "(Ljava/lang/Runnable;)V", "")]
		void Execute (Java.Lang.IRunnable command);
	}

	internal sealed class IExecutorInvoker : Java.Lang.Object, IExecutor
	{
		public IExecutorInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		public void Execute (Java.Lang.IRunnable command) => JavaReplacements.Invoke (JavaReplacements.JavaObject (this), "execute", "(Ljava/lang/Runnable;)V", command);
	}

	public interface IExecutorService : IExecutor
	{
	}

	/// <summary>Runs the commands it is given one after another on one background thread.</summary>
	sealed class SingleThreadExecutor : Java.Lang.Object, IExecutorService
	{
		readonly System.Collections.Concurrent.BlockingCollection<Java.Lang.IRunnable> queue = new System.Collections.Concurrent.BlockingCollection<Java.Lang.IRunnable> ();

		public SingleThreadExecutor ()
		{
			// Every executor names its thread pool-1-thread-1, where Java numbers pools and
			// threads in order. As a background thread it does not keep the process alive, unlike
			// Java's default worker threads.
			new System.Threading.Thread (() => {
				foreach (var r in queue.GetConsumingEnumerable ())
					r.Run ();
			}) { IsBackground = true, Name = "pool-1-thread-1" }.Start ();
		}

		public void Execute (Java.Lang.IRunnable command) => queue.Add (command);
	}

	public static class Executors
	{
		public static IExecutorService NewSingleThreadExecutor () => new SingleThreadExecutor ();
	}

	[Register ("java/util/concurrent/ConcurrentHashMap", DoNotGenerateAcw = true)]
	public class ConcurrentHashMap : Java.Lang.Object
	{
		public ConcurrentHashMap () : base (System.Collections.Hashtable.Synchronized (new System.Collections.Hashtable ()))
		{
		}

		public ConcurrentHashMap (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}
	}
}
