/*
 * Lists the player's requests as cloned message slots in a scrolling list, where each one can be
 * claimed or deleted. Show opens nothing but a no-connection dialog when the network is down.
 * RefreshItems rebuilds the whole list after expired messages are cleared. Each slot can count
 * down to its expiry and marks its request as opened once it scrolls onscreen. The claim button
 * starts ClaimTask, which applies any rewards. Changes that need persisting set saveRequired, and
 * Close saves application data only while that flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs.SceneElements;
using Match.Statistics;
using Match.ScreensAndDialogs.Map;
using static Lime.StringExtensions;

namespace Match
{
	public class Inbox : Dialog
	{
		/// <summary>
		/// Detached from the tree in the constructor, so it never shows itself and serves only as
		/// the source for Clone.
		/// </summary>
		private readonly Widget messageSlotTemplate;
		private readonly ListView listView;
		private readonly City city;
		/// <summary>
		/// Set when a request is opened or removed. ClaimTask clears it because it saves at once.
		/// </summary>
		private bool saveRequired;

		/// <summary>
		/// Returns null when the network is unavailable, so callers must allow for a missing Inbox.
		/// </summary>
		public static Inbox Show(City city, System.Action onAfterShow, System.Action onClosed)
		{
			if (Toolbox.IsNetworkAvailable()) {
				return new Inbox(city, onAfterShow, onClosed);
			} else {
				new NoInternetConnectionDialog();
				return null;
			}
		}

		private Inbox(City city, System.Action onAfterShow, System.Action onClosed) : base("Shell/Inbox", "Show")
		{
			this.city = city;
			OnAfterShow = onAfterShow;
			Closed = onClosed;
			((IText)Root["Message"]).OverflowMode = TextOverflowMode.Minify;
			foreach (var s in Root.DescendantsOf<SimpleText>("Caption")) {
				s.OverflowMode = TextOverflowMode.Minify;
			}
			Root["BtnCancel"].Clicked = BtnCancelClick;
			listView = new ListView((Frame)Root["Slots"], Root["Slots"]["SliderGroup"]);
			messageSlotTemplate = Root["SlotMessage"];
			messageSlotTemplate.Unlink();
			RefreshItems();
			ScreensAndDialogs.Map.Map.Snapshot.ApplyOnImage(Root.Find<Image>("MapPieceRenderToTextureHere"));
		}

		private void RefreshItems()
		{
			listView.Clear();
			listView.AddHeaderByTemplate(Root, "ShiftTemplate");
			The.SocialDatabase.ClearExpiredMessages();
			// Requests with no ExpirationDateTime sort first, because nullable ordering puts null
			// before any date. Null slots from unknown types are skipped.
			foreach (var widget in from r in Request.GetRequests() orderby r.ExpirationDateTime select CreateSlot(r)) {
				if (widget != null) {
					listView.Add(widget);
				}
			}
		}

		private Widget CreateSlot(Request request)
		{
			var users = The.SocialDatabase.Users;
			var senderUser = request.Sender;
			var title = request.Title;
			Widget slot;
			switch (request.Type) {
				case RequestType.Gift:
				case RequestType.Message:
				case RequestType.ExternalUrl:
				case RequestType.Deeplink:
				case RequestType.ServiceMessage:
				case RequestType.ServiceGift:
				case RequestType.DefinedServiceGift:
					{
						slot = messageSlotTemplate.Clone();
						// The claim button is hidden only for a Deeplink request that is not
						// removed after claiming.
						slot["BtnClaim"].Visible = request.Type != RequestType.Deeplink || request.ShouldRemoveAfterClaim;
						slot["BtnClaim"].Clicked = () => {
							// The New badge is cleared before the network check, so it disappears
							// even when the claim cannot proceed.
							slot["New"].Visible = false;
							if (!Toolbox.IsNetworkAvailable()) {
								new NoInternetConnectionDialog();
							} else {
								Root.Tasks.Add(ClaimTask(request, slot));
							}
						};
						slot["BtnClaim/Text"].Text = GetTextForClaimButton(request.Type);
						slot["BtnDelete"].Clicked = () => {
							new Confirmation(
								"[]This message and it's content will be permanently deleted",
								() => { RemoveRequestAndRefresh(request); });
						};
						slot["BtnDelete"].Visible = false;
						if (request.ExpirationDateTime != null) {
							var timeUntilExpire = request.ExpirationDateTime - TimeServer.GetTime(false);
							var maxTimeLeftToDisplay = TimeSpan.FromDays(The.Config.GameBoxDoNotShowExpirationTimeMoreThanDays);
							// The countdown shows only inside the configured window. With 3 days
							// configured, an expiry 2 days away shows, but one 5 days away stays
							// hidden and gets no per-frame handler.
							if (timeUntilExpire < maxTimeLeftToDisplay) {
								slot["ExpireTime"].Visible = true;
								// Recomputed every frame. Once the time runs out, the slot unlinks
								// and disposes itself from the list.
								slot.Updated += delta => {
									var timeLeft = request.ExpirationDateTime.Value - TimeServer.GetTime(false);
									if (timeLeft > TimeSpan.Zero) {
										slot["ExpireTime"].Text = "[]expires in {0}".Localize(Toolbox.GetFormattedTime(timeLeft));
									} else {
										slot.UnlinkAndDispose();
									}
								};
							}
						}
						if (request.IsRead) {
							slot["New"].Visible = false;
						} else {
							slot["New"].Visible = true;
							slot.Tasks.Add(TrackThatSlotHasBeenViewed(request, slot));
						}
						break;
					}
				default: {
						Logger.Write("[Inpox]: Unknown request type");
						return null;
					}
			}
			slot["Name"].Text = senderUser.Name;
			slot["Title"].Text = title;

			var messageWidget = slot["Message"];
			messageWidget.Text = request.Message;
			// Shrinks the message to its measured text height and the slot by the same amount. A
			// 200-high box holding 80 of text gives a difference of 120, so a 400-high slot
			// becomes 280. Taller text makes the difference negative and grows the slot.
			var height = (messageWidget as IText).MeasureText().Height;
			var dictance = messageWidget.Size.Y - height;
			messageWidget.Size = new Vector2(messageWidget.Size.X, height);
			slot.Size = new Vector2(slot.Size.X, slot.Size.Y - dictance);

			new AvatarElement(slot["Avatar"]) { Texture = senderUser.AvatarTexture };
			// Called for every slot built, including on each refresh.
			Request.AcknowledgeImpression(request);
			return slot;
		}

		/// <summary>
		/// Polls once per frame until the slot is onscreen, then marks the request opened a single
		/// time and ends.
		/// </summary>
		private IEnumerator<object> TrackThatSlotHasBeenViewed(Request request, Widget slot)
		{
			while (true) {
				if (listView.IsItemOnscreen(slot)) {
					Logger.Write($"Request opened {request.Id}");
					saveRequired = true;
					Request.OpenRequest(request);
					yield break;
				}
				yield return null;
			}
		}

		/// <summary>
		/// ServiceMessage and the other service types fall to the default Thanks caption.
		/// </summary>
		static string GetTextForClaimButton(RequestType type)
		{
			switch (type) {
				case RequestType.Message:
					return "[]Thanks";
				case RequestType.Gift:
					return "[]Accept";
				case RequestType.ExternalUrl:
				case RequestType.Deeplink:
					return "[]Follow";
				default:
					return "[]Thanks";
			}
		}

		private IEnumerator<object> ClaimTask(Request request, Widget slot)
		{
			var acceptResult = new TaskResult<bool>();
			// Suspends until AcceptRequest fills acceptResult; a false result shows a failure
			// alert.
			yield return Request.AcceptRequest(request, acceptResult);
			if (acceptResult.Value) {
				// Reward handling runs only when IsServiceMessage holds for the type. Otherwise an
				// accepted request changes nothing further here.
				if (request.Type.IsServiceMessage()) {
					// Bonuses that TryGenerateBonus returns as null are dropped before they are
					// applied.
					var serviceMessageRewards = request.Reward == null ? null : request.Reward.Select(cfg => cfg.TryGenerateBonus(false)).Where(b => b != null).ToList();
					var giftBoxReward = new List<GiftBoxReward>();
					if (serviceMessageRewards != null && serviceMessageRewards.Count > 0) {
						Toolbox.Apply(serviceMessageRewards, Statistics.Kontagent.Location.Inbox);
						giftBoxReward.AddRange(serviceMessageRewards.Select(r => r.ToGiftBoxReward()));
					}

					var playsetReward = request.PlaysetReward;
					if (playsetReward != null) {
						// The items are shuffled and then the first NumberOfItemsUserShouldReceive
						// are unlocked, which must not exceed the item count. For example, 2 of 5
						// items picks two at random.
						Toolbox.Randomize(playsetReward.Items);
						for (var i = 0; i < playsetReward.NumberOfItemsUserShouldReceive; i++) {
							var item = playsetReward.Items[i];
							The.Progress.PlaysetProgress.Unlock(item.PlaysetConfig, item.ItemConfig);
							giftBoxReward.Add(new GiftBoxReward {
								Playset = item.ItemConfig?.GetId(item.PlaysetConfig) ?? item.PlaysetConfig.Name,
								Type = GiftBoxRewardType.Playset
							});
						}
					}

					var progressReward = request.ProgressReward;
					if (progressReward != null) {
						The.Progress.CustomerSupportUpdateProgressTo(progressReward.City, progressReward.Level, progressReward.Completion);
					}
					// Saves immediately, which also covers any earlier pending change, so the flag
					// is cleared.
					if (progressReward != null || giftBoxReward.Count > 0) {
						saveRequired = false;
						The.ApplicationData.Save();
					}
					if (giftBoxReward.Count > 0) {
						var f = new GiftBoxDialog(giftBoxReward, false);
						// The slot is removed before waiting for the gift dialog to disappear.
						if (request.ShouldRemoveAfterClaim) {
							slot.UnlinkAndDispose();
						}
						yield return f.WaitForDisappear();
					}
					var haveProcessedDeeplink = false;
					if (request.Type == RequestType.Deeplink) {
						haveProcessedDeeplink = HandleDeeplinks();
					}
					if (progressReward != null) {
						// Closes every visible dialog, topmost first, over a copied array so
						// closing does not disturb iteration. It then opens MainMenu.
						foreach (var dialog in Dialog.VisibleDialogs.AsEnumerable().Reverse().ToArray()) {
							dialog.Close();
						}
						new MainMenu();
					} else if (haveProcessedDeeplink) {
						Close();
					}
					// Without gifts, removal after claiming happens here instead.
					if (giftBoxReward.Count == 0 && request.ShouldRemoveAfterClaim) {
						slot.UnlinkAndDispose();
					}
				}
			} else {
				new AlertDialog("[]Failed to process request");
			}
		}

		/// <summary>
		/// Consumes queued Inbox, Shop and Gift deeplinks in that order. Gift passes the segment
		/// after the first '/' to promo codes. A Map deeplink returns true when it names,
		/// case-insensitively, an unlocked and available city other than this one, or has a third
		/// segment.
		/// </summary>
		private bool HandleDeeplinks()
		{
			var deeplink = DeeplinkManager.Instance.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Inbox);
			if (!string.IsNullOrWhiteSpace(deeplink)) {
				DeeplinkManager.Instance.RemoveDeeplinkFromQueue(deeplink);
			}

			deeplink = DeeplinkManager.Instance.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Shop);
			if (!string.IsNullOrWhiteSpace(deeplink)) {
				OpenShop();
				DeeplinkManager.Instance.RemoveDeeplinkFromQueue(deeplink);
			}

			deeplink = DeeplinkManager.Instance.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Gift);
			if (!string.IsNullOrWhiteSpace(deeplink)) {
				var data = deeplink.Split('/');
				if (data.Length >= 2) {
					PromoManager.CheckPromoCodes(data[1]);
				}
				DeeplinkManager.Instance.RemoveDeeplinkFromQueue(deeplink);
			}

			deeplink = DeeplinkManager.Instance.ProcessDeeplinks(DeeplinkManager.DeepLinkEvents.Map);
			if (!string.IsNullOrWhiteSpace(deeplink)) {
				var data = deeplink.Split('/');
				if (data.Length >= 2 && Enum.TryParse(data[1], true, out City willOpenCity)) {
					var shouldCloseTopDialogs = willOpenCity != city && willOpenCity.IsUnlocked() && willOpenCity.IsAvailable();
					if (shouldCloseTopDialogs) {
						return true;
					}
					if (data.Length >= 3) {
						return true;
					}
				}
			}

			return false;
		}

		private void OpenShop()
		{
			Shop.Prepare(price => {
				new Shop(city, null);
			});
		}

		private void RemoveRequest(Request request)
		{
			// Marks the removal for saving on Close.
			saveRequired = true;
			Request.RemoveRequest(request);
		}

		private void RemoveRequestAndRefresh(Request request)
		{
			RemoveRequest(request);
			RefreshItems();
		}

		private void BtnCancelClick()
		{
			Close();
		}

		protected override bool HandleAndroidBackButton()
		{
			Close();
			// True reports the back press as handled.
			return true;
		}

		public override void Close()
		{
			if (saveRequired) {
				The.ApplicationData.Save();
			}
			base.Close();
		}
	}
}
