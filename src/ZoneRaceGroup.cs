using System;
using UnityEngine;

/// <summary>
/// Street races of a tier, one or more a rank. The chosen rank is what the group saves.
/// </summary>
[Serializable]
public class ZoneRaceGroup : RaceGroup<ZoneRaceData>
{
    public ZoneRaceGroup() => this.mapPosition = new Vector2(0.0f, -150f);

    public ZoneRaceData.Rank CurrentRank { get; private set; }

    public void SetRank(ZoneRaceData.Rank rank) => this.CurrentRank = rank;

    public override ZoneRaceData GetCurrentRace()
    {
        return Array.Find(this.races, r => r.rank == this.CurrentRank) ?? this.races[0];
    }

    public override string DefaultNameId => "map_label_zone";

    public override string DefaultDescriptionId => "map_desc_zone";

    public override string GetSaveString() => ((int) this.CurrentRank).ToString();

    public override void LoadFromString(string savedString)
    {
        this.CurrentRank = int.TryParse(savedString, out int rank) ? (ZoneRaceData.Rank) rank : ZoneRaceData.Rank.Low;
    }
}
