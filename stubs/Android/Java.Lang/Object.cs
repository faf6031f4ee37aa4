// Stand-in for Mono.Android's Java.Lang.Object: a managed peer whose Java side lives in JavaReplacements.
using System;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
	[Register ("java/lang/Object", DoNotGenerateAcw = true)]
	public class Object : IJavaObject, IJavaPeerable
	{
		static readonly JniPeerMembers _members = new XAPeerMembers ("java/lang/Object", typeof (Object));

		IntPtr handle;

		public Object ()
		{
			handle = JavaReplacements.Bind (this, IntPtr.Zero);
		}

		public Object (IntPtr handle, JniHandleOwnership transfer)
		{
			if (handle != IntPtr.Zero)
				SetHandle (handle, transfer);
		}

		internal Object (object javaObject)
		{
			handle = javaObject is string || javaObject.GetType ().IsPrimitive
				? JavaReplacements.BindValue (this, javaObject)
				: JavaReplacements.Bind (this, JavaReplacements.ToHandle (javaObject));
		}

		public IntPtr Handle => handle;

		public JniObjectReference PeerReference => new JniObjectReference (handle);

		public virtual JniPeerMembers JniPeerMembers => _members;

		protected virtual IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;

		protected virtual Type ThresholdType => typeof (Object);

		protected void SetHandle (IntPtr value, JniHandleOwnership transfer)
		{
			handle = JavaReplacements.Bind (this, value, transfer);
		}

		internal object JavaSide => handle == IntPtr.Zero ? null : JavaReplacements.FromHandle (handle);

		public static T GetObject<T> (IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
		{
			return (T) JavaReplacements.GetObject (handle, typeof (T), transfer);
		}

		public static T GetObject<T> (IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
		{
			return GetObject<T> (handle, transfer);
		}

		public void Dispose ()
		{
			Dispose (true);
			if (handle != IntPtr.Zero)
				JavaReplacements.Unbind (this, handle);
			handle = IntPtr.Zero;
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing)
		{
		}

		public override string ToString ()
		{
			var o = JavaSide;
			return o == null || o == (object) this ? base.ToString () : o.ToString ();
		}

		public override bool Equals (object obj)
		{
			if (ReferenceEquals (this, obj))
				return true;
			var mine = JavaSide;
			if (mine == null || mine == (object) this || !(obj is Object other))
				return false;
			return Equals (mine, other.JavaSide);
		}

		public override int GetHashCode ()
		{
			var o = JavaSide;
			return o == null || o == (object) this ? base.GetHashCode () : o.GetHashCode ();
		}

		public static implicit operator Object (string value) => value == null ? null : new String (value);
		public static implicit operator Object (int value) => new Integer (value);
		public static implicit operator Object (long value) => new Long (value);
		public static implicit operator Object (bool value) => new Boolean (value);
		public static implicit operator Object (float value) => new Float (value);
		public static implicit operator Object (double value) => new Double (value);
	}

	[Register ("java/lang/Class", DoNotGenerateAcw = true)]
	public sealed class Class : Object
	{
		internal Class (string jniName)
		{
			JniName = jniName;
		}

		public Class (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
			JniName = (JavaSide as Class)?.JniName;
		}

		internal string JniName { get; }

		public string Name => JniName?.Replace ('/', '.');

		public override string ToString () => "class " + Name;
	}

	[Register ("java/lang/String", DoNotGenerateAcw = true)]
	public sealed class String : Object
	{
		public String (string value) : base ((object) (value ?? ""))
		{
		}

		public String (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}
	}

	public abstract class Number : Object
	{
		internal Number (object value) : base (value)
		{
		}

		protected Number (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}
	}

	[Register ("java/lang/Integer", DoNotGenerateAcw = true)]
	public sealed class Integer : Number
	{
		public Integer (int value) : base (value) { }
		public Integer (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) { }
		public static Integer ValueOf (int value) => new Integer (value);
	}

	[Register ("java/lang/Long", DoNotGenerateAcw = true)]
	public sealed class Long : Number
	{
		public Long (long value) : base (value) { }
		public Long (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) { }
		public static Long ValueOf (long value) => new Long (value);
	}

	[Register ("java/lang/Float", DoNotGenerateAcw = true)]
	public sealed class Float : Number
	{
		public Float (float value) : base (value) { }
		public Float (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) { }
		public static Float ValueOf (float value) => new Float (value);
	}

	[Register ("java/lang/Double", DoNotGenerateAcw = true)]
	public sealed class Double : Number
	{
		public Double (double value) : base (value) { }
		public Double (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) { }
		public static Double ValueOf (double value) => new Double (value);
	}

	[Register ("java/lang/Short", DoNotGenerateAcw = true)]
	public sealed class Short : Number
	{
		public Short (short value) : base (value) { }
		public Short (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) { }
		public static Short ValueOf (short value) => new Short (value);
	}

	[Register ("java/lang/Byte", DoNotGenerateAcw = true)]
	public sealed class Byte : Number
	{
		public Byte (sbyte value) : base (value) { }
		public Byte (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) { }
		public static Byte ValueOf (sbyte value) => new Byte (value);
	}

	[Register ("java/lang/Boolean", DoNotGenerateAcw = true)]
	public sealed class Boolean : Object
	{
		public Boolean (bool value) : base ((object) value) { }
		public Boolean (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) { }
		public static Boolean ValueOf (bool value) => new Boolean (value);
		public bool BooleanValue () => (bool) JavaSide;
	}

	[Register ("java/lang/Enum", DoNotGenerateAcw = true)]
	public abstract class Enum : Object
	{
		static readonly JniPeerMembers _members = new XAPeerMembers ("java/lang/Enum", typeof (Enum));

		protected Enum (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		internal static IntPtr class_ref => _members.JniPeerType.PeerReference.Handle;

		public override JniPeerMembers JniPeerMembers => _members;

		protected override IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;

		protected override Type ThresholdType => _members.ManagedPeerType;

		public string Name () => JavaSide?.ToString ();

		/// <summary>
		/// Java takes the ordinal from the enum constant. Here it is the Java side's .NET enum
		/// value converted to int, or 0 when the Java side is not a .NET enum.
		/// </summary>
		public int Ordinal () => JavaSide is System.Enum e ? Convert.ToInt32 (e) : 0;
	}

	[Register ("java/lang/Runnable", "", "Java.Lang.IRunnableInvoker")]
	public interface IRunnable : IJavaObject
	{
		[Register ("run", "()V", "")]
		void Run ();
	}

	internal sealed class IRunnableInvoker : Object, IRunnable
	{
		public IRunnableInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		public void Run () => JavaReplacements.Invoke (JavaSide, "run", "()V");
	}

	[Register ("java/lang/Runnable", DoNotGenerateAcw = true)]
	public sealed class Runnable : Object, IRunnable
	{
		readonly Action handler;

		public Runnable (Action handler)
		{
			this.handler = handler;
		}

		public void Run () => handler ();
	}

	public static class JavaSystem
	{
		public static long CurrentTimeMillis () => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds ();

		public static string GetProperty (string name)
		{
			switch (name) {
			case "os.arch": return System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString ().ToLowerInvariant ();
			// Only these four names give a value, and each is fixed rather than read from the
			// device. Any other name, such as file.separator, gives null, where Java defines many
			// more standard properties.
			case "os.name": return "Linux";
			case "line.separator": return "\n";
			case "java.vm.version": return "2.1.0";
			}
			return null;
		}
	}

	public sealed class Runtime : Object
	{
		static readonly Runtime runtime = new Runtime ();

		Runtime ()
		{
		}

		public static Runtime GetRuntime () => runtime;

		/// <summary>
		/// These figures come from the .NET garbage collector, not a Java heap. Total is the
		/// committed bytes, free is committed minus allocated bytes clamped at 0, and max is the
		/// memory available to the collector.
		/// </summary>
		public long TotalMemory () => GC.GetGCMemoryInfo ().TotalCommittedBytes;

		public long FreeMemory () => System.Math.Max (0, GC.GetGCMemoryInfo ().TotalCommittedBytes - GC.GetTotalMemory (false));

		public long MaxMemory () => GC.GetGCMemoryInfo ().TotalAvailableMemoryBytes;
	}

	public class Thread : Object
	{
		[ThreadStatic] static Thread current;

		public Thread ()
		{
			Name = System.Threading.Thread.CurrentThread.Name ?? "Thread-" + System.Threading.Thread.CurrentThread.ManagedThreadId;
		}

		public string Name { get; set; }

		/// <summary>
		/// Each managed thread gets its own peer on the first call. The peer is named after the
		/// managed thread, or Thread- plus its managed id, rather than taking Java's own thread
		/// name.
		/// </summary>
		public static Thread CurrentThread () => current ??= new Thread ();

		/// <summary>
		/// Setting this only stores the handler, where Java registers it with the runtime.
		/// </summary>
		public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }

		[Register ("java/lang/Thread$UncaughtExceptionHandler", "", "")]
		public interface IUncaughtExceptionHandler : IJavaObject
		{
			[Register ("uncaughtException", "(Ljava/lang/Thread;Ljava/lang/Throwable;)V", "")]
			void UncaughtException (Thread t, Throwable e);
		}
	}
}
