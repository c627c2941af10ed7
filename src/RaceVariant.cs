/// <summary>
/// Kind of race; several code paths test it, e.g. Tutorial and Daily races make no replay.
/// </summary>
public enum RaceVariant
{
    Influence,
    Zone,
    Boss,
    Daily,
    Modified,
    Limited,
    Master,
    Brand,
    Tutorial,
    Debug,
    Versus
}
