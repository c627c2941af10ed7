using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RaceSceneTests
{
	static RaceControl LoadRace()
	{
		RaceTestData.StartGame();
		Engine.RegisterScene(RaceLoader.SceneName, typeof(RaceControl));
		Engine.RegisterScene(RaceControl.MenuSceneName);
		RaceData raceData = RaceManager.Instance.GetTierData(1).influenceRaceGroup.GetCurrentRace();
		Race.SetNew(raceData, RaceTestData.Params(GameData.instance.cars[0]));
		RaceLoader.LoadMap();
		Engine.Frame();
		return Object.FindObjectOfType<RaceControl>();
	}

	[Fact]
	public void ThePlayersTapsAreJudgedAndTheResultTakenToTheMenu()
	{
		RaceControl raceControl = LoadRace();
		AchievementManager achievements = AchievementManager.Instance;

		Engine.Run(2.5f);
		raceControl.SendMessage("ShiftAction");
		Assert.True(Engine.RunUntil(() =>
		{
			raceControl.SendMessage("ShiftAction");
			return SceneManager.GetActiveScene().name == RaceControl.MenuSceneName;
		}, 60f));

		Race race = Race.current;
		Assert.True(race.playerResult.perfectStart);
		Assert.Equal(1, achievements.idealStarts);
		Assert.Equal(4, race.playerResult.earlyShifts);
		Assert.Equal(4, race.playerResult.replay.inputFrames.Length);
		Assert.Equal(race.playerResult.timeMillis < race.opponentResult.timeMillis, race.HasPlayerWon());
		Assert.False(race.forfeited);
	}

	[Fact]
	public void QuittingForfeits()
	{
		RaceControl raceControl = LoadRace();
		raceControl.SendMessage("QuitAction");
		Engine.Frame();

		Assert.True(Race.current.forfeited);
		Assert.Null(Race.current.playerResult);
		Assert.Equal(RaceControl.MenuSceneName, SceneManager.GetActiveScene().name);
	}
}
