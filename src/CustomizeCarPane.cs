/*
 * WillShow reads the player car's current colour, decal, decal colour and part group into four
 * indices, points the shared showcase at that car and loads the pickers and cyclers. Each change
 * handler then moves its index and previews the choice on the showcase. It applies the choice to
 * the player car when it is free or owned. The buy actions spend through TrySpending, then unlock
 * and apply. Changes that can move the tutorial call RefreshTutorial, and WillHide turns its
 * arrows off. Init must run before the cyclers report changes, and WillShow must run before any
 * handler, since every handler uses playerCar.
 */
using System;
using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// Customizes the current car in the showcase: its colour, decal, decal colour and, where the car
/// has them, its part group. Colours are free; a decal or part group not yet owned is previewed
/// on the showcase car and bought here. The player car keeps only what it owns.
/// </summary>
public class CustomizeCarPane : Pane
{
    /// <summary>
    /// Shown only while a current player car exists.
    /// </summary>
    public GameObject content;
    public ColorPicker colorPicker;
    public OptionCycler decalCycler;
    public ColorPicker decalColorPicker;
    public OptionCycler partGroupCycler;
    public TMProFontLabel decalPriceDisplay;
    public GameObject decalBuyButton;
    public TMProFontLabel partGroupPriceDisplay;
    public GameObject partGroupBuyButton;

    /// <summary>
    /// Read again from CarManager on every WillShow and used by every handler below.
    /// </summary>
    private PlayerCar playerCar;
    /// <summary>
    /// Indexes Car.colorIds; the car itself stores the colour id found at that position.
    /// </summary>
    private int colorIndex;
    private int decalIndex;
    /// <summary>
    /// Serves both as an index into CarManager.decalColors and as the decal colour id stored on the
    /// car, since ChangeDecalColor passes it to both.
    /// </summary>
    private int decalColorIndex;
    private int partGroupIndex;
    /// <summary>
    /// Cleared on each WillShow and set by either buy action. It is read on hide to report leaving
    /// without buying.
    /// </summary>
    private bool boughtAnything;

    /// <summary>
    /// The showcase is shared; this pane claims and releases it under its own name through
    /// SetActive.
    /// </summary>
    private CarShowcase Showcase
    {
        get { return MenuControl.instance.mainShowcase; }
    }

    private CarData Car
    {
        get { return playerCar.Data; }
    }

    public override void Init()
    {
        base.Init();
        decalCycler.SetChangeAction(DecalChanged);
        partGroupCycler.SetChangeAction(PartGroupChanged);
        colorPicker.Init();
        decalColorPicker.Init();
    }

    protected override void WillShow()
    {
        base.WillShow();

        boughtAnything = false;
        playerCar = CarManager.Instance.CurrentPlayerCar;
        content.SetActive(playerCar != null);
        if (playerCar == null)
        {
            return;
        }

        // A current colour missing from colorIds makes IndexOf return -1, which Max turns into 0,
        // so the first colour is shown as selected.
        colorIndex = Mathf.Max(Array.IndexOf(Car.colorIds, playerCar.currentColorId), 0);
        decalIndex = Mathf.Max(Array.FindIndex(Car.decals, d => d.decalId == playerCar.GetCurrentDecalId()), 0);
        decalColorIndex = playerCar.currentDecalColorId;
        partGroupIndex = Mathf.Max(Array.FindIndex(Car.partGroups, p => p.id == playerCar.GetCurrentPartGroupId()), 0);

        Showcase.SetForCustomize();
        Showcase.SetActive(name, true);
        Showcase.ShowCurrentPlayerCar();
        if (Car.HasPartGroups())
        {
            // Applied after ShowCurrentPlayerCar, so the shown car displays the part group the
            // player has equipped.
            Showcase.SetCurrentCarPartGroupId(playerCar.carId, playerCar.GetCurrentPartGroupId());
        }

        // Converted in colorIds order, so each picker entry lines up with colorIndex.
        colorPicker.LoadColors(Array.ConvertAll(Car.colorIds, id => CarManager.Instance.GetColor(id).bodyColor), colorIndex);
        decalColorPicker.LoadColors(CarManager.Instance.decalColors.ToArray(), decalColorIndex);
        // Car.decals must not be empty here, because RefreshDecal and RefreshTutorial index it
        // with decalIndex.
        RefreshDecal();
        RefreshPartGroup();
        RefreshTutorial();
    }

    protected override void WillHide()
    {
        base.WillHide();
        // Nothing is reported when the pane opened without a car.
        if (playerCar != null && !boughtAnything)
        {
            GameAnalytics.PlayerLeftCustomizationWithoutBuying();
        }
        // Sent on every hide, with or without a car.
        TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.CustomizeLeft);

        MenuTutorialItems tutorialItems = MenuTutorialItems.instance;
        tutorialItems.customizeColor.SetActive(false);
        tutorialItems.customizeDecal.SetActive(false);
        tutorialItems.customizeBuy.SetActive(false);
        tutorialItems.customizeLeave.SetActive(false);
    }

    protected override void HideFinished()
    {
        base.HideFinished();
        // The showcase is released when the hide has finished, not when it starts.
        Showcase.SetActive(name, false);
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
        // The range given to Helper.ClampRepeat is 0 to Length-1, the valid indices of colorIds.
        colorIndex = Helper.ClampRepeat(colorIndex + change, 0, Car.colorIds.Length - 1);
        // Colours cost nothing, so the player car takes the new one at once, unlike decals and
        // part groups.
        playerCar.SetColorId(Car.colorIds[colorIndex]);
        Showcase.SetCurrentCarColorIndex(colorIndex);
        // Scrolls the picker to the chosen entry and marks it current, keeping the picker in step
        // with the index.
        Focus(colorPicker, colorIndex);
        CarManager.Instance.MarkPlayerCarCustomized();
        // Only body colour changes count for the tutorial; decal colour changes do not.
        TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.CustomizeColorChanged);
        RefreshTutorial();
    }

    private void PreviousDecalColorAction()
    {
        ChangeDecalColor(-1);
    }

    private void NextDecalColorAction()
    {
        ChangeDecalColor(1);
    }

    private void ChangeDecalColor(int change)
    {
        decalColorIndex = Helper.ClampRepeat(decalColorIndex + change, 0, CarManager.Instance.decalColors.Count - 1);
        playerCar.SetDecalColorId(decalColorIndex);
        Showcase.SetCurrentCarDecalColorId(decalColorIndex);
        Focus(decalColorPicker, decalColorIndex);
        CarManager.Instance.MarkPlayerCarCustomized();
    }

    /// <summary>
    /// The showcase shows every decal; the player car takes it only when it is owned.
    /// </summary>
    private void DecalChanged(int change)
    {
        decalIndex = Helper.ClampRepeat(decalIndex + change, 0, Car.decals.Length - 1);
        string decalId = Car.decals[decalIndex].decalId;
        // The showcase previews any decal, owned or not.
        Showcase.SetCurrentCarDecal(decalId);
        // An unowned decal leaves the player car's decal as it was until BuyDecalAction buys it.
        if (playerCar.IsDecalOwned(decalId))
        {
            playerCar.SetCurrentDecal(decalId);
            CarManager.Instance.MarkPlayerCarCustomized();
        }
        // Counts for the tutorial even when the decal is not owned.
        TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.CustomizeDecalChanged);
        RefreshDecal();
        RefreshTutorial();
    }

    private void PartGroupChanged(int change)
    {
        partGroupIndex = Helper.ClampRepeat(partGroupIndex + change, 0, Car.partGroups.Length - 1);
        string partGroupId = Car.partGroups[partGroupIndex].id;
        // Previewed whether owned or not, as with decals; this change raises no tutorial event.
        Showcase.SetCurrentCarPartGroupId(playerCar.carId, partGroupId);
        if (playerCar.IsPartGroupOwned(partGroupId))
        {
            playerCar.SetCurrentPartGroup(partGroupId);
            CarManager.Instance.MarkPlayerCarCustomized();
        }
        RefreshPartGroup();
    }

    private void BuyDecalAction()
    {
        CarDecalData decal = Car.decals[decalIndex];
        // Buying an owned decal does nothing and spends nothing.
        if (playerCar.IsDecalOwned(decal.decalId))
        {
            return;
        }
        // On failure TrySpending has already shown the insufficient funds popup, and nothing is
        // unlocked.
        if (!TrySpending(decal.price))
        {
            return;
        }

        playerCar.UnlockDecal(decal.decalId);
        // Worn at once; the showcase already shows it from DecalChanged.
        playerCar.SetCurrentDecal(decal.decalId);
        boughtAnything = true;
        CarManager.Instance.MarkPlayerCarCustomized();
        // The last argument is true when the price includes any premium currency.
        GameAnalytics.ReportDecalBuy(playerCar.carId, decal.decalId, decal.price.PremiumCurrency > 0);
        TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.CustomizeDecalBought);
        RefreshDecal();
        RefreshTutorial();
    }

    private void BuyPartGroupAction()
    {
        CarPartGroupData partGroup = Car.partGroups[partGroupIndex];
        if (playerCar.IsPartGroupOwned(partGroup.id))
        {
            return;
        }
        if (!TrySpending(partGroup.price))
        {
            return;
        }

        playerCar.UnlockPartGroup(partGroup.id);
        playerCar.SetCurrentPartGroup(partGroup.id);
        boughtAnything = true;
        CarManager.Instance.MarkPlayerCarCustomized();
        RefreshPartGroup();
    }

    private static bool TrySpending(Price price)
    {
        if (PlayerData.TrySpendingResources(price))
        {
            return true;
        }
        // Names Cash when the player has less cash than the price asks and Premium otherwise. For
        // example, a price of 500 cash with 300 cash held gives Cash. A shortfall only in versus
        // currency is therefore shown as Premium.
        PopupManager.CreateInsufficientFundsPopup(PlayerData.Cash < price.Cash ? CurrencyType.Cash : CurrencyType.Premium);
        return false;
    }

    private void RefreshDecal()
    {
        CarDecalData decal = Car.decals[decalIndex];
        // The label arguments are the 1-based position and the count, so the third of five decals
        // gives 3 and 5. Both arrows are enabled only when there is more than one decal.
        decalCycler.Set(LocalizationManager.GetText("customize_decal", (decalIndex + 1).ToString(), Car.decals.Length.ToString()),
                        Car.decals.Length > 1, Car.decals.Length > 1);
        bool owned = playerCar.IsDecalOwned(decal.decalId);
        decalBuyButton.SetActive(!owned);
        decalPriceDisplay.gameObject.SetActive(!owned);
        // The price text is written even while it is hidden.
        decalPriceDisplay.SetLabelText(CurrencyText.Format(decal.price));
    }

    private void RefreshPartGroup()
    {
        bool hasPartGroups = Car.HasPartGroups();
        partGroupCycler.SetActive(hasPartGroups);
        // The buy button and price start hidden, so a car without part groups shows neither.
        partGroupBuyButton.SetActive(false);
        partGroupPriceDisplay.gameObject.SetActive(false);
        if (!hasPartGroups)
        {
            return;
        }

        CarPartGroupData partGroup = Car.partGroups[partGroupIndex];
        // Part groups show their display name rather than a position.
        partGroupCycler.Set(partGroup.displayName, Car.partGroups.Length > 1, Car.partGroups.Length > 1);
        bool owned = playerCar.IsPartGroupOwned(partGroup.id);
        partGroupBuyButton.SetActive(!owned);
        partGroupPriceDisplay.gameObject.SetActive(!owned);
        partGroupPriceDisplay.SetLabelText(CurrencyText.Format(partGroup.price));
    }

    private static void Focus(ColorPicker picker, int index)
    {
        // Both calls take the same index: one scrolls to the element and the other marks it
        // current.
        picker.scrollList.FocusElement(index);
        picker.scrollList.ForceCurrentElement(index, true);
    }

    /// <summary>
    /// The arrows lead through the customize tutorial: a colour, then a decal, then buying the
    /// decal or leaving.
    /// </summary>
    private void RefreshTutorial()
    {
        CustomizeTutorialStep step = TutorialManager.Instance.CustomizeStep;
        // The buy and leave arrows split on whether the decal now selected is owned, so at most
        // one of the four arrows is lit.
        bool decalOwned = playerCar.IsDecalOwned(Car.decals[decalIndex].decalId);
        MenuTutorialItems tutorialItems = MenuTutorialItems.instance;
        tutorialItems.customizeColor.SetActive(step == CustomizeTutorialStep.Started);
        tutorialItems.customizeDecal.SetActive(step == CustomizeTutorialStep.ChangedColor);
        tutorialItems.customizeBuy.SetActive(step == CustomizeTutorialStep.ChangedDecal && !decalOwned);
        tutorialItems.customizeLeave.SetActive(step == CustomizeTutorialStep.ChangedDecal && decalOwned);
    }
}
