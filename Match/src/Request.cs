/*
 * Builds the inbox list out of Rave social requests and GameBox messages. GameBox messages are
 * parsed into the static parsedRequests list by SyncInboxData. Per-message state (Opened, Deleted)
 * lives in The.Progress.InboxData.InboxMessagesData, and every later lookup filters against it.
 * LoadRequests downloads messages and then runs SyncInboxData on the main thread. SyncInboxData
 * rebuilds the list, raises Synced and schedules a task that calls LoadRequests again after
 * GameBoxUpdateInterval, giving a repeating refresh while GameBox is enabled. AcceptRequest claims
 * an entry and removes it from the list when the claim succeeds and ShouldRemoveAfterClaim is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lime;
using Match.Social;
using Newtonsoft.Json.Linq;
using Task = System.Threading.Tasks.Task;
using Exception = System.Exception;

namespace Match
{
	public class Request
	{
		/// <summary>
		/// Shape of the "details" object inside an "fbrequest" payload.
		/// </summary>
		private class FBRequestData
		{
			public SocialRequestType Type;
			public string FriendId;
			public string FriendName;
		}

		/// <summary>
		/// Lower-case field names match the JSON keys. playset holds comma-separated playset ids;
		/// random, when present, caps how many of them are granted.
		/// </summary>
		private class PlaysetJson
		{
			public string playset;
			public int? random;
		}

		private class ProgressJson
		{
			public City city;
			public int level;
			public bool completion;
		}

		/// <summary>
		/// Only GameBox messages enter this list; Request objects made by FromSocialRequest are not
		/// stored here.
		/// </summary>
		private static List<Request> parsedRequests = new List<Request>();

		/// <summary>
		/// Tag that lets SyncInboxData stop the pending refresh task before it schedules a new one.
		/// </summary>
		private static readonly object updateAfterTimeoutTag = new object();

		/// <summary>
		/// The source object; AsSocialRequest and AsSimpleGameBoxMessage return null when it is of
		/// the other kind.
		/// </summary>
		private object baseObject;

		public string Id;
		public RequestType Type;

		public string Title;
		public string Message;

		public bool ShouldRemoveAfterClaim;
		public List<ChestBonusConfig> Reward;
		public SocialUser Sender;
		public DateTime? ExpirationDateTime;
		public bool IsRequestFromHelper;
		public bool IsRead;

		public PlaysetReward PlaysetReward;
		public ProgressReward ProgressReward;

		public SocialRequest AsSocialRequest => baseObject as SocialRequest;
		public SimpleGameBoxMessage AsSimpleGameBoxMessage => baseObject as SimpleGameBoxMessage;

		public static event Action Synced;

		/// <summary>
		/// Each call adds handlers with += and adds a refresh task, so a second call doubles both.
		/// </summary>
		public static void Initialize()
		{
			The.SocialManager.Synced += LoadRequests;
			SelectLang.OnLanguageChanged += delegate { SyncInboxData(false); };
			The.World.Tasks.Add(UpdateAfterTimeoutTask, updateAfterTimeoutTag);
		}

		/// <summary>
		/// Any other value throws; inside TryParsePayloadAndType that exception makes the message
		/// drop out.
		/// </summary>
		private static RequestType GetTypeFrom(SocialRequestType socialRequestType)
		{
			switch (socialRequestType) {
			case SocialRequestType.SendLife:
			case SocialRequestType.Send10Coin:
			case SocialRequestType.Send50Coins:
			case SocialRequestType.Send100Coins:
			case SocialRequestType.Send300Coins:
			case SocialRequestType.Send500Coins:
			case SocialRequestType.SendConfigCoins:
				return RequestType.FacebookGift;

			case SocialRequestType.AskForLife:
			case SocialRequestType.AskForCoins:
				return RequestType.FacebookRequest;

			default:
				throw new Exception($"Unknown SocialRequestType: {socialRequestType}");
			}
		}

		/// <summary>
		/// The coin cases read their amount from GetAdjustedResourceValue, and SendConfigCoins
		/// reads The.Config.SendCoins when the request is parsed. AskForLife grants 1 life and
		/// AskForCoins grants 1 coin.
		/// </summary>
		private static ChestBonusConfig GetRewardFrom(SocialRequestType socialRequestType)
		{
			switch (socialRequestType) {
			case SocialRequestType.SendLife:
				return new ChestBonusConfig {
					MaxAmount = 1,
					MinAmount = 1,
					Type = ChestBonusType.Lives,
				};

			case SocialRequestType.Send10Coin:
			case SocialRequestType.Send50Coins:
			case SocialRequestType.Send100Coins:
			case SocialRequestType.Send300Coins:
			case SocialRequestType.Send500Coins:
				var coins = socialRequestType.GetAdjustedResourceValue();
				// For requested coins we use MaxAmount == MinAmount, so exact number of coins will be granted.
				return new ChestBonusConfig {
					MaxAmount = coins,
					MinAmount = coins,
					Type = ChestBonusType.Coins,
				};

			case SocialRequestType.SendConfigCoins:
				return new ChestBonusConfig {
					MaxAmount = The.Config.SendCoins,
					MinAmount = The.Config.SendCoins,
					Type = ChestBonusType.Coins
				};

			case SocialRequestType.AskForLife:
				return new ChestBonusConfig {
					MaxAmount = 1,
					MinAmount = 1,
					Type = ChestBonusType.Lives,
				};

			case SocialRequestType.AskForCoins:
				return new ChestBonusConfig {
					MaxAmount = 1,
					MinAmount = 1,
					Type = ChestBonusType.Coins,
				};

			default:
				throw new Exception($"Unknown SocialRequestType: {socialRequestType}");
			}
		}

		public static Request FromSocialRequest(SocialRequest socialRequest)
		{
			// RequestType is null for a Type string the enum does not know; such requests are
			// logged and skipped.
			if (socialRequest.RequestType == null) {
				Logger.Write("(FBMessages) Unknown request type: " + socialRequest.Type);
				return null;
			}

			// The sender may match on Id or on RaveId. When neither matches, an assistant
			// placeholder carrying the friend's id takes its place.
			var sender = The.SocialDatabase.Users.Find(f => f.Id == socialRequest.FriendId || f.RaveId == socialRequest.FriendId);
			if (sender == null) {
				sender = new SocialUser {
					Id = socialRequest.FriendId,
					Name = "[]Toy Story Drop!",
					RaveId = socialRequest.FriendId,
					IsAssistant = true
				};
			}

			var message = socialRequest.Message;

			// The social message text becomes the Title and Message stays empty. A RequestType
			// that GetTypeFrom does not map throws here rather than returning null.
			return new Request {
				Id = socialRequest.Id,
				ExpirationDateTime = socialRequest.ExpirationDateTime,
				Title = message,
				Message = "",
				baseObject = socialRequest,
				Type = GetTypeFrom(socialRequest.RequestType.Value),
				Sender = sender,
				ShouldRemoveAfterClaim = true,
				Reward = new List<ChestBonusConfig> { GetRewardFrom(socialRequest.RequestType.Value) },
				IsRequestFromHelper = socialRequest.FriendId == "@Helper"
			};
		}

		public static Request FromGameBoxMessage(SimpleGameBoxMessage gameBoxMessage)
		{
			// Messages without a local state entry are skipped; SyncInboxData creates an entry for
			// each id from GetMessagesIDs before it parses.
			if (!The.Progress.InboxData.InboxMessagesData.TryGetValue(gameBoxMessage.MessageId, out var messageData)) {
				return null;
			}

			// A negative EndTime drops the message, zero means no expiry, and a positive value is
			// Unix milliseconds. With zero, ExpirationDateTime is null and the lifted comparison
			// in GetRequests never treats it as expired.
			if (messageData.Deleted || gameBoxMessage.EndTime < 0) {
				return null;
			}

			Request request = new Request {
				Id = gameBoxMessage.MessageId,
				Message = gameBoxMessage.Body,
				Title = gameBoxMessage.Title,
				baseObject = gameBoxMessage,
				Sender = new SocialUser {
					Id = "@Helper",
					Name = "[]Toy Story Drop!",
					RaveId = "@Helper",
					IsAssistant = true
				},
				IsRequestFromHelper = false,
				ShouldRemoveAfterClaim = gameBoxMessage.Fleeting,
				IsRead = messageData.Opened,
				ExpirationDateTime = gameBoxMessage.EndTime > 0 ? (DateTime?)Toolbox.DateTimeFromUnixTimeMilliseconds(gameBoxMessage.EndTime) : null
			};

			// Any parse failure discards the whole message, not only its reward.
			if (!TryParsePayloadAndType(gameBoxMessage, request)) {
				return null;
			}

			return request;
		}

		/// <summary>
		/// Returns null when the rewards array is absent. Entries whose type string does not parse
		/// as a ChestBonusType are dropped without a log.
		/// </summary>
		private static List<ChestBonusConfig> ParseRewardPayload(RewardsJson json)
		{
			if (json.rewards == null) {
				return null;
			}

			var rewards = new List<ChestBonusConfig>();
			foreach (var reward in json.rewards) {
				if (Toolbox.TryParseEnum(reward.type, true, out ChestBonusType res)) {
					rewards.Add(new ChestBonusConfig {
						MaxAmount = reward.amount,
						MinAmount = reward.amount,
						Type = res
					});
				}
			}

			return rewards;
		}

		/// <summary>
		/// Null input gives null, which is what a cs_progress payload without a "playset" key
		/// produces.
		/// </summary>
		private static PlaysetReward ParsePlaysetReward(PlaysetJson json)
		{
			if (json == null) {
				return null;
			}

			var items = new List<PlaysetItem>();
			var playsets = json.playset.Split(',');

			foreach (var playset in playsets) {
				PlaysetModel.ResolvePlaysetById(playset, out var playsetConfig, out var itemConfig);
				items.Add(new PlaysetItem {
					ItemConfig = itemConfig,
					PlaysetConfig = playsetConfig
				});
			}
			return new PlaysetReward {
				Items = items,
				NumberOfItemsUserShouldReceive = !json.random.HasValue ? items.Count : Math.Min(json.random.Value, items.Count),
			};
		}

		private static ProgressReward ParseProgressReward(ProgressJson json)
		{
			return new ProgressReward {
				City = json.city,
				Completion = json.completion,
				Level = json.level
			};
		}

		/// <summary>
		/// Sets request.Type from the action type and the payload's "type" field and fills the
		/// matching reward fields. A payload counts only if it is non-null and has child values.
		/// </summary>
		private static bool TryParsePayloadAndType(SimpleGameBoxMessage gameBoxMessage, Request request)
		{
			try {
				MessageActionType actionType = gameBoxMessage.messageActionType;
				JToken payload = gameBoxMessage.Payload;
				bool hasPayload = payload != null && payload.HasValues;
				bool isPayloadParsed = false;

				switch (actionType) {
				case MessageActionType.OPEN:
				case MessageActionType.PROCESS_PAYLOAD:
					if (hasPayload) {
						string payloadType = payload.Value<string>("type");

						switch (payloadType) {
						case "fbrequest":
							isPayloadParsed = true;
							// A missing "details" key or a bad shape throws, and the catch below
							// turns that into returning false.
							var data = payload["details"].ToObject<FBRequestData>();

							request.Type = GetTypeFrom(data.Type);
							request.ShouldRemoveAfterClaim = true;

							var sender = SocialDatabase.Instance.Users.Find(u => u.Id == data.FriendId || u.RaveId == data.FriendId);

							if (sender == null) {
								sender = new SocialUser {
									Id = data.FriendId,
									Name = data.FriendName,
									RaveId = data.FriendId
								};
							}

							request.Sender = sender;
							request.Reward = new List<ChestBonusConfig> { GetRewardFrom(data.Type) };
							break;
						case "cs_gift":
							isPayloadParsed = true;
							request.Type = RequestType.CustomerSupportGift;
							request.Reward = ParseRewardPayload(payload["payload"].ToObject<RewardsJson>());
							break;
						case "cs_playset":
							isPayloadParsed = true;
							request.Type = RequestType.CustomerSupportPlayset;
							request.PlaysetReward = ParsePlaysetReward(payload["payload"].ToObject<PlaysetJson>());
							break;
						case "cs_progress":
							isPayloadParsed = true;
							request.Type = RequestType.CustomerSupportProgress;
							// The playset part is optional through ?., but "progress" must be
							// present or the conversion throws.
							request.PlaysetReward = ParsePlaysetReward(payload["payload"]["playset"]?.ToObject<PlaysetJson>());
							request.ProgressReward = ParseProgressReward(payload["payload"]["progress"].ToObject<ProgressJson>());
							break;
						// An unrecognised payload type becomes Gift and leaves isPayloadParsed
						// false, so the whole payload is read as a reward list below.
						default:
							request.Type = RequestType.Gift;
							break;
						}
					}
					else {
						request.Type = RequestType.Message;
					}

					break;

				case MessageActionType.OPEN_DEEPLINK:
					request.Type = RequestType.Deeplink;
					break;
				case MessageActionType.OPEN_EXTERNAL_URL:
					request.Type = RequestType.ExternalUrl;
					break;
				// Other action types keep the request's default Type, but a payload is still read
				// for rewards below.
				default:
					break;
				}

				// Example: OPEN with payload type "bonus" leads here, so the top-level payload is
				// read as RewardsJson.
				if (hasPayload && !isPayloadParsed) {
					request.Reward = ParseRewardPayload(payload.ToObject<RewardsJson>());
				}

				return true;
			}
			catch (Exception e) {
				Logger.Write("[GameBox] Failed to parse payload and type for message {0}: {1}", request.Id, e);
				return false;
			}
		}

		/// <summary>
		/// Only marks the entry Deleted; it stays in the map so that GetRequests and the next sync
		/// keep hiding it, and the request object stays in parsedRequests.
		/// </summary>
		public static void RemoveRequest(Request request)
		{
			if (The.Progress.InboxData.InboxMessagesData.TryGetValue(request.Id, out var value)) {
				value.Deleted = true;
			}
		}

		/// <summary>
		/// Reconciles local state with the server's id list. New ids get a fresh entry, existing
		/// entries keep their Opened and Deleted flags, and ids the server no longer lists lose
		/// their local state.
		/// </summary>
		public static void SyncInboxData(bool restartUpdateTimer = true)
		{
			var gameBox = GameBoxManager.Instance;

			var messages = gameBox.GetMessagesIDs();
			var inboxData = The.Progress.InboxData.InboxMessagesData;
			// A copy of the keys, so entries can be removed from inboxData while this list is
			// iterated.
			var unprocessedMessageIds = inboxData.Keys.ToList();

			foreach (var message in messages) {
				if (!inboxData.TryGetValue(message, out _)) {
					inboxData[message] = new InboxMessageData();
				}

				unprocessedMessageIds.Remove(message);
			}

			foreach (var messageId in unprocessedMessageIds) { //removes local data for messages not in the inbox
				inboxData.Remove(messageId);
			}

			parsedRequests.Clear();

			// When GameBox is disabled the list stays empty, but local state is still reconciled
			// above.
			if (The.Config.GameBoxEnabled != 0) {
				parsedRequests.AddRange(GameBoxManager.Instance
					.GetMessagesData(The.Application.CurrentCultureInfo.TwoLetterISOLanguageName)
					.Select(FromGameBoxMessage)
					.Where(r => r != null));
			}

			// Raised after the list is rebuilt, so handlers read fresh data.
			Synced.SafeInvoke();

			// Stopping by tag first leaves exactly one pending refresh task.
			The.World.Tasks.StopByTag(updateAfterTimeoutTag);
			The.World.Tasks.Add(UpdateAfterTimeoutTask, updateAfterTimeoutTag);
		}

		private static System.Collections.Generic.IEnumerator<object> UpdateAfterTimeoutTask()
		{
			// Waits GameBoxUpdateInterval; the LoadRequests call that follows reaches
			// SyncInboxData, which schedules the next wait. When GameBox is disabled, LoadRequests
			// returns early and the cycle stops.
			yield return The.Config.GameBoxUpdateInterval;
			LoadRequests();
		}

		/// <summary>
		/// Filters out entries with no local state, entries marked Deleted and entries whose expiry
		/// is before TimeServer's current time. Returns an empty list when GameBox is disabled.
		/// </summary>
		public static List<Request> GetRequests()
		{
			var res = new List<Request>();

			if (The.Config.GameBoxEnabled != 0) {
				DateTime now = TimeServer.GetTime();
				foreach (var parsedRequest in parsedRequests) {
					if (!The.Progress.InboxData.InboxMessagesData.TryGetValue(parsedRequest.Id, out var messageData)) {
						continue;
					}

					if (messageData.Deleted || parsedRequest.ExpirationDateTime < now) {
						continue;
					}
					
					res.Add(parsedRequest);
				}
			}

			return res;
		}

		public static void LoadRequests()
		{
			if (The.Config.GameBoxEnabled == 0) {
				return;
			}

			// Both downloads run at once. ContinueWith has no options, so the sync runs even if a
			// download faults, and InvokeOnMainThread moves it back to the main thread where game
			// state is touched.
			Task.WhenAll(
					GameBoxManager.Instance.DownloadMessagesAsync(force: false),
					GameBoxManager.Instance.DownloadMessagesAsync(force: true))
				.ContinueWith(t => Lime.Application.InvokeOnMainThread(() => SyncInboxData()));
		}

		public static void AcknowledgeImpression(Request request)
		{
			if (request.AsSimpleGameBoxMessage is SimpleGameBoxMessage gameBoxMessage) {
				// The returned task is not awaited.
				GameBoxManager.Instance.AcknowledgeImpressionAsync(gameBoxMessage.MessageId);
			}
		}

		public static void OpenRequest(Request request)
		{
			// Opened is persisted state and IsRead is the in-memory copy; neither changes when the
			// id has no local entry.
			if (The.Progress.InboxData.InboxMessagesData.TryGetValue(request.Id, out var value)) {
				value.Opened = true;
				request.IsRead = true;
			}
		}

		public static int GetNewRequestsCount()
		{
			return GetRequests().Count(r => !r.IsRead);
		}

		public static int GetTotalCount()
		{
			return GetRequests().Count;
		}

		/// <summary>
		/// A coroutine. For a GameBox message it starts the async action and yields once per frame
		/// until that action finishes, with a connecting dialog open meanwhile. For a social
		/// request it waits on DeleteObject, and taskResult ends true on that path.
		/// </summary>
		public static IEnumerator<object> AcceptRequest(Request request, TaskResult<bool> taskResult)
		{
			if (request.AsSimpleGameBoxMessage != null) {
				bool processed = false;

				async Task Process()
				{
					var waitBox = new ConnectingDialog();
					try {
						await GameBoxManager.Instance.ProcessMessageActionAsync(request.Id);
						taskResult.Value = true;
					}
					catch (Exception) {
						taskResult.Value = false;
					}

					// Set after the try/catch, so the wait loop below ends on both success and
					// failure.
					processed = true;
					waitBox.Close();
				}

				// Not awaited; the loop below does the waiting.
				Process();

				while (!processed) {
					yield return null;
				}
			} else {
				yield return The.SocialManager.DeleteObject(request.Id, taskResult);

				taskResult.Value = true;
			}

			// A claimed request is removed from the list only on success and only when the source
			// marked it removable.
			if (taskResult.Value && request.ShouldRemoveAfterClaim) {
				parsedRequests.Remove(request);
			}
		}
	}
}
