using System;

/// <summary>
/// A street race: repeatable, with no progress; the player picks one by its rank.
/// </summary>
[Serializable]
public class ZoneRaceData : RaceData
{
    public enum Rank
    {
        Low,
        Medium,
        High
    }

    public Rank rank;

    public override RaceVariant Variant => RaceVariant.Zone;
}
