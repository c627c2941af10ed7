/*
 * Round-trips car saves through PlayerCar in three forms. The current form is '2' followed by
 * CarSave's JSON, and a broken body falls back to a fresh car. A legacy ';'-separated string is
 * parsed by LegacySaveParser and written back in the current form.
 */
using System.Collections.Generic;
using Xunit;

public class CarSaveTests
{
	[Fact]
	public void ACarSavedThroughCarSaveComesBackEqual()
	{
		CarSave save = new CarSave
		{
			version = 2, id = "21", currentColor = 3, currentDecalColor = 1, currentDecal = "2", currentPartGroup = "21_body_2",
			ownedDecals = new List<string> { "2", "3" }, ownedPartGroups = new List<string> { "21_body_2" }, deliveryTicks = 638000000000000000, bestTimes = "12000:25000"
		};
		save.upgrades.Add(new CarSave.Upgrade { type = UpgradeType.Engine, unlockedLevel = 3, usedLevel = 2, subPartRarities = new[] { SubPartRarity.Rare, SubPartRarity.None } });
		save.upgrades.Add(new CarSave.Upgrade { type = UpgradeType.Gearbox, unlockedLevel = 5, usedLevel = 5 });

		// The leading 2 marks the JSON form. Saving and reloading must give identical text, and a
		// type missing from the upgrades, such as the turbo, reads as stage 0.
		PlayerCar car = new PlayerCar("2" + save.ToJson(), "21");
		string saved = car.GetSaveString();
		PlayerCar loaded = new PlayerCar(saved, "21");

		Assert.Equal(saved, loaded.GetSaveString());
		Assert.Equal("21", loaded.carId);
		Assert.Equal(3, loaded.currentColorId);
		Assert.Equal("2", loaded.GetCurrentDecalId());
		Assert.Equal("21_body_2", loaded.GetCurrentPartGroupId());
		Assert.Equal(new[] { "2", "3" }, loaded.GetOwnedDecals());
		Assert.Equal(3, loaded.GetMaxOwnedStage(UpgradeType.Engine));
		Assert.Equal(2, loaded.GetUsedUpgradeStage(UpgradeType.Engine));
		Assert.Equal(5, loaded.GetUsedUpgradeStage(UpgradeType.Gearbox));
		Assert.Equal(0, loaded.GetUsedUpgradeStage(UpgradeType.Turbo));
		Assert.Equal(SubPartRarity.Rare, loaded.GetSubPartRarity(UpgradeType.Engine, 0));
		Assert.True(loaded.WasDeliveryStarted);
		Assert.Equal(12000, loaded.bestTime.BestQuarterTime);
		Assert.Equal(25000, loaded.bestTime.BestHalfTime);
	}

	[Fact]
	public void ABrokenSaveGivesAFreshCarWithTheDefaultDecal()
	{
		// The 2 prefix promises JSON but the body is not JSON, so the test expects a fresh car for
		// the id passed in: decal 1 and engine stage 0.
		PlayerCar car = new PlayerCar("2{not json", "31");

		Assert.Equal("31", car.carId);
		Assert.Equal("1", car.GetCurrentDecalId());
		Assert.Equal(0, car.GetMaxOwnedStage(UpgradeType.Engine));
	}

	[Fact]
	public void ALegacyCarStringParses()
	{
		string legacy = "1;13;x;4;0,2.1.0,1,3.3.0;0;2;2,3;1;13_body_1,13_body_2;13_body_2;12000:25000";

		// The parser leaves deliveryTicks null for this string, and the car built from it then
		// reports no delivery started.
		CarSave save = LegacySaveParser.ParseCarSave(legacy);
		Assert.Equal("13", save.id);
		Assert.Null(save.deliveryTicks);
		Assert.Equal(new List<string> { "13_body_1", "13_body_2" }, save.ownedPartGroups);

		// The same string handed straight to PlayerCar is recognised as legacy, and saving
		// rewrites it in the '2{' JSON form.
		PlayerCar car = new PlayerCar(legacy, "13");
		Assert.Equal(4, car.currentColorId);
		Assert.Equal(1, car.currentDecalColorId);
		Assert.Equal("2", car.GetCurrentDecalId());
		Assert.Equal(new[] { "2", "3" }, car.GetOwnedDecals());
		Assert.Equal(2, car.GetMaxOwnedStage(UpgradeType.Engine));
		Assert.Equal(1, car.GetUsedUpgradeStage(UpgradeType.Engine));
		Assert.Equal(3, car.GetUsedUpgradeStage(UpgradeType.Turbo));
		Assert.False(car.WasDeliveryStarted);
		Assert.Equal(12000, car.bestTime.BestQuarterTime);
		Assert.StartsWith("2{", car.GetSaveString());
	}
}
