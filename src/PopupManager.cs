/*
 * Builds every popup from one of two prefabs under a single root that hangs off the persistent
 * anchor, and keeps the open ones in a stack list. Opening pushes a popup and deactivates the one
 * that was on top. PopupClosed takes a popup out and reactivates whichever is then last, so only
 * the newest is ever active. Init has to run before any popup is spawned, since it creates that
 * root. The Create helpers each fill a fresh popup with localization ids, body arguments and
 * buttons that pair colours with the caller's actions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens the popups, under a root that outlives scene loads. The newest popup is on top and the
/// ones under it wait hidden until it closes.
/// </summary>
public static class PopupManager
{
    private const string PopupPath = "Prefabs/Popup";
    private const string CharPopupPath = "Prefabs/CharacterPopup";

    /// <summary>
    /// Stays null until Init runs; each spawn below uses it as the parent.
    /// </summary>
    private static Transform root;
    /// <summary>
    /// Works as a stack: the last entry is the active popup and every earlier one has been
    /// deactivated by Open.
    /// </summary>
    private static readonly List<Popup> popups = new List<Popup>();

    public static void Init()
    {
        root = new GameObject("Popups").transform;
        root.parent = PersistentAnchor.Get();
    }

    public static Popup GetCleanPopup()
    {
        return Open(CreationHelper.SpawnLocal<Popup>(PopupPath, root, Vector3.zero));
    }

    public static CharacterPopup GetCleanCharPopup()
    {
        return Open(CreationHelper.SpawnLocal<CharacterPopup>(CharPopupPath, root, Vector3.zero));
    }

    /// <summary>
    /// Hides the current top before pushing, e.g. with A hidden under B, opening C hides B and
    /// leaves A, B, C with only C active.
    /// </summary>
    private static T Open<T>(T popup) where T : Popup
    {
        if (popups.Count > 0)
        {
            popups[popups.Count - 1].SetActive(false);
        }
        popups.Add(popup);
        return popup;
    }

    public static void PopupClosed(Popup popup)
    {
        // Remove finds the popup at any position, not just the top. Either way the last entry is
        // then activated, and if the list is empty nothing is.
        popups.Remove(popup);
        if (popups.Count > 0)
        {
            popups[popups.Count - 1].SetActive(true);
        }
    }

    /// <summary>
    /// Closes every popup without running their actions, e.g. before the scene is reloaded.
    /// </summary>
    public static void ClearAll()
    {
        // The list is copied and cleared before any Close runs, so the loop never walks a list
        // that changes. Any PopupClosed call made during a Close finds nothing to reactivate.
        List<Popup> open = new List<Popup>(popups);
        popups.Clear();
        foreach (Popup popup in open)
        {
            popup.Close();
        }
    }

    public static void CreateNoNetPopup(Action onClose = null)
    {
        Popup popup = GetCleanPopup();
        // The same onClose goes both to Init and to the only button.
        popup.Init(onClose);
        popup.SetLabel("popup_no_net_label");
        popup.SetBody("popup_no_net");
        popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Green, onClose));
    }

    public static void CreateNoVideoPopup()
    {
        Popup popup = GetCleanPopup();
        popup.Init();
        popup.HideLabel();
        popup.SetBody("popup_no_video");
        popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Green, null));
    }

    public static void CreateInsufficientFundsPopup(CurrencyType currency, Action onClose = null)
    {
        // Any currency other than Cash or Premium, Versus included, falls to the versus text.
        switch (currency)
        {
            case CurrencyType.Cash:
                CreateInsufficientPopup(currency, "popup_not_enough_cash", onClose);
                break;
            case CurrencyType.Premium:
                CreateInsufficientPopup(currency, "popup_not_enough_gold", onClose);
                break;
            default:
                CreateInsufficientPopup(currency, "popup_not_enough_versus", onClose);
                break;
        }
    }

    /// <summary>
    /// The caller picks the body text. The shop button always opens the premium currency, and there
    /// is no close action.
    /// </summary>
    public static void CreateInsufficientGoldPopup(string bodyId)
    {
        CreateInsufficientPopup(CurrencyType.Premium, bodyId, null);
    }

    /// <summary>
    /// Offers the shop's window of the missing currency.
    /// </summary>
    private static void CreateInsufficientPopup(CurrencyType currency, string bodyId, Action onClose)
    {
        Popup popup = GetCleanPopup();
        popup.Init(onClose);
        popup.SetLabel("popup_not_enough_label");
        popup.SetBody(bodyId);
        // Grey declines and runs onClose. Orange opens the shop on the currency that ran short,
        // which the lambda captures.
        popup.SetButtons(
            new PopupButtonParams(PopupButton.Variant.Grey, onClose, true, "popup_no_thanks"),
            new PopupButtonParams(PopupButton.Variant.Orange, () => MenuControl.instance.ShowShop(currency), true, "popup_shop"));
    }

    public static void CreateBuyMechanicPopup(int cost, int raceCount, Action onBuy)
    {
        CharacterPopup popup = GetCleanCharPopup();
        popup.Init();
        popup.SetPic("mechanic");
        popup.SetLabel("popup_are_you_sure");
        // Body arguments are the race count, then the cost in the shared number format.
        popup.SetBody("popup_buy_mechanic", raceCount.ToString(), cost.ToString("n0", FormatHelper.numberFormatter));
        popup.SetButtons(
            new PopupButtonParams(PopupButton.Variant.Grey, null, true, "popup_no"),
            new PopupButtonParams(PopupButton.Variant.Orange, onBuy, true, "popup_buy"));
    }

    public static void CreateBuyUpgradePopup(CurrencyType currency, int price, Action onBuy)
    {
        Popup popup = GetCleanPopup();
        popup.Init();
        popup.SetLabel("popup_are_you_sure");
        popup.SetBody("popup_buy_upgrade", MenuSprites.Instance.GetCurrencyTextTag(currency, 0), price.ToString("n0", FormatHelper.numberFormatter));
        popup.SetButtons(
            new PopupButtonParams(PopupButton.Variant.Grey, null, true, "popup_no"),
            new PopupButtonParams(PopupButton.Variant.Orange, onBuy, true, "popup_buy"));
    }

    public static void CreateRaceImpossiblePopup(Action toUpgrades, Action raceAnyway)
    {
        CharacterPopup popup = GetCleanCharPopup();
        popup.Init();
        popup.SetPic("agent");
        popup.SetLabel("popup_are_you_sure");
        popup.SetBody("popup_race_impossible");
        // Grey races anyway, while orange leads to the upgrades.
        popup.SetButtons(
            new PopupButtonParams(PopupButton.Variant.Grey, raceAnyway, true, "popup_race_anyway"),
            new PopupButtonParams(PopupButton.Variant.Orange, toUpgrades, true, "popup_upgrade"));
    }

    public static void CreateLowFuelDailyPopup(Action raceAnyway, Action goDaily)
    {
        CharacterPopup popup = GetCleanCharPopup();
        popup.Init();
        popup.SetPic("agent");
        popup.SetLabel("popup_are_you_sure");
        popup.SetBody("popup_low_fuel_daily");
        popup.SetButtons(
            new PopupButtonParams(PopupButton.Variant.Grey, raceAnyway, true, "popup_race_anyway"),
            new PopupButtonParams(PopupButton.Variant.Orange, goDaily, true, "popup_go_daily"));
    }

    /// <summary>
    /// Lists each currency the purchase gave, e.g. "[cash] 50,000".
    /// </summary>
    public static void CreateIAPSuccessPopup(Reward reward)
    {
        List<string> amounts = new List<string>();
        // Only positive amounts get a line, e.g. Cash 50000, Premium 0, Versus 10 gives two lines,
        // cash first. If none is positive, the body argument is an empty string.
        AddAmount(amounts, CurrencyType.Cash, reward.Cash);
        AddAmount(amounts, CurrencyType.Premium, reward.PremiumCurrency);
        AddAmount(amounts, CurrencyType.Versus, reward.VersusCurrency);

        Popup popup = GetCleanPopup();
        popup.Init();
        popup.SetLabel("popup_iap_success_label");
        popup.SetBody("popup_iap_success", string.Join("\n", amounts.ToArray()));
        popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Green, null));
    }

    private static void AddAmount(List<string> amounts, CurrencyType currency, int amount)
    {
        if (amount > 0)
        {
            amounts.Add(MenuSprites.Instance.GetCurrencyTextTag(currency, 0) + " " + amount.ToString("n0", FormatHelper.numberFormatter));
        }
    }

    public static void CreateIAPTankSuccessPopup()
    {
        Popup popup = GetCleanPopup();
        popup.Init();
        popup.SetLabel("popup_iap_success_label");
        popup.SetBody("popup_iap_tank_success");
        popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Green, null));
    }
}
