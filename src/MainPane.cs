/*
 * Drives the main menu. Each WillShow updates the customize, upgrades and dealer marks, then
 * follows one branch of a chain of popups: nothing while the lootbox unpack window is open, then a
 * save conflict, a free fuel refill, a notification prompt, or starter-pack and one-time-offer
 * popups. It then updates the social promotion window, the daily pin and mark, and the starter
 * pack button. While enabled, it polls the notification icon every second and listens for
 * save-conflict events. The save-conflict popup reads level and race counts from the pending save
 * and either keeps the local save or loads the pending one and reloads the scene. The remaining
 * methods are button handlers that open panes or slide the button bar.
 */
using UnityEngine;
using System.Collections.Generic;
using Menu;
using TBE.LitJson;
using UnityEngine.SceneManagement;

/// <summary>
/// Menu for selecting basic game activities
/// </summary>
public class MainPane : Pane {
	/// <summary>
	/// Slides 121 units right of initialBarPos while the bar is open.
	/// </summary>
	public Transform buttonBar;
	public GameObject buttonBarItems;
    private Vector3 initialBarPos;
    /// <summary>
    /// Guards the one-time capture of initialBarPos in ShowFinished.
    /// </summary>
    private bool buttonBarInitialized;
	public GameObject customizeMark;
	public GameObject upgradesMark;
	public GameObject dealerMark;
    public GameObject dailyMark;

	private bool buttonBarVisible;
    public SocialPromotionWindow socialPromotionWindow;
    public GameObject starterPackButton;
    public GameObject notifIcon;
    /// <summary>
    /// Stops a second conflict popup from opening when the conflict event fires while one is
    /// already shown. The close and "no" callbacks reset it.
    /// </summary>
    private bool isShowingSaveConflict;

    [SerializeField]
    private GameObject dailyPin;

    protected override void WillShow ()
	{
		base.WillShow();
        // Counts the showings. One-time offers appear only once this count exceeds 1.
        GameSessionInfo.mainPaneShowCount++;
        
        PlayerCar currentCar = CarManager.Instance.CurrentPlayerCar;
		
		if (currentCar != null)
		{
            // The dealer mark also lights when the player owns no car in the clamped unlocked
            // tier, as well as when there are new cars.
            bool hasCarInRecentTierGroups = CarManager.Instance.GetPlayerCarCountForTier(RaceManager.Instance.ClampedUnlockedTier) > 0;

            customizeMark.SetActive(currentCar.NeedsCustomization());
			upgradesMark.SetActive(currentCar.HasAnyNewUpgrades());
			dealerMark.SetActive(CarManager.Instance.AnyNewCars() || !hasCarInRecentTierGroups);
		}
		else
		{
			customizeMark.SetActive (false);
			upgradesMark.SetActive (false);
			dealerMark.SetActive (false);
		}

        //don't show multiple popups at the same time
        //none are important enough to overlap each other
        if (MenuControl.instance.lootboxUnpackWindow.IsActive()) { }
        else if (DistributedPrefs.SaveConflictExists())
        {
            //ask if player wants to override current save
            //it makes sense to ask before doing anything else as to not unlock things in wrong order etc
            ShowSaveConflictWindow();
        }
        else if (PlayerData.Fuel == 0 && TutorialManager.Instance.IsDone() && !PromotionManager.Instance.FreeFuelRefillUsed)
        {
            //mark as used instantly to prevent cheating by disabling internet connection before completing the refill
            PromotionManager.Instance.MarkFreeFuelUsed();

            // The same refill is given to Init and to the OK button, so either way of leaving the
            // popup refills fuel.
            CharacterPopup popup = PopupManager.GetCleanCharPopup();
            popup.Init(() => PlayerData.RefillFuel());
            popup.SetPic("agent");
            popup.SetBody("popup_free_refill");
            popup.SetButtons(new PopupButtonParams(
                     PopupButton.Variant.Orange,
                     () => PlayerData.RefillFuel(), true, "popup_ok"));
        }
        else if(PlayerData.Fuel == 0 && Notifications.CanAskForNotifs(Notifications.Place.Fuel))
        {
            MenuControl.instance.notifPromptWindow.ShowFor(Notifications.Place.Fuel);
        }
        else if(DailyManager.Instance.CooldownSeconds > 0 && Notifications.CanAskForNotifs(Notifications.Place.Daily))
        {
            MenuControl.instance.notifPromptWindow.ShowFor(Notifications.Place.Daily);
        }
		else
        {
            // Set by any starter-pack branch so that the blocks below add no second popup.
            bool starterPopupShown = false;
            //new starter packs
            if (PromotionManager.Instance.starterPackPromptCounter == 0)
            {
                //if a starter pack is still active - replace it with a new one and tell the player the pack was changed
                if (PromotionManager.Instance.HasStarterPackActive())
                {
                    PromotionManager.Instance.GetNewStarterPack(false, true);
                    CharacterPopup popup = PopupManager.GetCleanCharPopup();
                    popup.Init(ShowCurrentStarterPack);
                    popup.SetBody("starter_pack_changed");
                    popup.SetPic("seller");

                    popup.SetButtons(new PopupButtonParams(
                           PopupButton.Variant.Orange,
                           ShowCurrentStarterPack, true, "popup_ok"));

                    // Reset only after replacing an active pack. The other path leaves the counter
                    // to the promotion manager.
                    PromotionManager.Instance.ResetStarterPackCounter();
                    starterPopupShown = true;
                }
                else
                {
                    //try showing a new starter pack window here
                    PromotionManager.Instance.GetNewStarterPack(true, false);
                    // Requesting a new pack may set none, so the window opens only if one became
                    // active.
                    if (PromotionManager.Instance.HasStarterPackActive())
                    {
                        //pack was set - start popup
                        starterPopupShown = true;
                        ShowCurrentStarterPack();
                    }
                }
            }
            

            // A pending paid refresh is offered before the last-chance popup. The last-chance
            // popup shows once the pack's remaining seconds are negative.
            if(PromotionManager.Instance.HasStarterPackActive() && !starterPopupShown)
            {
                if(PromotionManager.Instance.HasNewStarterPackPending())
                {
                    //refresh was paid for (from last chance window) => show new pack with offered enabled
                    PromotionManager.Instance.MarkNewStarterPackShown();

                    CharacterPopup popup = PopupManager.GetCleanCharPopup();
                    popup.Init(ShowCurrentStarterPack);
                    popup.SetBody("starter_pack_changed");
                    popup.SetPic("seller");

                    popup.SetButtons(new PopupButtonParams(
                           PopupButton.Variant.Orange,
                           ShowCurrentStarterPack, true, "popup_ok"));
                    starterPopupShown = true;
                }
                else if(PromotionManager.Instance.SecondsUntilCurrentPackEnd < 0)
                {
                    //starter is active, but its cooldown expired
                    CharacterPopup popup = PopupManager.GetCleanCharPopup();
                    popup.Init(ShowCurrentStarterPack);

                    popup.SetBody("starter_pack_last_chance_entry");
                    popup.SetPic("seller");

                    popup.SetButtons(new PopupButtonParams(
                        PopupButton.Variant.Orange,
                        ShowCurrentStarterPack, true, "popup_ok"));
                    starterPopupShown = true;
                }
            }

            //one time offers
            if (!starterPopupShown && PromotionManager.Instance.HasAnyOneTimeOfferToActivate() && GameSessionInfo.mainPaneShowCount > 1)
            {
                // The id is captured so that both the popup's Init callback and the OK button
                // activate the same offer.
                string offerId = PromotionManager.Instance.GetOneTimeOfferToActivate();
                
                CharacterPopup popup = PopupManager.GetCleanCharPopup();
                popup.Init(() => GoToOneTimeOffer(offerId));
                popup.SetPic("seller");
                popup.SetLabel("popup_boss_hello_label");

                popup.SetBody("specialpack_losestreak_desc_2");
                        
                popup.SetButtons(new PopupButtonParams(
                 PopupButton.Variant.Orange,
                 () => GoToOneTimeOffer(offerId), true, "popup_ok"));
            }    
        }

        CheckSocialPromoStatus();

        // The pin shows when either daily rewards or daily tasks are enabled. The mark shows when
        // tasks have rewards to collect or have not been seen today.
        dailyPin.SetActive(DailyRewardsManager.Instance.IsEnabled || DailyTasksManager.Instance.IsShowingEnabled());
        dailyMark.SetActive(DailyTasksManager.Instance.AnyRewardsToCollect() || !DailyTasksManager.Instance.HasSeenToday());
		
        RefreshOfferStatus();
	}

	private void GoToOneTimeOffer(string id)
    {
        // The offer is marked activated before the promo window opens on the one-time offer type.
        PromotionManager.Instance.MarkOfferActivated(id);

        MenuControl.instance.promoPackWindow.ShowAny(PromoOfferType.OneTimeOffer);
    }

    private void OnEnable()
    {
        // Polls immediately and then every second. OnDisable cancels it and removes the event
        // handler, so a disabled pane neither polls nor reacts to conflicts.
        InvokeRepeating("UpdateSocialNotifStatus", 0f, 1f);
        DistributedPrefs.SaveConflictEvent += ShowSaveConflictWindow;
    }

    private void OnDisable()
    {
        CancelInvoke("UpdateSocialNotifStatus");
        DistributedPrefs.SaveConflictEvent -= ShowSaveConflictWindow;
    }

    protected override void ShowFinished ()
	{
		base.ShowFinished();
		// The bar position is captured after the first completed show and the bar items start
		// hidden, so every toggle offset is relative to that position.
		if (!buttonBarInitialized)
		{
			initialBarPos = buttonBar.localPosition;
			buttonBarInitialized = true;
			buttonBarItems.SetActive(false);
		}
	}
	
	protected override void HideFinished ()
	{
		base.HideFinished();
		// Collapses an open bar so the next showing starts with it closed.
		if (buttonBarVisible)
		{
			ToggleButtonBarAction();
		}
	}

    private void ShowCurrentStarterPack()
    {
        MenuControl.instance.promoPackWindow.ShowAny(PromoOfferType.StarterPack);
    }

    public void RefreshOfferStatus()
    {
        //check if any pack is available
        starterPackButton.SetActive(PromotionManager.Instance.IsAnyPackOfferActive());
    }


    /// <summary>
    /// Reached both from WillShow and from the conflict event. The flag prevents a second popup
    /// while one is open.
    /// </summary>
    private void ShowSaveConflictWindow()
    {
        //shown during startup or when prefs changed due to background web request
        if(DistributedPrefs.SaveConflictExists() && !isShowingSaveConflict)
        {
            // Values are read with "as string", so a missing key, a non-string value or unparsable
            // text falls back. Level falls back to 1. Races is 0 when its key is missing but 1
            // when present and unparsable, e.g. {"playerlevel":"12","totalraces":"abc"} gives
            // level 12 with 1 race.
            var dict = JsonMapper.ToObject<Dictionary<string, object>>(DistributedPrefs.pendingSave);

            if(dict != null)
            {
                Dictionary<string, object> mainValues = dict;
                if(mainValues != null)
                {
                    //defaults
                    int playerLevel = 1;
                    int parsedInt = 1;

                    //find level
                    if(mainValues.ContainsKey("playerlevel"))
                    {
                        string levelStr = mainValues["playerlevel"] as string;
                        playerLevel = int.TryParse(levelStr, out parsedInt) ? parsedInt : 1;
                    }

                    int races = 0;
                    parsedInt = 0;
                    //find total races
                    if(mainValues.ContainsKey("totalraces"))
                    {
                        string racesStr = mainValues["totalraces"] as string;
                        races = int.TryParse(racesStr, out parsedInt) ? parsedInt : 1;
                    }

                    isShowingSaveConflict = true;
                    Popup popup = PopupManager.GetCleanPopup();

                    // Closing the popup and pressing "no" both keep the local save: the conflict
                    // is cleared, the current prefs are saved and a later conflict is offered again.
                    popup.Init(() =>
                        {
                            isShowingSaveConflict = false;
                            DistributedPrefs.ClearSaveConflict();
                            DistributedPrefs.Save();
                        });
                    popup.HideLabel();
                    // The body text is set directly rather than looked up as a localized key.
                    popup.SetBodyExplicit("We have detected a stored level " + playerLevel + " save with " + races + " races. Do you want to load this save? Note: your current progress on this device will be overwritten");
                    popup.SetButtons(
                        new PopupButtonParams(PopupButton.Variant.Grey, () =>
                        {
                            isShowingSaveConflict = false;
                            DistributedPrefs.ClearSaveConflict();
                            DistributedPrefs.Save();
                        }, true, "popup_no"),
                        new PopupButtonParams(PopupButton.Variant.Orange, OverwriteCurrentSave, true, "popup_yes"));
                }
            }
        }
    }

    private void OverwriteCurrentSave()
    {
        // The order is: load the pending save, clear the conflict, force the reload, drop queued
        // popups, then reload the active scene by name so it is rebuilt from the loaded data.
        SaveManager.Instance.ForceLoadFromString(DistributedPrefs.pendingSave);
        DistributedPrefs.ClearSaveConflict();

        //Since static value don't change we have no choice but to reload the whole app to make the carmanager reload the game
        Global.ForceReload(false);

        //also clear all queued popups
        PopupManager.ClearAll();

        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    private void ToggleSocialPromoWindowAction()
    {
        // Toggles the window according to its current active state.
        if (socialPromotionWindow.IsActive())
        {
            socialPromotionWindow.Hide();
        }
        else
        {
            socialPromotionWindow.Show();
        }
    }

	private void ToggleButtonBarAction ()
	{
		buttonBarVisible = !buttonBarVisible;
		if (buttonBarVisible)
		{
			// Example: with an initial x of 10, the open bar sits at 131 and returns to 10 when
			// closed.
			buttonBar.SetLocalPositionX(initialBarPos.x + 121f);
		}
		else
		{
			buttonBar.SetLocalPositionX(initialBarPos.x);
		}
		buttonBarItems.SetActive(buttonBarVisible);
	}

    private void SocialRewardsAction()
    {
        MenuControl.instance.ShowPane(PaneType.SocialRewards);
    }

    private void OptionsAction()
    {
        MenuControl.instance.ShowOptions();
    }

	private void LeaderboardsAction ()
	{
		MenuControl.instance.ShowLeaderboards();
	}

	private void AchievementsAction()
	{
		MenuControl.instance.ShowAchievements();
	}

	private void ProfileAction ()
	{
		MenuControl.instance.ShowPane(PaneType.Profile);
	}

	private void DailyAction()
	{
        // Opens the rewards pane while today's reward can be claimed, otherwise the tasks pane.
        if (DailyRewardsManager.Instance.CanClaimForToday())
        {
            MenuControl.instance.ShowPane(PaneType.DailyRewards);
        }
        else
        {
            MenuControl.instance.ShowPane(PaneType.DailyTasks);
        }
	}

	private void DealerAction()
	{
		MenuControl.instance.ShowDealerFromMain();
	}
		
	private void UpgradesAction()
	{
        MenuControl.instance.ShowPane(PaneType.Upgrades);
    }

	private void GarageAction()
	{
		MenuControl.instance.ShowPane(PaneType.Garage);
	}

	private void CustomizeAction()
	{
		MenuControl.instance.ShowPane(PaneType.Customize);
	}

	private void PlayAction()
	{
		MenuControl.instance.ShowPane(PaneType.Map);
        // The connection popup is requested after the map pane opens.
        MultiplayerController.ConnectionStatePopup();
    }

    private void CheckSocialPromoStatus()
    {
        // Only ever switches the window on and never hides it.
        if (SocialMedia.instance.GetSocialPromoStatus())
            socialPromotionWindow.gameObject.SetActive(true);   
    }

    private void UpdateSocialNotifStatus()
    {
        notifIcon.SetActive(SocialMedia.instance.IsNewNotificationCenterNotif());
    }

    private void StarterPackAction()
    {
        // The flag is set before the promo window opens with no offer type given.
        GameSessionInfo.manuallyEnteredIntoStarter = true;
        MenuControl.instance.promoPackWindow.ShowAny();
    }
}
