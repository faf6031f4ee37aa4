/*
 * Records unhandled exceptions as small text reports and files them away on a later call. Init
 * subscribes the handler to the app domain. The handler writes the exception's type, message,
 * source and one declaring-type:method line per stack frame into a Crash folder under the library
 * data directory. SendCrashReports later reads each top-level report back, moves ones with a type
 * and source into Sent and the rest into Unknown, and logs each outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using Lime;
using Exception = System.Exception;

namespace Match
{
	public static class CrashReporter
	{
		public static void Init()
		{
			AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
		}

		private static string GetCrashReportsDirectory()
		{
			return Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Library), "Crash/");
		}

		/// <summary>
		/// Names have minute resolution. With num 1 the name is
		/// crash_&lt;year&gt;-&lt;month&gt;-&lt;day&gt;_&lt;hour&gt;-&lt;minute&gt;.txt with
		/// two-digit fields; with num 3 it is the same name with " (3)" before .txt.
		/// </summary>
		private static string GetFileName(DateTime date, int num)
		{
			string format = "crash_{0}-{1:00}-{2:00}_{3:00}-{4:00}";
			string name;
			if (num > 1) {
				name = string.Format(format + " ({5}).txt", date.Year, date.Month, date.Day, date.Hour, date.Minute, num);
			} else {
				name = string.Format(format + ".txt", date.Year, date.Month, date.Day, date.Hour, date.Minute);
			}
			return GetCrashReportsDirectory() + name;
		}

		private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
		{
			var exception = e.ExceptionObject as Exception;
			// Only System.Exception objects are reported; any other thrown object writes nothing.
			if (exception == null) {
				return;
			}

			DateTime now = DateTime.Now;
			string reportFileName;
			int num = 0;
			// Raises num until the name is free in the folder and in its Sent and Unknown
			// subfolders. A second crash in the same minute therefore gets (2), and a later move
			// can't replace an older report of the same name.
			do {
				++num;
				reportFileName = GetFileName(now, num);
			} while (File.Exists(reportFileName) ||
			         File.Exists(GetFileNameInSubDirectory(reportFileName, "Sent")) ||
			         File.Exists(GetFileNameInSubDirectory(reportFileName, "Unknown")));
			// Created only after the name is chosen, because File.Exists just returns false while
			// the folder is missing.
			Directory.CreateDirectory(GetCrashReportsDirectory());
			using (var writer = new FileStream(reportFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
				using (var streamWriter = new StreamWriter(writer)) {
					streamWriter.WriteLine("Type: " + exception.GetType()?.Name ?? "<unknown>");
					streamWriter.WriteLine("Message: " + exception.Message ?? "<unknown>");
					streamWriter.WriteLine("Source: " + exception.Source ?? "<unknown>");
					var frames = new StackTrace(exception).GetFrames();
					foreach (var frame in frames) {
						string declaringType = frame?.GetMethod()?.DeclaringType?.Name ?? "<unknown>";
						string frameMethodName = frame?.GetMethod()?.Name ?? "<unknown>";
						string s = declaringType + ":" + frameMethodName;
						streamWriter.WriteLine("Stack line: " + s);
					}
				}
			}
			Toolbox.SetSkipBackupAttribute(reportFileName, true);
		}

		/// <summary>
		/// Succeeds only when line starts with name and has at least one more character. The rest
		/// is trimmed into value, so "Type: Foo" gives "Foo"; on failure value is left untouched.
		/// </summary>
		private static bool ReadStringAttribute(string line, string name, ref string value)
		{
			if (line.Length < name.Length + 1) {
				return false;
			}
			if (line.Substring(0, name.Length) != name) {
				return false;
			}
			value = line.Substring(name.Length).Trim();
			return true;
		}

		public static void SendCrashReports()
		{
			if (!Directory.Exists(GetCrashReportsDirectory())) {
				return;
			}
			// TopDirectoryOnly keeps reports already moved into Sent and Unknown from being read
			// again.
			var files = Directory.EnumerateFiles(GetCrashReportsDirectory(), "crash*.txt", SearchOption.TopDirectoryOnly);
			foreach (string file in files) {
				string type = null;
				string message = "";
				string source = null;
				var stack = new System.Collections.Generic.List<string>();
				using (var toRead = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					using (var streamReader = new StreamReader(toRead)) {
						// The && chain tries the keys in order and stops at the first match. A
						// line is added to stack only if it is none of Type, Message or Source and
						// does start with "Stack line:".
						for (string currLine; (currLine = streamReader.ReadLine()) != null; ) {
							string stackLine = null;
							if (!ReadStringAttribute(currLine, "Type:", ref type) &&
								!ReadStringAttribute(currLine, "Message:", ref message) &&
								!ReadStringAttribute(currLine, "Source:", ref source) &&
								ReadStringAttribute(currLine, "Stack line:", ref stackLine)) {

								stack.Add(stackLine);
							}
						}
					}
				}
				// Message may be empty; type and source must both be present for the report to
				// count as valid.
				if (!string.IsNullOrEmpty(type) && !string.IsNullOrEmpty(source)) {
					string hash = Path.GetFileNameWithoutExtension(file);
					if (hash.Length > 6 && hash.Substring(0, 6) == "crash_") {
						hash = hash.Substring(6);
					}

					PutFileToSubDirectory(file, "Sent");
					Logger.Write("Sent crash report {0}", Path.GetFileName(file));
				} else {
					PutFileToSubDirectory(file, "Unknown");
					Logger.Write("Can't send crash report {0} (invalid format).", Path.GetFileName(file));
				}
			}
		}

		/// <summary>
		/// Replaces any file of the same name in the target folder. Failures are logged rather than
		/// thrown, so one bad file doesn't stop SendCrashReports from handling the rest.
		/// </summary>
		private static void PutFileToSubDirectory(string file, string subDir)
		{
			var dir = Path.Combine(Path.GetDirectoryName(file), subDir);
			try {
				Directory.CreateDirectory(dir);
				var newPath = Path.Combine(dir, Path.GetFileName(file));
				if (File.Exists(newPath)) {
					File.Delete(newPath);
				}
				File.Move(file, newPath);
				Toolbox.SetSkipBackupAttribute(newPath, true);
			}
			catch (Exception e) {
				Logger.Write(
					"CrashReporter error occurred while moving file {0} to subdirectory {1}: {2}",
					file, subDir, e.ToString()
				);
			}
		}

		private static string GetFileNameInSubDirectory(string file, string subDir)
		{
			return Path.Combine(Path.Combine(Path.GetDirectoryName(file), subDir), Path.GetFileName(file));
		}
	}
}
