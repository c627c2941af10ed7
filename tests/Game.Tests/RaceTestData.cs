using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Test data for the race tests: a car with a six-gear engine, and a game of two tiers around it on
/// a fresh engine and save.
/// </summary>
static class RaceTestData
{
	public static CarData Car(string id, int power)
	{
		EngineProfile profile = new EngineProfile();
		int[] maxSpeeds = { 26, 15, 25, 35, 48, 65 };
		for (int gear = 0; gear < maxSpeeds.Length; gear++)
		{
			int max = maxSpeeds[gear];
			profile.gearData[gear] = new EngineProfile.GearData(gear, 0, max)
			{
				earlySpeed = max * 55 / 100, goodSpeed = max * 70 / 100, perfectSpeed = max * 80 / 100, overSpeed = max * 92 / 100, minRPM = 1000, maxRPM = 7000
			};
		}

		CarData car = new CarData { id = id, tier = 1, ratingBase = power / 2, stats = new StatGroup(power, 1200, 80, 0, 2, 50), engineProfiles = new[] { profile }, price = new Price() };
		foreach (UpgradeGroup group in car.upgradeGroupsRaw)
		{
			group.upgrades = new[] { new Upgrade() };
		}
		car.Init();
		return car;
	}

	public static CarParams Params(CarData car)
	{
		CarParams carParams = new CarParams { id = car.id };
		carParams.SetCarData(car);
		return carParams;
	}

	/// <summary>
	/// A fresh engine, save and game data; every tier has nine boss races and three of each other group.
	/// </summary>
	public static void StartGame()
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), "races-" + Guid.NewGuid().ToString("N") + ".json"));
		Engine.Reset();
		GameData.instance = new GameData
		{
			cars = new[] { Car("1", 200), Car("2", 150) },
			raceTiers = new[] { Tier(), Tier() },
			difficultyThresholds = new[] { new DifficultyThresholdGroup(1, 500, 250, 0), new DifficultyThresholdGroup(2, 2000, 1000, 100) }
		};
	}

	static RaceTier Tier()
	{
		RaceTier tier = new RaceTier();
		tier.bossRaceGroup.races = Races<BossRaceData>(9);
		tier.influenceRaceGroup.races = Races<InfluenceRaceData>(3);
		tier.dailyRaceGroup.races = Races<DailyRaceData>(3);
		tier.modifiedGroup.races = Races<ModifiedRaceData>(3);
		tier.limitedRaceGroup.races = Races<LimitedRaceData>(3);
		tier.masterRaceGroup.races = Races<MasterRaceData>(3);
		return tier;
	}

	static T[] Races<T>(int count) where T : RaceData, new()
	{
		T[] races = new T[count];
		for (int i = 0; i < count; i++)
		{
			races[i] = new T { opponent = new Opponent { carParams = new CarParams { id = "2" } }, winReward = new Reward(), loseReward = new Reward() };
		}
		return races;
	}
}
