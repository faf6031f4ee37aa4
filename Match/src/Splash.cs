/*
 * Loads the splash scene asynchronously and shows it. When its animation reaches the
 * WaitAllResourcesHere marker, it waits for application data, config and the current asset bundle.
 * It then loads and opens the main menu and closes itself.
 */
using System;
using Yuzu;
using Lime;
using System.Collections.Generic;

namespace Match
{
	public class Splash : Dialog
	{
		public Splash(AsyncAsset asyncAsset) : base(asyncAsset, "Start", layer: Layer.Dialog)
		{
			Root.Markers["WaitAllResourcesHere"].CustomAction = () => {
				Root.Tasks.Add(WaitAllResourcesTask());
			};
		}

		public IEnumerator<object> WaitAllResourcesTask()
		{
			yield return Task.WaitWhile(() => {
				return The.ApplicationData == null || The.Config == null;
			});
			while (AssetBundle.Current == null) {
				yield return null;
			}
			AsyncAsset mainMenuAsset = new AsyncAsset("Shell/MainMenu", new DialogFrame());
			yield return mainMenuAsset.CreateFromAssetBundleAsyncTask();
			new MainMenu(mainMenuAsset, false);
			Close();
		}

		public static IEnumerator<object> Show(Action onSplashReady = null)
		{
			AsyncAsset splashSceneAsset = new AsyncAsset("Shell/Splash", new DialogFrame());
			yield return splashSceneAsset.CreateFromAssetBundleAsyncTask();
			Splash splash = new Splash(splashSceneAsset);
			onSplashReady.SafeInvoke();
			SceneCache.CacheMainAssetsAsync();
			// Show keeps the caller's task suspended until the splash closes, so the caller
			// resumes only after the main menu has been created.
			while (!splash.IsClosed) {
				yield return null;
			}
		}
	}
}
