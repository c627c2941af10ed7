/*
 * Sells in-app products through Unity IAP and grants their in-game rewards when a purchase
 * completes. Init loads the persisted spend total and subscribes to the StoreListener events. It
 * then starts Unity IAP directly in the editor, or starts the store service, whose success
 * callback starts it on a device. A purchase goes from PurchaseItem to
 * controller.InitiatePurchase, and the listener's success event reaches AwardItem, which looks up
 * the IAPData and dispatches by shop item type. The isBeingRestored flag, set during
 * initialization and restores, suppresses analytics and spend tracking and, for starter packs,
 * currency and lootbox grants, while cars and fuel upgrades are still reapplied.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using UnityEngine.SceneManagement;
using System.Runtime.CompilerServices;
using UnityEngine.Store;

public class StoreManager : MonoSingleton<StoreManager> {

	/// <summary>
	/// Created with the manager; its events are connected in RegisterEvents before any Unity IAP
	/// call can raise them.
	/// </summary>
	private StoreListener listener = new StoreListener();
	/// <summary>
	/// InitStore replaces this instance with one whose callbacks are wired to this manager.
	/// </summary>
	private UnityChannelLoginHandler loginHandler = new UnityChannelLoginHandler();

	/// <summary>
	/// Set as soon as InitPurchases starts, before the controller exists, so PurchaseItem can run
	/// early; GetProduct then returns null and nothing is bought.
	/// </summary>
	private bool isReady;
	/// <summary>
	/// Changed only by the login callbacks; while false, PurchaseItem asks the store to log in
	/// before buying.
	/// </summary>
	private bool isLoggedIn;
	private bool failedInitialization;

	private const string TotalPurchasedPrefsKey = "iaptotal";

	/// <summary>
	/// Running sum of reference prices of counted purchases, persisted under
	/// TotalPurchasedPrefsKey; ReportIAPToAnalytics uses it to detect the first purchase.
	/// </summary>
	public static float totalPurchasedCost;

	/// <summary>
	/// Price returned by GetReferencePriceFor when the shop data has no entry for the item.
	/// </summary>
	private const decimal FallbackRefPrice = 3.5m;

	/// <summary>
	/// While true, awards still happen but analytics, purchase counters and the spend total are
	/// skipped.
	/// </summary>
	private bool isBeingRestored = false;

	private IStoreController controller;
	private IExtensionProvider extensionProvider;

	/// <summary>
	/// Starts with an empty handler so OnInitialized can invoke it without a null check.
	/// </summary>
	public static event Action Initd = () => { };
	public static event Action<string, int> ItemPurchasedEvent;

	private const string RefCurrencyCode = "USD";
	private const string ExtraRefillId = "refill";

	/// <summary>
	/// Load runs before any award can add to the total, and events are registered before
	/// UnityPurchasing.Initialize so its callbacks are not missed.
	/// </summary>
	protected override void Init() {
		base.Init();

		base.SetParent(PersistentAnchor.Get());

		Load();
		RegisterEvents();

		// in the editor there is no store login, so purchasing is initialized directly
		if (Application.isEditor) {
			InitPurchases();
		} else {
			InitStore();
		}
	}

	protected override void OnDestroyInternal() {
		base.OnDestroyInternal();
		DeregisterEvents();
	}

	private bool listeningToEvents = false;

	/// <summary>
	/// The guard keeps a second call from subscribing each handler twice, which would award every
	/// purchase twice.
	/// </summary>
	void RegisterEvents() {
		if (!listeningToEvents) {
			listener.InitSuccessEvent += OnInitialized;
			listener.InitFailureEvent += OnInitializeFailed;
			listener.PurchaseSuccessEvent += OnPurchaseSucceeded;
			listener.PurchaseFailureEvent += OnPurchaseFailed;
			listeningToEvents = true;
		}
	}

	void DeregisterEvents() {
		listener.InitSuccessEvent -= OnInitialized;
		listener.InitFailureEvent -= OnInitializeFailed;
		listener.PurchaseSuccessEvent -= OnPurchaseSucceeded;
		listener.PurchaseFailureEvent -= OnPurchaseFailed;
		listeningToEvents = false;
	}

	#region Init

	/// <summary>
	/// Both values are assigned together in OnInitialized, so this turns true only after Unity IAP
	/// has finished initializing.
	/// </summary>
	public bool IsInitialized() {
		return controller != null && extensionProvider != null;
	}

	/// <summary>
	/// Reads the app info from the AppStoreSettings resource and wires the handler; the failure
	/// action is empty, so a failed store start leaves purchasing uninitialized.
	/// </summary>
	private void InitStore() {
		AppInfo appInfo = Resources.Load<AppStoresSupport.AppStoreSettings>("AppStoreSettings").getAppInfo();
		loginHandler = new UnityChannelLoginHandler();
		loginHandler.initializeFailedAction = (string message) => {
		};
		loginHandler.initializeSucceededAction = InitPurchases;
		loginHandler.loginSucceededAction = LoginSuccess;
		loginHandler.loginFailedAction = LoginFailed;
		StoreService.Initialize(appInfo, loginHandler);
	}

	private void LoginSuccess(UserInfo user) {
		isLoggedIn = true;
		// PurchaseItem temporarily swaps in a callback that also retries the purchase, so this
		// puts the plain handler back.
		loginHandler.loginSucceededAction = LoginSuccess; // restore the default callback after login
	}

	private void LoginFailed(string message) {
		isLoggedIn = false;
	}

	/// <summary>
	/// Called after the store service is initialized (or directly in the editor).
	/// Initializes Unity IAP.
	/// </summary>
	private void InitPurchases() {
		// Also used by ReinitIfFailed, so every retry marks the manager ready and sets the restore
		// flag again.
		isReady = true;
		ProductCatalog catalog = ProductCatalog.LoadDefaultCatalog();
		ConfigurationBuilder cBuilder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		IAPConfigurationHelper.PopulateConfigurationBuilder(ref cBuilder, catalog);

		//purchases after restore will be given as normal (we don't want that)
		//so, marking the game as restoring purchases (delaying before finishing)
		isBeingRestored = true;
		UnityPurchasing.Initialize(listener, cBuilder);
	}

	//Called when Unity IAP is ready to make purchases.
	private void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
		this.controller = controller;
		extensionProvider = extensions;
		isReady = true;
		failedInitialization = false;
		Initd(); //notify handlers

		// Purchases the store delivers during startup arrive while the flag is still set, so they
		// are granted without being counted; MarkRestoreFinished clears it after the delayed
		// Invoke.
		this.Invoke(MarkRestoreFinished, 1);
	}

	private void MarkRestoreFinished() {
		isBeingRestored = false;
	}

	//Called when Unity IAP encounters an unrecoverable initialization error.
	//Causes include no internet connection present when attempting to initialize
	//and Unity IAP being unable to fetch the product catalog for some other reason.
	private void OnInitializeFailed(InitializationFailureReason error) {
		failedInitialization = true;
		// The flag is cleared so that purchases after a later ReinitIfFailed are not mistaken for
		// restores.
		isBeingRestored = false;
	}


	/// <summary>
	/// Does nothing unless the last Unity IAP initialization reported failure.
	/// </summary>
	public void ReinitIfFailed() {
		if (failedInitialization) {
			InitPurchases();
		}
	}

	/// <summary>
	/// When not logged in, the temporary callback marks the login, then calls this method again;
	/// with isLoggedIn now true the second call buys. The attempt is reported only on the logged-in
	/// path.
	/// </summary>
	public void PurchaseItem(string itemId) {
		if (isReady) {
			if (isLoggedIn) {
				PurchaseItem(GetProduct(itemId));
				ReportIAPAttemptToAnalytics(itemId);
			} else {
				// try login, if login fail, purchase will not be possible
				loginHandler.loginSucceededAction = (UserInfo info) => {
					LoginSuccess(info);
					PurchaseItem(itemId);
				}; // new callback that also initiates purchase procedure after successful login
				StoreService.Login(loginHandler);
			}
		}
	}

	/// <summary>
	/// An unknown id, a missing controller or an unavailable product ends here without any
	/// feedback.
	/// </summary>
	private void PurchaseItem(Product product) {
		if (product != null && product.availableToPurchase) {
			controller.InitiatePurchase(product);
		}
	}

	void OnPurchaseSucceeded(PurchaseEventArgs e) {
		AwardItem(e.purchasedProduct.definition.id, e.purchasedProduct.receipt);
	}

	void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
	}

	/// <summary>
	/// Grants an item with no receipt, which ReportIAPToAnalytics then passes on as null.
	/// </summary>
	void AwardItem(string itemID) {
		AwardItem(itemID, null);
	}

	/// <summary>
	/// Ids without IAPData are ignored entirely. The imminent report reads the balances before the
	/// grant, and the counter, analytics and spend total follow it. Every known id ends by marking
	/// the player premium and saving prefs, restored ones included.
	/// </summary>
	void AwardItem(string id, string receipt) {
		ShopData currentShopData = GameData.instance.shopData;
		IAPData iap = currentShopData.GetIAPData(id);
		if (iap == null) {
			return;
		}

		if (!isBeingRestored) {
			// Track imminent purchases before cash is awarded,  track cash amount
			ReportImminentIAPToAnalytics(id);
		}

		// A type not listed here grants nothing but is still counted, reported and saved below.
		switch (iap.type) {
			case ShopItemType.Currency:
				AwardNormalItem(iap, currentShopData);
				break;
			case ShopItemType.SpecialCurrency:
				AwardSpecialItem(iap, currentShopData);
				break;
			case ShopItemType.BossCar:
				AwardBossCar(iap, currentShopData);
				break;
			case ShopItemType.StarterPack:
				AwardStarterPack(iap, currentShopData);
				break;
			case ShopItemType.Fuel:
				AwardFuelItem(iap, currentShopData);
				break;
			case ShopItemType.OneTimeOffer:
				AwardOneTimeOffer(iap, currentShopData);
				break;
		}

		if (!isBeingRestored) {
			GameSessionInfo.iapsBought++;
			ReportIAPToAnalytics(id, iap.referencePrice, receipt);
			AddPurchaseCost(iap.referencePrice);
		}

		if (ItemPurchasedEvent != null) {
			// The second argument is always 0 here.
			ItemPurchasedEvent(id, 0);
		}

		PlayerData.SetPremium();
		DistributedPrefs.Save();
	}

	void AwardNormalItem(IAPData iap, ShopData shopData) {
		ShopData.Item shopItem = shopData.GetNormalItem(iap.id);
		if (shopItem == null) {
			return;
		}

		// The paid amount and the bonus amount are granted together as one reward.
		Reward reward = shopItem.amount + shopItem.freeAmount;

		PlayerData.AddReward(reward);
		if (CanShowPopup()) {
			PopupManager.CreateIAPSuccessPopup(reward);
		}

		// Any extra text containing "refill" also refills the fuel tank.
		if (!string.IsNullOrEmpty(shopItem.extra) && shopItem.extra.Contains(ExtraRefillId)) {
			PlayerData.RefillFuel();
		}

		if (!isBeingRestored) {
			ReportNormalPurchaseToAnalytics(shopItem.id);
		}
	}

	void AwardFuelItem(IAPData iap, ShopData shopData) {
		// Only these two ids are recognised; any other fuel id returns before analytics.
		switch (iap.id) {
			case "ext_fuel":
				PlayerData.SetTankExtended();
				if (CanShowPopup()) {
					PopupManager.CreateIAPTankSuccessPopup();
				}

				break;
			case "unlimited_fuel":
				PlayerData.SetUnlimitedFuel();
				break;
			default:
				return;
		}

		if (!isBeingRestored) {
			ReportNormalPurchaseToAnalytics(iap.id);
		}
	}

	void AwardSpecialItem(IAPData iap, ShopData shopData) {
		ShopSpecialItemData.Variant item = shopData.GetSpecialItem(iap.id);

		if (item == null) {
			return;
		}

		Reward reward = item.reward;

		PlayerData.AddReward(reward);
		if (CanShowPopup()) {
			PopupManager.CreateIAPSuccessPopup(reward);
		}

		if(!string.IsNullOrEmpty(item.extra) && item.extra.Contains(ExtraRefillId)) {
			PlayerData.RefillFuel();
		}

		if (!isBeingRestored) {
			ReportNormalPurchaseToAnalytics(iap.id);
		}
	}

	void AwardBossCar(IAPData iap, ShopData shopData) {
		var bossCar = shopData.GetBossCar(iap.id);

		if (bossCar == null) {
			return;
		}

		string carId = bossCar.carId;

		CarManager.Instance.BuyCar(carId, true);

		if (!isBeingRestored) {
			ReportNormalPurchaseToAnalytics(bossCar.id);
		}
	}

	void AwardStarterPack(IAPData iap, ShopData shopData) {
		var starterPack = shopData.GetStarterPack(iap.id);

		if (starterPack == null) {
			return;
		}

		if (starterPack.HasCar()) {
			CarManager.Instance.BuyCar(starterPack.carId, true);
		}
		if (starterPack.HasUnlimitedFuel()) {
			PlayerData.SetUnlimitedFuel();
		}
		// During a restore only the car and unlimited fuel are reapplied; cash, premium currency
		// and lootboxes are granted only for a new purchase.
		if (!isBeingRestored) {
			// Unity's bool conversion makes this false when the manager is missing or destroyed,
			// which selects the normal rewards.
			var isBetterOffer = PromotionManager.Instance && PromotionManager.Instance.IsPackBetterOfferActive;
			if (starterPack.HasCurrency1()) {
				var cash = starterPack.currency1.GetReward(isBetterOffer);
				PlayerData.AddReward(cash);
			}

			if (starterPack.HasCurrency2()) {
				var premium = starterPack.currency2.GetReward(isBetterOffer);
				PlayerData.AddReward(premium);
			}

			if (starterPack.HasLootbox()) {
				AwardLootbox(starterPack.lootboxId);
			}
		}

		if (!isBeingRestored) {
			AdditionalAnalyticsData.TotalStarterPacksPurchases++;

			ReportPackPurchaseToAnalytics(starterPack.id);
		}
	}


	void AwardOneTimeOffer(IAPData iap, ShopData shopData) {
		var offerData = shopData.oneTimeOffers.Find(o => o.id == iap.id);
		if (offerData == null) {
			return;
		}

		if (offerData.HasLootbox()) {
			AwardLootbox(offerData.lootboxId);
		}

		if (offerData.HasOtherReward()) {
			PlayerData.AddReward(offerData.otherReward);
		}

		// Runs for restores too, so an offer that was already bought stays finished.
		PromotionManager.Instance.MarkOfferFinished(iap.id);

		if (!isBeingRestored) {
			ReportPackPurchaseToAnalytics(iap.id);
		}
	}

	#region Award lootboxes

	/// <summary>
	/// Awards lootbox by id - saves to Lootbox manager in game data, so it can be used later.
	/// Opening will take player to lootbox opening screen immediately. It includes all actions needed to "open" a box.
	/// </summary>
	/// <param name="lootboxId">Lootbox identifier</param>
	void AwardLootbox(string lootboxId) {
		MonoSingleton<LootboxManager>.Instance.AwardLootboxAndPlayAnimation(lootboxId);
	}

	#endregion


	#endregion

	#region RealMoney Info

	/// <summary>
	/// Returns price for a product, like "xx.xx XXX"
	/// </summary>
	/// <param name="itemId">Item identifier</param>
	public string GetPriceStringFor(string itemId) {
		// Before initialization or for unknown products this gives the reference price with "USD",
		// e.g. "3.5 USD" for an id with no shop data.
		return GetPriceFor(itemId) + " " + GetCurrencyCodeFor(itemId);
	}

	/// <summary>
	/// Returns product price, like "2.99"
	/// </summary>
	/// <param name="itemId">Item identifier</param>
	public decimal GetPriceFor(string itemId) {
		// Prefers the store's localized price and falls back to the shop data reference price.
		var product = GetProduct(itemId);
		if (product != null) {
			return product.metadata.localizedPrice;
		} else {
			return GetReferencePriceFor(itemId);
		}
	}

	public decimal GetReferencePriceFor(string itemId) {
		var currentShopData = GameData.instance.shopData;
		var iap = currentShopData.GetIAPData(itemId);
		if (iap == null) {
			return FallbackRefPrice;
		}
		// The float reference price is cast to decimal.
		return (decimal)iap.referencePrice;
	}

	/// <summary>
	/// Returns price for a product, like "USD"
	/// </summary>
	/// <param name="itemId">Item identifier</param>
	public string GetCurrencyCodeFor(string itemId) {
		var product = GetProduct(itemId);
		if (product != null) {
			var code = product.metadata.isoCurrencyCode;
			// Chinese yuan is shown as "RMB" instead of its ISO code.
			if (code == "CNY") {
				code = "RMB";
			}
			return code;
		}
		return RefCurrencyCode;
	}

	/// <summary>
	/// Returns null before initialization and for ids the controller does not know.
	/// </summary>
	Product GetProduct(string id) {
		if (controller == null) {
			return null;
		}

		var product = controller.products.WithID(id);
		return product;
	}

	#endregion

	#region Analytics

	/// <summary>
	/// Each counted purchase saves the new total immediately, e.g. 0 plus 4.99 gives 4.99.
	/// </summary>
	static void AddPurchaseCost(float cost) {
		totalPurchasedCost += cost;
		Save();
	}
	#endregion

	/// <summary>
	/// Only macOS and iOS players ask Apple to restore; elsewhere the flag is cleared at once. On
	/// Apple the flag stays set until the restore callback, whatever its result, so restored items
	/// are granted uncounted.
	/// </summary>
	public void RestorePurchases() {
		if (!IsInitialized()) {
			return;
		}

		isBeingRestored = true;
		if(Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.IPhonePlayer) {
			var apple = extensionProvider.GetExtension<IAppleExtensions>();
			apple.RestoreTransactions((bool result) => {
				isBeingRestored = false;
			});
		} else {
			isBeingRestored = false;
		}
	}

	#region save load

	static void Save() {
		// Invariant culture keeps the decimal point stable so the value parses back under any
		// device locale.
		SaveManager.Instance.SetString(TotalPurchasedPrefsKey, totalPurchasedCost.ToString(CultureInfo.InvariantCulture));
	}

	public static void Load() {
		try {
			// A missing or unparsable saved value throws and resets the total to 0.
			totalPurchasedCost = float.Parse(SaveManager.Instance.GetString(TotalPurchasedPrefsKey), CultureInfo.InvariantCulture);
		} catch {
			totalPurchasedCost = 0f;
		}
	}
	#endregion

	#region Analytics

	void ReportImminentIAPToAnalytics(string itemId) {
		// Records the soft and hard currency balances as they were before this purchase's reward.
		Analytics.ReportFirebaseImportantEvent("purchase_currency", new Analytics.Parameter("purchase_currency_soft", PlayerData.Cash),
			new Analytics.Parameter("purchase_currency_hard", PlayerData.PremiumCurrency));
	}

	void ReportIAPToAnalytics(string itemId, float decimalPrice, string receipt) {
		// AwardItem adds the price only after this report, so a player's first purchase sees a
		// total of 0 here; after a 4.99 purchase later ones exceed 0.1.
		if (totalPurchasedCost <= 0.1f) {
			int raceProgress = 0;
			// Sums boss race progress over tiers 1 through the clamped unlocked tier, inclusive.
			for (int i = 1; i <= RaceManager.Instance.ClampedUnlockedTier; i++) {
				raceProgress += RaceManager.Instance.GetTierData(i).bossRaceGroup.CurrentTotalStep;
			}
			Analytics.ReportFirebaseImportantEvent(
				"first_purchase_id",
				new Analytics.Parameter("purchase_" + itemId, 1),
				new Analytics.Parameter("purchase_progress", raceProgress));
		}



		Analytics.ReportTransaction(itemId, (decimal)decimalPrice, receipt);

		var product = GetProduct(itemId);
		if (product != null) {
			// Reports the reference price with USD, not the localized store price.
			SocialMedia.instance.ReportPurchaseEvent(
				decimalPrice, RefCurrencyCode,
				new Dictionary<string, object>
				{
					{ "bundle_id", product.definition.storeSpecificId }
				});
		}
	}

	void ReportIAPAttemptToAnalytics(string itemId) {
		var product = GetProduct(itemId);
		if (product != null) {
			SocialMedia.instance.ReportEvent("shop_item_clicked", new Dictionary<string, object>
			{
				{ "bundle_id", product.definition.storeSpecificId }
			});
		}
	}

	/// <summary>
	/// Runs inside the award step, before iapsBought is incremented, so shop_purchase_amount does
	/// not yet include this purchase.
	/// </summary>
	static void ReportNormalPurchaseToAnalytics(string itemId) {
		string type = "shop_purchase_basic";

		var parameters = new Dictionary<string, object>
		{
			{ "purchase_id", itemId },
			{ "shop_purchase_amount", GameSessionInfo.iapsBought },
			{ "unlocked_tier", "T" + RaceManager.Instance.UnlockedTier },
			{ "have_endless", PlayerData.UnlimitedFuel },
			{ "burned_fuel", ProfileData.TotalUsedFuel },
			{ "current_car_id", CarManager.Instance.CurrentPlayerCarId },
			{ "last_boss", RaceManager.Instance.GetLastBossAnalyticsId() }
		};

		Analytics.ReportStoreEvent(type, parameters);

		type = "shop_purchase_ratio";
		parameters = new Dictionary<string, object>
		{
			{ "wins_session", GameSessionInfo.totalWinCount },
			{ "losses_session", GameSessionInfo.totalLoseCount },
			{ "winlose_session_balance", (GameSessionInfo.totalWinCount - GameSessionInfo.totalLoseCount) },
			{ "last_race_win", GameSessionInfo.IsLastRaceWon() },
		};

		Analytics.ReportStoreEvent(type, parameters);
	}

	/// <summary>
	/// Starter packs increment the pack counter before calling this, so the amount includes them;
	/// one-time offers do not increment it.
	/// </summary>
	static void ReportPackPurchaseToAnalytics(string packId) {
		string type = "pack_purchase_basic";

		var parameters = new Dictionary<string, object>
		{
			{ "pack_purchase_id", packId },
			{ "pack_purchase_amount", AdditionalAnalyticsData.TotalStarterPacksPurchases },
			{ "unlocked_tier", "T" + RaceManager.Instance.UnlockedTier },
			{ "have_endless", PlayerData.UnlimitedFuel },
			{ "burned_fuel", ProfileData.TotalUsedFuel },
			{ "last_boss", RaceManager.Instance.GetLastBossAnalyticsId() },
			{ "buy_from_bar", GameSessionInfo.manuallyEnteredIntoStarter }
		};

		Analytics.ReportStoreEvent(type, parameters);

		type = "pack_purchase_ratio";
		parameters = new Dictionary<string, object>
		{
			{ "wins_session", GameSessionInfo.totalWinCount },
			{ "losses_session", GameSessionInfo.totalLoseCount },
			{ "winlose_session_balance", (GameSessionInfo.totalWinCount - GameSessionInfo.totalLoseCount) },
			{ "last_race_win", GameSessionInfo.IsLastRaceWon() }
		};

		Analytics.ReportStoreEvent(type, parameters);
	}

	#endregion

	/// <summary>
	/// Success popups appear only when the active scene is named "Menu"; rewards are granted either
	/// way.
	/// </summary>
	static bool CanShowPopup() {
		return SceneManager.GetActiveScene().name == "Menu";
	}

	/// <summary>
	/// Forwards each store login and initialization callback to the matching delegate set by
	/// InitStore.
	/// </summary>
	private class UnityChannelLoginHandler : ILoginListener {
		internal Action initializeSucceededAction;
		internal Action<string> initializeFailedAction;
		internal Action<UserInfo> loginSucceededAction;
		internal Action<string> loginFailedAction;

		public void OnInitialized() {
			initializeSucceededAction();
		}

		public void OnInitializeFailed(string message) {
			initializeFailedAction(message);
		}

		public void OnLogin(UserInfo userInfo) {
			loginSucceededAction(userInfo);
		}

		public void OnLoginFailed(string message) {
			loginFailedAction(message);
		}
	}
}
