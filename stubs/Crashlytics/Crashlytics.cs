// Stand-in for Crashlytics: logs, keys and exceptions are written to crashlytics.log in the app's storage.
using System;
using System.Collections.Generic;
using System.IO;

namespace Com.Crashlytics.Android
{
	public static class Crashlytics
	{
		public const string FileName = "crashlytics.log";

		static readonly object sync = new object();
		static readonly Dictionary<string, string> keys = new Dictionary<string, string>();
		static bool started;

		/// <summary>
		/// Starts crash reporting: a crash that reaches the default uncaught exception handler is
		/// written to the log, then handed to the handler that was there before.
		/// </summary>
		public static void Start()
		{
			lock (sync) {
				if (started) {
					return;
				}
				started = true;
			}
			Java.Lang.Thread.DefaultUncaughtExceptionHandler = new CrashHandler(Java.Lang.Thread.DefaultUncaughtExceptionHandler);
		}

		sealed class CrashHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
		{
			readonly Java.Lang.Thread.IUncaughtExceptionHandler previous;

			public CrashHandler(Java.Lang.Thread.IUncaughtExceptionHandler previous)
			{
				this.previous = previous;
			}

			public void UncaughtException(Java.Lang.Thread thread, Java.Lang.Throwable throwable)
			{
				Write("CRASH in thread " + thread?.Name + ": " + (throwable == null ? "null" : Describe(throwable)));
				previous?.UncaughtException(thread, throwable);
			}
		}

		public static IReadOnlyDictionary<string, string> Keys
		{
			get {
				lock (sync) {
					return new Dictionary<string, string>(keys);
				}
			}
		}

		public static string LogPath
		{
			get {
				var dir = global::Android.App.Application.Context?.FilesDir?.AbsolutePath;
				return dir == null ? null : Path.Combine(dir, FileName);
			}
		}

		public static void Log(string message)
		{
			Write("LOG " + message);
		}

		public static void SetString(string key, string value)
		{
			lock (sync) {
				keys[key] = value;
			}
			Write("KEY " + key + " = " + value);
		}

		public static void LogException(Java.Lang.Throwable throwable)
		{
			if (throwable == null) {
				return;
			}
			Write("EXCEPTION " + Describe(throwable));
		}

		static string Describe(Java.Lang.Throwable throwable)
		{
			var text = throwable.GetType().FullName + ": " + throwable.Message;
			// Stack lines appear only if SetStackTrace was called, because Throwable here starts
			// with an empty trace.
			foreach (var element in throwable.GetStackTrace()) {
				text += Environment.NewLine + "\tat " + element;
			}
			if (throwable.Cause != null) {
				text += Environment.NewLine + "Caused by: " + Describe(throwable.Cause);
			}
			return text;
		}

		static void Write(string entry)
		{
			var path = LogPath;
			var line = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + entry + Environment.NewLine;
			lock (sync) {
				// Without an application context, the entry goes to the console and is not kept in
				// any file.
				if (path == null) {
					Console.Write("Crashlytics: " + line);
					return;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.AppendAllText(path, line);
			}
		}
	}
}

namespace Com.Crashlytics.Android.Answers.Shim
{
	public class KitEvent : Java.Lang.Object
	{
		readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

		public KitEvent(string eventName)
		{
			EventName = eventName;
		}

		public string EventName { get; }

		public IReadOnlyDictionary<string, object> Attributes => attributes;

		public KitEvent PutAttribute(string key, string value)
		{
			attributes[key] = value;
			return this;
		}

		public KitEvent PutAttribute(string key, Java.Lang.Object value)
		{
			attributes[key] = value;
			return this;
		}
	}
}
