/// <summary>
/// A race against another player's replay, with the versus points bet on it.
/// </summary>
public class VersusRaceData : RaceData
{
    public int betValue;

    public override RaceVariant Variant => RaceVariant.Versus;
}
