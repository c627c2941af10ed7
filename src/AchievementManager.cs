/*
 * Tracks achievement progress as a lazily created singleton that lives on the persistent anchor.
 * Creating it loads the achievement records and counters from SaveManager, starts a one-minute
 * timer while achievement 31 is locked, and subscribes to player gear shifts. Game code calls the
 * public event methods, and each one updates counters and tries to unlock fixed ids. SaveAchievs
 * runs only when an unlock returned true, while SaveAchievData runs on counter changes. Progress
 * is kept in two stored strings: the ';'-joined records under "Achievs" and a key/value counter
 * string under "AchievData".
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
    /// <summary>
    /// Joins records in the "Achievs" string and pairs in the "AchievData" string; Achievement uses
    /// '.' inside a record, so the two separators do not collide.
    /// </summary>
    private const char SaveSeparator = ';';

    private const string AchievsPrefsKey = "Achievs";
    private const string AchievDataPrefsKey = "AchievData";

    private static AchievementManager instance;

    /// <summary>
    /// Keyed by id string, "1" to "41" when Setup builds the defaults; methods index fixed keys, so
    /// those ids must exist after Load.
    /// </summary>
    public Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();

    /// <summary>
    /// Totals only grow, while the streak fields return to zero on any non-perfect start or shift.
    /// </summary>
    public int idealShifts;
    public int idealStarts;
    public int idealShiftStreak;
    public int idealStartStreak;

    public int perfectRaceCount;
    public int racesWonStreak;

    /// <summary>
    /// Start of the current 24-hour window for racesWonInDay. It is saved as ticks, and dayActive
    /// records that a window has begun.
    /// </summary>
    private DateTime dayStart;
    private bool dayActive;

    public int racesWonInDay;

    public int cashSpentOnCars;
    public int cashSpentOnUpgrades;

    /// <summary>
    /// Guards against subscribing PlayerGearShifted twice, which would count every shift twice.
    /// </summary>
    private bool listeningForEvents;

    /// <summary>
    /// Any access creates and loads the manager, so the first caller pays for the Load.
    /// </summary>
    public static AchievementManager Instance
    {
        get
        {
            if (instance == null)
            {
                Create();
            }

            return instance;
        }
    }

    public static void Create()
    {
        if (instance != null)
        {
            return;
        }

        instance = CreationHelper.SpawnScriptInstance<AchievementManager>(PersistentAnchor.Get());

        // Load must run before the next line, which indexes achievement "31" in the dictionary it
        // fills.
        instance.Load();

        if (!instance.achievements["31"].unlocked)
        {
            // The first tick comes after 60 seconds and then repeats every 60 seconds, until
            // CountTime cancels it.
            instance.InvokeRepeating("CountTime", 60f, 60f);
        }

        instance.ListenForEvents();
    }

    private void ListenForEvents()
    {
        if (!listeningForEvents)
        {
            RaceControl.PlayerGearShiftedEvent += PlayerGearShifted;
            listeningForEvents = true;
        }
    }

    /// <summary>
    /// Takes tomorrow at midnight as now plus one day minus the time of day, and returns the
    /// minutes left, truncated. For example, at 22:30 it gives 90.
    /// </summary>
    private int MinutesUntilDayEnd
    {
        get
        {
            var endOfDay = DateTime.Now.AddDays(1).Subtract(DateTime.Now.TimeOfDay);
            TimeSpan dayleft = endOfDay - DateTime.Now;
            return (int) dayleft.TotalMinutes;
        }
    }

    /// <summary>
    /// Установка начальных значений
    /// </summary>
    private void Setup()
    {
        // Replaces any records with 41 locked achievements, then Save writes both strings so the
        // next Load finds them.
        achievements.Clear();


        for (int i = 1; i <= 41; i++)
        {
            string key = i.ToString();

            var achiev = new Achievement();
            achiev.id = key;

            achievements.Add(key, achiev);
        }

        Save();
    }

    /// <summary>
    /// Counts minutes played on the current calendar day in PlayerPrefs. A changed day or month
    /// resets the count to 0. Reaching 30 unlocks "31", resets the count and stops the timer. For
    /// example, a stored 29 on the same day becomes 30 and unlocks the achievement. The saved day
    /// defaults to today, so the first run counts as the same day.
    /// </summary>
    private void CountTime()
    {
        int minutes = PlayerPrefs.GetInt("MinutesPlayedToday", 0);

        minutes++;

        int currentDay = DateTime.Now.Day;
        int currentMonth = DateTime.Now.Month;

        int savedDay = PlayerPrefs.GetInt("SavedDay", currentDay);
        int savedMonth = PlayerPrefs.GetInt("SavedMonth", currentMonth);

        if (savedDay != currentDay || savedMonth != currentMonth)
        {
            minutes = 0;
        }
        else if (minutes >= 30)
        {
            minutes = 0;

            if (achievements["31"].TryUnlocking())
            {
                SaveAchievs();
            }

            CancelInvoke("CountTime");
        }

        // Stores today's date on every tick so the next tick can tell whether the day changed.
        PlayerPrefs.SetInt("SavedDay", currentDay);
        PlayerPrefs.SetInt("SavedMonth", currentMonth);

        PlayerPrefs.SetInt("MinutesPlayedToday", minutes);
    }

    /// <summary>
    /// Gear 0 is the launch. A perfect result feeds the start or shift counters; any other type,
    /// including Good, resets only the matching streak.
    /// </summary>
    private void PlayerGearShifted(int gearNum, Car.ShiftType shiftType)
    {
        if (shiftType == Car.ShiftType.Perfect)
        {
            if (gearNum == 0)
            {
                AddIdealStart();
            }
            else
            {
                AddIdealShift();
            }
        }
        else
        {
            if (gearNum == 0)
            {
                ResetStartStreak();
            }
            else
            {
                ResetShiftStreak();
            }
        }
    }

    /// <summary>
    /// These one-off events each unlock a single fixed id and save only when that id was newly
    /// unlocked; no counters are touched.
    /// </summary>
    public void HyperionRaceWon()
    {
        if (achievements["33"].TryUnlocking())
        {
            SaveAchievs();
        }
    }

    public void AllMasterRacesWon()
    {
        if (achievements["34"].TryUnlocking())
        {
            SaveAchievs();
        }
    }

    /// <summary>
    /// все ежедневные заезды
    /// </summary>
    public void AllDailyRacesWon()
    {
        if (achievements["35"].TryUnlocking())
        {
            SaveAchievs();
        }
    }

    /// <summary>
    /// все ограниченные заезды
    /// </summary>
    public void AllModifiedRacesWon()
    {
        if (achievements["36"].TryUnlocking())
        {
            SaveAchievs();
        }
    }

    /// <summary>
    /// Идеальное переключение передачи
    /// </summary>
    public void AddIdealShift()
    {
        // Increment stops at int.MaxValue, so long play cannot wrap these counters negative.
        Increment(ref idealShifts);
        Increment(ref idealShiftStreak);

        // Collects the results of both checks so that a single SaveAchievs covers either unlock.
        bool changed = false;

        //Получить 50 идеальных переключений
        if (idealShifts >= 50)
        {
            changed |= achievements["3"].TryUnlocking();
        }

        //10 идеальных переключений подряд
        if (idealShiftStreak >= 10)
        {
            // The streak check is independent of the total: the tenth consecutive perfect shift
            // unlocks "1" even while idealShifts is below 50.
            changed |= achievements["1"].TryUnlocking();
        }

        if (changed)
        {
            SaveAchievs();
        }

        // Runs even without an unlock, because the counters changed; it also reports the totals to
        // game services.
        SaveAchievData();
    }

    /// <summary>
    /// Clears only the streak; the idealShifts total is kept.
    /// </summary>
    public void ResetShiftStreak()
    {
        idealShiftStreak = 0;

        SaveAchievData();
    }

    /// <summary>
    /// Идеальный старт
    /// </summary>
    public void AddIdealStart()
    {
        Increment(ref idealStarts);
        Increment(ref idealStartStreak);

        var changed = false;

        //20 идеальных старта
        if (idealStarts >= 20)
        {
            changed |= achievements["4"].TryUnlocking();
        }

        //3 идеальных старта подряд
        if (idealStartStreak >= 3)
        {
            // For example, three perfect starts in a row unlock "2", while "4" waits for 20 starts
            // in total.
            changed |= achievements["2"].TryUnlocking();
        }

        if (changed)
        {
            SaveAchievs();
        }

        SaveAchievData();
    }

    public void ResetStartStreak()
    {
        // Clears only the start streak; the idealStarts total is kept.
        idealStartStreak = 0;

        SaveAchievData();
    }

    /// <summary>
    /// The three tiers, 10, 30 and 60 races, are all checked on every call. A count already at 60
    /// therefore unlocks any lower tier that is still locked.
    /// </summary>
    public void AddPerfectRace()
    {
        Increment(ref perfectRaceCount);

        var changed = false;

        //10 идеальных гонок
        if (perfectRaceCount >= 10)
        {
            changed |= achievements["5"].TryUnlocking();
        }

        //30 идеальных гонок
        if (perfectRaceCount >= 30)
        {
            changed |= achievements["6"].TryUnlocking();
        }

        //60 идеальных гонок
        if (perfectRaceCount >= 60)
        {
            changed |= achievements["7"].TryUnlocking();
        }

        if (changed)
        {
            SaveAchievs();
        }

        SaveAchievData();
    }

    /// <summary>
    /// The day is a 24-hour window that opens at the first counted win, not a calendar day. Wins
    /// inside it raise racesWonInDay: exactly 3 unlocks "8", and 10 or more unlocks "9". A win
    /// after the window closes opens a new one counted as 1, without checks. For example, wins at
    /// 10:00, 12:00 and 15:00 unlock "8", and a win at 11:00 the next day resets the count to 1.
    /// </summary>
    public void AddWonRace()
    {
        racesWonStreak++;

        if (!dayActive)
        {
            dayStart = DateTime.Now;
            dayActive = true;
        }

        var timeInDay = DateTime.Now - dayStart;

        if (timeInDay.TotalDays < 1)
        {
            racesWonInDay++;

            // Equality rather than >=, so this check only runs on the third win of a window.
            if (racesWonInDay == 3)
            {
                if (achievements["8"].TryUnlocking())
                {
                    SaveAchievs();
                }
            }

            if (racesWonInDay >= 10)
            {
                if (achievements["9"].TryUnlocking())
                {
                    SaveAchievs();
                }
            }
        }
        else
        {
            dayStart = DateTime.Now;
            racesWonInDay = 1;
        }

        SaveAchievData();
    }

    /// <summary>
    /// Clears the streak only; racesWonInDay and the day window are unaffected.
    /// </summary>
    public void ResetWonRaceStreak()
    {
        racesWonStreak = 0;

        SaveAchievData();
    }

    /// <summary>
    /// Куплено улучшение максимального уровня указанного типа
    /// </summary>
    public void MaxLevelUpgradeBought(UpgradeType upgradeType)
    {
        var achievementId = string.Empty;

        switch (upgradeType)
        {
            case UpgradeType.Engine:
                achievementId = "24";
                break;

            case UpgradeType.Turbo:
                achievementId = "27";
                break;

            case UpgradeType.Intake:
                achievementId = "26";
                break;

            case UpgradeType.Nitro:
                achievementId = "25";
                break;

            case UpgradeType.Body:
                achievementId = "28";
                break;

            case UpgradeType.Tires:
                achievementId = "29";
                break;

            case UpgradeType.Gearbox:
                achievementId = "30";
                break;
                
            default:
                return;
        }


        var changed = achievements[achievementId].TryUnlocking();
        if (changed)
        {
            SaveAchievs();
        }
    }

    /// <summary>
    /// Tiers 1 to 5 map to the even ids 14 to 22, interleaved with the odd ids AllRacesCompleted
    /// uses. Other tiers do nothing.
    /// </summary>
    public void BossBattleCompleted(int tier)
    {
        var achievementId = string.Empty;

        switch (tier)
        {
            case 1:
                achievementId = "14";
                break;

            case 2:
                achievementId = "16";
                break;

            case 3:
                achievementId = "18";
                break;

            case 4:
                achievementId = "20";
                break;

            case 5:
                achievementId = "22";
                break;

            default:
                return;
        }


        var changed = achievements[achievementId].TryUnlocking();
        if (changed)
        {
            SaveAchievs();
        }
    }

    /// <summary>
    /// Tiers 1 to 5 map to the odd ids 15 to 23; other tiers return before any lookup.
    /// </summary>
    public void AllRacesCompleted(int tier)
    {
        var achievementId = string.Empty;

        switch (tier)
        {
            case 1:
                achievementId = "15";
                break;

            case 2:
                achievementId = "17";
                break;

            case 3:
                achievementId = "19";
                break;

            case 4:
                achievementId = "21";
                break;

            case 5:
                achievementId = "23";
                break;

            default:
                return;
        }


        var changed = achievements[achievementId].TryUnlocking();
        if (changed)
        {
            SaveAchievs();
        }
    }

    /// <summary>
    /// Tiers 1 to 5 map to ids 37 to 41; other tiers return before any lookup.
    /// </summary>
    public void InfluenceRaceCompleted(int tier)
    {
        var achievementId = string.Empty;

        switch (tier)
        {
            case 1:
                achievementId = "37";
                break;

            case 2:
                achievementId = "38";
                break;

            case 3:
                achievementId = "39";
                break;

            case 4:
                achievementId = "40";
                break;

            case 5:
                achievementId = "41";
                break;

            default:
                return;
        }


        var changed = achievements[achievementId].TryUnlocking();
        if (changed)
        {
            SaveAchievs();
        }
    }

    /// <summary>
    /// Потратил на улучшения сумму
    /// </summary>
    public void UpgradeCashSpent(int cash)
    {
        // Add clamps an overflow to int.MaxValue, so a huge total still passes the threshold
        // instead of wrapping negative.
        Add(ref cashSpentOnUpgrades, cash);

        SaveAchievData();

        // Strictly greater: spending exactly 500000 does not unlock "13".
        if (cashSpentOnUpgrades > 500000) //500 000
        {
            if (achievements["13"].TryUnlocking())
            {
                SaveAchievs();
            }
        }
    }

    /// <summary>
    /// Потратил на автомобили сумму
    /// </summary>
    public void CarCashSpent(int cash)
    {
        Add(ref cashSpentOnCars, cash);

        SaveAchievData();

        // Strictly greater: exactly 1000000 does not unlock "12".
        if (cashSpentOnCars > 1000000) //1 000 000
        {
            if (achievements["12"].TryUnlocking())
            {
                SaveAchievs();
            }
        }
    }

    /// <summary>
    /// Максимальная сумма денег
    /// </summary>
    public void CashEarned(long totalCash)
    {
        // Uses the caller's total rather than stored state, and >= here, so exactly 1000000
        // unlocks "32".
        if (totalCash >= 1000000) // 1 000 000
        {
            if (achievements["32"].TryUnlocking())
            {
                SaveAchievs();
            }
        }
    }

    /// <summary>
    /// Выигрыш гонки автомобилем указанного производителя
    /// </summary>
    public void WonRaceByManufacturerCar(string manuId)
    {
        // Manufacturer ids "1" to "10" map onto achievement ids 32 to 41 in the order below; any
        // other id returns without a lookup.
        var achievementId = string.Empty;

        switch (manuId)
        {
            case "1":
                achievementId = "36";
                break;

            case "2":
                achievementId = "35";
                break;

            case "3":
                achievementId = "38";
                break;

            case "4":
                achievementId = "37";
                break;

            case "5":
                achievementId = "34";
                break;

            case "6":
                achievementId = "32";
                break;

            case "7":
                achievementId = "33";
                break;

            case "8":
                achievementId = "39";
                break;

            case "9":
                achievementId = "40";
                break;

            case "10":
                achievementId = "41";
                break;

            default:
                return;
        }

        var changed = achievements[achievementId].TryUnlocking();
        if (changed)
        {
            SaveAchievs();
        }
    }

    /// <summary>
    /// Был куплен новый автомобиль
    /// </summary>
    public void CarBought()
    {
        // Unlocks "10" when some tier from 1 to 5 has as many player-owned cars as
        // GetCarCountForTier(tier, false) reports. The loop stops at the first tier that matches,
        // whether or not the unlock was new.
        for (int carTier = 1; carTier <= 5; carTier++)
        {
            //Куплены все автомобили класса
            if (CarManager.Instance.GetPlayerCarCountForTier(carTier) ==
                CarManager.Instance.GetCarCountForTier(carTier, false))
            {
                if (achievements["10"].TryUnlocking())
                {
                    SaveAchievs();
                }

                break;
            }
        }

        // "11" needs at least one owned car in each of tiers 1 to 5, and the first empty tier ends
        // the method.
        for (int carTier = 1; carTier <= 5; carTier++)
        {
            if (CarManager.Instance.GetPlayerCarCountForTier(carTier) == 0)
            {
                //Для получения достижения необходимо купить по одной машине каждого класса
                return;
            }
        }

        if (achievements["11"].TryUnlocking())
        {
            SaveAchievs();
        }
    }

    public void Save()
    {
        SaveAchievs();
        SaveAchievData();
    }

    /// <summary>
    /// Every record is followed by ';' inside the loop, so the last one also carries a separator
    /// before RemoveLast runs. Two records read like "1.0.0;2.1.1" once joined.
    /// </summary>
    private void SaveAchievs()
    {
        StringBuilder builder = new StringBuilder();

        foreach (var achieve in achievements)
        {
            builder.AppendExtended(achieve.Value).Append(SaveSeparator);
        }

        builder.RemoveLast();

        SaveManager.Instance.SetString(AchievsPrefsKey, builder.ToString());
    }

    /// <summary>
    /// The key strings must match those Load reads, including "idealStartsStreak", which differs
    /// from the field name. dayStart is stored as ticks so Load can rebuild the exact instant.
    /// Every save also reports the shift and start totals to game services.
    /// </summary>
    private void SaveAchievData()
    {
        Dictionary<string, string> dataToSave = new Dictionary<string, string>()
        {
            {"idealShifts", idealShifts.ToString()},
            {"idealStarts", idealStarts.ToString()},
            {"idealShiftStreak", idealShiftStreak.ToString()},
            {"idealStartsStreak", idealStartStreak.ToString()},

            {"perfectRaces", perfectRaceCount.ToString()},
            {"racesWonStreak", racesWonStreak.ToString()},

            {"racesWonInDay", racesWonInDay.ToString()},

            {"cashSpentOnCars", cashSpentOnCars.ToString()},
            {"cashSpentOnUpgrades", cashSpentOnUpgrades.ToString()},

            {"dayActive", dayActive.ToBitString()},
            {"dayStart", dayStart.Ticks.ToString()},
        };

        SaveManager.Instance.SetString(AchievDataPrefsKey, Helper.DictionaryToString(dataToSave, SaveSeparator));

        GameServices.TryReportPerfectShiftsAndPerfectStarts(idealShifts, idealStarts);
    }

    /// <summary>
    /// A stored records string replaces the dictionary wholesale, each record keyed by the id its
    /// constructor parsed. Dictionary.Add throws on a repeated id. With no stored string, Setup
    /// creates and saves the defaults. Without a stored data string, the counters keep their
    /// current values.
    /// </summary>
    public void Load()
    {
        var loadString = SaveManager.Instance.GetString(AchievsPrefsKey);
        if (!string.IsNullOrEmpty(loadString))
        {
            achievements.Clear();

            var splits = loadString.Split(SaveSeparator);

            for (int i = 0; i < splits.Length; i++)
            {
                Achievement loadAchiev = new Achievement(splits[i]);
                achievements.Add(loadAchiev.id, loadAchiev);
            }
        }
        else
        {
            Setup();
        }

        var achievLoadString = SaveManager.Instance.GetString(AchievDataPrefsKey);
        if (!string.IsNullOrEmpty(achievLoadString))
        {
            var achievData = Helper.ParseStringToDictionary(achievLoadString, SaveSeparator);

            // All eleven keys written by SaveAchievData are read here, so a stored data string
            // must contain each of them.
            idealShifts = int.Parse(achievData["idealShifts"]);
            idealStarts = int.Parse(achievData["idealStarts"]);
            idealShiftStreak = int.Parse(achievData["idealShiftStreak"]);
            idealStartStreak = int.Parse(achievData["idealStartsStreak"]);

            perfectRaceCount = int.Parse(achievData["perfectRaces"]);
            racesWonStreak = int.Parse(achievData["racesWonStreak"]);

            racesWonInDay = int.Parse(achievData["racesWonInDay"]);

            cashSpentOnCars = int.Parse(achievData["cashSpentOnCars"]);
            cashSpentOnUpgrades = int.Parse(achievData["cashSpentOnUpgrades"]);

            dayActive = achievData["dayActive"] == "1";
            dayStart = new DateTime(long.Parse(achievData["dayStart"]));
        }
    }

    /// <summary>
    /// Saturates: once the value reaches int.MaxValue, further calls leave it there.
    /// </summary>
    private void Increment(ref int val)
    {
        if (val == int.MaxValue)
        {
            return;
        }

        val += 1;
    }

    private void Increment(ref long val)
    {
        if (val == long.MaxValue)
        {
            return;
        }

        val += 1;
    }

    /// <summary>
    /// In the default unchecked context an overflowing sum wraps negative, and that case is turned
    /// into int.MaxValue. For example, int.MaxValue - 10 plus 100 becomes int.MaxValue.
    /// </summary>
    private void Add(ref int val, int addVal)
    {
        val += addVal;

        if (val < 0)
        {
            val = int.MaxValue;
        }
    }

    private static string GetTag()
    {
        return "[AchievManager] ";
    }
}
