/*
 * Runs the mechanic, fuel and free fuel features through the host from saves built by hand, then
 * checks the in-process rules for boosts and tank size. EmptyTank writes a save with no fuel and
 * with chosen player fields and promotions. AssertInOrder checks that expected lines appear in the
 * printed output in the given order. One test reads player fields back from the saved prefs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

public class MechanicTests
{
    /// <summary>
    /// Starts a race from the map, confirms it, quits three seconds in, then waits three more.
    /// </summary>
    private static readonly string[] RaceAndQuit = { "press MapPane RaceAction", "press CharacterPopup Button1Action", "wait 3", "press RaceControl QuitAction", "wait 3" };

    [Fact]
    public void ThePlayerBuysBoostsRacesWithThemRefillsUntilThePremiumRunsShortAndWatchesAVideoForFuel()
    {
        var game = new HostProcess().TutorialDone();
        // The command groups are flattened so they all run in one start of the host, in this
        // order.
        string output = game.Run(new[]
        {
            new[] { "press MainPane DealerAction", "press DealerPane BuyAction", "back", "press MainPane PlayAction", "press MapTier MechanicAction" },
            new[] { "press MechanicPane MechanicHelp3Action", "screen", "press Popup Button1Action" },
            new[] { "press MechanicPane MechanicHelp1Action", "press CharacterPopup Button2Action", "screen", "press MechanicPane BackAction" }, RaceAndQuit,
            new[] { "press MainPane PlayAction", "press MapTier MechanicAction", "screen", "press MechanicPane MechanicHelp2Action", "press CharacterPopup Button2Action" },
            new[] { "press MechanicPane BackAction", "press FuelDisplay PressedAction", "press MechanicPane FullRefillAction", "screen" }, RaceAndQuit,
            new[] { "press FuelDisplay PressedAction", "press MechanicPane FullRefillAction", "screen", "press Popup Button1Action" },
            new[] { "press MechanicPane FreeFuelAction", "press MechanicPane WatchAction", "press MechanicPane BackAction", "press MechanicPane UpgradeTankAction", "screen", "quit" }
        }.SelectMany(commands => commands).ToArray());

        // The order matters: a repeated display value such as fuelDisplay 9 or 10 is matched only
        // after the steps before it.
        AssertInOrder(output,
            "You don't have enough gold for the mechanic.",
            "racesLeftDisplay: 1", "premiumDisplay/display: 20",
            "fuelDisplay/countDisplay: 9", "mechInactiveGroup/MechanicButton(Clone)/priceGroup/priceDisplay: 12",
            "premiumDisplay/display: 2", "fuelDisplay/countDisplay: 10",
            "fuelCountdownDisplay/display: ", "fuelDisplay/countDisplay: 9", "You don't have enough gold.",
            "upgradeTankButton/tankUpgradePriceDisplay: 1.99 USD", "premiumDisplay/display: 2", "fuelDisplay/countDisplay: 10",
            "[Store] ext_fuel not paid");
        Assert.DoesNotContain("at MechanicPane.", output);
        // Premium, tank extended, mechanic races left, unlimited fuel.
        string[] player = Regex.Match(game.Prefs(), @"player\\u0022:\\u0022([\d.]+)").Groups[1].Value.Split('.');
        Assert.Equal(new[] { "2", "0", "2", "0" }, new[] { player[2], player[6], player[8], player[9] });
    }

    [Fact]
    public void LowFuelOnTheMapOffersAVideoOnceASessionAndARaceWithoutFuelOpensTheRefillInstead()
    {
        string output = EmptyTank("|freefuel=1").Run(new[]
        {
            new[] { "screen", "press MainPane DealerAction", "press DealerPane BuyAction", "back", "press MainPane PlayAction", "screen" },
            new[] { "press CharacterPopup Button2Action", "back", "press MainPane PlayAction", "press MapPane RaceAction", "screen", "press CharacterPopup Button1Action" },
            new[] { "press CharacterPopup Button1Action", "wait 3", "press RaceControl QuitAction", "wait 3", "press MainPane PlayAction", "press MapPane RaceAction", "screen" },
            new[] { "press MechanicPane FullRefillAction", "screen", "quit" }
        }.SelectMany(commands => commands).ToArray());

        // A refill priced 6 takes premium from 25 to 19 and fills the tank to 10.
        AssertInOrder(output,
            "fuelDisplay/countDisplay: 0", "Get fuel",
            "fuelDisplay/countDisplay: 1", "Your car is too slow",
            "fuelGroup/refillCostDisplay: 6", "premiumDisplay/display: 25", "fuelDisplay/countDisplay: 0",
            "premiumDisplay/display: 19", "fuelDisplay/countDisplay: 10");
        Assert.DoesNotContain("refilled for free", output);
        // The video offer for low fuel appears only once in the whole session.
        Assert.Single(Regex.Matches(output, "Get fuel"));
    }

    [Fact]
    public void FuelThatCameBackWhileAwayIsGivenOnceAcrossStarts()
    {
        // The refill start is 1250 s back, and both starts must save 2, so fuel that came back
        // while away is not added twice.
        HostProcess game = EmptyTank("|freefuel=1", refillStart: DateTime.Now.AddSeconds(-1250).ToString("s"));
        game.Run("quit");
        string first = game.Prefs();
        game.Run("quit");

        Assert.Contains("\"NEW_LOCAL_FUEL_VAL\":2", first);
        Assert.Contains("\"NEW_LOCAL_FUEL_VAL\":2", game.Prefs());
    }

    [Fact]
    public void UnlimitedFuelReadsFullShowsNoCountAndTheFuelBarOpensNoMechanic()
    {
        // The tenth player field is 1, the unlimited fuel flag in the field list below.
        string output = EmptyTank("", "2.10000.25.1.0.0.0.0.0.1.100.0").Run("press FuelDisplay PressedAction", "screen", "quit");

        Assert.DoesNotContain("fuelDisplay/countDisplay", output);
        Assert.DoesNotContain("refillCostDisplay", output);
        Assert.DoesNotContain("at Menu.PlayerInfo.FuelDisplay", output);
    }

    [Fact]
    public void TheMechanicTutorialsBoostIsFree()
    {
        var game = new HostProcess().TutorialDone();
        // The tutorial progress string is rewound one place to the mechanic step; after the free
        // boost it is saved advanced again.
        File.WriteAllText(game.prefsPath, game.Prefs().Replace("27.6.4.4.4", "27.6.2.4.4"));
        string output = game.Run("press MainPane PlayAction", "press MapTier MechanicAction", "press MechanicPane MechanicHelp1Action", "screen", "press CharacterPopup Button2Action", "screen", "quit");

        // The price shows 12, but the tutorial boost asks 0 and premium stays at 25.
        AssertInOrder(output, "priceGroup/priceDisplay: 12", "Tune your car for the next 1 races for 0?", "racesLeftDisplay: 1", "premiumDisplay/display: 25");
        Assert.DoesNotContain("priceGroup/priceDisplay: 5", output);
        Assert.Contains("27.6.3.4.4", game.Prefs());
    }

    [Fact]
    public void ABoostRaisesTheCarsPowerByTheMechanicsPercentSoItsTimeFalls()
    {
        RaceTestData.StartGame();
        CarParams plain = RaceTestData.Params(GameData.instance.cars[0]);
        CarParams boosted = RaceTestData.Params(GameData.instance.cars[0]);
        boosted.isBoosted = true;

        // Boosting multiplies the total power percent by the mechanic's percent in integer
        // arithmetic, multiplying before dividing by 100.
        Assert.Equal(plain.TotalPowerMultPercent * GameData.instance.mechanic.helpPowerMultiplierPercent / 100, boosted.TotalPowerMultPercent);
        Assert.True(boosted.GetSimTime(false) < plain.GetSimTime(false));
    }

    [Fact]
    public void FuelFillsOnlyToTheTankAndTheBiggerTankAndUnlimitedFuelLastAcrossALoad()
    {
        FreshGame.Start();
        PlayerData.TrySpendingFuel(3);
        PlayerData.AddFuel(5);
        // 10 - 3 + 5 is capped at the tank's 10.
        Assert.Equal(10, (int)PlayerData.Fuel);

        PlayerData.SetTankExtended();
        PlayerData.TrySpendingFuel(4);
        PlayerData.Load();
        // 11 is 15 - 4, so the extended tank was full when the 4 were spent, and Load keeps both
        // values.
        Assert.Equal(11, (int)PlayerData.Fuel);
        Assert.Equal(15, PlayerData.MaxFuel);

        PlayerData.SetUnlimitedFuel();
        // With unlimited fuel, even spending 15 succeeds and leaves 15 after Load.
        Assert.True(PlayerData.TrySpendingFuel(15));
        PlayerData.Load();
        Assert.Equal(15, (int)PlayerData.Fuel);
    }

    /// <summary>A save past the tutorial with no fuel, these player fields (cash, premium, ..., unlimited fuel), promotions and free fuel interval start.</summary>
    private static HostProcess EmptyTank(string promos, string player = "2.10000.25.1.0.0.0.0.0.0.100.0", string refillStart = null)
    {
        var game = new HostProcess();
        var main = new JsonObject { ["Tut"] = "27.6.4.4.4", ["version"] = "1", ["player"] = player, ["Promos"] = "version=1|main=;;;;" + promos };
        var strings = new JsonObject { ["Main"] = main.ToJsonString() };
        if (refillStart != null)
        {
            strings["freefuel"] = new JsonObject { ["refillStart"] = refillStart }.ToJsonString();
        }
        // NEW_LOCAL_FUEL_VAL of 0 is the empty tank; freefuel is written only when a refill start
        // is given.
        File.WriteAllText(game.prefsPath, new JsonObject { ["ints"] = new JsonObject { ["NEW_LOCAL_FUEL_VAL"] = 0 }, ["strings"] = strings }.ToJsonString());
        return game;
    }

    private static void AssertInOrder(string output, params string[] parts)
    {
        // Each search starts where the previous part matched, so the parts must appear in this
        // order, and two equal parts can match the same spot.
        int at = 0;
        foreach (string part in parts)
        {
            at = output.IndexOf(part, at, StringComparison.Ordinal);
            Assert.True(at >= 0, part + " missing in order from:\n" + output);
        }
    }
}
