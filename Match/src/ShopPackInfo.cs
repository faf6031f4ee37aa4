/*
 * Shows a pack's contents before purchase. The constructor fills the coins, lives and booster
 * widgets from a bonus generated from each config. It styles the buy group by pack index and slot
 * id, and binds buy and back. Clicking a reward replaces any running info popup with one for that
 * bonus. Starter packs also refresh a countdown on every update.
 */
using Lime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Match
{
	public class ShopPackInfo : Dialog
	{
		private readonly object showInfoTaskTag = new object();
		private List<ChestBonusConfig> configs;
		private Widget infoGroup;
		protected override bool DisableBackgroundRendering {
			get {
				return false;
			}
		}
		
		public ShopPackInfo(List<ChestBonusConfig> configs, string productId, Action<string> purchase, string slotId, int packIndex) : base("Shell/ShopPackInfo", "Show", Layer.Dialog)
		{
			this.configs = configs;
			int id;
			// Reads the last two characters of slotId, so "Slot03" runs "Pack3". A non-numeric
			// suffix skips this, and a slotId shorter than two characters throws.
			if (int.TryParse(slotId.Substring(slotId.Length - 2), out id)) {
				Root["PackSpecific"].RunAnimation(string.Format("Pack{0}", id));
			}
			Widget starterPackGroup = Root["BtnBuyGroup"];
			// If more than one config index matches, the first match wins.
			if (packIndex == The.Config.ShopOneTimeOfferProductPack) {
				starterPackGroup.RunAnimation("OneTimeOffer");
			} else if (packIndex == The.Config.ShopBestValueProductPack) {
				starterPackGroup.RunAnimation("BestValue");
			} else if (packIndex == The.Config.ShopMostPopularProductPack) {
				starterPackGroup.RunAnimation("MostPopular");
			}
			
			if (slotId.Contains("StarterPack")) {
				starterPackGroup.RunAnimation("StarterPack");
				Root["TimerGroup"].RunAnimation("Start");
				Root.Updating += UpdateStarterPackTimer;
			}
			
			infoGroup = Root["RewardInfoGroup"];
			if (!configs.Any(c => c.Type == ChestBonusType.InfiniteLives)) {
				Root["CoinsAndInfiniteLives"].RunAnimation("WithoutInfiniteLives");
			}
			int boosterIndex = 0;
			for (int i = 0; i < configs.Count; i++) {
				// Each loop pass declares its own bonus, so each click handler captures that
				// pass's bonus.
				ChestBonus bonus = configs[i].TryGenerateBonus();
				void OnWidgetClickedAction() {
						// Stops the earlier popup first, so only one is shown at a time.
						Root.Tasks.StopByTag(showInfoTaskTag);
						Root.Tasks.Add(ShowInfoTask(bonus), showInfoTaskTag);
				}

				if (bonus.Type == ChestBonusType.Coins) {
					Widget coins = Root["Coins"];
					coins.RunAnimation("Blue", "LabelColors");
					coins.RunAnimation("CoinsLeftAlign");
					coins["Value"].Text = bonus.Amount.Localize();
					coins["Value1"].Text = bonus.Amount.Localize();
					coins.Clicked = OnWidgetClickedAction;
				} else if (bonus.Type == ChestBonusType.InfiniteLives) {
					Widget lives = Root["InfiniteLives"];
					lives.RunAnimation("Blue", "LabelColors");
					lives.RunAnimation("InfiniteLives");
					lives["Value"].Text = Toolbox.GetPrettyFormattedTime(TimeSpan.FromMinutes(bonus.Amount));
					lives["Value1"].Text = Toolbox.GetPrettyFormattedTime(TimeSpan.FromMinutes(bonus.Amount));
					lives.Clicked = OnWidgetClickedAction;
				} else {
					// Incremented before use, so slots start at Boost01 and the final count names
					// the Boosts animation.
					boosterIndex++;
					Widget booster = Root[string.Format("Boost{0:00}", boosterIndex)];
					Shop.SetupTemplate(booster, bonus.Type, bonus.Amount, false);
					booster["Button"].Clicked = OnWidgetClickedAction;
				}
			}
			Root["Price"].Text = Purchases.GetPrice(productId);
			Root["Boosts"].RunAnimation(boosterIndex.ToString());
			Root["BtnBuy"].Clicked = () => {
				purchase(productId);
				// Closes one second after starting the purchase.
				Root.Tasks.Add(Task.Delay(1f, Close));
			};
			Root["BtnBack"].Clicked = () =>
			{
				Close();
			};
		}

		private void UpdateStarterPackTimer(float delta)
		{
			var time = The.Progress.StarterPackOfferEndTime - TimeServer.GetTime();
			Root["Timer"].Text = Toolbox.GetFormattedTime(time, true);
		}

		private IEnumerator<object> ShowInfoTask(ChestBonus bonus)
		{
			Root["RewardInfo"].RunAnimation(bonus.Type.ToString());
			infoGroup.RunAnimation("Show");
			// Hides after two seconds unless a newer click has stopped the task.
			yield return 2f;
			infoGroup.RunAnimation("Hide");
		}
	}
}
