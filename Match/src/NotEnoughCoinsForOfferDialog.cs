/*
 * Shows an offer dialog for when coins are short, with a replay button and a buy button. Buy runs
 * Shop.Prepare, whose price callback opens a product purchase for the current city. The purchase
 * callback then closes the dialog. IsReplayClicked records whether the replay button closed it.
 */
namespace Match
{
	using System;
	using Lime;

	public class NotEnoughCoinsForOfferDialog: Dialog
	{
		public bool IsReplayClicked { get; private set; }

		private readonly Action onBuy;
		private readonly int offerPrice;
		
		public NotEnoughCoinsForOfferDialog(Action onBuy, int offerPrice) :
			base("Shell/DiagramNoCoins", "Show", Layer.Dialog)
		{
			Root.RunAnimation(Shop.IsEmptyAndUnderage(offerPrice) ? "One" : "Two", "Buttons");
			Root.RunAnimation("Show", "CoreAnimation");

			Widget buyButton = Root.Find<Button>("BtnBuy");
			buyButton.Clicked += BuyBtnClick;

			Widget replayButton = Root.Find<Button>("BtnReplay");
			replayButton.Clicked += ReplayClicked;

			this.onBuy = onBuy;
			this.offerPrice = offerPrice;
		}

		private void ReplayClicked()
		{
			IsReplayClicked = true;
			Hide("Hide","CoreAnimation");
			Close();
		}

		private void BuyBtnClick()
		{
			Shop.Prepare(
				price =>
				{
					Shop.CreateToPurchaseProduct(
						The.Progress.GetCurrentCity(),
						(sender, auto) =>
						{
							// If the purchase was not automatic the dialog is only hidden and
							// onBuy is not called; in both cases it closes afterwards.
							if (!auto) {
								Root.Visible = false;
							} else {
								onBuy();
							}

							Close();
						}, price);
				}, ShopIntent.PurchaseProduct, offerPrice);
		}
	}
}
