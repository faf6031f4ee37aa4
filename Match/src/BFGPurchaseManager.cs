/*
 * Wraps the platform billing service for the game: Init stores the product lists, subscribes to
 * billing notifications and activity lifecycle events, and sets the service up. Once billing
 * reports it is initialized, prices are requested, consumable purchases are consumed and
 * non-consumables are restored. Results reach the game only through the ProductPurchased,
 * ProductPriceUpdated, FinishedReceivingPrices and RestorePurchasesSuccess events. Purchase is
 * ignored until price information has arrived, unless FreePurchases bypasses billing with a
 * simulated purchase.
 */
namespace Match
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Android.App;
    using Android.Content;
    using Com.Dalrivel.Bfglib;
    using Com.Dalrivel.Bfglib.Bfgnotifications;
    using Com.Dalrivel.Bfglib.Bfgpurchase;
    using Java.Lang;
    using Java.Util;
    using Lime;
    using Object = Java.Lang.Object;
	using String=System.String;
    using Match.Statistics;
    using Match.ScreensAndDialogs.GameScreen;

    public static class BFGPurchaseManager
    {
        /// <summary>
        /// Only the simulated purchase path shows and hides this dialog; it is null whenever no
        /// dialog is open.
        /// </summary>
        private static ConnectingDialog waitBox;
        /// <summary>
        /// Set only after product information has been received; until then Purchase ignores real
        /// purchase requests.
        /// </summary>
        private static bool readyForPurchasing;
        /// <summary>
        /// Set by the billing initialization callbacks and checked before any pause, cleanup or
        /// price request.
        /// </summary>
        private static bool billingAvailable;
        private static List<string> nonconsumableIds;

        /// <summary>
        /// When true, Purchase skips billing and reports success after a short delay.
        /// </summary>
        public static bool FreePurchases = false;
        /// <summary>
        /// Set true while non-consumables are being restored and reset to false by the next
        /// Purchase.
        /// </summary>
        public static bool RestoringPurchases = false;

		/// <summary>
		/// Product ids for price requests and consumption; stays null until Init, which blocks
		/// RequestProductsInfo.
		/// </summary>
		private static List<string> productIds;

        /// <summary>
        /// Must run once before any other member, because the handlers below read productIds and
        /// nonconsumableIds.
        /// </summary>
        public static void Init(List<string> products, List<string> nonconsumable)
        {
            productIds = products;
            nonconsumableIds = nonconsumable;

            // On success, billing resumes, prices are requested and non-consumables are restored
            // without a no-internet alert.
            BFGAndroidNotificationCenter.Instance.BillingInitializeSucceeded += (n) =>
            {
                Lime.Debug.Write(">>> Start using billing service");
                billingAvailable = true;
                LorvozaPurchase.SharedInstance().ResumeUsingService();
                RequestProductsInfo();
                RestorePurchases(false);
            };

            BFGAndroidNotificationCenter.Instance.BillingInitializeFailed += (n) =>
            {
                Lime.Debug.Write("Failed to initialize billing");
                billingAvailable = false;
            };

            BFGAndroidNotificationCenter.Instance.PurchaseProductInformationSucceed += PurchaseProductInformationDidSucceed;
            BFGAndroidNotificationCenter.Instance.PurchaseProductInformationFailed += (n) =>
            {
                Lime.Debug.Write("Failed to obtain product information");
            };

            BFGAndroidNotificationCenter.Instance.PurchaseAskUser += PurchaseAskUser;
            BFGAndroidNotificationCenter.Instance.PurchaseSucceeded += PurchaseSucceed;
            BFGAndroidNotificationCenter.Instance.PurchaseFailed += PurchaseFailedOrCancelled;
            BFGAndroidNotificationCenter.Instance.PurchaseCancelled += PurchaseFailedOrCancelled;
            BFGAndroidNotificationCenter.Instance.RestoreSucceeded += RestoreSucceeded;
            BFGAndroidNotificationCenter.Instance.RestoreFailed += RestoreFailed;
            BFGAndroidNotificationCenter.Instance.PlacementContentStartPurchase += PlacementStartedPurchase;
            // Each resume restarts the service and, if billing is available, refreshes prices.
            ActivityDelegate.Instance.Resumed += StartUsingService;
            ActivityDelegate.Instance.Paused += (activity) =>
            {
                if (billingAvailable)
                {
                    Lime.Debug.Write(">>> Pause billing service");
                    LorvozaPurchase.SharedInstance().StopUsingService();
                }
            };
            ActivityDelegate.Instance.Destroying += (activity) =>
            {
                if (billingAvailable)
                {
                    Lime.Debug.Write(">>> Terminating billing service");
                    LorvozaPurchase.SharedInstance().CleanupService();
                }
            };
			// Activity results are forwarded so the service can finish a purchase flow it started
			// in another activity.
			ActivityDelegate.Instance.ActivityResult += (requestCode, resultCode, data) => {
				LorvozaPurchase.SharedInstance().HandleActivityResult (requestCode, (int)resultCode, data);
			};
			// A recreated activity needs its own setup, since the service is bound to the activity
			// passed in.
			ActivityDelegate.Instance.Created += (activity, bundle) => {
				Lime.Debug.Write(">>> Setup billing service");
				LorvozaPurchase.SharedInstance().SetupService(ActivityDelegate.Instance.Activity);
			};
			// The current activity is set up right away, because its Created event may already
			// have fired.
			Lime.Debug.Write (">>> Setup billing service");
			LorvozaPurchase.SharedInstance().SetupService(ActivityDelegate.Instance.Activity);
        }

        public static void StartUsingService(Activity activity)
        {
            // If initialization has not succeeded, earlier service state is released before the
            // new start attempt.
            if (!billingAvailable)
            {
                LorvozaPurchase.SharedInstance().CleanupService();
            }
            if (!LorvozaPurchase.SharedInstance().StartUsingService())
            {
                Lime.Debug.Write("Billing service did not start");
            }
            if (billingAvailable)
            {
                RequestProductsInfo();
            }
        }

        /// <summary>
        /// Fires once per restored product, reporting it as purchased with an empty transaction id
        /// and then raising RestorePurchasesSuccess.
        /// </summary>
        private static void RestoreSucceeded(NSNotification notification)
        {
			string productId = notification.Object.ToString();
            if (productId != null)
            {
                if (ProductPurchased != null)
                {
                    ProductPurchased(true, productId, "");
                }
            }
            if (RestorePurchasesSuccess != null)
            {
                RestorePurchasesSuccess();
            }
        }

        private static void RestoreFailed(NSNotification notification)
        {
            // A failed restore only shows an alert; no event is raised.
            new AlertDialog("[462]Purchases were not restored");
        }

        private static void PurchaseSucceed(NSNotification notification)
        {
            string productId = notification.Object.ToString();
            Logger.Write("Purchase succeeded for {0}", productId);
            if (ProductPurchased != null)
            {
                ProductPurchased(true, productId, "");
            }
            // The product is consumed only after listeners have been told, so a consumable can be
            // bought again.
            ConsumePurchase(productId);
        }
		
		/// <summary>
		/// The service asks for confirmation and this handler completes the purchase at once, with
		/// no prompt.
		/// </summary>
		private static void PurchaseAskUser(NSNotification notification)
		{
			Lime.Debug.Write(">>> PurchaseAskUser: " + notification.Object.ToString());
			string sku = notification.Object.ToString();
			LorvozaPurchase.SharedInstance().CompletePurchase(sku);
		}

        private static void PurchaseFailedOrCancelled(NSNotification notification)
        {
            string id = notification.Object.ToString();
            if (id != null)
            {
                Logger.Write("Purchase failed for {0}", id);
            }
            // Listeners learn of the failure only after the player closes the dialog.
            var popup = new PurchaseCancelledDialog();
            popup.Closed += delegate
            {
                if (ProductPurchased != null)
                {
                    ProductPurchased(false, id, "");
                }
            };
        }

        /// <summary>
        /// Does nothing before Init or while billing is unavailable; exceptions from the request
        /// are logged and swallowed.
        /// </summary>
        public static void RequestProductsInfo()
        {
            if (productIds == null || !billingAvailable)
            {
                return;
            }

            Lime.Debug.Write("Requesting product information ({0} products)", productIds.Count);
            try
            {
                if (!LorvozaPurchase.SharedInstance().AcquireProductInformation(productIds))
                {
                    Lime.Debug.Write("Error product information loading: Offline");
                }
            }
			catch (System.Exception e)
            {
				Lime.Debug.Write("Error product information loading: " + e.ToString());
            }
        }
		
		private static void PurchaseProductInformationDidSucceed(NSNotification notification)
		{
			// Products with no information are skipped, so listeners get prices only for those the
			// service returned.
			foreach (string productId in productIds)
			{
				Hashtable productInfo = LorvozaPurchase.SharedInstance().ProductInformation(productId);
				if (productInfo == null)
				{
					Logger.Write("Failed to obtain product information for: {0}", productId);
					continue;
				}
				string szPrice = productInfo.Get("price").ToString();
				string szTitle = productInfo.Get("title").ToString();
				string szDesc = productInfo.Get("description").ToString();
				string szCurrency = productInfo.Get("currency").ToString();
				string szPriceMicros = productInfo.Get("priceMicros").ToString();
				double priceMicros;
				// The micro-unit price becomes currency units, e.g. "4990000" / 1000000 gives
				// 4.99.
				if (double.TryParse(szPriceMicros, out priceMicros))
				{
					priceMicros /= 1000000.0;
				    ProductPriceUpdated(productId, szPrice, szCurrency, priceMicros, szTitle, szDesc);
				}
				else
                {
					Logger.Write("Error: can't parse price ({0})", szPriceMicros);
				    // If the micro price does not parse, the display price string is still
				    // published, with null currency, title and description and a zero value.
				    ProductPriceUpdated(productId, szPrice, null, 0.0f, null, null);
				}
			}
            // Purchases are enabled and pending consumables cleared only after every product has
            // been processed.
            readyForPurchasing = true;
			ConsumePurchases();

            FinishedReceivingPrices.SafeInvoke();
		}

        /// <summary>
        /// Repeated calls reuse the open dialog rather than stacking a second one.
        /// </summary>
        private static void ShowWaitBox()
        {
            if (waitBox == null)
            {
                waitBox= new ConnectingDialog();
            }
        }

        private static void HideWaitBox()
        {
            if (waitBox != null)
            {
                waitBox.Close();
                waitBox = null;
            }
        }

        /// <summary>
        /// The analytics start event fires before any check, so it is recorded even when the
        /// purchase is then ignored.
        /// </summary>
        public static void Purchase(string productId)
        {
            var location = GameScreen.Instance == null ?
                new Match.Statistics.GroupLocation(The.Progress.GetCurrentCity()) :
                new Match.Statistics.GroupLocation(GameScreen.Instance);

            // The known price goes to whole hundredths by truncation, e.g. 4.5 becomes 450;
            // unknown products report 0.
            Kontagent.FireEvent(Kontagent.Category.Iap, "", "", Kontagent.StatsAction.Start, 
                (int)((Purchases.productPrices.ContainsKey(productId) ? Purchases.productPrices[productId].value : 0) * 100),
                new GroupStandard(), 
                location,
                new GroupUserStats(The.Progress), new GroupBalances(), new GroupFlags(), new GroupAbTest());

            Logger.Write("Purchasing for {0}", productId);
            if (FreePurchases)
            {
                RestoringPurchases = false;
                SimulatePurchase(productId);
                return;
            }
            // Requests made before prices arrive, or that the service refuses, are dropped without
            // feedback.
            if (readyForPurchasing && LorvozaPurchase.SharedInstance().CanStartPurchase(productId))
            {
                RestoringPurchases = false;
                Lime.Debug.Write(">>> BeginPurchase " + productId);
                if (LorvozaPurchase.SharedInstance().BeginPurchase(productId))
                {
                    Lime.Debug.Write("ProductId: " + productId);
                }
                else if (!Toolbox.IsNetworkAvailable())
                {
                    new NoInternetConnectionDialog();
                }
            }
        }

        /// <summary>
        /// Every product not listed as non-consumable is consumed, clearing any purchase left
        /// unconsumed.
        /// </summary>
        private static void ConsumePurchases()
        {
            foreach (string productId in productIds)
            {
                if (!nonconsumableIds.Contains(productId))
                {
                    ConsumePurchase(productId);
                }
            }
        }
		
		private static void ConsumePurchase(string productId)
		{
			Lime.Debug.Write(">>> Consuming: " + productId);
			LorvozaPurchase.SharedInstance().ConsumePurchase(productId);
		}

        private static void SimulatePurchase(string productId)
        {
            // A background thread provides the 500 ms delay while the dialog and the success event
            // stay on the main thread.
            new System.Threading.Thread(delegate()
            {
                Lime.Application.InvokeOnMainThread(ShowWaitBox);
                System.Threading.Thread.Sleep(500);
                Lime.Application.InvokeOnMainThread(() =>
                    {
                        HideWaitBox();
                        if (ProductPurchased != null)
                        {
                            ProductPurchased(true, productId, "");
                        }
                    });
            }).Start();
        }

        /// <summary>
        /// Only non-consumable ids are restored; each result comes back through RestoreSucceeded or
        /// RestoreFailed.
        /// </summary>
        public static void RestorePurchases(bool alertIfNoInternetConnection = true)
        {
            if (Toolbox.IsNetworkAvailable())
            {
                RestoringPurchases = true;
                foreach (string productId in nonconsumableIds)
                {
                    Lime.Debug.Write("Restore purchase: {0}", productId);
                    LorvozaPurchase.SharedInstance().RestorePurchase(productId);
                }
            }
            else if (alertIfNoInternetConnection)
            {
                new NoInternetConnectionDialog();
            }
        }

        private static void PlacementStartedPurchase(NSNotification notification)
        {
            // The payload looks like "{purchaseProductID=gems, x=1}": braces are trimmed, pairs
            // split on ',' and '=', giving a dictionary from which the id "gems" is read.
            string s = notification.Object.ToString().Trim(new[] { '{', '}' });
            var keyValues = s.Split(',').Select(i => i.Trim().Split('='));
            var kv = keyValues.ToDictionary(a => a[0], a => a[1]);
            // Throws if the payload has no purchaseProductID key.
            string productId = kv["purchaseProductID"];
            Lime.Debug.Write(">>> PlacementStartedPurchase " + productId);
            Purchase(productId);
        }

        #region Emulation support

        /// <summary>
        /// The On* methods below raise these events from outside the billing callbacks, such as
        /// when purchases are emulated.
        /// </summary>
        public static event ProductPurchasedHandler ProductPurchased;

        public static event ProductPriceUpdatedHandler ProductPriceUpdated;

        public static event Action FinishedReceivingPrices;

        public static event Action RestorePurchasesSuccess;

        /// <summary>
        /// Like the other On* methods, it raises its event only when a handler is attached.
        /// </summary>
        public static void OnProductPurchased(bool issuccess, string productid, string transactionid)
        {
            if (ProductPurchased != null)
                ProductPurchased(issuccess, productid, transactionid);
        }

        public static void OnProductPriceUpdated(string productid, string pricestring, string currency, double value, string title, string description)
        {
            if (ProductPriceUpdated != null)
                ProductPriceUpdated(productid, pricestring, currency, value, title, description);
        }

        public static void OnFinishedReceivingPrices()
        {
            if (FinishedReceivingPrices != null)
                FinishedReceivingPrices();
        }

        public static void OnRestorePurchasesSuccess()
        {
            if (RestorePurchasesSuccess != null)
                RestorePurchasesSuccess();
        }
        #endregion
    }
}
