/// <summary>
/// The seven upgrade kinds a car has, in the order of SubPartGroup and the UpgradeVals
/// constructor; saved as its number.
/// </summary>
public enum UpgradeType
{
    Engine,
    Turbo,
    Intake,
    Nitro,
    Body,
    Tires,
    Gearbox
}
