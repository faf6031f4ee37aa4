/*
 * Builds nodes from the current asset bundle on a thread-pool thread and exposes the work as a
 * coroutine. Each AsyncAsset pairs a path with an optional existing node, and after the task its
 * Instance holds what Node.CreateFromAssetBundle returned for that path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lime;

namespace Match
{
	/// <summary>
	/// Provides an async interface to Node.CreateFromAssetBundle
	/// </summary>
	public class AsyncAsset
	{
		public string Path { get; }

		public Node Instance { get; set; }

		public AsyncAsset(string path, Node instance = null)
		{
			Path = path;
			Instance = instance;
		}

		public IEnumerator<object> CreateFromAssetBundleAsyncTask()
		{
			yield return CreateFromAssetBundleAsyncTask(this);
		}

		public static IEnumerator<object> CreateFromAssetBundleAsyncTask(params AsyncAsset[] asyncAssets)
		{
			yield return Toolbox.YieldUntilCanceledOrCompleted(CreateFromAssetBundleAsync(asyncAssets));
		}

		private static async System.Threading.Tasks.Task CreateFromAssetBundleAsync(params AsyncAsset[] asyncAssets)
		{
			// Read on the calling thread, before Task.Run, so the worker can be given the same
			// bundle as current before it loads anything.
			AssetBundle assetBundle = AssetBundle.Current;
			await System.Threading.Tasks.Task.Run(() =>
			{
				SceneCache.InitializeSceneCacheForCurrentThread();
				try
				{
					AssetBundle.SetCurrent(assetBundle, false);
					foreach (var asyncAsset in asyncAssets)
					{
						asyncAsset.Instance = Node.CreateFromAssetBundle(asyncAsset.Path, asyncAsset.Instance);
					}
				}
				finally
				{
					// Runs even when a load throws, clearing the bundle set above; assets after a
					// failing one are not loaded.
					AssetBundle.SetCurrent(null, false);
				}
			});
		}
	}

	public static class AsyncAssetExtensions
	{
		public static IEnumerator<object> CreateFromAssetBundleAsyncTask(this IEnumerable<AsyncAsset> asyncAssets)
		{
			yield return AsyncAsset.CreateFromAssetBundleAsyncTask(asyncAssets.ToArray());
		}
	}
}
