/*
 * Drives the map pane: it builds one MapTier per tier from RaceManager's tier data, shows a chosen
 * tier, picks a race item in it and loads that race into the info bar. A second tap on the same
 * item starts the race. The static lastChosenTier and lastChosenType outlive the pane object, so
 * reopening the map returns to the same tier and, if it can still be raced, the same race type.
 * Showing runs WillShow, which does first-time setup or a refresh, and then ShowFinished, which
 * either plays a pending new-tier roll and popup sequence or may offer a fuel video. Refresh
 * reschedules itself while a daily cooldown is running.
 */
using DG.Tweening;
using System;
using UnityEngine;
/// <summary>
/// Handles the display of race information as well as the system to choose the race type in the map pane.
/// </summary>
public class MapPane : Pane
{
    public RaceInfoBar raceInfoBar;

    /// <summary>
    /// Data of the last unlocked tier shown. ShowTier leaves it unchanged when a locked tier is
    /// shown, and LoadRaceInfo, ZoneRankChosen and RaceAction read from it.
    /// </summary>
    private RaceTier currentTierData;
    /// <summary>
    /// Zero-based index into tiers and the list, always the shown tier number minus one; for
    /// example, tier 3 gives 2.
    /// </summary>
    private int currentTierIndex;
    private Transform scroll;
    public MapTier[] tiers;
    public GameObject selectionObject;
    public ChosenRaceIndicator chosenRaceIndicator;

    public MapTierList list;
    public MapTierDisplay tierDisplay;
    public RaceData currentChosenRace;
    private bool initialized;

    public MapItem.Type initialChosenType = MapItem.Type.RaceZone;
    /// <summary>
    /// Static, so the choice persists across pane instances. RaceAction sets it when a race is
    /// launched and TierChanged clears it; while it is null, ShowTier uses SelectFirstRace.
    /// </summary>
    private static MapItem.Type? lastChosenType;
    /// <summary>
    /// One-based tier number last passed to ShowTier. While it is null, ShowLastTier falls back to
    /// the player's car tier.
    /// </summary>
    private static int? lastChosenTier;

    /// <summary>
    /// Item currently highlighted; PlayerSelectedRace compares against it to tell a first tap from
    /// a second.
    /// </summary>
    private RaceMapItem lastSelectedRaceItem;

    /// <summary>
    /// One-based tier whose unlock demo still has to play. Setup takes it from RaceManager and
    /// SlowRollFinished clears it.
    /// </summary>
    private int? pendingDemoTier;


    protected override void WillShow()
    {
        base.WillShow();
        // Setup runs once per pane object; later shows only refresh the existing tier items and
        // reselect the remembered tier.
        if (!initialized)
        {
            tierDisplay.Init();
            Setup();
            initialized = true;
        }
        else
        {
            Refresh();
            ShowLastTier();
        }
        raceInfoBar.Refresh();
        list.SnapToCurrentElement();
    }
    protected override void ShowFinished()
    {
        base.ShowFinished();
        // A pending tier demo takes precedence, so the low-fuel offer does not appear on the same
        // opening.
        if (pendingDemoTier != null)
        {
            // Passes the pending tier number minus one to the list's slow roll; for example,
            // pending tier 4 passes 3.
            PlayNewTierDemo(pendingDemoTier.Value - 1);
        }
        else if ((int)PlayerData.Fuel <= 4 && !GameSessionInfo.askedAboutLowFuel && AdManager.Instance.IsVideoReady())
        {
            // The flag is set before the popup opens, so the offer appears at most once while the
            // flag stays set, even if declined.
            GameSessionInfo.askedAboutLowFuel = true;
            CharacterPopup popup = PopupManager.GetCleanCharPopup();
            popup.Init(null);
            popup.SetPic("agent");
            popup.SetLabel("popup_get_fuel");
            popup.SetBody("popup_watch_movie");

            // The grey button has no callback; the orange one calls WatchAdFromPopup.
            popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Grey, null, true, "popup_no_thanks"),
                               new PopupButtonParams(PopupButton.Variant.Orange, WatchAdFromPopup, true));
        }
    }

    /// <summary>
    /// Initializes the MapItemTier list and the tiers inside it.
    /// </summary>
    public void Setup()
    {
        RaceTier[] tierDatas = RaceManager.Instance.GetTierDatas();
        // Tier data i goes to tiers[i], so the tiers array must hold at least as many entries as
        // GetTierDatas returns.
        for (int i = 0; i < tierDatas.Length; i++)
        {
            tiers[i].Init(this);
            tiers[i].CreateItems(tierDatas[i]);
        }

        // The list is initialised only after every tier has its items, and it is moved to the end
        // before ShowTier forces the current element.
        list.Init();
        list.MoveToEnd();

        pendingDemoTier = RaceManager.Instance.GetLowestPendingDemoTier();
        if (pendingDemoTier != null)
        {
            // With a pending demo, the tier before the new one is shown first; for example,
            // pending tier 3 shows tier 2.
            ShowTier(pendingDemoTier.Value - 1);
        }
        else
        {
            ShowLastTier();
        }
    }

    /// <summary>
    /// Show Last Chosen Tier.
    /// </summary>
    public void ShowLastTier()
    {
        // Until the tutorial is done the map always opens on tier 1, overwriting any remembered
        // tier.
        if (!TutorialManager.Instance.IsDone())
            lastChosenTier = 1;
        ShowTier(lastChosenTier != null ? lastChosenTier.Value : CarManager.Instance.CurrentPlayerCarTier);
    }

    /// <summary>
    /// Last chosen race does not carry over to another tier.
    /// </summary>
    public void TierChanged(int tier)
    {
        // Clearing the remembered type makes ShowTier fall through to SelectFirstRace for the new
        // tier.
        lastChosenType = null;
        ShowTier(tier);
    }

    /// <summary>
    /// Selects the given tier and loads its content
    /// </summary>
    public void ShowTier(int tier)
    {
        lastChosenTier = tier;
        raceInfoBar.currentTier = tier;
        currentTierIndex = tier - 1;
        // Only unlocked tiers load data and select a race. A locked tier only switches the bar to
        // its locked state with that tier's boss picture, keeping the previous selection and
        // currentTierData.
        if (tier <= RaceManager.Instance.UnlockedTier)
        {
            currentTierData = RaceManager.Instance.GetTierData(tier);
            if (lastChosenType != null)
                SelectLastRace(currentTierData);
            else
                SelectFirstRace(currentTierData);
            raceInfoBar.SetForUnlocked();
        }
        else
        {
            // GetBossGroup is given the zero-based index, as in SlowRollFinished.
            raceInfoBar.SetForLocked(tier, RaceManager.Instance.GetBossGroup(tier - 1).MainBossMapPicId);
        }

        tierDisplay.SetTier(tier);

        list.ForceCurrentElementIndex(currentTierIndex);
    }

    public void ForceSelect(MapItem.Type mapItemType)
    {
        // Selects the item of the given type without checking whether its group can be raced.
        SelectRace(tiers[currentTierIndex].GetRaceItem(mapItemType));
    }

    public void SelectLastRace(RaceTier raceTier)
    {
        // Each case reselects the remembered type only if its group exists and can be raced; the
        // daily case asks DailyManager instead. Otherwise it falls back to SelectFirstRace.
        // lastChosenType must be non-null here, which ShowTier checks before calling.
        switch (lastChosenType.Value)
        {
            case MapItem.Type.RaceInfluence:
                if (raceTier.influenceRaceGroup != null && raceTier.influenceRaceGroup.CanRace())
                    SelectRace(tiers[currentTierIndex].GetRaceItem(lastChosenType.Value));
                else
                    SelectFirstRace(raceTier);
                break;
            case MapItem.Type.RaceBoss:
                if (raceTier.bossRaceGroup != null && raceTier.bossRaceGroup.CanRace())
                    SelectRace(tiers[currentTierIndex].GetRaceItem(lastChosenType.Value));
                else
                    SelectFirstRace(raceTier);
                break;
            case MapItem.Type.RaceZone:
                if (raceTier.zoneRaceGroup != null && raceTier.zoneRaceGroup.CanRace())
                    SelectRace(tiers[currentTierIndex].GetRaceItem(lastChosenType.Value));
                else
                    SelectFirstRace(raceTier);
                break;
            case MapItem.Type.RaceModified:
                if (raceTier.modifiedGroup != null && raceTier.modifiedGroup.CanRace())
                    SelectRace(tiers[currentTierIndex].GetRaceItem(lastChosenType.Value));
                else
                    SelectFirstRace(raceTier);
                break;
            case MapItem.Type.RaceDaily:
                if (DailyManager.Instance.CanRace())
                    SelectRace(tiers[currentTierIndex].GetRaceItem(lastChosenType.Value));
                else
                    SelectFirstRace(raceTier);
                break;
            case MapItem.Type.RaceLimited:
                if (raceTier.limitedRaceGroup != null && raceTier.limitedRaceGroup.CanRace())
                    SelectRace(tiers[currentTierIndex].GetRaceItem(lastChosenType.Value));
                else
                    SelectFirstRace(raceTier);
                break;
            case MapItem.Type.RaceMaster:
                if (raceTier.masterRaceGroup != null && raceTier.masterRaceGroup.CanRace())
                    SelectRace(tiers[currentTierIndex].GetRaceItem(lastChosenType.Value));
                else
                    SelectFirstRace(raceTier);
                break;
            default:
                SelectFirstRace(raceTier);
                break;
        }
    }

    // Tries to find the least Difficult race to select first
    public void SelectFirstRace(RaceTier raceTier)
    {
        // Master races always take higher priority if they are unlocked, unless its under tier 6, master unlock tier
        if (raceTier.masterRaceGroup != null && raceTier.masterRaceGroup.CanRace()
            && RaceManager.Instance.UnlockedTier > 5)
            SelectRace(tiers[currentTierIndex].GetRaceItem(MapItem.Type.RaceMaster));
        // Else boss races always take priority if there are any bosses left to race
        else if (raceTier.bossRaceGroup != null && raceTier.bossRaceGroup.CanRace())
        {
            // Example: on a tier where UnlockedTier is 4 and a boss can still be raced, the master
            // branch fails on the tier gate and this boss branch wins.
            SelectRace(tiers[currentTierIndex].GetRaceItem(MapItem.Type.RaceBoss));
        }
        // Else influence races take priority if there are any left to race
        else if (raceTier.influenceRaceGroup != null && raceTier.influenceRaceGroup.CanRace())
            SelectRace(tiers[currentTierIndex].GetRaceItem(MapItem.Type.RaceInfluence));
        else if (DailyManager.Instance.CanRace())
            SelectRace(tiers[currentTierIndex].GetRaceItem(MapItem.Type.RaceDaily));
        // Else if modified is available, choose modified
        else if (raceTier.modifiedGroup != null && raceTier.modifiedGroup.CanRace() && RaceManager.Instance.IsModifiedUnlocked())
            SelectRace(tiers[currentTierIndex].GetRaceItem(MapItem.Type.RaceModified));
        // Else if limited is available, choose limited
        else if (raceTier.limitedRaceGroup != null && raceTier.limitedRaceGroup.CanRace() && RaceManager.Instance.IsLimitedUnlocked())
            SelectRace(tiers[currentTierIndex].GetRaceItem(MapItem.Type.RaceLimited));
        // Else go with zone
        else
            SelectRace(tiers[currentTierIndex].GetRaceItem(MapItem.Type.RaceZone));
    }

    /// <summary>
    /// A first tap only selects the item. Tapping the already selected item acts on it, opening the
    /// Daily pane for the daily item and starting the race for any other.
    /// </summary>
    public void PlayerSelectedRace(RaceMapItem raceItem)
    {
        if (lastSelectedRaceItem == raceItem)
        {
            if (raceItem.type == MapItem.Type.RaceDaily)
                MenuControl.instance.ShowPane(PaneType.Daily);
            else
                RaceAction();
        }
        else
        {
            SelectRace(raceItem);
        }
    }

    /// <summary>
    /// Picks the given race type to be shown on screen.
    /// </summary>
    public void SelectRace(RaceMapItem raceItem)
    {
        // Unity's object test treats a destroyed item as absent, so only a live previous item that
        // differs from the new one has its animation stopped.
        if (lastSelectedRaceItem && lastSelectedRaceItem != raceItem)
        {
            lastSelectedRaceItem.ToggleAnim(false);
        }
        raceItem.ToggleAnim(true);

        chosenRaceIndicator.SetItem(raceItem.transform);
        if (!raceItem.IsActive())
        {
            raceItem.SetActive(true);
        }
        // Sets currentChosenRace, which is what RaceAction later launches.
        LoadRaceInfo(raceItem.type);

        lastSelectedRaceItem = raceItem;
    }

    private void LoadRaceInfo(MapItem.Type raceType)
    {
        // Sends the tier's group for the type to the info bar and takes that group's current race
        // as the race to start; any other type leaves both unchanged.
        switch (raceType)
        {
            case MapItem.Type.RaceInfluence:
                raceInfoBar.LoadRace(currentTierData.influenceRaceGroup);
                currentChosenRace = currentTierData.influenceRaceGroup.GetCurrentRace();
                break;
            case MapItem.Type.RaceBoss:
                raceInfoBar.LoadRace(currentTierData.bossRaceGroup);
                currentChosenRace = currentTierData.bossRaceGroup.GetCurrentRace();
                break;
            case MapItem.Type.RaceZone:
                raceInfoBar.LoadRace(currentTierData.zoneRaceGroup);
                currentChosenRace = currentTierData.zoneRaceGroup.GetCurrentRace();
                break;
            case MapItem.Type.RaceModified:
                raceInfoBar.LoadRace(currentTierData.modifiedGroup);
                currentChosenRace = currentTierData.modifiedGroup.GetCurrentRace();
                break;
            case MapItem.Type.RaceDaily:
                raceInfoBar.LoadRace(currentTierData.dailyRaceGroup);
                currentChosenRace = currentTierData.dailyRaceGroup.GetCurrentRace();
                break;
            case MapItem.Type.RaceLimited:
                raceInfoBar.LoadRace(currentTierData.limitedRaceGroup);
                currentChosenRace = currentTierData.limitedRaceGroup.GetCurrentRace();
                break;
            case MapItem.Type.RaceMaster:
                raceInfoBar.LoadRace(currentTierData.masterRaceGroup);
                currentChosenRace = currentTierData.masterRaceGroup.GetCurrentRace();
                break;
            default:
                break;
        }
    }

    public void ZoneRankChosen(ZoneRaceData.Rank rank)
    {
        // Changing the zone rank changes which race the zone group reports as current, so the
        // chosen race is read again before the bar refreshes.
        ZoneRaceGroup group = currentTierData.zoneRaceGroup;
        group.SetRank(rank);
        currentChosenRace = group.GetCurrentRace();
        raceInfoBar.Refresh();
    }

    public override void Refresh()
    {
        base.Refresh();
        raceInfoBar.Refresh();
        foreach (MapTier tier in tiers)
        {
            tier.Refresh();
        }
        // Refresh reschedules itself through SetupDailyRefresh, so it keeps rerunning while a
        // daily cooldown remains.
        SetupDailyRefresh();
    }

    private void SetupDailyRefresh()
    {
        // Example: a cooldown of 90 seconds reruns Refresh in 90 seconds; at 0 or below, any
        // pending rerun is cancelled.
        int cooldown = DailyManager.Instance.CooldownSeconds;
        if (cooldown <= 0)
        {
            this.CancelInvoke(Refresh);
        }
        else
        {
            this.Reinvoke(Refresh, cooldown);
        }
    }

    public void PlayNewTierDemo(int tier)
    {
        // Input stays suppressed until SlowRollFinished clears it.
        MenuControl.InputSuppressed = true;
        list.SlowRoll(tier, 5);
    }


    public void SlowRollFinished()
    {
        MenuControl.InputSuppressed = false;
        // The tier reported and the boss shown come from currentTierIndex at the moment the roll
        // ends. For example, index 2 marks tier 3's demo as shown and uses the body key
        // tier3_boss_hello.
        RaceManager.Instance.ShownDemoForTier(currentTierIndex+1);
        pendingDemoTier = null;
        CharacterPopup popup = PopupManager.GetCleanCharPopup();
        // Closing the boss greeting by either route leads to InformAboutNewModes.
        popup.Init(InformAboutNewModes);
        popup.SetPic(RaceManager.Instance.GetBossGroup(currentTierIndex).MainBossMapPicId);
        popup.SetLabel("popup_boss_hello_label");
        popup.SetBody("tier" + (currentTierIndex+1) + "_boss_hello");
        popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Orange, InformAboutNewModes, true));
    }

    private void InformAboutNewModes()
    {
        CharacterPopup popup = null;
        // Only tiers 3 and 2 announce a mode, modified and limited respectively; other tiers show
        // nothing more.
        switch(currentTierIndex + 1) {
            case 3:
                popup = PopupManager.GetCleanCharPopup();
                popup.Init(null);
                popup.SetPic("agent");
                popup.SetLabel("popup_boss_hello_label");
                popup.SetBody("popup_unlocked_modified");
                popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Orange, null, true));
                break;
            case 2:
                popup = PopupManager.GetCleanCharPopup();
                popup.Init(null);
                popup.SetPic("agent");
                popup.SetLabel("popup_boss_hello_label");
                popup.SetBody("popup_unlocked_limited");
                popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Orange, null, true));
                break;
        }
    }
    #region Actions

    private void WatchAdFromPopup()
    {
        if (Connectivity.IsInternetConnected())
        {
            if (AdManager.Instance.IsVideoReady())
            {
                // Removing before adding keeps at most one subscription, so repeated taps cannot
                // add fuel twice for one reward.
                AdManager.RewardedVideoReceivedRewardEvent -= AdRewardReceived;
                AdManager.RewardedVideoReceivedRewardEvent += AdRewardReceived;
                AdManager.Instance.TryShowVideo();
            }
            else
            {
                PopupManager.CreateNoVideoPopup();
            }
        }
        else
        {
            PopupManager.CreateNoNetPopup();
        }
    }

    private void AdRewardReceived()
    {
        // One-shot: it unsubscribes before adding one fuel, so later rewards do not add fuel
        // through this handler.
        AdManager.RewardedVideoReceivedRewardEvent -= AdRewardReceived;
        PlayerData.AddFuel(1, false);
    }

    public void RaceAction()
    {
        // With nothing selected this only selects the first available race; it does not start a
        // race.
        if (!lastSelectedRaceItem)
        {
            SelectFirstRace(currentTierData);
        }
        else
        {
            if (lastSelectedRaceItem.type == MapItem.Type.RaceDaily)
                MenuControl.instance.ShowPane(PaneType.Daily);
            else
            {
                // Remembered only when a race is actually launched, so ShowTier can reselect this
                // type the next time the map opens.
                lastChosenType = lastSelectedRaceItem.type;

                // Multiplayer is tried first; a single race starts when multiplayer cannot be used
                // or GoRaceMultiplayer returns false.
                if (!MultiplayerController.CanUseMultiplayer() ||
                    !MultiplayerController.GoRaceMultiplayer(currentChosenRace))
                {
                    MenuControl.instance.GoRace(currentChosenRace);
                }
            }
        }
    }

    #endregion

    private void OnEnable()
    {
        // make sure we refresh once the player is authenticated
        GameServices.PlayerAuthdEvent += PlayerAuthenticated;
    }

    private void OnDisable()
    {
        // Also drops a pending ad reward handler if the pane is disabled before the reward
        // arrives.
        AdManager.RewardedVideoReceivedRewardEvent -= AdRewardReceived;
        GameServices.PlayerAuthdEvent -= PlayerAuthenticated;
    }

    private void PlayerAuthenticated()
    {
        Refresh();
    }
}
