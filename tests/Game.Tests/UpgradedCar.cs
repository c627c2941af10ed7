/// <summary>
/// A car with a six-gear engine whose every upgrade type gains the same at each level: power,
/// weight, grip, gearbox or nitro, 3 rating a level, and a power socket on the engine.
/// </summary>
static class UpgradedCar
{
	/// <summary>
	/// gains is indexed by the upgrade type, so it needs one entry for each group in
	/// upgradeGroupsRaw, and AllAt below sets seven levels to match its seven entries.
	/// </summary>
	public static CarData Make()
	{
		EngineProfile profile = new EngineProfile();
		// The top speed of each of the six gears; the first two gears share 20. Integer division
		// truncates each threshold: for 45, early is 29, good 35, perfect 38 and over 42.
		int[] maxSpeeds = { 20, 20, 32, 45, 58, 72 };
		for (int gear = 0; gear < maxSpeeds.Length; gear++)
		{
			int max = maxSpeeds[gear];
			profile.gearData[gear] = new EngineProfile.GearData(gear, 0, max)
			{
				earlySpeed = max * 65 / 100, goodSpeed = max * 78 / 100, perfectSpeed = max * 85 / 100, overSpeed = max * 95 / 100, minRPM = 1000, maxRPM = 8000
			};
		}

		CarData car = new CarData { id = "1", tier = 1, ratingBase = 100, stats = new StatGroup(200, 1200, 80, 10, 2, 40), engineProfiles = new[] { profile }, price = new Price() };
		StatGroup[] gains = { new StatGroup(12, 0, 0, 0, 0, 0), new StatGroup(10, 0, 0, 0, 0, 0), new StatGroup(6, 0, 0, 0, 0, 0), new StatGroup(0, 0, 0, 0, 1, 5), new StatGroup(0, -25, 0, 0, 0, 0), new StatGroup(0, 0, 4, 0, 0, 0), new StatGroup(0, 0, 0, 5, 0, 0) };
		for (int type = 0; type < car.upgradeGroupsRaw.Length; type++)
		{
			Upgrade[] upgrades = new Upgrade[6];
			for (int level = 0; level < upgrades.Length; level++)
			{
				// Level 0 has an empty StatGroup and rank modifier 0. Each later level carries the
				// same gain for its type, with a rank modifier of 3 × level, so 15 at level 5.
				upgrades[level] = new Upgrade { price = new Price(), rankModifier = 3 * level, statChange = level == 0 ? new StatGroup() : gains[type] };
			}
			car.upgradeGroupsRaw[type].upgrades = upgrades;
		}
		// Only group 0 gets a socket, holding two power parts: Common (bonus 4, rating 2) and Epic
		// (bonus 16, rating 8).
		car.upgradeGroupsRaw[0].sockets = new[]
		{
			new SubPartSocket { partType = SubPartType.Power, matchingSubParts = new[] { Part(SubPartRarity.Common, 4, 2), Part(SubPartRarity.Epic, 16, 8) } }
		};
		// Init runs last, after every group's upgrades and the socket are set.
		car.Init();
		return car;
	}

	public static CarParams Params(CarData car, UpgradeVals levels)
	{
		CarParams carParams = new CarParams { id = car.id, upgradeLevels = levels };
		// SetCarData runs after the id and the upgrade levels are set on the params.
		carParams.SetCarData(car);
		return carParams;
	}

	public static UpgradeVals AllAt(int level)
	{
		return new UpgradeVals(level, level, level, level, level, level, level);
	}

	static SubPart Part(SubPartRarity rarity, int bonus, int rating)
	{
		// The rarity's enum value doubles as the part id, so the two parts in the socket get
		// different ids.
		return new SubPart { id = (int) rarity, tier = 1, type = SubPartType.Power, rarity = rarity, bonus = bonus, rating = rating };
	}
}
