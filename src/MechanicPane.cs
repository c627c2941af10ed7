/*
 * Shows the mechanic shop in one of two modes, set through SetMode before showing. Race mode sells
 * mechanic race boosts for premium currency. Fuel mode offers a premium refill, store purchases
 * for a bigger or unlimited tank, and a free-fuel sub-view with social and video options. Refresh
 * redraws the current mode and, in Fuel mode, reschedules itself to tick the refill countdown.
 * Purchase results come back through PlayerData and StoreManager events subscribed in WillShow and
 * removed in WillHide or WillChangeScene, and buying a boost is two-step: TryBuyingMechanic
 * records the option and cost, then the popup's confirm runs BuyMechanic.
 */
using DG.Tweening;
using MIVEFEN.Localization;
using UnityEngine;
/// <summary>
/// Controls the Mechanic Shop Pane gui
/// </summary>
public class MechanicPane : Pane
{
    public enum Mode
    {
        Race,
        Fuel
    }

    public GameObject mainGroup;
    public GameObject mechActiveGroup;
    public GameObject mechInactiveGroup;
    public TextMesh racesLeftDisplay;
    public MechanicButton[] buttons;
    /// <summary>
    /// Set in Init, which Pane.WillShow runs before the first Refresh.
    /// </summary>
    private MechanicData mechanicData;

    public GameObject fuelGroup;
    public GameObject freeFuelGroup;

    public GameObject upgradeTankButton;
    public GameObject freeFuelButton;

    public FuelCountdownDisplay fuelCountdownDisplay;

    /// <summary>
    /// Defaults to Race and keeps its value until SetMode is called again.
    /// </summary>
    private MechanicPane.Mode currentMode;
    /// <summary>
    /// Option index and price remembered by TryBuyingMechanic for the confirm callback BuyMechanic;
    /// the price is 0 for the tutorial's free first boost.
    /// </summary>
    private int selectedMechanicOption;
    private int currentOptionCost;

    public TextMesh refillCostDisplay;

    public DisableableMenuButton fullRefillButton;

    public DisableableMenuButton unlimitedTankButton;

    public TextMesh tankUpgradePriceDisplay;
    public TextMesh unlimitedFuelPriceDisplay;

    public SpriteRenderer twitterFuelIcon;
    public SpriteRenderer followFuelIcon;

    /// <summary>
    /// True while the free-fuel sub-view is shown; FreeFuelAction sets it and PrepareToHide clears
    /// it.
    /// </summary>
    private bool isFreeFuelChosen = false;

    public void SetMode(MechanicPane.Mode mode)
    {
        currentMode = mode;
    }

    public override void Init()
    {
        base.Init();
        mechanicData = GameData.instance.mechanic;
    }

    protected override void WillShow()
    {
        base.WillShow();
        PlayerData.FuelTankExtendedEvent += UpgradeTankSuccess;
        PlayerData.UnlimitedFuelBoughtEvent += UnlimitedFuelBought;

        // Prices are filled in now either way; if the store is not ready yet, they are filled in
        // again when StoreInitialized runs.
        if (!StoreManager.Instance.IsInitialized())
            StoreManager.Initd += StoreInitialized;
        RefreshIAPPrices();
        Refresh();
    }

    protected override void WillHide()
    {
        base.WillHide();
        // Removes exactly the handlers WillShow added, so each show adds a single set.
        StoreManager.Initd -= StoreInitialized;
        PlayerData.FuelTankExtendedEvent -= UpgradeTankSuccess;
        PlayerData.UnlimitedFuelBoughtEvent -= UnlimitedFuelBought;
        MenuTutorialItems.instance.mechanicLeave.SetActive(false);
    }

    public override void WillChangeScene()
    {
        base.WillChangeScene();
        StoreManager.Initd -= StoreInitialized;
        PlayerData.FuelTankExtendedEvent -= UpgradeTankSuccess;
        PlayerData.UnlimitedFuelBoughtEvent -= UnlimitedFuelBought;
    }

    private void OnEnable()
    {
        // Active between enable and disable rather than between show and hide; each video reward
        // received in that time adds fuelPerVidAd fuel.
        AdManager.RewardedVideoReceivedRewardEvent += RewardedVideoClosed;
    }

    private void OnDisable()
    {
        AdManager.RewardedVideoReceivedRewardEvent -= RewardedVideoClosed;
    }

    private void RewardedVideoClosed()
    {
        PlayerData.AddFuel(GameData.instance.mechanic.fuelPerVidAd, false);
    }

    public override void Refresh()
    {
        if (currentMode == Mode.Race)
        {
            fuelGroup.SetActive(false);

            // Zero or fewer remaining boosted races means no mechanic is active, so the purchase
            // buttons show instead of the counter.
            bool noMech = ((int)PlayerData.MechanicRaces <= 0);

            mainGroup.SetActive(true);
            mechActiveGroup.SetActive(!noMech);
            mechInactiveGroup.SetActive(noMech);

            if (!noMech)
            {
                racesLeftDisplay.text = PlayerData.MechanicRaces.ToString();
            }
            else
            {
                MechanicHelpData[] boosts = GameData.instance.mechanic.boosts;
                // Button i shows boost i, so boosts must hold at least as many entries as buttons.
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttons[i].SetData(boosts[i]);
                }
                // During the mechanic tutorial the first button is shown as free, matching the
                // zero cost that TryBuyingMechanic applies.
                if (TutorialManager.Instance.MechanicStep == MechanicTutorialStep.Explained ||
                    TutorialManager.Instance.MechanicStep == MechanicTutorialStep.Started)
                {
                    buttons[0].SetFree(boosts[0]);
                    MenuTutorialItems.instance.mechanicBuy.SetActive(true);
                }
            }
        }
        else
        {
            #region Refresh Fuel Panel;
            if (isFreeFuelChosen)
            {
                // Each free-fuel icon stays fully opaque while its action is still available and
                // is dimmed to 0.15 alpha otherwise. The follow icon dims once the account is
                // followed; the tweet icon dims until more than 12 hours have passed since the
                // last tweet.
                if (!SocialMedia.instance.IsTwitterFollowed)
                {
                    followFuelIcon.color = Color.white;
                }
                else
                {
                    Color col = followFuelIcon.color;
                    col.a = 0.15f;
                    followFuelIcon.color = col;
                }

                fuelGroup.SetActive(false);
                freeFuelGroup.SetActive(true);

                if (SocialMedia.instance.GetHoursSinceLastTweet() > 12)
                {
                    twitterFuelIcon.color = Color.white;
                }
                else
                {
                    Color col = twitterFuelIcon.color;
                    col.a = 0.15f;
                    twitterFuelIcon.color = col;
                }
            }
            else
            {
                fuelGroup.SetActive(true);
                freeFuelGroup.SetActive(false);
            }

            mainGroup.SetActive(false);
            refillCostDisplay.text = GameData.instance.mechanic.fullRefillCost.ToString();
            fullRefillButton.SetEnabled(!PlayerData.IsFuelFull());
            unlimitedTankButton.SetEnabled(!PlayerData.UnlimitedFuel);
            upgradeTankButton.SetActive(!PlayerData.FuelTankExtension);

            // A full tank needs no countdown, so the pending timed refresh is cancelled.
            if (PlayerData.IsFuelFull())
            {
                fuelCountdownDisplay.SetActive(false);
                this.CancelInvoke(Refresh);
            }
            else
            {
                fuelCountdownDisplay.SetActive(FreeFuelTimer.Instance.NextRefillSeconds >= 0);
                fuelCountdownDisplay.Set(FreeFuelTimer.Instance.NextRefillSeconds, FreeFuelTimer.Instance.GetRefillTime());
                // Reruns Refresh one second after the next refill is due, so the display picks up
                // the new fuel; for example, 30 seconds left schedules it in 31. This repeats
                // until the tank is full.
                this.Reinvoke(Refresh, FreeFuelTimer.Instance.NextRefillSeconds + 1f);
            }
            MenuTutorialItems.instance.mechanicBuy.SetActive(false);
            #endregion
        }
    }
    #region Actions
    private void TryBuyingMechanic(int index)
    {
        selectedMechanicOption = index;
        MechanicHelpData data = mechanicData.boosts[index];
        currentOptionCost = data.premiumCost;
        // In Tutorial, free mechanic gets used for the first time.
        if (index == 0 && (TutorialManager.Instance.MechanicStep == MechanicTutorialStep.Explained ||
            TutorialManager.Instance.MechanicStep == MechanicTutorialStep.Started))
            currentOptionCost = 0;
        
        // Affordability is checked before the confirmation popup, but the spend happens in
        // BuyMechanic and is checked again there.
        if (PlayerData.CanSpendCurrency(CurrencyType.Premium, currentOptionCost))
        {
            PopupManager.CreateBuyMechanicPopup(currentOptionCost, data.raceCount, BuyMechanic);
            // One analytics event per option index; other indices report nothing.
            switch (index)
            {
                case 0:
                    Analytics.ReportFirebaseEvent("hard_power_bonus_2");
                    break;
                case 1:
                    Analytics.ReportFirebaseEvent("hard_power_bonus_5");
                    break;
                case 2:
                    Analytics.ReportFirebaseEvent("hard_power_bonus_15");
                    break;
            }
        }
        else
        {
            PopupManager.CreateInsufficientGoldPopup("popup_mech_not_enough");
        }
    }

    private void BuyMechanic()
    {
        MechanicHelpData data = mechanicData.boosts[selectedMechanicOption];
        if (PlayerData.TrySpendingCurrency(CurrencyType.Premium, currentOptionCost))
        {
            // Here the tutorial test accepts any step strictly between None and Done, relying on
            // the enum's ordering. Completing it hides the buy hint and shows the leave hint.
            if (selectedMechanicOption == 0 &&
                TutorialManager.Instance.MechanicStep < MechanicTutorialStep.Done &&
                TutorialManager.Instance.MechanicStep > MechanicTutorialStep.None)
            {
                TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.FreeMechanicUsed);
                MenuTutorialItems.instance.mechanicBuy.SetActive(false);
                MenuTutorialItems.instance.mechanicLeave.SetActive(true);
            }
            PlayerData.SetMechanicRaces(data.raceCount);
            Refresh();
        }
        else
        {
            PopupManager.CreateInsufficientGoldPopup("popup_mech_not_enough");
        }
    }

    /// <summary>
    /// Button handlers 1 to 3 map to boost indices 0 to 2.
    /// </summary>
    private void MechanicHelp1Action()
    {
        TryBuyingMechanic(0);
    }

    private void MechanicHelp2Action()
    {
        TryBuyingMechanic(1);
    }

    private void MechanicHelp3Action()
    {
        TryBuyingMechanic(2);
    }

    /// <summary>
    /// Handlers for the PlayerData events subscribed in WillShow; each redraws the pane and then
    /// leaves it.
    /// </summary>
    private void UpgradeTankSuccess()
    {
        Refresh();
        MenuControl.instance.GoBack();
    }

    private void UnlimitedFuelBought()
    {
        Refresh();
        MenuControl.instance.GoBack();
    }

    private void FullRefillAction()
    {
        // The refill happens only if the spend succeeds; on failure the fuel is untouched and an
        // insufficient-funds popup appears.
        if (PlayerData.TrySpendingCurrency(CurrencyType.Premium, mechanicData.fullRefillCost))
        {
            PlayerData.RefillFuel();
            Refresh();
            MenuControl.instance.GoBack();
            Analytics.ReportFirebaseEvent("refill_fuel");
        }
        else
        {
            PopupManager.CreateInsufficientFundsPopup(CurrencyType.Premium);
        }
    }

    private void UpgradeTankAction()
    {
        // The pane reacts to the outcome only through FuelTankExtendedEvent, subscribed in
        // WillShow.
        if (Device.IsConnected())
        {
            StoreManager.Instance.PurchaseItem("ext_fuel");
        }
        else
        {
            PopupManager.CreateNoNetPopup();
        }
    }

    private void UnlimitedTankAction()
    {
        if(Device.IsConnected())
        {
            StoreManager.Instance.PurchaseItem("unlimited_fuel");
        }
        else
        {
            PopupManager.CreateNoNetPopup();
        }
    }

    private void FreeFuelAction()
    {
        isFreeFuelChosen = true;
        Refresh();
    }

    private void WatchAction()
    {
        // The fuel itself arrives through RewardedVideoClosed.
        if(AdManager.Instance.IsVideoReady() && Connectivity.IsInternetConnected())
        {
            AdManager.Instance.TryShowVideo();
        }
        else
        {
            PopupManager.CreateNoVideoPopup();
        }
    }

    public override bool CanHide()
    {
        // Refuses to hide while the free-fuel sub-view is visible; PrepareToHide clears that
        // state, so a later check can pass.
        return !freeFuelGroup.activeSelf;
    }

    public override void PrepareToHide()
    {
        if (isFreeFuelChosen)
        {
            isFreeFuelChosen = false;
            Refresh();
        }
    }

    private void BackAction()
    {
        MenuControl.instance.GoBack();
    }

    public void FollowOnTwitter()
    {
        SocialMedia.instance.FollowOnTwitter();
        // Refreshes one second later so the icon reflects the new state.
        this.Reinvoke(Refresh, 1f);
    }

    public void Tweet()
    {
        SocialMedia.instance.TweetForFuel();
        this.Reinvoke(Refresh, 1f);
    }

    private void RefreshIAPPrices()
    {
        tankUpgradePriceDisplay.text = StoreManager.Instance.GetPriceStringFor("ext_fuel");
        unlimitedFuelPriceDisplay.text = StoreManager.Instance.GetPriceStringFor("unlimited_fuel");
    }

    private void StoreInitialized()
    {
        RefreshIAPPrices();
        // Unsubscribes itself, so prices are refreshed once per store initialisation.
        StoreManager.Initd -= StoreInitialized;
    }
    #endregion
}
