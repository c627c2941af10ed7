/*
 * Drives the menu scene as a single static instance by keeping a stack of panes whose top entry is
 * the visible one. Awake registers every pane under its PaneType and deactivates it. Start waits
 * for global setup, initializes the panes and seeds the stack with the main pane. It may also add
 * follow-up panes after a finished race, then shows the top pane. Navigation changes the stack
 * before hiding the old pane, because PaneHidden shows whatever is then on top. GoRace runs the
 * pre-race checks and popups before ProceedWithRace spends fuel and loads the race map.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Menu.PlayerInfo;

// Controls menus
public class MenuControl : MonoBehaviour, IEscapeBackable
{
    // Statics
    public static MenuControl instance;

    // Properties & Fields
    private Pane currentPane;

    /// <summary>
    /// Each pane field is put into the panes dictionary in Awake, whose loop reaches gameObject on
    /// every entry, so all of them must be assigned.
    /// </summary>
    public MainPane mainPane;
    public DealerPane dealerPane;
    public Pane optionsPane;
    public Pane profilePane;
    public GaragePane garagePane;
    public MapPane mapPane;
    public MechanicPane mechanicPane;
    public ShopPane shopPane;
    public UpgradePane upgradePane;
    public CustomizeCarPane carPane;
    public ResultsPane resultsPane;
    public DailyPane dailyPane;
    public BossCarPane bossCarPane;
    public SocialRewardsPane socialRewardsPane;
    public VersusPane versusPane;
    public DailyRewardsPane dailyRewardsPane;
    public DailyTasksPane dailyTasksPane;

    /// <summary>
    /// ShowPane and GoBackTo index this dictionary directly, so asking for a PaneType that is not
    /// registered in Awake throws KeyNotFoundException.
    /// </summary>
    public Dictionary<PaneType, Pane> panes;

    /// <summary>
    /// Only PrepareForSceneChange sets this, just before the race map is loaded; nothing in this
    /// class sets it back to false.
    /// </summary>
    public bool IsPreparingForSceneChange { get; private set; }

    /// <summary>
    /// Start pushes mainPane first, so it is normally the bottom entry; RemovePane needs removal
    /// from the middle, which a plain Stack lacks.
    /// </summary>
    private PseudoStack<Pane> paneStack = new PseudoStack<Pane>();

    public DeliveryWindow deliveryWindow;
    public InitialNameWindow initialNameWindow;
    public QuickUpgradesWindow quickUpgradesWindow;
    public RankingWindow rankingWindow;
    public RankingWindow rankingWindowMultiplayer;
    public PromoPackWindow promoPackWindow;
    public NotificationsPromptWindow notifPromptWindow;
    public LootboxUnpackWindow lootboxUnpackWindow;
    public SubPartMarketWindow subPartMarketWindow;
    public CreditsWindow creditsWindow;
    public RaterWindow raterWindow;

    public PopupLevel levelPopup;

    // Racing

    public CarShowcase mainShowcase;
    public CarShowcase specialShowcase;

    public GameObject quitConfirmPopup;

    /// <summary>
    /// Each flag lets its popup appear only once, so the GoRace callbacks in those popups do not
    /// ask again; this one is never cleared in this class.
    /// </summary>
    private bool askedAboutLastFuelDaily = false;
    /// <summary>
    /// Cleared in GoRace whenever a different RaceData object arrives, so the impossible-race
    /// warning can come back for a new race.
    /// </summary>
    private bool askedAboutImpossibleRace = false;

    private RaceData currentRaceData;
    private RaceData lastRaceData;

    // Events
    public static event Action<PaneType> PaneLoadedEvent;

    // Force next pane to show (when something is pending)
    public PaneType? forceNextPane = null;

    // 3D Camera
    public Camera mainCam;

    /// <summary>
    /// Static fields survive scene loads, and Start sets this to false, so only the first menu
    /// Start in a run can redirect to daily rewards.
    /// </summary>
    private static bool isFirstMenuEntry = true;

    // Preview car generator

    public CarPreviewGenerator versusPreviewGenerator;
    public CarPreviewGenerator blueprintPreviewGenerator;
    public CarPreviewGenerator promoPackPreviewGenerator;

    public static bool InputSuppressed { get; set; }
    /// <summary>
    /// Awake sets this to true; Start clears it after 0.25 seconds only when Loader.instance is
    /// null, otherwise it stays set until other code clears it.
    /// </summary>
    public static bool InputSuppressedByLoader { get; set; }
    public static bool InputEnabled
    {
        get
        {
            // Input counts as enabled only when neither flag is set.
            return !InputSuppressed && !InputSuppressedByLoader;
        }
    }

    [SerializeField] private Menu.PlayerInfo.InfoBar oldBar;
    [SerializeField] private Menu.PlayerInfo.InfoBar newBar;

    // MonoBehaviour methods
    void Awake()
    {
        instance = this;

        InputSuppressed = false;
        InputSuppressedByLoader = true;

        panes = new Dictionary<PaneType, Pane>()
        {
            { PaneType.Main, mainPane },
            { PaneType.CarShop, dealerPane },
            { PaneType.Options, optionsPane },
            { PaneType.Profile, profilePane },
            { PaneType.Garage, garagePane },
            { PaneType.Map, mapPane },
            { PaneType.Mechanic, mechanicPane },
            { PaneType.Shop, shopPane },
            { PaneType.Upgrades, upgradePane },
            { PaneType.Customize, carPane },
            { PaneType.Results, resultsPane },
            { PaneType.Daily, dailyPane },
            { PaneType.BossCar, bossCarPane },
            { PaneType.SocialRewards, socialRewardsPane },
            { PaneType.Versus, versusPane },
            { PaneType.DailyRewards, dailyRewardsPane },
            { PaneType.DailyTasks, dailyTasksPane },
        };

        foreach (KeyValuePair<PaneType, Pane> keyValue in panes)
        {
            // Panes start inactive; only the one that ShowTopPane picks at the end of Start is
            // shown.
            keyValue.Value.gameObject.SetActive(false);
        }

        // Time.timeScale is global and survives scene loads, so entering the menu restores normal
        // speed.
        Time.timeScale = 1.0f;
    }

    [SerializeField] private STouchSCamController touchController;

    /// <summary>
    /// Runs as a coroutine so it can wait for Global.InitCoroutine to finish before any pane is
    /// initialized.
    /// </summary>
    IEnumerator Start()
    {
        if (!Global.Initialized)
        {
            yield return StartCoroutine(Global.InitCoroutine());
        }

        TutorialManager.Instance.ResetPane();

        RefreshTopBarVisibility();

        foreach (KeyValuePair<PaneType, Pane> kv in panes)
        {
            kv.Value.Init();
        }

        deliveryWindow.Init();

        // Every later push stacks above the main pane, so going back from any chain eventually
        // returns here.
        paneStack.Push(mainPane);

        if (Race.current != null)
        {
            StartFromRaceResults();
            // Cleared once its results are recorded, so a later load of the menu does not record
            // the same race again.
            Race.current = null;
        }
        else
        {
            // The daily rewards redirect is considered here only when no race has just ended;
            // after a race, StartFromRaceResults makes its own choice.
            if (isFirstMenuEntry && DailyRewardsManager.Instance.ShouldRedirectToPane())
            {
                paneStack.Push(dailyRewardsPane);
                DailyRewardsManager.Instance.hasRedirectedThisSession = true;
            }
        }

        PromotionManager.Instance.DecrementStarterPackCounter();

        EscapeButtonHandler.Register(this);

        ShowTopPane();

        mainShowcase.ForceSetActive(false);
        specialShowcase.ForceSetActive(false);

        Application.targetFrameRate = 60;

        if (TutorialManager.Instance.Step == TutorialStep.ChooseName)
        {
            initialNameWindow.Show();
        }

        if (Loader.instance == null)
        {
            // With no Loader present, nothing else lifts the loader suppression, so it is cleared
            // after a short fixed delay.
            this.Invoke(DisableInputSuppressionByLoader, 0.25f);
        }

        if (DistributedPrefs.CanAsk())
        {
            DistributedPrefs.AskForPermission(DistributedPrefsPermissionCallback);
        }

        // Set last so that the redirect check above still sees the first entry.
        isFirstMenuEntry = false;

        MenuTutorialItems.instance.Refresh();
    }

    /// <summary>
    /// Only one of the two info bars is active and initialized, picked by whether versus mode is
    /// on; both get the seasonal theme flag.
    /// </summary>
    public void RefreshTopBarVisibility()
    {
        bool versusModeEnabled = VersusManager.Instance.modeEnabled;

        oldBar.gameObject.SetActive(!versusModeEnabled);
        newBar.gameObject.SetActive(versusModeEnabled);

        if (!versusModeEnabled)
        {
            oldBar.Init();
        }
        else
        {
            newBar.Init();
        }

        bool useXmasTheme = GameVars.xmasEnabled;
        oldBar.SetXmas(useXmasTheme);
        newBar.SetXmas(useXmasTheme);
    }

    void DisableInputSuppressionByLoader()
    {
        InputSuppressedByLoader = false;
    }

    void DistributedPrefsPermissionCallback()
    {
        if (DistributedPrefs.Allowed)
        {
            DistributedPrefs.Init();

            // Once permission is granted, global data is force-reloaded, popups are cleared and
            // the active scene is loaded again so the menu rebuilds from the new data.
            Global.ForceReload(true);
            PopupManager.ClearAll();

            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }

    void StartFromRaceResults()
    {
        // Records the finished race, applies rewards and stats, then pushes the panes to show
        // above main. Tutorial races return right after recording, leaving only main on the stack
        // and skipping the pre-race upgrade restore at the end.
        GameSessionInfo.totalGameCount++;

        Race race = Race.current;

        if (race.forfeited)
        {
            RaceManager.Instance.RaceForfeited(race.raceData);
        }
        else
        {
            RaceManager.Instance.RaceFinished(race.raceData, race.HasPlayerWon(), true);
        }

        if (race.RaceVariant == RaceVariant.Tutorial)
        {
            return;
        }

        if (!race.forfeited)
        {
            if (race.HasPlayerWon())
            {
                AchievementManager.Instance.AddWonRace();
            }
            else
            {
                AchievementManager.Instance.ResetWonRaceStreak();
            }

            Reward reward = race.GetTotalReward();

            if (race.RaceVariant != RaceVariant.Daily && race.RaceVariant != RaceVariant.Tutorial)
            {
                string raceCarId = CarManager.Instance.CurrentPlayerCarId;
                resultsPane.isPlayerBest = ProfileData.RaceCompleted(race.raceData.distance, race.playerResult.timeMillis,
                                                                     race.raceData.Tier, raceCarId);
                ProfileData.RaceWonWithCar(raceCarId);
            }
            PlayerData.AddReward(reward, refresh: false);

            // When the player won, the bet is taken off the versus reward before the points
            // change: a reward of 150 with a bet of 50 changes points by 100. A loss passes the
            // reward unchanged.
            if (race.RaceVariant == RaceVariant.Versus && reward.VersusCurrency > 0)
            {
                int vpointsChange = reward.VersusCurrency;

                if (race.HasPlayerWon())
                {
                    vpointsChange -= ((VersusRaceData) race.raceData).betValue;
                }

                VersusManager.Instance.ChangeVersusPoints(race.raceData.Tier, vpointsChange);
            }

            ProfileData.AddShifts(race.playerResult.earlyShifts, race.playerResult.perfectShifts, race.playerResult.lateShifts);

            // A perfect race needs a perfect start and no early or late shifts; perfect shifts are
            // not counted.
            if (race.playerResult.perfectStart && race.playerResult.earlyShifts == 0 && race.playerResult.lateShifts == 0)
            {
                AchievementManager.Instance.AddPerfectRace();
            }

            if (race.playerCarParams.isBoosted)
            {
                ProfileData.AddPowerBoost();
            }

            if (race.playerResult.replay != null)
            {
                VersusManager.Instance.SaveLocalPlayerReplay(race.playerResult.replay);
            }

            // A versus race leaves the stack as main, map, versus, results, so going back from
            // results lands on versus and then map. Other races may put daily rewards or daily
            // tasks under results instead.
            if (race.RaceVariant == RaceVariant.Versus)
            {
                paneStack.Push(mapPane);
                versusPane.tier = race.raceData.Tier;
                paneStack.Push(versusPane);
            }
            else
            {
                if (DailyRewardsManager.Instance.ShouldRedirectToPane())
                {
                    paneStack.Push(dailyRewardsPane);
                    DailyRewardsManager.Instance.hasRedirectedThisSession = true;
                } 
                else if (DailyTasksManager.Instance.ShouldRedirectToPane())
                {
                    paneStack.Push(dailyTasksPane);
                }
            }

            paneStack.Push(resultsPane);
        }
        else
        {
            // A forfeited race shows no results: quitting to the shop puts the shop on top, a
            // disconnect returns to map and versus, and any other forfeit leaves only main.
            if (race.quitToShop)
            {
                paneStack.Push(shopPane);
            }
            else if (race.quitByDisconnect)
            {
                paneStack.Push(mapPane);
                versusPane.tier = Race.current.raceData.Tier;
                paneStack.Push(versusPane);
            }
        }

        // Undoes the temporary tuning recorded by AutoAdjustAndGoRace, then refreshes the car on
        // the info bar.
        if (CarManager.Instance.preRacePlayerUpgrades != null)
        {
            CarManager.Instance.RestorePreRaceUpgrades();
            InfoBar.instance.ResetCar();
        }
    }

    /// <summary>
    /// Does nothing when the requested pane is already on top. With canBackToPrevious false the
    /// current top is dropped first, so going from main, garage to upgrades gives main, upgrades.
    /// The old pane is hidden last, after the stack already holds the new top.
    /// </summary>
    public void ShowPane(PaneType paneToShow, bool canBackToPrevious = true)
    {
        Pane oldPane = paneStack.Peek();
        Pane pane = null;

        // A pending forced pane overrides the requested one and is then shown as any pane is.
        if (forceNextPane != null)
        {
            pane = panes[(PaneType) forceNextPane];
            paneToShow = (PaneType) forceNextPane;
            forceNextPane = null;
        }
        else
        {
            pane = panes[paneToShow];
        }

        if (oldPane != pane)
        {
            if (!canBackToPrevious)
            {
                paneStack.Pop();
            }

            // Skips the push when the pane is already on top because it sits beneath the popped one.
            if (paneStack.Peek().type != paneToShow)
            {
                paneStack.Push(pane);
            }

            ToggleTopBar(pane.hasTopBar);
            ToggleBackButton(pane.hasBackOnTopBar);
            
            oldPane.Hide();
        }
    }

    /// <summary>
    /// Removes every stack entry of that type, but only when the stack holds more than one pane and
    /// the visible pane is of another type; otherwise nothing changes.
    /// </summary>
    public void RemovePane(PaneType paneToRemove)
    {
        if (paneStack.Count > 1 && paneStack.Peek().type != paneToRemove)
        {
            paneStack.RemoveAll(p => p.type == paneToRemove);
        }
    }

    public void ToggleTopBar(bool shouldShow)
    {
        InfoBar.instance.Toggle(shouldShow);
    }

    public void ToggleBackButton(bool shouldShow)
    {
        InfoBar.instance.ToggleBackButton(shouldShow);
    }

    public void GoBack()
    {
        GoBackTo(null);
    }

    /// <summary>
    /// Pops the top pane and, given a target, pushes it in place of the popped one rather than
    /// unwinding to it: main, map, versus with target garage gives main, map, garage. A pending
    /// forced pane beats the target.
    /// </summary>
    public void GoBackTo(PaneType? paneToBackTo)
    {
        if (paneStack.Count > 1)
        {
            Pane pane = paneStack.Peek();
            if (pane.CanHide())
            {
                paneStack.Pop();

                if (forceNextPane != null)
                {
                    paneStack.Push(panes[(PaneType) forceNextPane]);
                    forceNextPane = null;
                }
                else if (paneToBackTo != null)
                {
                    paneStack.Push(panes[(PaneType) paneToBackTo]);
                }

                pane.Hide();
            }
            else
            {
                // A pane that refuses to hide keeps its place on the stack and is only asked to
                // get ready for hiding.
                pane.PrepareToHide();
            }
        }
        else
        {
            // On the last pane, back toggles the quit popup, so a second press closes it again.
            quitConfirmPopup.SetActive(!quitConfirmPopup.activeSelf);
        }
    }

    public void ShowTopPane()
    {
        // Unlike RefreshCurrentPane, this does not check for an empty stack.
        Pane pane = paneStack.Peek();
        pane.Show();

        ToggleTopBar(pane.hasTopBar);
        ToggleBackButton(pane.hasBackOnTopBar);
    }

    public void RefreshCurrentPane()
    {
        if (paneStack.Count <= 0)
        {
            return;
        }

        paneStack.Peek().Refresh();
    }

    public PaneType GetCurrentPaneType()
    {
        return paneStack.Peek().type;
    }

    public void PaneWillHide(Pane pane)
    {
        // Input stays blocked from the moment a pane starts hiding until PaneShown clears the flag
        // for the next pane.
        InputSuppressed = true;
    }

    public void PaneHidden(Pane pane)
    {
        // Shows whatever is on the stack after the change that caused the hide.
        ShowTopPane();
    }

    public void PaneShown(Pane pane)
    {
        if (PaneLoadedEvent != null)
        {
            PaneLoadedEvent(pane.type);
        }

        InputSuppressed = false;
    }

    public void ShowLeaderboards()
    {
        GameServices.ShowLeaderboards();
    }

    public void ShowAchievements()
    {
        GameServices.ShowAchievements();
    }

    public void ShowDealerFromMain()
    {
        dealerPane.EnteredFromMain();
        // The pane-specific setters in these helpers run before ShowPane, so the target pane is
        // already configured when it is shown.
        ShowPane(PaneType.CarShop);
    }

    public void ShowOptions()
    {
        ShowPane(PaneType.Options);
    }

    public void ShowShop()
    {
        ShowPane(PaneType.Shop);
    }

    public void ShowShop(CurrencyType currencyType)
    {
        shopPane.ForceWindow(currencyType);
        ShowPane(PaneType.Shop);
    }

    public void ShowUpgrades()
    {
        ShowPane(PaneType.Upgrades);
    }

    public void ShowUpgrades(string carId, UpgradeType upgradeType, int level)
    {
        upgradePane.SetFor(carId, upgradeType, level);
        ShowPane(PaneType.Upgrades);
    }

    public void ShowGarage()
    {
        ShowPane(PaneType.Garage);
    }

    public void ShowCustomize()
    {
        ShowPane(PaneType.Customize);
    }

    public void ShowMechanic()
    {
        mechanicPane.SetMode(MechanicPane.Mode.Race);
        ShowPane(PaneType.Mechanic);
    }

    public void ShowMechanic(MechanicPane.Mode mode)
    {
        mechanicPane.SetMode(mode);
        ShowPane(PaneType.Mechanic);
    }

    public void ShowVersus(int tier)
    {
        versusPane.tier = tier;
        ShowPane(PaneType.Versus);
    }

    public void ShowQuickUpgrades(int reqRating, int targetTime, int tier)
    {
        quickUpgradesWindow.SetTargetTime(targetTime, tier);
        quickUpgradesWindow.Show();
        quickUpgradesWindow.SetReqRating(reqRating);
    }

    public void AutoAdjustAndGoRace(int reqRating)
    {
        // The upgrades are recorded before auto-tuning to the required rating, so
        // StartFromRaceResults can restore them after the race.
        CarManager.Instance.RecordPreRaceUpgrades();
        CarManager.Instance.AutoAdjustCurrentPlayerCar(reqRating);
        InfoBar.instance.ResetCar();
        GoRace();
    }

    public void ShowPendingBossCar()
    {
        // Requires a pending boss tier; reading Value on an empty nullable throws
        // InvalidOperationException.
        bossCarPane.SetForBeatenTier(PromotionManager.Instance.PendingBossCarTier.Value);
        ShowPane(PaneType.BossCar);
    }

    /// <summary>
    /// Popup callbacks call this to retry the last requested race; it does nothing if no race has
    /// been requested yet.
    /// </summary>
    public void GoRace()
    {
        if (currentRaceData != null)
        {
            GoRace(currentRaceData);
        }
    }

    public void GoRace(RaceData raceData)
    {
        CarParams playerCarParams = CarManager.Instance.CurrentPlayerCar.GetParams(true);
        GoRace(raceData, playerCarParams);
    }

    /// <summary>
    /// Checks run in order: fuel, then car validity, then the impossible-race warning, then the
    /// last-fuel daily prompt, and only then the race starts. A missing fuel amount opens the
    /// mechanic in fuel mode, and an invalid car goes to the requirement resolver.
    /// </summary>
    public void GoRace(RaceData raceData, CarParams playerCarParams)
    {
        currentRaceData = raceData;

        if (lastRaceData != raceData)
        {
            lastRaceData = raceData;
            askedAboutImpossibleRace = false; // reset flag
        }

        if (raceData.Variant == RaceVariant.Modified)
        {
            // Modified races clear the player's sub-parts with an empty group and recompute the
            // params before any check uses them.
            playerCarParams.subPartGroup = new SubPartGroup();
            playerCarParams.Refresh();
        }

        if (!PlayerData.CanSpendFuel(raceData.fuelCost))
        {
            ShowMechanic(MechanicPane.Mode.Fuel);
            return;
        }

        CarData playerCarData = CarManager.Instance.GetCar(playerCarParams.id);

        if (raceData.IsCarValid(playerCarParams))
        {
            var relativeDifficulty = RaceManager.Instance.CalcRelativeDifficultyByTime(raceData.Tier, raceData.targetTime,
                                                                                       playerCarParams.GetSimTime(false));

            // Warns only once per race, and never for daily, master or versus races. When
            // multiplayer is usable, the warning is kept only for boss races.
            if (relativeDifficulty == RaceDifficulty.Impossible &&
                raceData.Variant != RaceVariant.Daily && raceData.Variant != RaceVariant.Master && raceData.Variant != RaceVariant.Versus &&
                !askedAboutImpossibleRace &&
                (!MultiplayerController.CanUseMultiplayer() || raceData.Variant == RaceVariant.Boss))
            {
                askedAboutImpossibleRace = true;
                PopupManager.CreateRaceImpossiblePopup(
                    () => { ShowUpgrades(); },
                    () => { GoRace(); }
                );
            }
            else if (raceData.Variant != RaceVariant.Daily && (int) PlayerData.Fuel == raceData.fuelCost &&
                DailyManager.Instance.CanRace() && !askedAboutLastFuelDaily)
            {
                askedAboutLastFuelDaily = true;
                PopupManager.CreateLowFuelDailyPopup(() => { GoRace(); }, ForceRaceToDaily);
            }
            else
            {
                // remove this opponent from the pool
                if (MultiplayerController.CanUseMultiplayer() && MultiplayerController.nextUsedOpponent != null)
                {
                    MultiplayerPlayerData.MarkOpponentAsUsed(MultiplayerController.nextUsedOpponent);
                    MultiplayerController.IsInMultiplayerRace = true;
                }

                ProceedWithRace(raceData, playerCarParams);
            }
        }
        else
        {
            raceReqResolver.ResolveRequirements(raceData, playerCarParams, playerCarData);
        }
    }

    RaceRequirementResolver raceReqResolver = new RaceRequirementResolver();

    /// <summary>
    /// Spends fuel, registers the race, takes the versus bet, tells the panes about the scene
    /// change and loads the map. Input is blocked afterwards so the menu ignores taps while
    /// loading.
    /// </summary>
    private void ProceedWithRace(RaceData raceData, CarParams carParams)
    {
        if (raceData.Variant == RaceVariant.Zone && !TutorialManager.Instance.IsDone())
        {
            TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.ZoneRaceStarted);
        }

        PlayerData.TrySpendingFuel(raceData.fuelCost);

        if (raceData.Variant == RaceVariant.Daily)
        {
            Race.SetNewDailyRace(raceData);
            DailyManager.Instance.RaceFinished(false);
        }
        else
        {
            Race.SetNew(raceData, carParams);

            // Each non-daily race uses up one stored mechanic race, if any, and counts it as a
            // power boost.
            if (PlayerData.MechanicRaces > 0)
            {
                PlayerData.SpendMechanicRace();
                ProfileData.AddPowerBoost();
            }
        }

        if (raceData.Variant == RaceVariant.Versus)
        {
            VersusRaceData versusData = raceData as VersusRaceData;
            PlayerData.TrySpendingCurrency(CurrencyType.Versus, versusData.betValue);
        }

        PrepareForSceneChange();

        if (!PlayerData.UnlimitedFuel)
        {
            InfoBar.instance.fuelDisplay.AnimateForFuelLoss();
            // When fuel is limited, the fuel-loss animation plays and LoadMap is given 1.0f; with
            // unlimited fuel the default call is used.
            RaceLoader.LoadMap(1.0f);
        }
        else
        {
            RaceLoader.LoadMap();
        }

        if (TutorialManager.Instance.Step == TutorialStep.ZoneRaceExplained ||
            TutorialManager.Instance.Step == TutorialStep.ZoneRaceStarted)
        {
            MenuTutorialItems.instance.SetForRaceWillStart();
        }

        InputSuppressed = true;
    }

    /// <summary>
    /// Tells every pane that the scene is about to change and turns off touch camera control.
    /// </summary>
    private void PrepareForSceneChange()
    {
        IsPreparingForSceneChange = true;

        foreach (var kvPair in panes)
        {
            kvPair.Value.WillChangeScene();
        }

        touchController.Toggle(false);
    }

    void ForceRaceToDaily()
    {
        GoRace(DailyManager.Instance.GetCurrentRace());
    }

    /// <summary>
    /// Passes itself as the popup callback, so each closed level popup awards the next pending
    /// level until none is left.
    /// </summary>
    public void AwardPendingLevels()
    {
        if (PlayerData.IsLevelPending())
        {
            var levelData = PlayerData.AwardLevel();
            levelPopup.Show((int) PlayerData.Level, levelData, AwardPendingLevels);
        }
    }

    private void QuitConfirmedAction()
    {
        GameAnalytics.AppWillQuit();
        TutorialManager.Instance.AppWillQuit();

        // Called while the quit popup is open on the last pane, GoBack toggles that popup off.
        GoBack();

        MultiplayerController.DeclinedMultiplayer = false;
        MultiplayerController.lostConnectionInThisSession = false;

        // Sends the Android activity to the background through moveTaskToBack instead of ending
        // the process.
        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call<bool>("moveTaskToBack", true);
        }
    }

    private void QuitCancelledAction()
    {
        quitConfirmPopup.SetActive(false);
    }

    public void EscapeButtonAction()
    {
        // The escape key acts as back only when input is enabled and the tutorial does not
        // restrict the "escape" action.
        if (InputEnabled && !TutorialManager.Instance.IsActionRestricted("escape"))
        {
            GoBack();
        }
    }

    void OnApplicationPause(bool paused)
    {
        if (Global.PauseEventSuppressed())
        {
            return;
        }

        // On resume, the visible pane is refreshed unless pause events are suppressed or input is
        // blocked.
        if (!paused && InputEnabled)
        {
            RefreshCurrentPane();
        }
    }

    private void OnDestroy()
    {
        EscapeButtonHandler.Deregister(this);
        // The static instance is cleared so that it never points at a destroyed menu.
        instance = null;
    }

    public Camera GetUICamera()
    {
        return mainCam;
    }

    public Camera GetShowcaseCamera()
    {
        return mainShowcase.GetCurrentCamera();
    }

    // Helper methods
    static string GetTag()
    {
        return "[Menu] ";
    }
}
