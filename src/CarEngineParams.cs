/// <summary>
/// What the race simulation needs of a car: its stats, the power multiplier of the race (rating
/// scaling, mechanic boost), its engine profile and the power shown on the rev counter.
/// </summary>
public class CarEngineParams
{
    public StatGroup stats;
    public FInt powerMultiplier = FInt.OneF;
    public EngineProfile engineProfile;
    public int revPower;
}
