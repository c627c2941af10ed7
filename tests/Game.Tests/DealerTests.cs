/*
 * Drives the dealer and garage through the host across three starts of one save. It also checks
 * car deliveries in an isolated copy of the game with the timers' clock moved, and checks that a
 * stat group colours its labels without a rating display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class DealerTests
{
    [Fact]
    public void BuysCarsRefusesADearOneAndTheGarageKeepsTheCarChosenAfterARestart()
    {
        var game = new HostProcess();
        // Past the tutorial, with 40,000 cash and 45 gold.
        File.WriteAllText(game.prefsPath, "{\"strings\":{\"Main\":\"{\\\"Tut\\\":\\\"27.6.4.4.4\\\",\\\"version\\\":\\\"1\\\",\\\"player\\\":\\\"2.40000.45.1.0.0.0.10.0.0.100.0\\\"}\"}}");

        // This run's output must show a discounted price, a five-minute delivery notice, a refusal
        // for lack of gold and no exception.
        string first = game.Run("press MainPane DealerAction", "screen",
            "press DealerPane BuyAction", "press OptionCycler NextButtonPressed", "press DealerPane BuyAction",
            "press DealerPane NextTierAction", "press DealerPane BuyAction", "screen", "press DeliveryWindow WaitAction",
            "press OptionCycler NextButtonPressed", "press DealerPane BuyAction", "screen", "quit");
        Assert.Contains("dealerPane/discountDisplay/textMesh: 15% off", first);
        Assert.Contains("dealerPane/priceDisplay/textMesh: <sprite name=\"cash\"> 6,800", first);
        Assert.Contains("carDisplay/carNameDisplay: Flash Roadster", first);
        Assert.Contains("confirmationGroup/descriptionDisplay/textMesh: Your delivery arrives in 5:00.", first);
        Assert.Contains("dealerPane/carCycler/label: Club Racer", first);
        Assert.Contains("You don't have enough gold.", first);
        Assert.DoesNotContain("Exception", first);

        // The garage opens on the current car and wraps round to the first; a car on its way is fetched for gold.
        string second = game.Run("press CarInfoDisplay PressedAction", "screen", "press OptionCycler NextButtonPressed", "press GaragePane UseAction",
            "press tier2/CompactListItem PressedAction", "screen", "press GaragePane SkipDeliveryAction", "quit");
        Assert.Contains("garagePane/carCycler/label: Flash Roadster", second);
        Assert.Contains("garagePane/deliveryButton/skipCostDisplay: 6", second);
        // The third start reopens the garage to check that the choice made in the second run
        // survived the restart.
        string third = game.Run("press CarInfoDisplay PressedAction", "screen");
        Assert.Contains("garagePane/carCycler/label: Rookie Hatch", third);
        Assert.Contains("carDisplay/carNameDisplay: Rookie Hatch", third);
        Assert.Contains("cashDisplay/display: 7,700", third);
        // (?m) makes $ match at each line end and \r? allows Windows endings, so a value such as
        // 10 is not taken for 1.
        Assert.Matches("(?m)premiumDisplay/display: 1\\r?$", third);
        Assert.Matches("PlayerCars[^.]*11\\.13\\.21", game.Prefs());
    }

    [Fact]
    public void ACarWithADeliveryTimeArrivesWhenItIsUpOrAtOnceForGold()
    {
        // The first call reruns this test in a fresh load context and returns true, so the outer
        // run stops here; inside that context Run returns false and the body runs.
        if (IsolatedGame.Run(ACarWithADeliveryTimeArrivesWhenItIsUpOrAtOnceForGold))
        {
            return;
        }
        ServicesTestGame.Start();
        // The device clock was set an hour back since the timers' clock last read it.
        PlayerPrefs.SetString("DateTimeStore", DateTime.Now.AddHours(1).Ticks.ToString());
        DateTimeStore.Init();
        var bought = new List<string>();
        var delivered = new List<string>();
        Action<CarData> onBought = c => bought.Add(c.id);
        Action<CarData> onDelivered = c => delivered.Add(c.id);
        // The events are static, so the handlers are removed in finally even when an assertion
        // fails.
        CarManager.CarBoughtEvent += onBought;
        CarManager.CarDeliveredEvent += onDelivered;
        try
        {
            CarManager cars = CarManager.Instance;
            cars.BuyCar("21", false);
            // Buying 21 again, this time with true, records no second purchase, and the car is not
            // made current while it is on its way.
            cars.BuyCar("21", true);
            PlayerCar sedan = cars.GetPlayerCar("21");
            Assert.True(sedan.IsBeingDelivered);
            // The countdown is within a second of the car's delivery time, so the clock moved back
            // does not stretch it.
            Assert.InRange(sedan.DeliverySeconds, sedan.Data.deliveryTime - 1, sedan.Data.deliveryTime);
            sedan.upgradeStatuses[UpgradeType.Turbo].SetDelivery(600);
            Assert.InRange(sedan.UpgradeDeliverySeconds(UpgradeType.Turbo), 599, 600);
            Assert.Null(cars.CurrentPlayerCar);
            Assert.Equal(new[] { "21" }, bought);
            Assert.Empty(delivered);

            // Skipping delivers the car at once, raises the delivered event and leaves no car
            // marked new.
            cars.SkipCarDelivery("21");
            Assert.False(sedan.IsBeingDelivered);
            Assert.False(cars.AnyNewCars());
            Assert.Equal(new[] { "21" }, delivered);

            // A delivery whose time ran out while the game was closed arrives on the next load, as new.
            cars.BuyCar("31", false);
            // The car's save is replaced by one whose delivery ended a second ago; Load sees the
            // delivery as started, and one second of engine time completes it and marks the car
            // new.
            SaveManager.Instance.SetString("PC_31", "2" + new CarSave { version = 2, id = "31", currentDecal = "1", deliveryTicks = DateTime.Now.AddSeconds(-1).Ticks }.ToJson());
            cars.Load();
            Assert.True(cars.GetPlayerCar("31").WasDeliveryStarted);
            Engine.Run(1f);
            Assert.False(cars.GetPlayerCar("31").WasDeliveryStarted);
            Assert.True(cars.AnyNewCars());
            Assert.Equal(new[] { "21", "31" }, delivered);
        }
        finally
        {
            CarManager.CarBoughtEvent -= onBought;
            CarManager.CarDeliveredEvent -= onDelivered;
        }
    }

    [Fact]
    public void AStatGroupWithoutARatingDisplayStillColoursItsStatLabels()
    {
        // A fresh PlayerPrefs path and Engine.Reset keep this test apart from the saves of other
        // tests.
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        Engine.Reset();
        StatDisplayGroup stats = Resources.Load<GameObject>("Prefabs/StatDisplayGroup").GetComponent<StatDisplayGroup>();
        // With the rating display removed, SetLabelColor must still reach all four stat labels.
        stats.ratingDisplay = null;

        stats.SetLabelColor(Color.red);
        foreach (StatDisplay stat in new[] { stats.power, stats.weight, stats.grip, stats.gearbox })
        {
            Assert.Equal(Color.red, stat.label.color);
        }
    }
}
