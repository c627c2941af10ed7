/*
 * Tests the versus mode: bets and their rewards, the daily win streak and its rewards, the search
 * for opponents (made-up ones or other players' replays from the server), the computer's bet
 * bargaining, and a replay repeating a recorded race. Some tests call VersusManager directly after
 * FreshGame.Start. Others drive the game by text commands through Press and Program.Screen, or
 * through a separate HostProcess whose printed output is split into screens, and they check the
 * shown text. The tests that begin with IsolatedGame.Run return at once when it returns true, and
 * otherwise start their own game from ShopTests.Save.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using GameServer;
using MIVEFEN.LitJson;
using UnityEngine.SceneManagement;
using Xunit;

public class VersusTests
{
    /// <summary>
    /// A made-up opponent: car "1", rating 120, and no input frames.
    /// </summary>
    static VersusReplay Opponent()
    {
        return new VersusReplay
        {
            id = "r1",
            replay = new VersusReplay.Replay { playerName = "Rival", rating = 120, carDescriptor = new CarDescriptor { id = "1" } }
        };
    }

    /// <summary>
    /// Returns null when the list has no local player, which the last-week check relies on.
    /// </summary>
    static VersusLeaderboardPlayer LocalPlayer(List<VersusLeaderboardPlayer> players)
    {
        return players.Find(p => p.isLocal);
    }

    [Fact]
    public void AWonBetGainsTheBetInCurrencyAndPointsAndALostOneLosesIt()
    {
        FreshGame.Start(versus: 500);
        VersusManager versus = VersusManager.Instance;

        // As a race does: the bet is spent at the start, the reward paid at the end, and the
        // points change by the versus currency won less the bet.
        VersusRaceData won = versus.GenerateRaceData(1, Opponent(), 100);
        PlayerData.TrySpendingCurrency(CurrencyType.Versus, won.betValue);
        PlayerData.AddReward(won.winReward);
        versus.ChangeVersusPoints(1, won.winReward.VersusCurrency - won.betValue);
        // From 500, less the bet, plus the win reward, the balance reaches 600. So the reward
        // exceeds the bet by 100, the same amount added to the points.
        Assert.Equal(600, (int) PlayerData.VersusCurrency);

        VersusRaceData lost = versus.GenerateRaceData(1, Opponent(), 50);
        PlayerData.TrySpendingCurrency(CurrencyType.Versus, lost.betValue);
        PlayerData.AddReward(lost.loseReward);
        Assert.Equal(0, lost.loseReward.VersusCurrency);
        // 600 less this bet, plus a reward of 0, leaves 550. The loss never calls
        // ChangeVersusPoints, so the points stay at 100.
        Assert.Equal(550, (int) PlayerData.VersusCurrency);

        List<VersusLeaderboardPlayer> global = null, week = null, lastWeek = null;
        // The asserts read these lists straight after the calls, so each callback must have run by
        // the time its call returns.
        versus.GetGlobalLeaderboardPlayers(1, (ok, players) => global = players);
        versus.GetResettableLeaderboardPlayers(1, true, (ok, players) => week = players);
        versus.GetResettableLeaderboardPlayers(1, false, (ok, players) => lastWeek = players);
        Assert.Equal(100, LocalPlayer(global).points);
        Assert.Equal(100, LocalPlayer(week).points);
        Assert.Null(LocalPlayer(lastWeek));
    }

    [Fact]
    public void EachWinOfTheDayMovesTheStreakOnUntilItsLastRewardAndANewDayStartsOver()
    {
        FreshGame.Start();
        VersusManager versus = VersusManager.Instance;
        VersusRaceData race = versus.GenerateRaceData(1, Opponent(), 10);

        // A loss leaves the streak at step 0 with nothing pending.
        versus.RaceFinished(race, false);
        Assert.Equal(0, versus.GetStreakStep(1));
        Assert.False(versus.HasPendingStreak(1));

        versus.RaceFinished(race, true);
        Assert.Equal(1, versus.GetStreakStep(1));
        Assert.Equal(0, versus.GetPendingStreak(1));
        // After the first win, reward 0 can be claimed.
        Assert.Equal(new List<int> { 0 }, versus.GetRewardsToClaim(1));
        versus.MarkPendingStreakAsShown(1);
        Assert.False(versus.HasPendingStreak(1));

        versus.RaceFinished(race, true);
        // Three wins in all bring the step to 2 and make streak reward 1 pending.
        versus.RaceFinished(race, true);
        Assert.Equal(2, versus.GetStreakStep(1));
        Assert.Equal(1, versus.GetPendingStreak(1));
        versus.MarkRewardClaimed(1, 0);
        Assert.Equal(new List<int> { 1 }, versus.GetRewardsToClaim(1));

        // Reloading on the same day keeps the saved step.
        versus.Load();
        Assert.Equal(2, versus.GetStreakStep(1));

        string today = DateTime.Now.ToString("yyyy-MM-dd");
        // Replacing today's date in the saved versus string with a past day makes the next Load
        // see the streak as another day's, so the step and the claimable rewards reset.
        SaveManager.Instance.SetString("versus", SaveManager.Instance.GetString("versus").Replace(today, "2000-01-01"));
        versus.Load();
        Assert.Equal(0, versus.GetStreakStep(1));
        Assert.Empty(versus.GetRewardsToClaim(1));
    }

    [Fact]
    public void OpponentsAreMadeUpUntilTheServerHasAnotherPlayersReplay()
    {
        FreshGame.Start();
        VersusManager versus = VersusManager.Instance;
        // Next returns 1000 to 99999, so the tier falls between 1001 and 100000.
        int tier = 1 + new Random().Next(1000, 100000);
        CarData car = GameData.instance.cars[0];
        car.tier = tier;

        versus.SearchForReplays(tier, () => { });
        // With no replays on the server for the tier, the search fills in five opponents without
        // input frames.
        Assert.Equal(5, versus.foundReplays.Count);
        Assert.All(versus.foundReplays, r => Assert.Null(r.replay.inputFrames));

        // The upload below is made under this login, which is where the facebook id checked on the
        // found replay comes from.
        GameServerClient.LoginWithCustomId("rival", "Rival", "fb-rival", ok => { });
        VersusReplay.Replay recorded = new VersusReplay.Replay
        {
            playerName = "Rival", rating = 150, carDescriptor = new CarDescriptor { id = "1" }, inputFrames = new[] { new CarInputFrame { step = 40 } }
        };
        GameServerClient.UploadReplay(tier, JsonMapper.ToJson(recorded), ok => { });

        versus.SearchForReplays(tier, () => { });
        VersusReplay found = Assert.Single(versus.foundReplays);
        Assert.Equal("fb-rival", found.facebookId);
        Assert.Equal(40, found.replay.inputFrames[0].step);
        Assert.True(versus.GenerateRaceData(tier, found, 10).opponent.UseReplay);

        // Once marked used, the replay lands in disabledReplays on the next search.
        versus.MarkReplayUsed(found);
        versus.SearchForReplays(tier, () => { });
        Assert.Single(versus.disabledReplays);
    }

    /// <summary>
    /// Each command is split on spaces into a command word and its arguments, so the names inside
    /// these must contain no spaces.
    /// </summary>
    const string Pick = "press VersusReplayItem(Clone)/button/MenuButton Press";
    const string Accept = "press acceptBetButton/MenuButton Press";
    const string Shift = "press RaceControl ShiftAction";
    /// <summary>
    /// The text just before the number in the last-bet display, which LastOffer reads.
    /// </summary>
    const string Offer = "lastBetDisplay/textMesh: <sprite name=\"vers\"> ";

    static void Press(params string[] commands)
    {
        foreach (string command in commands)
        {
            string[] words = command.Split(' ');
            // Program.Command returns an empty string on success, or a message such as "no active
            // MenuButton".
            Assert.Equal("", Program.Command(words[0], words[1..]));
        }
    }

    /// <summary>Another player's race on the server: in car 11, it never shifts out of first gear.</summary>
    static void Rival(string name, int rating)
    {
        GameServerClient.LoginWithCustomId(name, name, "fb-" + name, ok => { });
        var replay = new VersusReplay.Replay { playerName = name, rating = rating, carDescriptor = new CarDescriptor { id = "11" }, inputFrames = new[] { new CarInputFrame { step = 100000 } } };
        GameServerClient.UploadReplay(1, JsonMapper.ToJson(replay), ok => { });
    }

    static int LastOffer(string screen)
    {
        // Captures the digits after the last-bet prefix. When no offer is shown, the group is
        // empty and int.Parse throws.
        return int.Parse(Regex.Match(screen, Offer + "(\\d+)").Groups[1].Value);
    }

    /// <summary>Runs until the computer's turn is over and returns its offer.</summary>
    static int ComputersOffer()
    {
        // Waits up to 8 seconds for opponentBetGroup to leave the screen.
        Assert.True(UnityEngine.Engine.RunUntil(() => UnityEngine.GameObject.Find("opponentBetGroup") == null, 8f));
        return LastOffer(Program.Screen());
    }

    [Fact]
    public void FromTheMapABetIsCancelledThenOneAcceptedIsLostAgainstAMadeUpOpponent()
    {
        var game = new HostProcess();
        // The host process starts from a prefs file that holds the shop save.
        System.IO.File.WriteAllText(game.prefsPath, ShopTests.Save());
        string output = game.Run("press MainPane PlayAction", "press versusItem/MenuButton Press", "-", "screen", "press VersusPane LoginFBAction", Pick,
            "press cancelButton/MenuButton Press", "-", "screen", Pick, "wait 8", "-", "screen", Accept, "wait 4", Shift, "wait 40", "-", "screen",
            "press ResultsPane ContinueAction", "-", "screen", "back", "back");

        // "-" prints the host's list of commands before each look.
        string[] screens = output.Split("commands: ");
        Assert.Contains("fbWindow/fbConnectLabel/textMesh: Connect to race other players.<sprite name=\"gold\"> 20", screens[1]);
        Assert.Equal(5, Regex.Matches(screens[1], "VersusReplayItem\\(Clone\\)/carNameDisplay: ").Count);
        Assert.Contains("streakDisplay/streakDisplay: 0/5", screens[1]);
        Assert.Contains("versusDisplay/display: 100", screens[2]);
        Assert.DoesNotContain("betChooseGroup", screens[2]);
        Assert.Contains("betChooseGroup/acceptBetButtonLabel: Race", screens[3]);
        // The computer's offer on the third look is the bet lost in this race, and it is used to
        // check the balance afterwards.
        int bet = LastOffer(screens[3]);
        Assert.Contains("resultsPane/outcomeDisplay/textMesh: You lost", screens[4]);
        Assert.Contains("versusDisplay/display: " + (100 - bet), screens[4]);
        Assert.Contains("versusPane/mainGroup/streakDisplay/streakDisplay: 0/5", screens[5]);
        Assert.DoesNotContain("Exception", output);
        // The prefs file keeps the Main save as a JSON string under "strings", and "versus" and
        // "player" inside it are strings too, which is why each level is parsed again.
        JsonNode main = JsonNode.Parse((string)JsonNode.Parse(game.Prefs())["strings"]["Main"]);
        Assert.Equal("11", (string)JsonNode.Parse((string)main["versus"])["tiers"][0]["carId"]);
        Assert.EndsWith("." + (100 - bet) + ".1", (string)main["player"]);
    }

    [Fact]
    public void OtherPlayersReplaysFromTheServerAreRacedAndAWinMovesTheStreakTheBoardsAndLeavesTheRaceAsAReplay()
    {
        if (IsolatedGame.Run(OtherPlayersReplaysFromTheServerAreRacedAndAWinMovesTheStreakTheBoardsAndLeavesTheRaceAsAReplay))
        {
            return;
        }
        IsolatedGame.Start(ShopTests.Save());
        Rival("Ace", 100);
        Rival("Rival", 100);
        // Two rivals are uploaded first, so the pane lists them instead of made-up opponents.
        Press("press MainPane PlayAction", "press versusItem/MenuButton Press", "press VersusPane LoginFBAction");
        Assert.Equal(2, Regex.Matches(Program.Screen(), "VersusReplayItem\\(Clone\\)/nameDisplay/textMesh: (Ace|Rival)").Count);

        Press(Pick, "press cancelButton/MenuButton Press", Pick);
        int bet = ComputersOffer();
        // After the 2.5-second start, one shift every 2 seconds.
        Press(Accept, "wait 2.5", Shift, "wait 2", Shift, "wait 2", Shift, "wait 2", Shift, "wait 2", Shift, "wait 40");
        Assert.Contains("resultsPane/outcomeDisplay/textMesh: You won!", Program.Screen());
        // A win adds the bet to the starting 100.
        Assert.Equal(100 + bet, (int)PlayerData.VersusCurrency);

        Press("press ResultsPane ContinueAction");
        string pane = Program.Screen();
        Assert.Contains("streakDisplay/streakDisplay: 1/5", pane);
        Assert.Equal(2, Regex.Matches(pane, "nameDisplay/textMesh: (Ace|Rival)").Count);
        // After the race, no replay item has an active pick button.
        Assert.Equal("no active MenuButton", Program.Command("press", Pick.Split(' ')[1], "Press"));
        int cash = PlayerData.Cash;
        Press("press VersusRewardItem(Clone)/button/MenuButton Press");
        // Claiming the streak reward adds 1000 cash, and its button is gone afterwards.
        Assert.Equal(cash + 1000, (int)PlayerData.Cash);
        Assert.Equal("no active MenuButton", Program.Command("press", "VersusRewardItem(Clone)/button/MenuButton", "Press"));

        Press("press VersusPane ShowLeaderboardsAction");
        string week = Program.Screen();
        Assert.Contains("VersusLeaderboardItem(Clone)/posDisplay: 1.", week);
        // The board shows the points from this win, which equal the bet.
        Assert.Contains("VersusLeaderboardItem(Clone)/pointsDisplay: " + bet, week);
        Press("press VersusLeaderboardWindow TimeframeLastAction");
        Assert.DoesNotContain("pointsDisplay", Program.Screen());
        Press("press VersusLeaderboardWindow TimeframeGlobalAction");
        Assert.Contains("VersusLeaderboardItem(Clone)/pointsDisplay: " + bet, Program.Screen());

        List<ReplayEntry> replays = null;
        GameServerClient.LoginWithCustomId("Ace", "Ace", "fb-Ace", ok => { });
        GameServerClient.GetReplays(1, 5, (ok, entries) => replays = entries);
        // The player's own race is the entry whose data doesn't mention Rival. It is read back
        // while logged in as Ace.
        VersusReplay players = VersusManager.ParseReplay(replays.Find(r => !r.data.Contains("Rival")));
        Assert.Equal(4, players.replay.inputFrames.Length);
    }

    [Fact]
    public void TheComputerCountersInsideItsRangeThenQuitsAndAnOfferItAcceptsStopsTheTurnTimer()
    {
        if (IsolatedGame.Run(TheComputerCountersInsideItsRangeThenQuitsAndAnOfferItAcceptsStopsTheTurnTimer))
        {
            return;
        }
        IsolatedGame.Start(ShopTests.Save());
        // Against a car rated 50 below the player's, the computer takes bets of 10 to 20 and may raise that by 5 to 30.
        Rival("Weak", 50);
        Press("press MainPane PlayAction", "press versusItem/MenuButton Press", "press VersusPane LoginFBAction", Pick);
        Assert.InRange(ComputersOffer(), 10, 19);
        // Two steps down from the offer reach 10.
        Press("press VersusBetWindow DecrementBetAction", "press VersusBetWindow DecrementBetAction");
        Assert.Contains("betDisplay/textMesh: <sprite name=\"vers\"> 10", Program.Screen());
        for (int i = 0; i < 9; i++)
        {
            Press("press VersusBetWindow IncrementBetAction");
        }
        Press(Accept);
        // The computer answers the raised bet with a counter-offer, and the next raise past it is
        // refused.
        int counter = ComputersOffer();
        Assert.InRange(counter, 25, 50);
        Press("press VersusBetWindow IncrementBetAction", Accept, "wait 8");
        Assert.Contains("Your opponent did not accept the bet.", Program.Screen());
        Press("press Popup Button1Action");

        // Against one rated 50 above, it takes 90 to 100; with no fuel its acceptance leads to the fuel screen, and no turn runs out.
        Rival("Strong", 150);
        // Spends all fuel, so accepting leads to the Mechanic pane.
        PlayerData.TrySpendingFuel(PlayerData.Fuel);
        Press("press VersusPane RefreshReplayListAction", Pick);
        Assert.InRange(ComputersOffer(), 90, 99);
        Press("press VersusBetWindow IncrementBetAction", Accept, "wait 8");
        Assert.Equal(PaneType.Mechanic, MenuControl.instance.GetCurrentPaneType());
        Press("wait 20");
        Assert.DoesNotContain("Time out", Program.Screen());
        // The balance stays at 100 because the race never ran.
        Assert.Equal(100, (int)PlayerData.VersusCurrency);
    }

    static Race Drive(RaceData raceData, CarParams car)
    {
        // Loads the race scene and lets one frame run before looking up RaceControl.
        Race.SetNew(raceData, car);
        RaceLoader.LoadMap();
        UnityEngine.Engine.Frame();
        RaceControl control = UnityEngine.Object.FindObjectOfType<RaceControl>();
        UnityEngine.Engine.Run(2.5f);
        // Sends a shift on every frame until the game is back in the menu scene, for at most 60
        // seconds.
        Assert.True(UnityEngine.Engine.RunUntil(() =>
        {
            control.SendMessage("ShiftAction");
            return SceneManager.GetActiveScene().name == RaceControl.MenuSceneName;
        }, 60f));
        return Race.current;
    }

    [Fact]
    public void AReplaysOpponentDrivesItsInputFramesSoTheRecordedRaceIsRepeated()
    {
        FreshGame.Start();
        // The test engine needs both scenes registered for LoadMap and for the return to the menu.
        UnityEngine.Engine.RegisterScene(RaceLoader.SceneName, typeof(RaceControl));
        UnityEngine.Engine.RegisterScene(RaceControl.MenuSceneName);
        CarParams car = RaceTestData.Params(GameData.instance.cars[0]);
        // The first race is against a made-up opponent with the player's own car and no input
        // frames.
        VersusReplay madeUp = new VersusReplay { replay = new VersusReplay.Replay { carDescriptor = car.GetDescriptor(), rating = 50 } };
        Race recorded = Drive(VersusManager.Instance.GenerateRaceData(1, madeUp, 10), car);

        Race replayed = Drive(VersusManager.Instance.GenerateRaceData(1, new VersusReplay { replay = recorded.playerResult.replay }, 10), car);
        // The recorded player's replay is now driven by the opponent, so its time must match the
        // first race's.
        Assert.Equal(recorded.playerResult.timeMillis, replayed.opponentResult.timeMillis);
    }
}
