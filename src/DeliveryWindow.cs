/*
 * Shows one of two states for a car or upgrade delivery: a confirmation with the wait time and a
 * premium-currency skip price, or a delivered view that can jump to the item.
 * SetForBlueprintDelivery picks the confirmation text ids and must run before
 * SetDeliveryConfirmation, which reuses whatever id the description already holds. The
 * confirmation closes itself after the delivery time, and each Hide resets the texts to the
 * standard delivery ids and cancels that timer. shownItemType, carId and the upgrade fields, set
 * by the Set methods, decide what WaitAction and ShowMeAction do.
 */
using System;
using MIVEFEN.Localization;
using UnityEngine;

public class DeliveryWindow : Window, IEscapeBackable
{
    public static DeliveryWindow instance;

    public enum ItemType
    {
        Car,
        Upgrade
    }

    public enum Mode
    {
        Delivered,
        DeliveryConfirmation
    }

    // Confirmation
    public GameObject confirmationGroup;
    public TMLocalizedLabel labelDisplay;
    public TMLocalizedLabel descriptionDisplay;
    public TextMesh skipPriceDisplay;
    int skipPrice;
    Action skipAction;

    // Delivered
    public GameObject deliveredGroup;
    public SpriteRenderer pic;
    string carId;
    UpgradeType upgradeType;
    int upgradeLevel;

    ItemType shownItemType;

    public GameObject carPic;

    public void Init()
    {
        instance = this;
    }

    public void SetForBlueprintDelivery(bool active)
    {
        if (active)
        {
            labelDisplay.Refresh("blueprints_assembly_info_0");
            descriptionDisplay.Refresh("blueprints_assembly_info_1");
        }
        else
        {
            labelDisplay.Refresh("delivery_label");
            descriptionDisplay.Refresh("delivery_description");
        }
    }

    public void SetDeliveryConfirmation(int deliverySeconds, int skipPrice, Action skipAction)
    {
        deliveredGroup.SetActive(false);
        confirmationGroup.SetActive(true);
        // Keeps the current localization id, blueprint or standard, and supplies only the
        // formatted duration as its parameter.
        descriptionDisplay.Refresh(descriptionDisplay.localizationId, FormatHelper.FormatSeconds(deliverySeconds));
        skipPriceDisplay.text = skipPrice.ToString("n0", FormatHelper.numberFormatter);
        this.skipPrice = skipPrice;
        this.skipAction = skipAction;

        // Auto-closes once the delivery time has passed; Hide cancels this pending call, so
        // closing earlier leaves no hide scheduled.
        this.Reinvoke(Hide, deliverySeconds);
    }

    public void SetSprite(Sprite sprite)
    {
        pic.sprite = sprite;
        pic.gameObject.SetActive(true);
        carPic.SetActive(false);
        shownItemType = ItemType.Upgrade;
    }

    public void SetGameObject(GameObject go)
    {
        // GetComponentsInChildren includes pic's own transform, hence the check below; the list is
        // taken before go is attached, so the new object is not removed with the old ones.
        Transform[] children = pic.transform.GetComponentsInChildren<Transform>(true);
        foreach (Transform child in children)
        {
            if (child != pic.transform)
            {
                Destroy(child.gameObject);
            }
        }

        go.transform.parent = pic.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        pic.gameObject.SetActive(true);
        carPic.SetActive(false);
        shownItemType = ItemType.Upgrade;
    }

    public void SetForCar(CarData car)
    {
        pic.gameObject.SetActive(false);
        carPic.SetActive(true);
        shownItemType = ItemType.Car;
    }

    public void SetDeliveredCar(string carId)
    {
        confirmationGroup.SetActive(false);
        deliveredGroup.SetActive(true);

        this.carId = carId;
        shownItemType = ItemType.Car;

        pic.sprite = MenuSprites.Instance.errorSprite;
    }

    public void SetDeliveredUpgrade(string carId, UpgradeType upgradeType, int upgradeLevel)
    {
        confirmationGroup.SetActive(false);
        deliveredGroup.SetActive(true);

        this.carId = carId;
        this.upgradeType = upgradeType;
        this.upgradeLevel = upgradeLevel;
        shownItemType = ItemType.Upgrade;

        pic.sprite = MenuSprites.GetUpgradeSprite(upgradeType, upgradeLevel);
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);

        if (active)
        {
            EscapeButtonHandler.Register(this);
        }
        else
        {
            EscapeButtonHandler.Deregister(this);
        }
    }

    public override void Hide()
    {
        base.Hide();
        SetForBlueprintDelivery(false);
        this.CancelInvoke(Hide);
    }

    public void EscapeButtonAction()
    {
        Hide();
    }

    public void WaitAction()
    {
        Hide();
        // After closing, offers the notification prompt for the kind of item shown, if
        // Notifications still allows asking at that place.
        if (shownItemType == ItemType.Upgrade)
        {
            if (Notifications.CanAskForNotifs(Notifications.Place.Upgrade))
            {
                MenuControl.instance.notifPromptWindow.ShowFor(Notifications.Place.Upgrade);
            }
        }
        else if (shownItemType == ItemType.Car)
        {
            if (Notifications.CanAskForNotifs(Notifications.Place.Car))
            {
                MenuControl.instance.notifPromptWindow.ShowFor(Notifications.Place.Car);
            }
        }
    }

    public void SkipAction()
    {
        // On a successful spend the skip callback runs before the window closes; when funds are
        // short, the insufficient-funds popup is created and the window closes as well.
        if (PlayerData.TrySpendingCurrency(CurrencyType.Premium, skipPrice))
        {
            if (skipAction != null)
            {
                skipAction();
            }
            Hide();
        }
        else
        {
            PopupManager.CreateInsufficientFundsPopup(CurrencyType.Premium, Hide);
            Hide();
        }
    }

    public void ShowMeAction()
    {
        // Any type other than Car is treated as an upgrade and opens the upgrades view for the
        // stored car, type and level.
        if (shownItemType == ItemType.Car)
        {
            CarManager.Instance.CurrentPlayerCarId = carId;
            MenuControl.instance.ShowPane(PaneType.Customize);
        }
        else
        {
            MenuControl.instance.ShowUpgrades(carId, upgradeType, upgradeLevel);
        }
        Hide();
    }

    void OnDestroy()
    {
        instance = null;
    }
}
