/*
 * Checks that the simulator's completion time falls as upgrades rise and grows with distance, and
 * that stepping it by hand gives the same time.
 */
using System;
using Xunit;

public class GameSimulatorTests
{
	static int Time(CarData car, UpgradeVals levels, RaceDistance distance = RaceDistance.Quarter)
	{
		GameSimulator simulator = new GameSimulator();
		simulator.Setup(UpgradedCar.Params(car, levels), distance);
		return simulator.SimulateCompletionTime();
	}

	[Fact]
	public void TheTimeFallsAsTheUpgradesRise()
	{
		CarData car = UpgradedCar.Make();
		for (int level = 1; level <= 5; level++)
		{
			// Each level must beat the one below it, and any single upgrade type at level 2 must
			// beat no upgrades.
			Assert.True(Time(car, UpgradedCar.AllAt(level)) < Time(car, UpgradedCar.AllAt(level - 1)), "level " + level);
		}
		foreach (UpgradeType type in Enum.GetValues(typeof(UpgradeType)))
		{
			UpgradeVals one = new UpgradeVals();
			one[type] = 2;
			Assert.True(Time(car, one) < Time(car, new UpgradeVals()), type.ToString());
		}
		Assert.True(Time(car, new UpgradeVals(), RaceDistance.Half) > Time(car, new UpgradeVals()));
	}

	[Fact]
	public void TheRaceSteppedByHandWithTheSameShiftsMatchesTheSimulatedTime()
	{
		CarParams carParams = UpgradedCar.Params(UpgradedCar.Make(), UpgradedCar.AllAt(2));
		GameSimulator simulator = new GameSimulator();
		simulator.Setup(carParams, RaceDistance.Quarter);
		int simulated = simulator.SimulateCompletionTime();

		simulator.Reset();
		int steps = 0;
		// Shifts up at each gear's perfect speed with nitro, up to gear 5, which must match what
		// SimulateCompletionTime does.
		while (!simulator.IsFinished)
		{
			if (!simulator.IsShifting && simulator.Gear < 5 && simulator.Speed >= simulator.CurrentGearData.perfectSpeed)
			{
				simulator.ShiftUp();
				simulator.ActivateNitro();
			}
			simulator.Step();
			steps++;
		}

		Assert.Equal(simulated, simulator.CompletionTime);
		// Steps are 1/64 s, so 640 steps, for example, put the time between 9,984 and 10,000 ms.
		Assert.InRange(simulated, (steps - 1) * 1000 / 64, steps * 1000 / 64);
		Assert.Equal(5, simulator.Gear);
	}
}
