#if ANDROID || UNITY_ANDROID
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.OS;
using AndroidJavaObject = Android.Runtime.JavaObject;
using CO.Ravesocial.Bigfishscenepack;
using CO.Ravesocial.Sdk;
using CO.Ravesocial.Sdk.Connect;
using CO.Ravesocial.Sdk.Core;
using CO.Ravesocial.Sdk.Login;
using CO.Ravesocial.Sdk.UI.Scenes;
using Com.Dalrivel.Bfglib.Bfgreporting;
using Java.Lang;
using Lime;
using Match;
using Match.Social;
using Match.Statistics;
using Newtonsoft.Json;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Share.Model;
using Xamarin.Facebook.Share.Widget;
using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;
namespace Match.SocialManager
{
    public class AndroidSocialManager : CommonSocialManager
    {
        private bool isLoginCompleted;
        private bool userUpdated;
        private string providerName;
        private Action<bool> loginSuccessCallback;
        private Action updateSuccessCallback;

        private DateTime lastLoginTimestamp = DateTime.MinValue;

        public AndroidSocialManager()
        {
        }

        public override void Dispose()
        {
            RaveSocial.OnStop();
            base.Dispose();
        }

        public override void ShowLoginOrStatusDialog(string origin = "")
        {
            if (!Toolbox.IsNetworkAvailable())
            {
                Logger.Write("show login/status - no network");
                WorkFlow.Add(The.ApplicationData.ShowNetworkErrorMessage(false));
                return;
            }
            if (!RaveUsersProxy.Current.IsRaveInitialized)
            {
                Logger.Write("show login/status - Rave isn't initialized");
                WorkFlow.Add(The.ApplicationData.ShowServersAreUnreachableErrorMessage(false));
                return;
            }
            if(!IsLoggedIn)
            {
                if(IsSyncing && !TryStopSync())
                {
                    return;
                }
                LorvozaRave.SharedInstance().PresentSignIn(ActivityDelegate.Instance.Activity, origin);
            } else
            {
                LorvozaRave.SharedInstance().PresentProfile(ActivityDelegate.Instance.Activity, origin);
            }
        }

        protected override void RaveStartUp()
        {
            LorvozaRave.SharedInstance().SetupLoginStatusCallbackWithExternalCallback(new LoginStatusListener((status, e) =>
            {
                if (status == RaveLoginStatusListenerRaveLoginStatus.LoggedIn)
                {
                    string raveId = RaveUsersProxy.Current.RaveId;
                    bool didReturn = !RaveUsersProxy.Current.IsGuest && raveId == null;
                    bool recently = (DateTime.Now - lastLoginTimestamp).TotalSeconds < 5;
                    if (!RaveUsersProxy.Current.IsGuest && !didReturn && !recently)
                    {
                        lastLoginTimestamp = DateTime.Now;
                        Kontagent.FireEvent(Kontagent.Category.Social, "connect", (RaveUsersProxy.Current.FacebookId.IsNullOrWhiteSpace()) ? "email" : "facebook", Kontagent.StatsAction.Login, 0,
                            new GroupStandard(), new GroupUserStats(The.Progress), new GroupFlags(), new GroupAbTest());
                    }
                }
                if (status == RaveLoginStatusListenerRaveLoginStatus.LoggedOut)
                {
                    LogOut();
                }
                UpdateUserInfo();
            }));
        }

        protected override void ClearSocialDatabase()
        {
            lock(The.SocialDatabase)
            {
                The.SocialDatabase.Me = new SocialUser {Id = GetUserInfo().RaveId};
                The.SocialDatabase.Clear();
            }
        }

        protected override void RaveLogOut()
        {
            if(GetIsLoggedIn())
            {
                RaveSocial.LogOut();
            }
        }

        protected override bool GetIsLoggedIn()
        {
            return RaveUsersProxy.Current.IsCurrentAuthenticated && !RaveUsersProxy.Current.IsGuest;
        }

        public override bool GetIsAnonymous()
        {
            return RaveSocial.IsLoggedIn && RaveSocial.IsLoggedInAsGuest;
        }

        protected override bool GetIsConnected()
        {
            return IsLoggedIn && !string.IsNullOrEmpty(The.SocialDatabase.Me.RaveId);
        }
        
        protected override UserInfoEx GetUserInfo()
        {
            var raveUsers = RaveUsersProxy.Current;
            return raveUsers != null ? new UserInfoEx
            {
                RaveId = raveUsers.RaveId,
                PictureURL = raveUsers.PictureURL,
                email = raveUsers.Email,
                facebookId = raveUsers.FacebookId,
                userName = raveUsers.DisplayName
            } : new UserInfoEx
            {
                RaveId = RaveUsersProxy.Current.RaveId
            };
        }

        private void InitializePackListener(RaveException ex)
        {
            PrintActionResult(ex, "BigFish scene pack initialized", "Failed to initialize BigFish scene pack");
            if (IsLoggedIn)
            {
                UpdateUserInfo();
            }
            else
            {
                lock (The.SocialDatabase)
                {
                    The.SocialDatabase.Me.Id = RaveUsersProxy.Current.RaveId;
                }
            }
            facebookTokenStale = IsFacebookTokenStale();
        }

        public void InitilizeManagerAfterRaveInit()
        {
            if (IsLoggedIn)
            {
                UpdateUserInfo();
            }
            else
            {
                lock (The.SocialDatabase)
                {
                    The.SocialDatabase.Me.Id = RaveUsersProxy.Current.RaveId;
                }
            }
            facebookTokenStale = IsFacebookTokenStale();
        }

        private void LoggedInCallbackListener(bool isLoggedIn, RaveException ex)
        {
            if (isLoginCompleted)
            {
                return;
            }
            isLoginCompleted = true;

            if (isLoggedIn)
            {
                StartConnectionDialog();
                bool didFacebookLogin = !string.IsNullOrEmpty(RaveUsersProxy.Current.FacebookId);
                if(didFacebookLogin)
                {
                    Logger.Write("Logged in Rave with {0}", ProviderFacebook);
                    if(didFacebookLogin)
                    {
                        Toolbox.LogCustomPlacement("facebook_connect", Toolbox.CustomPlacementType.Default);
                    }
                }
                else
                {
                    Logger.Write("Logged into Rave with something else.");
                }
                UpdateUserInfo();
            }
            else
            {
                if (ex != null)
                {
                    Logger.Write("Rave login error: {0}", ex.Message);
                }
                else
                {
                    Logger.Write("Rave login cancelled.");
                }
            }
        }

        private void LoginSceneCallbackListener(bool isAnonymous, bool accountCreated, string providerType, bool cancelled, RaveException ex)
        {
            LoggedInCallbackListener(!isAnonymous, ex);
        }

        private void UpdateUserListener(RaveException ex)
        {
            userUpdated = true;
            if (ex == null)
            {
                if (null != updateSuccessCallback)
                {
                    updateSuccessCallback();
                }
            }
            else
            {
                Logger.Write("Error updating Rave user: {0}", ex);
            }
        }

        protected override void ShowRaveLogin()
        {
        }

        protected override void ShowRaveAccountInfo()
        {
        }

        protected override void ConnectToFacebook()
        {
            if (!Toolbox.IsNetworkAvailable())
            {
                Logger.Write("connect to facebook - no network");
                WorkFlow.Add(The.ApplicationData.ShowNetworkErrorMessage(false));
                return;
            }

            var listener = new CompletionListener(ex =>
            {
                if (ex == null)
                {
                    isLoginCompleted = true;
                    StartConnectionDialog();
                    bool didFacebookLogin = !string.IsNullOrEmpty(RaveUsersProxy.Current.FacebookId);

                    Kontagent.FireEvent(Kontagent.Category.Social, "connect", (didFacebookLogin) ? "facebook" : "email", Kontagent.StatsAction.Login, 0,
                        new GroupStandard(), new GroupUserStats(The.Progress), new GroupFlags(), new GroupAbTest());

                    if (didFacebookLogin)
                    {
                        Logger.Write("Logged in Rave with {0}", ProviderFacebook);
                        if (didFacebookLogin)
                        {
                            Toolbox.LogCustomPlacement("facebook_connect", Toolbox.CustomPlacementType.Default);
                        }
                    }
                    else
                    {
                        Logger.Write("Logged into Rave with something else.");
                    }
                    UpdateUserInfo();
                }
                else
                {
                    Logger.Write("Rave login error: {0}", ex.Message);
                }
            });

            try
            {
                providerName = ProviderFacebook;
                isLoginCompleted = false;
                if (IsLoggedIn)
                {
                    RaveSocial.ConnectTo(ProviderFacebook, listener);
                }
                else
                {
                    RaveSocial.LoginWith(ProviderFacebook, listener);
                }
            }
            catch (Exception ex)
            {
                Lime.Debug.Write("Rave exception: {0}", ex);
            }
        }

        public override void CheckFacebookStaleness()
        {
            if(facebookTokenStale || IsFacebookTokenStale())
            {
                PromptSignIn();
            }
        }

        public override bool IsFacebookTokenStale()
        {
            if (RaveSocial.IsInitialized)
            {
                string raveToken = RaveAuthentication.GetCurrentTokenFrom(CommonSocialManager.ProviderFacebook);
                var aToken = AccessToken.CurrentAccessToken;
                string faceToken = aToken != null ? aToken.Token : null;
                Logger.Write("Rave Token String: |{0}|", raveToken);
                Logger.Write("Face Token String: |{0}|", faceToken);
                if (faceToken == null || faceToken.Length == 0)
                {
                    if (raveToken != null && raveToken.Length > 0)
                    {
                        var listener = new CompletionListener(ex =>
                        {
                            if (ex == null)
                            {
                                Logger.Write("Rave Logged out of Facebook.");
                            }
                            else
                            {
                                Logger.Write("Rave login error: {0}", ex.Message);
                            }
                        });
                        (RaveAuthentication.GetConnectPlugin(CommonSocialManager.ProviderFacebook) as IRaveConnectPlugin).LogOut();
                        lock (The.SocialDatabase)
                        {
                            The.SocialDatabase.AccessToken = null;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        protected override string GetFacebookAccessToken()
        {
            string token = null;
            try
            {
                token = AccessToken.CurrentAccessToken.Token;
            }
            catch
            {
                token = null;
            }
            return token;
        }

        protected override IEnumerable<object> WaitForRaveInit()
        {
            while (!LorvozaRave.SharedInstance().IsRaveInitialized || RaveUsersProxy.Current.RaveId == null)
            {
                yield return null;
            }
        }

        protected override IEnumerator<object> LoginRaveUser(string providerName, Action<bool> successCallback)
        {
            yield return null;
        }

        protected override IEnumerator<object> UpdateRaveUser(Action successCallback)
        {
            yield return null;
        }

        public override IEnumerator<object> InviteFriends(TaskResult<bool> invited = null)
        {
            if (!Toolbox.IsNetworkAvailable())
            {
                new NoInternetConnectionDialog();
                yield break;
            }
            bool done = false;
            bool success = false;
            var builder = new AppInviteContent.Builder();
            builder.SetApplinkUrl("https://fb.me/0000000000000000");
            AppInviteContent content = builder.Build();
            AppInviteDialog dialog = new AppInviteDialog(ActivityDelegate.Instance.Activity);
            FacebookCallback<AppInviteDialog.Result> AppInviteCallback = new FacebookCallback<AppInviteDialog.Result>();
            AppInviteCallback.HandleCancel += () =>
            {
                Logger.Write("App Invite cancelled");
                done = true;
            };
            AppInviteCallback.HandleSuccess += result =>
            {
                success = true;
                done = true;
            };
            AppInviteCallback.HandleError += e =>
            {
                Logger.Write("App Invite error: {0}", e);
                done = true;
            };
            dialog.RegisterCallback(Application.Instance.facebookCallbackMananger, AppInviteCallback);
            dialog.Show(content);
            while (!done)
            {
                yield return null;
            }
            if (invited != null)
            {
                invited.Value = success;
            }
        }

        public override IEnumerator<object> InviteFriendsViaRequest(Action successHandler = null)
        {
            AccessToken token = AccessToken.CurrentAccessToken;
            if (token == null)
            {
                yield break;
            }

            Bundle parameters = new Bundle();
            parameters.PutString("fields", "id");

            GraphRequest request = new GraphRequest(token, "me/invitable_friends", parameters, HttpMethod.Get);
            Task task = new Task(() =>
            {
                GraphResponse response = request.ExecuteAndWait();
                if (response.Error == null)
                {
                    var Data = JsonConvert.DeserializeObject<InvitibleFriendsDataClass>(response.RawResponse);
                    var invitibleIds = new List<string>();
                    foreach (InvitibleFriendsResponse inv in Data.data)
                    {
                        invitibleIds.Add(inv.id);
                    }
                    WorkFlow.Add(SendGroupRequest(SocialRequestType.Invite, invitibleIds.ToArray(), successHandler));
                }
                else
                {
                    new AlertDialog("[2]Facebook connection unavailable. Please try again later.");
                    Logger.Write("Error Getting Invitable Friends : {0}", response.Error.ErrorMessage);
                }
            });
            task.Start();
            while (!task.IsCompleted)
            {
                yield return null;
            }
        }
        
        public override IEnumerator<object> SendGroupRequest(SocialRequestType requestType, string[] userIds = null, Action successHandler = null)
        {
            Kontagent.FireEvent(Kontagent.Category.Social, "share", requestType.ToSnakeCase(), Kontagent.StatsAction.Send, 0, 
                new GroupStandard(), new GroupUserStats(The.Progress), new GroupBalances(), new GroupFlags(), new GroupAbTest());

            if (The.SocialDatabase.AccessToken == null)
            {
                new AlertDialog("[28]Please login to Facebook first.");
                yield break;
            }

            bool done = false;
            var fbMessage = requestType.GetMessage();
            var friendlyIds = new List<string>(userIds);

            var builder = new GameRequestContent.Builder();
            builder.SetMessage(fbMessage);
            builder.SetData(requestType.GetId());
            builder.SetRecipients(friendlyIds);
            GameRequestContent content = builder.Build() as GameRequestContent;

            GameRequestDialog dialog = new GameRequestDialog(ActivityDelegate.Instance.Activity);
            FacebookCallback<GameRequestDialog.Result> GameRequestCallback = new FacebookCallback<GameRequestDialog.Result>();
            GameRequestCallback.HandleCancel += () =>
            {
                Logger.Write("Game Request cancelled");
                done = true;
            };
            GameRequestCallback.HandleSuccess += result =>
            {
                DelegateExtensions.SafeInvoke(successHandler);
                if (requestType == SocialRequestType.SendLife)
                {
                    The.ApplicationData.IncrementSharedLivesCounter();
                    The.ApplicationData.Save();
                }
                if (requestType == SocialRequestType.AskForLife)
                {
                    The.ApplicationData.IncrementRequestedLivesCounter();
                    The.ApplicationData.Save();
                }
                if (requestType != SocialRequestType.AskForLife && requestType.GetId().StartsWith("request_"))
                {
                    The.Progress.LatestAskFriendsForResourcesTimeStamp = TimeServer.GetTime();
                    The.ApplicationData.Save();
                }
                Logger.Write("Facebook: Request sent");
                done = true;
            };

            GameRequestCallback.HandleError += e =>
            {
                if (e.ToString().Contains("net::ERR_NAME_NOT_RESOLVED"))
                {
                    var errorDialog = new NoInternetConnectionDialog();

                    errorDialog.Closed += () =>
                    {
                        done = true;
                    };
                }
                else
                {
                    var errorDialog = new AlertDialog("[2]Facebook connection unavailable. Please try again later.");
                    
                    errorDialog.Closed += () =>
                    {
                        done = true;
                    };
                }
                Console.WriteLine("Facebook expcetion: " + e);
                done = true;
            };

            dialog.RegisterCallback(Application.Instance.facebookCallbackMananger, GameRequestCallback);
            Logger.Write("Facebook: Sending request");
            dialog.Show(content);
            while (!done)
            {
                yield return null;
            }
        }

        public override IEnumerator<object> SendRequest(SocialRequestType requestType, int maxRecipients = 0, string userId = null, Action successHandler = null, bool isInvite = false)
        {
            Kontagent.FireEvent(Kontagent.Category.Social, "share", requestType.ToSnakeCase(), Kontagent.StatsAction.Send, 0, 
                new GroupStandard(), new GroupUserStats(The.Progress), new GroupBalances(), new GroupFlags(), new GroupAbTest());

            if (The.SocialDatabase.AccessToken == null)
            {
                new AlertDialog("[28]Please login to Facebook first.");
                yield break;
            }
        
            bool done = false;
            var fbMessage = requestType.GetMessage();

            var builder = new GameRequestContent.Builder();
            builder.SetMessage(fbMessage);
            builder.SetData(requestType.GetId());
            builder.SetTo(userId);
            GameRequestContent content = builder.Build() as GameRequestContent;

            GameRequestDialog dialog = new GameRequestDialog(ActivityDelegate.Instance.Activity);
            FacebookCallback<GameRequestDialog.Result> GameRequestCallback = new FacebookCallback<GameRequestDialog.Result>();
            GameRequestCallback.HandleCancel += () =>
            {
                Logger.Write("Game Request cancelled");
                done = true;
            };
            GameRequestCallback.HandleSuccess += result =>
            {
                DelegateExtensions.SafeInvoke(successHandler);
                if (requestType == SocialRequestType.SendLife)
                {
                    The.ApplicationData.IncrementSharedLivesCounter();
                    The.ApplicationData.Save();
                }
                if (requestType == SocialRequestType.AskForLife)
                {
                    The.ApplicationData.IncrementRequestedLivesCounter();
                    The.ApplicationData.Save();
                }
                if (requestType != SocialRequestType.AskForLife && requestType.GetId().StartsWith("request_"))
                {
                    The.Progress.LatestAskFriendsForResourcesTimeStamp = TimeServer.GetTime();
                    The.ApplicationData.Save();
                }
                Logger.Write("Facebook: Request sent");
                done = true;
            };

            GameRequestCallback.HandleError += e =>
            {
                if (e.ToString().Contains("net::ERR_NAME_NOT_RESOLVED"))
                {
                    var errorDialog = new NoInternetConnectionDialog();

                    errorDialog.Closed += () =>
                    {
                        done = true;
                    };
                }
                else
                {
                    var errorDialog = new AlertDialog("[2]Facebook connection unavailable. Please try again later.");
                    
                    errorDialog.Closed += () =>
                    {
                        done = true;
                    };
                }
                Console.WriteLine("Facebook expcetion: " + e);
                done = true;
            };

            dialog.RegisterCallback(Application.Instance.facebookCallbackMananger, GameRequestCallback);
            Logger.Write("Facebook: Sending request");
            dialog.Show(content);
            while (!done)
            {
                yield return null;
            }
        }

        public override IEnumerator<object> PostUserWall(string caption, string description, string userId = null, string icon = null, Action onSuccess = null)
        {
            if (!Toolbox.IsNetworkAvailable())
            {
                new NoInternetConnectionDialog();
                yield break;
            }
            Logger.Write("Facebook: Posting to user wall");
            if (icon == null)
            {
                icon = "Logo.png";
            }

            var ProductName = "[]Toy Story Drop!".Localize();
            var link = "TODO: link";
            var iconUrl = RemoteStorage.AssetServerUrl + "release/opengraph/icons/" + icon;

            var builder = new ShareOpenGraphObject.Builder();
            builder.PutString("og:type", "games.victory");
            builder.PutString("og:title", caption);
            builder.PutString("og:description", description);
            builder.PutString("og:url", link);
            builder.PutString("og:image", iconUrl);
            builder.PutString("fb:app_id", "YOUR_FACEBOOK_APP_ID");
            ShareOpenGraphObject ogObject = builder.Build();

            var actionBuilder = new ShareOpenGraphAction.Builder();
            actionBuilder.SetActionType("games.celebrate");
            actionBuilder.PutObject("victory", ogObject);
            ShareOpenGraphAction ogAction = actionBuilder.Build();

            var contentBuilder = new ShareOpenGraphContent.Builder();
            contentBuilder.SetPreviewPropertyName("victory");
            contentBuilder.SetAction(ogAction);
            if (userId != null)
            {
                contentBuilder.SetPeopleIds(new string[] { userId });
            }
            ShareOpenGraphContent ogContent = contentBuilder.Build();

            Xamarin.Facebook.Share.Widget.ShareDialog shareDialog = new Xamarin.Facebook.Share.Widget.ShareDialog(ActivityDelegate.Instance.Activity);
            shareDialog.Show(ogContent);
            yield return null;
        }

        public override IEnumerator<object> PostVideo(string title, string name, string description, string video, List<string> userIds = null)
        {
            if (!Toolbox.IsNetworkAvailable())
            {
                new NoInternetConnectionDialog();
                yield break;
            }
            yield return RequestPublishActions();
            The.World.Tasks.Add(PostVideoHelperTask(title, name, description, video, userIds));
        }
        
        private IEnumerator<object> PostVideoHelperTask(string title, string name, string description, string video, List<string> userIds)
        {
            AccessToken token = AccessToken.CurrentAccessToken;
            if (token == null)
            {
                yield break;
            }

            Lime.Debug.Write("Sharing facebook video...");
            byte[] data = System.IO.File.ReadAllBytes(video);
            Bundle parameters = new Bundle();
            parameters.PutByteArray("video.mp4", data);
            parameters.PutString("title", title);
            parameters.PutString("name", name);
            parameters.PutBoolean("no_story", false);

            GraphRequest request = new GraphRequest(token, "me/videos", parameters, HttpMethod.Post);

            Task<string> task = new Task<string>(() =>
            {
                GraphResponse response = request.ExecuteAndWait();
                if (response.Error == null)
                {
                    Lime.Debug.Write("Video sharing complete: {0}", response.JSONObject);
                    return (string)response.JSONObject.GetString("id");
                }
                else
                {
                    Lime.Debug.Write("Error during posting video : {0}", response.Error);
                    return null;
                }
            });
            task.Start();
            while (!task.IsCompleted)
            {
                yield return null;
            }

            if (task.Result != null && userIds != null)
            {
                var videoId = task.Result;

                foreach (var userId in userIds)
                {
                    parameters = new Bundle();
                    parameters.PutString("tag_uid", userId);

                    GraphRequest setTagsRequest = new GraphRequest(token, string.Format("/{0}/tags", videoId), parameters, HttpMethod.Post);

                    Task setTagsTask = new Task(() =>
                    {
                        GraphResponse response = setTagsRequest.ExecuteAndWait();
                        if (response.Error == null)
                        {
                            Lime.Debug.Write("Adding user tag {0} to Video {1} is complete", userId, videoId);
                        }
                        else
                        {
                            Lime.Debug.Write("Error during setting video tags : {0}", response.Error);
                        }
                    });
                    setTagsTask.Start();
                    while (!setTagsTask.IsCompleted)
                    {
                        yield return null;
                    }
                }
            }
            yield return null;
        }
        
        private IEnumerator<object> RequestPublishActions()
        {
            var token = AccessToken.CurrentAccessToken;
            if (token == null || !token.Permissions.Contains("publish_actions"))
            {
                var loginManager = LoginManager.Instance;
                bool completed = false;
                FacebookCallback<LoginResult> callback = new FacebookCallback<LoginResult>();
                callback.HandleCancel += () =>
                {
                    Lime.Debug.Write("publish_actions request canceled");
                    completed = true;
                };
                callback.HandleSuccess += (result) =>
                {
                    Lime.Debug.Write("publish_actions requested : {0}", result.ToString());
                    completed = true;
                };
                callback.HandleError += (e) =>
                {
                    Lime.Debug.Write("Error during requesting publish_actions: {0}", e.ToString());
                    completed = true;
                };
                loginManager.RegisterCallback(Application.Instance.facebookCallbackMananger, callback);
                loginManager.LogInWithPublishPermissions(ActivityDelegate.Instance.Activity, new string[] { "publish_actions" });
                while (!completed)
                {
                    yield return null;
                }
            }
        }

        public override IEnumerator<object> DeleteObject(string objectId, TaskResult<bool> result = null)
        {
            if (result == null)
            {
                result = new TaskResult<bool>();
            }
            result.Value = false;

            GraphRequest aRequest = new GraphRequest();
            aRequest.AccessToken = AccessToken.CurrentAccessToken;
            aRequest.GraphPath = objectId;
            aRequest.HttpMethod = HttpMethod.Delete;

            Task task = new Task(() =>
            {
                GraphResponse response = aRequest.ExecuteAndWait();
                if (response.Error == null)
                {
                    result.Value = true;
                }
                else
                {
                    Console.WriteLine("Facebook Error: " + response.Error.ErrorMessage);
                }
            });
            task.Start();
            while (!task.IsCompleted)
            {
                yield return null;
            }
        }

        public override IEnumerator<object> LoadRequests()
        {
            if (!Toolbox.IsNetworkAvailable())
            {
                yield break;
            }

            GraphRequest aRequest = new GraphRequest();
            aRequest.GraphPath = "me/apprequests";

            AccessToken token = AccessToken.CurrentAccessToken;
            if (token == null)
            {
                yield break;
            }

            aRequest.AccessToken = token;
            Task task = new Task(() =>
            {
                GraphResponse response = aRequest.ExecuteAndWait();
                if (response.Error == null)
                {
                    try
                    {
                        ParseRequestList(JsonConvert.DeserializeObject<DataClass>(response.RawResponse));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("LoadRequests Error: "+ex.Message);
                    }
                }
                else
                {
                    Console.WriteLine("Facebook Error: " + response.Error.ErrorMessage);
                    if (response.Error.ErrorMessage.Contains("Error validating access token"))
                    {
                        LoginManager.Instance.LogOut();
                    }
                }
            });
            task.Start();
            while (!task.IsCompleted)
            {
                yield return null;
            }
        }
        
        private static void ParseRequestList(DataClass json)
        {
            var requests = The.SocialDatabase.Requests;
            foreach (var requestData in json.data)
            {
                var request = ParseRequest(requestData);
                if (request != null && request.RequestType == SocialRequestType.Invite)
                {
                    continue;
                }
                if (request != null && SocialRequest.ValidateRequestType(request.Type) &&
                    !IsRequestExpired(request) &&
                    requests.Find(r => r.Id == request.Id) == null &&
                    !IsLifeRequestDuplicate(request, requests))
                {
                    lock (The.SocialDatabase)
                    {
                        requests.Add(request);
                    }
                }
            }
        }

        private static bool IsLifeRequestDuplicate(SocialRequest request, List<SocialRequest> requests)
        {
            if (The.Config.ShowRequestsFromSameFriend != 0)
            {
                return false;
            }

            return request.RequestType == SocialRequestType.AskForLife &&
                   requests.Any(r => r.RequestType == SocialRequestType.AskForLife && r.FriendId == request.FriendId) ||
                   request.RequestType == SocialRequestType.SendLife &&
                   requests.Any(r => r.RequestType == SocialRequestType.SendLife && r.FriendId == request.FriendId);
        }

        private static bool IsRequestExpired(SocialRequest request)
        {
            return (TimeServer.GetTime() - request.CreationDateTime).TotalSeconds > The.Config.SocialRequestExpirationTime;
        }

        private static SocialRequest ParseRequest(SocialRequestResponse json)
        {
            return new SocialRequest
            {
                Id = json.id,
                FriendId = json.from.id,
                Message = json.message,
                Type = json.data,
                CreationDateTime = DateTime.Parse(json.created_time)
            };
        }
        
        private class CompletionListener : Java.Lang.Object, CO.Ravesocial.Sdk.IRaveCompletionListener
        {
            private Action<RaveException> onCompleteCallback;
        
            public CompletionListener(Action<RaveException> onCompleteCallback)
            {
                this.onCompleteCallback = onCompleteCallback;
            }

            public void OnComplete(RaveException ex)
            {
                if (onCompleteCallback != null)
                {
                    onCompleteCallback(ex);
                }
            }
        }

        private class BigFishSignUpListener : Java.Lang.Object, IBigFishSceneCompleteListener
        {
            private Action<RaveCallbackResult, BigFishSignUpData, RaveException> completed;
        
            public BigFishSignUpListener(Action<RaveCallbackResult, BigFishSignUpData, RaveException> completed)
            {
                this.completed = completed;
            }
        
            public void OnSceneComplete(RaveCallbackResult result, BigFishSignUpData signUpData, RaveException error)
            {
                completed(result, signUpData, error);
            }
        }
        
        private class LoginSceneListener : Java.Lang.Object, ILoginSceneListener
        {
            private Action<bool, bool, string, bool, RaveException> onSceneCompleteCallback;
        
            public LoginSceneListener(Action<bool, bool, string, bool, RaveException> onSceneCompleteCallback)
            {
                this.onSceneCompleteCallback = onSceneCompleteCallback;
            }

            public void OnSceneComplete(bool isAnonymous, bool isAccountCreated, string providerType, bool cancelled, RaveException ex)
            {
                if (onSceneCompleteCallback != null)
                {
                    onSceneCompleteCallback(isAnonymous, isAccountCreated, providerType, cancelled, ex);
                }
            }        
        }
        
        private class LoginStatusListener : Java.Lang.Object, IRaveLoginStatusListener
        {
            private Action<RaveLoginStatusListenerRaveLoginStatus, RaveException> callback;
            
            public LoginStatusListener(Action<RaveLoginStatusListenerRaveLoginStatus, RaveException> callback)
            {
                this.callback = callback;
            }

            public void OnLoginStatusChanged(RaveLoginStatusListenerRaveLoginStatus status, RaveException e)
            {
                callback(status, e);
            }
        }
        
        public class FacebookCallback<TResult> : Java.Lang.Object, IFacebookCallback where TResult : Java.Lang.Object
        {
            public Action HandleCancel
            { get; set; }

            public Action<FacebookException> HandleError
            { get; set; }

            public Action<TResult> HandleSuccess
            { get; set; }

            public void OnCancel()
            {
                var c = HandleCancel;

                if (c != null)
                    c();
            }

            public void OnError(FacebookException error)
            {
                var c = HandleError;

                if (c != null)
                    c(error);
            }

            public void OnSuccess(Java.Lang.Object result)
            {
                var c = HandleSuccess;

                if (c != null)
                    c(result.JavaCast<TResult>());
            }
        }

        protected class InvitibleFriendsDataClass
        {
            public List<InvitibleFriendsResponse> data { get; set; }
        }

        protected class InvitibleFriendsResponse
        {
            public string id { get; set; }
        }

        protected class DataClass
        {
            public List<SocialRequestResponse> data { get; set; }
        }

        protected class SocialRequestResponse
        {
            public string message { get; set; }
            public string created_time { get; set; }
            public string data { get; set; }
            public string id { get; set; }
            public SocialRequestResponseUser from { get; set; }
        }

        protected class SocialRequestResponseUser
        {
            public string id { get; set; }
            public string name { get; set; }
        }
    }
}
#endif
