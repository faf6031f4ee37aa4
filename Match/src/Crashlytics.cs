using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Java.Lang;
using static Com.Dalrivel.Bfglib.Bfgreporting.LorvozaRave;

namespace Match
{
	/// <summary>
	/// Sends managed exceptions to Crashlytics with memory and device details. Reporting is skipped
	/// when underage rules apply.
	/// </summary>
	public static class Crashlytics
	{
		static readonly Regex StackTraceRegex = new Regex(@"\s*at\s*(.*)\.(.*\(.*\))(.*?)\n");

		static readonly Regex FileRegex = new Regex(@"in (\S+):(\d+)");

		class StackFrame
		{
			public string FileName;
			public int LineNumber;
			public string Class;
			public string Method;
		}

		/// <summary>
		/// Uses a stack trace given as a string instead of the trace captured where the exception
		/// was thrown.
		/// </summary>
		class ParsedProxyThrowable : System.Exception
		{
			readonly string stackTrace;

			public ParsedProxyThrowable(string message, string stackTrace) : base(message)
			{
				this.stackTrace = stackTrace;
			}

			public override string StackTrace
			{
				get { return stackTrace; }
			}
		}

		/// <summary>
		/// Frames are listed innermost first. A frame with no line information gets 0 as its line
		/// number.
		/// </summary>
		static List<StackFrame> GetStackFrames(System.Exception exception)
		{
			var result = new List<StackFrame>();

			foreach (var frame in new System.Diagnostics.StackTrace(exception, true).GetFrames())
			{
				var m = frame.GetMethod();
				var cls = m?.ReflectedType;
				var clsname = cls?.FullName;
				var file = frame.GetFileName();

				if (Lime.StringExtensions.IsNullOrWhiteSpace(file))
				{
					// With no file name, the class name stands in for it, cut at the first "+<".
					// For example, "Match.Foo+<Run>d__3" becomes "Match.Foo".
					file = clsname ?? "(unknown file)";
					var p = file.IndexOf("+<");
					if (p > -1)
					{
						file = file.Substring(0, p);
					}
				}
				else
				{
					// Backslashes are turned into the local separator so that a path written with
					// them still reduces to just the file name.
					file = Path.GetFileName(file.Replace('\\', Path.DirectorySeparatorChar));
				}

				result.Add(new StackFrame
				{
					FileName = file,
					LineNumber = frame.GetFileLineNumber(),
					Class = clsname ?? "(unknown type)",
					Method = m == null ? "(unknown method)" : GetFullNameForStackTrace(m)
				});
			}

			return result;
		}

		/// <summary>
		/// Produces text such as "Name[T] (System.Int32 count, System.Collections.Generic.List`1[T]
		/// items)". Closed generic types are shown as their definitions.
		/// </summary>
		static string GetFullNameForStackTrace(System.Reflection.MethodBase mi)
		{
			var result = new System.Text.StringBuilder();

			var ty = mi.DeclaringType;
			// For a closed generic type, the method is looked up again on the generic definition
			// by metadata token, so that the name shows the open generic parameters.
			if (ty.IsGenericType && !ty.IsGenericTypeDefinition)
			{
				ty = ty.GetGenericTypeDefinition();
			}

			foreach (var other_mi in ty.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance))
			{
				if (other_mi.MetadataToken == mi.MetadataToken)
				{
					mi = other_mi;
					break;
				}
			}

			result.Append(mi.Name);

			// deal with the generic portion of the method
			if (mi.IsGenericMethod)
			{
				var gs = mi.GetGenericArguments();
				result.Append("[");
				for (int k = 0; k < gs.Length; ++k)
				{
					if (k > 0)
					{
						result.Append(",");
					}

					var g = gs[k];
					result.Append(g.Name);
				}
				result.Append("]");
			}

			var parms = mi.GetParameters();
			result.Append(" (");
			for (int i = 0; i < parms.Length; ++i)
			{
				if (i > 0)
				{
					result.Append(", ");
				}

				var pt = parms[i].ParameterType;
				if (pt.IsGenericType && !pt.IsGenericTypeDefinition)
				{
					pt = pt.GetGenericTypeDefinition();
				}

				result.Append(pt);
				if (parms[i].Name != null)
				{
					result.Append(" ");
					result.Append(parms[i].Name);
				}
			}

			result.Append(")");

			return result.ToString();
		}

		/// <summary>
		/// Installed only while Crashlytics initializes, so that the handler Crashlytics installs
		/// can be captured and then moved aside.
		/// </summary>
		class DummyUncaughtExceptionHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
		{
			public void UncaughtException(Java.Lang.Thread t, Throwable e)
			{
				// Do nothing, Crashlytics native handler will handle us.
			}
		}

		public static string LastLevelPlayed;
		static Java.Lang.Thread.IUncaughtExceptionHandler defaultExceptionHandler;
		static Java.Lang.Thread.IUncaughtExceptionHandler crashlyticsNativeHandler;

		public static void Log(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		/// <summary>
		/// Must run before Crashlytics is initialized, and AfterFabricInitialize must run after it.
		/// </summary>
		public static void BeforeFabricInitialize()
		{
			// Dance of doom:
			// C# shim forces us to initialize class before intializing Crashlytics native lib
			defaultExceptionHandler = Java.Lang.Thread.DefaultUncaughtExceptionHandler;

			// Trick to use nice .cs stack trace on Crashlytics's native panel.
			Java.Lang.Thread.DefaultUncaughtExceptionHandler = new DummyUncaughtExceptionHandler();
		}

		/// <summary>
		/// Call this once only. Each call adds all three event handlers again, so exceptions would
		/// be reported more than once.
		/// </summary>
		public static void AfterFabricInitialize()
		{
			// Don't want Crashlytics to take over "the default UncaughtExceptionHandler"
			crashlyticsNativeHandler = Java.Lang.Thread.DefaultUncaughtExceptionHandler;
			Java.Lang.Thread.DefaultUncaughtExceptionHandler = defaultExceptionHandler;

			// Get managed exceptions UnhandledException style
			AndroidEnvironment.UnhandledExceptionRaiser += (s, a) => HandleException(a.Exception);
			AppDomain.CurrentDomain.UnhandledException += (s, a) => HandleException(((System.Exception)a.ExceptionObject));

			// Get managed exceptions--that have entered ".NET land"--UnobservedTaskException style
			System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, a) => HandleException(a.Exception, true);

		}

		public static void RecordException(System.Exception e)
		{
			// Skipped only when the player is underage and underage logging is turned off.
			if (The.Progress.IsUnderage() && !The.Config.UnderAgeGateLogCustomEvents)
			{
				Console.WriteLine("Ignoring custom event due to underage restrictions (COPPA).");
				return;
			}

			Com.Crashlytics.Android.Crashlytics.LogException(ToThrowable(e));
		}

		public static void Log(string msg)
		{
			Com.Crashlytics.Android.Crashlytics.Log(msg);
		}

		/// <summary>
		/// Crashlytics Answers attributes must be Java objects. Unsigned integers and other types
		/// are sent as strings, and a null value is sent as a null string.
		/// </summary>
		public static void PutAttributes(this Com.Crashlytics.Android.Answers.Shim.KitEvent kitEvent, Dictionary<string, object> customAttributes)
		{
			if (customAttributes == null)
			{
				return;
			}

			foreach (var item in customAttributes)
			{
				//These must be java types so convert native types to thier respective java wrapper class
				if (item.Value is int)
				{
					kitEvent.PutAttribute(item.Key, Java.Lang.Integer.ValueOf((int)item.Value));
				}
				else if (item.Value is long)
				{
					kitEvent.PutAttribute(item.Key, Java.Lang.Long.ValueOf((long)item.Value));
				}
				else if (item.Value is float)
				{
					kitEvent.PutAttribute(item.Key, Java.Lang.Float.ValueOf((float)item.Value));
				}
				else if (item.Value is double)
				{
					kitEvent.PutAttribute(item.Key, Java.Lang.Double.ValueOf((double)item.Value));
				}
				else if (item.Value is short)
				{
					kitEvent.PutAttribute(item.Key, Java.Lang.Short.ValueOf((short)item.Value));
				}
				else if (item.Value is sbyte)
				{
					kitEvent.PutAttribute(item.Key, Java.Lang.Byte.ValueOf((sbyte)item.Value));
				}
				else if (item.Value is decimal)
				{
					// Going through a string keeps the full decimal precision.
					kitEvent.PutAttribute(item.Key, new Java.Math.BigDecimal(((decimal)item.Value).ToString(System.Globalization.CultureInfo.InvariantCulture)));
				}
				else
				{
					kitEvent.PutAttribute(item.Key, item.Value?.ToString());

				}
			}

		}

		/// <summary>
		/// Socket errors with these codes are never reported.
		/// </summary>
		const int SocketHasBeenShutDownErrorCode = 10058;
		const int SocketIsNotConnectedErrorCode = 10057;
		const int SocketConnectionResetByPeerErrorCode = 1054;

		public static void HandleException(System.Exception e, bool isUnobserved = false)
		{
			if (e == null)
			{
				return;
			}

			// Reports only when the config is loaded, and skips an underage player unless
			// underage custom-event logging is on.
			if (The.Config == null || (The.Progress.IsUnderage() && !The.Config.UnderAgeGateLogCustomEvents))
			{
				Console.WriteLine("Ignoring custom event due to underage restrictions (COPPA).");
				return;
			}

			if (CheckException(e))
			{
				// These keys are set before the report is sent, so they are attached to this
				// crash.
				Com.Crashlytics.Android.Crashlytics.SetString("managed exception stack trace", e.StackTrace ?? string.Empty);
				Com.Crashlytics.Android.Crashlytics.SetString("managed exception message", e.Message);
				Com.Crashlytics.Android.Crashlytics.SetString("managed exception", e.GetType().FullName);

				// Add some dynamic data to the crash logs   
				// Add Total memory used by the app to the crash logs
				Com.Crashlytics.Android.Crashlytics.SetString("Lime.CommonTexture.TotalMemoryUsed", Lime.CommonTexture.TotalMemoryUsed.ToString());

				//List the ABIs support by this device
				Com.Crashlytics.Android.Crashlytics.SetString("SupportedABIs", string.Join(", ", Build.SupportedAbis));

				// Get the Operating System architecture : this will give x86 if we have an
				// x86 emulator or Android targeted for x86 and will give arm if we have an
				// Android for arm using native mode.
				var arch = Java.Lang.JavaSystem.GetProperty("os.arch");
				Com.Crashlytics.Android.Crashlytics.SetString("os.arch", arch);

				// Using Java runtime to get access to some additional information  
				Java.Lang.Runtime rt = Java.Lang.Runtime.GetRuntime();

				// Add total USED memory
				Com.Crashlytics.Android.Crashlytics.SetString("Used mem", (rt.TotalMemory() - rt.FreeMemory()).ToString());

				// Add total MAXIMUM memory
				Com.Crashlytics.Android.Crashlytics.SetString("Max heap size", rt.MaxMemory().ToString());

				// Add total AVAILABLE memory
				Com.Crashlytics.Android.Crashlytics.SetString("Available heap size", (rt.MaxMemory() - rt.TotalMemory() + rt.FreeMemory()).ToString());

				// Add total mono memory used
				Com.Crashlytics.Android.Crashlytics.SetString("Mono mem", System.GC.GetTotalMemory(false).ToString());

				// Add last level played   
				Com.Crashlytics.Android.Crashlytics.SetString("Last level played", LastLevelPlayed != null ? LastLevelPlayed : "none");

				// Unobserved exceptions are sent as non-fatal
				if (isUnobserved)
				{
					Com.Crashlytics.Android.Crashlytics.LogException(ToThrowable(e));
					return;
				}
				crashlyticsNativeHandler.UncaughtException(Java.Lang.Thread.CurrentThread(), ToThrowable(e));
			}

		}

		static bool CheckException(System.Exception exception)
		{
			if (exception is SocketException socketException)
			{
				if (socketException.ErrorCode == SocketIsNotConnectedErrorCode ||
					socketException.ErrorCode == SocketConnectionResetByPeerErrorCode ||
					socketException.ErrorCode == SocketHasBeenShutDownErrorCode)
				{
					return false;
				}
			}

			return true;
		}

		static System.Exception ParseJavaProxyThrowable(Throwable error)
		{
			// Mono failed to convert the passed in exception, let's fix that up here.

			// Take the outer stacktrace from the first ':' on, then cut the first line
			// off as the inner exception header.
			var javaOuterStackTrace = error.StackTrace.Substring(error.StackTrace.IndexOf(":"));
			var javaInnerHeader = javaOuterStackTrace.Substring(0, javaOuterStackTrace.IndexOf("\n"));

			// Get the java trace...
			javaOuterStackTrace = javaOuterStackTrace.Substring(javaOuterStackTrace.IndexOf("\n"));

			//  final string for the trace
			return new ParsedProxyThrowable(javaInnerHeader, javaOuterStackTrace);
		}



		/// <summary>
		/// Converts a managed exception into a Java Throwable with the managed stack frames. Each
		/// AggregateException is reduced to its first inner exception, so the other inner
		/// exceptions are not included.
		/// </summary>
		static Throwable ToThrowable(System.Exception exception)
		{
			while (exception is AggregateException)
			{
				exception = exception.InnerException;
			}

			if (exception is Throwable throwable)
			{
				return throwable;
			}

			throwable = new Throwable(exception.Message);
			var trace =
				from f in GetStackFrames(exception)
				select new StackTraceElement(f.Class, f.Method, f.FileName, f.LineNumber);
			throwable.SetStackTrace(trace.ToArray());

			// Inner exceptions become the Java cause chain, one level per recursive call.
			if (exception.InnerException != null)
			{
				throwable.InitCause(ToThrowable(exception.InnerException));
			}

			return throwable;
		}
	}
}
