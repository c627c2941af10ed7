/*
 * Covers the daily reward pane, daily tasks and social rewards, partly by running the host as a
 * player through HostProcess and partly inside the test process. Between two host runs, EditSave
 * rewrites one save entry so the second start sees yesterday's claim or a task state set up by
 * hand. Cash is read from every cashDisplay line the host prints. The in-process tests move a day
 * or a tweet back by writing PlayerPrefs or save strings themselves.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Facebook;
using UnityEngine;
using Xunit;

public class DailyTests
{
    static int Today
    {
        // Whole days of the local date since DateTime.MinValue; the tests write this value, or one
        // less, into the saved day fields.
        get { return (int) (DateTime.Now.Date.Ticks / TimeSpan.TicksPerDay); }
    }

    /// <summary>Rewrites one entry of the game's save between two starts, as another day or session left it.</summary>
    static void EditSave(HostProcess game, string key, Func<JsonNode, JsonNode> edit)
    {
        JsonNode prefs = JsonNode.Parse(game.Prefs());
        JsonNode main = JsonNode.Parse((string) prefs["strings"]["Main"]);
        // Three levels of JSON: the prefs file, its strings.Main text, and the text under key
        // inside Main. A missing key is edited as an empty object, and the result is stored back
        // as text.
        main[key] = edit(JsonNode.Parse((string) main[key] ?? "{}")).ToJsonString();
        prefs["strings"]["Main"] = main.ToJsonString();
        // The next start finds no DistributedPrefsCloud entry beside the edited Main.
        prefs["strings"].AsObject().Remove("DistributedPrefsCloud");
        File.WriteAllText(game.prefsPath, prefs.ToJsonString());
    }

    static int[] Cash(string output)
    {
        // Every cash reading in output order with commas stripped, so "cashDisplay/display:
        // 11,000" gives 11000.
        return Regex.Matches(output, @"cashDisplay/display: ([\d,]+)").Select(m => int.Parse(m.Groups[1].Value.Replace(",", ""))).ToArray();
    }

    [Fact]
    public void TodaysRewardIsClaimedOnceAndTheNextDayTheMenuOpensOnIt()
    {
        var game = new HostProcess().TutorialDone();
        // ClaimAction is pressed twice on the same day; the second press must pay nothing, which
        // is checked by 12,000 never being shown.
        string first = game.Run("press MainPane DailyAction", "press DailyRewardsPane ClaimAction", "press DailyRewardsPane ClaimAction",
            "screen", "back", "press MainPane DailyAction", "screen");
        Assert.Equal(11000, Cash(first).Last());
        Assert.DoesNotContain("12,000", first);
        Assert.Contains("dailyTasksPane/listParent/DailyTaskItem(Clone)/nameDisplay/textMesh: Play 5 races", first);

        // With yesterday as the last claim, the next start offers day 2 worth 2,000: 11,000 +
        // 2,000 = 13,000.
        EditSave(game, "dailyrewards", save => { save["lastClaimDay"] = Today - 1; return save; });
        string nextDay = game.Run("screen", "press DailyRewardsPane ClaimAction", "screen");
        Assert.Contains("dailyRewardsPane/dayDisplay/textMesh: Day 2", nextDay);
        Assert.Contains("dailyRewardsPane/rewardDisplay/textMesh: <sprite name=\"cash\"> 2,000", nextDay);
        Assert.Equal(13000, Cash(nextDay).Last());
    }

    [Fact]
    public void ARaceThatFinishesATaskLeadsToTheTasksWhereItsRewardIsCollectedOnce()
    {
        var game = new HostProcess().TutorialDone();
        game.Run("press MainPane DailyAction", "press DailyRewardsPane ClaimAction", "back", "press MainPane DealerAction", "press DealerPane BuyAction");
        // day and seenDay are today so the tasks stay as written on load; one finished race takes
        // the first task from 4 to 5 of 5.
        EditSave(game, "dailytasks", save => JsonNode.Parse("{\"day\":" + Today + ",\"seenDay\":" + Today
            + ",\"newlyCompleted\":false,\"tasks\":[{\"type\":0,\"progress\":4,\"collected\":false},{\"type\":3,\"progress\":2,\"collected\":false}]}"));

        string output = game.Run("press MainPane PlayAction", "press MapPane RaceAction", "press CharacterPopup Button1Action", "wait 3",
            "press RaceControl ShiftAction", "press RaceControl ShiftAction", "press RaceControl ShiftAction", "press RaceControl ShiftAction",
            "wait 30", "press ResultsPane ContinueAction", "wait 2", "screen", "press DailyTaskItem PressedAction", "wait 2", "screen", "press DailyTaskItem PressedAction", "wait 2", "screen");
        Assert.Contains("DailyTaskItem(Clone)/progressDisplay: 5 / 5", output);
        int[] cash = Cash(output);
        // Of the last four cash readings, the third from the end is 1,000 above the fourth and
        // equal to the second, so the reward is paid on one press only.
        Assert.Equal(1000, cash[^3] - cash[^4]);
        Assert.Equal(cash[^3], cash[^2]);
        JsonNode main = JsonNode.Parse((string) JsonNode.Parse(game.Prefs())["strings"]["Main"]);
        Assert.True((bool) JsonNode.Parse((string) main["dailytasks"])["tasks"][1]["collected"]);
    }

    [Fact]
    public void SocialRewardsPayTheLoginOnceAndTheFreeFuelLinksOpen()
    {
        var game = new HostProcess().TutorialDone();
        // LoginToFb is pressed twice; 45 gold appears but 65 never does, so the login pays only
        // once.
        string output = game.Run("press MainPane SocialRewardsAction", "press SocialRewardsPane LoginToFb", "press SocialRewardsPane LoginToFb",
            "press SocialRewardsPane ReturnFavorAction", "back", "press SocialRewardsPane ReturnAskRequestsAction", "press SocialRewardsPane CloseReturnAskRequestsAction",
            "press SocialRewardsPane AskFuel", "screen", "back", "press FuelDisplay PressedAction", "press MechanicPane FreeFuelAction",
            "press MechanicPane FollowOnTwitter", "press MechanicPane Tweet");
        Assert.Contains("premiumDisplay/display: 45", output);
        Assert.DoesNotContain("premiumDisplay/display: 65", output);
        Assert.Contains("socialRewardsPane/timeUntilDailyEnd", output);
        Assert.Contains("[Facebook] request AskFor.Fuel", output);
        Assert.Contains("OpenURL: https://twitter.com/intent/follow", output);
        Assert.Equal(1, (int) JsonNode.Parse(game.Prefs())["ints"]["TwitterFollowed"]);
    }

    [Fact]
    public void TasksCountRacesOnceADayAndTheirRewardsAreCollectedOnce()
    {
        FreshGame.Start();
        // Two tasks with a target of 2 replace the game's list, so progress and rewards can be
        // traced exactly.
        GameData.instance.dailyTasks = new[]
        {
            new DailyTaskData { type = DailyTaskType.PlayRaces, target = 2, reward = new Reward { Cash = 300 } },
            new DailyTaskData { type = DailyTaskType.WinRaces, target = 2, reward = new Reward { Cash = 500 } }
        };
        DailyTasksManager tasks = DailyTasksManager.Instance;
        RaceData race = RaceManager.Instance.GetTierData(1).influenceRaceGroup.GetCurrentRace();

        // After one finish nothing is complete: there is no redirect, and the race reward cannot
        // be collected yet.
        RaceManager.Instance.RaceFinished(race, false);
        Assert.False(tasks.ShouldRedirectToPane());
        Assert.False(tasks.CollectReward(DailyTaskType.PlayRaces));
        RaceManager.Instance.RaceFinished(race, true);
        // After both finishes PlayRaces reaches its target of 2 and WinRaces counts 1, so the pane
        // should open.
        Assert.True(tasks.ShouldRedirectToPane());
        Assert.Equal(1, tasks.GetProgress(DailyTaskType.WinRaces));

        tasks.MarkSeen();
        // MarkSeen stops the redirect without collecting anything; the reward stays available
        // until CollectReward, which pays 300 once.
        Assert.False(tasks.ShouldRedirectToPane());
        Assert.True(tasks.AnyRewardsToCollect());
        Assert.True(tasks.CollectReward(DailyTaskType.PlayRaces));
        Assert.False(tasks.CollectReward(DailyTaskType.PlayRaces));
        Assert.Equal(300, (int) PlayerData.Cash);
        Assert.False(tasks.AnyRewardsToCollect());

        JsonNode save = JsonNode.Parse(SaveManager.Instance.GetString("dailytasks"));
        // Moving both day and seenDay to yesterday and reloading starts a new day: not seen,
        // progress 0, nothing collected.
        save["day"] = Today - 1;
        save["seenDay"] = Today - 1;
        SaveManager.Instance.SetString("dailytasks", save.ToJsonString());
        tasks.Load();
        Assert.False(tasks.HasSeenToday());
        Assert.Equal(0, tasks.GetProgress(DailyTaskType.PlayRaces));
        Assert.False(tasks.IsCollected(DailyTaskType.PlayRaces));
    }

    /// <summary>A social rewards pane as the Menu scene holds it, with two friends in each list, logged in.</summary>
    static SocialRewardsPane SocialPane()
    {
        ServicesTestGame.Start();
        FB.LogIn(success => { });
        SocialRewardsPane pane = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/SocialRewardsPane")).GetComponent<SocialRewardsPane>();
        MenuScene.SocialRewards(pane);
        return pane;
    }

    static ReturnFavorPlayerBox[] Friends(PlayerBoxRoller roller)
    {
        return new[] { roller.AddBox("ann", "Ann"), roller.AddBox("bob", "Bob") };
    }

    [Fact]
    public void TickingEveryFriendLightsTheCheckAllMarkOfTheOpenWindowOnlyUntilItCloses()
    {
        SocialRewardsPane pane = SocialPane();
        // The ask window is opened before the ticking, so the ask list's check-all mark lights and
        // the return list's mark does not.
        pane.SendMessage("ReturnAskRequestsAction");
        foreach (ReturnFavorPlayerBox box in Friends(pane.playerBoxAskRoller))
        {
            box.SendMessage("FuelCheckAction");
        }
        Assert.True(pane.checkAllAskFuel.activeSelf);
        Assert.False(pane.checkAllFuel.activeSelf);

        // PrepareToHide clears the mark, and opening the return window afterwards does not light
        // its own mark.
        pane.PrepareToHide();
        Assert.False(pane.checkAllAskFuel.activeSelf);
        pane.ReturnFavorAction();
        Assert.False(pane.checkAllFuel.activeSelf);
    }

    [Fact]
    public void ReturningFavoursPaysTheDailyCashOnceADay()
    {
        SocialRewardsPane pane = SocialPane();
        int cash = PlayerData.Cash;
        pane.ReturnFavorAction();
        ReturnFavorPlayerBox[] friends = Friends(pane.playerBoxRoller);
        // Checking all and sending fuel marks each friend as sent, hides their checkboxes, pays
        // 500 cash and shows the daily as completed.
        pane.SendMessage("CheckAllFuelToSend");
        pane.SendFuel();
        Assert.All(friends, box => Assert.True(box.fuelSentTxt.activeSelf && !box.sendFuelCheckbox.activeSelf));
        Assert.Equal(cash + 500, (int) PlayerData.Cash);
        Assert.True(pane.dailyCompleted.activeSelf);

        pane.SendMessage("CheckAllPowerBoostToSend");
        // A power boost sent on the same day pays nothing more.
        pane.SendPowerBoost();
        Assert.All(friends, box => Assert.True(box.powerBoostSentTxt.activeSelf));
        Assert.Equal(cash + 500, (int) PlayerData.Cash);

        // DAILY_DAY holds a yyyyMMdd day. Setting it to yesterday and calling InitDaily starts a
        // new daily, and ticking one friend is enough to earn another 500.
        PlayerPrefs.SetString("DAILY_DAY", DateTime.Now.AddDays(-1).ToString("yyyyMMdd"));
        SocialMedia.instance.InitDaily();
        Assert.True(pane.dailyToDo.activeSelf);
        pane.ReturnFavorAction();
        Engine.Frame();
        Friends(pane.playerBoxRoller)[0].SendMessage("FuelCheckAction");
        pane.SendFuel();
        Assert.Equal(cash + 1000, (int) PlayerData.Cash);
    }

    [Fact]
    public void FollowingGivesFuelOnceAndATweetOnceInTwelveHours()
    {
        ServicesTestGame.Start();
        // Spending 5 first leaves room in the tank for the gains.
        PlayerData.TrySpendingFuel(5);
        int fuel = PlayerData.Fuel;
        // Two follows give 1 fuel; two tweets in a row give 1 more.
        SocialMedia.instance.FollowOnTwitter();
        SocialMedia.instance.FollowOnTwitter();
        Assert.Equal(fuel + 1, (int) PlayerData.Fuel);

        SocialMedia.instance.TweetForFuel();
        SocialMedia.instance.TweetForFuel();
        Assert.Equal(fuel + 2, (int) PlayerData.Fuel);
        // LastTweet holds ticks; 13 hours back is past the twelve-hour wait, so the next tweet
        // pays.
        PlayerPrefs.SetString("LastTweet", DateTime.Now.AddHours(-13).Ticks.ToString());
        SocialMedia.instance.TweetForFuel();
        Assert.Equal(fuel + 3, (int) PlayerData.Fuel);
    }
}
