using System;

/// <summary>
/// A race with a rating cap: the car must be at or under maxRating (0 means no cap), besides the
/// allowed tiers. The resolver offers to tune the car down to the cap.
/// </summary>
[Serializable]
public class RestrictionRaceData : ProgressableRaceData
{
    public int maxRating;

    public override RaceVariant Variant => RaceVariant.Modified;

    public override bool IsCarValid(CarParams carParams)
    {
        return base.IsCarValid(carParams) && (this.maxRating <= 0 || carParams.Rating <= this.maxRating);
    }
}
