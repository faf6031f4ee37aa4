/*
 * Runs the dialog shown when a level runs out of moves or time, which offers extra moves or time
 * for coins or for watching a reward video. The constructor stores the caller's callbacks and, by
 * dialog type, wires BtnBuy either to TryBuyTurns or to ShowRewardVideo. TryBuyTurns checks gold,
 * unless the tutorial made the offer free, and either opens the shop, shows an alert or calls
 * PerformPurchaseAndClose. That method charges the price, closes the dialog, passes the gain to
 * onOk and bumps the shared State.BoughtTimes, so the next dialog built with the same State offers
 * the next price tier. Giving up may first swap this dialog for a reward-video copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.Statistics;
using Match.Tutorial;
using Button = Lime.Button;
using Texture = Lime.Texture;
using Match.ScreensAndDialogs.GameScreen;

namespace Match
{
	public class EndOfLimits : DialogCoins
	{
		/// <summary>
		/// Passed in by the caller and shared with any dialog that replaces this one. BoughtTimes
		/// picks the offer tier: 0 is small, 1 is medium, and 2 or more is clamped to big.
		/// </summary>
		private readonly State state;
		public class State
		{
			public int BoughtTimes;
		}

		private readonly Action<int, bool> onOk;
		private readonly Action<PowerUpType> onPowerUpUpdated;
		private readonly Action onLose;
		private readonly Type dialogType;
		private readonly Action<int> onSpend;
		private bool wasPlayerNotifiedAboutLastLife;
		private bool allowFreeLastLife = true;
		private readonly bool isLifeTaken;
		private readonly LevelIdentity levelIdentity;

		public enum Type
		{
			Unknown,
			Moves,
			Time,
			Bomb,
			RewardVideo,
		}

		private bool AllowFreeLastLife()
		{
			return allowFreeLastLife;
		}

		private void SpendFreeLastLife()
		{
			allowFreeLastLife = false;
		}

		protected override bool DisableBackgroundRendering { get { return false; } }
		protected override bool DisableBackgroundUpdating { get { return false; } }

		/// <summary>
		/// Type.Bomb and Type.Unknown match no case in the switch, so BtnBuy is left without a
		/// purchase handler for them.
		/// </summary>
		public EndOfLimits(City city, Type dialogType, Action<int, bool> onOk, Action<PowerUpType> onPowerUpUpdated, Action onLose, State state, bool isLifeTaken, List<PowerUpType> availablePowerUps, Action<int> onSpend, Widget limitsWidget, LevelIdentity levelIdentity)
		: base("Shell/EndOfLimits", city, false)
		{
			this.onOk = onOk;
			this.onPowerUpUpdated = onPowerUpUpdated;
			this.onLose = onLose;
			this.dialogType = dialogType;
			this.onSpend = onSpend;
			this.isLifeTaken = isLifeTaken;
			this.state = state;
			this.levelIdentity = levelIdentity;

			var coinsTitle = Root["OurCoins"];
			var coinsUpdater = new ScoreUpdater(coinsTitle, shrinkLimit: 1000000);
			coinsUpdater.Reset(The.Progress.Gold);
			// Rolls the displayed coin count toward the live balance every frame, so gold bought
			// in the shop while the dialog is open shows up here.
			coinsTitle.Updating += delta => coinsUpdater.RollTo(The.Progress.Gold);

			Root["Ui"].RunAnimation("Show");

			Root["BtnGiveUp"].Clicked = BtnCancel_Click;

			switch (dialogType)
			{
				case Type.Moves:
					SetupForMoves();
					break;
				case Type.Time:
					SetupForTime();
					break;
				case Type.RewardVideo:
					SetupForShowingRewardVideo();
					break;
			}

			// escapeClosing stops a second Escape from calling onLose again, because Close only
			// queues the hide animation and the dialog keeps updating meanwhile.
			Root.Updating += delta =>
				{
					if (!escapeClosing && Root.Input.WasKeyPressed(Key.Escape))
					{
						escapeClosing = true;
						onLose.SafeInvoke();
						Close();
					}
					The.ApplicationData.GetLivesByTime(isLifeTaken);
				};
			The.SoundManager.PlayMusic("NormalM3", true, false);
		
			// Setting free makes the tutorial's purchase cost nothing: TryBuyTurns skips the gold
			// check and PerformPurchaseAndClose skips the deduction.
			if (!TutorialType.OutOfMoves.IsShown() && limitsWidget != null) {
				Root.Tasks.Add(OutOfMovesTutorialTask(limitsWidget));
				free = true;
			}
		}

		bool buttonClicked;
		bool escapeClosing;
		bool free;
		/// <summary>
		/// Disables BtnBuy and waits for Root's animation to finish. It then shows three tutorial
		/// bubbles in turn: the limits widget, the coin balance and the buy button. The locker is
		/// enabled while each bubble fades out, so taps between steps are blocked.
		/// </summary>
		IEnumerator<object> OutOfMovesTutorialTask(Widget limitsWidget) {
			var locker = new LockingFrame(Root);
			var btn = Root["BtnBuy"] as Button;
			btn.Enabled = false;
			while (Root.IsRunning) {
				yield return null;
			}
			var td = new TutorialData {
				Text = "[]Oh! It looks like we're out of moves!".Localize(),
				Position = TutorialData.PositionMode.BottomCenter,
				Accent = Accent.HeavyFade,
				PopupWidget = limitsWidget,
				Highlight = Highlight.ArrowToBottom,
				PreferedHightlightAngle = 0,
				HighlightPositionFunc = () => { return limitsWidget.CalcAABBInSpaceOf(The.World).Center + Vector2.Up * 20; },
				BubbleWidgetOffsetFunc = (Widget w) => Vector2.Down * (20 + (levelIdentity.IsKbLevel ? 40 : 0)/* accounting the hackish extra widget */),
			};
			locker.Enabled = false;
			var dialog = NewTutorialDialog(td);
			yield return dialog.WaitForClosed();
			locker.Enabled = true;
			yield return dialog.WaitForDisappear();
			locker.Enabled = false;
			var coinsGroup = Root["BalanceCoins"];
			td.Position = TutorialData.PositionMode.Automatic;
			td.Text = "[]That's your coins! You can buy extra moves and many other useful things for them!".Localize();
			td.PopupWidget = coinsGroup;
			td.Highlight = Highlight.Arrow;
			td.PreferedHightlightAngle = -90;
			td.HighlightPositionFunc = () => { return coinsGroup.CalcAABBInSpaceOf(The.World).Center + Vector2.Right * 30; };
			td.Position = TutorialData.PositionMode.AutomaticPreferHorizontal;
			td.BubbleWidgetOffsetFunc = (Widget w) => Vector2.Left * 30;
			dialog = NewTutorialDialog(td);
			yield return dialog.WaitForClosed();
			locker.Enabled = true;
			yield return dialog.WaitForDisappear();
			td.Text = "[]Get extra moves! Now for free!".Localize();
			td.PopupWidget = btn;
			td.Highlight = Highlight.FingerSingleTap;
			td.PreferedHightlightAngle = null;
			td.HighlightPositionFunc = () => { return btn.CalcAABBInSpaceOf(The.World).Center; };
			td.BubbleWidgetOffsetFunc = null;
			td.HideGotItButton = true;
			td.Position = TutorialData.PositionMode.Automatic;
			td.HideCloseButton = true;
			dialog = NewTutorialDialog(td);
			// Pauses briefly, then plays the button's "Magic" caption animation before the locking
			// frame is removed.
			yield return 0.7f;
			yield return btn["CaptionMagic"].RunAnimation("Magic");
			locker.Dispose();
		
			// TryBuyTurns sets buttonClicked. Input is restricted to the buy button, so that click
			// is the only way out of the loop.
			buttonClicked = false;
			btn.Enabled = true;
			btn.Input.RestrictScope();
			while (!buttonClicked) {
				yield return null;
			}
			btn.Input.DerestrictScope();
			dialog.Close();
			TutorialType.OutOfMoves.SetAsShown();
		}

		IEnumerator<object> CloseTask()
		{
			yield return Root["Ui"].RunAnimation("Hide");
			base.Close();
		}

		/// <summary>
		/// Queues the "Hide" animation before base.Close. ShowRewardVideo calls base.Close directly
		/// and skips the animation.
		/// </summary>
		public override void Close()
		{
			Root.Tasks.Add(CloseTask);
		}

		void BtnCancel_Click()
		{ 
			// Giving up first offers a reward video when an ad is ready. The replacement dialog
			// has type RewardVideo, so this offer appears at most once per chain.
			if (dialogType != Type.RewardVideo && Toolbox.IsAdVideoAvailable(VideoAdManager.VideoLocation.ContinuePlaying)) {
				Root.Tasks.Add(CloseAndShowRewardVideoDialog());
				return;
			}
			// When the life is not yet taken, one remaining life counts as the last one. For
			// example, with isLifeTaken false and Lives 1, the first click only sets the notified
			// flag, and a second click loses.
			if (The.Progress.InfiniteLives() || The.Progress.Lives > (isLifeTaken ? 0 : 1) || wasPlayerNotifiedAboutLastLife)
			{
				LoseAndClose();
				return;
			}

			wasPlayerNotifiedAboutLastLife = true;
			Root.Tasks.Add(NotifyAboutLastLifeTask);
		}

		IEnumerator<object> CloseAndShowRewardVideoDialog() {
			yield return Root["Ui"].RunAnimation("HideToWatchVideo");
			// The replacement is built after this dialog hides and reuses the same callbacks and
			// State. limitsWidget is null, so the tutorial cannot start again.
			Hidden += () => new EndOfLimits(currentCity, Type.RewardVideo, onOk, onPowerUpUpdated, onLose, state, isLifeTaken, null, onSpend, null, levelIdentity);
			Hide();
		}

		IEnumerator<object> NotifyAboutLastLifeTask()
		{
			yield break;
		}

		void LoseAndClose()
		{
			onLose.SafeInvoke();
			The.SoundManager.StopMusic();
			Close();
		}

		struct ExtraTurn {
			public int Gain;
			public int Price;
		}

		void SetupForTime()
		{
			var gains = new [] { The.Config.ExtraTimeSmallGain, The.Config.ExtraTimeMediumGain, The.Config.ExtraTimeBigGain };
			var prices = new [] { The.Config.ExtraTimeSmallPrice, The.Config.ExtraTimeMediumPrice, The.Config.ExtraTimeBigPrice};
			// Clamps to the last tier. The counter shows minutes and seconds: a gain of 75 gives
			// "+01:15".
			var et = state.BoughtTimes.Clamp(0, gains.Length - 1);
			var item = new ExtraTurn { Gain = gains[et], Price = prices[et] };
			var group = Root["SingleTime"];
			group["Counter"].Text = string.Format("+{0:00}:{1:00}", item.Gain / 60, item.Gain % 60);
			group["PayMoneyTxt"].Text = item.Price.Localize("N0");
			group["BtnBuy"]["Caption"].Text = group["BtnBuy"]["Caption"].Text.Localize(item.Price);
			group["BtnBuy"].Clicked += () => TryBuyTurns(item);
			// After any earlier purchase, the group switches to its boosted look.
			if (state.BoughtTimes > 0) {
				group.RunAnimation("WithBoost");
				group["PowerUp"].RunAnimation("SingleBooster");
				group["BoosterType"]["Texture"].RunAnimation("Energy");
			}
		}

		void SetupForMoves()
		{
			var gains = new[] { The.Config.ExtraMovesSmallGain, The.Config.ExtraMovesMediumGain, The.Config.ExtraMovesBigGain };
			var prices = new[] { The.Config.ExtraMovesSmallPrice, The.Config.ExtraMovesMediumPrice, The.Config.ExtraMovesBigPrice};
			// Uses the same clamp as SetupForTime, with the literal index 2. The tier index also
			// names the CaptionGroup animation: "0", "1" or "2".
			var et = state.BoughtTimes.Clamp(0, 2);
			var item = new ExtraTurn { Gain = gains[et], Price = prices[et] };

			Root["CaptionMoves"].Text = "+{0}".Localize(item.Gain);
			Root["BtnBuy"]["Caption"].Text = Root["BtnBuy"]["Caption"].Text.Localize(item.Price);
			Root["BtnBuy"].Clicked += () => TryBuyTurns(item);
			Root["CaptionGroup"].RunAnimation(et.ToString());
		}

		void SetupForShowingRewardVideo() {
			Root["CaptionMoves"].Text = "+{0}".Localize(The.Config.RewardedVideoExtraMoves);
			Root["BtnBuy"]["CaptionMagic"].RunAnimation("WatchVideo");
			Root["BtnBuy"].Clicked += ShowRewardVideo;
		}

		void ShowRewardVideo() {
			The.SoundManager.StopMusic();
			VideoAdManager.TryPlayAd(new VideoAdManager.VideoAdOptions {
				Location = VideoAdManager.VideoLocation.ContinuePlaying,
				OnRewardReceived = () => {
					// Grants the configured rewarded-video moves and closes at once, without the
					// hide animation.
					onOk?.Invoke(The.Config.RewardedVideoExtraMoves, false);
					base.Close();
				},
				OnFailed = () => new AlertDialog("[]No video available at the time.".Localize())
			});
		}

		void TryBuyTurns(ExtraTurn item)
		{
			// Set before the gold check, so any click ends the tutorial's wait even if the
			// purchase does not happen.
			buttonClicked = true;
			if (!free && The.Progress.Gold < item.Price)
			{
				// Returns without buying. The shop's own callback can finish the purchase later.
				if (Toolbox.AllowContextSensitiveIAPs() && !Shop.IsEmptyAndUnderage(item.Price))
				{
					OpenShop(true, item);
				}
				else
				{
					Toolbox.LogCustomPlacement("Purchase_inability", Toolbox.CustomPlacementType.Default);
					AlertDialog.ShowNotEnoughCoinsAlert();
				}
				return;
			}
			PerformPurchaseAndClose(item);
		}

		/// <summary>
		/// onSpend receives the price even when the offer is free. Close only queues the hide, so
		/// onOk runs while the dialog is still visible. BoughtTimes is incremented last and raises
		/// the tier for the next dialog sharing this State.
		/// </summary>
		private void PerformPurchaseAndClose(ExtraTurn item)
		{
			onSpend.SafeInvoke(item.Price);
			if (!free) {
				The.Progress.GoldShift(-item.Price);
				// Analytics label chosen by dialog type. Any type other than Time counts as moves.
				var res = dialogType == Type.Time ? "extra_time" : "extra_moves";
				Kontagent.FireGoldChangedEvent(Kontagent.Location.EndOfLimits, -item.Price, "coins");
				Kontagent.FireBoosterOrPowerupChangedEvent(Kontagent.Location.EndOfLimits, item.Gain, string.Empty, res);
				GameScreen.Instance.SessionData.GoldSpent += item.Price;
			}
			The.ApplicationData.Save();
			Close();
			onOk?.Invoke(item.Gain, false);
			state.BoughtTimes = state.BoughtTimes + 1;
		}

		/// <summary>
		/// Fades each looping audio node under Root over 0.5 before stopping it.
		/// ResumeAllLoopingSounds restarts them the same way.
		/// </summary>
		private void StopAllLoopingSounds()
		{
			foreach (var audio in Root.Nodes.OfType<Audio>())
			{
				if (audio.Looping)
				{
					audio.FadeTime = 0.5f;
					audio.Stop();
				}
			}
		}

		private void ResumeAllLoopingSounds()
		{
			foreach (var audio in Root.Nodes.OfType<Audio>())
			{
				if (audio.Looping)
				{
					audio.FadeTime = 0.5f;
					audio.Play();
				}
			}
		}

		void OpenShop(bool autoBuy, ExtraTurn item)
		{
			// With autoBuy, the shop is prepared for the item's price. After a shop purchase, the
			// item is bought only if the shop reports an automatic buy and the gold now covers the
			// price.
			Shop.Prepare((price) => {
				Shop.CreateToPurchaseProduct(The.Progress.GetCurrentCity(), (sender, auto) => {
					if (auto && The.Progress.Gold >= price) {
						PerformPurchaseAndClose(item);
					}
				}, price);
			}, ShopIntent.PurchaseProduct, autoBuy ? item.Price : 0);
		}
	}
}
