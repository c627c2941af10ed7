using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class SaveTests
{
    /// <summary>
    /// The conflict popup reports this copy's "playerlevel" and "totalraces", so its text changes
    /// with them.
    /// </summary>
    const string CloudMain = "{\"Tut\":\"27.6.4.4.4\",\"player\":\"2.55555.77.5.0.0.0.10.0.0.100.0\",\"playerlevel\":\"5\",\"totalraces\":\"12\",\"version\":\"1\"}";

    static JsonNode Prefs(HostProcess game)
    {
        return JsonNode.Parse(game.Prefs());
    }

    static JsonNode Saved(HostProcess game)
    {
        // "Main" is itself a JSON string inside the prefs' strings section, so it is parsed twice.
        return JsonNode.Parse((string) Prefs(game)["strings"]["Main"]);
    }

    static string Last(string output, string label)
    {
        // Takes the last line with the label, so a check sees the screen after the final command,
        // not an earlier frame.
        return output.Split('\n').Last(line => line.Contains(label)).Trim();
    }

    /// <summary>A player past the tutorial whose cloud copy is another, further save.</summary>
    static HostProcess WithCloudCopy(bool allowed)
    {
        var game = new HostProcess();
        var prefs = new JsonObject
        {
            ["ints"] = allowed ? new JsonObject { ["DistributedPrefsAllowed"] = 1, ["DistributedPrefsAsked"] = 1 } : new JsonObject(),
            ["strings"] = new JsonObject
            {
                ["Main"] = "{\"Tut\":\"27.6.4.4.4\",\"version\":\"1\"}",
                ["DistributedPrefsCloud"] = new JsonObject { ["Main"] = CloudMain }.ToJsonString()
            }
        };
        File.WriteAllText(game.prefsPath, prefs.ToJsonString());
        return game;
    }

    [Fact]
    public void ARestartAfterPlayBringsBackTheCarTheWalletTheFuelAndTheRace()
    {
        var game = new HostProcess().TutorialDone();
        string played = game.Run("back", "press MainPane DealerAction", "press DealerPane NextColorAction", "press DealerPane BuyAction", "back",
            "press MainPane CustomizeAction", "press CustomizeCarPane NextColorAction", "back",
            "press MainPane PlayAction", "press MapPane RaceAction", "press CharacterPopup Button1Action", "wait 3",
            "press RaceControl ShiftAction", "press RaceControl ShiftAction", "press RaceControl ShiftAction", "press RaceControl ShiftAction",
            "wait 30", "press ResultsPane ContinueAction");
        JsonNode main = Saved(game);
        Assert.Equal("11", (string) main["CurrentPlayerCar"]);
        // The car record is one leading character followed by JSON, hence Substring(1).
        Assert.Equal(2, (int) JsonNode.Parse(((string) main["PC_11"]).Substring(1))["cc"]);
        Assert.Equal("1", (string) main["totalraces"]);

        // A second Run starts a new process on the same prefs file, which is the restart.
        string restarted = game.Run("back");
        Assert.Contains("carNameDisplay: Rookie Hatch", restarted);
        // Cash is compared with its last shown value rather than a fixed sum, so race rewards can
        // change without breaking this.
        Assert.Equal(Last(played, "cashDisplay/display: "), Last(restarted, "cashDisplay/display: "));
        // One race spends one fuel from the starting 10.
        Assert.Contains("fuelDisplay/countDisplay: 9", restarted);
        Assert.DoesNotContain("Exception", played);
    }

    [Fact]
    public void ACloudCopyThatDiffersIsOfferedAndYesLoadsItInPlaceOfThisSave()
    {
        var game = WithCloudCopy(true);
        // Button2 is the yes choice that loads the cloud copy.
        string output = game.Run("back", "screen", "press Popup Button2Action");

        Assert.Contains("We have detected a stored level 5 save with 12 races.", output);
        Assert.Contains("cashDisplay/display: 55,555", Last(output, "cashDisplay/display: "));
        Assert.Contains("levelText: 5", Last(output, "levelText: "));
        Assert.StartsWith("2.55555.77.5.", (string) Saved(game)["player"]);
    }

    [Fact]
    public void AConflictRaisedAgainAfterNoIsOfferedAgain()
    {
        // When Run returns true this call ends here. Otherwise the body drives the game directly
        // through Program and Engine.
        if (IsolatedGame.Run(AConflictRaisedAgainAfterNoIsOfferedAgain))
        {
            return;
        }
        IsolatedGame.Start(WithCloudCopy(true).Prefs());
        Program.Command("back");
        Assert.Contains("stored level 5 save with 12 races", Program.Screen());
        Program.Command("press", "Popup", "Button1Action");
        Assert.DoesNotContain("stored level 5 save", Program.Screen());

        // Writing the cloud entry again and re-running Init must raise the same conflict;
        // answering no does not silence it for good.
        PlayerPrefs.SetString("DistributedPrefsCloud", new JsonObject { ["Main"] = CloudMain }.ToJsonString());
        DistributedPrefs.Init();
        Engine.Run(1f);
        Assert.Contains("stored level 5 save with 12 races", Program.Screen());
    }

    [Fact]
    public void OnceThePlayerAllowsTheCloudAllIsReloadedAndNoKeepsThisSaveForTheCloud()
    {
        var game = WithCloudCopy(false);
        // Here the popup is also the ask. Button1 keeps the local save, showing the starting
        // 10,000 cash, and the local Main becomes the cloud copy.
        string output = game.Run("screen", "press Popup Button1Action");

        Assert.Contains("stored level 5 save with 12 races", output);
        Assert.Contains("cashDisplay/display: 10,000", Last(output, "cashDisplay/display: "));
        JsonNode prefs = Prefs(game);
        Assert.Equal(1, (int) prefs["ints"]["DistributedPrefsAllowed"]);
        Assert.Equal((string) prefs["strings"]["Main"], (string) JsonNode.Parse((string) prefs["strings"]["DistributedPrefsCloud"])["Main"]);
    }

    [Fact]
    public void BrokenSavedValuesStartAsTheirDefaultsToTheMainMenu()
    {
        var game = new HostProcess();
        // Every listed key gets the same unparsable value. Each must fall back to its default, and
        // the game must still reach the menu with starting rank, cash and fuel.
        var main = new JsonObject { ["Tut"] = "27.6.4.4.4", ["PlayerCars"] = "11", ["CurrentPlayerCar"] = "11", ["version"] = "1" };
        foreach (string key in new[] { "PC_11", "playerinv", "versus", "dailyrewards", "dailytasks", "lootboxes", "freefuel", "Daily", "GAnl", "Promos2", "iaptotal", "totalraces" })
        {
            main[key] = "2{broken;x;y";
        }
        File.WriteAllText(game.prefsPath, new JsonObject { ["strings"] = new JsonObject { ["Main"] = main.ToJsonString() } }.ToJsonString());

        string output = game.Run("back");

        Assert.DoesNotContain("Exception", output);
        Assert.Contains("carNameDisplay: Rookie Hatch", output);
        Assert.Contains("rankDisplay: 100", output);
        Assert.Contains("cashDisplay/display: 10,000", output);
        Assert.Contains("fuelDisplay/countDisplay: 10", output);
    }

    /// <summary>Leaves the game in the background (pending saves are written), then starts it again
    /// from the saved file as Global does.</summary>
    static void Restart()
    {
        // Pausing first writes pending saves at once; after Reset they would be lost. The calls
        // after it follow Global's start order.
        Engine.Pause(true);
        Engine.Reset();
        Options.Reset();
        DistributedPrefs.Init();
        SaveManager.Create();
        CarManager.Create();
        RaceManager.Create();
        PlayerData.Load();
        Options.Load();
        ProfileData.Load();
        TutorialManager.Create();
        AchievementManager.Create();
        PromotionManager.Create();
    }

    [Fact]
    public void EverythingThePlayerDidComesBackAfterARestart()
    {
        ServicesTestGame.Start();
        TutorialManager.Create();
        TutorialManager.Instance.DebugSetStep(TutorialStep.TutorialFinished);
        PlayerData.AddReward(new Reward { Cash = 1000, PremiumCurrency = 5, VersusCurrency = 7, Xp = 40 });
        PlayerData.TrySpendingFuel(3);
        PlayerData.SetName("Speedy");
        PlayerData.AddItem("sp_1_1_1", 2);
        CarManager.Instance.BuyCar("11", true, 2);
        PlayerCar car = CarManager.Instance.GetPlayerCar("11");
        car.SetOwnedUpgradeStage(UpgradeType.Engine, 2, true);
        car.SetSubPartRarity(UpgradeType.Engine, 1, SubPartRarity.Rare);
        // The delivery is checked as 590 to 600 seconds, leaving room for time passing during the
        // restart.
        car.upgradeStatuses[UpgradeType.Turbo].SetDelivery(600);
        car.SetDecalColorId(1);
        RaceManager.Instance.UnlockTier(2);
        AchievementManager.Instance.BossBattleCompleted(2);
        PromotionManager.Instance.MarkFreeFuelUsed();
        Options.MusicEnabled = false;
        // Cash is captured after buying the car, so the car's price does not enter the check.
        int cash = PlayerData.Cash;

        Restart();

        Assert.Equal(cash, (int) PlayerData.Cash);
        // The 7 awarded comes on top of the starting versus amount.
        Assert.Equal(7 + GameData.instance.startingCurrency.versusAmount, (int) PlayerData.VersusCurrency);
        Assert.Equal(40, (int) PlayerData.Xp);
        Assert.Equal(PlayerData.MaxFuel - 3, (int) PlayerData.Fuel);
        Assert.Equal("Speedy", PlayerData.Name);
        Assert.Equal(2, PlayerData.GetItemQuantity("sp_1_1_1"));
        car = CarManager.Instance.CurrentPlayerCar;
        Assert.Equal("11", car.carId);
        Assert.Equal(2, car.currentColorId);
        Assert.Equal(1, car.currentDecalColorId);
        Assert.Equal(2, car.GetUsedUpgradeStage(UpgradeType.Engine));
        Assert.Equal(SubPartRarity.Rare, car.GetSubPartRarity(UpgradeType.Engine, 1));
        Assert.InRange(car.UpgradeDeliverySeconds(UpgradeType.Turbo), 590, 600);
        Assert.Equal(2, RaceManager.Instance.UnlockedTier);
        Assert.True(AchievementManager.Instance.achievements["16"].unlocked);
        Assert.True(PromotionManager.Instance.FreeFuelRefillUsed);
        Assert.True(TutorialManager.Instance.IsDone());
        Assert.False(Options.MusicEnabled);
    }

    [Fact]
    public void AChangeIsWrittenTwoSecondsLaterOrAtOnceOnPauseEvenWhileSavesAreHeld()
    {
        ServicesTestGame.Start();
        // ForceSave first, so the change below is the only pending one. It is not written after
        // 1.5 s but is written by 2.5 s.
        SaveManager.Instance.ForceSave();
        SaveManager.Instance.SetString("k", "1");
        Engine.Run(1.5f);
        Assert.DoesNotContain("\"k\"", PlayerPrefs.GetString("Main"));
        Engine.Run(1f);
        Assert.Contains("\"k\":\"1\"", PlayerPrefs.GetString("Main"));

        // While SuppressSaves is set, the timed write never happens, yet a pause still writes. The
        // static flag is cleared in finally so other tests are not held.
        SaveManager.SuppressSaves = true;
        try
        {
            SaveManager.Instance.SetString("k", "2");
            Engine.Run(3f);
            Assert.Contains("\"k\":\"1\"", PlayerPrefs.GetString("Main"));
            Engine.Pause(true);
            Assert.Contains("\"k\":\"2\"", PlayerPrefs.GetString("Main"));
        }
        finally
        {
            SaveManager.SuppressSaves = false;
        }
    }

    [Fact]
    public void TheOtherSaveReplacesTheWholeStoreAndEveryManagerReloadsIt()
    {
        ServicesTestGame.Start();
        TutorialManager.Create();
        VersusManager.Create();
        CarManager.Instance.BuyCar("11", true);
        var other = new JsonObject
        {
            ["player"] = "2.777.5.3.0.0.0.10.0.0.9.0", ["Tut"] = "27.6.4.4.4", ["RM"] = "1;2", ["PlayerCars"] = "21", ["CurrentPlayerCar"] = "21",
            ["PC_21"] = "1;21;x;3;0,2.2.0;0;1;;0;;21_body_1;",
            ["versus"] = "{\"streakDay\":\"" + System.DateTime.Now.ToString("yyyy-MM-dd") + "\",\"tiers\":[{\"tier\":1,\"carId\":\"21\",\"streakStep\":2}]}"
        };

        // This replaces the whole store, and ForceReload makes each manager reread it. Car 11,
        // bought before, must then be gone, and PC_11 must be gone from the written Main.
        SaveManager.Instance.ForceLoadFromString(other.ToJsonString());
        Global.ForceReload();

        Assert.Equal(777, (int) PlayerData.Cash);
        Assert.Equal(3, (int) PlayerData.Level);
        Assert.Equal(2, RaceManager.Instance.UnlockedTier);
        Assert.True(TutorialManager.Instance.IsDone());
        Assert.Equal(2, VersusManager.Instance.GetStreakStep(1));
        Assert.False(CarManager.Instance.IsCarOwned("11"));
        PlayerCar car = CarManager.Instance.CurrentPlayerCar;
        Assert.Equal("21", car.carId);
        Assert.Equal(3, car.currentColorId);
        Assert.Equal(2, car.GetUsedUpgradeStage(UpgradeType.Engine));
        Assert.Contains("1;21;x;3;", PlayerPrefs.GetString("Main"));
        Assert.DoesNotContain("PC_11", PlayerPrefs.GetString("Main"));
    }
}
