/// <summary>
/// Declared in tutorial order: steps are saved as ints and compared with >=.
/// </summary>
public enum TutorialStep
{
    NotStarted,
    ChooseName,
    Start,
    SoloRace,
    InitialOpponentRace,
    InitialOpponentRaceLost,
    BuyCar,
    BuyCarReceivedMoney,
    ZoneRace,
    ZoneRaceExplained,
    ZoneRaceStarted,
    ZoneRaceWon,
    ZoneRaceLost,
    InfluenceRace,
    InfluenceRaceExplained,
    InfluenceRaceWon,
    BossRace,
    BossRaceExplained,
    BossRaceWon,
    BossRaceLost,
    ZeroRacesAfterRanking,
    OneRaceAfterRanking,
    TwoRacesAfterRanking,
    VisitMechanic,
    VisitMechanicExplained,
    DailyRace,
    DailyRaceExplained,
    TutorialFinished
}
