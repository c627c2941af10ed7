using System;

/// <summary>
/// The rewards of one tier's daily versus streak, one a step.
/// </summary>
[Serializable]
public class VersusStreakData
{
    public int tier;
    public VersusStreakReward[] rewards = new VersusStreakReward[0];
}
