/*
 * Base dialog for coin screens. It logs a shop placement, wires or hides the buy-coins button and
 * refreshes the coin counter every frame. Once a subclass calls SetupDiscount, a per-frame task
 * keeps the coupon countdown current and shows or hides the coupon group as the coupon appears or
 * expires. Subclasses react through OnCouponChanged.
 */
using System;
using System.Collections.Generic;
using Lime;
using Match.Statistics;

namespace Match
{
	public class DialogCoins : Dialog
	{
		protected readonly City currentCity;
		private bool isCouponShown = false;

		public DialogCoins(string path, City city, bool hideShopButton = false) : base (path)
		{
			this.currentCity = city;

			Toolbox.LogCustomPlacement("shop_open");

			var btnBuyCoins = Root.TryFind<Widget>("BtnBuyCoins");
			if (btnBuyCoins != null) {
				// The button is hidden when the caller asks for it or when Shop.IsEmptyAndUnderage
				// is true for the coins index.
				hideShopButton = hideShopButton || Shop.IsEmptyAndUnderage((int) IapIndex.Coins);

				if (hideShopButton) {
					btnBuyCoins.Visible = false;
				} else {
					btnBuyCoins.Clicked = BtnBuyCoins_Clicked;
				}
			}

			Root.Updating += Root_Updating;
		}

		private void BtnBuyCoins_Clicked()
		{
			if ( !IsClosed) {
				// A Shop for the current city is created only once Shop.Prepare invokes its
				// callback.
				Shop.Prepare((price) => {
					var shop = new Shop(currentCity);
				});
			}
		}

		private void Root_Updating(float delta)
		{
			var ourCoins = Root.TryFind<Widget>("OurCoins");
			if (ourCoins != null) {
				ourCoins.Text = The.Progress.Gold.Localize();
			}
		}

		protected void SetupDiscount()
		{
			var discountGroup = Root.TryFind<Widget>("DiscountGroup");
			if (discountGroup != null && The.Progress.HaveDiscountCoupon()) {
				discountGroup.Visible = true;
				discountGroup["Text2"].Text = "{0:F0}% Off".Localize(The.Progress.DiscountCouponValue * 100);
				isCouponShown = true;
			}

			// This is called even when no coupon is shown, so subclasses can lay out either state.
			OnCouponChanged();
			
			Root.Tasks.Add(CouponUpdateTask);
		}

		IEnumerator<object> CouponUpdateTask()
		{
			var couponGroup = Root.TryFind<Widget>("CouponGroup");
			var timer = couponGroup?["TimeLeftToGet"];

			while (true) {
				if (timer != null) {
					timer.Text = Toolbox.GetFormattedTime(The.Progress.DiscountCouponUntil - TimeServer.GetTime());
				}

				// isCouponShown holds the last seen state, so the animations and OnCouponChanged
				// run only when the coupon state changes.
				if (isCouponShown && !The.Progress.HaveDiscountCoupon()) {
					couponGroup?.RunAnimation("Hide");
					isCouponShown = false;
					OnCouponChanged();
				} else if (!isCouponShown && The.Progress.HaveDiscountCoupon()) {
					couponGroup?.RunAnimation("Show");
					isCouponShown = true;
					OnCouponChanged();
				}

				yield return null;
			}
		}

		protected virtual void OnCouponChanged()
		{

		}

	}
}
