/*
 * Shows a dialog that lists incoming social requests, split into gifts received and asks from
 * friends, and lets the player accept each one. The constructor detaches the row templates from
 * the layout and builds the list, and RefreshItems rebuilds it from the social database each time
 * a request is removed. A click on a row starts HandleRequestTask, which uses currentRequest to
 * ignore a second start for the same request id and dispatches by request type to
 * AcceptResourceTask, AcceptLifeTask or SendBackTask. Those tasks grant coins or lives, or reply
 * to the friend, delete the request remotely, then remove it locally, save and rebuild the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs.SceneElements;
using Match.Social;
using Match.Statistics;

namespace Match
{
	public class FBMessages : Dialog
	{
		/// <summary>
		/// Row templates are taken from the layout in the constructor and unlinked, so they never
		/// show themselves; each rebuild clones them.
		/// </summary>
		readonly Lime.Widget giftTitleTemplate;

		readonly Lime.Widget giftSlotTemplate;

		readonly Lime.Widget giftTipTemplate;

		readonly Lime.Widget requestTitleTemplate;

		readonly Lime.Widget requestSlotTemplate;

		readonly Lime.ListView listView;

		/// <summary>
		/// Types shown in the gifts section. GetRequestKind checks this list before
		/// sendRequestsTypes, so a type placed in both would count as a gift.
		/// </summary>
		private static readonly List<SocialRequestType> giftRequestsTypes = new List<SocialRequestType>
		{
		    SocialRequestType.SendLife,
		    SocialRequestType.Send10Coin,
		    SocialRequestType.Send50Coins,
		    SocialRequestType.Send100Coins,
		    SocialRequestType.Send300Coins,
		    SocialRequestType.Send500Coins,
		    SocialRequestType.SendConfigCoins,
        };

		/// <summary>
		/// Asks from friends. These get the request slot template and are answered by SendBackTask
		/// with a gift of the matching kind.
		/// </summary>
		private static readonly List<SocialRequestType> sendRequestsTypes = new List<SocialRequestType>
		{
		    SocialRequestType.AskForLife,
		    SocialRequestType.AskForCoins,
        };

		/// <summary>
		/// RefreshItems logs and skips Unknown requests, so they never get a row.
		/// </summary>
		private enum RequestKind
		{
			Unknown,
			Gift,
			Send,
		}

		/// <summary>
		/// Id of the request whose task was last started. HandleRequestTask ignores a click on a
		/// request with the same id. It is reset to null only when lives are already full or when
		/// SendBackTask finds no network, which lets those rows be clicked again.
		/// </summary>
		string currentRequest;

		public event Action MoneyChanged;

		/// <summary>
		/// Text fields are set to shrink rather than overflow. The templates must be captured and
		/// unlinked before RefreshItems runs, because it clones them.
		/// </summary>
		public FBMessages() : base("Shell/FBMessages", "Show", Layer.Dialog)
		{
			(Root["Message"] as IText).OverflowMode = TextOverflowMode.Minify;
			(Root["GiftsReminder"] as IText).OverflowMode = TextOverflowMode.Minify;
			foreach (var widget in Root.DescendantsOf<SimpleText>("Caption")) {
			    widget.OverflowMode = TextOverflowMode.Minify;
			}
			Root["BtnCancel"].Clicked = BtnCancelClick;
			listView = new Lime.ListView((Lime.Frame)Root["Slots"], Root["Slots"]["SliderGroup"], ScrollDirection.Vertical, false);
			listView.AddHeaderByTemplate(Root, "ShiftTemplate");
			giftTitleTemplate = Root["GiftsTitle"];
			giftTitleTemplate.Unlink();
			giftSlotTemplate = Root["SlotGift"];
			giftSlotTemplate.Unlink();
			giftTipTemplate = Root["SlotGiftTip"];
			giftTipTemplate.Unlink();
			requestTitleTemplate = Root["RequestTitle"];
			requestTitleTemplate.Unlink();
			requestSlotTemplate = Root["SlotRequest"];
			requestSlotTemplate.Unlink();
			RefreshItems();
			// Puts the current map snapshot onto the image named MapPieceRenderToTextureHere
			// inside the dialog.
			Match.ScreensAndDialogs.Map.Map.Snapshot.ApplyOnImage(Root.Find<Lime.Image>("MapPieceRenderToTextureHere"));
		}

		public static Action OnLifeAdded = null;

		void RefreshItems()
		{
			listView.Clear();
		    The.SocialDatabase.ClearExpiredMessages();

			var requests = The.SocialDatabase.Requests;

			if (The.Progress.IsFacebookRewardLifeAchieved) {
				SocialRequest firstLiveSocialRequest = requests.FirstOrDefault(r => r.FriendId == "@Helper" && r.RequestType.HasValue && r.RequestType.Value == SocialRequestType.SendLife);

				if (firstLiveSocialRequest != null) {
					RemoveRequestAndRefresh(firstLiveSocialRequest);
					return;
				}
			}

			if (The.Progress.IsFacebookRewardMoneyAchieved)
			{
				SocialRequest firstCoinsSocialRequest = requests.FirstOrDefault(r => r.FriendId == "@Helper" && r.RequestType.HasValue && r.RequestType.Value == SocialRequestType.Send500Coins);

				if (firstCoinsSocialRequest != null) {
					RemoveRequestAndRefresh(firstCoinsSocialRequest);
					return;
				}
			}

			// Все остальное как обычно.
			var giftWidgets = new List<Widget>();
			var requestWidgets = new List<Widget>();
			foreach (var r in requests) {
				var requestKind = r.RequestType.HasValue ? GetRequestKind(r.RequestType.Value) : RequestKind.Unknown;
				switch (requestKind) {
					case RequestKind.Gift:
						giftWidgets.Add(CreateSlot(r, r.RequestType.Value, requestKind));
						break;
					case RequestKind.Send:
						requestWidgets.Add(CreateSlot(r, r.RequestType.Value, requestKind));
						break;
					default:
						Lime.Logger.Write("Unknown request type: " + r.Type);
						break;
				}
			}
			// The gifts title is always shown, and the tip row replaces the gifts when there are
			// none. The asks section and its title appear only for at least one ask. Example: 0
			// gifts and 2 asks give gifts title, tip, ask title, then 2 ask rows.
			listView.Add(giftTitleTemplate.Clone<Widget>());
			if (giftWidgets.Count == 0) {
				listView.Add(giftTipTemplate.Clone<Widget>());
			} else {
				listView.AddRange(giftWidgets);
			}
			if (requestWidgets.Count > 0) {
				listView.Add(requestTitleTemplate.Clone<Widget>());
				listView.AddRange(requestWidgets);
			}
		}

		/// <summary>
		/// The friend is looked up by either id field. If none matches, a placeholder user named by
		/// the id in braces is used, so a row is still built.
		/// </summary>
		private Widget CreateSlot(SocialRequest r, SocialRequestType requestType,
			RequestKind requestKind)
		{
			var friend = The.SocialDatabase.Users.Find(f => f.Id == r.FriendId || f.RaveId == r.FriendId);
			if (friend == null) {
				friend = new SocialUser() {
					Id = r.FriendId,
					Name = "{" + r.FriendId + "}"
				};
			}

			var slot = requestKind == RequestKind.Gift ? giftSlotTemplate.Clone<Widget>() : requestSlotTemplate.Clone<Widget>();

			string animationName = GetGiftGroupAnimationName(requestType);

			// A non-empty text from the request type replaces the request's own message.
			string message = r.Message;
			var customMessage = requestType.GetMessage();
			if (!string.IsNullOrEmpty(customMessage)) {
				message = customMessage;
			}

			// The message is formatted only for types without a group animation. Life and coin
			// types keep their text as is.
			if (animationName == null) {
				message = GetFormattedMessage(message);
			}

			// If the reward widget has no animation with the group name, it plays Booster instead
			// and runs the group name on the nested texture.
			if (!string.IsNullOrEmpty(animationName) &&	!slot["RewardTemplate"].TryRunAnimation(animationName)) {
				slot["RewardTemplate"].RunAnimation("Booster");
				slot["RewardTemplate"]["BoosterType"]["Texture"].RunAnimation(animationName);
			}

			slot["Name"].Text = friend.Name;
			slot["Message"].Text = message;
			var avatar = new AvatarElement(slot["Avatar"]);
			avatar.Texture = friend.AvatarTexture;
			// Both buttons start the same task, so the same-id check in HandleRequestTask covers a
			// click on either one.
			slot["Btn"].Clicked = () => Root.Tasks.Add(HandleRequestTask(r, slot, friend));
			slot["RewardTemplate"]["Button"].Clicked = () => Root.Tasks.Add(HandleRequestTask(r, slot, friend));

			// When the config value is non-zero, the remaining time is appended as expiration
			// minus server time. For example, expiring at 18:00 with server time 17:30 appends
			// (00:30:00).
			if (The.Config.ShowTimeToExpire != 0) {
			    if (r.ExpirationDateTime.HasValue) {
			        slot["Message"].Text +=
			            $" ({r.ExpirationDateTime.Value - TimeServer.GetTime(false)})";
			    } else {
			        slot["Message"].Text += " (No expiration)";
			    }
			}
			return slot;
		}

		/// <summary>
		/// Maps life types to Lives and all coin types, including the ask, to Coins. Any other type
		/// returns null.
		/// </summary>
		static string GetGiftGroupAnimationName(SocialRequestType requestType)
		{
			string animationName = null;
			switch (requestType) {
				case SocialRequestType.SendLife:
				case SocialRequestType.AskForLife:
					animationName = "Lives";
					break;
				case SocialRequestType.AskForCoins:
				case SocialRequestType.Send10Coin:
				case SocialRequestType.Send50Coins:
				case SocialRequestType.Send100Coins:
				case SocialRequestType.Send300Coins:
				case SocialRequestType.Send500Coins:
				case SocialRequestType.SendConfigCoins:
					animationName = "Coins";
					break;
			}
			return animationName;
		}

		/// <summary>
		/// Runs two plain string replacements in order, and the second one works on the result of
		/// the first.
		/// </summary>
		private static string GetFormattedMessage(string message)
		{
			message = message.Replace("coin", "coins"); //unify singular and plural form
			message = message.Replace("coins", "<coins> </coins>"); //format message with image
			return message;
		}

		/// <summary>
		/// Returns Unknown for any type found in neither list.
		/// </summary>
		private static RequestKind GetRequestKind(SocialRequestType requestType)
		{
			if (giftRequestsTypes.Contains(requestType)) {
				return RequestKind.Gift;
			}
			if (sendRequestsTypes.Contains(requestType)) {
				return RequestKind.Send;
			}
			return RequestKind.Unknown;
		}

		IEnumerator<object> HandleRequestTask(SocialRequest request, Lime.Widget slot, SocialUser friend)
		{
		    if (!Toolbox.IsNetworkAvailable() && request.FriendId != "@Helper") {
		        new NoInternetConnectionDialog();
		        yield break;
		    }
			if (request.Id != currentRequest) {
				Logger.Write("BFGSERVICES: Handling request {0}", request.Id);
				currentRequest = request.Id;

				// gold is the coin amount of a coin gift and stays 0 for other types; it feeds the
				// collect group of the analytics event below.
				var gold = 0;
				var life = 0;
				// Value assumes a type is set, which holds because rows are built only for
				// requests that have a type.
				switch (request.RequestType.Value)
				{
					case SocialRequestType.Send10Coin:
					case SocialRequestType.Send50Coins:
					case SocialRequestType.Send100Coins:
					case SocialRequestType.Send300Coins:
					case SocialRequestType.Send500Coins:
					case SocialRequestType.SendConfigCoins:
						gold = request.RequestType.Value.GetCoinsAmount();
						yield return AcceptResourceTask(request);
						break;
					case SocialRequestType.SendLife:
						life++;
						yield return AcceptLifeTask(friend, request);
						break;
					case SocialRequestType.AskForLife:
						// Once the daily share limit is reached, an alert is shown and the ask
						// stays in the list.
						if (!The.ApplicationData.CanShareLifeToday()) {
							new AlertDialog("[33]You can share no more than {0} lives per day".Localize(The.Config.LivesSharedWithFriendsPerDay));
						} else {
							yield return SendBackTask(request, SocialRequestType.SendLife);
						}
						break;
					case SocialRequestType.AskForCoins:
						yield return SendBackTask(request, SocialRequestType.Send10Coin);
						break;
				}

				// The analytics event is sent after the chosen task finishes, even when that task
				// granted nothing.
				Kontagent.FireEvent(Kontagent.Category.Share, "share",
					request.RequestType.Value.ToSnakeCase(),
					Kontagent.StatsAction.Receive, 0, new StatGroup[] {
						new GroupStandard(), new GroupUserStats(The.Progress),
						new GroupBalances(), new GroupCollect(gold, 0, 0, null), new GroupFlags(), new GroupAbTest()
					}
				);
			} else {
				Logger.Write("BFGSERVICES: Request {0} already being handled", request.Id);
			}
		}

		IEnumerator<object> AcceptLifeTask(SocialUser friend, SocialRequest request)
		{
			if (The.Progress.Lives >= The.Progress.GetMaxLives()) {
				new AlertDialog("[34]You already have {0} lives".Localize(The.Progress.GetMaxLives()));
				currentRequest = null;
				yield break;
			}
		    if (request.FriendId == "@Helper") {
		        if (!The.Progress.IsFacebookRewardLifeAchieved) {
		            The.Progress.IsFacebookRewardLifeAchieved = true;
                    The.Progress.AddLives(1);
		            The.ApplicationData.Save();
		            OnLifeAdded.SafeInvoke();
                }
		        RemoveRequestAndRefresh(request);
		    }
		    else {
		        var success = new TaskResult<bool>();
		        yield return The.SocialManager.DeleteObject(request.Id, success);
		        if (success.Value) {
		            The.Progress.AddLives(1);
		            The.ApplicationData.Save();
		            OnLifeAdded.SafeInvoke();
		            RemoveRequest(request);

		            yield return AskForSendLifeBack(friend);
		            RefreshItems();
		        }
		    }
		}

		/// <summary>
		/// Stops if the daily share limit is reached or the dialog closes without its confirm
		/// callback. Otherwise it sends one life to the friend.
		/// </summary>
		IEnumerator<object> AskForSendLifeBack(SocialUser friend)
		{
			if (!The.ApplicationData.CanShareLifeToday()) {
				yield break;
			}

			bool send = false;
			SendLifeBack dialog = new SendLifeBack(friend, () => send = true);
			yield return dialog.WaitForDisappear();
			if (!send) {
				yield break;
			}

			yield return The.SocialManager.SendRequest(SocialRequestType.SendLife, 1, friend.Id);
		}

		/// <summary>
		/// With gifting enabled, only the request is deleted. Otherwise a reply is sent first when
		/// the friend is known and has an id, and then the request is deleted. Without network,
		/// currentRequest is cleared so the row can be retried after the dialog closes.
		/// </summary>
		IEnumerator<object> SendBackTask(SocialRequest request, SocialRequestType requestType)
		{
			var friend = The.SocialDatabase.Users.Find(f => f.Id == request.FriendId || f.RaveId == request.FriendId);

			if (Toolbox.IsNetworkAvailable()) {
				if (Toolbox.IsBFGGiftingEnabled()) {
				    yield return The.SocialManager.DeleteObject(request.Id);
				} else {
                    if (friend != null && friend.Id != null)
				        yield return The.SocialManager.SendRequest(requestType, 1, friend.Id);
				    yield return The.SocialManager.DeleteObject(request.Id);
				}
				RemoveRequestAndRefresh(request);
			} else {
				currentRequest = null;
				var dialog = new NoInternetConnectionDialog();
				yield return dialog.WaitForDisappear();
				yield return null;
			}
		}

		/// <summary>
		/// Both the social database and application data are saved right after removal, so the
		/// removal persists.
		/// </summary>
		void RemoveRequest(SocialRequest request)
		{
			The.SocialDatabase.RemoveRequest(request);
			The.SocialDatabase.Save();
			The.ApplicationData.Save();
		}

		void RemoveRequestAndRefresh(SocialRequest request)
		{
			RemoveRequest(request);
			RefreshItems();
		}

	    void BtnCancelClick()
		{
			Close();
		}

		IEnumerator<object> AcceptResourceTask(SocialRequest request)
		{
			if (request.FriendId == "@Helper") {
			    if (!The.Progress.IsFacebookRewardMoneyAchieved) {
			        The.Progress.IsFacebookRewardMoneyAchieved = true;
			        The.Progress.GoldShift(The.Config.FacebookRewardCoins);
			        Kontagent.FireGoldChangedEvent(Kontagent.Location.Fb, The.Config.FacebookRewardCoins, spend: "", collect: "coins");
			        MoneyChanged?.Invoke();
			    }
			    RemoveRequestAndRefresh(request);
            }
            else {
                var success = new TaskResult<bool>();
                yield return The.SocialManager.DeleteObject(request.Id, success);
                if (success.Value) {
                    var requestType = request.RequestType.Value;
                    switch (requestType) {
                        case SocialRequestType.Send10Coin:
                        case SocialRequestType.Send50Coins:
                        case SocialRequestType.Send100Coins:
                        case SocialRequestType.Send300Coins:
                        case SocialRequestType.Send500Coins:
                        case SocialRequestType.SendConfigCoins:
                            The.Progress.GoldShift(requestType.GetCoinsAmount());
                            Kontagent.FireGoldChangedEvent(Kontagent.Location.Fb, requestType.GetCoinsAmount(),
                                spend: "", collect: "coins");
                            break;
                    }

                    MoneyChanged?.Invoke();
                    RemoveRequestAndRefresh(request);
                    // Close runs after the list rebuild, so the dialog closes after each accepted
                    // friend coin gift.
                    Close();
                }
            }
        }

		protected override bool HandleAndroidBackButton()
		{
			Close();
			return true;
		}
	}
}
