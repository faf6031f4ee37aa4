// Stand-in for the ironSource mediation SDK: no rewarded video is available unless a test's own call makes one available.
using System;
using System.Collections.Generic;
using Android.App;
using Com.Ironsource.Mediationsdk.Logger;
using Com.Ironsource.Mediationsdk.Model;
using Com.Ironsource.Mediationsdk.Sdk;

namespace Com.Ironsource.Mediationsdk
{
	public static class IronSource
	{
		static readonly object sync = new object();
		static readonly HashSet<string> cappedPlacements = new HashSet<string>();
		static IRewardedVideoListener rewardedVideoListener;
		static Placement availableVideo;

		public static string AppKey { get; private set; }
		public static bool IsInitialized { get; private set; }
		public static bool? Consent { get; private set; }
		public static bool IsPaused { get; private set; }

		/// <summary>
		/// The activity is ignored and no ad network starts. The SDK begins loading rewarded videos
		/// after init; here a video becomes available only through SetRewardedVideoAvailable.
		/// </summary>
		public static void Init(Activity activity, string appKey)
		{
			AppKey = appKey;
			IsInitialized = true;
		}

		public static void SetConsent(bool consent)
		{
			Consent = consent;
		}

		public static void OnPause(Activity activity)
		{
			IsPaused = true;
		}

		public static void OnResume(Activity activity)
		{
			IsPaused = false;
		}

		public static void SetRewardedVideoListener(IRewardedVideoListener listener)
		{
			lock (sync) {
				rewardedVideoListener = listener;
			}
		}

		public static void RemoveRewardedVideoListener()
		{
			lock (sync) {
				rewardedVideoListener = null;
			}
		}

		public static bool IsRewardedVideoAvailable
		{
			get {
				lock (sync) {
					return IsInitialized && availableVideo != null;
				}
			}
		}

		/// <summary>
		/// Only placements capped through SetPlacementCapped count here. Capping and pacing set in
		/// the ironSource configuration play no part.
		/// </summary>
		public static bool IsRewardedVideoPlacementCapped(string placementName)
		{
			lock (sync) {
				return cappedPlacements.Contains(placementName);
			}
		}

		/// <summary>
		/// For tests only: makes one rewarded video available (or none), with the reward it
		/// gives, and tells the listener.
		/// </summary>
		public static void SetRewardedVideoAvailable(bool available, string rewardName = "Reward", int rewardAmount = 1)
		{
			IRewardedVideoListener listener;
			lock (sync) {
				availableVideo = available ? new Placement(null, rewardName, rewardAmount) : null;
				listener = rewardedVideoListener;
			}
			listener?.OnRewardedVideoAvailabilityChanged(available);
		}

		/// <summary>
		/// For tests only: caps or uncaps a placement.
		/// </summary>
		public static void SetPlacementCapped(string placementName, bool capped)
		{
			lock (sync) {
				if (capped) {
					cappedPlacements.Add(placementName);
				} else {
					cappedPlacements.Remove(placementName);
				}
			}
		}

		/// <summary>
		/// Plays the available video at once: it opens, starts, ends, rewards the placement and
		/// closes, and then no video is available any more. With none available the show fails.
		/// </summary>
		public static void ShowRewardedVideo(string placementName)
		{
			IRewardedVideoListener listener;
			Placement video;
			lock (sync) {
				listener = rewardedVideoListener;
				video = IsInitialized ? availableVideo : null;
				if (video != null && !cappedPlacements.Contains(placementName)) {
					availableVideo = null;
				}
			}
			if (listener == null) {
				return;
			}
			if (video == null) {
				listener.OnRewardedVideoAdShowFailed(new IronSourceError(IronSourceError.ErrorCodeNoAdsToShow, "No ads to show"));
				return;
			}
			if (IsRewardedVideoPlacementCapped(placementName)) {
				listener.OnRewardedVideoAdShowFailed(new IronSourceError(IronSourceError.ErrorCodePlacementCapped, "Placement " + placementName + " is capped"));
				return;
			}
			var placement = new Placement(placementName, video.RewardName, video.RewardAmount);
			// Every callback below runs on the calling thread, one after another, before
			// ShowRewardedVideo returns. In the SDK they come as the ad opens, plays and closes.
			listener.OnRewardedVideoAdOpened();
			listener.OnRewardedVideoAdStarted();
			listener.OnRewardedVideoAdEnded();
			listener.OnRewardedVideoAdRewarded(placement);
			listener.OnRewardedVideoAdClosed();
			listener.OnRewardedVideoAvailabilityChanged(false);
		}
	}
}

namespace Com.Ironsource.Mediationsdk.Model
{
	public class Placement : Java.Lang.Object
	{
		public Placement(string placementName, string rewardName, int rewardAmount)
		{
			PlacementName = placementName;
			RewardName = rewardName;
			RewardAmount = rewardAmount;
		}

		public string PlacementName { get; }
		public string RewardName { get; }
		public int RewardAmount { get; }

		public override string ToString()
		{
			return PlacementName + ": " + RewardName + " x" + RewardAmount;
		}
	}
}

namespace Com.Ironsource.Mediationsdk.Logger
{
	public class IronSourceError : Java.Lang.Object
	{
		public const int ErrorCodeNoAdsToShow = 509;
		public const int ErrorCodePlacementCapped = 524;

		public IronSourceError(int errorCode, string errorMessage)
		{
			ErrorCode = errorCode;
			ErrorMessage = errorMessage;
		}

		public int ErrorCode { get; }
		public string ErrorMessage { get; }

		public override string ToString()
		{
			return "errorCode:" + ErrorCode + ", errorMessage:" + ErrorMessage;
		}
	}
}

namespace Com.Ironsource.Mediationsdk.Sdk
{
	public interface IRewardedVideoListener : Android.Runtime.IJavaObject
	{
		void OnRewardedVideoAdClicked(Placement placement);
		void OnRewardedVideoAdClosed();
		void OnRewardedVideoAdEnded();
		void OnRewardedVideoAdOpened();
		void OnRewardedVideoAdRewarded(Placement placement);
		void OnRewardedVideoAdShowFailed(IronSourceError error);
		void OnRewardedVideoAdStarted();
		void OnRewardedVideoAvailabilityChanged(bool available);
	}
}

namespace Com.Ironsource.Mediationsdk.Integration
{
	public static class IntegrationHelper
	{
		/// <summary>
		/// Reports on the console whether the SDK was set up; there are no adapters to check.
		/// </summary>
		public static void ValidateIntegration(Activity activity)
		{
			Console.WriteLine("IronSource integration: " + (IronSource.IsInitialized ? "initialized with app key " + IronSource.AppKey : "not initialized") + ", no ad network adapters");
		}
	}
}
