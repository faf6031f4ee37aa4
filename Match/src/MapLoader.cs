/*
 * Opens a city map behind a loading transition, choosing in the constructor between a fast path
 * and a full path. The full path first makes sure the city's asset bundle is attached, downloading
 * it through a dialog when needed. It then shows a transition frame, reloads configs, waits on
 * asset caching and a bounded version check, and builds the map. Where a map is built, the option
 * callbacks run in the order AfterFadeIn, BeforeFadeOut, AfterFadeOut, and haveFinished is set for
 * WaitForLoading to see. When DeltaThreshold is positive, map construction can be time-sliced
 * through WrapTask.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs.Map;
using Task = Lime.Task;

namespace Match
{
	public class MapLoader
	{
		private readonly MapLoaderOptions loaderOptions;
		/// <summary>
		/// Set at the end of each load path that reaches the map or the locked-game exit;
		/// WaitForLoading polls it every frame.
		/// </summary>
		private bool haveFinished = false;
		/// <summary>
		/// Transition scene created by StartLoading; any earlier one is disposed first, so a repeat
		/// call does not leave a second frame in the world.
		/// </summary>
		private Frame frame = null;

		public MapLoader(MapLoaderOptions loaderOptions)
		{
			this.loaderOptions = loaderOptions;
			// Fast mode skips both the bundle check and the transition frame.
			if (loaderOptions.IgnoreChecksAndLoadFast)
				The.World.Tasks.Add(FastMapLoad());
			else
			{
				var cityMeta = loaderOptions.City.GetMeta();
				var cityBundle = cityMeta.Bundle;
				// Attach is tried only when the city has a bundle, so a null bundle counts as
				// ready. A failed attach goes through the download dialog, which calls
				// StartLoading itself on success.
				if (cityBundle != null && !cityBundle.Attach())
					The.World.Tasks.Add(DownloadCityBundleTask());
				else
					StartLoading();
			}
		}

		/// <summary>
		/// Fast path with no transition frame and no input restriction, so the three callbacks fire
		/// back to back around map creation, and garbage collection runs one frame after them.
		/// </summary>
		private IEnumerator<object> FastMapLoad()
		{
			yield return ReloadConfigsIfNecessary();
			loaderOptions.AfterFadeIn?.Invoke();
			var (map, mapTask) = Map.Create(loaderOptions.City, loaderOptions.IsAdvanced, loaderOptions.UnlockedNewCard, loaderOptions.CheatShowCutscene, true);

			// With a positive DeltaThreshold the creation task is advanced in slices of that many
			// milliseconds per frame; otherwise it runs as an ordinary yielded task.
			var scheduledMapTask = loaderOptions.DeltaThreshold > 0 ? WrapTask(mapTask) : mapTask;
			yield return scheduledMapTask;

			loaderOptions.BeforeFadeOut?.Invoke(map);
			loaderOptions.AfterFadeOut?.Invoke(map);
			haveFinished = true;

			Toolbox.LogCustomPlacement("map_open", Toolbox.CustomPlacementType.Default);
			Toolbox.LogCustomPlacement($"{loaderOptions.City.GetMeta().KontagentName}_enter", Toolbox.CustomPlacementType.Default);

			yield return null;
			GC.Collect();
		}

		private IEnumerator<object> ReloadConfigsIfNecessary()
		{
			// Both reloads pass through ExecuteLocked with the CfgManager type, and the
			// localization reload starts only after the config reload finishes.
			yield return Toolbox.ExecuteLocked(typeof(CfgManager), CfgManager.ReloadConfigsIfNecessary);
			yield return Toolbox.ExecuteLocked(typeof(CfgManager), The.Application.ReloadLocalizationDictionary);
		}

		/// <summary>
		/// Ends on the first frame after haveFinished becomes true, so callers can yield on it to
		/// wait for either load path.
		/// </summary>
		public IEnumerator<object> WaitForLoading()
		{
			while (!haveFinished)
				yield return null;
		}

		/// <summary>
		/// Waits until the chapter transition dialog closes. On Ok it continues loading; otherwise
		/// it shows a message for the failure result and calls OnError.
		/// </summary>
		private IEnumerator<object> DownloadCityBundleTask()
		{
			var dialog = new TransitionChapters(loaderOptions.City, false);
			yield return Task.WaitWhile(() => !dialog.IsClosed);
			Lime.Debug.Write("City download result: {0}", dialog.DownloadResult);

			if (dialog.DownloadResult == TransitionChapters.Result.Ok)
				StartLoading();
			else
			{
				switch (dialog.DownloadResult)
				{
					case TransitionChapters.Result.NoConnection:
						new NoInternetConnectionDialog();
						break;
					case TransitionChapters.Result.Canceled:
						new Confirmation("[]Download canceled.", onOk: null, cancelButtonVisible: false);
						break;
					case TransitionChapters.Result.NoBundle:
						new Confirmation("[]City resource files aren't registered.", onOk: null, cancelButtonVisible: false);
						break;
					case TransitionChapters.Result.SomethingStillWrong:
						new Confirmation("[]Download failed.", onOk: null, cancelButtonVisible: false);
						break;
					case TransitionChapters.Result.Error:
						new Confirmation("[]Can't download required resources.", onOk: null, cancelButtonVisible: false);
						Lime.Debug.Write("City download error: {0}", dialog.Error);
						break;
				}

				// Runs for every result other than Ok, including any result the switch does not
				// name, which shows no message.
				loaderOptions.OnError?.Invoke();
			}
		}

		/// <summary>
		/// Loads the city's Transition scene from its bundle, sizes it to the world and restricts
		/// input to it; MainTask lifts the restriction later.
		/// </summary>
		private void StartLoading()
		{
			frame?.UnlinkAndDispose();
			frame = (Frame)Node.CreateFromAssetBundle($"{loaderOptions.City.GetPath()}Transition");
			frame.Layer = 37;
			frame.Size = The.World.Size;
			frame.PushToNode(The.World);
			frame.Input.RestrictScope();
			
			Dialog.ApplyOrientationAnimations(frame, true);
			frame["Line1Group"].TryRunAnimation(loaderOptions.City.ToString());
			CustomizeTransitionBg();
			The.World.Tasks.Add(MainTask());
		}

		/// <summary>
		/// Drives the wrapped enumerator by hand: each frame it calls Advance until DeltaThreshold
		/// milliseconds pass or the task completes, then yields. Example: with a threshold of 8 and
		/// steps of 3 ms each, it advances at 0, 3 and 6 ms, stops at 9, and so runs three steps
		/// per frame.
		/// </summary>
		private IEnumerator<object> WrapTask(IEnumerator<object> task)
		{
			// Nothing is advanced until the second frame.
			yield return null;

			var limeTask = new Task(task);
			var stopwatch = new Stopwatch();

			while (!limeTask.Completed)
			{
				stopwatch.Start();
				while (stopwatch.ElapsedMilliseconds < loaderOptions.DeltaThreshold && !limeTask.Completed)
					limeTask.Advance();
				stopwatch.Stop();
				// Resetting gives each frame a fresh budget instead of letting elapsed time pile
				// up across frames.
				stopwatch.Reset();

				yield return null;
			}
		}

		/// <summary>
		/// Repoints each image whose Id starts with ChangebleKB_ to a city texture named by the
		/// Id's last two characters. For example, ChangebleKB_03 becomes the city path plus
		/// Data/KBTransition/03.
		/// </summary>
		private void CustomizeTransitionBg()
		{
			var imagesToCustomize = frame.Descendants.OfType<Image>()
				.Where(n => n.Id.StartsWith("ChangebleKB_"));
			
			foreach (var image in imagesToCustomize)
			{
				var suffix = image.Id.Substring(image.Id.Length - 2);
				((SerializableTexture)image.Texture).SerializationPath = $"{loaderOptions.City.GetPath()}Data/KBTransition/{suffix}";
			}
		}

		/// <summary>
		/// Full path: play Show, render once, reload configs and wait for cached assets, and only
		/// then restore input and fire AfterFadeIn.
		/// </summary>
		private IEnumerator<object> MainTask()
		{
			yield return frame.RunAnimation("Show");
			Application.Instance.PrepareWorldToRenderAndInvalidate();
			yield return null;

			yield return ReloadConfigsIfNecessary();
			yield return SceneCache.WaitForMainAssetsCachingTask();

			frame.Input.DerestrictScope();
			GC.Collect();
			loaderOptions.AfterFadeIn?.Invoke();

			if (TutorialDialog.Instance != null)
				TutorialDialog.Instance.Close();

			// Waits for an update check that is in progress for at most five seconds of wall time,
			// so a slow check cannot hold loading open.
			DateTime startVersionCheck = DateTime.Now;
			while (UpdateForcer.IsCheckInProgress() && (DateTime.Now - startVersionCheck).TotalSeconds < 5)
				yield return null;

			// A locked game shows the update dialog and hides the transition without building a
			// map; AfterFadeIn has already run, but neither fade-out callback does.
			if (UpdateForcer.IsGameLocked())
			{
				new UpdateForcer();
				yield return frame.RunAnimation("Hide");
				frame.Unlink();
				haveFinished = true;
			}
			else
			{
				// LockingFrame is held across map creation and the fade-out, and is disposed when
				// the block ends.
				using (new LockingFrame(The.World))
				{
					Map map = null;

					// When the city's custom load succeeds, Map.Create is skipped and map stays
					// null.
					if (!loaderOptions.City.TryCustomLoad())
					{
						IEnumerator<object> mapTask;
						(map, mapTask) = Map.Create(loaderOptions.City, loaderOptions.IsAdvanced, loaderOptions.UnlockedNewCard, loaderOptions.CheatShowCutscene, true);
						var scheduledMapTask = loaderOptions.DeltaThreshold > 0 ? WrapTask(mapTask) : mapTask;
						yield return scheduledMapTask;
					}

					loaderOptions.BeforeFadeOut?.Invoke(map);
					// A map that plays tutorial levels keeps the transition up until its game
					// screen is ready.
					if (map.ShouldPlayTutorialLevels)
						yield return map.WaitForGameScreen();

					// Cover any transition hitches
					yield return null;
					Toolbox.StashPayload(null);

					yield return frame.RunAnimation("Hide");
					// Unlink detaches the frame without disposing it; StartLoading disposes a
					// stale frame on its next call.
					frame.Unlink();

					GC.Collect();

					Toolbox.LogCustomPlacement("map_open", Toolbox.CustomPlacementType.Default);
					Toolbox.LogCustomPlacement($"{loaderOptions.City.GetMeta().KontagentName}_enter", Toolbox.CustomPlacementType.Default);
					loaderOptions.AfterFadeOut?.Invoke(map);
					haveFinished = true;
				}
			}
		}
	}
}
