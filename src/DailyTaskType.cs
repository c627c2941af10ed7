/// <summary>
/// Analytics report a task by its number, so add new types only at the end.
/// </summary>
public enum DailyTaskType
{
    PlayRaces,
    WinRaces,
    PerfectShifts,
    BuyUpgrades,
    WatchVideos
}
