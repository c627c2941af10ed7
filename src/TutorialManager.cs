/*
 * Drives a lazily created singleton tutorial made of one main step sequence plus four side tracks:
 * upgrade, mechanic, customize and nitro. Game code reports progress through
 * TutorialEventCompleted, which moves the steps forward and usually saves them. Each menu pane
 * load calls PaneLoaded through MenuControl.PaneLoadedEvent, and PaneLoaded shows agent popups,
 * unlocks tier-1 races and narrows the allowed actions to fit the current steps. Progress is
 * stored as one dot-separated string of enum integers under a single SaveManager key and restored
 * by Load during Init. Refresh replays PaneLoaded for the last pane, so a step change can show its
 * popup without waiting for navigation.
 */
using System;
using UnityEngine;


public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Assigned only by Create. The Instance getter calls Create on first access.
    /// </summary>
    private static TutorialManager instance;
    
    /// <summary>
    /// Raised by every ChangeStep call, and also by hand when the upgrade or mechanic track changes
    /// in a way listeners should see.
    /// </summary>
    public static event Action StepChangedEvent;
    
    /// <summary>
    /// SaveManager key for the five step values.
    /// </summary>
    private const string PrefsKey = "Tut";

    public static TutorialManager Instance
    {
        get
        {
            if (instance == null) {
                // The first read of Instance spawns the component and runs Load, so simply reading
                // it can lock or unlock tier-1 races.
                Create();
            }
            
            return instance;
        }
    }
    
    public TutorialStep Step { get; private set; }
    public UpgradeTutorialStep UpgradeStep { get; private set; }
    public MechanicTutorialStep MechanicStep { get; private set; }
    public CustomizeTutorialStep CustomizeStep { get; private set; }
    public NitroTutorialStep NitroStep { get; private set; }

    /// <summary>
    /// When non-null and non-empty, this is the whitelist of action names that IsActionRestricted
    /// lets through. Null means nothing is restricted.
    /// </summary>
    string[] possibleActions;
    /// <summary>
    /// The last pane PaneLoaded handled, which Refresh replays. While it is null, Refresh does
    /// nothing.
    /// </summary>
    private PaneType? currentPaneType = null;
    
    private bool carCashReceived = false;

    /// <summary>
    /// The popup last opened by ShowAgent or ShowPopup. While it is open and not closing,
    /// PaneLoaded is skipped, so popups don't stack.
    /// </summary>
    Popup activePopup;

    public int timesFailedPerfectStart = 0;
    
    public int timesFailedOpponentRace = 0;

    /// <summary>
    /// When true, the opening agent popup also offers a "no thanks" button that runs SkipTutorial.
    /// </summary>
    private bool tutorialSkipActive = false;

    public static void Create()
    {
        // Returns early when a live instance exists, so repeat calls neither spawn a second
        // component nor subscribe to pane loads twice.
        if (instance) {
            return;
        }
        
        instance = CreationHelper.SpawnScriptInstance<TutorialManager>(PersistentAnchor.Get());
        // Init runs right after instance is assigned, so code reached from Load that reads
        // Instance finds this object instead of creating another.
        instance.Init();
    }
    
    void Init() {
        // From here on, every menu pane load runs PaneLoaded.
        MenuControl.PaneLoadedEvent += PaneLoaded;
        
        Load();
    }

    public void Save() {
        // Only the stored value is remapped; Step itself keeps its current value.
        var savedStep = Step;
        switch (savedStep)
        {
            // If that step happens in the game we want to return to the one before the race once we start it again.
            // Necessary because race is not a pane/cutscene and we do not return to the last pane.
            case TutorialStep.BossRaceExplained: savedStep = TutorialStep.BossRace; break;
            case TutorialStep.DailyRaceExplained: savedStep = TutorialStep.DailyRace; break;
            case TutorialStep.InfluenceRaceExplained: savedStep = TutorialStep.InfluenceRace; break;
            case TutorialStep.ZoneRaceExplained: 
            // ZoneRaceStarted also falls back to ZoneRace, so the started step is never written as
            // it is.
            case TutorialStep.ZoneRaceStarted: savedStep = TutorialStep.ZoneRace; break;
        }
        // Field order is main step, upgrade, mechanic, customize, nitro, for example "12.3.1.0.2".
        // Load reads the fields by these positions, so the order must not change.
        SaveManager.Instance.SetString(PrefsKey, (int) savedStep + "." + (int) UpgradeStep + "." +
                                                 (int) MechanicStep + "." + (int) CustomizeStep + "." + (int) NitroStep);
    }
    
    public void Load() {
        
        var saveString = SaveManager.Instance.GetString(PrefsKey);
        if (!String.IsNullOrEmpty(saveString))
        {
            // Index 0 is the main step, 1 the upgrade track, and 2 to 4 the mechanic, customize
            // and nitro tracks.
            string[] fields = saveString.Split('.');
            Step = (TutorialStep) int.Parse(fields[0]);
            UpgradeStep = (UpgradeTutorialStep) int.Parse(fields[1]);
            // A stored NotStartedCompat is turned into NotStarted, so the pane handling below
            // never meets it.
            if (UpgradeStep == UpgradeTutorialStep.NotStartedCompat)
            {
                UpgradeStep = UpgradeTutorialStep.NotStarted;
            }

            // A save with only two fields leaves the mechanic, customize and nitro tracks at the
            // values they already hold.
            if (fields.Length > 2)
            {
                MechanicStep = (MechanicTutorialStep) int.Parse(fields[2]);
                CustomizeStep = (CustomizeTutorialStep) int.Parse(fields[3]);
                NitroStep = (NitroTutorialStep) int.Parse(fields[4]);
            }
            
            // A stored NotStarted restarts the tutorial just like a missing save.
            if (Step == TutorialStep.NotStarted) {
                StartTutorial();
                return;
            }
            
            // While the tutorial is unfinished, tier 1 is cut down to the Limited and Modified
            // races. Refresh replays the last pane only if one has already loaded.
            if (!IsDone()) {
                RaceManager.Instance.GetTierData(1).LockAllRaces();
                RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Limited);
                RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Modified);
                Refresh();
            } else {
                RaceManager.Instance.GetTierData(1).UnlockAllRaces();
            }
        } else {
            StartTutorial();
        }
    }

    /// <summary>
    /// Begins at ChooseName without saving; the NameChosen event writes the first save.
    /// </summary>
    private void StartTutorial() {
        ChangeStep(TutorialStep.ChooseName);
        
        RaceManager.Instance.GetTierData(1).LockAllRaces();
        RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Limited);
        RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Modified);
    }

    /// <summary>
    /// Only ever unlocks races. It never changes a step or locks anything.
    /// </summary>
    public void RefreshTut() {
        if (IsDone()) {
            RaceManager.Instance.GetTierData(1).UnlockAllRaces();
        }
    }
    
    /// <summary>
    /// Does not save, so callers that need the step to persist call Save afterwards.
    /// MovePlayerToDealer and DebugSetStep assign Step directly and raise no event.
    /// </summary>
    void ChangeStep(TutorialStep step) {
        Step = step;
        
        StepChangedEvent?.Invoke();
    }

    public bool StepIsDone(TutorialStep step) {
        // Compares the underlying enum numbers, so the result only follows tutorial order as far
        // as TutorialStep's numeric order does.
        return Step >= step;
    }

    public bool IsDone() {
        return Step == TutorialStep.TutorialFinished;
    }
    
    public bool IsActionRestricted(string action)
    {
        if (IsDone()) {
            return false;
        }

        // When a restriction is made, this array contains the actions that are allowed
        if (possibleActions != null && possibleActions.Length > 0)
        {
            // The match is exact and case-sensitive. With the buy-car whitelist, "buy_car" is
            // allowed (false) and any name not in the list is restricted (true).
            return !Array.Exists(possibleActions, (string a) => { return a == action; });
        }

        return false;
    }
    
    /// <summary>
    /// The central transition table. Most cases act only when the current step is the expected
    /// source step, so repeated or late events are ignored. The three race-result cases right after
    /// NameChosen, and FinishedRaceAfterRanking, don't check the current step.
    /// </summary>
    public void TutorialEventCompleted(TutorialEvent tutorialEvent)
    {
        switch (tutorialEvent)
        {
            case TutorialEvent.NameChosen:
                ChangeStep(TutorialStep.Start);
                Save();
                // Refresh lets the Start popup appear on the pane already showing.
                Refresh();
                break;
            
            case TutorialEvent.SoloRaceFinished: 
                // The race-result steps here are not saved, so they persist only if some later
                // Save runs before the app closes.
                ChangeStep(TutorialStep.InitialOpponentRace);
                break;
                
            case TutorialEvent.FirstRaceFinishedLoss:
                ChangeStep(TutorialStep.InitialOpponentRaceLost);
                break;
            
            case TutorialEvent.FirstRaceFinishedWin:
                ChangeStep(TutorialStep.BuyCar);
                break;
            
            // Accepts either buy-car step, then moves the main line to the zone race and starts
            // the customize track.
            case TutorialEvent.CarBought: {
                if (Step == TutorialStep.BuyCar || Step == TutorialStep.BuyCarReceivedMoney) {
                    // Done with the car stuff, go on to racing plus associated things
                    ChangeStep(TutorialStep.ZoneRace);
                    CustomizeStep = CustomizeTutorialStep.Started;
                        
                    Save();
                    Refresh();
                }
                break;
            }

            case TutorialEvent.ZoneRaceStarted: {
                // No need to deal with it here, just skip directly to the race
                if (Step == TutorialStep.ZoneRace || Step == TutorialStep.ZoneRaceExplained) {
                    // Save maps this step back to ZoneRace, so after a restart the player sees the
                    // zone race intro flow again.
                    ChangeStep(TutorialStep.ZoneRaceStarted);
                }
                break;
            }
            
            case TutorialEvent.ZoneRaceWon:
            case TutorialEvent.ZoneRaceLost: {
                // Any of the three zone race steps is accepted. The event decides whether the
                // result step is won or lost.
                if (Step == TutorialStep.ZoneRace || Step == TutorialStep.ZoneRaceExplained || Step == TutorialStep.ZoneRaceStarted) {
                    ChangeStep(tutorialEvent == TutorialEvent.ZoneRaceWon ? TutorialStep.ZoneRaceWon : TutorialStep.ZoneRaceLost);
                    
                    Save();
                }
                break;
            }
                
            case TutorialEvent.BossRaceWon:
            {
                // Boss race results are accepted from the plain or the explained step only.
                if (Step == TutorialStep.BossRace || Step == TutorialStep.BossRaceExplained) {
                    ChangeStep(TutorialStep.BossRaceWon);
                    Save();
                }
                break;
            }
            case TutorialEvent.BossRaceLost:
            {
                if (Step == TutorialStep.BossRace || Step == TutorialStep.BossRaceExplained) {
                    ChangeStep(TutorialStep.BossRaceLost);
                    Save();
                }
                break;
            }

            case TutorialEvent.InfluenceRaceWon:
            {
                if (Step == TutorialStep.InfluenceRace || Step == TutorialStep.InfluenceRaceExplained) {
                    ChangeStep(TutorialStep.InfluenceRaceWon);
                    Save();
                }
                break;
            }
            
            // We send him to a Boss race in all cases, win or lose
            case TutorialEvent.InfluenceRaceLost: {
                // A loss goes straight to BossRace and starts the mechanic track. A win first goes
                // to InfluenceRaceWon, and only the InfluenceRaceCongratulated event, fired from
                // the popup chain in PaneLoaded, makes the same move to BossRace.
                if (Step == TutorialStep.InfluenceRace || Step == TutorialStep.InfluenceRaceExplained) {
                    MechanicStep = MechanicTutorialStep.Started;
                    ChangeStep(TutorialStep.BossRace);
                    Save();
                    Refresh();
                }
                break;
            }
            
            case TutorialEvent.InfluenceRaceCongratulated:
            {
                if (Step == TutorialStep.InfluenceRaceWon) {
                    MechanicStep = MechanicTutorialStep.Started;
                    ChangeStep(TutorialStep.BossRace);
                    Save();
                    Refresh();
                }
                break;
            }
                
            case TutorialEvent.MechanicVisited: {
                // Moves on to the daily race after a mechanic visit during the visit steps.
                if (Step == TutorialStep.VisitMechanic || Step == TutorialStep.VisitMechanicExplained) {
                    ChangeStep(TutorialStep.DailyRace);
                        
                    Save();
                }
                break;
            }
            
            case TutorialEvent.DailyRaceFinished: {
                if (Step == TutorialStep.DailyRace || Step == TutorialStep.DailyRaceExplained) {
                    // Refresh's PaneLoaded pass on TutorialFinished clears the action whitelist.
                    ChangeStep(TutorialStep.TutorialFinished);
                    
                    Refresh();
                    Save();
                }
                break;
            }
            
            case TutorialEvent.NitroBought:
                // A second purchase, or one after the track is finished, changes nothing and
                // doesn't save again.
                if (NitroStep != NitroTutorialStep.Finished && NitroStep != NitroTutorialStep.Bought) {
                    NitroStep = NitroTutorialStep.Bought;
                    Save();
                }
                break;
            
            case TutorialEvent.NitroUsed:
                if (NitroStep != NitroTutorialStep.Finished) {
                    NitroStep = NitroTutorialStep.Finished;
                    Save();
                }
                break;
                
            case TutorialEvent.FreeMechanicUsed: {
                // Finishes the mechanic track whether or not its intro popup was shown yet.
                if (MechanicStep == MechanicTutorialStep.Explained || MechanicStep == MechanicTutorialStep.Started) {
                    MechanicStep = MechanicTutorialStep.Finished;
                    Save();
                }
                break;
            }
            
            case TutorialEvent.CustomizeColorChanged: {
                // The customize track goes Started, then ChangedColor, then ChangedDecal, then
                // Finished. A decal change only counts after a color change.
                if (CustomizeStep == CustomizeTutorialStep.Started) {
                    CustomizeStep = CustomizeTutorialStep.ChangedColor;
                    Save();
                }
                break;
            }
            
            case TutorialEvent.CustomizeDecalChanged: {
                if (CustomizeStep == CustomizeTutorialStep.ChangedColor) {
                    CustomizeStep = CustomizeTutorialStep.ChangedDecal;
                    Save();
                }
                break;
            }
            
            case TutorialEvent.CustomizeDecalBought: {
                // Buying a decal finishes the track from any unfinished value.
                if (CustomizeStep != CustomizeTutorialStep.Finished) {
                    CustomizeStep = CustomizeTutorialStep.Finished;
                    Save();
                }
                break;
            }
            
            case TutorialEvent.CustomizeLeft: {
                // In case he bought nothing
                if (CustomizeStep == CustomizeTutorialStep.ChangedDecal) {
                    CustomizeStep = CustomizeTutorialStep.Finished;
                    Save();
                }
                break;
            }
            
            case TutorialEvent.LostARace:
                // Only the first recorded loss starts the upgrade track. Later losses leave it
                // alone.
                if (UpgradeStep == UpgradeTutorialStep.NotStarted) {
                    UpgradeStep = UpgradeTutorialStep.Started;
                    Save();
                }
                break;
            
            case TutorialEvent.UpgradesEntered:
                // Entering upgrades marks the track explained even if the intro popup never
                // appeared.
                if (UpgradeStep == UpgradeTutorialStep.NotStarted 
                    || UpgradeStep == UpgradeTutorialStep.NotStartedCompat
                    || UpgradeStep == UpgradeTutorialStep.Started) {
                    UpgradeStep = UpgradeTutorialStep.Explained;
                    Save();
                }
                break;
            
            case TutorialEvent.UpgradeChanged:
                if (UpgradeStep == UpgradeTutorialStep.Explained) {
                    UpgradeStep = UpgradeTutorialStep.Changed;
                    Save();
                    // Side tracks don't go through ChangeStep, so listeners are notified here by
                    // hand.
                    StepChangedEvent?.Invoke();
                }
                break;

            case TutorialEvent.UpgradeBought:
                // Any purchase before Finished sets Upgraded, even from NotStarted, skipping
                // Explained and Changed. The next Main pane load then shows the outro and finishes
                // the track.
                if (UpgradeStep != UpgradeTutorialStep.Finished) {
                    UpgradeStep = UpgradeTutorialStep.Upgraded;
                    Save();
                }
                break;
            
            case TutorialEvent.FinishedRaceAfterRanking:
                // Counts races after the boss result: Zero, then One, then Two, then on to
                // DailyRace. Save runs on every such event, even when the step was none of these.
                if (Step == TutorialStep.ZeroRacesAfterRanking) {
                    ChangeStep(TutorialStep.OneRaceAfterRanking);
                } else if (Step == TutorialStep.OneRaceAfterRanking) {
                    ChangeStep(TutorialStep.TwoRacesAfterRanking);
                } else if (Step == TutorialStep.TwoRacesAfterRanking) {
                    ChangeStep(TutorialStep.DailyRace);
                }

                Save();
                break;
                
            default:
                break;
        }   
    }
    
    void Refresh()
    {
        // Replays the handler for the cached pane so the current step's popup or unlocks apply at
        // once.
        if (currentPaneType != null) {
            PaneLoaded(currentPaneType.Value);
        }
    }
    
    void PaneLoaded(PaneType paneType)
    {
        // A destroyed popup counts as none. The early return also skips updating currentPaneType,
        // so the cached pane stays the previous one.
        if (activePopup && !activePopup.willClose) {
            return;
        }
        
        switch(Step) {
            case TutorialStep.Start:
                if (paneType == PaneType.Main) {
                    if (tutorialSkipActive)
                    {
                        ShowAgent("popup_okay", StartSoloRace, "popup_no_thanks", SkipTutorial, "tutorial_agent_youre_new");
                    }
                    else
                    {
                        ShowAgent("popup_okay", StartSoloRace, "tutorial_agent_youre_new");
                    }
                    
                    // The step leaves Start once the popup is shown, so loading Main again doesn't
                    // repeat the intro.
                    ChangeStep(TutorialStep.SoloRace);
                }
                break;
                
            case TutorialStep.InitialOpponentRace:
                if (paneType == PaneType.Main) {
                    // The step doesn't change here, so this popup comes back on every Main load
                    // until a race result arrives.
                    ShowAgent("popup_okay", StartFirstRace, "tutorial_agent_try_opponent");
                }
                break;
                
            case TutorialStep.InitialOpponentRaceLost:
                if (paneType == PaneType.Main) {
                    // The first button gives up the retry and moves to the car purchase. The
                    // second starts the opponent race again.
                    ShowAgent("popup_no_thanks", FirstRaceRetryRejected, "popup_sure", StartFirstRace, "tutorial_agent_try_again");
                }
                break;
            
            case TutorialStep.BuyCar:
            case TutorialStep.BuyCarReceivedMoney:
                if (paneType == PaneType.Main) {
                    // The popup appears only on Main, but the whitelist below is set on every pane
                    // load during the buy-car steps.
                    ShowAgent("popup_okay", MovePlayerToDealer, "tutorial_agent_buy_car");
                }
                
                // Restrict the allowed actions to a more narrow selection
                possibleActions = new string[]
                {
                    "buy_car",
                    "cycle_car",
                    "change_color",
                    "change_car",
                    "escape_shop",
                    "shop_item",
                    "shop_button",
                };
                break;
            
            case TutorialStep.ZoneRace:
                if (paneType == PaneType.Main) {
                    // We unlock the race already at the main pane to make it load faster
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Zone);
                }
                // On the map, the zone race is selected and explained once, then the step moves on
                // so the intro doesn't repeat.
                if (paneType == PaneType.Map) {
                    MenuControl.instance.mapPane.ForceSelect(MapItem.Type.RaceZone);
                    ShowAgent("popup_okay", null, "tutorial_agent_zone_race_intro");
                    ChangeStep(TutorialStep.ZoneRaceExplained);
                }
                
                // Leaving the buy-car steps clears the whitelist.
                possibleActions = null;
                break;
            
            case TutorialStep.BossRace:
            case TutorialStep.BossRaceExplained:
                if (paneType == PaneType.Main) {
                    // We unlock it here already to make it load faster
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Zone);
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Boss);
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Influence);
                }
                if (paneType == PaneType.Map) {
                    // No popup here. The boss race is forced as the map selection on every map
                    // load during these steps.
                    MenuControl.instance.mapPane.ForceSelect(MapItem.Type.RaceBoss);
                }
                
                possibleActions = null;
                break;
                
            case TutorialStep.BossRaceWon:
            case TutorialStep.BossRaceLost:
                if (paneType == PaneType.Main) {
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Zone);
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Boss);
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Influence);
                    
                    // A boss result seen on Main starts the after-ranking count. This change is
                    // not saved until FinishedRaceAfterRanking runs.
                    ChangeStep(TutorialStep.ZeroRacesAfterRanking);
                }
                possibleActions = null;
                break;
            
            case TutorialStep.ZoneRaceWon:
            case TutorialStep.ZoneRaceLost:
                if (paneType == PaneType.Main) {
                    // We unlock it here already to make it load faster
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Zone);
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Influence);
                }
                if (paneType == PaneType.Map) {
                    // The step moves to InfluenceRace only when the player presses okay. Refresh
                    // then replays the map pane, which shows the influence race intro.
                    ShowAgent("popup_okay", delegate {
                            ChangeStep(TutorialStep.InfluenceRace);
                            Refresh();
                        }, 
                        Step == TutorialStep.ZoneRaceWon ? "tutorial_agent_boss_won" : "tutorial_agent_boss_failed");
                }
                
                possibleActions = null;
                break;
            
            case TutorialStep.InfluenceRace:
                if (paneType == PaneType.Main) {
                    // We unlock it here already to make it load faster
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Zone);
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Influence);
                }
                if (paneType == PaneType.Map) {
                    MenuControl.instance.mapPane.ForceSelect(MapItem.Type.RaceInfluence);
                    // Uses the rival character picture instead of the agent.
                    ShowPopup("rivalrace_1", "popup_okay", null, "tutorial_agent_inf_race_intro");
                    ChangeStep(TutorialStep.InfluenceRaceExplained);
                }
                
                possibleActions = null;
                break;
            
            case TutorialStep.InfluenceRaceExplained:
                if (paneType == PaneType.Map) {
                    MenuControl.instance.mapPane.ForceSelect(MapItem.Type.RaceInfluence);
                }
                
                possibleActions = null;
                break;
            
            case TutorialStep.InfluenceRaceWon:
                if (paneType == PaneType.Main) {
                    // A popup chain: the rival popup, then the agent popup, then the
                    // congratulation event that moves to BossRace, then the daily rewards pane if
                    // the menu still exists.
                    ShowPopup("rivalrace_1", "popup_ok", delegate { 
                        ShowAgent("popup_okay", delegate {
                                TutorialEventCompleted(TutorialEvent.InfluenceRaceCongratulated);
                                
                                if (MenuControl.instance) {
                                    MenuControl.instance.ShowPane(PaneType.DailyRewards, true);
                                }
                            },
                            "tutorial_agent_after_first_zone_race");
                    }, "tutorial_agent_inf_race_won");
                }
                break;

            case TutorialStep.ZeroRacesAfterRanking:
            case TutorialStep.OneRaceAfterRanking:
            case TutorialStep.TwoRacesAfterRanking:
                if (paneType == PaneType.Main) {
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Zone);
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Boss);
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Influence);
                    // Besides unlocking the races, this also turns on the tier-1 mechanic.
                    RaceManager.Instance.GetTierData(1).MechanicUnlocked = true;
                }
                possibleActions = null;
                break;
                
            case TutorialStep.DailyRace:
                if (paneType == PaneType.Main) {
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Zone);
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Boss);
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Influence);
                    RaceManager.Instance.GetTierData(1).MechanicUnlocked = true;
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Daily);
                }
                if (paneType == PaneType.Map) {
                    // Map applies the same unlocks as Main, then selects and explains the daily
                    // race once by moving to DailyRaceExplained.
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Zone);
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Boss);
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Influence);
                    RaceManager.Instance.GetTierData(1).MechanicUnlocked = true;
                    RaceManager.Instance.GetTierData(1).UnlockRace(RaceVariant.Daily);
                    
                    MenuControl.instance.mapPane.ForceSelect(MapItem.Type.RaceDaily);
                    ShowAgent("popup_okay", null, "tutorial_agent_daily_race_intro");
                    ChangeStep(TutorialStep.DailyRaceExplained);
                }
                
                possibleActions = null;
                break;
            
            case TutorialStep.DailyRaceExplained:
                if (paneType == PaneType.Map) {
                    MenuControl.instance.mapPane.ForceSelect(MapItem.Type.RaceDaily);
                }
                
                possibleActions = null;
                break;
                
            case TutorialStep.TutorialFinished:
                possibleActions = null;
                break;
            
        }
        
        // Runs after the main-step switch on every pane load. A value without a case throws, so a
        // new UpgradeTutorialStep member needs a case here. NotStartedCompat has none because Load
        // converts it first.
        switch (UpgradeStep) {
            case UpgradeTutorialStep.NotStarted:
                if (paneType == PaneType.Upgrades) {
                    // Opening upgrades before any loss skips the intro entirely.
                    UpgradeStep = UpgradeTutorialStep.Explained;
                    Save();
                }
                break;
            
            case UpgradeTutorialStep.Started:
                if (paneType == PaneType.Map) {
                    ShowAgent("popup_okay", delegate {
                        if(MenuTutorialItems.instance != null)
                        {
                            MenuTutorialItems.instance.Refresh();
                        }
                    },"tutorial_agent_upgrade_intro");
                    // Marked explained right after the popup opens, so the intro shows once
                    // whether or not the button is pressed.
                    UpgradeStep = UpgradeTutorialStep.Explained;
                    Save();
                }
                break;
                    
            case UpgradeTutorialStep.Explained:
            case UpgradeTutorialStep.Changed:
                // No action to do, we wait for the player to upgrade first
                break;
                
            case UpgradeTutorialStep.Upgraded:
                if(paneType == PaneType.Main)
                {
                    // Set to Finished before the popup opens, so the outro shows only once.
                    UpgradeStep =  UpgradeTutorialStep.Finished;
                    ShowAgent("popup_okay", delegate {
                            if(MenuTutorialItems.instance != null)
                            {
                                MenuTutorialItems.instance.Refresh();
                            }
                        },"tutorial_agent_upgrade_outro");
                    Save();
                }
                break;
            
            case UpgradeTutorialStep.Finished:
                break;
            
            default:
                throw new ArgumentOutOfRangeException(UpgradeStep.ToString());
        }
        
        // Only Started acts: on Map it offers the nitro intro with a second button that opens
        // upgrades, then records Asked so the question comes once.
        switch(NitroStep) {
            case NitroTutorialStep.NotStarted:
                break;
            
            case NitroTutorialStep.Started:
                if (paneType == PaneType.Map) {
                    ShowAgent("popup_no_thanks", null, "popup_ok", MenuControl.instance.ShowUpgrades, "tutorial_agent_nitro_intro");
                    NitroStep = NitroTutorialStep.Asked;
                    Save();
                }
                break;
                
            case NitroTutorialStep.Asked:
                break;
            
            // User has to use it now
            case NitroTutorialStep.Bought:
                break;
            
            case NitroTutorialStep.Finished:
                break;
            
            default:
                throw new ArgumentOutOfRangeException(NitroStep.ToString());
        }
        
        // The mechanic intro shows the first time the mechanic pane opens while the track is
        // Started.
        if (MechanicStep == MechanicTutorialStep.Started) {
            if (paneType == PaneType.Mechanic) {
                ShowPopup("mechanic", "popup_ok", null, "tutorial_mechanic_intro");
                MechanicStep = MechanicTutorialStep.Explained;
                Save();
                StepChangedEvent?.Invoke();
            }
        }

        // I just cache it here at last for popups that occur while the menu it off, standard popups that happen immediately.
        currentPaneType = paneType;
    }

    public void RaceLoaded() {
        // Goes through Instance, so calling it creates the manager if needed.
        if (Instance.Step == TutorialStep.SoloRace) {
            Analytics.ReportFirebaseEvent("race_tutorial_1");
        }
    }
    
    public void WillQuickRestartRace() {
        // Counts quick restarts of the first two tutorial races. PlayerWonRace reports these
        // counts.
        if (Step == TutorialStep.SoloRace) {
            GameAnalytics.timesRestartedSoloRace++;
        } else if (Step == TutorialStep.InitialOpponentRace) {
            GameAnalytics.timesRestartedInitialOpponentRace++;
        }
    }
    
    public void PlayerWonRace(RaceVariant variant)
    {
        switch (Step)
        {
            case TutorialStep.SoloRace:
                // Sends the restart count gathered for this race along with the event.
                Analytics.ReportFirebaseEvent("gear_change_fail_tutorial_first_race", "repeat_tutorial_race_1", GameAnalytics.timesRestartedSoloRace);
                break;
            case TutorialStep.InitialOpponentRace:
                Analytics.ReportFirebaseEvent("gear_change_fail_tutorial_second_race", "repeat_tutorial_race_2", GameAnalytics.timesRestartedInitialOpponentRace);
                break;
            case TutorialStep.ZoneRace:
            case TutorialStep.ZoneRaceStarted:
            case TutorialStep.ZoneRaceExplained:
                Analytics.ReportFirebaseEvent("tutorial_race3_win", "lose_amount_race_3_win", GameAnalytics.timesLostFirstStreetRace);
                break;
            case TutorialStep.InfluenceRace:
            case TutorialStep.InfluenceRaceExplained:
                // Counts only the influence race, not other races run during these steps.
                if (variant == RaceVariant.Influence)
                {
                    Analytics.ReportFirebaseEvent("tutorial_ladder_win", "lose_amount_race_ladder_win", GameAnalytics.timesLostFirstRankingRace);
                }
                break;
        }
    }

    public void PlayerLostRace(RaceVariant variant) {
        switch (Step) {
            case TutorialStep.InitialOpponentRace:
                // A loss in the opponent race also adds to its restart count.
                GameAnalytics.timesRestartedInitialOpponentRace += 1;
                break;
            
            case TutorialStep.ZoneRace:
            case TutorialStep.ZoneRaceStarted:
            case TutorialStep.ZoneRaceExplained:
                GameAnalytics.timesLostFirstStreetRace++;
                break;
            
            case TutorialStep.InfluenceRace:
            case TutorialStep.InfluenceRaceExplained:
                if (variant == RaceVariant.Influence) {
                    // These loss counts are reported either by PlayerWonRace on a win or by
                    // AppWillQuit if the race is left unresolved.
                    GameAnalytics.timesLostFirstRankingRace++;
                }
                break;
        }
    }
    
    // Popups
    
    void ShowMechanic(string buttonLabelId, Action buttonAction, string bodyId, params string[] bodyParams)
    {
        ShowPopup("mechanic", buttonLabelId, buttonAction, bodyId, bodyParams);
    }

    /// <summary>
    /// Single-button variant that uses the agent picture.
    /// </summary>
    void ShowAgent(string buttonLabelId, Action buttonAction, string bodyId, params string[] bodyParams)
    {
        ShowPopup("agent", buttonLabelId, buttonAction, bodyId, bodyParams);
    }

    // Shows agent, with a third parameter for the cancel button label.
    void ShowAgent(string buttonLabelId, Action buttonAction, string buttonLabelId2, Action buttonAction2, string bodyId, params string[] bodyParams) {
        // Both buttons are green. Init receives the first button's action.
        var popup = PopupManager.GetCleanCharPopup();
        popup.Init(buttonAction);
        popup.SetBody(bodyId, bodyParams);
        popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Green, buttonAction, true, buttonLabelId), new PopupButtonParams(PopupButton.Variant.Green, buttonAction2, true, buttonLabelId2));
        popup.SetPic("agent");

        // Kept so PaneLoaded waits until this popup is closing.
        activePopup = popup;
    }

    void ShowPopup(string charName, string buttonLabelId, Action buttonAction, string bodyId, params string[] bodyParams) {
        var popup = PopupManager.GetCleanCharPopup();
        popup.Init(buttonAction);
        popup.SetBody(bodyId, bodyParams);
        popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Green, buttonAction, true, buttonLabelId));
        popup.SetPic(charName);

        activePopup = popup;
    }
    
    // Actions
    
    void StartSoloRace() {
        // The opening race has no opponent and uses a fixed player car.
        TutorialRaceData data = new TutorialRaceData();
        data.Tier = 4;
        data.opponent = null;
        data.nameId = "tutorial_race_label";
        data.descriptionId = "tutorial_race_desc";
        
        CarParams playerParams = new CarParams();
        playerParams.id = "13";
        playerParams.colorId = 2;
        playerParams.decalId = "4";
        
        // The race data is set before the map loads.
        Race.SetNew(data, playerParams);
        RaceLoader.LoadMap();
        
        Analytics.ReportFirebaseEvent("tutorial_agent_youre_new");
    }
    
    void StartFirstRace() {
        TutorialRaceData data = new TutorialRaceData();
        data.Tier = 4;
        
        Opponent opponent = new Opponent();
        CarParams opponentParams = new CarParams {
            id = "11",
            colorId = 10,
            upgradeLevels = new UpgradeVals() // 0, 0, 0, 0, 0, 0, 0 All level 0
        };
        
        // The opponent has base upgrades at level zero and a set engine percentage. The player
        // uses the solo-race car with one upgrade slot raised to 1.
        opponent.baseEngineMultPercent = 70;
        opponent.carParams = opponentParams;
        data.opponent = opponent;
        
        data.nameId = "tutorial_race_label";
        data.descriptionId = "tutorial_race_desc";

        
        CarParams playerParams = new CarParams {
            id = "13",
            colorId = 2,
            decalId = "4",
            upgradeLevels = new UpgradeVals(0, 0, 0, 1, 0, 0, 0),
        };

        Race.SetNew(data, playerParams);
        RaceLoader.LoadMap();
    }
    
    void FirstRaceRetryRejected() {
        // Refresh makes the buy-car popup appear on the current pane right away.
        ChangeStep(TutorialStep.BuyCar);
        Refresh();
    }
    
    public bool ShouldBuyCar()
    {
        return Step == TutorialStep.BuyCar || Step == TutorialStep.BuyCarReceivedMoney;
    }
    
    void MovePlayerToDealer() {
        if (Step != TutorialStep.BuyCarReceivedMoney) { // Necessary because of bugs I use this method in some conditions
            // Assigns Step directly, so StepChangedEvent is not raised. It saves before opening
            // the tier-1 car shop.
            Step = TutorialStep.BuyCarReceivedMoney;
        }
        
        Save();

        MenuControl.instance.dealerPane.SetForSpecificTier(1);
        MenuControl.instance.ShowPane(PaneType.CarShop, true);
    }

    public void SkipTutorial()
    {
        // MovePlayerToDealer saves BuyCarReceivedMoney and opens the shop first. The Save at the
        // end overwrites that with every track finished.
        MovePlayerToDealer();
        
        RaceManager.Instance.GetTierData(1).UnlockAllRaces();
        // Saves the race unlocks through RaceManager so they persist on their own.
        RaceManager.Instance.Save();
        ChangeStep(TutorialStep.TutorialFinished);
        UpgradeStep = UpgradeTutorialStep.Finished;
        CustomizeStep = CustomizeTutorialStep.Finished;
        MechanicStep = MechanicTutorialStep.Finished;
        NitroStep = NitroTutorialStep.Finished;
        Save();
    }
    
    public void ResetPane() {
        // Makes the next Refresh act as if the main pane were showing.
        currentPaneType = PaneType.Main;
    }

    public void AppWillQuit() {
        // No potential additional race info if you are done
        if (IsDone()) {
            return;
        }

        // Reports losses for a tutorial race the player left without winning. A win has already
        // been reported by PlayerWonRace.
        switch (Step)
        {
            case TutorialStep.ZoneRace:
            case TutorialStep.ZoneRaceStarted:
            case TutorialStep.ZoneRaceExplained:
                // Race 3 analytics (street race)
                if (GameAnalytics.timesLostFirstStreetRace > 0) {
                    Analytics.ReportFirebaseEvent("tutorial_race3_lose", "lose_amount_race_3_lose", GameAnalytics.timesLostFirstStreetRace);
                }
                break;
            
            case TutorialStep.InfluenceRace:
            case TutorialStep.InfluenceRaceExplained:
                if (GameAnalytics.timesLostFirstRankingRace > 0) {
                    Analytics.ReportFirebaseEvent("tutorial_ladder_lose", "lose_amount_race_ladder_lose", GameAnalytics.timesLostFirstRankingRace);
                }
                break;
        }
    }
    
    // Debug
    
    public void DebugSetStep(TutorialStep step) {
        // Sets and saves the step without raising StepChangedEvent or refreshing the current pane.
        Step = step;
        Save();
    }
    
    public void DebugStartCustomizeTut() {
        CustomizeStep = CustomizeTutorialStep.Started;
        Save();
    }

    public void DebugStartMechTut() {
        MechanicStep = MechanicTutorialStep.Started;
        Save();
    }
    
    public void DebugStartUpgradeTut() {
        UpgradeStep = UpgradeTutorialStep.Started;
        Save();
    }
    
    public void DebugStartNitroTut() {
        // Starts the nitro track at Bought, not Started.
        NitroStep = NitroTutorialStep.Bought;
        Save();
    }

    string GetTag() {
        return "[TutorialManager] ";
    }
}
