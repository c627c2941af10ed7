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

		achievements.idealShifts = 0;
		achievements.achievements["16"].unlocked = false;
		achievements.Load();

		Assert.Equal(1, achievements.idealShifts);
		Assert.True(achievements.achievements["16"].unlocked);
	}
}
