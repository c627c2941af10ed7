/// <summary>
/// A scripted tutorial race; the solo race has no opponent.
/// </summary>
public class TutorialRaceData : RaceData
{
    public override RaceVariant Variant => RaceVariant.Tutorial;
}
