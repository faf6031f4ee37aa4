// Stand-in for the Lime engine: application, window (driven by the host's frames), logging, environment, localization.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Lime
{
	[Flags]
	public enum DeviceOrientation
	{
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 4,
		LandscapeRight = 8,
		AllPortraits = Portrait | PortraitUpsideDown,
		AllLandscapes = LandscapeLeft | LandscapeRight,
		All = AllPortraits | AllLandscapes,
	}

	public class ApplicationOptions
	{
		public bool DecodeAudioInSeparateThread { get; set; }
		public bool UsingDeferredHitTest { get; set; }
	}

	public class SoftKeyboard
	{
		public bool Visible { get; set; }
		public float Height { get; set; }
		public bool Supported => true;
		public event Action Hidden;
		public event Action Shown;

		public void Show(bool show)
		{
			Visible = show;
			if (show) {
				Shown?.Invoke();
			} else {
				Hidden?.Invoke();
			}
		}
	}

	public static class Application
	{
		private static readonly List<Action> mainThreadActions = new List<Action>();
		private static int mainThreadId = Thread.CurrentThread.ManagedThreadId;
		private static string currentLanguage;

		public static long FrameIndex { get; internal set; }
		public static ApplicationOptions Options { get; private set; } = new ApplicationOptions();
		public static DeviceOrientation SupportedDeviceOrientations { get; set; } = DeviceOrientation.All;
		public static DeviceOrientation CurrentDeviceOrientation { get; set; } = DeviceOrientation.Portrait;
		public static bool IsInputAccelerationListening { get; set; }
		public static SoftKeyboard SoftKeyboard { get; } = new SoftKeyboard();
		public static IWindow MainWindow => Window.Current;
		public static WindowInput Input => Window.Current?.Input ?? defaultInput;
		public static bool IsMain => Thread.CurrentThread.ManagedThreadId == mainThreadId;
		public static event Action Exiting;
		private static readonly WindowInput defaultInput = new WindowInput();

		public static CultureInfo CurrentCultureInfo { get; set; } = CultureInfo.InvariantCulture;

		public static string CurrentLanguage
		{
			get => currentLanguage;
			set {
				currentLanguage = value;
				Localization.CurrentLanguage = value;
			}
		}

		public static void Initialize(ApplicationOptions options = null)
		{
			Options = options ?? new ApplicationOptions();
			mainThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		public static void InvokeOnMainThread(Action action)
		{
			lock (mainThreadActions) {
				mainThreadActions.Add(action);
			}
		}

		public static void InvokeOnNextUpdate(Action action) => InvokeOnMainThread(action);

		internal static void RunMainThreadActions()
		{
			Action[] actions;
			lock (mainThreadActions) {
				actions = mainThreadActions.ToArray();
				mainThreadActions.Clear();
			}
			foreach (var a in actions) {
				a();
			}
		}

		/// <summary>
		/// Ends the application: the main window closes.
		/// </summary>
		public static void Exit()
		{
			Exiting?.Invoke();
			(Window.Current as Window)?.Close();
		}
	}

	public class WindowOptions
	{
		public bool Visible { get; set; } = true;
		public bool UseTimer { get; set; } = true;
		public bool AsyncRendering { get; set; }
		public bool FullScreen { get; set; }
		public bool Centered { get; set; } = true;
		public string Title { get; set; } = string.Empty;
		public Vector2 ClientSize { get; set; } = new Vector2(640, 960);
	}

	public enum WindowState
	{
		Normal,
		Minimized,
		Maximized,
		Fullscreen,
	}

	public interface IWindow
	{
		WindowInput Input { get; }
		bool Active { get; }
		bool Visible { get; set; }
		bool Fullscreen { get; set; }
		WindowState State { get; set; }
		string Title { get; set; }
		Vector2 ClientSize { get; set; }
		Vector2 ClientPosition { get; set; }
		float PixelScale { get; }
		float FPS { get; }
		float UnclampedDelta { get; }
		event Action Activated;
		event Action Deactivated;
		event Action Closed;
		event Func<bool> Closing;
		event Action<bool> Resized;
		event Action<float> Updating;
		event Action Rendering;
		event Action<System.Exception> UnhandledExceptionOnUpdate;
		void Invalidate();
		void InvokeOnRendering(Action action);
		void Close();
	}

	/// <summary>
	/// The window; the host drives it: <see cref="RunFrame"/> once a frame, <see cref="Activate"/>,
	/// <see cref="Deactivate"/>, <see cref="Resize"/> and <see cref="Close"/> as the device does. It is
	/// made active, as the app in front makes it.
	/// </summary>
	public class Window : IWindow
	{
		private readonly List<Action> renderingActions = new List<Action>();
		private Vector2 clientSize;
		private bool closed;

		public static IWindow Current { get; private set; }

		public WindowInput Input { get; } = new WindowInput();
		public bool Active { get; private set; } = true;
		public bool Visible { get; set; }
		public bool Fullscreen { get; set; }
		public WindowState State { get; set; }
		public string Title { get; set; }
		public Vector2 ClientPosition { get; set; }
		public float PixelScale { get; set; } = 1;
		public float FPS { get; private set; }
		public float UnclampedDelta { get; private set; }
		public bool IsClosed => closed;
		public event Action Activated;
		public event Action Deactivated;
		public event Action Closed;
		public event Func<bool> Closing;
		public event Action<bool> Resized;
		public event Action<float> Updating;
		public event Action Rendering;
		public event Action<System.Exception> UnhandledExceptionOnUpdate;

		public Window() : this(new WindowOptions())
		{
		}

		public Window(WindowOptions options)
		{
			Visible = options.Visible;
			Fullscreen = options.FullScreen;
			Title = options.Title;
			clientSize = options.ClientSize;
			Current = this;
		}

		public Vector2 ClientSize
		{
			get => clientSize;
			set => Resize(value);
		}

		public void Resize(Vector2 size, bool rotated = false)
		{
			if (clientSize == size) {
				return;
			}
			clientSize = size;
			Resized?.Invoke(rotated);
		}

		public void Activate()
		{
			if (!Active) {
				Active = true;
				Activated?.Invoke();
			}
		}

		public void Deactivate()
		{
			if (Active) {
				Active = false;
				Deactivated?.Invoke();
			}
		}

		public void Close()
		{
			if (closed) {
				return;
			}
			if (Closing != null && !Closing.Invoke()) {
				return;
			}
			closed = true;
			Closed?.Invoke();
		}

		public void Invalidate()
		{
		}

		public void InvokeOnRendering(Action action)
		{
			lock (renderingActions) {
				renderingActions.Add(action);
			}
		}

		/// <summary>
		/// One frame: input that the host gave since the last frame takes effect (keys, taps), the
		/// main-thread actions run, then Updating and Rendering.
		/// </summary>
		public void RunFrame(float delta)
		{
			if (closed) {
				return;
			}
			Application.FrameIndex++;
			UnclampedDelta = delta;
			FPS = delta > 0 ? 1 / delta : 0;
			Input.BeginFrame();
			var taps = WindowInput.PendingTaps.ToArray();
			WindowInput.PendingTaps.Clear();
			foreach (var w in taps) {
				w.ProcessTap(Application.FrameIndex);
			}
			try {
				Application.RunMainThreadActions();
				Updating?.Invoke(delta);
			} catch (System.Exception e) when (UnhandledExceptionOnUpdate != null) {
				UnhandledExceptionOnUpdate(e);
			}
			Action[] actions;
			lock (renderingActions) {
				actions = renderingActions.ToArray();
				renderingActions.Clear();
			}
			foreach (var a in actions) {
				a();
			}
			Rendering?.Invoke();
		}
	}

	public static class Logger
	{
		public static event Action<string> OnWrite;

		public static void Write(string message)
		{
			Console.WriteLine(message);
			OnWrite?.Invoke(message);
		}

		public static void Write(string format, params object[] args)
		{
			Write(args == null || args.Length == 0 ? format : string.Format(format, args));
		}
	}

	public static class Debug
	{
		public static void Write(string message) => Logger.Write(message);
		public static void Write(string format, params object[] args) => Logger.Write(format, args);
		public static void Write(object value) => Logger.Write(value?.ToString());
	}

	public static class Environment
	{
		/// <summary>
		/// A folder for the application's data: under LIME_DATA_DIR when set; else, on the Android
		/// host, the app's private files folder; else under the user's local application data.
		/// </summary>
		public static string GetDataDirectory(string companyName, string appName, string appVersion)
		{
			string path;
			var root = System.Environment.GetEnvironmentVariable("LIME_DATA_DIR");
			if (!string.IsNullOrEmpty(root)) {
				path = Path.Combine(root, companyName ?? string.Empty, appName ?? string.Empty, appVersion ?? string.Empty);
			} else if (Android.App.AndroidHost.AppFolder != null) {
				path = Path.Combine(Android.App.AndroidHost.StorageFolder, "files");
			} else {
				root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
				if (string.IsNullOrEmpty(root)) {
					root = Path.GetTempPath();
				}
				path = Path.Combine(root, companyName ?? string.Empty, appName ?? string.Empty, appVersion ?? string.Empty);
			}
			Directory.CreateDirectory(path);
			return path;
		}

		public static readonly List<string> OpenedUrls = new List<string>();

		/// <summary>
		/// There is no browser here: the link is logged and kept in <see cref="OpenedUrls"/>.
		/// </summary>
		public static void OpenBrowser(string url)
		{
			lock (OpenedUrls) {
				OpenedUrls.Add(url);
			}
			Logger.Write("Open browser: {0}", url);
		}

		public static string GetDownloadableContentDirectory(string companyName, string appName, string appVersion)
		{
			return Path.Combine(GetDataDirectory(companyName, appName, appVersion), "DLC");
		}

		public static string GetPathInsideDataDirectory(string companyName, string appName, string path)
		{
			return Path.Combine(GetDataDirectory(companyName, appName, string.Empty), path);
		}
	}

	public static class Clipboard
	{
		public static string Text { get; set; } = string.Empty;
	}

	public class LocalizationEntry
	{
		public string Text { get; set; }
		public string Context { get; set; }
	}

	/// <summary>
	/// Texts by key, read from "[key]" lines each followed by the lines of its text; "#" lines are
	/// the entry's context.
	/// </summary>
	public class LocalizationDictionary : Dictionary<string, LocalizationEntry>
	{
		public bool TryGetText(string key, out string text)
		{
			text = TryGetValue(key, out var e) ? e.Text : null;
			return text != null;
		}

		public void Add(string key, string text) => this[key] = new LocalizationEntry { Text = text };

		public void ReadFromStream(Stream stream)
		{
			using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, leaveOpen: true)) {
				string key = null;
				var text = new StringBuilder();
				var context = new StringBuilder();
				void Flush()
				{
					if (key != null) {
						this[key] = new LocalizationEntry {
							Text = text.ToString(),
							Context = context.Length > 0 ? context.ToString() : null,
						};
					}
					text.Clear();
					context.Clear();
				}
				string line;
				while ((line = reader.ReadLine()) != null) {
					var t = line.TrimEnd();
					if (t.StartsWith("[") && t.EndsWith("]")) {
						Flush();
						key = t.Substring(1, t.Length - 2);
						continue;
					}
					if (key == null) {
						continue;
					}
					if (line.StartsWith("#")) {
						if (context.Length > 0) {
							context.Append('\n');
						}
						context.Append(line.Substring(1).Trim());
						continue;
					}
					if (text.Length > 0) {
						text.Append('\n');
					}
					text.Append(line);
				}
				Flush();
			}
		}

		public void WriteToStream(Stream stream)
		{
			using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen: true)) {
				foreach (var kv in this) {
					writer.WriteLine("[" + kv.Key + "]");
					if (kv.Value.Context != null) {
						foreach (var c in kv.Value.Context.Split('\n')) {
							writer.WriteLine("# " + c);
						}
					}
					writer.WriteLine(kv.Value.Text);
				}
			}
		}
	}

	public static class Localization
	{
		public static LocalizationDictionary Dictionary { get; set; } = new LocalizationDictionary();
		public static bool UseNumericKeys { get; set; } = true;
		public static string CurrentLanguage { get; set; }

		public static CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;

		public static string GetCurrentLanguage() => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

		/// <summary>
		/// "[key]text": the dictionary's text for the key (or for the text when the key is empty or
		/// numeric keys are off); the text itself when there is none.
		/// </summary>
		public static string GetString(string taggedString)
		{
			if (string.IsNullOrEmpty(taggedString) || taggedString[0] != '[') {
				return taggedString;
			}
			var close = taggedString.IndexOf(']');
			if (close < 0) {
				return taggedString;
			}
			var key = taggedString.Substring(1, close - 1);
			var text = taggedString.Substring(close + 1);
			var lookup = UseNumericKeys && key.Length > 0 ? key : text;
			if (Dictionary != null && Dictionary.TryGetText(lookup, out var translated) && !string.IsNullOrEmpty(translated)) {
				return translated;
			}
			return text;
		}

		public static string GetString(string format, params object[] args) => string.Format(GetString(format), args);
	}

	public static class StringExtensions
	{
		public static string Localize(this string text) => Localization.GetString(text);

		public static string Localize(this string format, params object[] args)
		{
			var s = Localization.GetString(format);
			return args == null || args.Length == 0 ? s : string.Format(s, args);
		}

		public static string Format(this string format, params object[] args) => string.Format(format, args);

		public static bool IsNullOrWhiteSpace(this string text) => string.IsNullOrWhiteSpace(text);

		public static bool HasJapaneseSymbols(this string text, int start = 0, int length = -1) => false;
	}
}
