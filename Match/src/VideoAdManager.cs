/*
 * Decides whether a rewarded IronSource video may be shown at a location, shows it, and routes the
 * SDK's callbacks to the caller's VideoAdOptions. All state is static: currentVideoAdOptions holds
 * the request of the ad in progress from PlayAd until it closes or fails to show. adReady mirrors
 * SDK availability, and test-mode flags toggled from the debug menu relax the checks. IsAdReady
 * runs ordered checks and records the first failing reason; on reward the listener stores the view
 * time and daily count and saves them.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Com.Dalrivel.Bfglib.Bfgreporting;
using Com.Ironsource.Mediationsdk;
using Com.Ironsource.Mediationsdk.Integration;
using Com.Ironsource.Mediationsdk.Logger;
using Com.Ironsource.Mediationsdk.Model;
using Com.Ironsource.Mediationsdk.Sdk;
using RainbowDash;
using Lime;

namespace Match {
	public class VideoAdManager
	{
		// Switches to turn video ads on and off in test mode
		private static bool testMode = false;
		/// <summary>
		/// Matters only while testMode is on: when set, the real SDK video plays; when clear,
		/// PlayAd shows a confirmation in its place.
		/// </summary>
		private static bool showVideoInTestMode = false;
		private static bool adReady = false;
		/// <summary>
		/// Set by each failing check in IsAdReady and never cleared on success, so it is meaningful
		/// only right after IsAdReady returns false.
		/// </summary>
		private static string NoVideoReason = "";
		private const string testModeConfirm = "Imagine this is a video ad. Anything you do will say the ad was watched.";
		/// <summary>
		/// Non-null while an ad is being shown; the listener's callbacks read it, and IsAdReady
		/// returns false as long as it is set.
		/// </summary>
		private static VideoAdOptions currentVideoAdOptions = null;
		
		public class VideoAdOptions
		{
			public VideoLocation Location;
			public Action OnOpened;
			public Action OnStarted;
			public Action OnEnded;
			public Action OnClosed;
			public Action OnFailed;
			public Action OnClicked;
			public Action OnRewardReceived;
			public bool ByForce;
		}

		public static void Init(Activity activity) {
		    Lime.Logger.Write("VideoAdManager.Init");
		    // Runs on a thread-pool task, so Init returns before the SDK is initialised and the
		    // listener registered.
		    System.Threading.Tasks.Task.Run(() => {
                Com.Ironsource.Mediationsdk.IronSource.Init(activity, "IRONSOURCE_APP_KEY");
                Com.Ironsource.Mediationsdk.IronSource.SetRewardedVideoListener(new IronSourceRewardVideoListener());
            });
        }

		public static bool IsAdReady(VideoLocation location) {
			if (currentVideoAdOptions != null)
				return false;
			
			// User's SDK is too low. Don't show video
            if (Toolbox.GetAndroidSdkVersion() < The.Config.RvVideoMinApi) { 
                NoVideoReason = "device under min API.";
                return false;
            }

            // If the IronSource provider says not ready, or we're not in a special test mode, return not ready
            if (!adReady && !ForciblyShowVideoInTestMode) {
	            // When ForciblyShowVideoInTestMode is true a missing provider ad does not block,
	            // and every later check is skipped whenever testMode is on.
	            NoVideoReason = "provider has no ad for us.";
	            return false;
            }

            if (!testMode && !The.Config.IsAdVideoLocationEnabled(location)) {
                // Returns false if video turned off at config level
                NoVideoReason = "location turned off by config.";
                return false;
            } 

            if (!testMode && !The.Config.IsAdVideoAvailableForUser(location, Toolbox.GetRaveID())) {
                // Returns false if video limited to a certain RaveID and user isn't it
                NoVideoReason = "limited by rave id.";
                return false;
            }

            // A daily limit of 0 blocks every location; otherwise, e.g. with limit 3, 3 views fail
            // while 2 pass.
            if (!testMode && (The.Progress.RewardedVideoDailyViews >= The.Config.RvTotalViewsPerDay || The.Config.RvTotalViewsPerDay == 0)) {
                // Returns false if they've exceeded their centralized daily limit
                NoVideoReason = "maximum views reached.";
                return false;
            }

            if (!testMode && !CheckRewardedVideoCooldown(location)) {
                // Returns false if they've watched a video too recently
                NoVideoReason = "cooldown.";
                return false;
            }

            if (!testMode && IronSource.IsRewardedVideoPlacementCapped(location.ToString())) {
                // Returns false if the user has seen a video at that location too many times
                NoVideoReason = "placement is capped.";
                return false;
            }

            if (!testMode && The.Progress.CalcTotalLevelsCompleted() < The.Config.GetAdVideoMinLevelPlayed(location)) {
                // Returns false if they've played too few levels for this location
                NoVideoReason = "user is under min level.";
                return false;
            }

            // Users with any transaction pass only when RvEnabledForPayers is exactly 1.
            if (!testMode && The.Progress.NumTransactions > 0 && The.Config.RvEnabledForPayers != 1) {
                // Returns false if the user has a transaction but payers aren't enabled for rewarded video
                NoVideoReason = "user is a payer.";
                return false;
            }
            
			
            return true;
		}

		private static bool ForciblyShowVideoInTestMode {
			get { return testMode && showVideoInTestMode; }
		}

		/// <summary>
		/// The comparison is strict, e.g. with a 30-minute cooldown a view 30 minutes ago fails and
		/// one 31 minutes ago passes. A location never viewed, or a cooldown of 0, always passes.
		/// Times come from TimeServer, the same source used when a reward is recorded.
		/// </summary>
		private static bool CheckRewardedVideoCooldown(VideoLocation location) {
			int cooldownMinutes = The.Config.GetAdVideoCooldown(location);
			
			// Check if user has played this ad and if config value is not zero
			if (The.Progress.AdVideoLastViews.ContainsKey(location) && cooldownMinutes != 0) {
				DateTime now = TimeServer.GetTime();
				TimeSpan timeDiff = now - The.Progress.AdVideoLastViews[location];
				return timeDiff.TotalMinutes > cooldownMinutes;
			}
			
			// No cooldown limit found so return true
			return true;
		}

		public static void TryPlayAd(VideoAdOptions options) {
			// ByForce and forced test video bypass the readiness checks both here and in PlayAd.
			if (IsAdReady(options.Location) || options.ByForce || ForciblyShowVideoInTestMode) {
				PlayAd(options);
			} else {
				ShowNoVideoAlert(options);
			}
		}
		
		public static void Dispose()
		{
			IronSource.RemoveRewardedVideoListener();
		}

		private static void PlayAd(VideoAdOptions options) {
			// Confirming this dialog fires the reward and close callbacks directly; the SDK is not
			// called and no view is recorded.
			if (testMode && !showVideoInTestMode) {
				new Confirmation(testModeConfirm, () => {
					if (options.OnRewardReceived != null)
						options.OnRewardReceived();
					if (options.OnClosed != null)
						options.OnClosed();
				});
				return;
			}

			if (!Toolbox.IsNetworkAvailable()) {
				var noInternetDialog = new NoInternetConnectionDialog();
				// Without network the caller gets OnFailed only after the dialog closes.
				noInternetDialog.Closed += () => {
					if (options.OnFailed != null)
						options.OnFailed();
				};
				return;
			}

			if (!IsAdReady(options.Location) && !options.ByForce && !ForciblyShowVideoInTestMode) {
				ShowNoVideoAlert(options);
				return;
			}

			// The options are stored before ShowRewardedVideo because the SDK callbacks read them;
			// audio paused here is resumed on close or on show failure.
			currentVideoAdOptions = options;
			Lime.AudioSystem.PauseAll ();
			IronSource.ShowRewardedVideo(options.Location.ToString());
		}

		private static void ValidateIntegration() {
			IntegrationHelper.ValidateIntegration(Lime.ActivityDelegate.Instance.Activity);
		}

		private static void ToggleVideoAdTesting() {
			testMode = !testMode;
			if (testMode) {
				adReady = true;
			} else {
				// Leaving test mode resyncs adReady with the SDK, since entering it overwrote
				// adReady with true.
				adReady = IronSource.IsRewardedVideoAvailable;
			}
		}

		private static void ToggleShowVideoInTestMode() {
			showVideoInTestMode = !showVideoInTestMode;
		}

		private static string VideoAdDebugInfo() {
			string info = string.Empty;
			foreach (VideoLocation location in Enum.GetValues(typeof(VideoLocation))) {
				// Relies on NoVideoReason having just been set by the IsAdReady call for this same
				// location.
				info += location + ": " + (IsAdReady(location) ? "Ready" : NoVideoReason) + "\n";
			}
			return info;
		}

		private static void ShowNoVideoAlert(VideoAdOptions options) {
			Dialog dialog;
			if (!Toolbox.IsNetworkAvailable()) {
				dialog = new NoInternetConnectionDialog();
			} else {
				dialog = new AlertDialog("[]No video available at the time.".Localize());
			}
			dialog.Closed += () => {
				if (options.OnFailed != null)
						options.OnFailed();
			};
		}

		public static void AddVideoAdDebugMenu(Menu menu) {
			Section section = menu.Section("Video Ads");
			section.Item("Validate IronSource", ValidateIntegration);
			section.Item("Show Current Status", () => new AlertDialog(VideoAdDebugInfo()));
			Section playList = section.SubSection("Play Ad (Skip Checks)");
			// Each item captures its own foreach variable, so it plays that location. ByForce
			// skips the readiness checks but not the test-mode confirmation or the network check.
			foreach (VideoLocation location in Enum.GetValues(typeof(VideoLocation)))
				playList.Item(location.ToString(), () => PlayAd(new VideoAdOptions {
					Location = location, ByForce = true,					
				}));
			
			// Labels reflect the flags when the menu is built, and the show-video toggle is
			// offered only while test mode is on.
			var testModeItem = testMode ? "Turn test mode off" : "Turn test mode on";
			section.Item(testModeItem, ToggleVideoAdTesting);
			if (testMode) {
				var showVideoItem = showVideoInTestMode ? "Hide video in test mode" : "Show video in test mode";
				section.Item(showVideoItem, ToggleShowVideoInTestMode);
			}
		}

		/// <summary>
		/// A single instance is registered in Init, so wasClosed and closedOptions persist from one
		/// ad to the next.
		/// </summary>
		private class IronSourceRewardVideoListener: Java.Lang.Object, IRewardedVideoListener {
			private bool wasClosed = false;
			private VideoAdOptions closedOptions = null;

			public void OnRewardedVideoAdClicked(Placement p0) {
				Lime.Logger.Write(string.Format("IronSource - Ad Clicked - {0}", p0.PlacementName));
				if (currentVideoAdOptions.OnClicked != null)
					currentVideoAdOptions.OnClicked();
			}

			/// <summary>
			/// Close and reward may arrive in either order. Both are handled on the main thread,
			/// and the options are cleared once the ad has closed.
			/// </summary>
			public void OnRewardedVideoAdClosed() {
				Lime.Logger.Write("IronSource - Ad Closed");
				
				Lime.Application.InvokeOnMainThread(
					() => {
						Lime.AudioSystem.ResumeAll ();
						if (currentVideoAdOptions.OnClosed != null)
							currentVideoAdOptions.OnClosed();
						wasClosed = true;
						FinalizeIfNecessary();
					});
			}

			public void OnRewardedVideoAdEnded() {
				Lime.Logger.Write("IronSource - Ad Ended");
				if (currentVideoAdOptions.OnEnded != null)
					currentVideoAdOptions.OnEnded();
			}

			public void OnRewardedVideoAdOpened() {
				Lime.Logger.Write("IronSource - Ad Opened");
				if (currentVideoAdOptions.OnOpened != null)
					currentVideoAdOptions.OnOpened();
			}

			public void OnRewardedVideoAdRewarded(Placement p0) {
				Lime.Logger.Write(string.Format("IronSource - Ad Rewarded - {0} with {1}({2})", p0.PlacementName, p0.RewardName, p0.RewardAmount));
				LorvozaGameReporting.SharedInstance().LogRewardedVideoSeenWithProvider("ironsource", p0.PlacementName);
				Lime.Application.InvokeOnMainThread(
					() => {
						// Falls back to closedOptions when the close callback has already run and
						// cleared currentVideoAdOptions.
						var options = currentVideoAdOptions ?? closedOptions;
						if (options.OnRewardReceived != null)
							options.OnRewardReceived();
						// The view time and daily count recorded here feed the cooldown and
						// daily-limit checks in IsAdReady, and Save persists them.
						The.Progress.AdVideoLastViews[options.Location] = TimeServer.GetTime();
						The.Progress.RewardedVideoDailyViews += 1;
						The.ApplicationData.Save();
						FinalizeIfNecessary();
					});
			}

			public void OnRewardedVideoAdShowFailed(IronSourceError p0) {
				Lime.Logger.Write(string.Format("IronSource - Show Failed - {0}", p0.ErrorMessage));
				if (currentVideoAdOptions.OnFailed != null)
					currentVideoAdOptions.OnFailed();
				// Clearing the options lets IsAdReady succeed again after a failed show; unlike
				// close and reward, this is not marshalled to the main thread.
				currentVideoAdOptions = null;
				Lime.AudioSystem.ResumeAll ();
			}

			public void OnRewardedVideoAdStarted() {
				Lime.Logger.Write("IronSource - Ad Started");
				if (currentVideoAdOptions.OnStarted != null)
					currentVideoAdOptions.OnStarted();
			}

			public void OnRewardedVideoAvailabilityChanged(bool p0) {
				Lime.Logger.Write(string.Format("IronSource - Video Availability changed to {0}", p0.ToString()));
				// Overwrites adReady even in test mode, where ToggleVideoAdTesting had forced it
				// true.
				adReady = p0;
			}

			/// <summary>
			/// If close runs first, its call moves the options into closedOptions and clears
			/// currentVideoAdOptions, and the later reward uses closedOptions. If the reward runs
			/// first, its call does nothing and the later close clears the options.
			/// </summary>
			private void FinalizeIfNecessary() {
				if (wasClosed) {
					closedOptions = currentVideoAdOptions;
					currentVideoAdOptions = null;
					wasClosed = false;
				}
			}
		}

		public enum VideoLocation {
			ReduceTime,
			ContinuePlaying
		}
	}
}
