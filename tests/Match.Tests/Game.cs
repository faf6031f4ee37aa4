using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Android.App;
using CO.Ravesocial.Sdk;
using Com.Ironsource.Mediationsdk;
using Lime;
using Match.SocialManager;
using Yuzu;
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

		/// <summary>
		/// Runs a test's steps on the device's thread, once the game has started there, and leaves
		/// the game as the steps found it (<see cref="Found"/>).
		/// </summary>
		public static void Play(Action steps) => OnDevice(() => {
			Start();
			var found = new Found();
			try {
				steps();
			} finally {
				found.PutBack();
			}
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
				Assert.True(RunUntil(() => !CommonSocialManager.Instance.IsSyncing, 10), "the sync that the age lets go on did not end");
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

		/// <summary>
		/// Runs frames for the seconds, as RunUntil does, and tells where one stopped: the exception's
		/// type and the game's method that threw it ("ArgumentException in Match.Class.Method"), or null.
		/// </summary>
		public static string StopInFrames(float seconds)
		{
			var stop = Record.Exception(() => RunUntil(() => false, seconds));
			return stop == null ? null : stop.GetType().Name + " in " +
				stop.StackTrace.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("at Match.")).Substring(3).Split('(')[0];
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

		/// <summary>
		/// What a test finds as it starts, put back as it ends: the dialogs and screens it opened are
		/// closed (and the main menu opened again if it closed it), the world's nodes, tasks
		/// (a tagged one the game replaced stays), components and Updating and Updated handlers
		/// are the ones it found, the testing hooks are off if they were, the player is signed out,
		/// and the language, the profile (in memory and its files), the inbox file, the config,
		/// the city configs read, the volumes, the video availability, the culture and whether
		/// popups may show are back.
		/// </summary>
		class Found
		{
			readonly Widget world = Application.Instance.World;
			readonly List<Dialog> dialogs = Dialog.VisibleDialogs.ToList();
			readonly List<Node> nodes;
			readonly List<Lime.Task> tasks;
			readonly List<Lime.Task> lateTasks;
			readonly List<NodeComponent> components;
			readonly UpdateHandler updating;
			readonly UpdateHandler updated;
			readonly bool testing = Toolbox.TestsInitialized;
			readonly string language = Application.Instance.CurrentLanguage;
			readonly string profile = YuzuWrapper.WriteObjectToString(ApplicationData.Instance, YuzuWrapper.CurrentFormat);
			readonly Dictionary<string, byte[]> files = new[] {
				ApplicationData.GetDataFilePath(), ApplicationData.GetDataFilePath() + ".bak",
				Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Library), "GameBox.json")
			}.ToDictionary(f => f, f => File.Exists(f) ? File.ReadAllBytes(f) : null);
			readonly object config = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Config, null);
			readonly Dictionary<AudioChannelGroup, float> volumes = Enum.GetValues<AudioChannelGroup>().Distinct().ToDictionary(g => g, AudioSystem.GetGroupVolume);
			readonly bool video = IronSource.IsRewardedVideoAvailable;
			readonly CultureInfo culture = CultureInfo.CurrentCulture;
			readonly bool popups = RemoteStorage.CanShowPopups;

			public Found()
			{
				nodes = world.Nodes.ToList();
				tasks = world.Tasks.ToList();
				lateTasks = world.LateTasks.ToList();
				components = world.Components.ToList();
				updating = world.Updating;
				updated = world.Updated;
			}

			public void PutBack()
			{
				var synced = true;
				if (!RaveSocial.IsLoggedInAsGuest) {
					RaveUsersProxy.Current.PropagateDirtyFlags(RaveUsersProxy.RaveUserDirtyFlags.All);
					RaveSocial.LogOut();
					PutProfileBack();
					synced = RunUntil(() => !CommonSocialManager.Instance.IsSyncing, 10);
				}
				if (Application.Instance.CurrentLanguage != language) {
					Application.Instance.SetLanguage(language);
				}
				for (var round = 0; round < 3; round++) {
					foreach (var dialog in Dialog.VisibleDialogs.Except(dialogs).Reverse().ToList()) {
						dialog.Close();
					}
				}
				Dialog.VisibleDialogs.RemoveAll(d => !dialogs.Contains(d));

				PutProfileBack();
				foreach (var file in files) {
					if (file.Value == null) {
						File.Delete(file.Key);
					} else {
						File.WriteAllBytes(file.Key, file.Value);
					}
				}
				for (var type = typeof(Config); type != typeof(object); type = type.BaseType) {
					foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						field.SetValue(Config, field.GetValue(config));
					}
				}
				Config.OnReload?.Invoke();
				CityConfig.Invalidate();

				foreach (var node in world.Nodes.Except(nodes).Where(n => !Dialog.VisibleDialogs.Any(d => d.Root == n)).ToList()) {
					node.UnlinkAndDispose();
				}
				WidgetInput.InputScopeStack.RemoveAll(w => !w.DescendantOf(world));
				KeepFound(world.Tasks, tasks);
				KeepFound(world.LateTasks, lateTasks);
				foreach (var component in world.Components.Except(components).ToList()) {
					world.Components.Remove(component);
				}
				foreach (var component in components.Except(world.Components).ToList()) {
					world.Components.Add(component);
				}
				world.Updating = updating;
				world.Updated = updated;
				if (!testing && Toolbox.TestsInitialized) {
					typeof(Toolbox).GetProperty(nameof(Toolbox.TestsInitialized)).SetValue(null, false);
				}
				foreach (var volume in volumes) {
					AudioSystem.SetGroupVolume(volume.Key, volume.Value);
				}
				IronSource.SetRewardedVideoAvailable(video);
				CultureInfo.CurrentCulture = culture;
				RemoteStorage.CanShowPopups = popups;
				if (dialogs.OfType<MainMenu>().Any() && !Dialog.VisibleDialogs.OfType<MainMenu>().Any()) {
					new MainMenu();
				}
				Assert.True(synced, "the sync after signing out did not end");
			}

			void PutProfileBack()
			{
				using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(profile))) {
					var saved = YuzuWrapper.ReadObject<ApplicationData>(stream, null);
					foreach (var field in typeof(ApplicationData).GetFields().Where(f => f.IsDefined(typeof(YuzuOptionalAttribute)) || f.IsDefined(typeof(YuzuMemberAttribute)))) {
						field.SetValue(ApplicationData.Instance, field.GetValue(saved));
					}
				}
			}

			static void KeepFound(TaskList list, List<Lime.Task> found) =>
				list.RemoveAll(t => !found.Contains(t) && (t.Tag == null || !found.Any(f => Equals(f.Tag, t.Tag))));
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
				var candidate = Path.Combine(dir.FullName, "Match");
				if (Directory.Exists(candidate)) {
					return candidate;
				}
			}
			throw new DirectoryNotFoundException("Match");
		}
	}

	/// <summary>Test collections run by name, so the running game starts after the tests that need a fresh device.</summary>
	public class CollectionsByName : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
			collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
	}
}
