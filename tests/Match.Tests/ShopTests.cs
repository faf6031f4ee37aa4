/*
 * Tests of the coin shop opened the way the game opens it, either through Shop.Prepare or from the
 * lives dialog's refill button. Slots reads what the shop shows by the coin text of each slot, and
 * OpenShop, Offered and Close wrap the open, read and close steps. Buy makes a paid purchase by
 * first allowing the product on the billing binding, then calling the purchase manager, then
 * waiting for the gold to rise. The tests share the running game's progress and config, so they
 * set the values they rely on before opening the shop. Changes to time or prices are undone in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Com.Dalrivel.Bfglib.Replacements;
using Lime;
using Xunit;

namespace Match.Tests
{
	/// <summary>
	/// The coin shop as the program opens it (Shop.Prepare, Shop.CreateToPurchaseProduct), purchases through
	/// BFGPurchaseManager and the vendor's billing binding down to its stand-in, which answers unpaid unless
	/// the test allows a purchase. The pack bought in the shop's own slot shows ShopPackBuy, which stops in a
	/// blank scene (WaitShakeEffect reads the "ShakeScreenHere" marker of its Win animation), so a paid
	/// purchase here is made with the call the slot's buy button makes, BFGPurchaseManager.Purchase.
	/// </summary>
	[Collection(Game.Collection)]
	public class ShopTests
	{
		/// <summary>
		/// Re-read from ApplicationData on every access, so it follows the progress object even
		/// after the game replaces it.
		/// </summary>
		static GameProgress Progress => ApplicationData.Instance.Progress;

		/// <summary>The shop as the map's coins button opens it.</summary>
		static Shop OpenShop()
		{
			Shop shop = null;
			// Prepare only calls back when the shop may open; the unavailable test shows it
			// declining. In that case shop stays null and the wait below fails with this message.
			Shop.Prepare(price => shop = new Shop(City.AndysRoom));
			Assert.True(Game.RunUntil(() => shop != null && Dialog.Top == shop, 5), "the shop did not open");
			return shop;
		}

		static void Close(Dialog dialog)
		{
			dialog.Close();
			// Running frames until IsClosed holds keeps a following Dialog.Top check from still
			// seeing this dialog.
			Assert.True(Game.RunUntil(() => dialog.IsClosed, 5), "a dialog did not close");
		}

		/// <summary>The shop's slots in their order (starter pack, product packs, coin packs) with the coins each shows.</summary>
		static List<(string coins, Widget slot)> Slots(Shop shop) => shop.Root.Descendants.OfType<Widget>()
			.Where(w => w.Id == "BigPlace" || w.Id != null && w.Id.StartsWith("SmallPlace"))
			.Select(w => (coins: w.Descendants.OfType<Widget>().FirstOrDefault(v => v.Id == "Value" && !string.IsNullOrEmpty(v.Text))?.Text, slot: w))
			.Where(s => s.coins != null)
			.ToList();

		/// <summary>The coins of each slot the shop offers as the map's coins button opens it.</summary>
		static List<string> Offered()
		{
			var shop = OpenShop();
			var offered = Slots(shop).Select(s => s.coins).ToList();
			Close(shop);
			return offered;
		}

		static void Buy(string productId)
		{
			var gold = Progress.Gold;
			// Without this call the billing answers unpaid, as the first test shows by tapping the
			// 100-coin slot.
			LorvozaPurchaseJava.AllowPurchase(productId);
			BFGPurchaseManager.Purchase(productId);
			// Only a rise in gold is awaited, so a product that grants no coins would fail here
			// even when paid.
			Assert.True(Game.RunUntil(() => Progress.Gold > gold, 5), "the paid purchase granted no coins");
		}

		[Fact]
		public void PurchaseTheBillingAllowsGrantsItsPackAndAnUnpaidOneNothing() => Game.Play(() => {
			// Fixing the first product pack's contents makes its grant checkable: 300 coins and 2
			// kites.
			Game.Config.ProductPack1Contents = Config.TryParseChestBonusList("Coins(300), Kites(2)");
			var gold = Progress.Gold;
			var kites = BoosterType.Kites.GetCount();
			var transactions = Progress.NumTransactions;
			// If there is no USD entry yet, TryGetValue leaves spent at 0.
			Progress.RealMoneySpent.TryGetValue("USD", out var spent);
			var shop = OpenShop();

			// No purchase was allowed, so this tap goes unpaid and must end in the cancelled
			// dialog with gold and transactions unchanged.
			Slots(shop).First(s => s.coins == "100").slot["BtnBuy"].Tap();
			Assert.True(Game.RunUntil(() => Dialog.Top is PurchaseCancelledDialog, 5), "the unpaid purchase was not told");
			Dialog.Top.Root["BtnOk"].Tap();
			Assert.True(Game.RunUntil(() => Dialog.Top == shop, 5), "the shop did not come back");
			Assert.Equal(gold, Progress.Gold);
			Assert.Equal(transactions, Progress.NumTransactions);

			Buy(Purchases.CoinPacksProductIds[0]);
			Buy(Purchases.ProductPackProductIds[0]);

			// 400 is the 300 of the product pack set above plus 100 from the first coin pack.
			Assert.Equal(gold + 400, Progress.Gold);
			Assert.Equal(kites + 2, BoosterType.Kites.GetCount());
			Assert.Equal(transactions + 2, Progress.NumTransactions);
			// The two prices are compared to six decimal places because the amounts are summed as
			// doubles.
			Assert.Equal(spent + 0.99 + 2.99, Progress.RealMoneySpent["USD"], 6);
		});

		[Fact]
		public void StarterPackIsOfferedFromItsLevelsForItsHoursAndSoldOnce() => Game.Play(() => {
			// With one level in the city the starter pack is not offered; the second level added
			// below reaches this minimum of 2.
			Game.Config.StarterPackMinLevels = 2;
			var levels = Progress.GetCityData(City.AndysRoom).Levels;
			levels.Clear();
			levels.Add(new LevelStats { tier = 1 });
			Progress.StarterPackUnlocked = false;
			Assert.DoesNotContain("500", Offered());

			levels.Add(new LevelStats { tier = 1 });
			var shop = OpenShop();
			Assert.Equal("1.99 USD", Slots(shop).Single(s => s.coins == "500").slot["Price"].Text);
			Close(shop);
			// Showing the offer starts its timer, so its end time falls between 47.9 and 48 hours
			// from now.
			Assert.InRange(Progress.StarterPackOfferEndTime - TimeServer.GetTime(), TimeSpan.FromHours(47.9), TimeSpan.FromHours(48));
			TimeServer.AdvanceTimeCheat(TimeSpan.FromHours(48));
			try {
				Assert.DoesNotContain("500", Offered());
			} finally {
				// Moving the time back keeps the 48-hour jump from reaching the tests that follow.
				TimeServer.AdvanceTimeCheat(-TimeSpan.FromHours(48));
			}

			var gold = Progress.Gold;
			shop = OpenShop();
			Buy(Purchases.StarterPackProductId);
			Assert.Equal(gold + 500, Progress.Gold);
			Assert.True(Progress.IsPurchased(GameProgress.Purchase.StarterPack));
			// The same open shop is read again, so the sold starter pack must leave a shop that is
			// already showing.
			Assert.DoesNotContain("500", Slots(shop).Select(s => s.coins));
		});

		[Fact]
		public void ShopIsUnavailableWithoutPricesAndForAPriceNoPackCovers() => Game.Play(() => {
			var opened = false;
			void Unavailable(ShopIntent intent, int price)
			{
				// The callback only records whether Prepare let the shop open; an unavailable shop
				// shows its dialog instead.
				Shop.Prepare(p => opened = true, intent, price);
				Assert.True(Game.RunUntil(() => Dialog.Top is PurchasesUnavailableDialog, 5), "the shop was not said to be unavailable");
				Close(Dialog.Top);
				Assert.False(opened);
			}
			var prices = Purchases.productPrices.ToList();
			// The prices are copied before clearing because productPrices is shared, and the
			// finally block puts them back for later tests.
			Purchases.productPrices.Clear();
			try {
				Unavailable(ShopIntent.Regular, 0);
			} finally {
				prices.ForEach(p => Purchases.productPrices[p.Key] = p.Value);
			}
			// 16001 is one coin more than the largest pack, 16,000, so no pack covers it.
			Unavailable(ShopIntent.PurchaseProduct, 16001);
			Shop.Prepare(p => opened = true, ShopIntent.PurchaseProduct, 16000);
			// This is checked right after Prepare with no frames run, so for a covered price the
			// callback comes back synchronously.
			Assert.True(opened);
		});

		[Fact]
		public void LivesRefillShortOfCoinsOffersOnlyPacksCoveringTheShortfall() => Game.Play(() => {
			Game.Config.RestoreLivesPrice = 400;
			Progress.InfiniteLivesUntil = DateTime.MinValue;
			// AddLives(1 - Lives) and GoldShift(100 - Gold) set lives to exactly 1 and gold to
			// exactly 100.
			Progress.AddLives(1 - Progress.Lives);
			Progress.GoldShift(100 - Progress.Gold);
			var lives = NeedLives.Show(City.AndysRoom, null);
			Assert.True(Game.RunUntil(() => Dialog.Top == lives, 5), "the lives dialog did not open");

			lives.Root["BtnRefill"].Tap();

			Assert.True(Game.RunUntil(() => Dialog.Top is Shop, 5), "the shop did not open");
			// The shortfall is 400 − 100 = 300, so the 100 and 250 coin packs (seen in the
			// under-age list) are left out.
			Assert.Equal(new[] { "500", "300", "700", "1,500", "3,200", "7,000", "16,000", "600" }, Slots((Shop)Dialog.Top).Select(s => s.coins));
		});

		[Fact]
		public void UnderAgePlayerIsOfferedOnlyTheAllowedKindsAndTheLivesDialogNoShopWithoutOne() => Game.Play(() => {
			Progress.PlayerAge = 10;
			// At age 10 the starter pack (500) and the 16,000 pack are not offered.
			Assert.Equal(new[] { "300", "700", "1,500", "100", "250", "600" }, Offered());

			Game.Config.UnderAgeGateAllowedIAP = new List<Purchases.IapKindForConfig> { Purchases.IapKindForConfig.CoinPack1 };
			// With no gold and only the first coin pack allowed, the refill shows an AlertDialog
			// and no shop.
			Progress.GoldShift(-Progress.Gold);
			var lives = NeedLives.Show(City.AndysRoom, null);
			Assert.True(Game.RunUntil(() => Dialog.Top == lives, 5), "the lives dialog did not open");
			lives.Root["BtnRefill"].Tap();
			Assert.True(Game.RunUntil(() => Dialog.Top is AlertDialog, 5), "no alert was shown");
			Assert.DoesNotContain(Dialog.VisibleDialogs, d => d is Shop);
		});

		[Fact]
		public void ProductPackDealFromTheConfigShowsItsStickerWhileItLasts() => Game.Play(() => {
			// Under the French culture the percent is formatted with a space, which the expected
			// "20 % Off!" carries.
			CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
			using (Game.Bundle(new Dictionary<string, string> { ["Levels/Config.Google.txt"] = "ProductPackDeal1: 20% off until 12/31/2099\n" })) {
				// Reload runs inside the using so it reads the config from the temporary bundle.
				Game.Config.Reload();
			}
			var shop = OpenShop();
			var sticker = Slots(shop).Single(s => s.coins == "300").slot["StickerRed"];
			Assert.True(sticker.Visible);
			Assert.Equal("20 % Off!", sticker["Discount"].Text);

			// Ending the deal now and running 0.1 s of frames lets the sticker hide on an update
			// without reopening the shop.
			Game.Config.ProductPackDeal1.Until = TimeServer.GetTime(false);
			Game.RunUntil(() => false, 0.1f);
			Assert.False(sticker.Visible);
		});
	}
}
