/*
 * Checks tier progress through RaceManager after RaceTestData.StartGame. Boss wins step through
 * tier 1 until the last one unlocks tier 2 and its achievement. Only wins advance an influence
 * group, and its step survives a Load.
 */
using Xunit;

public class RaceProgressTests
{
	[Fact]
	public void WinningTheLastBossRaceUnlocksTheNextTier()
	{
		RaceTestData.StartGame();
		RaceManager manager = RaceManager.Instance;
		BossRaceGroup bosses = manager.GetTierData(1).bossRaceGroup;

		// A loss at step 0 leaves the group at 0, eight wins still leave tier 1 as the unlocked
		// tier, and the ninth win unlocks tier 2.
		manager.RaceFinished(bosses.GetCurrentRace(), false);
		Assert.Equal(0, bosses.CurrentTotalStep);
		for (int i = 0; i < 8; i++)
		{
			manager.RaceFinished(bosses.GetCurrentRace(), true);
		}
		Assert.Equal(1, manager.UnlockedTier);
		Assert.False(bosses.GetLastBossCompletion().isLast);

		manager.RaceFinished(bosses.GetCurrentRace(), true);
		Assert.Equal(2, manager.UnlockedTier);
		Assert.True(bosses.GetLastBossCompletion().isLast);
		Assert.Equal(2, manager.GetLowestPendingDemoTier());
		Assert.True(AchievementManager.Instance.achievements["14"].unlocked);
	}

	[Fact]
	public void OnlyWinsAdvanceAGroupAndProgressIsSaved()
	{
		RaceTestData.StartGame();
		RaceManager manager = RaceManager.Instance;
		InfluenceRaceGroup rivals = manager.GetTierData(1).influenceRaceGroup;

		manager.RaceFinished(rivals.GetCurrentRace(), true);
		manager.RaceFinished(rivals.GetCurrentRace(), false);
		manager.RaceForfeited(rivals.GetCurrentRace());
		// One win, then a loss and a forfeit, give step 1; the forfeit is not counted in the 2
		// completed races.
		Assert.Equal(1, rivals.CurrentStep);
		Assert.Equal(2, manager.TotalRacesCompleted);

		// Zeroed by hand, then restored to 1 from the save by Load.
		rivals.CurrentStep = 0;
		manager.Load();
		Assert.Equal(1, rivals.CurrentStep);
	}
}
