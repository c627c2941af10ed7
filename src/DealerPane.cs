/*
 * WillShow picks the tier once per showing from the one-shot requests set by SetForSpecificTier
 * and EnteredFromMain, then loads that tier's cars. The cycler, colour and tier actions move
 * currentCarIndex and currentColorIndex and call ShowCurrentCar, which redraws the labels, the
 * showcase model and the tutorial arrows from that state. GetDiscount feeds both the shown price
 * and the amount BuyAction spends, so the two always agree. specialPromoCarId lives from WillShow
 * to WillHide, and the shared showcase is switched on under this pane's name when shown and off
 * once hiding finishes.
 */
using System;
using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// The car dealer: browses the buyable cars of a tier in the showcase, with their stats, colours,
/// delivery time and price, and buys the shown car. The tier's daily promo car is discounted, and
/// entering from the main menu may open on the special promo car, which pays a bonus when bought.
/// </summary>
public class DealerPane : Pane
{
    public OptionCycler carCycler;
    public TMLocalizedLabel tierDisplay;
    public StatDisplayGroup statDisplay;
    public ColorPicker colorPicker;
    public TMProFontLabel priceDisplay;
    public TMLocalizedLabel discountDisplay;
    public TMLocalizedLabel bonusDisplay;
    public TMLocalizedLabel deliveryDisplay;
    public GameObject buyButton;
    public GameObject ownedMark;
    public GameObject noCars;

    /// <summary>
    /// Set by SetForSpecificTier and consumed by the next WillShow, which clears it, so a request
    /// applies to one showing only.
    /// </summary>
    private int? forcedTier;
    /// <summary>
    /// One-shot like forcedTier: set by EnteredFromMain and reset in WillShow after being read.
    /// </summary>
    private bool enteredFromMain;
    private int currentTier = 1;
    /// <summary>
    /// An empty array rather than null, so the Length checks in ShowCurrentCar, ChangeColor and
    /// BuyAction hold before the first load.
    /// </summary>
    private CarData[] cars = new CarData[0];
    private int currentCarIndex;
    /// <summary>
    /// Index into the current car's colorIds; ShowCurrentCar resets it to 0 for every car it draws.
    /// </summary>
    private int currentColorIndex;
    /// <summary>
    /// Non-null only while this showing opened on the special promo car; GetDiscount and the bonus
    /// label compare car ids against it.
    /// </summary>
    private string specialPromoCarId;

    private CarShowcase Showcase
    {
        get { return MenuControl.instance.mainShowcase; }
    }

    public override void Init()
    {
        base.Init();
        // The cycler reports a step as the change argument, which ChangeCar adds to
        // currentCarIndex.
        carCycler.SetChangeAction(ChangeCar);
        colorPicker.Init();
    }

    /// <summary>
    /// Must be called before the pane shows, since only WillShow reads the flag.
    /// </summary>
    public void EnteredFromMain()
    {
        enteredFromMain = true;
    }

    public void SetForSpecificTier(int tier)
    {
        forcedTier = tier;
    }

    /// <summary>
    /// A requested tier wins; otherwise the dealer opens on the player's tier, or from the main
    /// menu on the special promo car when the player is due one.
    /// </summary>
    protected override void WillShow()
    {
        base.WillShow();

        PromotionManager promoManager = PromotionManager.Instance;
        int tier = RaceManager.Instance.ClampedUnlockedTier;
        specialPromoCarId = null;
        if (forcedTier.HasValue)
        {
            tier = forcedTier.Value;
        }
        else if (enteredFromMain && promoManager.IsEligibleForSpecialPromo())
        {
            specialPromoCarId = promoManager.GetCurrentSpecialPromoCar();
            promoManager.ShownSpecialPromoCar();
            tier = CarManager.Instance.GetCar(specialPromoCarId).tier;
        }
        // Both requests are cleared here, so a later Refresh or showing falls back to the player's
        // tier.
        forcedTier = null;
        enteredFromMain = false;

        Showcase.SetForDealer();
        Showcase.SetActive(name, true);

        LoadCarsForTier(tier);
        // FindIndex gives -1 when no car matches, for example when specialPromoCarId is null or
        // the tier is empty, and Max turns that into 0, the first car.
        currentCarIndex = Mathf.Max(Array.FindIndex(cars, c => c.id == specialPromoCarId), 0);
        ShowCurrentCar();
    }

    protected override void WillHide()
    {
        base.WillHide();

        // A special promo car left unbought is not offered again.
        PromotionManager promoManager = PromotionManager.Instance;
        if (specialPromoCarId != null && !CarManager.Instance.IsCarOwned(specialPromoCarId))
        {
            promoManager.SpecialCarIgnored(CarManager.Instance.GetCar(specialPromoCarId));
        }
        // Cleared on every hide, whether or not a special car was shown.
        promoManager.IsViewingSpecialPromo = false;
        specialPromoCarId = null;
        // With shown false, buying is false, so both tutorial arrows are switched off.
        RefreshTutorial(false);
    }

    protected override void HideFinished()
    {
        base.HideFinished();
        Showcase.SetActive(name, false);
    }

    public override void Refresh()
    {
        base.Refresh();
        ShowCurrentCar();
    }

    private void LoadCarsForTier(int tier)
    {
        currentTier = tier;
        cars = CarManager.Instance.GetCarsByTier(tier.ToString(), false);
        // Tier changes start at the first car; WillShow overrides this with the promo car's index.
        currentCarIndex = 0;
        tierDisplay.Refresh("dealer_tier", tier.ToString());
    }

    private void ChangeCar(int change)
    {
        // On an empty tier the result is never used to index cars, because ShowCurrentCar checks
        // for an empty list first.
        currentCarIndex = Helper.ClampRepeat(currentCarIndex + change, 0, cars.Length - 1);
        ShowCurrentCar();
    }

    private void ShowCurrentCar()
    {
        noCars.SetActive(cars.Length == 0);
        statDisplay.SetActive(cars.Length > 0);
        colorPicker.SetActive(cars.Length > 0);
        // An empty tier hides every car-specific element but still refreshes the tutorial, so the
        // switch arrow can point away from it.
        if (cars.Length == 0)
        {
            Showcase.ClearModel();
            carCycler.Set(string.Empty, false, false);
            buyButton.SetActive(false);
            ownedMark.SetActive(false);
            priceDisplay.gameObject.SetActive(false);
            discountDisplay.gameObject.SetActive(false);
            bonusDisplay.gameObject.SetActive(false);
            deliveryDisplay.gameObject.SetActive(false);
            RefreshTutorial(true);
            return;
        }

        CarData car = cars[currentCarIndex];
        // The two flags are true only when there is more than one car to cycle to.
        carCycler.Set(car.displayName, cars.Length > 1, cars.Length > 1);
        // Cars with a blueprint price get the special text colour, reused for the stat labels
        // further down.
        Color textColor = car.HasBlueprintPrice() ? MenuSprites.Instance.specialCarTextColor : MenuSprites.Instance.normalCarTextColor;
        carCycler.SetLabelColor(textColor);

        bool owned = CarManager.Instance.IsCarOwned(car.id);
        ownedMark.SetActive(owned);
        buyButton.SetActive(!owned);
        priceDisplay.gameObject.SetActive(!owned);
        priceDisplay.SetLabelText(CurrencyText.Format(GetPrice(car)));

        float discount = GetDiscount(car);
        // The label text is refreshed even while hidden; for example, a discount of 0.25 shows as
        // 25.
        discountDisplay.gameObject.SetActive(!owned && discount > 0f);
        discountDisplay.Refresh("dealer_discount", Mathf.RoundToInt(discount * 100f).ToString());
        bool special = car.id == specialPromoCarId;
        bonusDisplay.gameObject.SetActive(!owned && special);
        bonusDisplay.Refresh("dealer_special_bonus", PromotionManager.Instance.GetCurrentSpecialPromoBonus().ToString("n0", FormatHelper.numberFormatter));
        // For example, a deliveryTime of 3725 seconds reads 1:02:05 through FormatSeconds.
        deliveryDisplay.gameObject.SetActive(!owned && car.deliveryTime > 0);
        deliveryDisplay.Refresh("dealer_delivery", FormatHelper.FormatSeconds(car.deliveryTime));
        RefreshTutorial(true);

        // Any colour picked earlier is dropped here, so a Refresh, including the one after buying,
        // shows the first colour again.
        currentColorIndex = 0;
        Showcase.ShowCar(car.id, car.colorIds[currentColorIndex], car.GetDefaultDecalId());
        // The body colours keep the order of colorIds, so a picker index is also a colorIds index.
        colorPicker.LoadColors(Array.ConvertAll(car.colorIds, id => CarManager.Instance.GetColor(id).bodyColor), currentColorIndex);

        statDisplay.SetBoundsForTier(car.tier);
        statDisplay.Set(car.stats);
        // Rated with a freshly constructed UpgradeVals rather than any owned car's upgrades.
        statDisplay.SetRating(car.GetUpgradedRating(new UpgradeVals()));
        statDisplay.SetLabelColor(textColor);
    }

    private float GetDiscount(CarData car)
    {
        PromotionManager promoManager = PromotionManager.Instance;
        // The special promo discount is checked first, so it wins when a car is also the tier's
        // normal promo car.
        if (car.id == specialPromoCarId)
        {
            return promoManager.GetCurrentSpecialPromoDiscount();
        }
        if (car.id == promoManager.GetNormalPromoCar(car.tier))
        {
            // The normal discount depends on both the car's tier and the player's clamped unlocked
            // tier.
            return promoManager.GetNormalPromoDiscount(car.tier, RaceManager.Instance.ClampedUnlockedTier);
        }
        return 0f;
    }

    private Price GetPrice(CarData car)
    {
        // Each currency is scaled and rounded separately; for example, a discount of 0.25 turns a
        // cash price of 10000 into 7500 and a premium price of 333 into 250 (249.75 rounded).
        float factor = 1f - GetDiscount(car);
        return new Price
        {
            Cash = Mathf.RoundToInt(car.price.Cash * factor),
            PremiumCurrency = Mathf.RoundToInt(car.price.PremiumCurrency * factor),
            VersusCurrency = Mathf.RoundToInt(car.price.VersusCurrency * factor)
        };
    }

    /// <summary>
    /// While the tutorial asks for a car, the arrows point at buying the shown car when it is
    /// affordable and at the other cars when it is not.
    /// </summary>
    private void RefreshTutorial(bool shown)
    {
        MenuTutorialItems tutorialItems = MenuTutorialItems.instance;
        bool buying = shown && TutorialManager.Instance.ShouldBuyCar();
        // The short-circuit keeps cars[currentCarIndex] from being read when the tier is empty or
        // when no purchase is asked for.
        bool canBuy = buying && cars.Length > 0 && !CarManager.Instance.IsCarOwned(cars[currentCarIndex].id)
                      && PlayerData.CanSpendResources(GetPrice(cars[currentCarIndex]));
        // At most one arrow is on: buy when the shown car is unowned and affordable, otherwise
        // switch.
        tutorialItems.dealerBuy.SetActive(canBuy);
        tutorialItems.dealerCarSwitch.SetActive(buying && !canBuy);
    }

    private void PreviousTierAction()
    {
        // Tiers run from 1 to TierCount, and a press at either end does nothing.
        if (currentTier > 1)
        {
            LoadCarsForTier(currentTier - 1);
            ShowCurrentCar();
        }
    }

    private void NextTierAction()
    {
        // The upper bound is TierCount, not the player's unlocked tier, so locked tiers can be
        // browsed.
        if (currentTier < RaceManager.Instance.TierCount)
        {
            LoadCarsForTier(currentTier + 1);
            ShowCurrentCar();
        }
    }

    private void PreviousColorAction()
    {
        ChangeColor(-1);
    }

    private void NextColorAction()
    {
        ChangeColor(1);
    }

    private void ChangeColor(int change)
    {
        if (cars.Length == 0)
        {
            return;
        }
        CarData car = cars[currentCarIndex];
        // The index stays within the current car's colorIds.
        currentColorIndex = Helper.ClampRepeat(currentColorIndex + change, 0, car.colorIds.Length - 1);
        // The shown model is recoloured in place, and the picker is scrolled and forced to the
        // same index so the two agree.
        Showcase.SetCurrentCarColorIndex(currentColorIndex);
        colorPicker.scrollList.FocusElement(currentColorIndex);
        colorPicker.scrollList.ForceCurrentElement(currentColorIndex, true);
    }

    /// <summary>
    /// The car comes in the chosen colour; one with a delivery time arrives later, and the
    /// delivery window offers to skip the wait.
    /// </summary>
    private void BuyAction()
    {
        if (cars.Length == 0)
        {
            return;
        }
        CarData car = cars[currentCarIndex];
        Price price = GetPrice(car);
        if (!PlayerData.TrySpendingResources(price))
        {
            // Cash is checked first, then premium; when neither falls short, versus currency is
            // reported as missing. For example, a cash price of 5000 against 3000 held reports
            // Cash.
            CurrencyType missing = PlayerData.Cash < price.Cash ? CurrencyType.Cash
                : PlayerData.PremiumCurrency < price.PremiumCurrency ? CurrencyType.Premium : CurrencyType.Versus;
            PopupManager.CreateInsufficientFundsPopup(missing);
            return;
        }

        // These totals are recorded only after the spend has succeeded.
        ProfileData.AddCarCashSpent(price.Cash);
        ProfileData.AddCarPremiumSpent(price.PremiumCurrency);
        ProfileData.AddCarVersusSpent(price.VersusCurrency);
        AchievementManager.Instance.CarCashSpent(price.Cash);

        // A deliveryTime of zero or less means the car is handed over at once.
        bool delivered = car.deliveryTime <= 0;
        CarManager.Instance.BuyCar(car.id, delivered, car.colorIds[currentColorIndex]);
        Menu.PlayerInfo.InfoBar.instance.ResetCar();
        PlayerData.AddExp(car.xpForBuying);
        // Runs after AddExp, so the experience just granted is already counted.
        MenuControl.instance.AwardPendingLevels();
        TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.CarBought);

        if (!delivered)
        {
            DeliveryWindow deliveryWindow = MenuControl.instance.deliveryWindow;
            deliveryWindow.SetForCar(car);
            // The skip action captures this car, so it skips this car's delivery even if the
            // dealer has moved on to another car.
            deliveryWindow.SetDeliveryConfirmation(car.deliveryTime, car.deliverySkipCost, () => CarManager.Instance.SkipCarDelivery(car.id));
            deliveryWindow.Show();
        }

        // Redraws the car as owned, which hides the buy button and the price.
        ShowCurrentCar();
    }
}
