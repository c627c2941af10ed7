/*
 * Runs the garage upgrade screen for one player car: the player browses upgrade types and stages,
 * buys, fits, waits for or skips a delivery, and installs sub parts into an upgrade's sockets.
 * Nearly every change goes through SetUpgrade(type, stage), which records the current type, stage
 * and Upgrade and then redraws the model, the stat preview, the sockets, the price, delivery and
 * fit buttons, and the tutorial hints. RefreshStats reads the sub part selection fields
 * (selectedSubPartSocket, selectedSubPartId), so a highlighted part shows in the preview before it
 * is installed. Init must run before the pane animates, because the arrow and picture tweens
 * return to the resting values it records.
 */
using System;
using System.Linq;
using DG.Tweening;
using Game;
using Menu.PlayerInfo;
using MIVEFEN.Localization;
using UnityEngine;
using Object = UnityEngine.Object;

public class UpgradePane : Pane
{
    public StatDisplayGroup statDisplay;
    public TextMesh upgradeNameDisplay;
    public TMLocalizedLabel upgradeDescDisplay;
    public Renderer pic;
    public OptionCycler stageDisplay;
    public PriceButtonGroup priceButtonGroup;

    private PlayerCar playerCar;
    private CarData playerCarData;

    private UpgradeType currentUpgradeType;
    /// <summary>
    /// Order that the previous and next callbacks step through; if the current type is not in this
    /// array, IndexOf returns -1 and a step of +1 lands on index 0.
    /// </summary>
    public UpgradeType[] upgradeOrder = { UpgradeType.Tires, UpgradeType.Nitro, UpgradeType.Intake, UpgradeType.Engine, UpgradeType.Gearbox, UpgradeType.Turbo, UpgradeType.Body };
    /// <summary>
    /// Stage being viewed, not necessarily owned or fitted; 0 is the stock stage and SetUpgrade
    /// never offers a next stage beyond 5.
    /// </summary>
    private int currentUpgradeStage;
    private Upgrade currentUpgrade;

    public ToggleMenuButton fitButton;

    public DeliveryButtonGroup deliveryButtonGroup;

    /// <summary>
    /// Set by SetFor so the next WillShow keeps that explicit selection instead of reloading the
    /// car; WillShow clears it, so it lasts for one show only.
    /// </summary>
    private bool autoSetDisabled;

    public UpgradeButtonGroup buttonGroup;
    public GameObject deliveryPic;
    public GameObject noImportStamp;

    /// <summary>
    /// Ensures the wheelspin warning in CheckForBuyBlocks shows at most once per selection;
    /// SetUpgrade and the popup's "no" button clear it.
    /// </summary>
    private bool askedForWheelspin;

    private Vector3 initialPicScale;

    public Transform arrowLeft;
    public Transform arrowRight;
    private Vector3 initialLeftArrowPos;
    private Vector3 initialRightArrowPos;
    public AnimationCurve arrowCurve;

    private bool tutorialEnabled;

    public SpriteRenderer stageButtonUnderlay;

    private int playerUpgradeStage;
    /// <summary>
    /// When not empty, takes precedence over CarManager's current car id in LoadPlayerCar; WillHide
    /// clears it.
    /// </summary>
    private string forcedCarId;

    /// <summary>
    /// Stores the resting arrow positions and picture scale that ArrowsAnimation and
    /// RefreshAnimated use as their start and end points.
    /// </summary>
    public override void Init()
    {
        base.Init();
        priceButtonGroup.Init();
        stageDisplay.SetChangeAction(StageChanged);
        initialLeftArrowPos = arrowLeft.localPosition;
        initialRightArrowPos = arrowRight.localPosition;
        initialPicScale = pic.transform.localScale;

        // A picker left open from an earlier session is closed here so the pane starts without a
        // sub part overlay.
        if (subPartPicker.IsActive())
            subPartPicker.Close();
    }

    protected override void WillShow()
    {
        base.WillShow();

        // After SetFor the car and selection are already set, so reloading here would replace the
        // requested type and stage with the default.
        if (!autoSetDisabled)
        {
            LoadPlayerCar();
            SetUpgrade(currentUpgradeType);
        }
        autoSetDisabled = false;

        MenuAudio.instance.SwitchToGarage();
    }

    private void LoadPlayerCar()
    {
        string carId;

        if (!string.IsNullOrEmpty(forcedCarId))
            carId = forcedCarId;
        else
            carId = CarManager.Instance.CurrentPlayerCarId;

        LoadPlayerCar(carId);
    }

    /// <summary>
    /// Resets the tier bounds, the label colour and the selected type only when a different car
    /// object comes back; reopening for the same car keeps the type last viewed.
    /// </summary>
    private void LoadPlayerCar(string id)
    {
        PlayerCar car = CarManager.Instance.GetPlayerCar(id);

        if (playerCar != car)
        {
            playerCar = car;
            playerCarData = playerCar.Data;

            statDisplay.SetBoundsForTier(playerCarData.tier);
            statDisplay.SetLabelColor(playerCarData.HasBlueprintPrice() ? MenuSprites.Instance.specialCarTextColor : MenuSprites.Instance.normalCarTextColor);
            // WillShow then calls SetUpgrade(currentUpgradeType), which moves to the highest stage
            // available for the Engine upgrade.
            currentUpgradeType = UpgradeType.Engine;
        }
    }

    protected override void ShowFinished()
    {
        base.ShowFinished();
        RefreshTutorial();
    }

    protected override void WillHide()
    {
        base.WillHide();
        MenuAudio.instance.SwitchFromGarage();
        MenuTutorialItems.instance.upgradeLeave.SetActive(false);
        ClearForcedCar();
    }

    /// <summary>
    /// The pane refuses to hide while the replace prompt, the picker or the market window is open.
    /// PrepareToHide closes one of them per call, in that order, so several open overlays need
    /// several calls.
    /// </summary>
    public override bool CanHide()
    {
        return !subPartReplacePrompt.IsActive() && !subPartPicker.IsActive() && !MenuControl.instance.subPartMarketWindow.IsActive();
    }

    public override void PrepareToHide()
    {
        if (subPartReplacePrompt.IsActive())
            subPartReplacePrompt.Close();
        else if (subPartPicker.IsActive())
            subPartPicker.Close();
        else if (MenuControl.instance.subPartMarketWindow.IsActive())
            MenuControl.instance.subPartMarketWindow.Hide();
    }

    private void OnEnable()
    {
        subPartPicker.FocusChangedEvent += SubPartFocused;
    }

    private void OnDisable()
    {
        subPartPicker.FocusChangedEvent -= SubPartFocused;
    }

    /// <summary>
    /// Works only for car ids that reach LoadPlayerCar before WillHide clears the forced id again.
    /// </summary>
    public void SetForcedCar(string carId)
    {
        forcedCarId = carId;
    }

    public void ClearForcedCar()
    {
        forcedCarId = null;
    }

    /// <summary>
    /// Writes the id into CarManager and then reloads, but a forced car id still takes precedence
    /// in LoadPlayerCar.
    /// </summary>
    public void SetFor(string carId, UpgradeType upgradeType, int level)
    {
        CarManager.Instance.CurrentPlayerCarId = carId;
        LoadPlayerCar();
        SetUpgrade(upgradeType, level);
        autoSetDisabled = true;
    }

    /// <summary>
    /// Selects the highest stage the car can currently get for this type.
    /// </summary>
    public void SetUpgrade(UpgradeType upgradeType)
    {
        SetUpgrade(upgradeType, playerCar.GetMaxAvailableUpgradeStage(upgradeType));
    }

    /// <summary>
    /// Central redraw; Refresh, StageChanged, CycleUpgrade and the buy, fit and sub part paths all
    /// end here.
    /// </summary>
    private void SetUpgrade(UpgradeType upgradeType, int stage)
    {
        currentUpgradeType = upgradeType;
        currentUpgradeStage = stage;
        currentUpgrade = playerCarData.GetUpgrade(currentUpgradeType, currentUpgradeStage);

        // Drops any delayed Refresh left by an earlier delivery countdown, so only the countdown
        // for the current selection can fire.
        this.CancelInvoke(Refresh);

        ChangeMainPic(stage);

        RefreshStats();
        RefreshSubPartSockets();

        var stageName = currentUpgradeStage == 0 ? LocalizationManager.GetText("upgrade_stage_stock") : LocalizationManager.GetText("upgrade_stage", currentUpgradeStage.ToString());
        // Counts as delivering only when this stage is in transit and is also the highest stage
        // GetMaxOwnedStage reports with the true flag.
        var nextUpgradeStageDelivering = playerCar.IsUpgradeBeingDelivered(currentUpgradeType, currentUpgradeStage) && playerCar.GetMaxOwnedStage(currentUpgradeType, true) == currentUpgradeStage;
        // Example: stage 2 with stage 4 available and nothing in transit enables the next arrow;
        // stage 5, or a stage equal to the maximum available, disables it.
        var nextStageAvailable = currentUpgradeStage < 5 && currentUpgradeStage < playerCar.GetMaxAvailableUpgradeStage(currentUpgradeType) && !nextUpgradeStageDelivering;
        // The previous arrow needs an upgradable car and a stage above stock.
        stageDisplay.Set(stageName, playerCarData.upgradable && currentUpgradeStage > 0, nextStageAvailable);

        // The stage is owned (possibly still in transit), so fit or delivery controls appear;
        // otherwise the price buttons appear.
        if (playerCar.GetMaxOwnedStage(currentUpgradeType, true) >= currentUpgradeStage)
        {
            priceButtonGroup.SetActive(false);

            if (nextUpgradeStageDelivering)
            {
                int deliveryTime = playerCar.UpgradeDeliverySeconds(currentUpgradeType, currentUpgradeStage);

                deliveryButtonGroup.SetActive(true);
                deliveryButtonGroup.SetDelivery(currentUpgrade.deliverySkipCost, deliveryTime);

                // Schedules one redraw a second after the remaining delivery time, when the
                // delivery branch no longer applies.
                this.Reinvoke(Refresh, deliveryTime + 1);

                fitButton.Set(false, false);
            }
            else
            {
                deliveryButtonGroup.SetActive(false);
                // The second flag is true only when a different stage of this type is currently
                // fitted.
                fitButton.Set(true, playerCar.GetUsedUpgradeStage(currentUpgradeType) != currentUpgradeStage);
            }
        }
        else
        {
            fitButton.Set(false, false);
            deliveryButtonGroup.SetActive(false);

            priceButtonGroup.SetActive(true);
            // During the tutorial's free tires step an empty Price is shown instead of the
            // upgrade's real price.
            if (IsUpgradeFree())
                priceButtonGroup.SetPrice(new Price());
            else
                priceButtonGroup.SetPrice(currentUpgrade.price);
        }

        var hasDelivery = currentUpgrade.HasDelivery();
        deliveryPic.SetActive(hasDelivery);
        noImportStamp.SetActive(hasDelivery);

        upgradeNameDisplay.text = GetUpgradeName(currentUpgradeType);
        upgradeDescDisplay.Refresh(currentUpgrade.description);

        buttonGroup.SetUpgradeActive(currentUpgradeType);

        InfoBar.instance.ResetCar();

        // Every redraw allows the wheelspin warning to appear again for the new selection.
        ResetWheelspinAsking();

        RefreshTutorial();
    }

    /// <summary>
    /// Compares the fitted setup with a preview that has the viewed stage swapped in and any
    /// highlighted sub part applied. Example: engine stage 2 fitted and stage 4 viewed gives
    /// futureStages[Engine] = 4, and statDiffs holds the gain from 2 to 4.
    /// </summary>
    private void RefreshStats()
    {
        UpgradeVals currentStages = playerCar.GetUsedUpgrades();
        SubPartGroup currentSubParts = playerCar.GetUsedSubParts();

        int currentStage = playerCar.GetUsedUpgradeStage(currentUpgradeType);

        UpgradeVals futureStages = currentStages;
        // The preview edits the result of Clone() rather than the car's fitted sub part group.
        SubPartGroup futureSubParts = currentSubParts.Clone();

        if (currentStage != currentUpgradeStage)
            futureStages[currentUpgradeType] = currentUpgradeStage;

        if (!string.IsNullOrEmpty(selectedSubPartId))
        {
            // highlighted subparts are previewed
            var selectedPart = CarManager.Instance.GetSubPart(selectedSubPartId);
            futureSubParts.SetPartRarity(currentUpgradeType, selectedSubPartSocket, selectedPart.rarity);
        }

        StatGroup currentCombinedStats = playerCarData.GetUpgradedStats(currentStages, currentSubParts);
        int currentCombinedRating = playerCarData.GetUpgradedRating(currentStages, currentSubParts);

        StatGroup futureCombinedStats = playerCarData.GetUpgradedStats(futureStages, futureSubParts);
        int futureCombinedRating = playerCarData.GetUpgradedRating(futureStages, futureSubParts);

        // Differences are future minus current, so a stage lower than the fitted one gives
        // negative values.
        StatGroup statDiffs = futureCombinedStats - currentCombinedStats;

        statDisplay.Set(currentCombinedStats, statDiffs);
        statDisplay.SetRating(currentCombinedRating, futureCombinedRating);
    }

    /// <summary>
    /// Completes any running tweens on the picture so it snaps to its end scale, replaces the
    /// previous model, and caps the stage at the highest owned. Example: viewing stage 4 with only
    /// stage 2 owned shows the stage 2 model.
    /// </summary>
    private void ChangeMainPic(int stage)
    {
        DOTween.Complete(pic.transform, true);

        foreach (Transform child in pic.transform.GetComponentsInChildren<Transform>())
        {
            if (child != pic.transform)
                Destroy(child.gameObject);
        }

        GameObject upgradeGo = Instantiate(MenuSprites.GetUpgradeGameObject(currentUpgradeType,
            Mathf.Min(stage, playerCar.GetMaxOwnedStage(currentUpgradeType, true))));
        upgradeGo.transform.parent = pic.transform;
        upgradeGo.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// The delta comes from stageDisplay, whose arrows SetUpgrade enables only within the stage
    /// limits; no clamping is done here.
    /// </summary>
    public void StageChanged(int change)
    {
        SetUpgrade(currentUpgradeType, currentUpgradeStage + change);
    }

    /// <summary>
    /// Reports the tutorial event, moves through upgradeOrder by delta, brings the index back into
    /// 0..Length-1 through Helper.ClampRepeat, and opens the new type at its highest available
    /// stage.
    /// </summary>
    private void CycleUpgrade(int delta)
    {
        TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.UpgradeChanged);

        int upgradeTypeIndex = Array.IndexOf(upgradeOrder, currentUpgradeType);
        upgradeTypeIndex = Helper.ClampRepeat(upgradeTypeIndex + delta, 0, upgradeOrder.Length - 1);

        SetUpgrade(upgradeOrder[upgradeTypeIndex]);
    }

    private string GetUpgradeName(UpgradeType type)
    {
        // Types without a case fall back to the engine name key.
        string nameKey = "upgrade_name_engine";
        switch (type)
        {
            case UpgradeType.Engine:
                nameKey = "upgrade_name_engine";
                break;
            case UpgradeType.Turbo:
                nameKey = "upgrade_name_turbo";
                break;
            case UpgradeType.Intake:
                nameKey = "upgrade_name_intake";
                break;
            case UpgradeType.Nitro:
                nameKey = "upgrade_name_nitro";
                break;
            case UpgradeType.Body:
                nameKey = "upgrade_name_body";
                break;
            case UpgradeType.Tires:
                nameKey = "upgrade_name_tires";
                break;
            case UpgradeType.Gearbox:
                nameKey = "upgrade_name_gearbox";
                break;
        }

        return LocalizationManager.GetText(nameKey);
    }

    /// <summary>
    /// Redraws the same type and stage; also the target of the delayed delivery redraw.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        SetUpgrade(currentUpgradeType, currentUpgradeStage);
    }

    /// <summary>
    /// Plays the purchase or install effect. A copy of the old model grows to 1.4x over 1s while
    /// fading out in 0.5s and is then destroyed. Meanwhile the redrawn picture grows from 30% to
    /// its resting scale, fades in, and runs a _Progress sweep from -0.5 to 0.5 after a 0.8s delay.
    /// </summary>
    private void RefreshAnimated()
    {
        GameObject upgradeModel = null;

        foreach (Transform child in pic.transform.GetComponentsInChildren<Transform>())
        {
            if (child != pic.transform && child.GetComponent<Renderer>() != null)
                upgradeModel = child.gameObject;        
        }

        // The copy has to exist before SetUpgrade destroys the picture's children.
        GameObject picCopy = Instantiate(upgradeModel);

        // Redraws at the highest available stage, not the stage that was viewed.
        SetUpgrade(currentUpgradeType);

        Transform picCopyTrans = picCopy.transform;
        Transform picTrans = pic.transform;

        // Parented beside the picture at the same local position, so the next ChangeMainPic does
        // not destroy it.
        picCopyTrans.parent = picTrans.parent;
        picCopyTrans.localPosition = picTrans.localPosition;

        var picCopyRenderer = picCopy.GetComponent<Renderer>();

        picCopyTrans.DOScale(picCopyTrans.localScale * 1.4f, 1f);
        DOTween.To(x =>
        {
            picCopyRenderer.SetMaterialAlpha(x);
        }, 1, 0, 0.5f).OnComplete(() =>
        {
            // Unity's overloaded check skips the Destroy if the copy is already gone.
            if (picCopy)
                Destroy(picCopy);
        });

        picTrans.localScale = picTrans.localScale * 0.3f;
        picTrans.DOScale(initialPicScale, 1f);

        // Looks up the new model that SetUpgrade created, so the fade and sweep tweens act on it.
        foreach (Transform child in pic.transform.GetComponentsInChildren<Transform>())
        {
            if (child != pic.transform && child.GetComponent<Renderer>() != null)
                upgradeModel = child.gameObject;
        }

        DOTween.To(x =>
        {
            upgradeModel.GetComponent<Renderer>().SetMaterialAlpha(x);
        }, 0, 1, 0.5f);

        DOTween.To(x =>
        {
            upgradeModel.GetComponent<Renderer>().material.SetFloat("_Progress", x);
        }, -0.5f, 0.5f, 0.5f).SetDelay(0.8f);

        DOTween.To(ArrowsAnimation, 0, 1, 1f);
        ShineStageButton();
    }

    /// <summary>
    /// Chooses which tutorial hints to show for the current step. For the early steps it reports
    /// entry to the upgrade screen and redraws, so that the next step's hints apply. A step not
    /// handled here throws.
    /// </summary>
    private void RefreshTutorial()
    {
        switch (TutorialManager.Instance.UpgradeStep)
        {
            case UpgradeTutorialStep.NotStarted:
            case UpgradeTutorialStep.NotStartedCompat:
                TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.UpgradesEntered);
                Refresh();
                break;
            case UpgradeTutorialStep.Started:
                TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.UpgradesEntered);
                Refresh();
                break;
            case UpgradeTutorialStep.Explained:
                MenuTutorialItems.instance.upgradeChange.SetActive(true);
                break;
            case UpgradeTutorialStep.Changed:
                MenuTutorialItems.instance.upgradeChange.SetActive(false);
                // In the Changed step the buy hint shows when the viewed upgrade is free (tires),
                // otherwise the engine hint shows.
                MenuTutorialItems.instance.upgradeBuy.SetActive(IsUpgradeFree());
                MenuTutorialItems.instance.upgradeEngine.SetActive(!IsUpgradeFree());
                break;
            case UpgradeTutorialStep.Upgraded:
                MenuTutorialItems.instance.upgradeBuy.SetActive(false);
                MenuTutorialItems.instance.upgradeLeave.SetActive(true);
                MenuTutorialItems.instance.upgradeChange.SetActive(false);
                break;
            case UpgradeTutorialStep.Finished:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// progress goes from 0 to 1 and is reshaped by arrowCurve: the left arrow moves up to +50 on x
    /// and the right arrow up to -50 on x. The arrows return to their resting positions only if the
    /// curve is 0 at progress 1.
    /// </summary>
    private void ArrowsAnimation(float progress)
    {
        float curveVal = this.arrowCurve.Evaluate(progress);

        var leftArrowOff = initialLeftArrowPos;
        leftArrowOff.x += 50;
        arrowLeft.localPosition = Vector3.Lerp(initialLeftArrowPos, leftArrowOff, curveVal);

        var rightArrowOff = initialRightArrowPos;
        rightArrowOff.x -= 50;
        arrowRight.localPosition = Vector3.Lerp(initialRightArrowPos, rightArrowOff, curveVal);
    }

    /// <summary>
    /// Sweeps the stage button underlay's _Progress from 0 to 1 over 0.4s.
    /// </summary>
    private void ShineStageButton()
    {
        var underlayMat = stageButtonUnderlay.material;
        DOTween.To(x =>
        {
            underlayMat.SetFloat("_Progress", x);
        }, 0, 1, 0.4f);
    }

    /// <summary>
    /// May stop at the wheelspin warning, whose buy button calls this method again;
    /// askedForWheelspin is then set, so the second call goes on to the price check and the
    /// confirmation popup.
    /// </summary>
    private void BuyWithCurrency(CurrencyType currency)
    {
        if (CheckForBuyBlocks(() => BuyWithCurrency(currency)))
            return;

        // Free tutorial upgrades cost 0 in any currency.
        var price = IsUpgradeFree() ? 0 : currentUpgrade.price.GetCurrency(currency);

        if (PlayerData.CanSpendCurrency(currency, price))
        {
            PopupManager.CreateBuyUpgradePopup(currency, price,
                () => BuyWithCurrencyConfirmed(currency, price));
        }
        else
        {
            PopupManager.CreateInsufficientFundsPopup(currency);
        }
    }

    /// <summary>
    /// Spending is attempted again here, and a failure shows the insufficient funds popup instead
    /// of applying the purchase.
    /// </summary>
    private void BuyWithCurrencyConfirmed(CurrencyType currency, int price)
    {
        if (PlayerData.TrySpendingCurrency(currency, price))
        {
            // Upgrades that have a delivery still arrive at once when bought with premium
            // currency.
            bool deliver = currentUpgrade.HasDelivery() && currency != CurrencyType.Premium;
            // The start rating must be read before ownership changes, so the animation runs from
            // the old rating.
            int startRating = playerCar.GetRating();

            playerCar.SetOwnedUpgradeStage(currentUpgradeType, currentUpgradeStage, !deliver);
            int boughtUpgradeStage = currentUpgradeStage;
            // Kept before SetUpgrade in the delivery branch can change currentUpgradeStage.
            bool isFinalStage = currentUpgradeStage == 5;

            if (IsUpgradeFree())
                TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.UpgradeBought);

            PlayerData.AddExp(currentUpgrade.xp);

            if (deliver)
            {
                ShowDeliveryWindow();
                SetUpgrade(currentUpgradeType);
            }
            else
            {
                // At stage 5 no next stage exists, so no next-stage rating is passed.
                if (isFinalStage)
                    statDisplay.SetRatingAnimated(startRating, playerCar.GetRating());
                else
                    statDisplay.SetRatingAnimated(startRating, playerCar.GetRating(), playerCar.GetRating(currentUpgradeType, currentUpgradeStage + 1));
                RefreshAnimated();
            }

            // Runs after AddExp so any levels gained from this purchase are included.
            MenuControl.instance.AwardPendingLevels();

            MenuAudio.instance.PlayShopGratification();

            if (currency == CurrencyType.Cash)
            {
                ProfileData.AddUpgradeCashSpent(price);
                AchievementManager.Instance.UpgradeCashSpent(price);
            }
            else if (currency == CurrencyType.Premium)
            {
                ProfileData.AddUpgradePremiumSpent(price);
                Analytics.ReportFirebaseEvent("hard_upgrade");
            }

            CarManager.Instance.MarkPlayerCarUpgraded();

            GameAnalytics.ReportUpgradeBuy(playerCar.carId, currentUpgradeType, boughtUpgradeStage);
        }
        else
        {
            PopupManager.CreateInsufficientFundsPopup(currency);
        }
    }

    /// <summary>
    /// Opens the delivery window with the delay, the skip cost, SkipDelivery as its callback and a
    /// fresh copy of the stage's model.
    /// </summary>
    private void ShowDeliveryWindow()
    {
        DeliveryWindow.instance.SetDeliveryConfirmation(currentUpgrade.deliveryDelay,
            currentUpgrade.deliverySkipCost, SkipDelivery);

        GameObject upgradeModel = Instantiate(MenuSprites.GetUpgradeGameObject(currentUpgradeType, currentUpgradeStage));
        DeliveryWindow.instance.SetGameObject(upgradeModel);

        DeliveryWindow.instance.Show();

        CarManager.Instance.RefreshPendingUpgradeDeliveries();
    }

    /// <summary>
    /// Has no charge of its own; SkipDeliveryAction pays the skip cost before calling it. Then it
    /// fits the current stage and plays the refresh effect.
    /// </summary>
    private void SkipDelivery()
    {
        playerCar.SkipUpgradeDelivery(currentUpgradeType);

        FitAction();

        CarManager.Instance.RefreshPendingUpgradeDeliveries();

        RefreshAnimated();
        Analytics.ReportFirebaseEvent("hard_instat_upgrade");
    }

    private void ResetWheelspinAsking()
    {
        askedForWheelspin = false;
    }

    /// <summary>
    /// Only tires, and only during the tutorial's Explained or Changed steps.
    /// </summary>
    private bool IsUpgradeFree()
    {
        var step = TutorialManager.Instance.UpgradeStep;

        return currentUpgradeType == UpgradeType.Tires
               && (step == UpgradeTutorialStep.Changed || step == UpgradeTutorialStep.Explained);
    }

    /// <summary>
    /// Returns true, and shows a warning once, when buying tires, intake or turbo would leave that
    /// type more than one stage above the owned tires stage. Example: intake 3 with tires 1 gives 3
    /// - 1 = 2 &gt; 1, so the warning shows. The buy button runs confirmAction, and the no button
    /// clears the flag so the next attempt warns again.
    /// </summary>
    private bool CheckForBuyBlocks(Action confirmAction)
    {
        if (!askedForWheelspin
            && (currentUpgradeType == UpgradeType.Tires || currentUpgradeType == UpgradeType.Intake || currentUpgradeType == UpgradeType.Turbo)
            && playerCar.GetMaxOwnedStage(currentUpgradeType, true) - playerCar.GetMaxOwnedStage(UpgradeType.Tires, true) > 1)
        {
            askedForWheelspin = true;

            var popup = PopupManager.GetCleanCharPopup();
            popup.Init();
            popup.SetPic("agent");
            popup.SetLabel("popup_are_you_sure");
            popup.SetBody("popup_warning_wheelspin");
            popup.SetButtons(new [] {
                new PopupButtonParams(PopupButton.Variant.Grey, ResetWheelspinAsking, true, "popup_no"),
                new PopupButtonParams(PopupButton.Variant.Orange, confirmAction, true, "popup_buy")});

            return true;
        }

        return false;
    }

    #region Sub Parts

    [SerializeField] private SubPartSocketDisplay[] socketDisplays;
    [SerializeField] private SubPartPicker subPartPicker;
    [SerializeField] private GameObject subPartInstallButton;
    [SerializeField] private Transform subPartSocketIndicator;
    /// <summary>
    /// -1 means no socket is chosen; ClearChosenSocket relies on this.
    /// </summary>
    [SerializeField][ReadOnly] public int selectedSubPartSocket = -1;
    [SerializeField][ReadOnly] public string selectedSubPartId;
    [SerializeField] private SubPartReplacePrompt subPartReplacePrompt;

    /// <summary>
    /// Shows each socket as filled, locked, or empty and open. Example: requiredLevel 3 with stage
    /// 2 as the highest owned shows the socket as locked. Displays beyond the group's socket count
    /// are hidden, and sockets beyond the number of displays are not shown.
    /// </summary>
    private void RefreshSubPartSockets()
    {
        UpgradeGroup upGroup = playerCarData.upgradeGroups[currentUpgradeType];

        for (int i = 0; i < upGroup.sockets.Length; i++)
        {
            SubPartSocket socket = upGroup.sockets[i];
            SubPartRarity rarity = playerCar.GetSubPartRarity(currentUpgradeType, i);

            if (i < socketDisplays.Length)
            {
                if (rarity != SubPartRarity.None)
                    socketDisplays[i].SetPart(socket.partType, rarity);
                else if (socket.requiredLevel > playerCar.GetMaxOwnedStage(currentUpgradeType, false))
                    socketDisplays[i].SetLocked(socket.partType);
                else
                    socketDisplays[i].SetNoPart(socket.partType);
            }
        }

        for (int i = upGroup.sockets.Length; i < socketDisplays.Length; i++)
            socketDisplays[i].SetActive(false);
    }

    /// <summary>
    /// Removes the focus highlight before the index is lost.
    /// </summary>
    private void ClearChosenSocket()
    {
        if (selectedSubPartSocket != -1)
            socketDisplays[selectedSubPartSocket].SetFocused(false);
        selectedSubPartSocket = -1;
    }

    private void ClearChosenSubPart()
    {
        selectedSubPartId = null;
    }

    /// <summary>
    /// Snaps the viewed stage to the fitted one, opens the picker with the inventory items that
    /// match this socket, and moves the indicator to the socket. The ClosedEvent handler added here
    /// is removed in SubPartPickingCancelled or on a successful install.
    /// </summary>
    public void SubPartSocketSelected(int socketIndex)
    {
        // sync stage so that we display pickable subparts
        int usedStage = playerCar.GetUsedUpgradeStage(currentUpgradeType);

        if (currentUpgradeStage != usedStage)
        {
            currentUpgradeStage = usedStage;
            Refresh();
        }

        selectedSubPartSocket = socketIndex;

        SubPartSocket socket = playerCarData.upgradeGroups[currentUpgradeType].sockets[socketIndex];

        var associatedSubPartIds = socket.matchingSubParts.GetMappedArray(sp => sp.invId);

        Item[] subPartItems = PlayerData.GetItems(i => associatedSubPartIds.Contains(i.id));

        subPartPicker.ClosedEvent += SubPartPickingCancelled;
        subPartPicker.OpenFor(subPartItems);

        subPartInstallButton.SetActive(false);

        SubPartSocketDisplay socketDisplay = socketDisplays[selectedSubPartSocket];
        subPartSocketIndicator.SetPositionX(socketDisplay.transform.position.x);
        socketDisplay.SetFocused(true);
    }

    /// <summary>
    /// Tells the player which upgrade stage unlocks the socket.
    /// </summary>
    public void LockedSubPartSocketPressed(int socketIndex)
    {
        SubPartSocket socket = playerCarData.upgradeGroups[currentUpgradeType].sockets[socketIndex];

        var popup = PopupManager.GetCleanPopup();
        popup.Init();
        popup.HideLabel();
        popup.SetBody("subparts_sockets_locked", socket.requiredLevel.ToString());
        popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Orange, null, true, "popup_ok"));
    }

    /// <summary>
    /// Runs on picker focus changes; it stores the first focused part, or clears it, and redraws so
    /// RefreshStats can preview that part's rarity.
    /// </summary>
    private void SubPartFocused()
    {
        SubPart focusedPart = subPartPicker.GetFirstFocusedSubPart();

        if (focusedPart != null)
        {
            selectedSubPartId = focusedPart.invId;
            subPartInstallButton.SetActive(true);
        }
        else
        {
            ClearChosenSubPart();
            subPartInstallButton.SetActive(false);
        }

        Refresh();
    }

    private void SubPartPickingCancelled()
    {
        subPartPicker.ClosedEvent -= SubPartPickingCancelled;
        ClearChosenSocket();
        ClearChosenSubPart();
        Refresh();
    }

    /// <summary>
    /// Rebuilds the installed part from the socket's part type and installed rarity; returns null
    /// for an empty socket.
    /// </summary>
    private SubPart GetUsedSubPart(UpgradeType upgradeType, int socketIndex)
    {
        var rarity = playerCar.GetSubPartRarity(upgradeType, socketIndex);

        if (rarity == SubPartRarity.None)
            return null;

        var subPartType = playerCar.Data.upgradeGroups[upgradeType].sockets[socketIndex].partType;
        return CarManager.Instance.subParts.Find(sp => sp.type == subPartType && sp.rarity == rarity);
    }

    /// <summary>
    /// An occupied socket asks for confirmation first through the replace prompt; an empty one
    /// installs at once.
    /// </summary>
    private void InstallSelectedSubPart()
    {
        SubPart subPart = CarManager.Instance.GetSubPart(selectedSubPartId);

        SubPart usedSubPart = GetUsedSubPart(currentUpgradeType, selectedSubPartSocket);

        if (usedSubPart != null)
        {
            subPartReplacePrompt.ShowFor(usedSubPart, subPart, () => InstallSelectedSubPartConfirmed(subPart));
        }
        else
        {
            InstallSelectedSubPartConfirmed(subPart);
        }
    }

    /// <summary>
    /// Nothing changes unless one item can be taken from the inventory. The cancel handler is
    /// removed before Close, so this Close does not run SubPartPickingCancelled.
    /// </summary>
    private void InstallSelectedSubPartConfirmed(SubPart subPart)
    {
        if (PlayerData.TryRemoveItem(subPart.invId, 1))
        {
            playerCar.SetSubPartRarity(currentUpgradeType, selectedSubPartSocket, subPart.rarity);

            CarManager.Instance.MarkPlayerCarUpgraded();

            subPartPicker.ClosedEvent -= SubPartPickingCancelled;
            subPartPicker.Close();
            ClearChosenSocket();
            ClearChosenSubPart();
            Refresh();

            GameAnalytics.ReportSubPartInstall(playerCar.carId, subPart);
        }
    }

    private void GoToMarketAction()
    {
        MenuControl.instance.subPartMarketWindow.Show();
    }

    #endregion

    #region Callbacks

    public void PrevUpgradeAction()
    {
        CycleUpgrade(-1);
    }

    public void NextUpgradeAction()
    {
        CycleUpgrade(+1);
    }

    private void BuyWithCashAction()
    {
        BuyWithCurrency(CurrencyType.Cash);
    }

    private void BuyWithPremiumAction()
    {
        BuyWithCurrency(CurrencyType.Premium);
    }

    /// <summary>
    /// Does nothing when the viewed stage is already fitted. It reads the ratings on either side of
    /// the change and animates after Refresh, so the animation replaces the value RefreshStats just
    /// set.
    /// </summary>
    private void FitAction()
    {
        if (playerCar.GetUsedUpgradeStage(currentUpgradeType) != currentUpgradeStage)
        {
            int startRating = playerCar.GetRating();

            playerCar.SetUsedUpgradeStage(currentUpgradeType, currentUpgradeStage);

            int endRating = playerCar.GetRating();

            Refresh();

            statDisplay.SetRatingAnimated(startRating, endRating);
        }
    }

    /// <summary>
    /// Charges the premium skip cost here; SkipDelivery itself spends nothing.
    /// </summary>
    private void SkipDeliveryAction()
    {
        if (PlayerData.TrySpendingCurrency(CurrencyType.Premium, currentUpgrade.deliverySkipCost))
        {
            SkipDelivery();
        }
        else
        {
            PopupManager.CreateInsufficientFundsPopup(CurrencyType.Premium);
        }
    }

    private void InstallSelectedSubPartAction()
    {
        InstallSelectedSubPart();
    }

    #endregion
}
