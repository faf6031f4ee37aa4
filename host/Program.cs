// The host: does a phone's part for the game. It launches Match.MainActivity through the Android stand-in
// (create, start, resume, focus), runs frames at a fixed step, and reads commands from standard input
// (see README.md, "Start").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Lime;

namespace Host
{
	public static class Program
	{
		const float Step = 1f / 30;
		const float SettleSeconds = 0.5f;
		const float StartSeconds = 3f;

		public static int Main(string[] args)
		{
			AndroidHost.Start(FindAppFolder());
			AndroidHost.Launch(typeof(Match.MainActivity));
			Run(StartSeconds);
			string line;
			while (AndroidHost.Activity != null && (line = Console.In.ReadLine()) != null) {
				var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 0) {
					continue;
				}
				var arg = parts.Length > 1 ? parts[1].Trim() : null;
				var seconds = SettleSeconds;
				switch (parts[0]) {
					case "screen": PrintScreen(); break;
					case "tap": Tap(arg); break;
					case "drag": Drag(arg); break;
					case "type": Window.Current?.Input.TypeText(arg ?? ""); break;
					case "key": PressKey(arg); break;
					case "touch": Touch(int.Parse(arg)); break;
					case "back": AndroidHost.Back(); break;
					case "wait": seconds = float.Parse(arg, CultureInfo.InvariantCulture); break;
					case "pause": AndroidHost.Pause(); break;
					case "resume": AndroidHost.Resume(); break;
					case "open": AndroidHost.OpenUrl(arg); break;
					case "quit": AndroidHost.Quit(); return 0;
					default: Console.WriteLine("unknown command: " + parts[0]); break;
				}
				Run(seconds);
			}
			AndroidHost.Quit();
			return 0;
		}

		/// <summary>The app's folder (manifest, assets, resources, bundles): MATCH_APP_FOLDER, else Match above this program.</summary>
		static string FindAppFolder()
		{
			var folder = System.Environment.GetEnvironmentVariable("MATCH_APP_FOLDER");
			if (!string.IsNullOrEmpty(folder)) {
				return folder;
			}
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
				var candidate = Path.Combine(dir.FullName, "Match");
				if (Directory.Exists(candidate)) {
					return candidate;
				}
			}
			throw new DirectoryNotFoundException("Match not found; set MATCH_APP_FOLDER");
		}

		/// <summary>Runs frames for this many seconds, paced to the wall clock as on a device, so the work the game leaves to other threads keeps up.</summary>
		static void Run(float seconds)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			for (var t = 0f; t < seconds && AndroidHost.Activity != null; t += Step) {
				AndroidHost.Frame(Step);
				ActivityDelegate.Instance?.RunFrame(Step);
				var ahead = t + Step - (float)clock.Elapsed.TotalSeconds;
				if (ahead > 0) {
					System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
				}
			}
		}

		/// <summary>The dialogs in the world, top last, then each visible widget's id and text.</summary>
		static void PrintScreen()
		{
			Console.WriteLine("dialogs: " + string.Join(", ", Match.Dialog.VisibleDialogs.Select(d => d.GetType().Name)));
			var world = Match.Application.Instance?.World;
			if (world == null) {
				return;
			}
			foreach (var widget in world.Descendants.OfType<Widget>()) {
				if (string.IsNullOrEmpty(widget.Id) || !widget.GloballyVisible) {
					continue;
				}
				var text = (widget as IText)?.Text;
				Console.WriteLine(string.IsNullOrEmpty(text) ? widget.Id : widget.Id + ": " + text);
			}
		}

		/// <summary>
		/// The visible widget with this id, looking in the input scope and the topmost dialog first; for
		/// "A/B", the widget at path B under the first visible A.
		/// </summary>
		static Widget FindVisible(string id)
		{
			var roots = WidgetInput.InputScopeStack.AsEnumerable().Reverse()
				.Concat(Match.Dialog.VisibleDialogs.AsEnumerable().Reverse().Select(d => d.Root))
				.Concat(new[] { Match.Application.Instance?.World })
				.Where(r => r != null).ToList();
			Widget Find(string wanted) => roots.SelectMany(r => r.Descendants.OfType<Widget>()).FirstOrDefault(w => w.Id == wanted && w.GloballyVisible);
			var widget = Find(id);
			var slash = id.IndexOf('/');
			if (widget == null && slash > 0) {
				widget = Find(id.Substring(0, slash))?.TryFind<Widget>(id.Substring(slash + 1));
			}
			if (widget == null || !widget.GloballyVisible) {
				Console.WriteLine("no visible widget: " + id);
				return null;
			}
			return widget;
		}

		static void Tap(string id) => FindVisible(id)?.Tap();

		/// <summary>"ID DX DY": a finger drags the widget by DX, DY.</summary>
		static void Drag(string arg)
		{
			var parts = arg.Split(' ');
			var n = parts.Length;
			FindVisible(string.Join(" ", parts.Take(n - 2)))?.Drag(new Vector2(float.Parse(parts[n - 2], CultureInfo.InvariantCulture), float.Parse(parts[n - 1], CultureInfo.InvariantCulture)));
		}

		/// <summary>A hardware key (a name of Lime.Key, e.g. F1) is pressed and released.</summary>
		static void PressKey(string name)
		{
			if (Enum.TryParse<Key>(name, true, out var key)) {
				Window.Current?.Input.PressKey(key);
			} else {
				Console.WriteLine("unknown key: " + name);
			}
		}

		/// <summary>N fingers touch the screen at once and lift; the first is also the mouse's button.</summary>
		static void Touch(int fingers)
		{
			Window.Current?.Input.PressKey(Key.Mouse0);
			for (var i = 0; i < fingers; i++) {
				Window.Current?.Input.PressKey(Key.Touch0 + i);
			}
		}
	}
}
