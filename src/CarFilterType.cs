/// <summary>
/// Two ways a car filter can select cars: by tier, or by car.
/// </summary>
public enum CarFilterType
{
    Tier,
    Car
}
