/*
 * Runs the shop menu pane, which switches among a main window and cash, premium, versus and
 * lootbox tab windows through ShowWindow, keeping only the latest one active. Init hands the
 * normal currency items to their pages once. Each showing subscribes to store, fuel and lootbox
 * events in WillShow and ShowFinished, and WillHide or WillChangeScene removes them. Other code
 * can ask for a tab with ForceWindow or ForceWindowLootbox: the tab opens at once if the shop is
 * the current pane, and otherwise it is stored for StartShow. Tab changes, purchases and leaving
 * the shop are reported to analytics through the enteredAnyTabs and currentPageHadPurchaseOnIt
 * flags.
 */
using UnityEngine;
using System.Collections.Generic;
using Menu.PlayerInfo;

public class ShopPane : Pane
{
    /// <summary>
    /// Analytics name for each window; GetPageType maps a window object to one of these and falls
    /// back to Main.
    /// </summary>
    public enum PageType
    {
        Main,
        Cash,
        Premium,
        Versus,
        Lootbox,
    }

    #region serialized fields
    [SerializeField]
    private GameObject mainWindow;
    [SerializeField]
    private GameObject cashWindow;
    [SerializeField]
    private GameObject premiumWindow;
    [SerializeField]
    private GameObject versusWindow;
    [SerializeField]
    private GameObject lootboxWindow;
    /// <summary>
    /// The window last passed to ShowWindow; it is null until the first call, so the first switch
    /// has nothing to deactivate.
    /// </summary>
    private GameObject currentWindow;
    /// <summary>
    /// A tab requested while the shop was not the current pane; StartShow uses it and clears it, so
    /// later showings open on the main window again.
    /// </summary>
    private GameObject forcedWindow;

    /// <summary>
    /// Page type of currentWindow, read by the next switch to decide whether to report leaving a
    /// page without buying.
    /// </summary>
    private PageType currentPageType = PageType.Main;

    [SerializeField]
    private ShopPage cashPage;
    [SerializeField]
    private ShopPage premiumPage;
    [SerializeField]
    private ShopPage versusPage;
    [SerializeField]
    private LootboxShopPage lootboxPage;

    [SerializeField]
    private GameObject unlimitedFuelButton;
    [SerializeField]
    private TextMesh unlimitedFuelPriceDisplay;

    [SerializeField]
    private GameObject lootboxOfferIndicator;

    [SerializeField]
    private SpriteRenderer lootboxButtonColorElement;

    [SerializeField]
    private TimerDisplay lootboxSpecialOfferTimer;

    [Header("Tapjoy")]
    [SerializeField]
    private GameObject freeGoldWindow;
    [SerializeField]
    private GameObject verticalSeparator_01;
    [SerializeField]
    private GameObject verticalSeparator_02;

    [Header("Versus killswitch spacing")]
    [SerializeField]
    private Transform[] nonVersusElements;
    [SerializeField]
    private Transform[] versusElements;
    [SerializeField]
    private float startY;
    [SerializeField]
    private float endY;
    [SerializeField]
    private float noVersusEndY;

    /// <summary>
    /// Set whenever a non-main window is shown; WillShow resets it and WillHide reads it to report
    /// leaving the shop without opening a tab.
    /// </summary>
    private bool enteredAnyTabs;
    /// <summary>
    /// Set by a lootbox purchase, or by a store purchase while a currency tab is open; ShowWindow
    /// reads it and then clears it on every switch.
    /// </summary>
    private bool currentPageHadPurchaseOnIt;
    #endregion

    #region init
    /// <summary>
    /// Hands each currency page its normal items and hides every window, so nothing shows until a
    /// ShowWindow call activates one.
    /// </summary>
    override public void Init()
    {
        base.Init();

        var data = GameData.instance.shopData;
        cashPage.InitItems(data.GetNormalItemsByType(CurrencyType.Cash));
        premiumPage.InitItems(data.GetNormalItemsByType(CurrencyType.Premium));
        versusPage.InitItems(data.GetNormalItemsByType(CurrencyType.Versus));
        mainWindow.SetActive(false);
        cashWindow.SetActive(false);
        premiumWindow.SetActive(false);
        versusWindow.SetActive(false);
        lootboxWindow.SetActive(false);
    }

    public void ForceWindowLootbox()
    {
        forcedWindow = lootboxWindow;
        if (MenuControl.instance.GetCurrentPaneType() == PaneType.Shop)
        {
            ShowWindow(forcedWindow);
            forcedWindow = null;
        }
    }

    /// <summary>
    /// Any currency other than Cash or Premium falls through to the versus window.
    /// </summary>
    public void ForceWindow(CurrencyType currencyType)
    {
        if (currencyType == CurrencyType.Cash)
        {
            forcedWindow = cashWindow;
        }
        else if (currencyType == CurrencyType.Premium)
        {
            forcedWindow = premiumWindow;
        }
        else
        {
            forcedWindow = versusWindow;
        }

        // When the shop is already on screen the window opens now; otherwise it stays in
        // forcedWindow until StartShow.
        if (MenuControl.instance.GetCurrentPaneType() == PaneType.Shop)
        {
            ShowWindow(forcedWindow);
            forcedWindow = null;
        }
    }
    #endregion

    #region show API
    override protected void StartShow()
    {
        // Unity's object truth test sends a null or destroyed forcedWindow to the main window
        // instead.
        ShowWindow(forcedWindow ? forcedWindow : mainWindow);
        forcedWindow = null;
    }

    override protected void ShowFinished()
    {
        base.ShowFinished();

        AdditionalAnalyticsData.TotalShopVisits++;
        SocialMedia.instance.ReportEvent("shop_entry", new Dictionary<string, object>
        {
            { "total_shop_entries", AdditionalAnalyticsData.TotalShopVisits },
        });

        // Paired with the removals in WillHide and WillChangeScene; while subscribed, the
        // indicator updates whenever a timed lootbox changes status.
        LootboxManager.TimeLootboxStatusChangedEvent += RefreshLootboxOfferIndicator;

        if (!TutorialManager.Instance.IsDone())
        {
            if(TutorialManager.Instance.Step == TutorialStep.BuyCar ||
                TutorialManager.Instance.Step == TutorialStep.BuyCarReceivedMoney ){
                Analytics.ReportFirebaseEvent("shop_enter_tutorial");
            }
        }
    }

    public override void Refresh()
    {
        base.Refresh();
        RefreshLootboxOfferIndicator();
        RefreshLootboxSpecialOffer();
    }

    private void RefreshLootboxOfferIndicator()
    {
        var manager = LootboxManager.Instance;
        lootboxOfferIndicator.SetActive(manager.AreLootboxesEnabled() && manager.AnyTimeLootboxClaimable());
    }

    private void RefreshLootboxSpecialOffer()
    {
        if (PromotionManager.Instance.IsSpecialLootboxOfferActive())
        {
            lootboxSpecialOfferTimer.SetActive(true);
            lootboxSpecialOfferTimer.Set(PromotionManager.Instance.GetActiveSpecialLootboxOffer().GetSecondsUntilEnd());
        }
        else
        {
            lootboxSpecialOfferTimer.SetActive(false);
        }
    }

    private void RefreshLootboxButton()
    {
        // A grayscale factor of 1 greys the lootbox button when lootboxes are disabled, and 0
        // shows it in colour.
        lootboxButtonColorElement.material.SetFloat("_GrayscaleFactor", LootboxManager.Instance.AreLootboxesEnabled() ? 0 : 1);
    }

    public void ItemClicked(ShopItem item)
    {
        // Purchases need a connection; offline, the no-network popup appears and no purchase
        // starts.
        if (Device.IsConnected()){
            StoreManager.Instance.PurchaseItem(item.itemId);
        }
        else{
            PopupManager.CreateNoNetPopup();
        }
    }

    private void ShowWindow(GameObject window)
    {
        // Any non-main window counts as entering a tab, including one opened through ForceWindow.
        if (window != mainWindow)
        {
            enteredAnyTabs = true;
            GameAnalytics.PlayerEnteredShopPage();
        }

        // Order matters here: the report uses the flag and page type of the page being left, so
        // both are read before the flag is cleared and currentPageType is updated. For example,
        // moving from Cash with no purchase to Premium reports Cash, then resets the flag and sets
        // the type to Premium.
        if (!currentPageHadPurchaseOnIt && currentPageType != PageType.Main)
        {
            GameAnalytics.PlayerLeftShopPageWithoutBuying(currentPageType);
        }
        currentPageHadPurchaseOnIt = false;

        if (currentWindow != null)
        {
            currentWindow.SetActive(false);
        }
        currentWindow = window;
        currentWindow.SetActive(true);

        currentPageType = GetPageType(currentWindow);
    }

    private PageType GetPageType(GameObject window)
    {
        // Compares object references; null or any unmatched window yields Main.
        PageType type;
        if (window == cashWindow)
        {
            type = PageType.Cash;
        }
        else if (window == premiumWindow)
        {
            type = PageType.Premium;
        }
        else if (window == versusWindow)
        {
            type = PageType.Versus;
        }
        else if (window == lootboxWindow)
        {
            type = PageType.Lootbox;
        }
        else
        {
            type = PageType.Main;
        }
        return type;
    }

    /// <summary>
    /// CanHide relies on this, so the pane allows hiding only from the main window.
    /// </summary>
    private bool IsInMain { get { return currentWindow == mainWindow; } }

    override protected void WillShow()
    {
        base.WillShow();
        InfoBar.instance.SetBackButtonActionName("escape_shop");
        PlayerData.UnlimitedFuelBoughtEvent += UnlimitedFuelPurchased;
        // Once unlimited fuel is owned, its button is hidden and no price lookup is needed.
        if (PlayerData.UnlimitedFuel)
        {
            unlimitedFuelButton.SetActive(false);
        }
        else
        {
            // If the store is not ready yet, StoreInitialized repeats the price refresh when it is
            // and then unsubscribes itself.
            if (!StoreManager.Instance.IsInitialized())
            {
                StoreManager.Initd += StoreInitialized;
            }
            RefreshIAPPrices();
        }
        StoreManager.ItemPurchasedEvent += IAPPurchased;

        HandleVersusKillswitch();
        InfoBar.instance.SetShopOfferIndicatorSuppressed(true);

        RefreshLootboxOfferIndicator();
        RefreshLootboxButton();
        RefreshLootboxSpecialOffer();
        lootboxPage.RefreshItems();

        // Reset for this showing; WillHide checks it.
        enteredAnyTabs = false;
    }

    private void HandleVersusKillswitch()
    {
        var showVersusTab = VersusManager.Instance.modeEnabled;

        // Non-versus rows come first in the list, so versus rows take the last slots when they are
        // shown.
        var adjustableTransforms = new List<Transform>(nonVersusElements);

        if (showVersusTab)
        {
            adjustableTransforms.AddRange(versusElements);
        }

        // Versus rows are hidden when the mode is off, and they are also left out of the spacing.
        foreach (var element in versusElements)
        {
            element.gameObject.SetActive(showVersusTab);
        }

        // Rows are spaced evenly from startY to the chosen end. For example, with startY 0, endY
        // -8 and three non-versus plus two versus rows, the step is -8 / 4 = -2, giving 0, -2, -4,
        // -6, -8. With versus off and noVersusEndY -6, the three remaining rows get 0, -3, -6.
        float endYForConfiguration = showVersusTab ? endY : noVersusEndY;
        var adjustment = endYForConfiguration - startY;

        for (int i = 0; i < adjustableTransforms.Count; ++i)
        {
            adjustableTransforms[i].SetLocalPositionY(startY + (adjustment / (adjustableTransforms.Count - 1)) * i);
        }
    }

    public void BuyLootbox(string id, bool isSpecialOffer)
    {
        var data = LootboxManager.Instance.GetLootboxData(id);
        // An unknown id gives null data, and the click then does nothing.
        if (data != null)
        {
            // Soft, premium and versus costs come from the lootbox data for the player's clamped
            // unlocked tier, and time lootboxes use the same tier for their wait.
            var tierToUse = RaceManager.Instance.ClampedUnlockedTier;
            var awarded = false;

            if (isSpecialOffer)
            {
                // The special offer charges its own hard price in premium currency, and it is
                // marked finished only after the spend succeeds.
                if (PromotionManager.Instance.IsSpecialLootboxOfferActive())
                {
                    var specialOffer = PromotionManager.Instance.GetActiveSpecialLootboxOffer();
                    var price = specialOffer.GetData().priceHard;
                    awarded = TrySpendCurrency(CurrencyType.Premium, price);

                    if (awarded)
                    {
                        PromotionManager.Instance.MarkSpecialLootboxOfferFinished();
                        lootboxPage.RefreshItems();
                        RefreshLootboxSpecialOffer();
                    }
                }
                else
                {
                    // being here might be inevitable so just refresh the items and move on
                    lootboxPage.RefreshItems();
                }
            }
            else
            {
                switch (data.reqCurrencyType)
                {
                    case LootboxPurchaseCurrency.CurrencySoft:
                        awarded = TrySpendCurrency(CurrencyType.Cash, data.GetCost(tierToUse));
                        break;

                    case LootboxPurchaseCurrency.CurrencyPremium:
                        awarded = TrySpendCurrency(CurrencyType.Premium, data.GetCost(tierToUse));
                        break;

                    case LootboxPurchaseCurrency.CurrencyVersus:
                        awarded = TrySpendCurrency(CurrencyType.Versus, data.GetCost(tierToUse));
                        break;

                    case LootboxPurchaseCurrency.Time:
                        // See if we are allowed to claim it
                        awarded = LootboxManager.Instance.GetSecondsUntilLootboxClaim(id, tierToUse) <= 0;

                        // If so, mark it as claimed in the system
                        if (awarded)
                        {
                            LootboxManager.Instance.MarkLootboxClaimed(id);
                        }
                        break;
                }
            }

            // Every successful path reaches this point: the lootbox is awarded with its animation,
            // the page is refreshed and the current page is flagged as having a purchase.
            if (awarded)
            {
                LootboxManager.Instance.AwardLootboxAndPlayAnimation(data);
                lootboxPage.RefreshItems();
                currentPageHadPurchaseOnIt = true;
                GameAnalytics.PlayerPurchasedShopLootbox();
            }
            else
            {
                // can't afford this lootbox or not eligible; ignore click
            }
        }
    }

    /// <summary>
    /// A failed spend shows an insufficient funds popup for that currency, so callers only need to
    /// check the result.
    /// </summary>
    private bool TrySpendCurrency(CurrencyType currencyType, int quantity)
    {
        if (PlayerData.TrySpendingCurrency(currencyType, quantity))
        {
            return true;
        }
        else
        {
            PopupManager.CreateInsufficientFundsPopup(currencyType);
            return false;
        }
    }

    private void IAPPurchased(string id, int dummy)
    {
        // Ids that are not found among the normal shop items are ignored, analytics included.
        var item = GameData.instance.shopData.GetNormalItem(id);
        if (item != null)
        {
            // Only currency tabs count a store purchase for the leave-without-buying report;
            // lootbox purchases set the flag in BuyLootbox instead.
            if (currentPageType != PageType.Main && currentPageType != PageType.Lootbox)
            {
                currentPageHadPurchaseOnIt = true;
            }

            GameAnalytics.PlayerPurchasedShopCurrency(item.type);
        }
    }

    override protected void WillHide()
    {
        base.WillHide();
        InfoBar.instance.SetBackButtonActionName("escape");
        // Removing a handler that was never added does nothing for a C# event, so these removals
        // match WillShow whether or not the store had to be waited on.
        PlayerData.UnlimitedFuelBoughtEvent -= UnlimitedFuelPurchased;
        StoreManager.Initd -= StoreInitialized;
        StoreManager.ItemPurchasedEvent -= IAPPurchased;
        LootboxManager.TimeLootboxStatusChangedEvent -= RefreshLootboxOfferIndicator;
        InfoBar.instance.SetShopOfferIndicatorSuppressed(false);
        PromotionManager.Instance.PruneEndedSpecialLootboxOffer();

        if (!enteredAnyTabs)
        {
            GameAnalytics.PlayerLeftShopWithoutEnteringTabs();
        }
    }

    override public void WillChangeScene()
    {
        base.WillChangeScene();
        // Same event removals as WillHide, so the pane's handlers are taken off these static
        // events when the scene changes.
        PlayerData.UnlimitedFuelBoughtEvent -= UnlimitedFuelPurchased;
        StoreManager.Initd -= StoreInitialized;
        StoreManager.ItemPurchasedEvent -= IAPPurchased;
        LootboxManager.TimeLootboxStatusChangedEvent -= RefreshLootboxOfferIndicator;
    }

    override public bool CanHide()
    {
        return IsInMain;
    }

    /// <summary>
    /// Switching to main makes CanHide true, and it also runs the leave-without-buying report for
    /// the tab being closed.
    /// </summary>
    override public void PrepareToHide()
    {
        ShowWindow(mainWindow);
    }

    private void UnlimitedFuelPurchased(){
        unlimitedFuelButton.SetActive(false);
    }
    #endregion

    #region points windows show action
    void ShowCashAction()
    {
        ShowWindow(cashWindow);
    }

    void ShowPremiumAction()
    {
        ShowWindow(premiumWindow);
    }

    void ShowVersusAction()
    {
        ShowWindow(versusWindow);
    }

    void ShowLootboxAction()
    {
        if (LootboxManager.Instance.AreLootboxesEnabled())
        {
            ShowWindow(lootboxWindow);
        }
        else
        {
            // do nothing; store punches up the lootbox button button to feel like you pressed it
        }
    }

    void FreeGoldAction()
    {
    }

    void UnlimitedFuelAction()
    {
        if (Device.IsConnected())
        {
            // Same connection check as ItemClicked, applied to the fixed unlimited fuel product
            // id.
            StoreManager.Instance.PurchaseItem("unlimited_fuel");
        }
        else
        {
            PopupManager.CreateNoNetPopup();
        }
    }
    #endregion

    #region Changes for Apple review red flag
    void InitForIos()
    {
        freeGoldWindow.SetActive(false);
        verticalSeparator_01.SetActive(false);
        verticalSeparator_02.SetActive(false);
        unlimitedFuelButton.transform.SetLocalPositionX(-8);
    }
    #endregion

    /// <summary>
    /// Called from WillShow and from StoreInitialized; real prices need an initialized store.
    /// </summary>
    private void RefreshIAPPrices()
    {
        unlimitedFuelPriceDisplay.text = StoreManager.Instance.GetPriceStringFor("unlimited_fuel");
        cashPage.RefreshIAPPrices();
        premiumPage.RefreshIAPPrices();
    }

    private void StoreInitialized()
    {
        RefreshIAPPrices();
        StoreManager.Initd -= StoreInitialized;
    }
}
