// Stand-in for Mono.Android's Java.Lang.Throwable and the Java exceptions the code names.
using System;
using System.Linq;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
	[Register ("java/lang/Throwable", DoNotGenerateAcw = true)]
	public class Throwable : System.Exception, IJavaObject, IJavaPeerable
	{
		IntPtr handle;
		StackTraceElement[] stackTrace;
		Throwable cause;

		public Throwable () : this ((string) null)
		{
		}

		public Throwable (string message) : base (message)
		{
			handle = JavaReplacements.Bind (this, IntPtr.Zero);
		}

		public Throwable (string message, Throwable cause) : this (message)
		{
			this.cause = cause;
		}

		public Throwable (IntPtr handle, JniHandleOwnership transfer)
		{
			this.handle = JavaReplacements.Bind (this, handle, transfer);
		}

		public IntPtr Handle => handle;

		public JniObjectReference PeerReference => new JniObjectReference (handle);

		object JavaSide => handle == IntPtr.Zero ? null : JavaReplacements.FromHandle (handle);

		public override string Message => JavaSide is System.Exception e && e != this ? e.Message : base.Message;

		public override string StackTrace {
			get {
				if (stackTrace == null)
					return JavaSide is System.Exception e && e != this ? e.StackTrace : base.StackTrace;
				return GetType ().FullName + ": " + Message + "\n" + string.Join ("\n", stackTrace.Select (s => "\tat " + s));
			}
		}

		public Throwable Cause => cause;

		public Throwable InitCause (Throwable cause)
		{
			// This overwrites any cause. Java throws IllegalStateException if a cause was already
			// set, including by the constructor, and IllegalArgumentException when a throwable is
			// made its own cause.
			this.cause = cause;
			return this;
		}

		/// <summary>
		/// This is empty until SetStackTrace is called, whereas Java fills the trace when the
		/// throwable is created.
		/// </summary>
		public StackTraceElement[] GetStackTrace () => stackTrace ?? new StackTraceElement [0];

		public void SetStackTrace (StackTraceElement[] trace)
		{
			stackTrace = trace;
		}

		public void Dispose ()
		{
			JavaReplacements.Unbind (this, handle);
			handle = IntPtr.Zero;
		}

		public static explicit operator Object (Throwable value)
		{
			return value == null ? null : (Object) JavaReplacements.GetObject (value.Handle, typeof (Object));
		}
	}

	[Register ("java/lang/Exception", DoNotGenerateAcw = true)]
	public class Exception : Throwable
	{
		public Exception () { }
		public Exception (string message) : base (message) { }
		public Exception (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) { }
	}

	[Register ("java/lang/RuntimeException", DoNotGenerateAcw = true)]
	public class RuntimeException : Exception
	{
		public RuntimeException () { }
		public RuntimeException (string message) : base (message) { }
		public RuntimeException (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) { }
	}

	[Register ("java/lang/NullPointerException", DoNotGenerateAcw = true)]
	public class NullPointerException : RuntimeException
	{
		public NullPointerException (string message) : base (message) { }
		public NullPointerException (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) { }
	}

	[Register ("java/lang/IllegalArgumentException", DoNotGenerateAcw = true)]
	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException (string message) : base (message) { }
		public IllegalArgumentException (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) { }
	}

	[Register ("java/lang/StackTraceElement", DoNotGenerateAcw = true)]
	public sealed class StackTraceElement : Object
	{
		public StackTraceElement (string declaringClass, string methodName, string fileName, int lineNumber)
		{
			ClassName = declaringClass;
			MethodName = methodName;
			FileName = fileName;
			LineNumber = lineNumber;
		}

		public string ClassName { get; }
		public string MethodName { get; }
		public string FileName { get; }
		public int LineNumber { get; }

		public override string ToString () => $"{ClassName}.{MethodName}({FileName}:{LineNumber})";
	}
}
