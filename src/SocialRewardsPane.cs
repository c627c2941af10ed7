/*
 * Runs the social rewards pane, where players send fuel and power boosts to friends, ask friends
 * for them, return favours and see a daily reward. Every count and request goes through
 * SocialMedia. The pane shows either the Fb windows or the not-logged-in window depending on the
 * session. While shown and online it polls counts every five seconds and the daily timer every
 * second with InvokeRepeating, and WillHide cancels all of it. The return-favour and return-ask
 * windows share the player-box and check-all logic, choosing their box set by whether the ask
 * window is active.
 */
using System;
using UnityEngine;

public class SocialRewardsPane : Pane {

    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy; CreateNoNetPopup reads it, so it must be set
    /// before that popup is created.
    /// </summary>
    public static SocialRewardsPane instance;

    public TextMesh fuelIndicatorDisplay;
    public TextMesh powerBoostIndicatorDisplay;

    public GameObject returnFavorWindow;
    public GameObject returnAskRequestsWindow;
    public GameObject playerBoxesParent;
    public GameObject playerBoxesAskParent;
    public PlayerBoxRoller playerBoxRoller;
    public PlayerBoxRoller playerBoxAskRoller;

    public GameObject sendWindowFb;
    public GameObject askWindowFb;
    public GameObject windowNoFb;
    public GameObject windowMechanicGifts;

    public GameObject returnFavourNoDonors;
    public GameObject returnFavourDonors;
    public GameObject returnAskNoRequesters;
    public GameObject returnAskRequesters;

    /// <summary>
    /// CheckPlayerBoxes reloads this from whichever return window is open, before each send or
    /// check-all pass.
    /// </summary>
    private ReturnFavorPlayerBox[] playerBoxes;

    public GameObject checkAllFuel;
    public GameObject checkAllPowerBoost;

    public GameObject checkAllAskFuel;
    public GameObject checkAllAskPowerBoost;

    public TextMesh timeUntilDailyEnd;
    public GameObject dailyToDo;
    public GameObject dailyCompleted;

    public MIVEFEN.Localization.TMLocalizedLabel dailyRewardLabel;

    public MIVEFEN.Localization.TMProFontLabel returnFavorWindowHeader;
    public MIVEFEN.Localization.TMProFontLabel returnAskWindowHeader;

    /// <summary>
    /// True while the return-ask window is open; it is set and cleared with that window and decides
    /// whether a check-all also clears the other reward's mark.
    /// </summary>
    bool isReturnAsk = false;

    //back to menu button
    void BackAction()
    {
        MenuControl.instance.GoBack();
    }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Runs again each time the object is enabled, so the daily labels pick up the current reward
    /// amount.
    /// </summary>
    void OnEnable()
    {
        SocialMedia.FBLoggedInEvent += FbLoginSuccess;

        InitDaily();
    }

    void OnDisable()
    {
        SocialMedia.FBLoggedInEvent -= FbLoginSuccess;
    }

    /// <summary>
    /// The Fb windows and the not-logged-in window are never active together; the login event
    /// switches straight to the logged-in layout.
    /// </summary>
    void FbLoginSuccess()
    {
        windowNoFb.SetActive(false);
        sendWindowFb.SetActive(true);
        askWindowFb.SetActive(true);
        windowMechanicGifts.SetActive(true);
    }

    void FbNotLogged()
    {
        windowNoFb.SetActive(true);
        sendWindowFb.SetActive(false);
        askWindowFb.SetActive(false);
        windowMechanicGifts.SetActive(false);
    }

    void CheckFbStatus()
    {
        if (SocialMedia.instance.IsFbSessionValid())
        {
            FbLoginSuccess();
        }
        else
        {
            FbNotLogged();
        }
    }

    void InitDaily()
    {
        //REWARD DAILY
        var dailyReward = SocialMedia.instance.GetDailyCashAmount().ToString();
        // Fills the localized daily label with the cash amount as its single argument.
        dailyRewardLabel.Refresh(dailyRewardLabel.localizationId, new string[] { dailyReward });

        //RETURN FAVOR
        string returnFavorHeaderGiveText = MIVEFEN.Localization.LocalizationManager.GetText("mb_rc_tagline_blw");
        // Both headers get the tagline, a space and the same amount, so a daily cash of 500
        // appends " 500".
        returnFavorWindowHeader.SetLabelText(returnFavorHeaderGiveText + " " + dailyReward);
        returnAskWindowHeader.SetLabelText(returnFavorHeaderGiveText + " " + dailyReward);

        // Only state 1 switches to the completed view; any other value, including a missing key
        // read as 0, leaves the current view unchanged.
        int dailyState = PlayerPrefs.GetInt("DAILY_STATE", 0);
        if(dailyState == 1)
        {
            DailyCompleted();
        }
    }

    override protected void WillShow()
    {
        base.WillShow();
        CheckFbStatus();
        // Offline, nothing is polled and no connection listener is added; the popup's close action
        // navigates back.
        if (!Connectivity.IsInternetConnected())
        {
            CreateNoNetPopup();
        }
        else
        {
            Connectivity.networkStateChange += ConnectionState;
            // InvokeRepeating finds methods by name, so renaming any of these methods silently
            // stops its refresh; the CancelInvoke names in WillHide must match as well.
            InvokeRepeating("RefreshFuelStatus", 0, 5);
            InvokeRepeating("RefreshPowerBoostStatus", 0, 5);
            InvokeRepeating("RefreshDonorsCount", 0, 5);
            InvokeRepeating("RefreshRequestersCount", 0, 5);
            InvokeRepeating("SetDailyTimer", 0, 1);
            InvokeRepeating("InitDailyPane", 0, 1);

            SocialMedia.dailyNotifCenterNotifOnce = true;
        }
    }

    override protected void WillHide()
    {
        base.WillHide();
        Connectivity.networkStateChange -= ConnectionState;
        CancelInvoke("RefreshFuelStatus");
        CancelInvoke("RefreshPowerBoostStatus");
        CancelInvoke("RefreshDonorsCount");
        CancelInvoke("RefreshRequestersCount");
        CancelInvoke("SetDailyTimer");
        CancelInvoke("InitDailyPane");
    }

    /// <summary>
    /// An open return window blocks hiding; PrepareToHide closes both windows so that this returns
    /// true.
    /// </summary>
    override public bool CanHide()
    {
        return !returnFavorWindow.activeSelf && !returnAskRequestsWindow.activeSelf;
    }

    override public void PrepareToHide()
    {
        if (returnFavorWindow.activeSelf)
        {
            CloseReturnFavorAction();
        }
        if (returnAskRequestsWindow.activeSelf)
        {
            CloseReturnAskRequestsAction();
        }
    }

    /// <summary>
    /// Only a lost connection gets a response; regaining it does nothing here.
    /// </summary>
    void ConnectionState(bool state)
    {
        if (!state)
        {
            CreateNoNetPopup();
        }
    }

    public static void CreateNoNetPopup()
    {
        var popup = PopupManager.GetCleanPopup();
        popup.Init(instance.CloseNoInternetWindow);
        popup.SetLabel("popup_no_net_label");
        popup.SetBody("popup_no_net");
        popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Green, instance.CloseNoInternetWindow));
    }

    /// <summary>
    /// Both return windows are closed before going back, which is the same state CanHide requires.
    /// </summary>
    void CloseNoInternetWindow()
    {
        returnFavorWindow.SetActive(false);
        returnAskRequestsWindow.SetActive(false);
        MenuControl.instance.GoBack();
    }

    /// <summary>
    /// GetComponentsInChildren without includeInactive skips boxes that sit on inactive objects.
    /// </summary>
    void CheckPlayerBoxes()
    {
        if (!returnAskRequestsWindow.activeSelf)
        {
            playerBoxes = playerBoxesParent.GetComponentsInChildren<ReturnFavorPlayerBox>();
        }
        else
        {
            playerBoxes = playerBoxesAskParent.GetComponentsInChildren<ReturnFavorPlayerBox>();
        }
    }

    public void SendFuel()
    {
        CheckPlayerBoxes();
        if (playerBoxes != null && playerBoxes.Length > 0)
        {
            // Ids of boxes that are checked and not yet marked sent are joined with trailing
            // commas, and then the last comma is cut: boxes 11 and 42 give "11,42," and then
            // "11,42". When no box matches, no request is made.
            string playerIds = string.Empty;
            int idCount = 0;
            for (int i = 0; i < playerBoxes.Length; i++)
            {
                if (playerBoxes[i].sendFuelCheckbox.activeSelf && !playerBoxes[i].fuelSentTxt.activeSelf)
                {
                    playerIds += playerBoxes[i].playerId + ",";
                    idCount++;
                }
            }
            if (!string.IsNullOrEmpty(playerIds) && idCount > 0)
            {
                playerIds = playerIds.Substring(0, playerIds.Length - 1);
                // The static flag records the reward type being sent, true for fuel and false for
                // power boost, before the request is created.
                ReturnFavorPlayerBox.isSendingFuel = true;
                SocialMedia.instance.CreateRequest(SocialMedia.RequestType.Send, SocialMedia.RewardType.Fuel, false, playerIds);
            }
        }
    }

    public void SendPowerBoost()
    {
        CheckPlayerBoxes();
        if (playerBoxes != null && playerBoxes.Length > 0)
        {
            string playerIds = string.Empty;
            int idCount = 0;
            for (int i = 0; i < playerBoxes.Length; i++)
            {
                // Same selection as SendFuel, but on the power boost checkbox and sent text.
                if (playerBoxes[i].sendPowerBoostCheckbox.activeSelf && !playerBoxes[i].powerBoostSentTxt.activeSelf)
                {
                    playerIds += playerBoxes[i].playerId + ",";
                    idCount++;
                }
            }
            if (!string.IsNullOrEmpty(playerIds) && idCount > 0)
            {
                playerIds = playerIds.Substring(0, playerIds.Length - 1);
                ReturnFavorPlayerBox.isSendingFuel = false;
                SocialMedia.instance.CreateRequest(SocialMedia.RequestType.Send, SocialMedia.RewardType.PowerBoost, false, playerIds);
            }
        }
    }

    /// <summary>
    /// Creates a send request with no explicit recipient list, unlike SendFuel.
    /// </summary>
    public void SendFuelSimple()
    {
        SocialMedia.instance.CreateRequest(SocialMedia.RequestType.Send, SocialMedia.RewardType.Fuel);
    }

    public void SendPowerBoostSimple()
    {
        SocialMedia.instance.CreateRequest(SocialMedia.RequestType.Send, SocialMedia.RewardType.PowerBoost);
    }

    public void AskFuel()
    {
        SocialMedia.instance.CreateRequest(SocialMedia.RequestType.AskFor, SocialMedia.RewardType.Fuel);
        Analytics.ReportFirebaseEvent("ask_friends_fuel");
    }

    public void AskPowerBoost()
    {
        SocialMedia.instance.CreateRequest(SocialMedia.RequestType.AskFor, SocialMedia.RewardType.PowerBoost);
        Analytics.ReportFirebaseEvent("ask_friends_power_boost");
    }

    public void RefreshFuelStatus()
    {
        fuelIndicatorDisplay.text = SocialMedia.instance.GetFuelCount();
    }

    public void RefreshPowerBoostStatus()
    {
        powerBoostIndicatorDisplay.text = SocialMedia.instance.GetPowerBoostsCount();
    }

    public void UseFuel()
    {
        // Moves one fuel from the social balance to the player only while that balance is
        // positive, then updates the display.
        if (SocialMedia.instance.GetFuelCountInt() > 0)
        {
            PlayerData.AddFuel(1, false);
            SocialMedia.instance.UseFuel(true);
            RefreshFuelStatus();
        }
    }

    public void UsePowerBoost()
    {
        if (SocialMedia.instance.GetPowerBoostsCountInt() > 0)
        {
            // A power boost becomes one extra mechanic race, so 2 stored races become 3, followed
            // by a full pane refresh.
            PlayerData.SetMechanicRaces(PlayerData.MechanicRaces + 1);
            SocialMedia.instance.UsePowerBoost(true);
            RefreshPowerBoostStatus();
            Refresh();
        }
    }

    //return favor actions
    public void ReturnFavorAction()
    {
        returnFavorWindow.SetActive(true);
        // Passes the return-favour box parent and roller to SocialMedia; the ask variant also
        // passes its flag as true.
        SocialMedia.instance.InitReturnData(playerBoxesParent, playerBoxRoller);

        Analytics.ReportFirebaseEvent("reply_for_request");
    }
    void CloseReturnFavorAction()
    {
        returnFavorWindow.SetActive(false);

        // Closing also switches both check-all marks off, so the window reopens with them cleared.
        checkAllFuel.SetActive(false);
        checkAllPowerBoost.SetActive(false);
    }

    //return ask requests actions
    void ReturnAskRequestsAction()
    {
        isReturnAsk = true;
        returnAskRequestsWindow.SetActive(true);
        SocialMedia.instance.InitReturnData(playerBoxesAskParent, playerBoxAskRoller, isReturnAsk);
    }

    void CloseReturnAskRequestsAction()
    {
        isReturnAsk = false;
        returnAskRequestsWindow.SetActive(false);

        checkAllAskFuel.SetActive(false);
        checkAllAskPowerBoost.SetActive(false);
    }

    public void LoginToFb()
    {
        // Uses Unity's reachability check rather than Connectivity, and shows PopupManager's
        // no-network popup, not this pane's own, which navigates back.
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            SocialMedia.LoginToFb();
        }
        else
        {
            PopupManager.CreateNoNetPopup();
        }
    }

    void RefreshDonorsCount()
    {
        int donors = SocialMedia.instance.GetDonorsCount();
        // Only one of the two donor views is active at a time: a count above zero shows the donors
        // view, and zero shows the empty view.
        if (donors > 0)
        {
            returnFavourDonors.SetActive(true);
            returnFavourNoDonors.SetActive(false);
        }
        else
        {
            returnFavourDonors.SetActive(false);
            returnFavourNoDonors.SetActive(true);
        }
    }
    void RefreshRequestersCount()
    {
        int requesters = SocialMedia.instance.GetRequestersCount();
        // Same one-of-two switch as RefreshDonorsCount, applied to the requester views.
        if (requesters > 0)
        {
            returnAskRequesters.SetActive(true);
            returnAskNoRequesters.SetActive(false);
        }
        else
        {
            returnAskRequesters.SetActive(false);
            returnAskNoRequesters.SetActive(true);
        }
    }

    /// <summary>
    /// The open window's check all mark is only ever turned on here, never off; with no player
    /// boxes the loop finds nothing and it is switched on.
    /// </summary>
    public void CheckIfAllCheckboxes(bool isFuel)
    {
        CheckPlayerBoxes();

        bool allChecked = true;
        if (isFuel)
        {
            for (int i = 0; i < playerBoxes.Length; i++)
            {
                if (!playerBoxes[i].sendFuelCheckbox.activeSelf)
                {
                    allChecked = false;
                    break;
                }
            }
            if (allChecked)
            {
                (returnAskRequestsWindow.activeSelf ? checkAllAskFuel : checkAllFuel).SetActive(true);
            }
        }
        else
        {
            for (int i = 0; i < playerBoxes.Length; i++)
            {
                if (!playerBoxes[i].sendPowerBoostCheckbox.activeSelf)
                {
                    allChecked = false;
                    break;
                }
            }
            if (allChecked)
            {
                (returnAskRequestsWindow.activeSelf ? checkAllAskPowerBoost : checkAllPowerBoost).SetActive(true);
            }
        }
    }

    void CheckAllFuelToSend()
    {
        CheckPlayerBoxes();

        GameObject checkAllMark = checkAllFuel;
        if (returnAskRequestsWindow.activeSelf)
        {
            checkAllMark = checkAllAskFuel;
        }

        // The mark's state before the flip decides the target. With the mark off, every box is
        // forced checked and the mark turns on. With it on, every box is unchecked and the mark
        // turns off.
        for (int i = 0; i < playerBoxes.Length; i++)
        {
            playerBoxes[i].ForceFuelCheck(!checkAllMark.activeSelf);
        }
        checkAllMark.SetActive(!checkAllMark.activeSelf);

        // In the return-favour window, toggling fuel also clears the power boost mark; in the ask
        // window the other mark is left as it is.
        if (!isReturnAsk)
        {
            checkAllPowerBoost.SetActive(false);
        }
    }

    void CheckAllPowerBoostToSend()
    {
        CheckPlayerBoxes();

        GameObject checkAllMark = checkAllPowerBoost;
        if (returnAskRequestsWindow.activeSelf)
        {
            checkAllMark = checkAllAskPowerBoost;
        }

        for (int i = 0; i < playerBoxes.Length; i++)
        {
            playerBoxes[i].ForcePowerBoostCheck(!checkAllMark.activeSelf);
        }
        checkAllMark.SetActive(!checkAllMark.activeSelf);

        // Mirrors CheckAllFuelToSend: in the return-favour window, toggling power boost clears the
        // fuel mark.
        if (!isReturnAsk)
        {
            checkAllFuel.SetActive(false);
        }
    }

    void SetDailyTimer()
    {
        int total = SocialMedia.SecondsUntilDayEnd;
        TimeSpan spanTotal = TimeSpan.FromSeconds(total);
        // Only the hours, minutes and seconds fields are formatted, two digits each, so 3725
        // seconds shows as 01:02:05.
        string timeLeft = String.Format("{0:D2}:{1:D2}:{2:D2}", spanTotal.Hours, spanTotal.Minutes, spanTotal.Seconds);
        timeUntilDailyEnd.text = timeLeft;
    }

    /// <summary>
    /// Called every second while the pane is shown, re-running SocialMedia's daily setup.
    /// </summary>
    void InitDailyPane()
    {
        SocialMedia.instance.InitDaily();
    }

    /// <summary>
    /// Switches from the to-do view to the completed daily view; InitDaily calls this when the
    /// saved state is 1.
    /// </summary>
    public void DailyCompleted()
    {
        dailyToDo.SetActive(false);
        dailyCompleted.SetActive(true);
    }

    public void DailyReactivate()
    {
        dailyToDo.SetActive(true);
        dailyCompleted.SetActive(false);
    }
}
