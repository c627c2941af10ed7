/*
 * Each test starts a game and then checks achievement counters, profile records or leaderboard
 * paging. Most tests run in-process after RaceTestData.StartGame or ServicesTestGame.Start and
 * read AchievementManager.Instance's unlock flags, PlayerPrefs, ProfileData or an aggregator's
 * scores. One test instead runs the whole game through HostProcess with scripted presses and
 * waits, then reads its log and saved prefs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class AchievementTests
{
	[Fact]
	public void PerfectShiftsAndStartsCountAndStreaksBreakOnAMiss()
	{
		RaceTestData.StartGame();
		AchievementManager achievements = AchievementManager.Instance;

		for (int i = 0; i < 9; i++)
		{
			achievements.AddIdealShift();
		}
		// Ten shifts in a row would unlock achievement 1, so it staying locked after 9 + 1 shows
		// the reset dropped the first nine; the next nine then make ten in a row and unlock it.
		achievements.ResetShiftStreak();
		achievements.AddIdealShift();
		Assert.False(achievements.achievements["1"].unlocked);
		for (int i = 0; i < 9; i++)
		{
			achievements.AddIdealShift();
		}
		Assert.True(achievements.achievements["1"].unlocked);
		Assert.False(achievements.achievements["3"].unlocked);

		achievements.AddIdealStart();
		achievements.AddIdealStart();
		// Without this reset, 2 + 1 would already be three starts in a row; achievement 2 stays
		// locked, and only after two more starts, three since the reset, does it unlock.
		achievements.ResetStartStreak();
		achievements.AddIdealStart();
		Assert.False(achievements.achievements["2"].unlocked);
		achievements.AddIdealStart();
		achievements.AddIdealStart();
		Assert.True(achievements.achievements["2"].unlocked);
	}

	[Fact]
	public void WinsInADayUnlockAtThreeAndTen()
	{
		RaceTestData.StartGame();
		AchievementManager achievements = AchievementManager.Instance;

		// Achievement 8 unlocks on the third win and 9 after seven more, 3 + 7 = 10 in all.
		achievements.AddWonRace();
		achievements.AddWonRace();
		Assert.False(achievements.achievements["8"].unlocked);
		achievements.AddWonRace();
		Assert.True(achievements.achievements["8"].unlocked);
		for (int i = 0; i < 7; i++)
		{
			achievements.AddWonRace();
		}
		Assert.True(achievements.achievements["9"].unlocked);
	}

	[Fact]
	public void CountersAndUnlocksSurviveALoad()
	{
		RaceTestData.StartGame();
		AchievementManager achievements = AchievementManager.Instance;
		achievements.AddIdealShift();
		achievements.BossBattleCompleted(2);

		// The in-memory counter and flag are cleared after the calls, so the values Load brings
		// back must have been saved by AddIdealShift and BossBattleCompleted as they ran.
		achievements.idealShifts = 0;
		achievements.achievements["16"].unlocked = false;
		achievements.Load();

		Assert.Equal(1, achievements.idealShifts);
		Assert.True(achievements.achievements["16"].unlocked);
	}

	[Fact]
	public void ACarsPriceAndAPerfectRaceAreCountedAndTheRacesPayMakesAMillionaireShownWithTheBestTime()
	{
		var game = new HostProcess();
		// The Main pref is a JSON string nested inside the prefs file's JSON. Total cash starts at
		// 999,900, so the race's pay is what carries it past a million.
		string main = JsonSerializer.Serialize(new Dictionary<string, string>
		{
			{ "Tut", "27.6.4.4.4" }, { "version", "1" },
			{ "ProfileData", "version=1;totalDist=0;totalCash=999900;totalPremium=0;bestOverall=0:0;tierBest1=0:0;tierBest2=0:0;tierBest3=0:0;tierBest4=0:0;tierBest5=0:0" }
		});
		File.WriteAllText(game.prefsPath, JsonSerializer.Serialize(new { strings = new Dictionary<string, string> { { "Main", main } } }));
		var commands = new List<string> { "press MainPane DealerAction", "press DealerPane BuyAction", "back", "press MainPane PlayAction", "press MapPane RaceAction", "press CharacterPopup Button1Action" };
		// A perfect start and four perfect shifts, nitro after the third.
		foreach (string wait in new[] { "2.75", "1.45", "1.75", "1.2", "3.65" })
		{
			commands.AddRange(new[] { "wait " + wait, "press RaceControl ShiftAction" });
			if (wait == "1.75")
			{
				commands.Add("press RaceControl NitroAction");
			}
		}
		commands.AddRange(new[] { "wait 20", "back", "press MainPane AchievementsAction", "press MainPane LeaderboardsAction", "press MainPane ProfileAction", "back" });

		string log = game.Run(commands.ToArray());
		// Assert.Single requires achievement 32 to be reported at 100 exactly once, not again on
		// the screens opened after the race.
		Assert.Single(Regex.Matches(log, "achievement ACHIEVEMENT_ID_32 at 100"));
		Assert.Contains("[Social] achievement ACHIEVEMENT_ID_32: 100%", log);
		Assert.Contains("32.1.0", game.Prefs());
		// The captured group is the first of the two saved best times, which must be non-zero
		// while the second is 0. The leaderboard line must carry that exact value and then a
		// newline, and carriage returns are stripped so the match holds on either line ending.
		string best = Regex.Match(game.Prefs(), "bestOverall=([1-9][0-9]*):0").Groups[1].Value;
		Assert.Contains("[Social] LEADERBOARD_ID_16: Player " + best + "\n", log.Replace("\r", ""));
		Assert.DoesNotContain("Exception", log);
		// The car's price and the perfect race are counted.
		Assert.Contains("totalCarCash=6800;totalCarPremium=0;", game.Prefs());
		Assert.Contains("perfectRaces=1;", game.Prefs());
		Assert.Contains("cashSpentOnCars=6800;", game.Prefs());
	}

	[Fact]
	public void JustOneMoreRaceUnlocksAfterThirtyMinutesPlayedInOneDay()
	{
		RaceTestData.StartGame();
		PlayerPrefs.SetInt("MinutesPlayedToday", 29);
		PlayerPrefs.SetInt("SavedDay", DateTime.Now.AddDays(-1).Day);
		PlayerPrefs.SetInt("SavedMonth", DateTime.Now.Month);
		AchievementManager achievements = AchievementManager.Instance;

		// SavedDay is yesterday's day in this month, so it differs from today even on the first of
		// a month. The first minute of play therefore zeroes the stored 29 instead of raising it
		// to 30.
		Engine.Run(60.5f);
		Assert.Equal(0, PlayerPrefs.GetInt("MinutesPlayedToday"));
		PlayerPrefs.SetInt("MinutesPlayedToday", 28);
		// From 28, one minute makes 29 and leaves achievement 31 locked; the next minute makes 30
		// and unlocks it.
		Engine.Run(60f);
		Assert.False(achievements.achievements["31"].unlocked);
		Engine.Run(60f);
		Assert.True(achievements.achievements["31"].unlocked);
	}

	[Fact]
	public void ARaceIsABestWhenItBeatsAnOverallTierOrCarRecordAndAResetStartsFromTheBalance()
	{
		ServicesTestGame.Start();
		GameServices.Init();
		CarManager.Instance.BuyCar("11", true);

		// 15000 is the car's first time, so it counts as a best. 15500 in the same tier beats
		// nothing, but in tier 2 it is that tier's first time, and the half distance has no record
		// yet.
		Assert.True(ProfileData.RaceCompleted(RaceDistance.Quarter, 15000, 1, "11"));
		Assert.False(ProfileData.RaceCompleted(RaceDistance.Quarter, 15500, 1, "11"));
		Assert.True(ProfileData.RaceCompleted(RaceDistance.Quarter, 15500, 2, "11"));
		Assert.True(ProfileData.RaceCompleted(RaceDistance.Half, 30000, 1, "11"));
		// Three quarters at 0.25 and one half at 0.5 give 0.75 + 0.5 = 1.25.
		Assert.Equal(1.25f, ProfileData.TotalDistance);
		long tierBest = 0;
		// The assert relies on the callback having run before GetTopScores returns; 15000 is the
		// tier 1 best, not tier 2's 15500.
		GameServices.GetTopScores("LEADERBOARD_ID_06", page => tierBest = page.Scores[0].value);
		Assert.Equal(15000, tierBest);

		string saved = ProfileData.GetSaveString();
		// An empty string resets the profile, and the final round trip requires GetSaveString and
		// Load to agree field for field.
		ProfileData.Load("");
		Assert.Equal((long) PlayerData.Cash, ProfileData.TotalCash);
		Assert.Equal(0f, ProfileData.TotalDistance);
		Assert.False(ProfileData.overallBestTime.HasBestQuarterTime);
		ProfileData.Load(saved);
		Assert.Equal(saved, ProfileData.GetSaveString());
	}

	[Fact]
	public void TheAggregatorPagesABoardWithItsPlayersAndRetriesWhileSignedOut()
	{
		ServicesTestGame.Start();
		GameServices.Init();
		GameServices.TryReportCollectedCars(3);
		GameServices.LogOut();
		var aggregator = new LeaderboardPlayerAggregator();
		// The request is made while signed out, and the first tick passes before sign-in, so it
		// cannot complete then.
		aggregator.GetScores("LEADERBOARD_ID_05", true, 2, LeaderboardPlayerAggregator.Direction.Next);
		aggregator.Tick(5f);

		GameServices.AuthenticatePlayer(false);
		Assert.False(aggregator.IsCompleted);
		// Only once the player is signed in does a further tick let the request finish.
		aggregator.Tick(6f);
		// The board's one page has no page after it, so the paging ends there.
		Assert.True(aggregator.IsCompleted);
		// The single entry is the local player's own report of 3 collected cars.
		aggregator.Tick(1f);
		GameServicesScore score = Assert.Single(aggregator.scores);
		Assert.Equal(3, score.value);
		Assert.Equal("Player", score.profile.userName);
		Assert.Equal("local", score.profile.id);
	}
}
