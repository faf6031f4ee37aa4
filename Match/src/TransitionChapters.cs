/*
 * Shows a chapter transition while a city's bundle downloads, then closes with the result in
 * DownloadResult. City artwork is used only when the transitions bundle attaches. A real download
 * moves the progress animation by bundle progress and maps cancellation, errors and attach
 * failures to Result values. The fake variant fills the bar over five seconds and leaves
 * DownloadResult at its default.
 */
using Lime;
using System;
using System.Collections.Generic;
using System.Linq;
using Exception = System.Exception;

namespace Match
{
	public class TransitionChapters : Dialog
	{
		public enum Result
		{
			None,
			Ok,
			NoConnection,
			NoBundle,
			Canceled,
			Error,
			SomethingStillWrong,
		}
		
		public Result DownloadResult { get; private set; }
		public Exception Error { get; private set; }

		public TransitionChapters(City city, bool fakeDownloading = false) : base("Shell/TransitionChapters", "Show", Layer.Dialog)
		{
			Root["ChapterNames"].TryRunAnimation(city.ToString());
			Root["BG"].RunAnimation("Def");
			Root["PicGroup"].RunAnimation("Def");

			
			// If the transitions bundle cannot attach, the default animations set above stay in
			// place.
			if (DLCBundles.Transitions.Attach()) {
				Root["BG"].RunAnimation("Specific");
				Root["PicGroup"].RunAnimation("Specific");
				var folder = city.FolderName();
				Root["BGContainer"]["BG"].Texture = new SerializableTexture($"Shell/Transitions/{folder}/BG");
				var picTexture = new SerializableTexture($"Shell/Transitions/{folder}/Pic");
				Root["PicContainer"]["Pic"].Texture = picTexture;
				Root["PicContainer"]["Pic"].Size = (Vector2)picTexture.ImageSize;
			}
			
			if (fakeDownloading) {
				Root.Tasks.Add(FakeDownloadingTask(city));
			} else {
				Root.Tasks.Add(DownloadingTask(city));
			}
		}

		private IEnumerator<object> DownloadingTask(City city)
		{
			Widget progressBar = Root["ProgressGroup"];
			// Bar time runs from the Progress marker to the next Stop marker. With 1.0 and 3.0,
			// 50% progress gives 2.0.
			double timeFrom = progressBar.Markers["Progress"].Time;
			double timeTo = progressBar.Markers.First(m => m.Action == MarkerAction.Stop && m.Time > timeFrom).Time;

			var result = Result.None;
			var bundle = city.GetMeta().Bundle;
			if (bundle == null) {
				result = Result.NoBundle;
			} else if (!Toolbox.IsNetworkAvailable()) {
				result = Result.NoConnection;
			} else {
				bool cancelled = false;
				Exception error = null;
				// The callback only records its flags; they are checked after the download loop
				// ends.
				bundle.DownloadCompletionCallback += (c, e) => {
					cancelled = c;
					error = e;
				};
				bundle.StartDownload();
				Root["ConnectGroup"].RunAnimation("Connecting");
				while (bundle.Downloading) {
					progressBar.AnimationTime = bundle.Progress / 100.0f * (timeTo - timeFrom) + timeFrom;
					yield return null;
				}

				Root["ConnectGroup"].RunAnimation("Hide");
				yield return 0.5f;
				if (cancelled) {
					result = Result.Canceled;
				} else if (error != null) {
					result = Result.Error;
					Error = error;
				} else if (bundle.Attach()) {
					result = Result.Ok;
				} else {
					result = Result.SomethingStillWrong;
				}
			}

			// Set before Close so the result is ready when the dialog closes.
			DownloadResult = result;
			Close();
		}

		private IEnumerator<object> FakeDownloadingTask(City city)
		{
			Widget progressBar = Root["ProgressGroup"];
			double timeFrom = progressBar.Markers["Progress"].Time;
			double timeTo = progressBar.Markers.First(m => m.Action == MarkerAction.Stop && m.Time > timeFrom).Time;

			float progress = 0.0f;
			Root["ConnectGroup"].RunAnimation("Connecting");
			while (progress <= 1.0f) {
				// Adds delta/5 each frame, so the bar fills in about five seconds.
				progress += Task.Current.Delta / 5.0f;
				progressBar.AnimationTime = progress * (timeTo - timeFrom) + timeFrom;
				yield return null;
			}
			Root["ConnectGroup"].RunAnimation("Hide");
			yield return 0.5f;
			Close();
		}
	}
}
