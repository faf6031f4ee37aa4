/*
 * Abstract base for the social login layer, with subclasses supplying login, user info and
 * Facebook access. Background work runs as coroutines on WorkFlow, which advances only once
 * SetupWorkflow attaches it to a window's update. DoSyncTask syncs game progress with remote
 * storage, shows any errors and refreshes the social database, then always closes the connecting
 * dialog and raises Synced. LogOut stops all work, clears social data and switches to a reset
 * guest progress. A separate async loop polls every five seconds for a changed avatar picture.
 */
using Lime;
using Newtonsoft.Json;
using SpaceRanger;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;
using Match.Statistics;

namespace Match.SocialManager
{
    public abstract class CommonSocialManager : Match.SocialManager.ISocialManager
    {
        public const string ProviderFacebook = "Facebook";
        public const string ProviderTwitter = "Twitter";
        public const string ProviderGPlus = "GPlus";

        public event Action<bool, bool> ProgressLoaded;
        public event Action SyncStarted;
        public event Action Synced;
        public event Action LoggedOut;

        /// <summary>
        /// Every caller shares this single AndroidSocialManager instance.
        /// </summary>
        public static readonly CommonSocialManager Instance = new AndroidSocialManager();

        protected TaskList WorkFlow { get; private set; } = new TaskList();
        /// <summary>
        /// IsSyncing counts any queued task, not only syncs, so a queued DeleteObject or social
        /// database update also makes it true and blocks TrySync.
        /// </summary>
        public bool IsSyncing { get { return WorkFlow.Count > 0; } }
        public bool IsLoggedIn { get { return GetIsLoggedIn(); } }
        public bool IsAnonymous { get { return GetIsAnonymous(); } }
        public bool ShouldDisplaySyncingProcess { get; protected set; }
        public bool IsConnected { get { return GetIsConnected(); } }

        public CommonSocialManager()
        {
        }

        public static void ShowNotImplementedMessage()
        {
            new AlertDialog("[912]Maintenance\n\nSorry, this feature will be available in next update. Please try again later.");
        }

        public void StartUp()
        {
            this.RaveStartUp();
        }
        protected abstract bool GetIsConnected();

        public void LoginGameServer()
        {
        }

        public abstract void ShowLoginOrStatusDialog(string origin = "");

        protected abstract void RaveStartUp();
        protected abstract void RaveLogOut();
        protected abstract bool GetIsLoggedIn();
        public abstract bool GetIsAnonymous();
        protected abstract UserInfoEx GetUserInfo();
        protected abstract IEnumerator<object> UpdateRaveUser(Action successCallback);
        protected abstract IEnumerator<object> LoginRaveUser(string providerName, Action<bool> successCallback);
        protected abstract void ShowRaveLogin();
        protected abstract void ShowRaveAccountInfo();
        protected abstract void ConnectToFacebook();
        protected abstract string GetFacebookAccessToken();

        protected virtual void ClearSocialDatabase()
        {
            // Me is replaced and the rest cleared under the SocialDatabase lock, the same lock
            // that user info and avatar updates take.
            lock (Match.The.SocialDatabase)
            {
                Match.The.SocialDatabase.Me = new Social.SocialUser();
                Match.The.SocialDatabase.Clear();
            }
        }

        public virtual void LogOut()
        {
            this.RaveLogOut();
            Logger.Write("Rave user log out");

            // Every queued task is dropped, including a running sync, before social data and
            // progress are replaced below.
            WorkFlow.Stop();
            CanStopSyncFunc = null;

            Kontagent.FireEvent(Kontagent.Category.Social, "connect", "", Statistics.Kontagent.StatsAction.Logout, 0,
                new GroupStandard(),
                new GroupUserStats(Match.The.Progress),
                new GroupFlags(),
                new GroupAbTest());

            this.ClearSocialDatabase();
            Match.The.SocialDatabase.Save();

            // The guest profile is removed from ProfilesDB before switching to "[guest]". The
            // reset action depends on whether the current progress is still at unskippable
            // tutorial levels.
            bool progressLoaded = false;
            lock (Match.The.ApplicationData)
            {
                ApplicationData.Instance.ProfilesDB.Remove("[guest]");
                progressLoaded = Match.The.ApplicationData.SwitchProgress("[guest]",
                    Match.The.Progress.IsProgressAtUnskippableTutorialLevels
                        ? NewProgressAction.ResetForTutorial
                        : NewProgressAction.Reset);
            }

            (ApplicationData.Instance as ApplicationData).OverridedPlayerName = null;
            // Progress is saved and ProgressLoaded(true, false) is raised only when SwitchProgress
            // reports a loaded progress; LoggedOut fires either way.
            if (progressLoaded)
            {
                ApplicationData.Instance.Save();
                if (this.ProgressLoaded != null)
                    this.ProgressLoaded(true, false);
            }

            if (LoggedOut != null)
                LoggedOut();
        }

        public abstract bool IsFacebookTokenStale();

        /// <summary>
        /// Cleared by PromptSignIn.
        /// </summary>
        protected bool facebookTokenStale = false;

        public abstract void CheckFacebookStaleness();

        /// <summary>
        /// Tags the sync queued by UpdateUserInfo, so repeated calls add at most one such task
        /// while one is pending.
        /// </summary>
        private readonly object updateUserInfoTag = new object();

        /// <summary>
        /// Does nothing while any task is queued or when no user is logged in.
        /// </summary>
        public void TrySync()
        {
            if (!IsSyncing && IsLoggedIn)
                WorkFlow.Add(DoSyncTask(false));
        }

        /// <summary>
        /// When set and returning true, TryStopSync may cancel current work; null means the work
        /// cannot be stopped. DoSyncTask clears it at its start and end.
        /// </summary>
        protected System.Func<bool> CanStopSyncFunc { get; set; } = null;

        /// <summary>
        /// Returns false when nothing is queued, when no stop check is set, or when the check
        /// refuses; on success every queued task is stopped, not only the sync.
        /// </summary>
        public bool TryStopSync()
        {
            if (IsSyncing && (CanStopSyncFunc != null) && CanStopSyncFunc())
            {
                WorkFlow.Stop();
                CanStopSyncFunc = null;
                return true;
            }
            return false;
        }
        public void NotifyAboutProgressLoaded(bool manual, bool localPreserved)
        {
            ProgressLoaded?.Invoke(manual, localPreserved);
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Shows the sign-in alert at most once per local calendar day, or every time with cheats
        /// enabled. The date is saved before the dialog opens, and closing the dialog starts
        /// ConnectToFacebook.
        /// </summary>
        public void PromptSignIn()
        {
            facebookTokenStale = false;

            if (ApplicationData.Instance.PromptFacebookSignInDate.Date != DateTime.Now.Date || Globals.CheatsEnabled)
            {
                Match.The.ApplicationData.PromptFacebookSignInDate = DateTime.Now;
                Match.The.ApplicationData.Save();

                var dialog = new AlertDialog("[7049]We're upgrading your Facebook experience. Please sign in again, and we'll send you right back to where you left off!");
                dialog.Closed += () => { this.ConnectToFacebook(); };
            }
        }

        private ConnectingDialog connecting = null;
        /// <summary>
        /// Skipped before the asset bundle is initialized and while a dialog is already shown, so
        /// at most one ConnectingDialog exists; EndConnectionDialog closes it and also runs in
        /// DoSyncTask's finally block.
        /// </summary>
        protected void StartConnectionDialog()
        {
            if (!Lime.AssetBundle.Initialized || (connecting != null))
                return;
            connecting = new ConnectingDialog();
        }

        protected void EndConnectionDialog()
        {
            connecting?.Close();
            connecting = null;
        }

        protected void UpdateUserInfo()
        {
            // The user's id fills both Id and RaveId of SocialDatabase.Me.
            var userInfo = this.GetUserInfo();

            lock (Match.The.SocialDatabase)
            {
                Match.The.SocialDatabase.Me.Id = userInfo.RaveId;
                Match.The.SocialDatabase.Me.RaveId = userInfo.RaveId;
                Match.The.SocialDatabase.Me.Name = userInfo.userName;
                Match.The.SocialDatabase.Me.Email = userInfo.email;
                Match.The.SocialDatabase.Me.PictureURL = userInfo.PictureURL;
            }



            // The returned task is not awaited, so the avatar download continues while the rest of
            // this method runs.
            RefreshRaveAvatarAsync(Match.The.SocialDatabase.Me, userInfo.PictureURL);

            // With a Facebook id, a non-null token replaces the stored one. If any token is held
            // afterwards, new or earlier, a social database update is queued. Without a Facebook
            // id, the social database is cleared and saved.
            if (userInfo.facebookId != null)
            {
                lock (Match.The.SocialDatabase)
                {
                    var accessToken = GetFacebookAccessToken();
                    if (accessToken != null)
                        Match.The.SocialDatabase.AccessToken = accessToken;
                }
                Match.The.SocialDatabase.Save();
                if (Match.The.SocialDatabase.AccessToken != null)
                {
                    WorkFlow.Add(Match.The.SocialActionsManager.UpdateSocialDatabase());
                }
            }
            else
            {
                Match.The.SocialDatabase.Clear();
                Match.The.SocialDatabase.Save();
            }

            // A tagged sync is queued only if none is pending; conditional config parameters are
            // then reloaded and LoginGameServer is called.
            if (!WorkFlow.AnyTagged(updateUserInfoTag))
                WorkFlow.Add(DoSyncTask(false), updateUserInfoTag);
            CfgManager.ReloadConditionalParameters();
            LoginGameServer();
        }

        /// <summary>
        /// Assigned only by SetupWorkflow when null, so one polling loop runs per manager.
        /// </summary>
        Task pollAvatarTask = null;

        /// <summary>
        /// Every five seconds compares the current picture URL with the saved AvatarPictureURL; a
        /// different non-empty URL is stored and its avatar force-downloaded. Missing user info or
        /// an empty URL only waits. The loop never exits.
        /// </summary>
        async Task PollIfNeedRefreshAvatarAsync()
        {
            while (true)
            {
                var userInfo = this.GetUserInfo();
                var value = userInfo?.PictureURL;
                if (!string.IsNullOrEmpty(value) && ApplicationData.Instance.AvatarPictureURL != value)
                {
                    ApplicationData.Instance.AvatarPictureURL = value;

                    await RefreshRaveAvatarAsync(Match.Social.SocialDatabase.Instance.Me, value, true);
                }
                await Task.Delay(TimeSpan.FromSeconds(5));
            }
        }

        /// <summary>
        /// Downloads only when forced, when no bitmap is cached, or when the cached one is over a
        /// day old, e.g. a timestamp 25 hours back triggers a reload. A non-OK status keeps the old
        /// bitmap and timestamp. An empty URL clears the bitmap instead.
        /// </summary>
        static async Task RefreshRaveAvatarAsync(Social.SocialUser user, string pictureURL, bool force = false)
        {
            if (!string.IsNullOrEmpty(pictureURL))
            {
                var forceRefreshTimeSpan = TimeSpan.FromDays(1);
                if (force || user.AvatarBitmap == null || DateTime.UtcNow - user.AvatarTimestamp > forceRefreshTimeSpan)
                {
                    Logger.Write("Loading avatar");
                    var request = await (The.HttpClient.GetBytesAsync(pictureURL));
                    if(request.Status == GameHttpClient.StatusCode.Ok)
                    {
                        lock (The.SocialDatabase)
                        {
                            user.AvatarTimestamp = DateTime.UtcNow;
                            user.AvatarBitmap = request.Value;
                            user.InvalidateAvatarTexture();
                        }
                    }
                    Logger.Write("Avatar loaded");
                }
            }
            else
            {
                lock (The.SocialDatabase)
                {
                    user.AvatarBitmap = null;
                    user.InvalidateAvatarTexture();
                    Logger.Write("Avatar cleared");
                }
            }
        }
        
        protected IEnumerator<object> DoSyncTask(bool forceNetworkMessages, bool forceFacebook = false)
        {
            // Yields one frame at a time while PlayerAge equals -1, so nothing below runs until
            // that value changes.
            while (Match.The.Progress.PlayerAge == -1)
                yield return null;

            if (SyncStarted != null)
                SyncStarted();

            Logger.Write("Syncing...");

            // The error, stop check and display flag are reset so state from a previous run does
            // not carry into this one.
            RemoteStorage.SyncError = null;
            CanStopSyncFunc = null;
            ShouldDisplaySyncingProcess = false;

            try
            {
                if (Toolbox.IsNetworkAvailable())
                {
                    if (IsLoggedIn)
                    {
                        ShouldDisplaySyncingProcess = true;

                        SyncStarted.SafeInvoke();

                        yield return WaitForRaveInit();
                        var userInfo = GetUserInfo();
                        // If the logged-in id differs from the progress owner, the new-user sync
                        // path runs; otherwise the regular sync for the same owner runs.
                        if (userInfo.RaveId != Match.The.ApplicationData.ProgressOwner)
                            yield return RemoteStorage.SyncGameProgressForNewUser(userInfo.RaveId, userInfo, false);
                        else
                            yield return RemoteStorage.SyncGameProgress(userInfo.RaveId, userInfo);

                        Logger.Write("My owner of the progress is {0}", The.ApplicationData.ProgressOwner);

                        if (RemoteStorage.SyncError != null)
                        {
                            Logger.Write("Synced with error: {0}", RemoteStorage.SyncError);

                            // That exact error text selects the unsupported version dialog; any
                            // other error shows the network error message, with
                            // forceNetworkMessages passed through.
                            if (RemoteStorage.SyncError == "<UnsupportedServerProgressVersion>")
                                yield return UnsupportedServerProgressVersion.Show();
                            else
                                yield return The.ApplicationData.ShowNetworkErrorMessage(forceNetworkMessages);
                        }
                        else
                        {
                            Logger.Write("Synced");
                            The.ApplicationData.ClearNetworkErrorMessage();
                            The.ApplicationData.CleaServersAreUnreachableMessage();
                        }

                        if (Match.The.SocialDatabase.AccessToken != null)
                            yield return Match.The.SocialActionsManager.UpdateSocialDatabase();
                        else
                            Logger.Write("No facebook access token, skipping database update");
                    }
                }
                else
                {
                    yield return The.ApplicationData.ShowNetworkErrorMessage(forceNetworkMessages);
                }
            }
            finally
            {
                // A finally block in an iterator runs when it finishes or is disposed, so the
                // dialog is closed and Synced raised even when the sync ends early.
                EndConnectionDialog();

                if (Synced != null)
                    Synced();

                CanStopSyncFunc = null;
                ShouldDisplaySyncingProcess = false;
            }
        }

        /// <summary>
        /// The default waits one frame; subclasses can override it to wait for their own
        /// initialization.
        /// </summary>
        protected virtual IEnumerable<object> WaitForRaveInit()
        {
            yield return null;
        }

        public abstract IEnumerator<object> InviteFriends(TaskResult<bool> invited = null);
        public abstract IEnumerator<object> InviteFriendsViaRequest(Action successHandler = null);

        public abstract IEnumerator<object> SendRequest(Social.SocialRequestType requestType, int maxRecipients = 0, string userId = null, Action successHandler = null, bool isInvite = false);


        public abstract IEnumerator<object> SendGroupRequest(Social.SocialRequestType requestType, string[] userIds = null, Action successHandler = null);




        /// <summary>
        /// A running sync must first be stopped through TryStopSync; if it refuses, the request is
        /// dropped.
        /// </summary>
        public virtual void RequestFacebookConnection()
        {
            if (IsSyncing && !TryStopSync())
                return;

            ConnectToFacebook();
        }

        IEnumerator<object> OpenStoppableFacebookSession(float timeout, bool needPublishPermissions)
        {
            // Lets TryStopSync cancel work while the session opens, and is cleared again once it
            // returns.
            CanStopSyncFunc = () => true;
            yield return OpenFacebookSession(timeout, needPublishPermissions);

            CanStopSyncFunc = null;
        }

        /// <summary>
        /// Succeeds at once when a non-empty token is available, storing it under the lock.
        /// Otherwise it counts the timeout down by each frame's delta, e.g. 5 seconds at 0.016 s
        /// frames takes about 313 frames, then logs a timeout.
        /// </summary>
        public virtual IEnumerator<object> OpenFacebookSession(float timeout, bool needPublishPermissions)
        {
            Logger.Write("Opening Facebook session.");
            var needWaiting = true;
            var result = false;

            var token = GetFacebookAccessToken();
            if (!string.IsNullOrEmpty(token))
            {
                lock (The.SocialDatabase)
                    The.SocialDatabase.AccessToken = token;
                needWaiting = false;
                result = true;
            }

            while (needWaiting && (timeout > 0))
            {
                timeout -= Lime.Task.Current.Delta;
                yield return null;
            }

            if (needWaiting)
                Logger.Write("Facebook timed out.");
            else if (!result)
                Logger.Write("Failed to open Facebook session, using cached access token.");
            else
                Logger.Write("Facebook session opened, updated access token.");
            yield return null;
        }

        /// <summary>
        /// A null ex logs the success message if one is given; otherwise failMessage prefixes the
        /// exception text as "failMessage: message", or the bare message is logged.
        /// </summary>
        protected virtual void PrintActionResult(Exception ex, string successMessage, string failMessage)
        {
            if (ex == null)
            {
                if (successMessage != null)
                    Logger.Write(successMessage);
            }
            else
            {
                if (failMessage != null)
                    Logger.Write("{0}: {1}", failMessage, ex.Message);
                else
                    Logger.Write(ex.Message);
            }
        }

        public void DoDeleteObject(string objectId)
        {
            // Queued on WorkFlow, so it also makes IsSyncing true until it finishes.
            WorkFlow.Add(DeleteObject(objectId));
        }

        public abstract IEnumerator<object> PostUserWall(string caption, string description, string userId = null, string icon = null, Action onSuccess = null);

        public virtual IEnumerator<object> PostVideo(string title, string name, string description, string video, List<string> userIds = null)
        {
            yield return null;
        }

        public abstract IEnumerator<object> DeleteObject(string objectId, TaskResult<bool> result = null);

        public  abstract IEnumerator<object> LoadRequests();

        /// <summary>
        /// Queued coroutines advance only once WorkFlow.Update is hooked to the window's Updated
        /// event here; the avatar poll starts only on the first call.
        /// </summary>
        public void SetupWorkflow(WindowWidget world)
        {
            world.Updated += WorkFlow.Update;

            if (pollAvatarTask == null)
                pollAvatarTask = PollIfNeedRefreshAvatarAsync();
        }
}
}
