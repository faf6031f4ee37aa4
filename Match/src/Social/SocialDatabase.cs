/*
 * Holds the persisted social state: access token, friends, inbox requests, the current user and
 * short-lived user events, cached in one file under the library data directory. The constructor
 * loads that file and then recounts asks and gifts from the request list. AddRequest,
 * RemoveRequest and ClearExpiredMessages keep GiftCount and AskCount in step with Requests, and
 * those counts drive the per-category inbox limits. User events are queued by AddEvent.
 * GetUserEvent prunes expired ones and picks one to show for a city, preferring unseen events.
 * Save must be called for changes to reach the cache file.
 */
namespace Match.Social
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Lime;
    using Match;
    using Yuzu;
    using Exception = System.Exception;

    public class SocialDatabase 
    {
        public static readonly SocialDatabase Instance;

        /// <summary>
        /// The shared instance is built once, on first use of the type, and that loads the cache
        /// file at that point.
        /// </summary>
        static SocialDatabase()
        {
            Instance = new SocialDatabase();
        }

        [YuzuOptional]
        public string AccessToken = null;

        [YuzuOptional]
        public List<SocialUser> Users = new List<SocialUser>();

        [YuzuOptional]
        public List<SocialRequest> Requests = new List<SocialRequest>();

        [YuzuOptional]
        public int GiftCount = 0;

        [YuzuOptional]
        public int AskCount = 0;

        [YuzuOptional]
        public SocialUser Me = new SocialUser();

        [YuzuOptional]
        public List<SocialUserEvent> UserEvents = new List<SocialUserEvent>();

        public bool GotAccessToken {
            get { return AccessToken != null; }
        }

        public SocialDatabase()
        {
            // If the cached file cannot be read, it is deleted so the next start does not fail on
            // it again. Any fields not set by the read keep their defaults.
            var filePath = GetCacheFilePath();
            if (File.Exists(filePath)) {
                try {
                    YuzuWrapper.ReadObjectFromFile(filePath, this);
                } catch (Exception) {
                    File.Delete(filePath);
                }
            }

            // Fix the case of AccessToken == ""
            if (AccessToken == "")
                AccessToken = null;

            // Stored counts are not trusted; they are rebuilt from Requests. For example, two
            // AskForLife requests and one coin gift give AskCount 2 and GiftCount 1.
            GiftCount = 0;
            AskCount = 0;
            foreach (SocialRequest request in Requests) {
                if (IsLifeOrResourceAsk(request)) {
                    AskCount++;
                } else
                    GiftCount++;
            }
        }

        public void Save()
        {
            // The file is always written in the current Yuzu format, whatever format it was read
            // from.
            YuzuWrapper.WriteObjectToFile(GetCacheFilePath(), this, 
                YuzuWrapper.CurrentFormat
            );
        }

        private static string GetCacheFilePath()
        {
            return System.IO.Path.Combine(
                Toolbox.GetDataDirectory(DataDirectoryType.Library),
                "SocialCache.dat");
        }

        /// <summary>
        /// Me and UserEvents are deliberately left as they are; only the token, friends, requests
        /// and counters are reset.
        /// </summary>
        public void Clear()
        {
            AccessToken = null;
            Users.Clear();
            Requests.Clear();
            GiftCount = 0;
            AskCount = 0;
        }

        /// <summary>
        /// Only AskForCoins and AskForLife count as asks. A null request, or a Type that maps to no
        /// known request type, is classed as a gift by every caller here.
        /// </summary>
        public bool IsLifeOrResourceAsk(SocialRequest request)
        {
            bool res = false;
            if (request != null && request.RequestType != null) {
                if (request.RequestType.Equals(SocialRequestType.AskForCoins) ||
                    request.RequestType.Equals(SocialRequestType.AskForLife)) {
                    res = true;
                }
            }

            return res;
        }

        public void RemoveRequest(SocialRequest request)
        {
            if (request != null) {
                // Every entry with the same Id is removed. The matching counter is lowered by the
                // number removed, using the category of the request passed in.
                int removed = The.SocialDatabase.Requests.RemoveAll(
                    rq => { return request.Id == rq.Id; });

                if (IsLifeOrResourceAsk(request)) {
                    AskCount -= removed;
                } else
                    GiftCount -= removed;
            }
        }

        /// <summary>
        /// Returns true only when the request was actually added, telling the caller there is
        /// something to save. Gifts are capped by InboxGiftLimit and asks by InboxRequestLimit.
        /// Null, over-limit and duplicate requests return false.
        /// </summary>
        public bool AddRequest(SocialRequest request)
        {
            bool dirty = false;

            if (request != null) {

                bool isAsk = IsLifeOrResourceAsk(request);

                if ((!isAsk && GiftCount < The.Config.InboxGiftLimit) ||
                    (isAsk && AskCount < The.Config.InboxRequestLimit)) {

                    Predicate<SocialRequest> predicate;
                    // When ShowRequestsFromSameFriend is nonzero, only identical Ids count as
                    // duplicates. Otherwise a second request of the same type from the same friend
                    // is refused too, for example a second AskForLife from one friend.
                    if (The.Config.ShowRequestsFromSameFriend != 0) {
                        predicate = r => r.Id.Equals(request.Id);
                    } else
                        predicate = r => (r.Id.Equals(request.Id) ||
                        (r.RequestType.Equals(request.RequestType) && r.FriendId.Equals(request.FriendId)));

                    SocialRequest result = The.SocialDatabase.Requests.Find(predicate);

                    if (result == null) {
                        Logger.Write("BFGSERVICES: Adding gift request");
                        The.SocialDatabase.Requests.Add(request);

                        dirty = true;
                        if (isAsk) {
                            AskCount++;
                        } else
                            GiftCount++;
                    } else {
                        Logger.Write("BFGSERVICES: Request is already in queue");
                    }
                } else {
                    Logger.Write("BFGSERVICES: Message envelope at limit {0}", The.Config.InboxGiftLimit);    
                }
            }

            return dirty;
        }

        /// <summary>
        /// A null list keeps the current friends, so a failed load does not wipe them.
        /// </summary>
        public void NewUsersListReceived(List<SocialUser> users)
        {
            if (users != null)
                Users = users;
        }

        /// <summary>
        /// Events are timestamped in UTC, and the expiry and selection code compares against UTC as
        /// well. A null city means the event can be shown in any city.
        /// </summary>
        private void AddEvent(string message, City? city = null)
        {
            if (UserEvents == null) {
                UserEvents = new List<SocialUserEvent>();
            }

            var uEvent = new SocialUserEvent();
            uEvent.Message = message;
            uEvent.dateCreated = DateTime.UtcNow;
            uEvent.city = city;

            UserEvents.Add(uEvent);
        }

        private bool ClearExpiredUserEvents()
        {
            if (UserEvents != null) {
                DateTime currDate = DateTime.UtcNow;
                // Removes events dated in the future as well as those older than
                // UserEventExpirationTime seconds. With 3600, an event created two hours ago is
                // dropped. Returns whether any events remain.
                UserEvents.RemoveAll(ev => {
                    return ev.dateCreated > currDate || (currDate - ev.dateCreated).TotalSeconds > The.Config.UserEventExpirationTime;
                });

                return UserEvents.Any();
            }

            return false;
        }

        /// <summary>
        /// Marking dateShown moves the chosen event out of the unseen pool, so later calls rotate
        /// through the other events.
        /// </summary>
        public string GetUserEvent(City city)
        {
            if (!ClearExpiredUserEvents()) {
                return null;
            }

            var ev = ChooseEvent(city);
            if (ev != null) {
                ev.dateShown = DateTime.UtcNow;
                return ev.Message;
            }

            return null;
        }

        /// <summary>
        /// Expects UserEvents to be non-null; GetUserEvent guarantees this by pruning first. The
        /// first pass picks the newest unseen event that matches the city or has no city. Only when
        /// none qualifies does the second pass take the matching event that was shown longest ago.
        /// </summary>
        public SocialUserEvent ChooseEvent(City city)
        {
            SocialUserEvent result = null;
            // Find among not shown events
            foreach (var uEvent in UserEvents) {
                if (uEvent.dateShown == null) {
                    if (result == null || result.dateCreated < uEvent.dateCreated) {
                        if (uEvent.city == null || uEvent.city == city) {
                            result = uEvent;
                        }
                    }
                }
            }

            if (result != null)
                return result;

            // Find among outdated events
            foreach (var uEvent in UserEvents) {
                if (uEvent.dateShown != null) {
                    if (result == null || result.dateShown > uEvent.dateShown) {
                        if (uEvent.city == null || uEvent.city == city) {
                            result = uEvent;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Removes all messages with ExpirationDateTime less than current server time
        /// </summary>
        /// <returns>Number of removed messages</returns>
        public int ClearExpiredMessages()
        {
            // Expired requests are gathered first and removed afterwards, because RemoveRequest
            // changes Requests and that list is being enumerated here.
            List<SocialRequest> toRemove = new List<SocialRequest>();
            foreach (SocialRequest msg in Requests) {

                // Set expiration time for messages with unspecified expiration
                if (msg.ExpirationDateTime == null) {
                    // Helper messages get DateTime.MaxValue, so they never expire. Asks and gifts
                    // get server time plus their configured lifetime in seconds. The assigned date
                    // is kept and saved, so the countdown is not restarted on later calls.
                    if (msg.FriendId == SocialUser.HelperId) {
                        msg.ExpirationDateTime = DateTime.MaxValue;
                    } else if (IsLifeOrResourceAsk(msg)) {
                        msg.ExpirationDateTime = TimeServer.GetTime().AddSeconds(The.Config.RequestExpirationTime);
                    } else {
                        msg.ExpirationDateTime = TimeServer.GetTime().AddSeconds(The.Config.GiftExpirationTime);
                    }
                }
             
                // Checking the expired
                if (msg.ExpirationDateTime <= TimeServer.GetTime()) {
                    toRemove.Add(msg);
                }
            }

            // Each expired request is dropped locally with the counters adjusted, and its Id is
            // also passed to The.SocialManager.DoDeleteObject.
            foreach (SocialRequest req in toRemove) {
                RemoveRequest(req);
                The.SocialManager.DoDeleteObject(req.Id);
            }

            // Saves on every call, even when nothing was removed, so newly assigned expiration
            // dates are persisted.
            Save();

            return toRemove.Count;
        }
    }
}
