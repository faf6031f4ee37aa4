/*
 * Caches scene trees and animation data by resolved path by hooking Lime's per-thread loading
 * events. A scene load gets a clone of the cached root, and the first load of a path builds the
 * root from the asset bundle and caches it. Caching a scene also caches the animation data its
 * nodes reference. CacheMainAssetsAsync preloads the scenes listed in mainAssets on a worker
 * thread and flags this in isCachingMainAssets, which the Wait coroutines poll. Entries are
 * dropped when not accessed for 15 minutes, or when they belong to a city other than the one kept.
 */
namespace Match
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Threading;
	using Lime;
	using AnimationData = Lime.Animation.AnimationData;

	public static class SceneCache
	{
		private static readonly ConcurrentDictionary<string, CachedScene> cachedScenes = new ConcurrentDictionary<string, CachedScene>();
		private static readonly ConcurrentDictionary<string, CachedAnimationData> cachedAnimations = new ConcurrentDictionary<string, CachedAnimationData>();
		/// <summary>
		/// Per-thread set of paths whose roots are being built on that thread.
		/// </summary>
		private static readonly ThreadLocal<HashSet<string>> scenesBeingCached = new ThreadLocal<HashSet<string>>(() => new HashSet<string>());

		private static readonly List<IEnumerable<(string path, Node instance)>> mainAssets = new List<IEnumerable<(string path, Node instance)>>
		{
			TutorialDialog.GetScenesForCaching(),
			ScreensAndDialogs.StartLevelDialog.GetScenesForCaching(),
			ScreensAndDialogs.GameScreen.GameScreen.GetScenesForCaching(),
			Board.GetScenesForCaching(),
		};

		/// <summary>
		/// Volatile because the worker thread clears it while game-thread coroutines read it.
		/// </summary>
		private static volatile bool isCachingMainAssets;

		private static readonly ThreadLocal<bool> initialized = new ThreadLocal<bool>(() => false);

		private abstract class CachedData
		{
			public City? City { get; }
			public DateTime LastAccess { get; private set; } = DateTime.UtcNow;

			public static readonly TimeSpan StalingTime = TimeSpan.FromMinutes(15);

			/// <summary>
			/// Takes the digits right after a leading "Game/Locations/", so "Game/Locations/3/Map"
			/// gives City 3 and any other path gives null. A digit run too large for an int makes
			/// Convert.ToInt32 throw.
			/// </summary>
			private static readonly Regex cityMatcher = new Regex("^Game/Locations/(\\d+)", RegexOptions.Compiled);

			protected CachedData(string path)
			{
				City = GetCityFromPath(path);
			}

			public void Accessed()
			{
				LastAccess = DateTime.UtcNow;
			}

			private static City? GetCityFromPath(string path)
			{
				var match = cityMatcher.Match(path);
				if (!match.Success) {
					return null;
				}
				return (City)Convert.ToInt32(match.Groups[1].Value);
			}
		}

		private class CachedScene : CachedData
		{
			public Node Root { get; }

			public CachedScene(string path, Node root)
				: base(path)
			{
				Root = root;
			}

			/// <summary>
			/// The cached Root is never returned itself, only clones of it. Each clone gets
			/// graphics quality applied and refreshes LastAccess.
			/// </summary>
			public Node GetClone(bool ignoreExternals)
			{
				var clone = Root.Clone();
				if (!ignoreExternals) {
					clone.LoadExternalScenes();
				}
				GraphicQuality.Apply(clone);
				Accessed();
				return clone;
			}

			public void Dispose()
			{
				Root.UnlinkAndDispose();
			}
		}

		private class CachedAnimationData : CachedData
		{
			public AnimationData Data { get; }

			public CachedAnimationData(string path, AnimationData data)
				: base(path)
			{
				Data = data;
			}
		}

		/// <summary>
		/// Lime's loading events are reached through .Value, so each thread that loads scenes must
		/// call this once. The flag is per-thread and makes repeated calls do nothing.
		/// </summary>
		public static void InitializeSceneCacheForCurrentThread()
		{
			if (initialized.Value) {
				return;
			}
			Node.SceneLoading.Value += OnSceneLoading;
			Node.SceneLoaded.Value += OnSceneLoaded;
			AnimationData.Loading.Value += OnAnimationDataLoading;
			AnimationData.Loaded.Value += OnAnimationDataLoaded;
			initialized.Value = true;
		}

		public static bool OnSceneLoading(string path, ref Node instance, bool external, bool ignoreExternals = false)
		{
			var fullPath = Node.ResolveScenePath(path);
			if (fullPath == null) {
				return false;
			}
			CachedScene scene;
			if (cachedScenes.TryGetValue(fullPath, out scene)) {
				instance = scene.GetClone(ignoreExternals);
				return true;
			}
			// If building the root below raises SceneLoading again for this path on this thread,
			// returning false lets Lime load it normally instead of recursing.
			if (scenesBeingCached.Value.Contains(fullPath)) {
				return false;
			}
			scenesBeingCached.Value.Add(fullPath);
			var loadedScene = Node.CreateFromAssetBundle(path, instance);
			// ignoreExternals keeps its default of true, so external scenes are not cached here.
			CacheScene(path, () => loadedScene);
			// CacheScene has just stored an entry under this same resolved path, so the indexer
			// finds it.
			instance = cachedScenes[fullPath].GetClone(ignoreExternals);
			return true;
		}

		public static void OnSceneLoaded(string path, Node instance, bool external)
		{
		}

		public static bool OnAnimationDataLoading(string fullPath, ref AnimationData instance)
		{
			if (!cachedAnimations.TryGetValue(fullPath, out var cachedData)) {
				return false;
			}
			// Gives out the shared cached AnimationData object itself, not a clone.
			instance = cachedData.Data;
			cachedData.Accessed();
			return true;
		}

		public static void OnAnimationDataLoaded(string fullPath, AnimationData instance)
		{
			CacheAnimation(fullPath, () => instance);
		}

		public static async System.Threading.Tasks.Task CacheMainAssetsAsync()
		{
			// A second call while a preload runs returns at once without waiting for it.
			if (isCachingMainAssets) {
				return;
			}
			isCachingMainAssets = true;
			await System.Threading.Tasks.Task.Run(() => {
				// The worker thread needs its own handlers so that loads made during preloading go
				// through the cache.
				InitializeSceneCacheForCurrentThread();
				try {
					CacheMainAssets(Application.GetAssetBundle());
				} finally {
					// Cleared even when caching throws, so the Wait coroutines still end.
					isCachingMainAssets = false;
				}
			});
		}

		public static IEnumerator<object> WaitForMainAssetsCaching()
		{
			while (isCachingMainAssets) {
				yield return null;
			}
		}

		public static IEnumerator<object> WaitForMainAssetsCachingTask()
		{
			yield return Lime.Task.WaitWhile(() => isCachingMainAssets);
		}

		public static void CacheMainAssets(AssetBundle customAssetBundle = null)
		{
			AssetBundle previousAssetBundle = null;
			try {
				if (customAssetBundle != null) {
					// The bundle is restored only if one was current before. Otherwise the custom
					// bundle stays current after the call.
					previousAssetBundle = AssetBundle.Initialized ? AssetBundle.Current : null;
					AssetBundle.SetCurrent(customAssetBundle, false);
				}
				foreach (var assets in mainAssets) {
					foreach (var asset in assets) {
						// Main assets are cached with ignoreExternals false, so their external
						// scenes are cached as well.
						CacheScene(asset.path, () => Node.CreateFromAssetBundle(asset.path, asset.instance), false);
					}
				}
			}
			finally {
				if (previousAssetBundle != null) {
					AssetBundle.SetCurrent(previousAssetBundle, false);
				}
			}
		}

		private static void CacheScene(string path, Func<Node> getCachedRoot, bool ignoreExternals = true)
		{
			string fullPath = Node.ResolveScenePath(path);
			CachedScene scene;
			if (!cachedScenes.TryGetValue(fullPath, out scene)) {
				// GetOrAdd handles a race with another thread that stores the same path first. The
				// animation scan that follows runs on whichever entry won.
				scene = cachedScenes.GetOrAdd(fullPath, key => new CachedScene(fullPath, getCachedRoot()));
				foreach (var item in scene.Root.SameAndDescendants()) {
					foreach (var animation in item.Animations) {
						if (!string.IsNullOrEmpty(animation.ContentsPath)) {
							// FixAntPath output plus ".ant" is the same key that
							// OnAnimationDataLoading and OnAnimationDataLoaded use.
							var fullAnimationPath = Animation.FixAntPath(animation.ContentsPath) + ".ant";
							CacheAnimation(fullAnimationPath, () => Lime.Serialization.ReadObject<AnimationData>(fullAnimationPath));
						}
					}
				}
				if (!ignoreExternals) {
					CacheExternalScenes(scene.Root);
				}
			} else {
				scene.Accessed();
			}
		}

		private static void CacheExternalScenes(Node node)
		{
			// Descends until it reaches a node that has a ContentsPath. That subtree is cached as
			// its own scene, which, with ignoreExternals false, caches its own externals in turn.
			if (string.IsNullOrEmpty(node.ContentsPath)) {
				foreach (var child in node.Nodes) {
					CacheExternalScenes(child);
				}
			} else {
				if (!string.IsNullOrEmpty(Node.ResolveScenePath(node.ContentsPath))) {
					CacheScene(node.ContentsPath, () => Node.CreateFromAssetBundle(node.ContentsPath), false);
				}
			}
		}

		private static void CacheAnimation(string fullPath, Func<AnimationData> getCachedRoot)
		{
			if (!cachedAnimations.TryGetValue(fullPath, out var cachedData)) {
				cachedAnimations.GetOrAdd(fullPath, key => new CachedAnimationData(fullPath, getCachedRoot()));
			} else {
				cachedData.Accessed();
			}
		}

		public static void RemoveStaleAssets()
		{
			var currentDate = DateTime.UtcNow;
			// Keys are collected with ToList before removal. Example: an entry last accessed 16
			// minutes ago is removed, and one accessed 14 minutes ago stays.
			var removeScenes =
				(from item in cachedScenes
					where currentDate - item.Value.LastAccess > CachedScene.StalingTime
					select item.Key).ToList();
			RemoveScenes(removeScenes);
			var removeAnimations =
				(from item in cachedAnimations
					where currentDate - item.Value.LastAccess > CachedAnimationData.StalingTime
					select item.Key).ToList();
			RemoveAnimationData(removeAnimations);
		}

		public static void RemoveCityAssets(City exceptCity)
		{
			// Entries with no city, from paths outside Game/Locations, always stay. With
			// exceptCity 3, an entry from "Game/Locations/5/..." is removed.
			var removeScenes =
				(from item in cachedScenes
					where item.Value.City != null && item.Value.City != exceptCity
					select item.Key).ToList();
			RemoveScenes(removeScenes);
			var removeAnimations =
				(from item in cachedAnimations
					where item.Value.City != null && item.Value.City != exceptCity
					select item.Key).ToList();
			RemoveAnimationData(removeAnimations);
		}

		public static void RemoveScenes(IEnumerable<string> scenes)
		{
			var removedScenes = new List<CachedScene>();
			foreach (var item in scenes) {
				// Unknown keys are skipped. Removed scenes are disposed only after every removal,
				// so their roots leave the dictionary before being unlinked.
				if (cachedScenes.TryRemove(item, out var scene)) {
					removedScenes.Add(scene);
				}
			}
			foreach (var scene in removedScenes) {
				scene.Dispose();
			}
		}

		public static void RemoveAnimationData(IEnumerable<string> animations)
		{
			foreach (var item in animations) {
				// Animation data is dropped from the cache without being disposed.
				cachedAnimations.TryRemove(item, out var _);
			}
		}
	}
}
