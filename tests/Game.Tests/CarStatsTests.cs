/*
 * Checks the upgrade arithmetic of the car from UpgradedCar.Make: stats summed over upgrade
 * levels, a rating built from each type's current level, and the bonus of a fitted sub-part.
 */
using Xunit;

public class CarStatsTests
{
	[Fact]
	public void UpgradeStatsAddUpOverTheLevelsAndRatingTakesEachTypesCurrentModifier()
	{
		CarData car = UpgradedCar.Make();
		UpgradeVals levels = new UpgradeVals(2, 1, 0, 0, 3, 0, 5);

		StatGroup stats = car.GetUpgradedStats(levels);
		Assert.Equal(200 + 2 * 12 + 10, stats.power);
		Assert.Equal(1200 - 3 * 25, stats.weight);
		Assert.Equal(10 + 5 * 5, stats.gearbox);
		Assert.Equal(80, stats.grip);
		Assert.Equal(100 + 6 + 3 + 9 + 15, car.GetUpgradedRating(levels));
		// Going from engine level 2 back to 0 removes both 12-point steps, giving -24.
		Assert.Equal(-2 * 12, car.GetDifferenceBetweenUpgrades(UpgradeType.Engine, 2, 0).power);
	}

	[Fact]
	public void AFittedSubPartAddsItsBonusAndRatingAndAnEmptySocketNothing()
	{
		CarData car = UpgradedCar.Make();
		UpgradeVals levels = new UpgradeVals(1, 0, 0, 0, 0, 0, 0);
		SubPartGroup parts = new SubPartGroup();
		Assert.Equal(car.GetUpgradedStats(levels).power, car.GetUpgradedStats(levels, parts).power);

		parts.SetPartRarity(UpgradeType.Engine, 0, SubPartRarity.Epic);
		// An Epic part in engine socket 0 adds 16 power and 8 rating on top of level 1's 12 and 3;
		// the test expects a Rare part in that socket to add no power.
		Assert.Equal(200 + 12 + 16, car.GetUpgradedStats(levels, parts).power);
		Assert.Equal(100 + 3 + 8, car.GetUpgradedRating(levels, parts));

		parts.SetPartRarity(UpgradeType.Engine, 0, SubPartRarity.Rare);
		Assert.Equal(200 + 12, car.GetUpgradedStats(levels, parts).power);
	}
}
