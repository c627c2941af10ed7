using System;

/// <summary>
/// Margins in milliseconds by which the player's simulated time must beat a race's target time
/// for each difficulty label of one tier.
/// </summary>
[Serializable]
public class DifficultyThresholdGroup
{
    public int tier;
    public int easyTime;
    public int challengingTime;
    public int hardTime;

    public DifficultyThresholdGroup()
    {
    }

    public DifficultyThresholdGroup(int tier, int easyTime, int challengingTime, int hardTime)
    {
        this.tier = tier;
        this.easyTime = easyTime;
        this.challengingTime = challengingTime;
        this.hardTime = hardTime;
    }
}
