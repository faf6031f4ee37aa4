/*
 * Simulated social manager for platforms without social support, which never contacts a server.
 * Connecting and syncing wait three seconds and then raise Synced on the main thread. connected
 * and syncing are its only state. Social actions show a not-supported alert instead of doing
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lime;
using SpaceRanger;
using Action = System.Action;
using Vector2 = Lime.Vector2;
using Task = System.Threading.Tasks.Task;


namespace Match.SocialManager
{
	public class WinSocialManager : global::Match.SocialManager.ISocialManager
	{
		private readonly object locker = new object();

		public event Action<bool, bool> ProgressLoaded;
		public event Action SyncStarted;
		public event Action Synced;
		public event Action LoggedOut;

		/// <summary>
		/// These helpers let outside code raise the events, which C# allows only inside the
		/// declaring class.
		/// </summary>
		public void OnProgressLoaded(bool obj, bool localPreserved)
		{
			if (ProgressLoaded != null)
				ProgressLoaded(obj, localPreserved);
		}

		public void OnSyncStarted()
		{
			if (SyncStarted != null)
				SyncStarted();
		}

		public void OnSynced()
		{
			if (Synced != null)
				Synced();
		}

		public void OnLoggedOut()
		{
			if (LoggedOut != null)
				LoggedOut();
		}

		bool connected;
		bool syncing;

		public void StartUp()
		{
		}

		/// <summary>
		/// Acts only when connected: it clears the social database and raises LoggedOut.
		/// </summary>
		public void LogOut()
		{
			if (connected)
			{
				connected = false;
				global::Match.The.SocialDatabase.Clear();
				LoggedOut.SafeInvoke();
			}
		}

		/// <summary>
		/// syncing is set at once, so calls during the three-second delay are ignored; the delayed
		/// callback clears it and raises Synced.
		/// </summary>
		public void TrySync()
		{
			if (connected && !syncing)
			{
				syncing = true;
				RunWithDelay(() =>
					{
						syncing = false;
						Synced.SafeInvoke();
					});
			}
		}

		/// <summary>
		/// The Task.Delay continuation runs off the main thread, so act is sent back with
		/// InvokeOnMainThread; the returned task is not kept.
		/// </summary>
		static void RunWithDelay(Action act)
		{
			Task.Delay(3000).ContinueWith(t => Lime.Application.InvokeOnMainThread(act));
		}

		/// <summary>
		/// Always false, because the simulated sync cannot be cancelled.
		/// </summary>
		public bool TryStopSync()
		{
			return false;
		}

		public void ShowLoginOrStatusDialog(string origin = "")
		{
			RequestFacebookConnection();
		}

		/// <summary>
		/// Ignored while already connected or waiting. After the delay, it sets connected, stores a
		/// fixed access token in the social database and raises Synced.
		/// </summary>
		public void RequestFacebookConnection()
		{
			if (!connected && !syncing)
			{
				syncing = true;
				RunWithDelay(() =>
					{
						connected = true;
						syncing = false;
						global::Match.The.SocialDatabase.AccessToken = "123";
						Synced.SafeInvoke();
					});
			}
		}

		public void NotifyAboutProgressLoaded(bool manual, bool localPreserved)
		{
		}

		public IEnumerator<object> OpenFacebookSession(float timeout, bool needPublishPermissions)
		{
			yield return null;
		}

		public void Dispose()
		{
		}

		public bool IsSyncing
		{
			get { return syncing; }
		}

		public bool ShouldDisplaySyncingProcess
		{
			get { return false; }
		}

		public bool IsConnected
		{
			get { return connected; }
		}

		public void LoginGameServer()
		{
		}

		public bool GetIsAnonymous()
		{
			return false;
		}

		public void DoDeleteObject(string objectId)
		{
		}

		/// <summary>
		/// Unlike the other actions, it waits for the alert to disappear and then reports false
		/// through invited when given.
		/// </summary>
		public IEnumerator<object> InviteFriends(TaskResult<bool> invited = null)
		{
			yield return new AlertDialog("Social features are not supported on this platform.").WaitForDisappear();
			if (invited != null)
				invited.Value = false;
		}

		/// <summary>
		/// The remaining actions show the alert without waiting for it and finish after one frame.
		/// </summary>
		public IEnumerator<object> InviteFriendsViaRequest(Action successHandler = null)
		{
			new AlertDialog("Social features are not supported on this platform.");
			yield return null;
		}

		public IEnumerator<object> SendGroupRequest(global::Match.Social.SocialRequestType requestType, string[] userIds = null, Action successHandler = null)
		{
			new AlertDialog("Social features are not supported on this platform.");
			yield return null;
		}

		public IEnumerator<object> SendRequest(global::Match.Social.SocialRequestType requestType, int maxRecipients = 0, string userId = null, Action successHandler = null, bool isInvite = false)
		{
			new AlertDialog("Social features are not supported on this platform.");
			yield return null;
		}

		public IEnumerator<object> PostUserWall(string caption, string description, string userId = null, string icon = null, Action onSuccess = null)
		{
			new AlertDialog("Social features are not supported on this platform.");
			yield return null;
		}

		public IEnumerator<object> PostVideo(string title, string name, string description, string video, List<string> userIds = null)
		{
			new AlertDialog("Social features are not supported on this platform.");
			yield return null;
		}

		public IEnumerator<object> DeleteObject(string objectId, TaskResult<bool> result = null)
		{
			new AlertDialog("Social features are not supported on this platform.");
			yield return null;
		}

		public IEnumerator<object> LoadRequests()
		{
			new AlertDialog("Social features are not supported on this platform.");
			yield return null;
		}

		public void CheckFacebookStaleness()
		{
			new AlertDialog("Social features are not supported on this platform.");
		}
	}
}
