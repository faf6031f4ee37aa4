using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Lime;
using Environment = System.Environment;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Match.Tests.CollectionsByName", "Match.Tests")]

namespace Match.Tests
{
	/// <summary>
	/// The game, started once as the host starts it (host/Program.cs): MainActivity is launched
	/// through the Android stand-in and frames run until Application.OnCreate has made the profile
	/// and the config and the first screen is up. The profile is new but not on its first run (a
	/// first run plays on into the map), so the main menu stays; its age prompt is answered with an
	/// adult age. Tests of the running game share it, one at a time, on the device's one thread.
	/// </summary>
	public static class Game
	{
		public const string Collection = "Tests of the running game";
		const float Step = 1f / 30;
		static string storage;
		static bool started;

		/// <summary>The game's config (The.Config, which the game keeps internal).</summary>
		public static Config Config => (Config)typeof(Config).Assembly.GetType("Match.The").GetField("Config").GetValue(null);

		static readonly System.Collections.Concurrent.BlockingCollection<Action> work = new System.Collections.Concurrent.BlockingCollection<Action>();
		static Thread device;

		/// <summary>Runs a test's steps on the device's thread, once the game has started there.</summary>
		public static void Play(Action steps) => OnDevice(() => {
			Start();
			steps();
		});

		/// <summary>
		/// Runs a test's steps on the device's thread right after the launch, before the first screen
		/// is up; for a collection that runs before the running game's (CollectionsByName).
		/// </summary>
		public static void PlayNew(Action steps) => OnDevice(() => {
			Assert.True(storage == null, "the game had started before");
			Launch();
			steps();
		});

		static void OnDevice(Action steps)
		{
			if (device == null) {
				device = new Thread(() => {
					foreach (var action in work.GetConsumingEnumerable()) {
						action();
					}
				}, 64 << 20) { IsBackground = true };
				device.Start();
			}
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim()) {
				work.Add(() => {
					try {
						steps();
					} catch (System.Exception e) {
						error = ExceptionDispatchInfo.Capture(e);
					} finally {
						done.Set();
					}
				});
				done.Wait();
			}
			error?.Throw();
		}

		static void Launch()
		{
			if (storage == null) {
				storage = Path.Combine(Path.GetTempPath(), "match-tests-" + Guid.NewGuid());
				AppDomain.CurrentDomain.ProcessExit += (sender, e) => {
					try {
						Directory.Delete(storage, true);
					} catch (IOException) {
					}
				};
				Environment.SetEnvironmentVariable("MATCH_APP_STORAGE", storage);
				AndroidHost.Start(AppFolder());
				AndroidHost.Launch(typeof(MainActivity));
				Assert.True(RunUntil(() => ApplicationData.Instance != null, 10), "the game made no profile");
				ApplicationData.Instance.Progress.IsFirstRun = false;
			}
		}

		static void Start()
		{
			Launch();
			Environment.SetEnvironmentVariable("MATCH_APP_STORAGE", storage);
			if (!started) {
				Assert.True(RunUntil(() => Config != null && ApplicationData.Instance.IsInitialized && ApplicationData.Instance.Progress.StartGoldInitialized && Dialog.VisibleDialogs.Any(d => !(d is Splash)), 30),
					"the game did not reach its first screen");
				ApplicationData.Instance.Progress.SetupPlayerAge(30);
				Dialog.VisibleDialogs.OfType<EnterAgeDialog>().ToList().ForEach(d => d.Close());
				started = true;
			}
		}

		/// <summary>
		/// Runs frames of the device and the game until done, or until the seconds have passed on the
		/// game's clock and on the wall clock (work the game hands to other threads takes real time).
		/// </summary>
		public static bool RunUntil(Func<bool> done, float seconds)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			for (var t = 0f; t < seconds || clock.Elapsed.TotalSeconds < seconds; t += Step) {
				if (done()) {
					return true;
				}
				if (t >= seconds) {
					Thread.Sleep(TimeSpan.FromSeconds(Step));
				}
				AndroidHost.Frame(Step);
				ActivityDelegate.Instance?.RunFrame(Step);
			}
			return done();
		}

		/// <summary>Files laid over the game's asset bundle (path in the bundle, text) until disposed.</summary>
		public static IDisposable Bundle(Dictionary<string, string> files)
		{
			var root = Path.Combine(Path.GetTempPath(), "match-bundle-" + Guid.NewGuid());
			foreach (var f in files) {
				var path = Path.Combine(root, f.Key);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, f.Value);
			}
			var previous = AssetBundle.Current;
			AssetBundle.Current = new AggregateAssetBundle(previous, new FolderAssetBundle(root));
			return new Restore(() => {
				AssetBundle.Current = previous;
				Directory.Delete(root, true);
			});
		}

		class Restore : IDisposable
		{
			readonly Action action;
			public Restore(Action action) => this.action = action;
			public void Dispose() => action();
		}

		static string AppFolder()
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
				var candidate = Path.Combine(dir.FullName, "002_Match");
				if (Directory.Exists(candidate)) {
					return candidate;
				}
			}
			throw new DirectoryNotFoundException("002_Match");
		}
	}

	/// <summary>Test collections run by name, so the running game starts after the tests that need a fresh device.</summary>
	public class CollectionsByName : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
			collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
	}
}
