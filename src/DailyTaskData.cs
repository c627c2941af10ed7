using System;

/// <summary>
/// A task of the day: reach the target count of the type to earn the reward.
/// </summary>
[Serializable]
public class DailyTaskData
{
    public DailyTaskType type;
    public int target = 1;
    public Reward reward = new Reward();
}
