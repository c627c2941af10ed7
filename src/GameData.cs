using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All tables of the game: cars and their upgrades, looks and sub-parts, races of every tier,
/// levels, the shop, the versus, daily and lootbox data. Init loads it from the GameDataSO asset
/// Resources/GameData.
/// </summary>
[Serializable]
public class GameData
{
    private const string AssetPath = "GameData";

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
    public int fuelRefillSeconds;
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
        if (instance != null && !reload)
        {
            return;
        }

        instance = Resources.Load<GameDataSO>(AssetPath).gameData;
        foreach (CarData car in instance.cars)
        {
            car.Init();
        }
    }

    public PlayerLevelData GetLevelData(int level)
    {
        return levels[Mathf.Clamp(level - 1, 0, levels.Length - 1)];
    }
}
