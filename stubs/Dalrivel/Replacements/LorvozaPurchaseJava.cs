// Stand-in for the vendor's Java class com.dalrivel.bfglib.bfgpurchase.lorvozaPurchase: billing that answers product details from the store's catalogue (StoreCatalogue.txt) and every purchase unpaid unless a test's own call lets it through.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;

namespace Com.Dalrivel.Bfglib.Replacements
{
	/// <summary>
	/// The billing service starts once it is set up. Product information answers the products the game
	/// asked for that the store's catalogue lists, with their price. A purchase fails (unpaid),
	/// except one that a test allowed with AllowPurchase; an owned product is kept in
	/// bfg_purchases.txt in the app's storage until it is consumed, and a restore finds it there.
	/// </summary>
	public class LorvozaPurchaseJava
	{
		public const string BillingInitializeSucceeded = "NOTIFICATION_BILLING_INITIALIZE_SUCCEEDED";
		public const string ProductInformationSucceeded = "NOTIFICATION_PURCHASE_PRODUCTINFORMATION";
		public const string PurchaseSucceeded = "NOTIFICATION_PURCHASE_SUCCEEDED";
		public const string PurchaseFailed = "NOTIFICATION_PURCHASE_FAILED";
		public const string RestoreSucceeded = "NOTIFICATION_RESTORE_SUCCEEDED";
		const string FileName = "bfg_purchases.txt";

		static readonly LorvozaPurchaseJava instance = new LorvozaPurchaseJava();

		readonly object sync = new object();
		readonly List<string> askedProducts = new List<string>();
		readonly HashSet<string> allowed = new HashSet<string>();
		Activity activity;
		bool setUp;
		bool started;

		public static LorvozaPurchaseJava SharedInstance()
		{
			return instance;
		}

		/// <summary>
		/// For tests only: the next purchase of this product is paid.
		/// </summary>
		public static void AllowPurchase(string productId)
		{
			lock (instance.sync) {
				instance.allowed.Add(productId);
			}
		}

		public void SetupService(Activity activity)
		{
			bool first;
			lock (sync) {
				this.activity = activity;
				first = !setUp;
				setUp = true;
			}
			if (first) {
				Post(BillingInitializeSucceeded, null);
			}
		}

		public bool StartUsingService()
		{
			lock (sync) {
				started = setUp;
				return started;
			}
		}

		public void ResumeUsingService()
		{
			lock (sync) {
				started = setUp;
			}
		}

		public void StopUsingService()
		{
			lock (sync) {
				started = false;
			}
		}

		public void CleanupService()
		{
			lock (sync) {
				started = false;
				setUp = false;
			}
		}

		public bool HandleActivityResult(int requestCode, int resultCode, Intent data)
		{
			return false;
		}

		public bool AcquireProductInformation(IList<string> productIds)
		{
			lock (sync) {
				if (!setUp) {
					return false;
				}
				foreach (var id in productIds ?? new string[0]) {
					if (!askedProducts.Contains(id)) {
						askedProducts.Add(id);
					}
				}
			}
			Post(ProductInformationSucceeded, null);
			return true;
		}

		public IDictionary ProductInformation(string productId)
		{
			lock (sync) {
				if (!askedProducts.Contains(productId)) {
					return null;
				}
			}
			var product = catalogue.Value.FirstOrDefault(p => p[0] == productId.Substring(productId.LastIndexOf('.') + 1));
			if (product == null) {
				return null;
			}
			var price = decimal.Parse(product[1], CultureInfo.InvariantCulture);
			return new Hashtable {
				{ "productId", productId },
				{ "title", productId },
				{ "description", string.Empty },
				{ "price", product[1] + " " + product[2] },
				{ "currency", product[2] },
				{ "priceMicros", ((long)(price * 1000000)).ToString(CultureInfo.InvariantCulture) },
			};
		}

		/// <summary>The store's products, read once: a short id, a price and a currency a line.</summary>
		static readonly System.Lazy<List<string[]>> catalogue = new System.Lazy<List<string[]>>(() => Catalogue().ToList());

		static IEnumerable<string[]> Catalogue()
		{
			using (var reader = new StreamReader(typeof(LorvozaPurchaseJava).Assembly.GetManifestResourceStream("StoreCatalogue.txt"))) {
				string line;
				while ((line = reader.ReadLine()) != null) {
					var fields = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
					if (fields.Length == 3 && !line.StartsWith("#")) {
						yield return fields;
					}
				}
			}
		}

		public bool CanStartPurchase(string productId)
		{
			lock (sync) {
				return setUp && started && askedProducts.Contains(productId);
			}
		}

		public bool BeginPurchase(string productId)
		{
			bool paid;
			lock (sync) {
				if (!CanStartPurchase(productId)) {
					return false;
				}
				paid = allowed.Remove(productId);
				if (paid) {
					var owned = LoadOwned();
					owned.Add(productId);
					SaveOwned(owned);
				}
			}
			Post(paid ? PurchaseSucceeded : PurchaseFailed, productId);
			return true;
		}

		public void CompletePurchase(string productId)
		{
		}

		public void ConsumePurchase(string productId)
		{
			lock (sync) {
				var owned = LoadOwned();
				if (owned.Remove(productId)) {
					SaveOwned(owned);
				}
			}
		}

		public void RestorePurchase(string productId)
		{
			bool owned;
			lock (sync) {
				owned = setUp && LoadOwned().Contains(productId);
			}
			if (owned) {
				Post(RestoreSucceeded, productId);
			}
		}

		static void Post(string name, string productId)
		{
			NSNotificationCenter.DefaultCenter().PostNotification(name, productId);
		}

		static List<string> LoadOwned()
		{
			var path = AppStorage.PathOf(FileName);
			return path != null && File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Length > 0).ToList() : new List<string>();
		}

		static void SaveOwned(List<string> owned)
		{
			var path = AppStorage.PathOf(FileName);
			if (path != null) {
				File.WriteAllLines(path, owned);
			}
		}
	}
}
