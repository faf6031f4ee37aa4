/*
 * Offers a coin-for-resources trade in a city. The constructor fills the resource bar, the reward
 * slots, a random speech bubble chosen per city and a city-specific background, then wires the
 * buy, close and buy-coins buttons. AcceptOffer checks coins and resources, moves them, logs the
 * changes, adds the reward and calls the buy handler. When coins fall short it opens a
 * coin-shortage dialog; when resources fall short it shows a hint instead.
 */
using Lime;
using Match.Statistics;
using System;
using System.Linq;

namespace Match
{
	public class OfferDialog: Dialog
	{
		private readonly Action buyHandler;
		private readonly OfferConfig config;
		private readonly City city;
		private readonly ScreensAndDialogs.SceneElements.ResourcesBar resourcesBar;

		public OfferDialog(City city, OfferConfig config, Action buyHandler, bool areNeedBatteries, bool isCityCompleted) : base ("Game/OfferDialog")
		{
			this.city = city;
			this.config = config;
			this.buyHandler = buyHandler;

			resourcesBar = new ScreensAndDialogs.SceneElements.ResourcesBar(
				Root["ResBar"],
				city,
				ScreensAndDialogs.SceneElements.TopBarDisplayModes.All,
				false
			);

			Widget winNode = Root["Win"];
			// The reward window is hidden when batteries aren't needed or the city is complete.
			// Otherwise the reward count picks its animation, so two non-zero resources run
			// "Res02", and the "Trigger" animator is removed.
			if (!areNeedBatteries || isCityCompleted) {
				winNode.Visible = false;
			} else {
				var resCount = config.Article.NonZeroResources.Count();
				winNode.RunAnimation($"Res{resCount:00}");
				winNode.Animators.Remove(winNode.Animators["Trigger"]);
			}

			string spinnerAnimation = "Def";
			string spinnerText =
				"[]Hammilton P. Moneybags, purveyor of fine goods and sundries, at your service.";
			string spinnerText2 =
				"[]If you need batteries, I’m your pig!";

			if (city == City.AndysRoom) {
				// A random case replaces the default lines; case 0 in this city keeps them.
				switch (Mathf.RandomInt(0, 3)) {
				case 0: // default
					break;
				case 1:
					spinnerText =
						"[]Coins weighing you down? Well, welcome to Hammilton P. Moneybags’ Battery Emporium!";
					spinnerText2 =
						"[]Exchange coins for batteries today and every day.";
					break;
				case 2:
					spinnerText =
						"[]Why not let Hammilton P. Moneybags take those coins off your hands?";
					spinnerText2 =
						"[]You won't find a better battery exchange rate anywhere.";
					break;
				case 3:
					spinnerText =
						"[]Hammilton P. Moneybags is my name and commerce is my game!";
					spinnerText2 =
						"[]I’m happy to exchange your coins for goods and services, namely batteries!";
					break;
				}
			}
			if (city == City.PlanetPizza) {
				switch (Mathf.RandomInt(0, 3)) {
				case 0:
					spinnerText =
						"[]Nope, can’t say I’ve seen any ‘Hamm’ around here.";
					spinnerText2 =
						"[]I'm Captain Pepperoni of the Pizza Planetary Alliance, trader of space batteries.";
					break;
				case 1:
					spinnerText =
						"[]Hamm? Never heard of him! I’m Captain Pepperoni, space merchant and battery seller.";
					spinnerText2 =
						"[]Nope, can’t say I’ve seen any ‘Hamm’ around here.";
					break;
				case 2:
					spinnerText =
						"[]Welcome to Captain Pepperoni’s Battery Depot!";
					spinnerText2 =
						"[]Best deals on batteries in the galaxy!";
					break;
				case 3:
					spinnerText =
						"[]We may not have any \"Hamms\" at Captain Pepperoni’s Battery Depot...";
					spinnerText2 =
						"[]...but we do have some great deals on batteries!";
					break;
				}
			}
			if (city == City.AndysBackyard) {
				// Only the first line changes here; the second line keeps its default.
				switch (Mathf.RandomInt(0, 3)) {
				case 0:
					spinnerText =
						"[]Check out my prize batteries, grown fresh right here in my garden!";
					break;
				case 1:
					spinnerText =
						"[]Some folks may have a green thumb, but I prefer a green foot.";
					break;
				case 2:
					spinnerText =
						"[]If you've got the cabbage, I've got the batteries!";
					break;
				case 3:
					spinnerText =
						"[]Nothing beats fresh, organic batteries from the garden. Come on, give 'em a try!";
					break;
				}
			}

			var spinnerGroup = Root["SpeechBubble01"];
			spinnerGroup["Text"].Text = spinnerText;
			spinnerGroup["Text2"].Text = spinnerText2;
			if (isCityCompleted) {
				spinnerGroup.RunAnimation("CityCompleted");
			} else if (!areNeedBatteries) {
				spinnerGroup.RunAnimation("NoNeed");
			} else {
				// AndysBackyard gets the one-bubble variant of the "Need" animation, and other
				// cities get two bubbles.
				var need = city == City.AndysBackyard ? "Need1Bubble" : "Need2Bubbles";
				spinnerGroup.RunAnimation("Need", need);
			}

			// Slots are numbered from 1 in the order NonZeroResources yields them, so the first
			// resource fills Win/Res1Group. For Resource2, every descendant frame whose id starts
			// with "@Res" switches to "Res02".
			int i = 0;
			foreach (var res in config.Article.NonZeroResources) {
				i++;
				var group = Root[$"Win/Res{i}Group"];
				group["Amount"].Text = res.Value.Localize();
				if (res.Key == ResourceType.Resource2) {
					foreach (var iitem in group.Descendants.OfType<Frame>().Where(d => d.Id.StartsWith("@Res"))) {
						iitem.RunAnimation("Res02");
					}
				}
			}

			Root["BtnBuy/Price"].Text = config.PriceGold.Localize();
			Root["BtnBuy"].Clicked += AcceptOffer;
			Root["BtnClose"].Clicked += BtnClose_Clicked;

			var btnBuyCoins = Root.TryFind<Widget>("BtnBuyCoins");
			if (btnBuyCoins != null) {
				// The button is visible unless Shop.IsEmptyAndUnderage holds for coins; the click
				// handler is set either way.
				btnBuyCoins.Visible = !Shop.IsEmptyAndUnderage((int) IapIndex.Coins);
				btnBuyCoins.Clicked = BtnBuyCoins_Clicked;
			}

			SetupBG();
			OnOrientationChanged();
		}

		private void SetupBG()
		{
			// If a scene exists at the city's store background path, it is loaded, inserted before
			// the original and given the original's layout. The original's animators are moved
			// onto it, and then the original is disposed. "OfferBGGroup" runs "Show" in both
			// cases.
			var originalBg = Root["HammStoreBG"];

			string stringPath = city.GetStoreBGPath();
			if (Node.ResolveScenePath(stringPath) != null) {
				var bg = (Widget)Node.CreateFromAssetBundle(stringPath);

				// Copying layout and animations from the original widget.
				bg.InsertBefore(originalBg);
				bg.Position = originalBg.Position;
				bg.Pivot = originalBg.Pivot;
				bg.Size = originalBg.Size;
				bg.Scale = originalBg.Scale;
				bg.Anchors = originalBg.Anchors;
				bg.Animators.Clear();
				// ToList copies the collection, so removing from the original inside the loop is
				// allowed.
				foreach (var animator in originalBg.Animators.ToList()) {
					originalBg.Animators.Remove(animator);
					bg.Animators.Add(animator);
				}
				bg.Animators.AddRange(originalBg.Animators);

				// Replacing the original widget.
				originalBg.UnlinkAndDispose();
			}

			Root["OfferBGGroup"].TryRunAnimation("Show");
		}

		private void BtnClose_Clicked()
		{
			Close();
		}

		protected override bool HandleAndroidBackButton()
		{
			Close();
			return true;
		}

		private void AcceptOffer()
		{
			// Both checks must pass before anything changes: coins at least PriceGold and enough
			// city resources for Price.
			if (The.Progress.Gold >= config.PriceGold && city.Data(The.Progress).Resources.IsEnoughToBuy(config.Price)) {
				The.Progress.GoldShift(-config.PriceGold);
				city.Data(The.Progress).Resources.Substract(config.Price);
				The.Progress.GoldShift(config.ArticleGold);
				// The resource events report only Resource1, while Substract and Add apply the
				// whole sets.
				Kontagent.FireGoldChangedEvent(Kontagent.Location.Offer, -config.PriceGold, "coins", "");
				Kontagent.FireResourceChangedEvent(Kontagent.Location.Offer, -config.Price[ResourceType.Resource1],
					"res1", "");
				Kontagent.FireGoldChangedEvent(Kontagent.Location.Offer, config.ArticleGold, "", "coins");
				Kontagent.FireResourceChangedEvent(Kontagent.Location.Offer, config.Article[ResourceType.Resource1],
					"", "res1");
				city.Data(The.Progress).Resources.Add(config.Article);
				buyHandler();
				Close();
			} else if (The.Progress.Gold < config.PriceGold) {
				var dialog = new NotEnoughCoinsForOfferDialog(AcceptOffer, config.PriceGold);
				dialog.Closed += () => {
					if ( !IsClosed ) {
						Root["OurCoins"].Text = The.Progress.Gold.Localize();
					}
				};

				Close();
			} else {
				// When coins are enough but resources aren't, a hint opens with no cancel button
				// and no header, and this dialog stays open.
				new Confirmation(@"[]Help characters on the way or replay levels on higher tiers to get more resources.", null, false, null, true);
			}
		}

		private void BtnBuyCoins_Clicked()
		{
			if ( !IsClosed) {
				// This dialog closes only once Shop.Prepare calls back and the shop for this city
				// is created.
				Shop.Prepare((price) => {
					var shop = new Shop(city);
					Close();
				});
			}
		}
	}
}
