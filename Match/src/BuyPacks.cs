/*
 * Sells up to two packs of one item type for in-game coins. The constructor fills the Pack1 and
 * Pack2 widgets from parallel quantity and price arrays, with a bulk discount measured against the
 * first pack and a coupon price worked out per pack. Clicking a buy button either spends coins
 * through Purchase, or, when gold is short, opens the shop flow that completes the purchase
 * afterwards. Purchase deducts gold, logs the spend, calls the caller's callback and records
 * session statistics when a game screen is running.
 */
using System.Linq;
using System;
using Lime;

namespace Match
{
	public class BuyPacks : DialogCoins
	{
		public delegate void OnPurchaseHandler(int quantity, int price);

		readonly OnPurchaseHandler onPurchase;
		readonly string type;

		/// <summary>
		/// Only the widgets Pack1 and Pack2 exist, so array entries past the second are ignored.
		/// </summary>
		private const int NumPacks = 2;

		public BuyPacks(City city, string type, int[] quantity, int[] price, int mostPopular, OnPurchaseHandler onPurchase, bool fromMap)
			: base ("Shell/BuyPacks", city, true)
		{
			this.type = type;
			this.onPurchase = onPurchase;
			((Widget)Root ["Booster"]).RunAnimation (type, null);
			SetupDiscount ();
			var discountPrice = new int[NumPacks];

			// A local function that captures discountPrice; the loop below fills that array before
			// any click can call it. The final price is fixed at the moment of the click. If the
			// shop flow later reports an automatic completion and gold now covers that price, the
			// pack is bought.
			void AutomatPurchaseThenCloseDialog (int autoBuyPackId)
			{
				var haveDiscount = The.Progress.HaveDiscountCoupon();
				var finalPrice = autoBuyPackId < 0 ? 0 : (haveDiscount ? discountPrice [autoBuyPackId] : price [autoBuyPackId]);
				Shop.Prepare (p => {
					Shop.CreateToPurchaseProduct (The.Progress.GetCurrentCity (), (sender, auto) => {
						if (auto && The.Progress.Gold >= finalPrice) {
							Purchase (quantity [autoBuyPackId], finalPrice);
						}
					}, p);
					},
					ShopIntent.PurchaseProduct,
					finalPrice
				);
			}

			// Uses the shorter of the two arrays, so a pack is shown only when it has both a
			// quantity and a price.
			var numPacks = Math.Min (quantity.Length, price.Length);
			for (int packId = 0; packId < NumPacks; packId++) {
				var pack = ((Widget)Root ["Pack" + (packId + 1)]);
				pack.Visible = false;
				if (packId < numPacks) {
					pack.Visible = true;
					((Widget)pack ["Bonuses"] ["Texture"]).RunAnimation (type, null);
					pack ["Counter"].Text = quantity [packId].ToString ();
					var mostPopularWidget = pack.TryFind<Widget>("MostPopularGroup");
					if (mostPopularWidget != null) {
						// mostPopular is 1-based: passing 2 marks Pack2. The marker is hidden
						// while a discount coupon is active.
						mostPopularWidget.Visible = (mostPopular - 1 == packId) && !The.Progress.HaveDiscountCoupon ();
					}

					var dealTagWidget = pack.TryFind<Widget>("DealTag");
					if (dealTagWidget != null) {
						dealTagWidget.Visible = false;
					}

					// Discount
					var discount = 0;
					if (packId > 0) {
						// Compares the unit price with the first pack's unit price using integer
						// maths in this order. Example: quantity {3,10} and price {300,800} give
						// 3*800*100/300/10 = 80, so the discount is 20.
						discount = (100 - quantity [0] * price [packId] * 100 / price [0] / quantity [packId]);
					}

					var text2Widget = pack.TryFind<Widget>("Text2");
					if (text2Widget != null) {
						text2Widget.Text = discount > 0 ? StringExtensions.Localize("[]{0:F0}% Off", discount) : "";
					}

					var discountGroup = pack.TryFind<Widget>("DiscountGroup");
					if (discountGroup != null) {
						discountGroup.Visible = discount >= 10 && !The.Progress.HaveDiscountCoupon ();
					}

					// Button
					discountPrice [packId] = price [packId] - NumericExtensions.Round (price [packId] * The.Progress.DiscountCouponValue);
					var buyingButtons = ((Node)pack).Descendants.Where (n => n.Id == "BtnBuy");
					foreach (var button in buyingButtons) {
						var widg = button.AsWidget;
						// The label always shows the price without the coupon; the coupon price is
						// applied only when the button is clicked.
						widg ["Price"].Text = string.Format ("{0} <Coin> </Coin>", price [packId].Localize ("N0"));
						// A per-iteration copy, because a lambda that captured packId would see
						// its final value, 2.
						var pId = packId;
						widg.Clicked += () => {
							var finalPrice = The.Progress.HaveDiscountCoupon () ? discountPrice [pId] : price [pId];
							if (The.Progress.Gold < finalPrice) {
								// With too little gold, the shop flow is opened and this dialog
								// closes, unless Shop.IsEmptyAndUnderage reports true. In that
								// case only the alert appears.
								if (!Shop.IsEmptyAndUnderage (finalPrice)) {
									AutomatPurchaseThenCloseDialog (pId);
									Close ();
								} else {
									AlertDialog.ShowNotEnoughCoinsAlert ();
								}
								return;
							}
							Purchase (quantity [pId], finalPrice);
							Close ();
						};
					}
				} else {
					pack.Visible = false;
				}
			}
			((Widget)Root ["BtnBack"]).Clicked = Close;
			var backButton = (Widget)Root ["Match3Back"];
			var renderTextureHere = Root.Find<Image> ("MapPieceRenderToTextureHere");
			// When opened from the map, a map snapshot serves as the backdrop; otherwise the
			// city's match-3 background scene is loaded.
			if (fromMap) {
				backButton.Visible = false;
				renderTextureHere.Visible = true;
				Match.ScreensAndDialogs.Map.Map.Snapshot.ApplyOnImage (renderTextureHere);
			} else {
				renderTextureHere.Visible = false;
				backButton.Visible = true;
				backButton.ContentsPath = city.GetMatch3BackScenePath();
				backButton.LoadExternalScenes ();
			}
		}

		void Purchase (int quantity, int finalPrice)
		{
			The.Progress.GoldShift(-finalPrice);
			Statistics.Kontagent.FireGoldChangedEvent(Match.Statistics.Kontagent.Location.BuyPack, -finalPrice, "coins", type.ToLower(), false, false);
			if (onPurchase != null) {
				onPurchase (quantity, finalPrice);
			}

			PowerUpType powerUpType;
			// Session power-up statistics are recorded only when a game screen exists and type
			// parses, ignoring case, as a PowerUpType.
			if (Match.ScreensAndDialogs.GameScreen.GameScreen.Instance != null &&
				Enum.TryParse<PowerUpType> (type, true, out powerUpType)) {
				Match.ScreensAndDialogs.GameScreen.GameScreen.Instance.SessionData.RegisterPowerUpPurchase (powerUpType, quantity);
				Match.ScreensAndDialogs.GameScreen.GameScreen.Instance.SessionData.GoldSpent += finalPrice;
			}
		}

		public override void FillDebugMenuItems (RainbowDash.Menu menu)
		{
			base.FillDebugMenuItems (menu);
			var discountSection = menu.Section ("Discount");
			var duratrionSpan = TimeSpan.FromSeconds(The.Config.DiscountCouponDuration);
			discountSection.Item ("Get", () => {
				// Sets the coupon's expiry to the server time plus the configured duration in
				// seconds.
				The.Progress.DiscountCouponUntil = TimeServer.GetTime() + duratrionSpan;
			});
		}

		protected override bool HandleAndroidBackButton ()
		{
			Close();
			return true;
		}

		protected override void OnCouponChanged ()
		{
			for (int i = 0; i < NumPacks; i++) {
				UpdateButton (i);
			}
		}

		void UpdateButton (int i)
		{
			var pack = ((Widget)Root ["Pack" + (i + 1)]);
			var buyingButtons = ((Node)pack).Descendants.Where (n => n.Id == "BtnBuy");
			foreach (var button in buyingButtons) {
				var widg = button.AsWidget;
			}
		}
	}
}
