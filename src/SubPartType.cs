/// <summary>
/// The stat a sub-part improves; Locked marks a socket that takes no part.
/// </summary>
public enum SubPartType
{
    Locked,
    Power,
    Weight,
    Grip,
    Gearbox,
    NitroPower
}
