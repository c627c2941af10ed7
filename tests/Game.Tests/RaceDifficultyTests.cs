/*
 * Checks how RaceManager.CalcRelativeDifficultyByTime grades a time against each tier's three
 * thresholds.
 */
using UnityEngine;
using Xunit;

public class RaceDifficultyTests
{
	[Fact]
	public void TheMarginOverTheTargetTimeIsComparedWithTheTiersThresholds()
	{
		RaceManager manager = new GameObject().AddComponent<RaceManager>();
		manager.difficultyThresholds = new[] { new DifficultyThresholdGroup(1, 500, 250, 0), new DifficultyThresholdGroup(2, 2000, 1000, 100) };

		// Tier 1 with thresholds 500, 250 and 0: a margin of 10000 - 9400 = 600 is Easy, a margin
		// of exactly 500 is only Challenging, 1 is Difficult, and 0 is Impossible, so each
		// threshold must be exceeded, not just met.
		Assert.Equal(RaceDifficulty.Easy, manager.CalcRelativeDifficultyByTime(1, 10000, 9400));
		Assert.Equal(RaceDifficulty.Challenging, manager.CalcRelativeDifficultyByTime(1, 10000, 9500));
		Assert.Equal(RaceDifficulty.Difficult, manager.CalcRelativeDifficultyByTime(1, 10000, 9999));
		Assert.Equal(RaceDifficulty.Impossible, manager.CalcRelativeDifficultyByTime(1, 10000, 10000));
		// Tier 2: a margin of 1500 lies between 2000 and 1000, giving Challenging, and 50 falls
		// below 100, giving Impossible.
		Assert.Equal(RaceDifficulty.Challenging, manager.CalcRelativeDifficultyByTime(2, 10000, 8500));
		Assert.Equal(RaceDifficulty.Impossible, manager.CalcRelativeDifficultyByTime(2, 10000, 9950));
	}
}
