/*
 * Tutorial tests at three levels. One HostProcess plays the whole tutorial over two launches;
 * single events and restarts are applied to a saved step string; menus are started by IsolatedGame
 * from a chosen step. Progress lives under the prefs key "Tut" as five integers joined by dots, in
 * the order State builds them. Commands and Drive build command lists for HostProcess.Run, and
 * InOrder checks the order of the output. Saved and StartMenuAt read and write the prefs JSON,
 * whose "Main" value is itself a JSON string.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    /// <summary>
    /// Presses the character popup's first button. The scripts below send it after each tutorial
    /// popup they expect.
    /// </summary>
    const string Okay = "press CharacterPopup Button1Action";

    /// <summary>
    /// A launch and four shifts after the given waits, nitro after the third: late in each perfect
    /// band, they win the opponent race in car "13" and the first zone and rival races in the Rookie Hatch.
    /// </summary>
    static IEnumerable<string> Drive(params string[] waits)
    {
        // For the five-wait arrays below this yields 13 commands: a wait and a shift press for
        // each entry, a nitro press after the third shift (i == 2), then a ten-second wait and a
        // screen dump so the result reaches the output.
        for (int i = 0; i < waits.Length; i++)
        {
            yield return "wait " + waits[i];
            yield return "press RaceControl ShiftAction";
            if (i == 2)
            {
                yield return "press RaceControl NitroAction";
            }
        }
        yield return "wait 10";
        yield return "screen";
    }

    /// <summary>
    /// Waits before each shift, one array for each car Drive is used with. The scripted races below
    /// depend on these waits winning.
    /// </summary>
    static readonly string[] TutorialCar = { "1.85", "1.4", "1.25", "1", "2.35" };
    static readonly string[] RookieHatch = { "2.75", "1.45", "1.75", "1.2", "3.65" };

    static string[] Commands(params object[] parts)
    {
        // Flattens strings and string sequences, in order, into one array. A part that is neither
        // a string nor an IEnumerable<string> fails the cast with InvalidCastException. For
        // example, Commands("a", Drive(TutorialCar)) gives 14 commands.
        var commands = new List<string>();
        foreach (object part in parts)
        {
            if (part is string command)
            {
                commands.Add(command);
            }
            else
            {
                commands.AddRange((IEnumerable<string>) part);
            }
        }
        return commands.ToArray();
    }

    static void InOrder(string output, params string[] texts)
    {
        // Each search starts where the previous text was found, not past it, so the texts must
        // occur in the listed order. Two equal texts need a different text between them to force
        // two separate hits, as the two "You won!" lines below have.
        int at = 0;
        foreach (string text in texts)
        {
            at = output.IndexOf(text, at);
            Assert.True(at >= 0, text + " not shown in order");
        }
        // Exception text anywhere in the output fails the check, not only inside the matched span.
        Assert.DoesNotContain("Exception", output);
    }

    static string Saved(HostProcess game, string key)
    {
        // "Main" is a JSON string stored inside the prefs JSON, so two parses are needed: first
        // the file, then that string, from which the key is read.
        return (string) JsonNode.Parse((string) JsonNode.Parse(game.Prefs())["strings"]["Main"])[key];
    }

    [Fact]
    public void AFirstStartIsPlayedThroughTheTutorialToItsEndAcrossARestart()
    {
        var game = new HostProcess();
        // First launch: the name is entered and the solo and opponent races are driven in the
        // tutorial car. The Rookie Hatch is bought at the dealer, a zone race and the rival race
        // are won in it, and the daily reward is claimed. The boss race is then quit from
        // RaceControl, which the saved steps below count as lost.
        string first = game.Run(Commands("press InitialNameWindow NameAction", "type Speedy", "press InitialNameWindow ConfirmAction", "screen",
            Okay, Drive(TutorialCar), Okay, Drive(TutorialCar), Okay, "screen", "press DealerPane BuyAction", "back",
            "press MainPane PlayAction", "screen", Okay, "press MapPane RaceAction", Okay, Drive(RookieHatch),
            "press ResultsPane ContinueAction", "press MainPane PlayAction", "screen", Okay, "screen", Okay, "press MapPane RaceAction", Drive(RookieHatch),
            "press ResultsPane ContinueAction", "press DailyRewardsPane ClaimAction", "back", "screen", Okay, "screen", Okay, "back",
            "press MainPane PlayAction", "screen", "press MapPane RaceAction", Okay, "press RaceControl QuitAction", "quit"));

        InOrder(first, "You're new here", "Now let's race a real opponent!", "You need a car of your own", "dealerPane/carCycler/label: Rookie Hatch",
            "Win zone races", "outcomeDisplay/textMesh: You won!", "You won! The whole town", "A rival wants to race you. Show them",
            "outcomeDisplay/textMesh: You won!", "You beat the rival!", "Come back every day", "raceInfoBar/nameDisplay/textMesh: Boss Race");
        Assert.Equal("Speedy", Saved(game, "playername"));
        // The boss race was lost: the upgrade, mechanic and customize lessons wait; nitro was used.
        Assert.Equal("19.2.1.1.4", Saved(game, "Tut"));

        // Second launch on the same prefs. It first hides the promo pack window, then visits the
        // mechanic and its help popup and buys an upgrade with cash after stepping back three
        // types. It changes a colour and a decal, quits three races at once and enters the daily
        // race. This leaves the same step string that SkipTutorial writes.
        string second = game.Run("press PromoPackWindow HideAction", "press MainPane PlayAction", "screen", Okay,
            "press MapTier MechanicAction", "screen", Okay, "press MechanicPane MechanicHelp1Action", "press CharacterPopup Button2Action", "back", "back",
            "press MainPane UpgradesAction", "press UpgradePane PrevUpgradeAction", "press UpgradePane PrevUpgradeAction", "press UpgradePane PrevUpgradeAction",
            "press UpgradePane BuyWithCashAction", "press Popup Button2Action", "press PopupLevel CloseAction", "back", "screen", Okay,
            "press MainPane CustomizeAction", "press CustomizeCarPane NextColorAction", "press decalCycler/OptionCycler NextButtonPressed", "back",
            "press MainPane PlayAction", "press MapPane RaceAction", Okay, "press RaceControl QuitAction",
            "press MainPane PlayAction", "press MapPane RaceAction", Okay, "press RaceControl QuitAction",
            "press MainPane PlayAction", "press MapPane RaceAction", Okay, "press RaceControl QuitAction", Okay,
            "press MainPane PlayAction", "screen", Okay, "press MapPane RaceAction", "press DailyPane RaceAction", "press RaceControl QuitAction", "quit");

        InOrder(second, "Upgrade your car to win harder races.", "The mechanic tunes your car", "Great! Your car is faster now.",
            "raceInfoBar/nameDisplay/textMesh: Daily Race", "A new daily race waits for you");
        Assert.Equal("27.6.3.4.4", Saved(game, "Tut"));
    }

    /// <summary>
    /// Builds the dotted form from the manager's live fields, so it can be compared with "Tut"
    /// strings. Step 20 with UpgradeStep 2 and the other fields at 0 gives "20.2.0.0.0".
    /// </summary>
    static string State(TutorialManager tutorial)
    {
        return (int) tutorial.Step + "." + (int) tutorial.UpgradeStep + "." + (int) tutorial.MechanicStep + "." + (int) tutorial.CustomizeStep + "." + (int) tutorial.NitroStep;
    }

    /// <summary>Saved steps are Step.Upgrade.Mechanic.Customize.Nitro, as ints.</summary>
    [Theory]
    [InlineData("1.0.0.0.0", TutorialEvent.NameChosen, "2.0.0.0.0")]
    [InlineData("7.0.0.0.0", TutorialEvent.CarBought, "8.0.0.1.0")]
    [InlineData("9.0.0.1.0", TutorialEvent.ZoneRaceStarted, "10.0.0.1.0")]
    [InlineData("13.0.0.1.0", TutorialEvent.InfluenceRaceCongratulated, "13.0.0.1.0")]
    [InlineData("15.0.0.1.4", TutorialEvent.InfluenceRaceCongratulated, "16.0.1.1.4")]
    [InlineData("24.0.1.1.4", TutorialEvent.MechanicVisited, "25.0.1.1.4")]
    [InlineData("20.0.0.0.0", TutorialEvent.LostARace, "20.2.0.0.0")]
    [InlineData("20.2.0.0.0", TutorialEvent.UpgradesEntered, "20.3.0.0.0")]
    [InlineData("20.2.0.0.0", TutorialEvent.UpgradeChanged, "20.2.0.0.0")]
    [InlineData("20.3.0.0.0", TutorialEvent.UpgradeChanged, "20.4.0.0.0")]
    [InlineData("20.4.0.0.0", TutorialEvent.UpgradeBought, "20.5.0.0.0")]
    [InlineData("20.0.0.0.0", TutorialEvent.FreeMechanicUsed, "20.0.0.0.0")]
    [InlineData("20.0.2.0.0", TutorialEvent.FreeMechanicUsed, "20.0.3.0.0")]
    [InlineData("20.0.0.1.0", TutorialEvent.CustomizeDecalChanged, "20.0.0.1.0")]
    [InlineData("20.0.0.1.0", TutorialEvent.CustomizeColorChanged, "20.0.0.2.0")]
    [InlineData("20.0.0.2.0", TutorialEvent.CustomizeDecalChanged, "20.0.0.3.0")]
    [InlineData("20.0.0.2.0", TutorialEvent.CustomizeLeft, "20.0.0.2.0")]
    [InlineData("20.0.0.3.0", TutorialEvent.CustomizeLeft, "20.0.0.4.0")]
    [InlineData("20.0.0.1.0", TutorialEvent.CustomizeDecalBought, "20.0.0.4.0")]
    [InlineData("20.0.0.0.0", TutorialEvent.NitroBought, "20.0.0.0.3")]
    [InlineData("20.0.0.0.3", TutorialEvent.NitroUsed, "20.0.0.0.4")]
    public void TheStepAfterAnEvent(string saved, TutorialEvent tutorialEvent, string expected)
    {
        RaceTestData.StartGame();
        // Sets the starting state directly as a saved string in the dotted form that State builds.
        SaveManager.Instance.SetString("Tut", saved);

        // Per the cases, an event counts only at the matching lesson state. UpgradeChanged moves
        // the upgrade field from 3 to 4 but leaves 2 alone, and FreeMechanicUsed acts only at
        // mechanic field 2. InfluenceRaceCongratulated acts only at step 15, where it also sets
        // the mechanic field to 1. CustomizeDecalBought jumps the customize field from 1 straight
        // to 4.
        TutorialManager.Instance.TutorialEventCompleted(tutorialEvent);

        Assert.Equal(expected, State(TutorialManager.Instance));
    }

    [Fact]
    public void ARestartResumesBeforeTheRaceOfAStepAndAnOldSaveLoadsWithItsDefaults()
    {
        RaceTestData.StartGame();
        TutorialManager tutorial = TutorialManager.Instance;
        // Each race-started or explained step is expected to load back as the race step before it,
        // so a restart puts the player in front of that race again.
        var resumed = new Dictionary<TutorialStep, TutorialStep>
        {
            { TutorialStep.ZoneRaceStarted, TutorialStep.ZoneRace }, { TutorialStep.InfluenceRaceExplained, TutorialStep.InfluenceRace },
            { TutorialStep.BossRaceExplained, TutorialStep.BossRace }, { TutorialStep.DailyRaceExplained, TutorialStep.DailyRace }
        };
        foreach (KeyValuePair<TutorialStep, TutorialStep> step in resumed)
        {
            tutorial.DebugSetStep(step.Key);
            // Load is expected to turn each key step into its mapped value, so the mapping takes
            // effect on load and not when the step is set.
            tutorial.Load();
            Assert.Equal(step.Value, tutorial.Step);
        }

        // An old save of two fields; until the tutorial ends only tier 1's limited and modified races are open.
        RaceTier tier = RaceManager.Instance.GetTierData(1);
        // A two-field save loads with the missing fields as 0, and its second field also comes out
        // as 0, giving "8.0.0.0.0".
        SaveManager.Instance.SetString("Tut", "8.1");
        tutorial.Load();
        Assert.Equal("8.0.0.0.0", State(tutorial));
        Assert.False(tier.zoneRaceGroup.IsUnlocked || tier.MechanicUnlocked);
        Assert.True(tier.limitedRaceGroup.IsUnlocked && tier.modifiedGroup.IsUnlocked);

        // The finished string opens tier 1's zone and daily races and the mechanic, and no action
        // name stays restricted.
        SaveManager.Instance.SetString("Tut", "27.6.3.4.4");
        tutorial.Load();
        Assert.True(tier.zoneRaceGroup.IsUnlocked && tier.dailyRaceGroup.IsUnlocked && tier.MechanicUnlocked);
        Assert.False(tutorial.IsActionRestricted("anything"));
    }

    static void StartMenuAt(string step)
    {
        // Builds prefs whose "Main" value is escaped JSON. Step "7.0.0.0.0" gives
        // {"strings":{"Main":"{\"Tut\":\"7.0.0.0.0\",\"version\":\"1\"}"}}.
        IsolatedGame.Start("{\"strings\":{\"Main\":\"{\\\"Tut\\\":\\\"" + step + "\\\",\\\"version\\\":\\\"1\\\"}\"}}");
    }

    [Fact]
    public void TheDealerStepKeepsThePlayerAtTheDealerUntilACarIsBoughtWithTheArrowsOnEachStep()
    {
        // A true result from IsolatedGame.Run ends the test here. The code below runs only when it
        // returns false, and the same guard opens the tests after this one.
        if (IsolatedGame.Run(TheDealerStepKeepsThePlayerAtTheDealerUntilACarIsBoughtWithTheArrowsOnEachStep))
        {
            return;
        }
        StartMenuAt("7.0.0.0.0");
        TutorialManager tutorial = TutorialManager.Instance;
        MenuTutorialItems arrows = MenuTutorialItems.instance;
        Assert.Contains("You need a car of your own", Program.Screen());
        // At step 7 the back action "escape" is held, while buying a car, leaving the shop and
        // shop items stay allowed.
        Assert.True(tutorial.IsActionRestricted("escape"));
        Assert.False(tutorial.IsActionRestricted("buy_car") || tutorial.IsActionRestricted("escape_shop") || tutorial.IsActionRestricted("shop_item"));

        Program.Command("press", "CharacterPopup", "Button1Action");
        Assert.Equal(PaneType.CarShop, MenuControl.instance.GetCurrentPaneType());
        // On arrival only the buy arrow shows. The car-switch and map arrows stay hidden until a
        // car is bought.
        Assert.True(arrows.dealerBuy.activeSelf);
        Assert.False(arrows.dealerCarSwitch.activeSelf || arrows.goMap.activeSelf);
        // The back key and the top bar's back button ("escape") are held while a car is due.
        Program.Command("back");
        Assert.Equal(PaneType.CarShop, MenuControl.instance.GetCurrentPaneType());

        Program.Command("press", "DealerPane", "BuyAction");
        // Buying moves the step to ZoneRace, frees escape and replaces the buy arrow with the
        // back, map and race arrows. The save then holds step 8 with customize field 1.
        Assert.Equal(TutorialStep.ZoneRace, tutorial.Step);
        Assert.False(tutorial.IsActionRestricted("escape"));
        Assert.True(arrows.dealerGoBack.activeSelf && arrows.goMap.activeSelf && arrows.goRace.activeSelf);
        Assert.False(arrows.dealerBuy.activeSelf);
        Program.Command("back");
        Assert.Equal(PaneType.Main, MenuControl.instance.GetCurrentPaneType());
        Assert.Equal("8.0.0.1.0", SaveManager.Instance.GetString("Tut"));

        // Once the upgrade lesson is explained, its arrows replace the step's.
        tutorial.TutorialEventCompleted(TutorialEvent.UpgradesEntered);
        // After UpgradesEntered, the refreshed arrows point to upgrades and back from the map, and
        // the map arrow is gone.
        arrows.Refresh();
        Assert.True(arrows.goUpgrades.activeSelf && arrows.mapBack.activeSelf);
        Assert.False(arrows.goMap.activeSelf);
    }

    [Fact]
    public void SkippingTheTutorialTakesThePlayerToTheDealerWithEveryLessonDoneAndTier1Open()
    {
        if (IsolatedGame.Run(SkippingTheTutorialTakesThePlayerToTheDealerWithEveryLessonDoneAndTier1Open))
        {
            return;
        }
        StartMenuAt("2.0.0.0.0");
        // The skip is not offered: the first popup has only its okay button.
        Assert.DoesNotContain("Button2", Program.Screen());

        TutorialManager.Instance.SkipTutorial();
        Engine.Run(2f);

        // The skip ends at the dealer on tier 1 with "27.6.3.4.4", the same string the full
        // two-launch run saves. Every tier 1 race group and the mechanic are open.
        Assert.Equal(PaneType.CarShop, MenuControl.instance.GetCurrentPaneType());
        Assert.Contains("dealerPane/tierDisplay/textMesh: Tier 1", Program.Screen());
        Assert.True(TutorialManager.Instance.IsDone());
        Assert.False(TutorialManager.Instance.IsActionRestricted("escape"));
        Assert.Equal("27.6.3.4.4", SaveManager.Instance.GetString("Tut"));
        RaceTier tier = RaceManager.Instance.GetTierData(1);
        Assert.True(tier.zoneRaceGroup.IsUnlocked && tier.bossRaceGroup.IsUnlocked && tier.dailyRaceGroup.IsUnlocked && tier.MechanicUnlocked);
    }
}
