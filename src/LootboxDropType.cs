/// <summary>
/// What a drop gives: one of three currencies, sub parts or blueprints.
/// </summary>
public enum LootboxDropType
{
    Cash,
    Premium,
    Versus,
    SubPart,
    Blueprint
}
