/*
 * Out-of-lives dialog showing the heart count and refill timer, with options to refill lives for
 * coins, buy coins, or watch a reward video to cut the wait. livesState picks the visible panel,
 * and TimeListener, running every frame, moves between panels as infinite lives run out or lives
 * fill up. Cancelling while lives are missing first switches to the video offer when an ad is
 * available; only a later cancel closes. After a reward, a speed-up mode briefly overrides the
 * displayed lives and timer to fast-forward through the time gained.
 */
using System;
using System.Collections.Generic;
using Lime;
using Match.ScreensAndDialogs.Map;

namespace Match
{
	public class NeedLives : Dialog
	{
		private enum LivesState
		{
			Infinite,
			Full,
			NotFull
		}

		private enum State
		{
			RefillLives,
			ShowRewardVideo
		}

		/// <summary>
		/// One of Infinite, Full or NotFull. It is set by the setup methods and updated by
		/// TimeListener, and only NotFull makes cancel offer a video.
		/// </summary>
		private LivesState livesState;
		private readonly City city;
		public KontagentHandler KontagentEvent;
		/// <summary>
		/// Becomes ShowRewardVideo once the video offer is shown, so a later cancel closes
		/// directly.
		/// </summary>
		private State state;

		/// <summary>
		/// While true, Lives and SecondUntilNextLive read the overrided fields instead of progress,
		/// and TimeListener keeps NotFull from turning into Full.
		/// </summary>
		private bool isTimeSpeedUpMode = false;
		private int overridedLivesCount = 0;
		private int overridedSecondsUntilNextLive = 0;

		protected override bool DisableBackgroundUpdating => false;

		public static Dialog Show(City city, Action closed, KontagentHandler kontagentEvent = null,
			bool isFirstAwarded = false, int minutes = 0)
		{
			var dialog = new NeedLives(city, isFirstAwarded, minutes) {KontagentEvent = kontagentEvent};
			dialog.Closed += closed;
			return dialog;
		}

		private NeedLives(City city, bool isFirstAwarded, int minutes)
			: base("Shell/NeedLives", "Show")
		{
			this.city = city;

			state = State.RefillLives;
			
			SetupForLivesRefilling(isFirstAwarded, minutes);
			// TimeListener runs for the dialog's lifetime and refreshes the timer and heart
			// caption every frame.
			Root.Tasks.Add(TimeListener);

			Map.Snapshot.ApplyOnImage(Root.Find<Image>("MapPieceRenderToTextureHere"));
		}

		private void SetupForRewardVideo()
		{
			state = State.ShowRewardVideo;
			// Clicked is assigned rather than added, so these handlers replace the cancel and
			// speed-up handlers set earlier.
			Root["BtnCancel"].Clicked = BtnCancel_Click;
			Root["WinGroup"].RunAnimation("WatchVideo");

			Root["BtnSpeedUp"].Clicked = () =>
			{
				Root.Tasks.Add(OnSpeedUpButtonClicked());
			};

			var caption = Root["BtnSpeedUp"]["CaptionVideo"];
			caption.Text = string.Format(caption.Text.Localize(), The.Config.SpeedUpLivesRefillingInMinutes);

			livesState = LivesState.NotFull;
		}

		/// <summary>
		/// Hides the UI, plays a reduce-time ad, and waits until the ad fails or closes. If a
		/// reward came, the fast-forward starts from the lives and timer captured just before the
		/// reward was applied.
		/// </summary>
		private IEnumerator<object> OnSpeedUpButtonClicked()
		{
			bool completed = false;
			int livesCount = The.Progress.Lives;
			int secondsUntilNextLive = The.Progress.GetSecondsUntilNextLife();
			bool rewardHasReceived = false;
			bool videoHasClosed = false;

			// OnClosed always calls this. If the reward arrives after the close, the reward
			// handler calls it again, so the speed-up still starts.
			void IfVideoClosed()
			{
				if (rewardHasReceived)
					SpeedUpTime(The.Config.SpeedUpLivesRefillingInMinutes * 60, livesCount, secondsUntilNextLive);
				completed = true;
			}
			
			yield return Root.RunAnimation("HideOnlyUi");
			VideoAdManager.TryPlayAd(new VideoAdManager.VideoAdOptions
			{
				Location = VideoAdManager.VideoLocation.ReduceTime,
				OnRewardReceived = () =>
				{
					rewardHasReceived = true;
					SetupForLivesRefilling(false, 0);
					livesCount = The.Progress.Lives;
					secondsUntilNextLive = The.Progress.GetSecondsUntilNextLife();
					// additionalTime is the gap between the stored SecondsUntilNextLife and the
					// computed remaining seconds; adding it back after the reduction keeps that
					// gap.
					var additionalTime = The.Progress.SecondsUntilNextLife - The.Progress.GetSecondsUntilNextLife();
					// Applies the configured minutes, converted to seconds, to the real progress
					// and writes lives and timer back through the out parameters.
					Toolbox.NextLifeTimeReduce(
						The.Progress.Lives,
						The.Progress.GetSecondsUntilNextLife(),
						The.Config.SpeedUpLivesRefillingInMinutes * 60,
						out The.Progress.Lives,
						out The.Progress.SecondsUntilNextLife
					);
					The.Progress.SecondsUntilNextLife += additionalTime;
					if (videoHasClosed)
						IfVideoClosed();
				},
				OnClosed = () =>
				{
					videoHasClosed = true;
					IfVideoClosed();
				},
				OnFailed = () =>
				{
					completed = true;
					new AlertDialog("[]No video available at the time.".Localize());
				}
			});

			while (!completed)
				yield return null;
			
			yield return Root.RunAnimation("ShowOnlyUi");
		}

		/// <summary>
		/// Chooses the panel from progress: infinite lives first, then whether lives can be
		/// restored, otherwise full. With isFirstAwarded the cancel button is disposed, only Got It
		/// closes, and the cancel and OK handlers are not wired.
		/// </summary>
		private void SetupForLivesRefilling(bool isFirstAwarded, int minutes)
		{
			Root["OurCoins"].Text = The.Progress.Gold.Localize();
			Root["BtnBuyCoins"].Enabled = true;
			// Assigns the handler each time. This setup runs again after a reward, and the handler
			// stays attached once.
			Root["BtnBuyCoins"].Clicked = BtnBuyCoins_Clicked;
			Widget btnCancel = Root["BtnCancel"];

			if (The.Progress.InfiniteLives())
			{
				if (isFirstAwarded)
				{
					Root["InfiniteLivesFirstTimeGroup"]["Text"].Text = "[]You earned {0} minutes of infinite lives!".Localize(minutes);
					Root["WinGroup"].RunAnimation("NotLimitedFirst");
					btnCancel.UnlinkAndDispose();
					Root["BtnGotIt"].Clicked = Close;
				}
				else
					Root["WinGroup"].RunAnimation("NotLimited");
				livesState = LivesState.Infinite;
			}
			else if (The.Progress.CanRestoreLives())
			{
				Root["WinGroup"].RunAnimation("NoLives");
				livesState = LivesState.NotFull;
			}
			else
			{
				Root["WinGroup"].RunAnimation("FullLivesAll");
				livesState = LivesState.Full;
			}

			Root["BtnRefill"].Clicked = OnRefillButtonClicked;
			if (!isFirstAwarded)
			{
				btnCancel.Clicked = BtnCancel_Click;
				Root["BtnOk"].Clicked = Close;
			}

			var refillCaption = Root["BtnRefill"]["Caption"];
			// The caption's localized text is a format string that receives the localized price.
			refillCaption.Text = string.Format(refillCaption.Text.Localize(), The.Config.RestoreLivesPrice.Localize());
		}

		private void BtnBuyCoins_Clicked()
		{
			Shop.Prepare(price =>
			{
				Shop.CreateToPurchaseProduct(The.Progress.GetCurrentCity(), (sender, auto) => { Root["OurCoins"].Text = The.Progress.Gold.Localize(); }, price);
			}, intent: ShopIntent.PurchaseProduct, price: 0);
		}

		private void BtnCancel_Click()
		{
			var isWithoutVideoState = state != State.ShowRewardVideo;
			var isLivesLose = livesState == LivesState.NotFull;

			// Only a cancel outside the video state with lives missing goes to the video offer;
			// with no ad available it logs a placement and closes.
			if (isWithoutVideoState && isLivesLose)
			{
				bool hasVideoCanBePlayed = Toolbox.IsAdVideoAvailable(VideoAdManager.VideoLocation.ReduceTime);
				
				if (hasVideoCanBePlayed)
					Root.Tasks.Add(SetupForRewardVideoTask);
				else
				{
					Toolbox.LogCustomPlacement("OutOfLivesAfterClose", Toolbox.CustomPlacementType.CrossSellInterstitial);
					Close();
				}
				return;
			}

			Close();
		}
		
		private IEnumerator<object> SetupForRewardVideoTask()
		{
			yield return Root.RunAnimation("HideOnlyUi");
			SetupForRewardVideo();
			yield return Root.RunAnimation("ShowOnlyUi");
		}

		/// <summary>
		/// Without enough gold it opens the shop, or shows an alert when Shop.IsEmptyAndUnderage
		/// holds for the price; otherwise it buys at once.
		/// </summary>
		private void OnRefillButtonClicked()
		{
			if (The.Progress.Gold < The.Config.RestoreLivesPrice)
			{
				if (Shop.IsEmptyAndUnderage(The.Config.RestoreLivesPrice))
					AlertDialog.ShowNotEnoughCoinsAlert();
				else
					OpenShop();
				return;
			}

			PurchaseLives();
		}

		/// <summary>
		/// The dialog closes immediately. A purchase callback flagged auto buys the lives
		/// afterwards.
		/// </summary>
		private void OpenShop()
		{
			Shop.Prepare(price =>
			{
				Shop.CreateToPurchaseProduct(The.Progress.GetCurrentCity(), (sender, auto) =>
				{
					if (auto)
						PurchaseLives();
				}, price);
			}, intent: ShopIntent.PurchaseProduct, price: The.Config.RestoreLivesPrice);

			Close();
		}

		/// <summary>
		/// purchasedLives is taken before RestoreLives so that it counts the lives actually added;
		/// for example, a maximum of 5 with 2 left reports 3. Gold is deducted and progress saved
		/// before the event fires and the dialog closes.
		/// </summary>
		private void PurchaseLives()
		{
			var purchasedLives = The.Progress.GetMaxLives() - The.Progress.Lives;

			The.Progress.GoldShift(-The.Config.RestoreLivesPrice);

			Match.Statistics.Kontagent.FireGoldChangedEvent(Match.Statistics.Kontagent.Location.BuyLives, -The.Config.RestoreLivesPrice, "coins", "", false, false);

			The.Progress.RestoreLives();

			The.ApplicationData.Save(null);
			FireBuyLivesEvent(purchasedLives);
			Close();
		}

		private void FireBuyLivesEvent(int purchasedLives)
		{
			FireKontagentEvent("life_refill", The.Config.RestoreLivesPrice, purchasedLives, "economy", "premium_currency_spend", "item_purchase");
		}

		private void FireKontagentEvent(string name, int value, int tier, string details1, string details2, string details3)
		{
			KontagentEvent?.Invoke(name, value, tier, details1, details2, details3);
		}

		public delegate void KontagentHandler(string name, int value, int tier,
			string details1, string details2, string details3);

		private int Lives => isTimeSpeedUpMode ? overridedLivesCount : The.Progress.Lives;
		private int SecondUntilNextLive => isTimeSpeedUpMode ? overridedSecondsUntilNextLive : The.Progress.GetSecondsUntilNextLife();

		private void SpeedUpTime(int seconds, int initialLivesCount, int initialSecondsUntilNextLife)
		{
			isTimeSpeedUpMode = true;
			Root.Tasks.Add(SpeedUpTimeTask(seconds, initialLivesCount, initialSecondsUntilNextLife));
		}

		/// <summary>
		/// Fast-forwards the display: timePayload is real elapsed seconds times 500, so 0.1 s shows
		/// as 50 s of refilling. It stops in two cases. One is when the payload exceeds the granted
		/// seconds, the simulated lives equal the real lives and the simulated timer is below the
		/// real one. The other is when the simulated lives reach the maximum.
		/// </summary>
		private IEnumerator<object> SpeedUpTimeTask(int seconds, int initialLivesCount, int initialSecondsUntilNextLife)
		{
			var speed = 500;

			float elapsedTime = 0;
			yield return null;
			while (true)
			{
				elapsedTime += Task.Current.Delta;
				var timePayload = (int)(elapsedTime * speed);
				
				Toolbox.NextLifeTimeReduce(initialLivesCount, initialSecondsUntilNextLife, timePayload, out overridedLivesCount, out overridedSecondsUntilNextLive);

				if (timePayload > seconds && overridedLivesCount == The.Progress.Lives && overridedSecondsUntilNextLive < The.Progress.GetSecondsUntilNextLife() || overridedLivesCount == The.Progress.GetMaxLives())
				{
					// The overrides are cleared and the mode is turned off, so the getters fall
					// back to progress.
					overridedLivesCount = 0;
					overridedSecondsUntilNextLive = 0;

					isTimeSpeedUpMode = false;
					yield break;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Infinite drops to NotFull or Full when infinite lives end. NotFull moves to Full when no
		/// restore is possible and no speed-up is running. Full is never changed here.
		/// </summary>
		private IEnumerator<object> TimeListener()
		{
			while (true)
			{
				if (livesState == LivesState.Infinite)
				{
					if (!The.Progress.InfiniteLives())
					{
						if (The.Progress.CanRestoreLives())
						{
							Root["WinGroup"].RunAnimation("NotLimitedToNoLives");
							livesState = LivesState.NotFull;
						}
						else
						{
							Root["WinGroup"].RunAnimation("NotLimitedToFullAll");
							livesState = LivesState.Full;
						}
					}
					else
						Root["TimeNotLimited/Time"].Text = Toolbox.GetFormattedTime(The.Progress.GetInfiniteLivesTimeLeft());
				}
				else if (livesState == LivesState.NotFull)
				{
					if (!The.Progress.CanRestoreLives() && !isTimeSpeedUpMode)
					{
						Root["WinGroup"].RunAnimation("ToFullLivesAll");
						livesState = LivesState.Full;
					}
					else
						Root["TimeGroup/Time"].Text = Toolbox.GetFormattedTime(SecondUntilNextLive);
				}

				// The heart count uses Lives, so it shows the simulated value during a speed-up.
				Root["HeartGroup"]["Caption"].Text = $"{Lives}";
				yield return null;
			}
		}

		/// <summary>
		/// The back button closes directly, without the video offer that BtnCancel_Click can show.
		/// </summary>
		protected override bool HandleAndroidBackButton()
		{
			Close();
			return true;
		}
	}
}
