/*
 * Connects the store products to the game. It builds the product IDs, registers them with the
 * purchase manager, and caches the localized prices it reports. When a purchase completes, it
 * grants coins, bonuses or the one-time starter pack. Initialize subscribes the two handlers and
 * Register sends the full list of IDs. The productPrices dictionary is written by
 * ProductPriceUpdated and read by GetPrice and ProductPurchased, so prices are known only after
 * the purchase manager has reported them.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Match.ScreensAndDialogs.GameScreen;
using Match.ScreensAndDialogs.Map;
using Match.Statistics;

namespace Match {
	public static class Purchases {
		/// <summary>
		/// Prefix shared by every product ID. Each ID is this prefix plus a dot and a suffix, and
		/// GetShortId later extracts that suffix.
		/// </summary>
		const string BundleId = "com.dalrivel.toystorydropgoog";
		public const string StarterPackProductId = "com.dalrivel.toystorydropgoog.starterpack1";

		/// <summary>
		/// The explicit values make StarterPack 0, CoinPack1 to CoinPack7 1 to 7, and Pack1 to
		/// Pack7 8 to 14.
		/// </summary>
		public enum IapKindForConfig {
			StarterPack = 0,
			CoinPack1 = 1,
			CoinPack2,
			CoinPack3,
			CoinPack4,
			CoinPack5,
			CoinPack6,
			CoinPack7,
			Pack1 = 8,
			Pack2,
			Pack3,
			Pack4,
			Pack5,
			Pack6,
			Pack7
		}

		public static string IapKindForConfigToProductId(IapKindForConfig kind) {
			switch (kind) {
				case IapKindForConfig.StarterPack:
					return StarterPackProductId;
				case IapKindForConfig.CoinPack1:
					return CoinPacksProductIds[0];
				case IapKindForConfig.CoinPack2:
					return CoinPacksProductIds[1];
				case IapKindForConfig.CoinPack3:
					return CoinPacksProductIds[2];
				case IapKindForConfig.CoinPack4:
					return CoinPacksProductIds[3];
				case IapKindForConfig.CoinPack5:
					return CoinPacksProductIds[4];
				case IapKindForConfig.CoinPack6:
					return CoinPacksProductIds[5];
				case IapKindForConfig.CoinPack7:
					return CoinPacksProductIds[6];
				case IapKindForConfig.Pack1:
					return ProductPackProductIds[0];
				case IapKindForConfig.Pack2:
					return ProductPackProductIds[1];
				case IapKindForConfig.Pack3:
					return ProductPackProductIds[2];
				case IapKindForConfig.Pack4:
					return ProductPackProductIds[3];
				case IapKindForConfig.Pack5:
					return ProductPackProductIds[4];
				case IapKindForConfig.Pack6:
					return ProductPackProductIds[5];
				case IapKindForConfig.Pack7:
					return ProductPackProductIds[6];
			}
			throw new ArgumentOutOfRangeException("kind", kind, null);
		}

		/// <summary>
		/// Each read builds a new array of six IDs, from ".bundle1" to ".bundle6".
		/// </summary>
		public static string[] ProductPackProductIds {
			get {
				return new [] {
					BundleId + ".bundle1",
					BundleId + ".bundle2",
					BundleId + ".bundle3",
					BundleId + ".bundle4",
					BundleId + ".bundle5",
					BundleId + ".bundle6",
				};
			}
		}

		public static string[] CoinPacksProductIds {
			get {
				return new [] {
					BundleId + ".coinpack1",
					BundleId + ".coinpack2",
					BundleId + ".coinpack3",
					BundleId + ".coinpack4",
					BundleId + ".coinpack5",
					BundleId + ".coinpack6",
				};
			}
		}

		public struct ProductPriceInfo {
			public string priceString;
			public string currency;
			public double value;
			public string title;
			public string description;
		}

		public static readonly Dictionary<string, ProductPriceInfo> productPrices = new Dictionary<string, ProductPriceInfo>();

		public static void Initialize() {
			BFGPurchaseManager.ProductPurchased += ProductPurchased;
			BFGPurchaseManager.ProductPriceUpdated += ProductPriceUpdated;
		}

		public static void Register() {

			// The list ends up with 13 IDs: the starter pack, six coin packs and six product
			// packs.
			var productIds = new List<string> {
				StarterPackProductId
			};

			productIds.AddRange(CoinPacksProductIds);
			productIds.AddRange(ProductPackProductIds);

			BFGPurchaseManager.Init(productIds, new List<string>());

		}

		public static string GetPrice(string id) {
			ProductPriceInfo info;
			if (productPrices.TryGetValue(id, out info)) {
				// Non-breaking spaces become ordinary spaces. The method returns an empty string
				// until a price has been reported for the ID.
				return info.priceString.Replace('\u00A0', ' ');
			}
			return "";
		}

		/// <summary>
		/// Returns the zero-based position: an ID ending in ".coinpack3" gives 2. Any other ID
		/// gives -1.
		/// </summary>
		public static int GetCoinPack(string id) {
			for( int i = 0; i < CoinPacksProductIds.Length; ++i ) {
				if ( id == CoinPacksProductIds[i] ) return i;
			}
			return -1;
		}
		
		public static int GetProductPack(string id) {
			for( int i = 0; i < ProductPackProductIds.Length; ++i ) {
				if ( id == ProductPackProductIds[i] ) return i;
			}
			return -1;
		}
		
		/// <summary>
		/// The starter pack gives 0, a coin pack gives its index, and a product pack gives its
		/// index. For example, ".bundle2" gives 1, and an unknown ID gives -1.
		/// </summary>
		public static int GetPurchaseTier(string id) {
			if (id == StarterPackProductId) {
				return 0;
			} else {
				var coinPack = GetCoinPack(id);
				if (coinPack != -1) {
					return coinPack;
				} else {
					var productPack = GetProductPack(id);
					if (productPack != -1) {
						return productPack;
					} else {
						return -1;
					}
				}
			}
		}

		/// <summary>
		/// Matches a comma followed by any two characters. ProductPriceUpdated removes every such
		/// match from rouble prices, so "99,00" becomes "99".
		/// </summary>
		private static readonly Regex PriceFixer = new Regex(",..", RegexOptions.Compiled);

		public static string GetShortId(string id){
			// Keeps the text after the last dot, so "a.b.coinpack3" gives "coinpack3". An ID
			// without a dot is returned whole.
			int lastDot = id.LastIndexOf('.');
			if (lastDot >= 0) id = id.Substring(lastDot+1);
			return id;
		}
		
		private static void ProductPurchased(bool success, string id, string transactionId) {
			// Statistics take the location from the running game screen if there is one, and
			// otherwise from the current city.
			Statistics.GroupLocation locationGroup = 
				GameScreen.Instance == null ? new GroupLocation(The.Progress.GetCurrentCity()) : 
				new GroupLocation(GameScreen.Instance);

			var shortId = GetShortId(id);
			Statistics.Kontagent.FireEvent(Statistics.Kontagent.Category.Iap, "", 
				success ? "complete" : "fail", Statistics.Kontagent.StatsAction.End, 
				(int)((productPrices.ContainsKey(id) ? productPrices[id].value : 0.0) * 100.0),
				new Statistics.StatGroup[] {
					new GroupStandard(),
					locationGroup,
					new GroupUserStats(The.Progress),
					new GroupBalances(null),
					new GroupFlags(),
					new GroupAbTest(),
					new GroupTransaction("iap", shortId, false, true)
				});

			// The IAP dates, ID and count are updated for both successful and failed purchases.
			if (!The.Progress.FirstIAPDateTime.HasValue) {
				The.Progress.FirstIAPDateTime = DateTime.Now;
			}
			The.Progress.LastIAPDateTime = DateTime.Now;
			The.Progress.LastIAPId = id.Substring(id.LastIndexOf('.') + 1);
			The.Progress.IAPsCount++;
			if (success) {
				bool somethingGranted = false;
				if (id == StarterPackProductId) {
					// The starter pack is granted only once. A repeat purchase grants nothing, so
					// no revenue or transaction is counted for it, although the timestamp, tier
					// and save below still happen.
					if (!The.Progress.IsPurchased(GameProgress.Purchase.StarterPack)) {
						The.Progress.SetPurchased(GameProgress.Purchase.StarterPack);
						foreach (var chestBonusConfig in The.Config.StarterPackContents) {
							var chestBonus = chestBonusConfig.TryGenerateBonus(false);
							if (chestBonus != null) {
								chestBonus.Apply(Statistics.Kontagent.Location.Shop, The.Progress);
								if (chestBonus.IsPowerUp) {
									PowerUpType powerUp;
									if (ChestBonus.TryGetPowerUpType(chestBonus.Type, out powerUp)) {
										PowerUps.UnlockPowerUp(powerUp);
									}
								} else if (chestBonus.IsBooster) {
									BoosterType booster;
									if (ChestBonus.TryGetBoosterType(chestBonus.Type, out booster)) {
										Boosters.UnlockBooster(booster);
									}
								}
								// Listeners are told about each bonus after it has been applied to
								// progress.
								OnBonusAdded.SafeInvoke(chestBonus);
							}
						}
						The.Progress.CalcTotalLevelsCompleted();
						somethingGranted = true;
					}
				} else {
					var coinPack = GetCoinPack(id);
					var productPack = GetProductPack(id);
					// The coin pack and product pack checks are independent, so each ID is checked
					// against both lists.
					if (coinPack >= 0) {
						The.Progress.GoldShift(Shop.GetCoinPackAmount(coinPack));
						Statistics.Kontagent.FireGoldChangedEvent(Statistics.Kontagent.Location.Shop, Shop.GetCoinPackAmount(coinPack), "", "coins", false, true);
						somethingGranted = true;
						if (GameScreen.Instance != null) {
							GameScreen.Instance.SessionData.GoldBought += Shop.GetCoinPackAmount(coinPack);
						}
					}
					if (productPack >= 0) {
						foreach (var chestBonusConfig in The.Config.GetProductPackConfig(productPack)) {
							var chestBonus = chestBonusConfig.TryGenerateBonus(false);
							chestBonus.Apply(Statistics.Kontagent.Location.Shop, The.Progress);
							PowerUpType powerUp;
							if (chestBonus.IsPowerUp && ChestBonus.TryGetPowerUpType(chestBonus.Type, out powerUp)) {
								PowerUps.UnlockPowerUp(powerUp);
							}
							BoosterType booster;
							if (chestBonus.IsBooster && ChestBonus.TryGetBoosterType(chestBonus.Type, out booster)) {
								Boosters.UnlockBooster(booster);
							}
							OnBonusAdded.SafeInvoke(chestBonus);
						}
						somethingGranted = true;
					}
				}

				if (somethingGranted) {
					ProductPriceInfo priceInfo;
					// Real-money spend builds up per currency code, and only when a positive price
					// and a currency are cached for the ID.
					if (productPrices.TryGetValue(id, out priceInfo) && priceInfo.currency != null && priceInfo.value > 0) {
						double totalSpent;
						if (!The.Progress.RealMoneySpent.TryGetValue(priceInfo.currency, out totalSpent)) {
							totalSpent = 0;
						}
						The.Progress.RealMoneySpent[priceInfo.currency] = totalSpent + priceInfo.value;
					}

					The.Progress.NumTransactions++;
				}
				The.Progress.LastPurchaseTimeStamp = TimeServer.GetTime();
				The.Progress.LastPurchaseTier = GetPurchaseTier(id);
				// Progress is saved only after a successful purchase.
				The.ApplicationData.Save();
			}
		}

		private static void ProductPriceUpdated(string productId, string priceString, string currency, double value, string title, string description) {
			ProductPriceInfo info;
			if (currency == "RUB") {
				info.priceString = PriceFixer.Replace(priceString, string.Empty);
			} else {
				info.priceString = priceString;
			}
			info.currency = currency;
			info.value = value;
			info.title = title;
			info.description = description;
			// A later report for the same product replaces the cached entry.
			productPrices[productId] = info;
		}

		public static Action<ChestBonus> OnBonusAdded;
	}
}
