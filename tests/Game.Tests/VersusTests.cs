using System;
using System.Collections.Generic;
using GameServer;
using MIVEFEN.LitJson;
using Xunit;

public class VersusTests
{
    static VersusReplay Opponent()
    {
        return new VersusReplay
        {
            id = "r1",
            replay = new VersusReplay.Replay { playerName = "Rival", rating = 120, carDescriptor = new CarDescriptor { id = "1" } }
        };
    }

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
        Assert.Equal(600, (int) PlayerData.VersusCurrency);

        VersusRaceData lost = versus.GenerateRaceData(1, Opponent(), 50);
        PlayerData.TrySpendingCurrency(CurrencyType.Versus, lost.betValue);
        PlayerData.AddReward(lost.loseReward);
        Assert.Equal(0, lost.loseReward.VersusCurrency);
        Assert.Equal(550, (int) PlayerData.VersusCurrency);

        List<VersusLeaderboardPlayer> global = null, week = null, lastWeek = null;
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

        versus.RaceFinished(race, false);
        Assert.Equal(0, versus.GetStreakStep(1));
        Assert.False(versus.HasPendingStreak(1));

        versus.RaceFinished(race, true);
        Assert.Equal(1, versus.GetStreakStep(1));
        Assert.Equal(0, versus.GetPendingStreak(1));
        Assert.Equal(new List<int> { 0 }, versus.GetRewardsToClaim(1));
        versus.MarkPendingStreakAsShown(1);
        Assert.False(versus.HasPendingStreak(1));

        versus.RaceFinished(race, true);
        versus.RaceFinished(race, true);
        Assert.Equal(2, versus.GetStreakStep(1));
        Assert.Equal(1, versus.GetPendingStreak(1));
        versus.MarkRewardClaimed(1, 0);
        Assert.Equal(new List<int> { 1 }, versus.GetRewardsToClaim(1));

        versus.Load();
        Assert.Equal(2, versus.GetStreakStep(1));

        string today = DateTime.Now.ToString("yyyy-MM-dd");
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
        int tier = 1 + new Random().Next(1000, 100000);
        CarData car = GameData.instance.cars[0];
        car.tier = tier;

        versus.SearchForReplays(tier, () => { });
        Assert.Equal(5, versus.foundReplays.Count);
        Assert.All(versus.foundReplays, r => Assert.Null(r.replay.inputFrames));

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

        versus.MarkReplayUsed(found);
        versus.SearchForReplays(tier, () => { });
        Assert.Single(versus.disabledReplays);
    }
}
