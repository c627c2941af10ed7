/*
 * Checks which tutorial step follows a race result. Each case starts the race test game, forces a
 * step and reports a win or loss for a race of the given variant from tier 1. It then compares the
 * step the tutorial manager holds.
 */
using Xunit;

public class TutorialRaceResultTests
{
	[Theory]
	[InlineData(TutorialStep.SoloRace, RaceVariant.Tutorial, true, TutorialStep.InitialOpponentRace)]
	[InlineData(TutorialStep.InitialOpponentRace, RaceVariant.Tutorial, true, TutorialStep.BuyCar)]
	[InlineData(TutorialStep.InitialOpponentRace, RaceVariant.Tutorial, false, TutorialStep.InitialOpponentRaceLost)]
	[InlineData(TutorialStep.InitialOpponentRaceLost, RaceVariant.Tutorial, true, TutorialStep.BuyCar)]
	[InlineData(TutorialStep.ZoneRaceStarted, RaceVariant.Zone, true, TutorialStep.ZoneRaceWon)]
	[InlineData(TutorialStep.ZoneRaceStarted, RaceVariant.Zone, false, TutorialStep.ZoneRaceLost)]
	[InlineData(TutorialStep.ZoneRaceStarted, RaceVariant.Boss, true, TutorialStep.ZoneRaceStarted)]
	[InlineData(TutorialStep.InfluenceRaceExplained, RaceVariant.Influence, true, TutorialStep.InfluenceRaceWon)]
	[InlineData(TutorialStep.InfluenceRaceExplained, RaceVariant.Influence, false, TutorialStep.BossRace)]
	[InlineData(TutorialStep.BossRace, RaceVariant.Boss, true, TutorialStep.BossRaceWon)]
	[InlineData(TutorialStep.BossRaceExplained, RaceVariant.Boss, false, TutorialStep.BossRaceLost)]
	[InlineData(TutorialStep.TwoRacesAfterRanking, RaceVariant.Zone, false, TutorialStep.DailyRace)]
	[InlineData(TutorialStep.DailyRaceExplained, RaceVariant.Daily, false, TutorialStep.TutorialFinished)]
	public void TheStepAfterARaceResult(TutorialStep step, RaceVariant variant, bool won, TutorialStep expected)
	{
		// Per the cases, a win and a loss can lead to different steps. A race of a kind the step
		// does not expect, such as a boss race during ZoneRaceStarted, leaves the step unchanged.
		RaceTestData.StartGame();
		TutorialManager.Instance.DebugSetStep(step);

		RaceManager.Instance.RaceFinished(Race(variant), won);

		Assert.Equal(expected, TutorialManager.Instance.Step);
	}

	/// <summary>
	/// Returns the current race of tier 1's group for the variant. Tutorial, like any unlisted
	/// variant, falls to the default: a new TutorialRaceData with Tier set to 4.
	/// </summary>
	static RaceData Race(RaceVariant variant)
	{
		RaceTier tier = RaceManager.Instance.GetTierData(1);
		switch (variant)
		{
			case RaceVariant.Zone: return tier.zoneRaceGroup.GetCurrentRace();
			case RaceVariant.Boss: return tier.bossRaceGroup.GetCurrentRace();
			case RaceVariant.Influence: return tier.influenceRaceGroup.GetCurrentRace();
			case RaceVariant.Daily: return tier.dailyRaceGroup.GetCurrentRace();
			default: return new TutorialRaceData { Tier = 4 };
		}
	}
}
