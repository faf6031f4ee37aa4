// The host: does a phone's part for the game. It launches Match.MainActivity through the Android stand-in
// (create, start, resume, focus), runs frames at a fixed step, and reads commands from standard input
// (see README.md, "Start").
using System;
using System.Collections.Generic;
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
			while ((line = Console.In.ReadLine()) != null) {
				var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 0) {
					continue;
				}
				var arg = parts.Length > 1 ? parts[1].Trim() : null;
				switch (parts[0]) {
					case "screen": PrintScreen(); break;
					case "tap": Tap(arg); break;
					case "type": Window.Current?.Input.TypeText(arg ?? ""); break;
					case "back": AndroidHost.Back(); break;
					case "wait": Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); continue;
					case "pause": AndroidHost.Pause(); break;
					case "resume": AndroidHost.Resume(); break;
					case "open": AndroidHost.OpenUrl(arg); break;
					case "quit": AndroidHost.Quit(); return 0;
					default: Console.WriteLine("unknown command: " + parts[0]); break;
				}
				if (AndroidHost.Activity == null) {
					return 0;
				}
				Run(SettleSeconds);
			}
			AndroidHost.Quit();
			return 0;
		}

		/// <summary>The app's folder (manifest, assets, resources, bundles): MATCH_APP_FOLDER, else 002_Match above this program.</summary>
		static string FindAppFolder()
		{
			var folder = System.Environment.GetEnvironmentVariable("MATCH_APP_FOLDER");
			if (!string.IsNullOrEmpty(folder)) {
				return folder;
			}
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
				var candidate = Path.Combine(dir.FullName, "002_Match");
				if (Directory.Exists(candidate)) {
					return candidate;
				}
			}
			throw new DirectoryNotFoundException("002_Match not found; set MATCH_APP_FOLDER");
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

		/// <summary>Taps the visible widget with this id, looking in the topmost dialog first.</summary>
		static void Tap(string id)
		{
			var roots = Match.Dialog.VisibleDialogs.AsEnumerable().Reverse().Select(d => (Node)d.Root).Concat(new Node[] { Match.Application.Instance?.World });
			var widget = roots.Where(r => r != null)
				.SelectMany(r => r.Descendants.OfType<Widget>())
				.FirstOrDefault(w => w.Id == id && w.GloballyVisible);
			if (widget == null) {
				Console.WriteLine("no visible widget: " + id);
				return;
			}
			widget.Tap();
		}
	}
}
