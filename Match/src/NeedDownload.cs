/*
 * Asks the player to download a DLC bundle and shows its size in the localized text. The download
 * starts through onOk. Without showProgress the dialog closes first; with it the dialog stays open
 * while a late task tracks the bundle's progress on a bar, then switches to a go or retry state.
 * isDownloading stops a second click from starting a second monitor.
 */
using System;
using System.Collections.Generic;
using Lime;

namespace Match
{
	public class NeedDownload : Dialog
	{
		protected readonly DLCBundle bundle;
		protected readonly Action onOk;
		protected readonly bool showProgress;
		private bool isDownloading = false;

		public NeedDownload(DLCBundle bundle, string title, Action onOk, bool showProgress)
			: base("Shell/NeedDownload", "Show", Layer.OverInterface)
		{
			this.bundle = bundle;
			this.showProgress = showProgress;
			this.onOk = onOk;
			var bundleSize = bundle.Size.ToString();
			Root["Title"].Text = title;
			Root["Text"].Text = Root["Text"].Text.Localize(bundleSize);
			Root["BtnDownload"].Clicked += BtnOk_Clicked;
			Root["BtnCancel"].Clicked += Close;
			Root["BtnContinue"].Clicked += Close;
		}

		private void BtnOk_Clicked()
		{
			if (!showProgress)
			{
				Close();
				onOk?.Invoke();
			}
			else
			{
				if (!isDownloading)
				{
					isDownloading = true;
					onOk?.Invoke();
					Root.LateTasks.Add(MonitorDownloadingProgressTask);
				}
			}
		}

		private IEnumerator<object> MonitorDownloadingProgressTask()
		{
			Widget bar = Root["ProgressBar"];
			var minTime = (float)bar.Markers["Progress"].Time;
			var maxTime = (float)bar.Markers["Full"].Time;
			Root["Win"].RunAnimation("ToProgress");
			// Cancel is disabled while downloading and enabled again once the bundle stops
			// downloading.
			Root.Button("BtnCancel").Enabled = false;
			// Progress from 0 to 100 is scaled to 0 to 1 and lerped between the Progress and Full
			// marker times. For example, progress 50 with markers at 10 and 30 gives an animation
			// time of 20.
			Action updateProgress = () => { bar.AnimationTime = Mathf.Lerp(bundle.Progress / 100f, minTime, maxTime); };
			updateProgress();

			while (bundle.Downloading)
			{
				updateProgress();
				yield return null;
			}

			isDownloading = false;
			Root.Button("BtnCancel").Enabled = true;
			if (bundle.Installed)
				Root["Win"].RunAnimation("ToGo");
			else
			{
				Root["Win"].RunAnimation("Download");
				new NoInternetConnectionDialog();
			}
		}
	}
}
