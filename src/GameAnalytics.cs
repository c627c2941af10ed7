/*
 * Turns gameplay, ad, shop and lootbox events into Firebase events. Init subscribes the static
 * handlers once; they keep per-session totals in statics that AppWillQuit reports and that the
 * next resume clears. Shop and customize browse counters live in AnalyticsCounts, are saved as
 * JSON under "GAnl" after each change, and are restored by Load. A purchase reports the matching
 * counter and resets it to zero.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using MIVEFEN.LitJson;

public class GameAnalytics
{
    /// <summary>
    /// Rises by one for each non-tutorial win and falls by one for each loss: three wins and one
    /// loss give 102.
    /// </summary>
    private static int gameBalance = 100;

    /// <summary>
    /// Each field counts how often the player left that area without buying since the last reported
    /// purchase there; the fields are public so JsonMapper can round-trip them.
    /// </summary>
    public class AnalyticsCounts
    {
        public int mainShopEntryCount;
        public int cashShopEntryCount;
        public int premiumShopEntryCount;
        public int versusShopEntryCount;
        public int lootboxShopEntryCount;
        public int customizeEntryCount;
    }

    private const string PrefsKey = "GAnl";
    private static AnalyticsCounts counts = new AnalyticsCounts();
    /// <summary>
    /// Guards Init so a second call doesn't subscribe the handlers again, which would report every
    /// event twice.
    /// </summary>
    private static bool initialized = false;
    
    public static  void Init()
    {
        if (!initialized)
        {
            RaceControl.PlayerGearShiftedEvent += PlayerGearShifted;
            RaceManager.RaceWillCompleteEvent += WillCompleteRace;
            PlayerData.FuelUsedEvent += FuelUsed;
            AppStateEventDispatcher.WillResume += AppWillResume;
            AdManager.RewardedVideoReceivedRewardEvent += VideoWatched;
            AdManager.InterstitialDismissedEvent += InterstitialClosed;
            DailyTasksManager.TaskCompletedEvent += DailyTaskCompleted;
            DailyTasksManager.TaskRewardCollectedEvent += DailyTaskRewardCollected;

            // Starting point for the session_time values sent by AppWillQuit.
            sessionStartTime = DateTime.Now;

            initialized = true;
        }
    }

    static void DailyTaskRewardCollected(DailyTaskType dailyTaskType)
    {
        // The parameter name carries the enum's integer, e.g. "daily_task_3", always with the
        // value 1.
        Analytics.ReportFirebaseEvent("daily_task_get_reward", "daily_task_" + (int) dailyTaskType, 1);
    }

    static void DailyTaskCompleted(DailyTaskType dailyTaskType)
    {
        Analytics.ReportFirebaseEvent("daily_task_complete", "daily_task_" + (int)dailyTaskType, 1);
    }

    static void InterstitialClosed()
    {
        Analytics.ReportFirebaseEvent("show_interstitial");
    }

    /// <summary>
    /// ad_after_lootbox is sent as well as show_rewarded while the public isOnLootboxWindow flag is
    /// true.
    /// </summary>
    static void VideoWatched()
    {
        vidsWatched++;

        Analytics.ReportFirebaseEvent("show_rewarded");

        if(isOnLootboxWindow)
        {
            Analytics.ReportFirebaseEvent("ad_after_lootbox");
        }
    }

    /// <summary>
    /// Per-session totals are reset only when AppWillQuit ran since the last resume. A plain
    /// background and resume keeps them.
    /// </summary>
    static void AppWillResume()
    {
        // A background and resume without AppWillQuit leaves these totals untouched.
        if(buttonUsedToQuit)
        {
            buttonUsedToQuit = false;
            fuelUsed = 0;
            gameBalance = 100;
            sessionStartTime = DateTime.Now;
            vidsWatched = 0;

            timesLostFirstRankingRace = 0;
            timesLostFirstStreetRace = 0;
            timesRestartedInitialOpponentRace = 0;
            timesRestartedSoloRace = 0;
        }
    }

    /// <summary>
    /// Example: tier 2, CurrentBoss 1, currentStep 0, won gives "tier2_boss1_stage1_win". The
    /// ladder parameter is added only when the last stage is won.
    /// </summary>
    static void WillCompleteBossRace(int tier, bool hasWon)
    {
        RaceTier raceTier      = RaceManager.Instance.GetTierData(tier);
        BossRaceGroup bossRace = raceTier.bossRaceGroup;
        BossCompletion currentBossCompletion = bossRace.GetCurrentBossCompletion();
        PlayerCar playerCar    = CarManager.Instance.CurrentPlayerCar;

        string eventName = "tier" + tier +
                            "_boss" + bossRace.CurrentBoss +
                            "_stage" + (currentBossCompletion.currentStep + 1) +
                            "_" + (hasWon ? "win" : "lose");
        var parameters = new List<Analytics.Parameter>
        {
            new Analytics.Parameter("overall_amount", playerCar.GetRating()),
            new Analytics.Parameter("soft_amount", PlayerData.Cash),
            new Analytics.Parameter("hard_amount", PlayerData.PremiumCurrency),
            new Analytics.Parameter("car_id", playerCar.carId)
        };
        if( currentBossCompletion.isLast && hasWon )
        {
            Analytics.Parameter tierProgress = new Analytics.Parameter(
                "tier" + tier + "_ladder_amount", raceTier.influenceRaceGroup.CurrentStep);
            parameters.Add(tierProgress);
        }
        Analytics.ReportFirebaseEvent(eventName, parameters.ToArray());
    }

    static void WillCompleteRace(RaceData raceData, bool hasWon)
    {
        // Boss races are reported here and also fall through to the balance update below.
        if (raceData.Variant == RaceVariant.Boss)
        {
            WillCompleteBossRace(raceData.Tier, hasWon);
        }

        if(raceData.Variant != RaceVariant.Tutorial )
        {
            if(hasWon)
            {
                gameBalance++;
            }
            else
            {
                gameBalance--;
            }
        }
    }

    /// <summary>
    /// fuelUsed keeps growing until a resume after quit. Only an exact match on the int-cast fuel
    /// fires: going from 6 to 4 skips half_fuel.
    /// </summary>
    static void FuelUsed(int amount)
    {
        fuelUsed += amount;

        Analytics.ReportFirebaseEvent("use_fuel");

        int currentFuel = (int) PlayerData.Fuel;
        if (currentFuel == 5)
        {
            Analytics.ReportFirebaseEvent("half_fuel");
        }
        else
        if (currentFuel == 0)
        {
            Analytics.ReportFirebaseEvent("empty_fuel");
        }
    }

    static void PlayerGearShifted(int gearIndex, Car.ShiftType shiftType)
    {
        // Perfect and Good both count as perfect; every other shift type is a fail.
        string name = (shiftType == Car.ShiftType.Perfect || 
            shiftType == Car.ShiftType.Good)
            ? "rpm_input_perfect" : "rpm_input_fail";

        Analytics.ReportFirebaseEvent(name);
    }

    /// <summary>
    /// Example: tier 2 and Rare give "equip_tier2_rare_subpart"; a rarity not in the switch gives
    /// "none".
    /// </summary>
    public static void ReportSubPartInstall(string carId, SubPart subPart)
    {
        string tier;
        switch (subPart.rarity)
        {
            case SubPartRarity.Common:
                tier = "common";
                break;
            case SubPartRarity.Uncommon:
                tier = "uncommon";
                break;
            case SubPartRarity.Rare:
                tier = "rare";
                break;
            case SubPartRarity.Epic:
                tier = "epic";
                break;
            default:
                tier = "none";
                break;
        }

        string eventName = "equip_tier" + subPart.tier + "_" + tier + "_subpart";

        Analytics.ReportFirebaseEvent(eventName, "car_id", carId);
    }

    public static void ReportDecalBuy(string carId, string decalId, bool isPremium)
    {

        // Sends the buy event, then the hard_decal event for premium decals, then the customize
        // browse count, which is reset afterwards.
        Analytics.ReportFirebaseEvent("decal_buy", 
            new Analytics.Parameter("decal_id", decalId),
            new Analytics.Parameter("car_id", carId));

        if (isPremium)
        {
            Analytics.ReportFirebaseEvent("hard_decal", "decal_id", decalId);
        }

        // report shop browse count
        Analytics.ReportFirebaseEvent("entry_customize_buy", "entry_customize_buy", counts.customizeEntryCount);
        counts.customizeEntryCount = 0;
        Save();
    }

    /// <summary>
    /// Intake is reported as "exhaust", Nitro as "nitrous" and Gearbox as "gear"; unlisted types
    /// use their enum name. Stage 3 Turbo gives "upgrade_3_turbo".
    /// </summary>
    public static void ReportUpgradeBuy(string carId, UpgradeType type, int upgradeStage)
    {
        string typeName;
        switch (type)
        {
            case UpgradeType.Engine:
                typeName = "engine";
                break;
            case UpgradeType.Turbo:
                typeName = "turbo";
                break;
            case UpgradeType.Intake:
                typeName = "exhaust";
                break;
            case UpgradeType.Nitro:
                typeName = "nitrous";
                break;
            case UpgradeType.Body:
                typeName = "body";
                break;
            case UpgradeType.Tires:
                typeName = "tires";
                break;
            case UpgradeType.Gearbox:
                typeName = "gear";
                break;
            default:
                typeName = type.ToString();
                break;
        }
        
        Analytics.ReportFirebaseEvent("upgrade_" + upgradeStage + "_" + typeName, "car_id", carId);
    }

    public static void AppWillQuit()
    {
        // Marks the quit so that AppWillResume resets the session totals.
        buttonUsedToQuit = true;

        int sessionTime = DateTimeUtils.GetSecondsBetweenDates(sessionStartTime, DateTime.Now);

        Analytics.ReportFirebaseEvent("exit_app_energy_status", "energy_amount", (int) PlayerData.Fuel);
        Analytics.ReportFirebaseEvent("exit_app_energy_used",   "energy_used_amount", fuelUsed);
        Analytics.ReportFirebaseEvent("exit_app_game_balance",  "game_balance_amount", gameBalance);
        if(CarManager.Instance.AnyDeliveriesActive())
        {
            Analytics.ReportFirebaseEvent("exit_app_timer", "timer_active", 1);
        }
        Analytics.ReportFirebaseEvent("exit_app_session_time",  "session_time_amount", sessionTime);
        Analytics.ReportFirebaseEvent("exit_app_session_rewarded", "rewarded_video_amount", vidsWatched);
        // hasQuitThisSession is not cleared anywhere in this class, so the first-session time is
        // sent at most once while session number 1 is running.
        if(GameSessionInfo.sessionNumber == 1 && !hasQuitThisSession)
        {
            Analytics.ReportFirebaseEvent("exit_time_first_session", "first_session_time_amount", sessionTime);
        }
        if(DailyRewardsManager.Instance.CanClaimForToday())
        {
            Analytics.ReportFirebaseEvent("exit_daily_login", "daily_login_active", 1);
        }
        hasQuitThisSession = true;
    }

    /// <summary>
    /// Pairs with PlayerEnteredShopPage: leaving twice and then opening a page reports
    /// entry_shop_continue = 2 and clears the count.
    /// </summary>
    public static void PlayerLeftShopWithoutEnteringTabs()
    {
        counts.mainShopEntryCount++;
        Save();
    }

    public static void PlayerEnteredShopPage()
    {
        // report shop browse count
        Analytics.ReportFirebaseEvent("entry_shop", "entry_shop_continue", counts.mainShopEntryCount);
        counts.mainShopEntryCount = 0;
        Save();
    }

    public static void PlayerLeftShopPageWithoutBuying(ShopPane.PageType pageType)
    {
        // Page types outside these four change no counter, but the counts are still saved.
        switch (pageType)
        {
            case ShopPane.PageType.Cash:
                counts.cashShopEntryCount++;
                break;
            case ShopPane.PageType.Premium:
                counts.premiumShopEntryCount++;
                break;
            case ShopPane.PageType.Versus:
                counts.versusShopEntryCount++;
                break;
            case ShopPane.PageType.Lootbox:
                counts.lootboxShopEntryCount++;
                break;
        }
        Save();
    }

    public static void PlayerPurchasedShopCurrency(CurrencyType currencyType)
    {
        // report shop browse count
        switch (currencyType)
        {
            case CurrencyType.Cash:
                Analytics.ReportFirebaseEvent("entry_shop_soft", "entry_shop_soft_purchase", counts.cashShopEntryCount);
                counts.cashShopEntryCount = 0;
                break;
            case CurrencyType.Premium:
                Analytics.ReportFirebaseEvent("entry_shop_hard", "entry_shop_hard_purchase", counts.premiumShopEntryCount);
                counts.premiumShopEntryCount = 0;
                break;
            case CurrencyType.Versus:
                Analytics.ReportFirebaseEvent("entry_shop_versus", "entry_shop_versus_purchase", counts.versusShopEntryCount);
                counts.versusShopEntryCount = 0;
                break;
        }
        Save();
    }

    public static void PlayerPurchasedShopLootbox()
    {
        // report shop browse count
        Analytics.ReportFirebaseEvent("entry_shop_lootbox", "entry_shop_lootbox_purchase", counts.lootboxShopEntryCount);
        counts.lootboxShopEntryCount = 0;
        Save();
    }

    public static void PlayerLeftCustomizationWithoutBuying()
    {
        counts.customizeEntryCount++;
        Save();
    }

    private static void Save()
    {
        // The whole counts object is rewritten each time, so every counter change persists at
        // once.
        string countsJson = JsonMapper.ToJson(counts);
        SaveManager.Instance.SetString(PrefsKey, countsJson);
    }

    public static void Load()
    {
        string countsJson = SaveManager.Instance.GetString(PrefsKey);
        // An empty value keeps the counts in memory; a value that fails to parse resets all
        // counters to zero.
        if( !string.IsNullOrEmpty(countsJson) )
        {
            try
            {
                counts = JsonMapper.ToObject<AnalyticsCounts>(countsJson);
            }
            catch (Exception)
            {
                counts = new AnalyticsCounts();
            }
        }
    }

    /// <summary>
    /// Per-session totals, reported by AppWillQuit and cleared on the resume that follows it.
    /// </summary>
    static bool buttonUsedToQuit = false;
    static bool hasQuitThisSession = false;
    static int fuelUsed = 0;
    static DateTime sessionStartTime;
    static int vidsWatched = 0;

    /// <summary>
    /// Public counters that AppWillResume zeroes after a quit; nothing else in this class changes
    /// them.
    /// </summary>
    public static int timesLostFirstRankingRace = 0;
    public static int timesLostFirstStreetRace = 0;
    public static int timesRestartedInitialOpponentRace = 0;
    public static int timesRestartedSoloRace = 0;

    public static void LootboxOpened(string lootboxId)
    {
        string chestOpenAnalyticsEventName = null;
        // Only these ids have an event: "3" sends premium_chest_open, and any other id sends
        // nothing.
        switch(lootboxId)
        {
            case "0":
                chestOpenAnalyticsEventName = "free_chest_open";
                break;
            case "1":
                chestOpenAnalyticsEventName = "silver_chest_open";
                break;
            case "3":
                chestOpenAnalyticsEventName = "premium_chest_open";
                break;
            case "5":
                chestOpenAnalyticsEventName = "subparts_chest_open";
                break;
            case "8":
                chestOpenAnalyticsEventName = "blueprints_chest_open";
                break;
            case "11":
                chestOpenAnalyticsEventName = "versus_chest_open";
                break;
        }
        if( !string.IsNullOrEmpty(chestOpenAnalyticsEventName) )
        {
            Analytics.ReportFirebaseEvent(chestOpenAnalyticsEventName);
        }
    }

    public static void LootboxOpeningFinished(UnpackedLootbox lootbox)
    {
        string epicSubpartAnalyticsEventName = null;
        // Reports only when TrueForAny finds an epic SubPart drop; ids "0" and "8" have no epic
        // event and send nothing.
        bool epicSubpart = lootbox.allDrops.TrueForAny(d => d.type == LootboxDropType.SubPart &&
            d.rarity == LootboxDropRarity.Epic);
        if (epicSubpart)
        {
            switch (lootbox.lootboxId)
            {
                case "1":
                    epicSubpartAnalyticsEventName = "silver_chest_epic_drop";
                    break;
                case "3":
                    epicSubpartAnalyticsEventName = "premium_chest_epic_drop";
                    break;
                case "5":
                    epicSubpartAnalyticsEventName = "subparts_chest_epic_drop";
                    break;
                case "11":
                    epicSubpartAnalyticsEventName = "versus_chest_epic_drop";
                    break;
            }
            if (!string.IsNullOrEmpty(epicSubpartAnalyticsEventName))
            {
                Analytics.ReportFirebaseEvent(epicSubpartAnalyticsEventName);
            }
        }
    }

    /// <summary>
    /// Read by VideoWatched to tag rewarded videos watched from the lootbox window.
    /// </summary>
    public static bool isOnLootboxWindow;
}
