/*
 * Builds and runs the in-game shop dialog, which lists a starter pack, product packs and coin
 * packs as purchasable slots inside a vertical list view. The constructor filters the available
 * offers into a slot scheme (SetupSlotsScheme), splits it by kind (DistributeSlotsByType) and then
 * clones UI templates into list rows (InitSlots and InitSlotWidgets), hiding the rows that do not
 * fit above the More button. Clicking a buy button records the selected slot and starts a store
 * purchase. The purchase callback, subscribed in the constructor and removed in Close, rebuilds
 * the whole list afterwards and may close the dialog on its own once the player has enough gold.
 * The static helpers check which store prices have arrived and are also used before a shop is
 * opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs.SceneElements;
using Match.ScreensAndDialogs.Map;

namespace Match
{
	/// <summary>
	/// Dialog that shows the purchasable offers; it inherits the coin display and base dialog
	/// behaviour from DialogCoins.
	/// </summary>
	public class Shop : DialogCoins {
		/// <summary>
		/// The three scheme lists hold the current slots split by kind; DistributeSlotsByType
		/// clears and refills them on every rebuild.
		/// </summary>
		readonly List<Slot> packSlotScheme = new List<Slot>();
		readonly List<Slot> coinsSlotScheme = new List<Slot>();
		readonly List<Slot> starterPackSlotScheme = new List<Slot>();
		/// <summary>
		/// Every top-level row added to the list view in the last build; used to decide whether the
		/// More button is needed and to reveal hidden rows.
		/// </summary>
		readonly List<Widget> slotWidgets = new List<Widget>();
		/// <summary>
		/// UI templates per slot kind; Pack templates are indexed by the product pack index, and
		/// Coins holds one template per column of a three-slot group.
		/// </summary>
		readonly Dictionary<SlotTemplate, List<Widget>> slotTemplates;
		private readonly List<Widget> groupSlotTemplates = new List<Widget>();
		private readonly Widget bigSlotTemplate;
		private readonly Widget mediumSlotTemplate;
		/// <summary>
		/// One counter per "OurCoins" node, each reset to the current gold when the dialog is
		/// created.
		/// </summary>
		private List<ScoreUpdater> moneyLabels = new List<ScoreUpdater>();

		public const int PageCoins = 0;
		public const int NumberOfPages = 1;

		public const int CoinPackCount = 7;
		public const int ProductPackCount = 7;

		private readonly Match.ScreensAndDialogs.SceneElements.ResourcesBar resourcesBar;
		/// <summary>
		/// Only touched by InitScrollViews, RestoreScroll and OnCouponChanged; the visible list
		/// itself is held in listView.
		/// </summary>
		private List<ScrollView> pageScrollViews;
		private List<float> scrollPositions;
		/// <summary>
		/// Page index used by LogPlacements; it starts at 0, the coins page.
		/// </summary>
		private int currentPage;
		private readonly City city;
		private bool exiting;
		private Slot selectedSlot;
		/// <summary>
		/// Gold the caller still needs; when above zero, packs with fewer coins are filtered out
		/// and a large enough purchase closes the shop on its own.
		/// </summary>
		protected int needCoinsAmount;
		/// <summary>
		/// Gold at the moment the dialog opened.
		/// </summary>
		private int oldGold;
		private Action<Dialog, bool> onExit;
		private bool coinsPurchased;
		private readonly bool contextSensitiveIAP;
		/// <summary>
		/// Set once by SendKontangentEventForCSIAP so it acts only a single time per dialog.
		/// </summary>
		private bool sentKontagentEvent;
		private bool wasButtonShowMorePressed;
		private Widget buttonMore;
		private bool isAllSlotsShown;
		/// <summary>
		/// Id of the template the purchased pack was built from; passed on to ShopPackBuy after a
		/// successful purchase.
		/// </summary>
		private string purchasedPackId;
		private ListView listView;
		/// <summary>
		/// Running clone count per template id, kept for the dialog's whole life so every clone
		/// gets a distinct suffix, even across rebuilds.
		/// </summary>
		readonly Dictionary<string, int> cloneIndexes = new Dictionary<string, int>();

		/// <summary>
		/// Setup order matters: the templates and the list view must exist before
		/// DistributeSlotsByType and InitSlots run, and the purchase handler is hooked last so that
		/// Close can remove it.
		/// </summary>
		public Shop(City city, Action<Dialog, bool> onExit = null, int needCoinsAmount = 0, bool contextSensitiveIAP = false) : base("Shell/ShopNEW", city, hideShopButton: true)
		{
			this.city = city;
			this.needCoinsAmount = needCoinsAmount;
			this.onExit = onExit;
			this.contextSensitiveIAP = contextSensitiveIAP;

			// Renders the stored map snapshot into the image node of the dialog layout.
			Match.ScreensAndDialogs.Map.Map.Snapshot.ApplyOnImage(Root.Find<Image>("MapPieceRenderToTextureHere"));
			// This list view hosts every slot row; InitSlots clears and refills it on each
			// rebuild.
			listView = new ListView(Root["CoinsFrame"] as Frame, ScrollDirection.Vertical, verticalCentering: false);
			// Scissor clipping keeps scrolled rows from drawing outside the frame.
			listView.Frame.ClipChildren = ClipMethod.ScissorTest;
			listView.Content.RenderChainBuilder = new ScrollViewWithoutIsOnScreenTestRenderChainBuilder { Owner = listView.Content };
			// Long text in description, discount and name labels is cut with an ellipsis instead
			// of overflowing.
			foreach (var i in Root.DescendantsOf<Widget>("Description")) {
				var w = i as IText;
				if (w != null) {
					w.OverflowMode = TextOverflowMode.Ellipsis;
				}
			}
			foreach (var i in Root.DescendantsOf<SimpleText>("Discount")) {
				i.OverflowMode = TextOverflowMode.Ellipsis;
			}
			// Each coin label starts at the current gold without a counting animation.
			foreach (var n in Root.DescendantsOf<Widget>("OurCoins")) {
				var moneyLabel = new ScoreUpdater(n, 0, null);
				moneyLabel.Reset(The.Progress.Gold);
				moneyLabels.Add(moneyLabel);
			}

			foreach (var i in Root.Descendants.Where(n => n.Id == "Name").OfType<IText>()) {
				i.OverflowMode = TextOverflowMode.Ellipsis;
			}

			// Unlocks the starter pack offer once the number of completed levels reaches the
			// configured minimum; the end time is now plus the configured hours, and the flag
			// keeps this from happening twice.
			if ((The.Progress.CalcTotalLevelsCompleted() >= The.Config.StarterPackMinLevels) && !The.Progress.StarterPackUnlocked) {
				The.Progress.StarterPackOfferEndTime = TimeServer.GetTime() + TimeSpan.FromHours(The.Config.StarterPackDuration);
				The.Progress.StarterPackUnlocked = true;
			}

			oldGold = The.Progress.Gold;

			// Makes the header bar take hits, so clicks on it do not reach what lies underneath.
			Root["HUDBarBlueGroup"].HitTestTarget = true;
			Root["BtnBack"].Clicked = SafeClose;

			// Each SlotTemplate key maps to the template nodes used to build that kind of row; the
			// coin templates line up with the three columns of a group slot.
			slotTemplates = new Dictionary<SlotTemplate, List<Widget>> {
				[SlotTemplate.StarterPack] = new List<Widget> { Root["Coins/StarterPackSlotTemplate"] },
				[SlotTemplate.Coins] = new List<Widget> {
					Root["Coins/CoinsTemplateColumn1"],
					Root["Coins/CoinsTemplateColumn2"],
					Root["Coins/CoinsTemplateColumn3"]
				},
				[SlotTemplate.Pack] = new List<Widget> {
					Root["Coins/PackTemplate01"],
					Root["Coins/PackTemplate02"],
					Root["Coins/PackTemplate03"],
					Root["Coins/PackTemplate04"],
					Root["Coins/PackTemplate05"],
					Root["Coins/PackTemplate06"]
				},
				[SlotTemplate.BtnMore] = new List<Widget> { Root["LineGradientGroup/More"] }
			};
			groupSlotTemplates.Add(Root["Coins/GroupSlotTemplate3"]);
			bigSlotTemplate = Root["Coins/SlotTemplateBig"];
			mediumSlotTemplate = Root["Coins/SlotTemplateMedium"];

			// Builds the first scheme with the needed amount, so packs that are too small are left
			// out from the start.
			DistributeSlotsByType(SetupSlotsScheme(needCoinsAmount));

            InitSlots();

            coinsPurchased = false;
			// Unsubscribed in Close; while subscribed, every store purchase result rebuilds the
			// list.
			BFGPurchaseManager.ProductPurchased += PurchaseHandler;

			// A context-sensitive opening logs an extra placement on top of the normal ones.
			if (contextSensitiveIAP) {
				Toolbox.LogCustomPlacement("context_iap_coins");
			}
		}

		/// <summary>
		/// Splits the scheme into the three per-kind lists, keeping their order from
		/// SetupSlotsScheme; the lists are cleared first so a rebuild does not duplicate slots.
		/// </summary>
		private void DistributeSlotsByType(List<Slot> slotScheme)
		{
			starterPackSlotScheme.Clear();
			packSlotScheme.Clear();
			coinsSlotScheme.Clear();

			foreach (var s in slotScheme)
			{
				switch (s.Kind)
				{
					case SlotKind.StarterPack:
						starterPackSlotScheme.Add(s);
						break;
					case SlotKind.ProductPack:
						packSlotScheme.Add(s);
						break;
					case SlotKind.CoinPack:
						coinsSlotScheme.Add(s);
						break;
				}
			}
		}

		/// <summary>
		/// Gate that runs before a shop is opened: it shows an error dialog when there is no
		/// network or no matching offer has a price yet. Otherwise it asks the store for any
		/// missing prices and hands price to onContinue. The return value is null on every path.
		/// </summary>
		public static Dialog Prepare(Action<int> onContinue, ShopIntent intent = ShopIntent.Regular, int price = 0) {
			if (!Toolbox.IsNetworkAvailable()) {
				new NoInternetConnectionDialog();
				return null;
			}
			if (!CheckPurchases(intent, price)) {
				new PurchasesUnavailableDialog();
				return null;
			}
			// Some prices may still be missing even though one offer is purchasable; requesting
			// them here lets later checks see more offers.
			if (!AreAllRequiredPricesReceived()) {
				BFGPurchaseManager.RequestProductsInfo();
			}
			onContinue.SafeInvoke(price);
			return null;
		}

		/// <summary>
		/// Regular needs any offer with a price; PurchaseProduct also needs an offer large enough
		/// to cover price. Any other intent throws.
		/// </summary>
		private static bool CheckPurchases(ShopIntent intent, int price) {
			switch (intent) {
				case ShopIntent.Regular:
					return IsAnyRequiredPricesReceived();
				case ShopIntent.PurchaseProduct:
					return IsAnyRequiredPricesReceived(price);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// True only when the starter pack, every product pack and every coin pack have a price.
		/// </summary>
		public static bool AreAllRequiredPricesReceived()
		{
			return IsStarterPackPriceReceived() && AreAllProductsPackPricesReceived() && AreAllCoinPackPricesReceived();
		}

		/// <summary>
		/// True when at least one offer of any kind has a price.
		/// </summary>
		public static bool IsAnyRequiredPricesReceived()
		{
			return IsStarterPackPriceReceived() || IsAnyProductsPackPricesReceived() || IsAnyCoinPackPricesReceived();
		}

		/// <summary>
		/// True when some offer with a known price grants at least price coins. For example, with
		/// price 400 and a coin pack of 500 that is active and priced, the last loop returns true.
		/// The starter pack counts only if it has not been bought yet.
		/// </summary>
		public static bool IsAnyRequiredPricesReceived(int price)
		{
			// A starter pack without a Coins entry counts as 0 coins, so it only passes when price
			// is 0 or less.
			if (IsStarterPackPriceReceived() && ! The.Progress.IsPurchased(GameProgress.Purchase.StarterPack) &&
				(The.Config.StarterPackContents.Where(c => c.Type == ChestBonusType.Coins).FirstOrDefault()?.MinAmount ?? 0) >= price)
				return true;
			for (int i = 0; i < Purchases.ProductPackProductIds.Length; ++i) {
				if (IsProductPackPriceReceived(i) && The.Config.IsProductPackActive(i) &&
					(The.Config.GetProductPackConfig(i).Where(c => c.Type == ChestBonusType.Coins).FirstOrDefault()?.MinAmount ?? 0) >= price) {
					return true;
				}
			}

			for (int i = 0; i < Purchases.CoinPacksProductIds.Length; ++i)
				if (IsCoinPackPriceReceived(i) && The.Config.IsCoinPackActive(i) &&
					The.Config.ShopCoinPackAmounts[i] >= price)
					return true;
			return false;
		}

		private static bool IsStarterPackPriceReceived()
		{
			return IsPurchasePriceReceived(Purchases.StarterPackProductId);
		}

		private static bool AreAllProductsPackPricesReceived()
		{
			for (int i = 0; i < Purchases.ProductPackProductIds.Length; ++i)
				if (!IsProductPackPriceReceived(i))
					return false;
			return true;
		}

		private static bool IsAnyProductsPackPricesReceived()
		{
			for (int i = 0; i < Purchases.ProductPackProductIds.Length; ++i)
				if (IsProductPackPriceReceived(i))
					return true;
			return false;
		}

		private static bool IsProductPackPriceReceived(int index)
		{
			return IsPurchasePriceReceived(Purchases.ProductPackProductIds[index]);
		}

		private static bool AreAllCoinPackPricesReceived()
		{
			for (int i = 0; i < Purchases.CoinPacksProductIds.Length; ++i)
				if (!IsCoinPackPriceReceived(i))
					return false;
			return true;
		}

		private static bool IsAnyCoinPackPricesReceived()
		{
			for (int i = 0; i < Purchases.CoinPacksProductIds.Length; ++i)
				if (IsCoinPackPriceReceived(i))
					return true;
			return false;
		}

		private static bool IsCoinPackPriceReceived(int index)
		{
			return IsPurchasePriceReceived(Purchases.CoinPacksProductIds[index]);
		}

		/// <summary>
		/// A price counts as received when the store returns a non-empty string.
		/// </summary>
		private static bool IsPurchasePriceReceived(string id)
		{
			var priceString = Purchases.GetPrice(id);
			return priceString != null && priceString.Length > 0;
		}

		/// <summary>
		/// Saves the current scroll positions, disposes the old frames' nodes, and rebuilds one
		/// list view per coins frame; the scroll direction follows the screen orientation.
		/// </summary>
		private void InitScrollViews()
		{
			// Capacity is zero on the first call, when no scroll views exist yet.
			scrollPositions = new List<float>(pageScrollViews?.Count ?? 0);
			if (pageScrollViews != null) {
				foreach (var scrollView in pageScrollViews) {
					scrollPositions.Add(scrollView.ScrollPosition);
				}
				for (int i = 0; i < pageScrollViews.Count; i++) {
					foreach (Node n in pageScrollViews[i].Frame.Nodes) {
						n.UnlinkAndDispose();
					}
				}
			}
			var coinsFrames = new List<Frame> {
				Root["CoinsFrame"] as Frame
			};
			pageScrollViews = new List<ScrollView>(coinsFrames.Count);
			var scrollDirection = The.Application.IsPortraitOrientation ? ScrollDirection.Vertical : ScrollDirection.Horizontal;
			foreach (var frame in coinsFrames) {
				var listView = new ListView(frame, scrollDirection, verticalCentering: false);
				pageScrollViews.Add(listView);
				listView.Frame.ClipChildren = ClipMethod.ScissorTest;
				listView.AddHeaderByTemplate(Root, "ShiftTemplate");
				listView.Content.RenderChainBuilder = new ScrollViewWithoutIsOnScreenTestRenderChainBuilder { Owner = listView.Content };
			}
		}

		/// <summary>
		/// Opens the shop for a product the player cannot afford. If the price is 500 and gold is
		/// 200, the shop needs 300 more; if gold already covers the price, for example price 100
		/// with gold 200, the full price is used.
		/// </summary>
		public static Shop CreateToPurchaseProduct(City city, Action<Dialog, bool> onExit, int productPrice) {
			int missingAmount = productPrice > The.Progress.Gold ? productPrice - The.Progress.Gold : productPrice;
			return new Shop(city, onExit, missingAmount);
		}

		/// <summary>
		/// Reapplies the saved positions to the matching scroll views by index. A late task sets
		/// each one again after the next frame, because layout can move it once.
		/// </summary>
		private void RestoreScroll() {
			int index = 0;
			foreach (var scrollView in pageScrollViews) {
				if (index < scrollPositions.Count) {
					var position = scrollPositions[index];
					scrollView.ScrollPosition = position;
					scrollView.Frame.LateTasks.Add(ScrollViewPositionRepairer(scrollView, position));
				}
				index++;
			}
		}

		/// <summary>
		/// Rebuilds the list from the current schemes: it clears the rows, re-adds the header
		/// spacer and then forces a full layout pass so the new rows get sizes.
		/// </summary>
		private void InitSlots()
		{
			listView.Clear();
			listView.AddHeaderByTemplate(Root, "ShiftTemplate");
			InitSlotWidgets();

			Root.Layout.InvalidateConstraintsAndArrangement();
			Root.LayoutManager.Layout();
        }

		/// <summary>
		/// Clones one row per starter pack and product pack slot and up to two rows of three coin
		/// slots. It hides rows that do not fit in the space between the header and the More
		/// button, and shows the More button when anything is hidden.
		/// </summary>
		private void InitSlotWidgets() {
			slotWidgets.Clear();
			var starterPackTemplates = slotTemplates[SlotTemplate.StarterPack];
			var packTemplates = slotTemplates[SlotTemplate.Pack];
			var coinsTemplates = slotTemplates[SlotTemplate.Coins];
			var btnMoreTemplate = slotTemplates[SlotTemplate.BtnMore][0];
			Widget headerCell = Root["HeaderCell"];
			Widget headerBar = headerCell["HUDBarBlueGroup"];
			// The header's slide-in is read from its Position animation: headerPosY is the Y
			// offset between the key at the "Show" marker and the key at the next marker after it.
			int headerShowFrame = headerCell.Markers["Show"].Frame;
			var positionKeys = headerBar.Animators["Position"].ReadonlyKeys;
			var headerFirstKeyframe = positionKeys.First(k => k.Frame == headerShowFrame);
			var headerPosY =
				((Vector2)positionKeys.First(k => k.Frame == headerCell.Markers
				.First(m => m.Frame > headerShowFrame).Frame).Value - (Vector2)headerFirstKeyframe.Value).Y;
			var availableHeight = The.World.Height;
			var firstSlotBounds = headerBar.CalcAABBInSpaceOf(The.World);

			var btnMoreBounds = btnMoreTemplate.CalcAABBInSpaceOf(The.World);
			var coinsSlotBounds = coinsTemplates[0].CalcAABBInSpaceOf(The.World);
			// This reduces to availableHeight = More button top - header bottom - one coin row
			// height. For example, a top of 900, a bottom of 150 and a row of 200 leave 550.
			availableHeight -= availableHeight - btnMoreBounds.Top + firstSlotBounds.Bottom + coinsSlotBounds.Height;
			// If the header bottom still lies above its slide distance, the slide offset is also
			// reserved.
			if (firstSlotBounds.Bottom < headerPosY) {
				availableHeight -= headerPosY;
			}

			foreach (var i in starterPackSlotScheme) {
				var newSlot = SetupStarterPackSlot(starterPackTemplates[0], i, mediumSlotTemplate);
				var slotBounds = newSlot.Item1.CalcAABBInSpaceOf(The.World);
				var slotHeight = slotBounds.Height;
				// A row shows only when the space left exceeds its height. The space shrinks even
				// for hidden rows, so once one row fails the value is not positive and every later
				// row stays hidden.
				newSlot.Item1.Visible = isAllSlotsShown || availableHeight > slotHeight;
				availableHeight -= slotHeight;
				listView.Add(newSlot.Item1);
				slotWidgets.Add(newSlot.Item1);
			}

			// The Pack template is chosen by the slot's product pack index, so each pack keeps its
			// own layout.
			foreach (var i in packSlotScheme) {
				var newSlot = SetupProductPackSlot(packTemplates[i.Index], i, mediumSlotTemplate);
				var slotBounds = newSlot.Item1.CalcAABBInSpaceOf(The.World);
				var slotHeight = slotBounds.Height;
				newSlot.Item1.Visible = isAllSlotsShown || availableHeight > slotHeight;
				availableHeight -= slotHeight;
				listView.Add(newSlot.Item1);
				slotWidgets.Add(newSlot.Item1);
			}

			// Coin slots are grouped three per row, in at most two rows. The loop stops early when
			// no slots remain for the row; for example, 4 coin slots give rows starting at 0 and
			// 3.
			for (int i = 0; i < 2; i++) {
				if (coinsSlotScheme.Count - i * 3 <= 0)
					break;
				var first = SetupGroupSlot(coinsTemplates, coinsSlotScheme, SetupCoinsSlot, groupSlotTemplates[0], i * 3);
				listView.Add(first.Item1);
				slotWidgets.Add(first.Item1);
				// Only the first coin row is shown before More is pressed.
				first.Item1.Visible = isAllSlotsShown || i < 1;
			}
			// Recomputed from the rows just built, so a rebuild after More was pressed keeps
			// everything visible.
			isAllSlotsShown = slotWidgets.All(w => w.Visible);
			if (!isAllSlotsShown) {
				buttonMore = btnMoreTemplate;
				buttonMore.RunAnimation("Show");
				var btnMore = buttonMore["BtnMore"];
				// The handler starts a task rather than running directly, so the Hide animation
				// can be awaited.
				btnMore.Clicked += delegate {
					Root.Tasks.Add(new Func<IEnumerator<object>>(ButtonShowMoreClickedTask));
				};
			}
		}

		/// <summary>
		/// Reveals every hidden row. It first waits for the More button's Hide animation, then
		/// grows each row from 0.05 scale along the scroll axis (Y in portrait, X in landscape)
		/// back to its normal scale over 0.2 seconds.
		/// </summary>
		IEnumerator<object> ButtonShowMoreClickedTask() {
			wasButtonShowMorePressed = true;
			yield return buttonMore.RunAnimation("Hide");
			bool portraitOrientation = The.Application.IsPortraitOrientation;
			foreach (var slotWidget in slotWidgets) {
				if (!slotWidget.Visible) {
					float time = 0;
					Vector2 scale0 = new Vector2(portraitOrientation ? slotWidget.Scale.X : 0.05f, portraitOrientation ? 0.05f : slotWidget.Scale.Y);
					Vector2 scale1 = slotWidget.Scale;
					slotWidget.Tasks.Add(Task.Repeat(() => {
						time += Task.Current.Delta;
						// The spline uses repeated end points, so it eases from scale0 to scale1.
						// At 0.1 seconds the parameter is 0.5; after 0.2 seconds it is clamped to
						// 1.
						slotWidget.Scale = Mathf.CatmullRomSpline(Mathf.Min(time / 0.2f, 1), scale0, scale0, scale1, scale1);
						// Returning false ends the repeat, one frame after the 0.2 second mark.
						return time <= 0.2f;
					}));
					// Visibility is switched on after a short delay, so the first frame already
					// uses the shrunken scale.
					Root.Tasks.Add(Task.Delay(0.01f, () => slotWidget.Visible = true));
				}
			}
			isAllSlotsShown = true;
			buttonMore = null;
		}

		protected override void OnOrientationChanged()
		{
			base.OnOrientationChanged();
			// Rebuilds for the new orientation only once the template dictionary exists.
			if (slotTemplates != null) {
                InitSlots();
            }
		}

		/// <summary>
		/// Shows or hides each row's FrameGroup node according to whether the player currently
		/// holds a discount coupon.
		/// </summary>
		protected override void OnCouponChanged() {
			foreach (var scrollView in pageScrollViews) {
				foreach (var node in scrollView.Content.Nodes) {
					var offerTag = node.TryFind<Widget>("FrameGroup");
					if (offerTag != null) {
						offerTag.Visible = The.Progress.HaveDiscountCoupon();
					}
				}
			}
		}

		/// <summary>
		/// Closes at most once. The exiting flag also blocks buy buttons and the automatic exit,
		/// and onExit is called with false to report a manual close.
		/// </summary>
		private void SafeClose()
		{
			if (!exiting) {
				exiting = true;
				if (!coinsPurchased) {
					Toolbox.LogCustomPlacement("hc_exit_no_purchase_coins");
				}
				LogPlacements(newPage: -1);
				onExit?.Invoke(this, false);
				Close();
			}
		}

		/// <summary>
		/// The back button takes the same path as the close button and is always reported as
		/// handled.
		/// </summary>
		protected override bool HandleAndroidBackButton()
		{
			SafeClose();
			return true;
		}

		/// <summary>
		/// Logs leaving and entering page 0. Calling it with -1 from page 0 logs only "hc_exit",
		/// and a repeat call with the same page logs nothing.
		/// </summary>
		private void LogPlacements(int newPage) {
			if (currentPage != newPage) {
				if (currentPage == 0)
				{
					Toolbox.LogCustomPlacement("hc_exit");
				}

				currentPage = newPage;

				if (currentPage == 0)
				{
					Toolbox.LogCustomPlacement("hc_enter");
				}
			}
		}

		/// <summary>
		/// Shows the tag with the localized percent only while the deal is active; getDeal is
		/// called again for the text so the current deal value is used.
		/// </summary>
		private void UpdateSlotDealTag(Widget dealTag, Func<ShopDeal> getDeal) {
			var v = getDeal().IsActive();
			if (v) {
				dealTag["Discount"].Text = "[44]{0} % Off!".Localize(getDeal().PercentOff);
			}
			dealTag.Visible = v;
		}

		/// <summary>
		/// Clones a template and names it after the template with a two-digit running count. The
		/// third clone of "PackTemplate02" becomes "PackTemplate02_03".
		/// </summary>
		private Widget CloneTemplate(Widget template) {
			var clone = template.Clone<Widget>();
			if (!cloneIndexes.ContainsKey(template.Id)) {
				cloneIndexes[template.Id] = 0;
			}
			cloneIndexes[template.Id] = cloneIndexes[template.Id] + 1;
			clone.Id = string.Format("{0}_{1:00}", template.Id, cloneIndexes[template.Id]);
			return clone;
		}

		/// <summary>
		/// Builds one group row from groupTemplate and fills SmallPlace1..3 with slots starting at
		/// index. For example, index 3 with 5 slots fills SmallPlace1 and SmallPlace2 with slots 3
		/// and 4 and leaves the third entry null.
		/// </summary>
		private (Widget container, Widget slot1, Widget slot2, Widget slot3) SetupGroupSlot(
			List<Widget> templates,
			List<Slot> slots,
			SetupSlotDelegate setupSlot,
			Widget groupTemplate,
			int index) {
			var result = CloneTemplate(groupTemplate);
			var subslots = new Widget[3];
			for (int i = 0; i < 3; i++) {
				if (index < slots.Count) {
					var subslot = templates[i] != null && slots[index] != null ? setupSlot(templates[i], slots[index]) : null;
					if (subslot != null) {
						var subsl = result[string.Format("SmallPlace{0}", i + 1)];
						// The built slot is moved into the place node, and that node is returned
						// as the subslot.
						subsl.ReplaceContent(subslot);
						subslot = subsl;
					}
					subslots[i] = subslot;
					index++;
				}
			}
			return (result, subslots[0], subslots[1], subslots[2]);
		}

		/// <summary>
		/// Builds the starter pack row: badge animations, reward icons, price, a countdown to the
		/// offer end, and info and buy buttons. The row is wrapped in a big or medium container. It
		/// returns (container, inner place); the container is what goes into the list.
		/// </summary>
		private Tuple<Widget, Widget> SetupStarterPackSlot(Widget template, Slot slot, Widget slotTemplate) {
			// Works on a sorted copy, so the shared config list keeps its order.
			var cfg = new List<ChestBonusConfig>(slot.Config);
			cfg.Sort((a, b) => a.Type.CompareTo(b.Type));

			var productId = slot.ProductId;
			var slotWidget = CloneTemplate(template);

			var deal = slot.GetDeal();

			var buttonGroupSlot = slotWidget["BtnBuyGroup"];
			if (slot.Index == The.Config.ShopOneTimeOfferProductPack) {
				buttonGroupSlot.RunAnimation("OneTimeOffer");
			} else if (slot.Index == The.Config.ShopBestValueProductPack) {
				buttonGroupSlot.RunAnimation("BestValue");
			} else if (slot.Index == The.Config.ShopMostPopularProductPack) {
				buttonGroupSlot.RunAnimation("MostPopular");
			}
			// The StarterPack animation runs after any badge animation.
			buttonGroupSlot.RunAnimation("StarterPack");

			slotWidget.IsRunning = true;
			string productPrice = Purchases.GetPrice(productId);
			var infiniteLivesCfg = cfg.Where(config => config.Type == ChestBonusType.InfiniteLives).FirstOrDefault();

			var presentRewards = cfg.Where(config => config.Type != ChestBonusType.InfiniteLives && config.Type != ChestBonusType.Coins);
			if (infiniteLivesCfg == null) {
				slotWidget["CoinsAndInfiniteLives"].RunAnimation("WithoutInfiniteLives");
			}

			slotWidget["Boosts"].RunAnimation(presentRewards.Count().ToString());
			int boostNumber = 1;
			// More than three rewards other than coins and infinite lives switch both the row and
			// its container to the big layout.
			bool bigPackSlot = presentRewards.Count() > 3;
			slotWidget.RunAnimation(bigPackSlot ? "Big" : "Small");
			for (int i = 0; i < cfg.Count; ++i) {
				var config = cfg[i];
				var boosts = slotWidget[string.Format("Boost{0:00}", boostNumber)];
				var con = config.TryGenerateBonus(checkAvailable: false);
				// Coins go to the dedicated Coins widget only when they sort first; any other
				// Coins entry, like every other type besides InfiniteLives, fills the next BoostNN
				// widget.
				if (i == 0 && con.Type == ChestBonusType.Coins) {
					var coins = slotWidget["Coins"];
					coins.RunAnimation("Coins");
					coins.TryFind<SimpleText>("Value").Text = con.Amount.Localize("N0");
				} else if (con.Type == ChestBonusType.InfiniteLives) {
					var infiniteLives = slotWidget["InfiniteLives"];
					infiniteLives.RunAnimation("InfiniteLives");
					// Infinite lives amounts are in minutes and are shown as formatted time.
					infiniteLives.TryFind<SimpleText>("Value").Text = Toolbox.GetPrettyFormattedTime(TimeSpan.FromMinutes(con.Amount));
				} else {
					SetupTemplate(boosts, con.Type, con.Amount, true);
					boostNumber++;
				}
			}

			// An empty price means the store has no price for this product: the price label is
			// hidden and the buy button reports either no network or an unavailable store.
			if (productPrice.Equals("")) {
				slotWidget["Price"].Visible = false;
				slotWidget["BtnBuy"].Clicked = delegate {
					if (!this.exiting) {
						if (!Toolbox.IsNetworkAvailable()) {
							new NoInternetConnectionDialog();
							return;
						}
						new AlertDialog("[760]The store is currently unavailable. Please try again later.");
					}
				};
			} else {
				slotWidget["Price"].Text = Purchases.GetPrice(productId);
			}

			// The timer text shows the time left until the starter pack offer ends. It is
			// refreshed once now and then on every update of the dialog root.
			Action updateStarterPackTimout = () => {
				var diff = The.Progress.StarterPackOfferEndTime - TimeServer.GetTime();
				slotWidget["Timer"].Text = Toolbox.GetFormattedTime(diff, true);
			};
			updateStarterPackTimout();
			Root.Updating += delegate (float _) {
				updateStarterPackTimout();
			};

			// The card button opens the pack details; the buy button starts the purchase directly.
			// Both record the slot and template id that PurchaseHandler will read.
			slotWidget["Button"].Clicked = delegate {
				selectedSlot = slot;
				purchasedPackId = template.Id;
				ShowPackInfo(cfg, template.Id, slot);
			};
			slotWidget["BtnBuy"].Clicked = delegate {
				if (!exiting) {
					selectedSlot = slot;
					purchasedPackId = template.Id;
					Purchase(productId);
				}
			};

			Widget slotT = CloneTemplate(bigPackSlot ? bigSlotTemplate : mediumSlotTemplate);

			var slotWrapper = slotT["BigPlace"];
			slotWrapper.ReplaceContent(slotWidget);
			slotWidget = slotWrapper;

			return Tuple.Create(slotT, slotWidget);
		}

		/// <summary>
		/// Builds a product pack row the same way as the starter pack row. It also adds a red deal
		/// sticker that is refreshed on every root update, and it has no countdown.
		/// </summary>
		private Tuple<Widget, Widget> SetupProductPackSlot(Widget template, Slot slot, Widget slotTemplate) {
			var cfg = new List<ChestBonusConfig>(slot.Config);
			cfg.Sort((a, b) => a.Type.CompareTo(b.Type));

			var productId = slot.ProductId;
			var slotWidget = CloneTemplate(template);

			var presentRewards = cfg.Where(config => config.Type != ChestBonusType.InfiniteLives && config.Type != ChestBonusType.Coins);
			// Big layout when more than three non-coin, non-infinite-lives rewards are present;
			// for example, four boosters give "Big".
			bool bigPackSlot = presentRewards.Count() > 3;
			slotWidget.RunAnimation(bigPackSlot ? "Big" : "Small");

			var deal = slot.GetDeal();

			if (slot.Index == The.Config.ShopOneTimeOfferProductPack) {
				slotWidget["BtnBuyGroup"].RunAnimation("OneTimeOffer");
			} else if (slot.Index == The.Config.ShopBestValueProductPack) {
				slotWidget["BtnBuyGroup"].RunAnimation("BestValue");
			} else if (slot.Index == The.Config.ShopMostPopularProductPack) {
				slotWidget["BtnBuyGroup"].RunAnimation("MostPopular");
			}

			slotWidget.IsRunning = true;
			string productPrice = Purchases.GetPrice(productId);
			var coinsCfg = cfg.Find((ChestBonusConfig m) => (m.Type == ChestBonusType.Coins));
			var infiniteLivesCfg = cfg.Where(config => config.Type == ChestBonusType.InfiniteLives).FirstOrDefault();

			if (infiniteLivesCfg == null) {
				slotWidget["CoinsAndInfiniteLives"].RunAnimation("WithoutInfiniteLives");
			}

			slotWidget["Boosts"].RunAnimation(presentRewards.Count().ToString());
			int boostNumber = 1;
			for (int i = 0; i < cfg.Count; ++i) {
				var config = cfg[i];
				var boosts = slotWidget[string.Format("Boost{0:00}", boostNumber)];
				var con = config.TryGenerateBonus(checkAvailable: false);
				if (i == 0 && con.Type == ChestBonusType.Coins) {
					var coins = slotWidget["Coins"];
					coins.RunAnimation("Coins");
					coins.TryFind<SimpleText>("Value").Text = con.Amount.Localize("N0");
				} else if (con.Type == ChestBonusType.InfiniteLives) {
					var infiniteLives = slotWidget["InfiniteLives"];
					infiniteLives.RunAnimation("InfiniteLives");
					infiniteLives.TryFind<SimpleText>("Value").Text = Toolbox.GetPrettyFormattedTime(TimeSpan.FromMinutes(con.Amount));
				} else {
					SetupTemplate(boosts, con.Type, con.Amount, true);
					boostNumber++;
				}
			}

			if (productPrice.Equals("")) {
				slotWidget["Price"].Visible = false;
				slotWidget["BtnBuy"].Clicked = delegate {
					if (!this.exiting) {
						if (!Toolbox.IsNetworkAvailable()) {
							new NoInternetConnectionDialog();
							return;
						}
						new AlertDialog("[760]The store is currently unavailable. Please try again later.");
					}
				};
			} else {
				slotWidget["Price"].Text = Purchases.GetPrice(productId);
			}

			// Rechecks the deal every frame, so the sticker appears or disappears as a deal starts
			// or ends while the shop is open.
			Root.Updating += delegate (float _) {
				UpdateSlotDealTag(slotWidget["StickerRed"], new Func<ShopDeal>(slot.GetDeal));
			};
			var stickerRed = slotWidget["StickerRed"];
			UpdateSlotDealTag(stickerRed, new Func<ShopDeal>(slot.GetDeal));

			slotWidget["Button"].Clicked = delegate {
				selectedSlot = slot;
				purchasedPackId = template.Id;
				ShowPackInfo(cfg, template.Id, slot);
			};
			slotWidget["BtnBuy"].Clicked = delegate {
				if (!exiting) {
					selectedSlot = slot;
					purchasedPackId = template.Id;
					Purchase(productId);
				}
			};

			Widget slotContainer = CloneTemplate(bigPackSlot ? bigSlotTemplate : mediumSlotTemplate);

			var slotWrapper = slotContainer["BigPlace"];
			slotWrapper.ReplaceContent(slotWidget);
			slotWidget = slotWrapper;

			return Tuple.Create(slotContainer, slotWidget);
		}

		/// <summary>
		/// Signature shared by builders of a single subslot inside a group row.
		/// </summary>
		delegate Widget SetupSlotDelegate(Widget template, Slot slot);

		/// <summary>
		/// Builds one coin subslot: the price, the coin amount as the reward, and a buy button. A
		/// zero amount or an empty price hides the price and replaces buying with an error alert.
		/// </summary>
		private Widget SetupCoinsSlot(Widget template, Slot slot) {
			var coins = GetCoinPackAmount(slot.Index);
			Widget slotWidget = CloneTemplate(template);
			slotWidget.IsRunning = true;
			var productId = slot.ProductId;
			string productPrice = Purchases.GetPrice(productId);
			if (coins == 0 || productPrice.Equals("")) {
				slotWidget["Price"].Visible = false;
				slotWidget["BtnBuy"].Clicked = delegate {
					if (!this.exiting) {
						if (!Toolbox.IsNetworkAvailable()) {
							new NoInternetConnectionDialog();
							return;
						}
						new AlertDialog("[760]The store is currently unavailable. Please try again later.");
					}
				};
			} else {
				slotWidget["Price"].Text = Purchases.GetPrice(productId);
			}
			slotWidget["Reward01"].RunAnimation("Coins");
			slotWidget["Reward01/Value"].Text = coins.Localize("N0");

			slotWidget["BtnBuy"].Clicked = delegate {
				if (!exiting) {
					selectedSlot = slot;
					Purchase(productId);
				}
			};
			return slotWidget;
		}

		/// <summary>
		/// Fills a reward widget for a bonus type: it picks the icon animation and writes the
		/// amount into "Value" and "Value1" when present. For boosters, counterLabelStyle gives
		/// white counter text "3"; otherwise the label is blue and reads "x3".
		/// </summary>
		public static void SetupTemplate(Widget widget, ChestBonusType type, int amount, bool counterLabelStyle) {
			void SetText(string text) {
				var textWidget = widget.TryFind<Widget>("Value");
				if (textWidget != null)
					textWidget.Text = text;
				textWidget = widget.TryFind<Widget>("Value1");
				if (textWidget != null)
					textWidget.Text = text;
			}
			switch (type) {
				case ChestBonusType.Coins:
					widget.RunAnimation(type.ToString());
					SetText(amount.Localize("N0"));
					break;
				case ChestBonusType.Lives:
					// One life uses the SingleLife icon; any other amount uses Lives.
					widget.RunAnimation(amount == 1 ? "SingleLife" : "Lives");
					SetText(amount.Localize("N0"));
					break;
				case ChestBonusType.InfiniteLives:
					widget.RunAnimation(type.ToString());
					SetText(Toolbox.GetPrettyFormattedTime(TimeSpan.FromMinutes(amount)));
					break;
				default:
					widget["BoosterIcon"].RunAnimation(type.ToString());
					SetText((counterLabelStyle ? "" : "x") + amount.Localize("N0"));
					if (counterLabelStyle) {
						widget.RunAnimation("White", "LabelColors");
						widget.RunAnimation("Counter", "BoostLabelStyle");
					} else {
						widget.RunAnimation("Blue", "LabelColors");
						widget.RunAnimation("Label", "BoostLabelStyle");
					}
					break;
			}
		}

		/// <summary>
		/// Opens the pack details dialog. It gets this shop's Purchase method, so buying from the
		/// details dialog takes the same path as the buy button.
		/// </summary>
		private void ShowPackInfo(List<ChestBonusConfig> configs, string slotTemplateId, Slot slot) {
			new ShopPackInfo(configs, slot.ProductId, Purchase, slotTemplateId, slot.Index);
		}

		/// <summary>
		/// Indexes past the configured amounts give 0. For example, pack 9 with six amounts returns
		/// 0.
		/// </summary>
		public static int GetCoinPackAmount(int pack) {
			var amounts = The.Config.ShopCoinPackAmounts;
			return pack < amounts.Length ? amounts[pack] : 0;
		}

		/// <summary>
		/// Maps coin pack indexes 0 to 5 to their config deals; any other index throws.
		/// </summary>
		public static ShopDeal GetCoinPackDeal(int pack) {
			switch (pack)
			{
				case 0: return The.Config.CoinPackDeal1;
				case 1: return The.Config.CoinPackDeal2;
				case 2: return The.Config.CoinPackDeal3;
				case 3: return The.Config.CoinPackDeal4;
				case 4: return The.Config.CoinPackDeal5;
				case 5: return The.Config.CoinPackDeal6;
				default: throw new Lime.Exception("Invalid coin pack id: " + pack);
			}
		}

		/// <summary>
		/// Maps product pack indexes 0 to 6 to their config deals; any other index throws.
		/// </summary>
		public static ShopDeal GetProductPackDeal(int pack) {
			switch (pack)
			{
				case 0: return The.Config.ProductPackDeal1;
				case 1: return The.Config.ProductPackDeal2;
				case 2: return The.Config.ProductPackDeal3;
				case 3: return The.Config.ProductPackDeal4;
				case 4: return The.Config.ProductPackDeal5;
				case 5: return The.Config.ProductPackDeal6;
				case 6: return The.Config.ProductPackDeal7;
				default: throw new Lime.Exception("Invalid coin pack id: " + pack);
			}
		}

		public override void FillDebugMenuItems(RainbowDash.Menu menu) {
			base.FillDebugMenuItems(menu);
			menu.Section("Main").Item("Reset permanent purchases", () => The.Progress.PermanentPurchases.Clear());
		}

		/// <summary>
		/// Removes the purchase handler before the base close, so a later store result no longer
		/// rebuilds this dialog, and then asks the social manager to sync.
		/// </summary>
		public override void Close()
		{
			SendKontangentEventForCSIAP();
			BFGPurchaseManager.ProductPurchased -= PurchaseHandler;
			base.Close();
			The.SocialManager.TrySync();
		}

		/// <summary>
		/// Starts a store purchase and records the product id as pending until PurchaseHandler sees
		/// its result.
		/// </summary>
		private void Purchase(string productId)
		{
			BFGPurchaseManager.Purchase(productId);
			pendingPurchases.Add(productId);
		}

		private List<string> pendingPurchases = new List<string>();

		/// <summary>
		/// Handles every store purchase result. It drops the first pending entry with this id. On
		/// success with a selected slot, it flags a purchase, may schedule an automatic exit and
		/// shows the purchase result. On every result it clears the selection and rebuilds the
		/// scheme and rows, so newly bought or newly priced offers show up.
		/// </summary>
		private void PurchaseHandler(bool success, string id, string transactionId)
		{
			int index = pendingPurchases.IndexOf(id);
			if (index >= 0)
			{
				pendingPurchases.RemoveAt(index);
			}

			if (success && selectedSlot != null)
			{
				SendKontangentEventForCSIAP();
				switch (selectedSlot.Kind)
				{
					case SlotKind.StarterPack:
					case SlotKind.ProductPack:
					case SlotKind.CoinPack:
						coinsPurchased = true;
						// When the shop was opened for a missing amount and gold now covers it,
						// the dialog closes itself; setting exiting also blocks further buy clicks
						// and a manual close.
						if (!exiting && needCoinsAmount > 0 && The.Progress.Gold >= needCoinsAmount)
						{
							if (!exiting)
							{
								Root.Tasks.Add(ExitAutomatically());
							}
							exiting = true;
						}
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
				// Coins come from the slot as well, so coin packs, whose Config is null, still
				// carry their amount.
				new ShopPackBuy(ChestBonusConfig.ConvertPurchases(selectedSlot.Config, selectedSlot.Coins, true), purchasedPackId);
			}

			selectedSlot = null;
			DistributeSlotsByType(SetupSlotsScheme(needCoinsAmount));
			InitSlots();
		}

		private void SendKontangentEventForCSIAP() {
			if (sentKontagentEvent || !contextSensitiveIAP)
				return;
			sentKontagentEvent = true;
		}

		/// <summary>
		/// Automatic exit waits until no other dialog is on top of the shop, for example the
		/// purchase result dialog.
		/// </summary>
		private bool CanExitAutomatically()
		{
			return IsTopDialog();
		}

		/// <summary>
		/// Waits one second, then waits until the shop is the top dialog and it still is 0.3
		/// seconds later, repeating if another dialog appeared. It then logs, reports success
		/// through onExit with true and closes.
		/// </summary>
		private IEnumerator<object> ExitAutomatically()
		{
			yield return 1f;
			do
			{
				while (!CanExitAutomatically())
				{
					yield return null;
				}
				yield return 0.3f;
			}
			while (!CanExitAutomatically());
			LogPlacements(newPage: -1);
			onExit?.Invoke(this, true);
			Close();
		}

		/// <summary>
		/// Lists the offers to show, in this order: the starter pack if it can be offered, then
		/// every active and priced product pack, then every active and priced coin pack. It then
		/// drops too-small packs and, for underage players, products that are not allowed. Finally
		/// it sorts the longer groups by coin amount and tags slots that match the last purchase
		/// tier.
		/// </summary>
		private static List<Slot> SetupSlotsScheme(int needCoinsAmount) {
			var slotScheme = new List<Slot>();

			if (The.Progress.CanOfferStarterPackInShop()) {
				slotScheme.Add(new Slot(SlotKind.StarterPack));
			}

			for (int i = 0; i < ProductPackCount; i++) {
				if (The.Config.IsProductPackActive(i) && IsProductPackPriceReceived(i)) {
					slotScheme.Add(new Slot(SlotKind.ProductPack, i));
				}
			}

			for (int i = 0; i < CoinPackCount; i++) {
				if (The.Config.IsCoinPackActive(i) && IsCoinPackPriceReceived(i)) {
					slotScheme.Add(new Slot(SlotKind.CoinPack, i));
				}
			}

			// Removes packs that give coins but fewer than needed. With need 300, a 250-coin pack
			// is removed, a 500-coin pack stays, and a slot with 0 coins stays.
			if (needCoinsAmount > 0)
			{
				for (int i = slotScheme.Count - 1; i >= 0; i--)
				{
					Slot s = slotScheme[i];
					if ((s.Coins != 0) && (s.Coins < needCoinsAmount))
					{
						slotScheme.RemoveAt(i);
					}
				}
			}

			// Underage players only see products whose ids appear in the configured allow list.
			if (The.Progress.IsUnderage())
			{
				List<string> iaps = The.Config.UnderAgeGateAllowedIAP
					.Select((iap) => Purchases.IapKindForConfigToProductId(iap))
					.ToList<string>();
				for (int i = slotScheme.Count - 1; i >= 0; i--)
				{
					Slot s = slotScheme[i];
					if (!iaps.Contains(s.ProductId))
					{
						slotScheme.RemoveAt(i);
					}
				}
			}

			// Counts used as ranges: the starter pack and product packs first, then coin packs.
			int priceSlotCount = slotScheme.Count(s => (s.Kind == SlotKind.ProductPack) || (s.Kind == SlotKind.StarterPack));
			int cointSlotCount = slotScheme.Count(s => s.Kind == SlotKind.CoinPack);
			int lastPurchaseTier = The.Progress.LastPurchaseTier;

			Comparer<Slot> slotPriceComparer = Comparer<Slot>.Create((x, y) => x.Coins.CompareTo(y.Coins));

			// Sort(index, count) sorts priceSlotCount entries starting at index 1 by ascending
			// coins; it only runs when there are more than three.
			if (priceSlotCount > 3)
				slotScheme.Sort(1, priceSlotCount, slotPriceComparer);
			if (cointSlotCount > 3)
				slotScheme.Sort(priceSlotCount, cointSlotCount, slotPriceComparer);

			// The entry at index 1, and the entry right after the first priceSlotCount entries,
			// get the "last_purchased_tier" context when their tier equals the player's last
			// purchase tier.
			if (priceSlotCount > 2 && slotScheme[1].Tier == lastPurchaseTier)
				slotScheme[1].ContextName = "last_purchased_tier";
			if (cointSlotCount > 2 && slotScheme[priceSlotCount + 1].Tier == lastPurchaseTier)
				slotScheme[priceSlotCount + 1].ContextName = "last_purchased_tier";

			return slotScheme;
		}

		/// <summary>
		/// True when an underage player would see an empty shop for this price, so the caller can
		/// skip opening it.
		/// </summary>
		public static bool IsEmptyAndUnderage(int price)
		{
			return The.Progress.IsUnderage() && (SetupSlotsScheme(price).Count == 0);
		}

		/// <summary>
		/// Waits one frame, then scrolls again to the saved position.
		/// </summary>
		internal static IEnumerator<object> ScrollViewPositionRepairer(ScrollView scrollView, float position) {
			yield return null;
			scrollView.ScrollTo(position, false);
		}

		protected enum SlotKind
		{
			StarterPack,
			ProductPack,
			CoinPack
		}

		private enum SlotTemplate
		{
			StarterPack,
			Coins,
			Pack,
			BtnMore
		}

		/// <summary>
		/// Describes one offer by kind and index; price, contents, coins, tier and deal are all
		/// looked up from config and purchases on each access.
		/// </summary>
		protected class Slot
		{
			public readonly SlotKind Kind;
			public readonly int Index;
			public Widget Widget { get; set; }

			/// <summary>
			/// An index of -1 is the default for the starter pack, which has no index.
			/// </summary>
			public Slot(SlotKind kind, int index = -1)
			{
				Kind = kind;
				Index = index;
			}

			public string ContextName { get; set; } = "regular";

			/// <summary>
			/// Reward list for starter and product packs; coin packs return null because their
			/// content is only an amount.
			/// </summary>
			public List<ChestBonusConfig> Config
			{
				get
				{
					switch (Kind)
					{
						case SlotKind.StarterPack:
							return The.Config.StarterPackContents;
						case SlotKind.ProductPack:
							return The.Config.GetProductPackConfig(Index);
						case SlotKind.CoinPack:
							return (null);
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}

			public string ProductId
			{
				get
				{
					switch (Kind)
					{
						case SlotKind.StarterPack:
							return Purchases.StarterPackProductId;
						case SlotKind.ProductPack:
							return Purchases.ProductPackProductIds[Index];
						case SlotKind.CoinPack:
							return Purchases.CoinPacksProductIds[Index];
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}

			/// <summary>
			/// For packs this is the MinAmount of the first Coins entry, and First throws if the
			/// pack has no Coins entry; for coin packs it is the configured amount.
			/// </summary>
			public int Coins
			{
				get
				{
					switch (Kind)
					{
						case SlotKind.StarterPack:
						case SlotKind.ProductPack:
							return Config.First(c => c.Type == ChestBonusType.Coins).MinAmount;
						case SlotKind.CoinPack:
							return Shop.GetCoinPackAmount(Index);
						default:
							return 0;
					}
				}
			}

			/// <summary>
			/// Purchase tier of the slot's product id; used to mark the last purchased tier.
			/// </summary>
			public int Tier
			{
				get
				{
					switch (Kind)
					{
						case SlotKind.StarterPack:
						case SlotKind.ProductPack:
						case SlotKind.CoinPack:
							return Purchases.GetPurchaseTier(ProductId);
						default:
							return - 1;
					}
				}
			}

			/// <summary>
			/// Deal for the slot's kind and index; an index outside the configured deals throws.
			/// </summary>
			public ShopDeal GetDeal()
			{
				switch (Kind)
				{
					case SlotKind.StarterPack:
						return The.Config.StarterPackDeal;
					case SlotKind.ProductPack:
						return GetProductPackDeal(Index);
					case SlotKind.CoinPack:
						return GetCoinPackDeal(Index);
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}
	}
}
