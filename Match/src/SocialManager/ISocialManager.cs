/*
 * Contract for a social service that logs in and out, syncs progress, opens a Facebook session and
 * sends requests, invites, wall posts and videos. Long-running operations return
 * IEnumerator<object>, so the caller steps through them over time. Their outcomes come back
 * through a TaskResult<bool> or a success callback rather than a return value. Events report when
 * a sync starts or ends, when the user logs out and when progress is loaded, and the manager is
 * disposable.
 */
using System;
using System.Collections.Generic;
using Match.Social;
using Lime;

namespace Match.SocialManager
{
	public interface ISocialManager : IDisposable
	{
		void StartUp();
		void LogOut();
		void TrySync();
		bool TryStopSync();
		void ShowLoginOrStatusDialog(string origin = "");
		void RequestFacebookConnection();
		void NotifyAboutProgressLoaded(bool manual, bool localPreserved);
		IEnumerator<object> OpenFacebookSession(float timeout, bool needPublishPermissions);
		void LoginGameServer();
		void DoDeleteObject(string objectId);
		IEnumerator<object> InviteFriends(TaskResult<bool> invited = null);
		IEnumerator<object> InviteFriendsViaRequest(Action successHandler = null);
		IEnumerator<object> SendRequest(SocialRequestType requestType, int maxRecipients = 0, string userId = null, Action successHandler = null, bool isInvite = false);
		IEnumerator<object> SendGroupRequest(SocialRequestType requestType, string[] userIds = null, Action successHandler = null);
		IEnumerator<object> PostUserWall(string caption, string description, string userId = null, string icon = null, Action onSuccess = null);
		IEnumerator<object> PostVideo(string title, string name, string description, string video, List<string> userIds = null);
		IEnumerator<object> DeleteObject(string objectId, TaskResult<bool> result = null);
		IEnumerator<object> LoadRequests();
		void CheckFacebookStaleness();
		/// <summary>
		/// The two flags have the same shape as the manual and localPreserved pair passed to
		/// NotifyAboutProgressLoaded.
		/// </summary>
		event Action<bool, bool> ProgressLoaded;
		event Action SyncStarted;
		event Action Synced;
		event Action LoggedOut;
		bool IsSyncing { get; }
		bool ShouldDisplaySyncingProcess { get; }
		bool IsConnected { get; }
		bool GetIsAnonymous();
	}
}
