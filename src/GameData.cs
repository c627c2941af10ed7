/*
 * Holds every game table as one serializable object and rebuilds parts of it from tab-separated
 * sheets. Init takes the shared instance from a Resources asset and runs Init on each car. Each
 * Load method reads one sheet through Sheet, reads cells by column name through Cell, and replaces
 * one field as a whole. The race loaders all go through LoadRaces, which groups rows by tier and,
 * like LoadMapInfo, creates missing tiers through GetTier. Cars copy the matching sub-parts into
 * their upgrade sockets while they are read, so subParts has to be filled before LoadAllCars runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Utils;
using MIVEFEN.GoogleDriveAccess;
using UnityEngine;

/// <summary>
/// All tables of the game: cars and their upgrades, looks and sub-parts, races of every tier,
/// levels, the shop, the versus, daily and lootbox data. Init loads it from the GameDataSO asset
/// Resources/GameData. The Load methods refill one part each from its raw sheet,
/// Resources/Sheets/&lt;name&gt;.tsv.
/// </summary>
[Serializable]
public class GameData
{
    private const string AssetPath = "GameData";
    private const string SheetsPath = "Sheets/";
    /// <summary>
    /// The order here is the order of the StatGroup constructor's arguments in ReadStats: stats[0]
    /// is power and stats[5] is nitroPower.
    /// </summary>
    private static readonly string[] StatColumns = { "power", "weight", "grip", "gearbox", "nitroTime", "nitroPower" };

    /// <summary>
    /// Null until Init runs. The Load methods are instance methods and write into whichever object
    /// they are called on.
    /// </summary>
    public static GameData instance;

    public CarData[] cars = new CarData[0];
    public DecalData[] decals = new DecalData[0];
    public CarColorPreset[] carColors = new CarColorPreset[0];
    public Color[] carDecalColors = new Color[0];
    public SubPart[] subParts = new SubPart[0];
    public List<BlueprintData> blueprints = new List<BlueprintData>();
    public MechanicData mechanic = new MechanicData();
    public OpponentNames opponentNames = new OpponentNames();
    public StatDisplayBounds[] statDisplayBounds = new StatDisplayBounds[0];
    /// <summary>
    /// Level 1 first; a level past the end uses the last entry.
    /// </summary>
    public PlayerLevelData[] levels = new PlayerLevelData[0];

    public RaceTier[] raceTiers = new RaceTier[0];
    public DifficultyThresholdGroup[] difficultyThresholds = new DifficultyThresholdGroup[0];

    public ShopData shopData = new ShopData();
    public StartingCurrencyData startingCurrency = new StartingCurrencyData();
    public int facebookLoginReward;
    /// <summary>
    /// FreeFuelTimer divides elapsed seconds by this in integer division, so it must be above zero.
    /// </summary>
    public int fuelRefillSeconds;
    /// <summary>
    /// LoadCredits builds this by joining the Credits lines with "\n".
    /// </summary>
    public string creditsJoined;

    public DailyRewardData[] dailyRewards = new DailyRewardData[0];
    public DailyTaskData[] dailyTasks = new DailyTaskData[0];
    public LootboxData[] lootboxes = new LootboxData[0];
    public VersusBetData[] versusBetData = new VersusBetData[0];
    public VersusLeaderboardData[] versusLeaderboardData = new VersusLeaderboardData[0];
    public VersusStreakData[] versusStreakData = new VersusStreakData[0];

    /// <summary>
    /// Loads the data once; reload loads it again from the asset.
    /// </summary>
    public static void Init(bool reload)
    {
        // Without reload, a second call keeps the current instance, including anything the Load
        // methods have written into it.
        if (instance != null && !reload)
        {
            return;
        }

        instance = Resources.Load<GameDataSO>(AssetPath).gameData;
        // Cars loaded from the asset get the same Init that LoadAllCars gives to cars read from
        // the sheet.
        foreach (CarData car in instance.cars)
        {
            car.Init();
        }
    }

    public PlayerLevelData GetLevelData(int level)
    {
        // Levels are 1-based and the array is 0-based. Level 0 or less reads levels[0]. With three
        // entries, level 5 reads levels[2].
        return levels[Mathf.Clamp(level - 1, 0, levels.Length - 1)];
    }

    /// <summary>
    /// Only the race arrays are emptied. The tiers, their map pictures, positions and scales all
    /// stay.
    /// </summary>
    public void ClearRaces()
    {
        foreach (RaceTier tier in raceTiers)
        {
            ClearRaces(tier);
        }
    }

    public void LoadInfluenceRaces()
    {
        // The selector picks the group out of a tier, and the action fills the columns special to
        // this race type. LoadRaces reads the columns that every race type shares.
        LoadRaces("InfluenceRaces", t => t.influenceRaceGroup, (race, row) =>
        {
            race.step = row.GetInt("step");
            race.defaultName = Cell(row, "name");
            race.koName = Cell(row, "ko");
            race.jpName = Cell(row, "jp");
        });
    }

    public void LoadBossRaces()
    {
        LoadRaces("BossRaces", t => t.bossRaceGroup, (race, row) => race.picIdOverride = Cell(row, "pic"));
    }

    public void LoadDailyRaces()
    {
        LoadRaces("DailyRaces", t => t.dailyRaceGroup, (race, row) =>
        {
            race.day = row.GetInt("day");
            race.cooldownSeconds = row.GetInt("cooldown");
            race.criminalPicIndex = row.GetInt("criminal");
        });
    }

    public void LoadZoneRaces()
    {
        // The rank cell is parsed by name into ZoneRaceData.Rank.
        LoadRaces("ZoneRaces", t => t.zoneRaceGroup, (race, row) => race.rank = Cell(row, "rank").ToEnum<ZoneRaceData.Rank>());
    }

    public void LoadModifiedRaces()
    {
        LoadRaces("ModifiedRaces", t => t.modifiedGroup, (race, row) =>
        {
            race.step = row.GetInt("step");
            // The tiers cell is kept as raw text, not parsed into numbers.
            race.allowedTiers = Cell(row, "tiers");
            race.maxRating = row.GetInt("maxRating");
        });
    }

    public void LoadMasterRaces()
    {
        LoadRaces("MasterRaces", t => t.masterRaceGroup, (race, row) => race.step = row.GetInt("step"));
    }

    public void LoadLimitedRaces()
    {
        LoadRaces("LimitedRaces", t => t.limitedRaceGroup, (race, row) =>
        {
            race.step = row.GetInt("step");
            race.requiredCarId = Cell(row, "requiredCar");
        });
    }

    public void LoadMapInfo()
    {
        // Each row places one race group, or the mechanic or versus spot, of a tier on the map. A
        // tier missing from raceTiers is created by GetTier.
        foreach (TSVData.Row row in Sheet("MapInfo"))
        {
            RaceTier tier = GetTier(row.GetInt("tier"));
            string pic = Cell(row, "pic");
            Vector2 position = new Vector2(Cell(row, "x").ToFloat(), Cell(row, "y").ToFloat());
            float scale = Cell(row, "scale").ToFloat();
            // A group value that matches none of the cases leaves the row without effect.
            switch (Cell(row, "group"))
            {
                case "influence": SetMapInfo(tier.influenceRaceGroup, pic, position, scale); break;
                case "zone": SetMapInfo(tier.zoneRaceGroup, pic, position, scale); break;
                case "boss": SetMapInfo(tier.bossRaceGroup, pic, position, scale); break;
                case "daily": SetMapInfo(tier.dailyRaceGroup, pic, position, scale); break;
                case "modified": SetMapInfo(tier.modifiedGroup, pic, position, scale); break;
                case "limited": SetMapInfo(tier.limitedRaceGroup, pic, position, scale); break;
                case "master": SetMapInfo(tier.masterRaceGroup, pic, position, scale); break;
                case "mechanic":
                    tier.mechanicPosition = position;
                    tier.mechanicScale = scale;
                    break;
                case "versus":
                    tier.versusPosition = position;
                    tier.versusScale = scale;
                    break;
            }
        }
    }

    /// <summary>
    /// A car is its first row (the id set) and the rows under it with an empty id: one for each
    /// upgrade type with ';' lists by level, engine profiles with ';' lists by gear, part groups
    /// and decals.
    /// </summary>
    public void LoadAllCars()
    {
        // Rows are split into cars by the id column. A row with an id starts a new car, and the
        // empty-id rows below it join that car. The old cars array is replaced as a whole.
        cars = Sheet("Cars").GetSplitRowsWithEmpty(row => Cell(row, "id")).Select(ReadCar).ToArray();
        foreach (CarData car in cars)
        {
            car.Init();
        }
    }

    public void LoadAllShopData()
    {
        List<TSVData.Row> rows = Sheet("Shop");
        // Every shop kind shares one sheet, and the kind column picks the reader for each row.
        // Rows of an unknown kind are dropped, and each kind keeps its sheet order. Special rows
        // are grouped by their tiers text: each distinct text becomes one item, its ';' list gives
        // allowedTiers, and its rows become the variants.
        shopData = new ShopData
        {
            items = ReadKind(rows, "item", row => new ShopData.Item
            {
                id = Cell(row, "id"),
                type = Cell(row, "type").ToEnum<CurrencyType>(),
                order = row.GetInt("order"),
                titleId = Cell(row, "title"),
                amount = ToReward(Cell(row, "reward")),
                freeAmount = ToReward(Cell(row, "free")),
                extra = Cell(row, "extra")
            }),
            specialItems = rows.Where(row => Cell(row, "kind") == "special").GetGroupedRows(row => Cell(row, "tiers"))
                .Select(group => new ShopSpecialItemData { allowedTiers = group.Key.ToIntArray(';'), variants = group.Value.Select(ReadSpecialVariant).ToArray() })
                .ToArray(),
            bossItems = ReadKind(rows, "boss", row => new ShopData.BossCarShopItem { id = Cell(row, "id"), tier = row.GetInt("tier"), carId = Cell(row, "car") }),
            starterPacks = ReadKind(rows, "starter", ReadStarterPack),
            oneTimeOffers = ReadKind(rows, "offer", row => new OneTimeOfferData
            {
                id = Cell(row, "id"),
                conditionType = Cell(row, "condition").ToEnum<OneTimeOfferData.Condition>(),
                conditionValue = row.GetInt("value"),
                timeHours = row.GetInt("time"),
                sessionsUntilShow = row.GetInt("sessions"),
                reqGameplays = row.GetInt("gameplays"),
                reqStreak = row.GetInt("streak"),
                tier = row.GetInt("tier"),
                lootboxId = Cell(row, "lootbox"),
                otherReward = ToReward(Cell(row, "reward"))
            }),
            specialLootboxOffers = ReadKind(rows, "lootboxOffer", row => new SpecialLootboxOfferData
            {
                id = Cell(row, "id"),
                conditionType = Cell(row, "condition").ToEnum<SpecialLootboxOfferData.Condition>(),
                conditionValue = row.GetInt("value"),
                durationHours = row.GetInt("time"),
                priceHard = row.GetInt("price"),
                lootboxId = Cell(row, "lootbox")
            }),
            iaps = ReadKind(rows, "iap", row => new IAPData { id = Cell(row, "id"), type = Cell(row, "type").ToEnum<ShopItemType>(), referencePrice = Cell(row, "price").ToFloat() })
        };
    }

    public void LoadLevels()
    {
        // Each level goes in at index level - 1, so level 1 lands in slot 0. This matches the
        // level - 1 lookup in GetLevelData.
        PlayerLevelData[] loaded = new PlayerLevelData[0];
        foreach (TSVData.Row row in Sheet("Levels"))
        {
            DataLoaderUtils.AddArrayElement(ref loaded, new PlayerLevelData(row.GetInt("xp"), row.GetInt("reward"), Cell(row, "refill").ToBool()), row.GetInt("level") - 1);
        }
        levels = loaded;
    }

    public void LoadNames()
    {
        List<TSVData.Row> rows = Sheet("Names");
        // Column drops empty cells, so the three lists can differ in length. A row with a name but
        // no ko cell shifts every later ko name against the names list.
        opponentNames = new OpponentNames { names = Column(rows, "name"), koNames = Column(rows, "ko"), jpNames = Column(rows, "jp") };
    }

    public void LoadDifficulties()
    {
        DifficultyThresholdGroup[] loaded = new DifficultyThresholdGroup[0];
        foreach (TSVData.Row row in Sheet("Difficulties"))
        {
            int tier = row.GetInt("tier");
            // Tier 1 goes to slot 0, like the levels table.
            DataLoaderUtils.AddArrayElement(ref loaded, new DifficultyThresholdGroup(tier, row.GetInt("easy"), row.GetInt("challenging"), row.GetInt("hard")), tier - 1);
        }
        difficultyThresholds = loaded;
    }

    public void LoadCredits()
    {
        // A row without a line column adds an empty line.
        creditsJoined = string.Join("\n", Sheet("Credits").Select(row => Cell(row, "line")));
    }

    public void LoadStartingCurrency()
    {
        // Only the first row is read. An empty sheet makes the [0] index throw
        // ArgumentOutOfRangeException.
        TSVData.Row row = Sheet("StartingCurrency")[0];
        startingCurrency = new StartingCurrencyData { cashAmount = row.GetInt("cash"), premiumAmount = row.GetInt("premium"), versusAmount = row.GetInt("versus") };
    }

    /// <summary>
    /// A tier is its first row (bets and leaderboard) and the rows under it with an empty tier,
    /// one streak reward a row.
    /// </summary>
    public void LoadAllVersusData()
    {
        // Rows with an empty tier join the tier above them. The first row of each tier gives the
        // bet and leaderboard values, and the streak rewards come from every row of the tier, the
        // first row included.
        Dictionary<string, List<TSVData.Row>> tiers = Sheet("Versus").GetGroupedRowsWithEmpty(row => Cell(row, "tier"));
        // Each tier gives one entry to each of the three arrays. The string key is parsed back
        // into the tier number.
        versusBetData = tiers.Select(t => new VersusBetData
        {
            tier = t.Key.ToInt(),
            betRange = Cell(t.Value[0], "bet").ToIntRange(),
            buttonDelta = t.Value[0].GetInt("delta"),
            maxBetChangeCount = t.Value[0].GetInt("changes"),
            allowedChange = Cell(t.Value[0], "change").ToIntRange(),
            aiBetRangeSize = t.Value[0].GetInt("aiRange"),
            ratingDifferenceForMaxBet = t.Value[0].GetInt("ratingDiff")
        }).ToArray();
        versusLeaderboardData = tiers.Select(t => new VersusLeaderboardData { tier = t.Key.ToInt(), displayPlayersTopCount = t.Value[0].GetInt("top"), maxPlayers = t.Value[0].GetInt("players") }).ToArray();
        versusStreakData = tiers.Select(t => new VersusStreakData
        {
            tier = t.Key.ToInt(),
            rewards = t.Value.Select(row => new VersusStreakReward { variant = Cell(row, "reward").ToEnum<VersusStreakReward.Variant>(), detailId = Cell(row, "detail"), quantity = row.GetInt("quantity") }).ToArray()
        }).ToArray();
    }

    public void LoadDailyRewards()
    {
        DailyRewardData[] loaded = new DailyRewardData[0];
        foreach (TSVData.Row row in Sheet("DailyRewards"))
        {
            // Day 1 goes to slot 0.
            DataLoaderUtils.AddArrayElement(ref loaded, new DailyRewardData { reward = ToReward(Cell(row, "reward")), itemId = Cell(row, "item"), itemQuantity = row.GetInt("quantity") }, row.GetInt("day") - 1);
        }
        dailyRewards = loaded;
    }

    private static List<TSVData.Row> Sheet(string name)
    {
        // For example, Sheet("Cars") loads "Sheets/Cars" through TSVData.
        return TSVData.Load(SheetsPath + name).rows;
    }

    private static string Cell(TSVData.Row row, string column)
    {
        // A missing column gives an empty string rather than throwing, so the parsing helpers get
        // "" for absent cells.
        return row.TryGetValue(column, out string cell) ? cell : string.Empty;
    }

    private static int At(int[] values, int index)
    {
        // An index past the end gives 0. At({5, 7}, 2) returns 0, so a ';' list shorter than the
        // level or gear count fills the rest with zeros.
        return index < values.Length ? values[index] : 0;
    }

    private static string[] Column(List<TSVData.Row> rows, string column)
    {
        // Empty cells are skipped, so a name list holds only the rows that have a value in that
        // column.
        return rows.Select(row => Cell(row, column)).Where(cell => !cell.IsNullOrEmpty()).ToArray();
    }

    private static T[] ReadKind<T>(List<TSVData.Row> rows, string kind, Func<TSVData.Row, T> read)
    {
        // Rows keep their sheet order, and rows of other kinds are skipped.
        return rows.Where(row => Cell(row, "kind") == kind).Select(read).ToArray();
    }

    /// <summary>
    /// "cash:600,xp:20"; a missing currency is 0.
    /// </summary>
    private static Reward ToReward(string text)
    {
        // Only the keys cash, premium, versus and xp are read. Any other key in the text is
        // ignored.
        Dictionary<string, string> values = DataLoaderUtils.SplitField(text, ',', ':');
        return new Reward { Cash = Value(values, "cash"), PremiumCurrency = Value(values, "premium"), VersusCurrency = Value(values, "versus"), Xp = Value(values, "xp") };
    }

    private static Price ToPrice(string text)
    {
        Dictionary<string, string> values = DataLoaderUtils.SplitField(text, ',', ':');
        // Reads the same text as ToReward but has no xp. "cash:500" gives Cash 500 and zero for
        // the other currencies.
        return new Price { Cash = Value(values, "cash"), PremiumCurrency = Value(values, "premium"), VersusCurrency = Value(values, "versus") };
    }

    private static int Value(Dictionary<string, string> values, string key)
    {
        // A missing key gives 0.
        return values.TryGetValue(key, out string value) ? value.ToInt() : 0;
    }

    /// <summary>
    /// One digit a level in UpgradeType order: "1111100".
    /// </summary>
    private static UpgradeVals ToUpgradeVals(string digits)
    {
        UpgradeVals vals = new UpgradeVals();
        // The loop stops at the shorter of the digit count and the Gearbox position. Extra digits
        // are ignored, and a short string leaves the later types as a new UpgradeVals holds them.
        int[] levels = digits.ToIntArray();
        for (int i = 0; i < levels.Length && i <= (int)UpgradeType.Gearbox; i++)
        {
            vals[(UpgradeType)i] = levels[i];
        }
        return vals;
    }

    /// <summary>
    /// The stat cells of a car row hold its base stats, those of an upgrade row a ';' list by level.
    /// </summary>
    private static StatGroup ReadStats(TSVData.Row row, int level)
    {
        // Each stat column is split on ';' and its entry at level is taken, or 0 if the list is
        // shorter. With power "10;20;35", level 2 gives 35 and level 3 gives 0. A car row passes
        // level 0, so a single number is read as a list of one.
        int[] stats = StatColumns.Select(column => At(Cell(row, column).ToIntArray(';'), level)).ToArray();
        return new StatGroup(stats[0], stats[1], stats[2], stats[3], stats[4], stats[5]);
    }

    private RaceTier GetTier(int tier)
    {
        // A tier past the end of the array, or an empty slot, creates a new tier at index tier -
        // 1. With two tiers, asking for tier 4 adds it at index 3.
        if (tier > raceTiers.Length || raceTiers[tier - 1] == null)
        {
            RaceTier added = new RaceTier { Tier = tier };
            // Every group of the new tier starts with an empty races array.
            ClearRaces(added);
            DataLoaderUtils.AddArrayElement(ref raceTiers, added, tier - 1);
        }
        return raceTiers[tier - 1];
    }

    /// <summary>
    /// Only the races arrays are replaced. The map data of each group is kept.
    /// </summary>
    private static void ClearRaces(RaceTier tier)
    {
        tier.influenceRaceGroup.races = new InfluenceRaceData[0];
        tier.zoneRaceGroup.races = new ZoneRaceData[0];
        tier.bossRaceGroup.races = new BossRaceData[0];
        tier.dailyRaceGroup.races = new DailyRaceData[0];
        tier.modifiedGroup.races = new ModifiedRaceData[0];
        tier.limitedRaceGroup.races = new LimitedRaceData[0];
        tier.masterRaceGroup.races = new MasterRaceData[0];
    }

    /// <summary>
    /// Each tier in the sheet gets its rows as the group's races, in order; other tiers keep theirs.
    /// </summary>
    private void LoadRaces<T>(string sheet, Func<RaceTier, RaceGroup<T>> group, Action<T, TSVData.Row> fill) where T : RaceData, new()
    {
        // Each tier's group gets a new races array in sheet row order. The common columns are read
        // first and fill runs last, so a type-specific column could overwrite a common field.
        foreach (KeyValuePair<int, List<TSVData.Row>> tierRows in Sheet(sheet).GetGroupedRows(row => row.GetInt("tier")))
        {
            group(GetTier(tierRows.Key)).races = tierRows.Value.Select(row =>
            {
                T race = new T();
                race.opponent.rating = row.GetInt("rating");
                race.opponent.carParams = new CarParams { id = Cell(row, "car"), decalId = Cell(row, "decal"), upgradeLevels = ToUpgradeVals(Cell(row, "upgrades")) };
                race.distance = Cell(row, "distance").ToEnum<RaceDistance>();
                race.winReward = ToReward(Cell(row, "win"));
                race.loseReward = ToReward(Cell(row, "lose"));
                race.idealStartCashBonus = row.GetInt("startBonus");
                race.idealShiftCashBonus = row.GetInt("shiftBonus");
                race.targetTime = row.GetInt("time");
                fill(race, row);
                return race;
            }).ToArray();
        }
    }

    private static void SetMapInfo<T>(RaceGroup<T> group, string picId, Vector2 position, float scale) where T : RaceData, new()
    {
        group.mapPicId = picId;
        group.mapPosition = position;
        group.mapScale = scale;
    }

    private CarData ReadCar(List<TSVData.Row> rows)
    {
        // Car fields come only from the first row. The scans below cover every row, the first
        // included, so a first row with an upgrade, engine, part or decal cell also adds that
        // entry.
        TSVData.Row row = rows[0];
        CarData car = new CarData
        {
            id = Cell(row, "id"),
            displayName = Cell(row, "name"),
            modelId = Cell(row, "model"),
            iconId = Cell(row, "icon"),
            buyable = Cell(row, "buyable").ToBool(),
            upgradable = Cell(row, "upgradable").ToBool(),
            tier = row.GetInt("tier"),
            price = ToPrice(Cell(row, "price")),
            xpForBuying = row.GetInt("xp"),
            deliveryTime = row.GetInt("delivery"),
            deliverySkipCost = row.GetInt("skip"),
            blueprintCount = row.GetInt("blueprints"),
            stats = ReadStats(row, 0),
            ratingBase = row.GetInt("rating"),
            ratingMax = row.GetInt("ratingMax"),
            driveType = Cell(row, "drive").ToEnum<DriveType>(),
            colorIds = Cell(row, "colors").ToIntArray(';')
        };
        // Each row with an upgrade cell becomes one group, in row order. The car's tier is passed
        // so that the sockets match only sub-parts of that tier.
        car.upgradeGroupsRaw = rows.Where(r => !Cell(r, "upgrade").IsNullOrEmpty()).Select(r => ReadUpgradeGroup(r, car.tier)).ToArray();
        car.engineProfiles = rows.Where(r => !Cell(r, "engine").IsNullOrEmpty()).Select(ReadEngineProfile).ToArray();
        car.partGroups = rows.Where(r => !Cell(r, "part").IsNullOrEmpty()).Select(r => new CarPartGroupData
        {
            id = Cell(r, "part"),
            path = Cell(r, "path"),
            displayName = Cell(r, "name"),
            price = ToPrice(Cell(r, "price")),
            winReward = ToReward(Cell(r, "win"))
        }).ToArray();
        // Each row with a decal cell adds one decal with its own price and cash bonus.
        car.decals = rows.Where(r => !Cell(r, "decal").IsNullOrEmpty()).Select(r => new CarDecalData { decalId = Cell(r, "decal"), price = ToPrice(Cell(r, "price")), cashBonus = r.GetInt("bonus") }).ToArray();
        return car;
    }

    /// <summary>
    /// Levels 0 up, as many as the rank list holds. Sockets "Power:1,Grip:3" give a socket of each
    /// part type from its required level, matching the sub-parts of that type in the car's tier.
    /// </summary>
    private UpgradeGroup ReadUpgradeGroup(TSVData.Row row, int tier)
    {
        // The rank list sets the number of levels. With ranks "1;2;3" there are levels 0 to 2, and
        // with xp "10;20" level 2 gets xp 0. Shorter price or description lists give an empty
        // price or text, and longer lists are cut off.
        int[] ranks = Cell(row, "rank").ToIntArray(';');
        int[] xp = Cell(row, "xp").ToIntArray(';');
        int[] delays = Cell(row, "delivery").ToIntArray(';');
        int[] skipCosts = Cell(row, "skip").ToIntArray(';');
        string[] prices = Cell(row, "price").Split(';');
        string[] descriptions = Cell(row, "desc").Split(';');
        UpgradeGroup group = new UpgradeGroup(Cell(row, "upgrade").ToEnum<UpgradeType>());
        group.upgrades = new Upgrade[ranks.Length];
        for (int level = 0; level < ranks.Length; level++)
        {
            group.upgrades[level] = new Upgrade
            {
                level = level,
                price = ToPrice(level < prices.Length ? prices[level] : string.Empty),
                statChange = ReadStats(row, level),
                rankModifier = ranks[level],
                description = level < descriptions.Length ? descriptions[level] : string.Empty,
                deliveryDelay = At(delays, level),
                deliverySkipCost = At(skipCosts, level),
                xp = At(xp, level)
            };
        }
        // "Power:1,Grip:3" gives two sockets. Each socket copies the sub-parts in subParts at this
        // moment that have the same tier and type, so sub-parts loaded later are not in it.
        group.sockets = DataLoaderUtils.SplitField(Cell(row, "sockets"), ',', ':').Select(socket =>
        {
            SubPartType type = socket.Key.ToEnum<SubPartType>();
            return new SubPartSocket { partType = type, requiredLevel = socket.Value.ToInt(), matchingSubParts = subParts.Where(p => p.tier == tier && p.type == type).ToArray() };
        }).ToArray();
        return group;
    }

    /// <summary>
    /// Speeds are ';' lists by gear, as many gears as the max list holds; rpm is the "min;max" range.
    /// </summary>
    private static EngineProfile ReadEngineProfile(TSVData.Row row)
    {
        // The max list sets the number of gears. With max "60;100;140" there are gears 0 to 2, and
        // any other list that is shorter gives 0 for the missing gears.
        int[] minSpeeds = Cell(row, "min").ToIntArray(';');
        int[] early = Cell(row, "early").ToIntArray(';');
        int[] good = Cell(row, "good").ToIntArray(';');
        int[] perfect = Cell(row, "perfect").ToIntArray(';');
        int[] over = Cell(row, "over").ToIntArray(';');
        int[] maxSpeeds = Cell(row, "max").ToIntArray(';');
        // Every gear gets the same rpm range.
        IntRange rpm = Cell(row, "rpm").ToIntRange();
        // The engine cell marks the row as an engine profile and also gives its upgrade level.
        EngineProfile profile = new EngineProfile { upgradeLevel = row.GetInt("engine"), gearData = new EngineProfile.GearData[maxSpeeds.Length] };
        for (int gear = 0; gear < maxSpeeds.Length; gear++)
        {
            profile.gearData[gear] = new EngineProfile.GearData(gear, At(minSpeeds, gear), maxSpeeds[gear])
            {
                earlySpeed = At(early, gear),
                goodSpeed = At(good, gear),
                perfectSpeed = At(perfect, gear),
                overSpeed = At(over, gear),
                minRPM = rpm.min,
                maxRPM = rpm.max
            };
        }
        return profile;
    }

    /// <summary>
    /// A variant's conditions are an operator and a value, as "&gt;=5000"; an empty cell is Ignored.
    /// </summary>
    private static ShopSpecialItemData.Variant ReadSpecialVariant(TSVData.Row row)
    {
        ShopSpecialItemData.Variant variant = new ShopSpecialItemData.Variant
        {
            id = Cell(row, "id"),
            isDefault = Cell(row, "default").ToBool(),
            reward = ToReward(Cell(row, "reward")),
            extra = Cell(row, "extra")
        };
        // GetBoolOpStringFrom takes the operator prefix, and the rest is parsed as the value:
        // ">=5000" gives the operator ">=" and the value 5000.
        string cash = Cell(row, "cash");
        string cashOp = DataLoaderUtils.GetBoolOpStringFrom(cash);
        variant.cashOp = cashOp.ToBoolOp();
        variant.cashValue = cash.Substring(cashOp.Length).ToInt();
        string premium = Cell(row, "premium");
        string premiumOp = DataLoaderUtils.GetBoolOpStringFrom(premium);
        variant.premiumOp = premiumOp.ToBoolOp();
        variant.premiumValue = premium.Substring(premiumOp.Length).ToInt();
        return variant;
    }

    /// <summary>
    /// flags holds one digit each for needsCarFromCurrentTier, playerHasEndlessEnergy,
    /// needsCashSpent, hasUnlimitedFuel and needsSubPartsInstalled; pack1 and pack2 are
    /// "picId;CurrencyType;amount;betterOfferDelta".
    /// </summary>
    private static StarterPackData ReadStarterPack(TSVData.Row row)
    {
        // The flag digits have no separator. Missing digits read as 0 through At, so they are
        // false. "10100" sets needsCarFromCurrentTier and needsCashSpent.
        int[] flags = Cell(row, "flags").ToIntArray();
        return new StarterPackData
        {
            id = Cell(row, "id"),
            tier = row.GetInt("tier"),
            needsCarFromCurrentTier = At(flags, 0) == 1,
            playerHasEndlessEnergy = At(flags, 1) == 1,
            needsCashSpent = At(flags, 2) == 1,
            hasUnlimitedFuel = At(flags, 3) == 1,
            needsSubPartsInstalled = At(flags, 4) == 1,
            needsCashSpentMoreThanAmount = Cell(row, "value").ToFloat(),
            carId = Cell(row, "car"),
            currency1 = ReadCurrencyPack(Cell(row, "pack1")),
            currency2 = ReadCurrencyPack(Cell(row, "pack2")),
            discountPercent = row.GetInt("discount"),
            referenceCost = Cell(row, "price").ToFloat(),
            time = row.GetInt("time"),
            subPartsLimit = row.GetInt("limit"),
            lootboxId = Cell(row, "lootbox"),
            betterOfferMinutes = row.GetInt("better")
        };
    }

    private static StarterPackData.CurrencyPack ReadCurrencyPack(string text)
    {
        // An empty cell still splits into one part, so picId becomes "". Three parts set picId,
        // type and amount and leave betterOfferDelta at 0.
        string[] parts = text.Split(';');
        return new StarterPackData.CurrencyPack
        {
            picId = parts[0],
            type = (parts.Length > 1 ? parts[1] : string.Empty).ToEnum<CurrencyType>(),
            amount = parts.Length > 2 ? parts[2].ToInt() : 0,
            betterOfferDelta = parts.Length > 3 ? parts[3].ToInt() : 0
        };
    }
}
