/// <summary>
/// Deterministic drag race of one car in steps of GameUtils.SimRaceTimestep. Speeds are in m/s, as
/// in the engine profile's gear bands; power in hp, weight in kg, grip in tenths of a m/s² of
/// launch traction, gearbox shortens the gear change, nitroTime is in seconds and nitroPower adds
/// hp. Gear 0 is the start band, so the car drives off in gear 1. The race scene drives it step by
/// step with ShiftUp and ActivateNitro; SimulateCompletionTime drives it alone.
/// </summary>
public class GameSimulator
{
    private const int HpToWatts = 746;

    private CarEngineParams engine;
    private FInt raceLength;
    private int steps;
    private FInt shiftTimeLeft;
    private FInt nitroTimeLeft;
    private bool nitroUsed;

    public int Gear { get; private set; }
    public FInt Speed { get; private set; }
    public FInt Position { get; private set; }
    public bool IsFinished { get; private set; }
    /// <summary>
    /// Milliseconds from the start to the moment the car crossed the line, once finished.
    /// </summary>
    public int CompletionTime { get; private set; }

    public bool IsShifting => shiftTimeLeft > FInt.ZeroF;
    public bool IsNitroActive => nitroTimeLeft > FInt.ZeroF;
    public EngineProfile.GearData CurrentGearData => engine.engineProfile.gearData[Gear];

    public void Setup(CarParams carParams, RaceDistance distance)
    {
        engine = carParams.GetEngineParams();
        int centimeters = distance == RaceDistance.Half ? GameUtils.HalfMileInCentimeters : GameUtils.QuarterMileInCentimeters;
        raceLength = (FInt) centimeters / 100;
        Reset();
    }

    public void Reset()
    {
        Gear = 1;
        Speed = FInt.ZeroF;
        Position = FInt.ZeroF;
        IsFinished = false;
        CompletionTime = 0;
        steps = 0;
        shiftTimeLeft = FInt.ZeroF;
        nitroTimeLeft = FInt.ZeroF;
        nitroUsed = false;
    }

    /// <summary>
    /// Changes up a gear unless in the top one; the car is not driven while the gear changes.
    /// </summary>
    public void ShiftUp()
    {
        if (Gear < engine.engineProfile.GearCount - 1)
        {
            Gear++;
            shiftTimeLeft = (FInt) 50 / (100 + engine.stats.gearbox);
        }
    }

    /// <summary>
    /// Nitro can be fired once a race and lasts nitroTime seconds.
    /// </summary>
    public void ActivateNitro()
    {
        if (!nitroUsed && engine.stats.nitroTime > 0)
        {
            nitroUsed = true;
            nitroTimeLeft = engine.stats.nitroTime;
        }
    }

    public void Step()
    {
        if (IsFinished)
        {
            return;
        }

        FInt dt = GameUtils.SimRaceTimestep;
        FInt acceleration = IsShifting ? FInt.ZeroF : GetAcceleration();
        if (IsShifting)
        {
            shiftTimeLeft -= dt;
        }
        if (IsNitroActive)
        {
            nitroTimeLeft -= dt;
        }

        FInt previousPosition = Position;
        Speed += acceleration * dt;
        Position += Speed * dt;
        steps++;

        if (Position >= raceLength)
        {
            // The crossing is placed within the last step, so small gains still show in the time.
            FInt stepFraction = (raceLength - previousPosition) / (Position - previousPosition);
            CompletionTime = (((FInt) (steps - 1) + stepFraction) * (GameUtils.SimRaceTimestep * 1000)).ToInt();
            IsFinished = true;
        }
    }

    /// <summary>
    /// Races the car alone from a standing start, shifting at each gear's perfect speed and firing
    /// nitro at the first shift. Returns the time in milliseconds.
    /// </summary>
    public int SimulateCompletionTime()
    {
        Reset();
        while (!IsFinished)
        {
            if (!IsShifting && Gear < engine.engineProfile.GearCount - 1 && Speed >= CurrentGearData.perfectSpeed)
            {
                ShiftUp();
                ActivateNitro();
            }
            Step();
        }
        return CompletionTime;
    }

    /// <summary>
    /// The lowest power multiplier percent (1 to 1000) with which the car finishes within
    /// targetTime milliseconds; 1000 if even that is too slow.
    /// </summary>
    public int FindBestEngineMult(int targetTime)
    {
        FInt originalMultiplier = engine.powerMultiplier;
        int low = 1;
        int high = 1000;
        while (low < high)
        {
            int middle = (low + high) / 2;
            engine.powerMultiplier = (FInt) middle / 100;
            if (SimulateCompletionTime() <= targetTime)
            {
                high = middle;
            }
            else
            {
                low = middle + 1;
            }
        }
        engine.powerMultiplier = originalMultiplier;
        Reset();
        return low;
    }

    /// <summary>
    /// Power falls off below a gear's perfect speed and past it toward the rev limit at maxSpeed,
    /// where it is cut; the wheels pass on no more than the grip allows.
    /// </summary>
    private FInt GetAcceleration()
    {
        EngineProfile.GearData gear = CurrentGearData;
        if (Speed >= gear.maxSpeed)
        {
            return FInt.ZeroF;
        }

        FInt powerFactor = Speed < gear.perfectSpeed
            ? (1 + MathFInt.ClampedILerp(Speed, gear.minSpeed, gear.perfectSpeed)) / 2
            : 1 - MathFInt.ClampedILerp(Speed, gear.perfectSpeed, gear.maxSpeed) / 2;
        FInt power = engine.stats.power * engine.powerMultiplier;
        if (IsNitroActive)
        {
            power += engine.stats.nitroPower;
        }

        FInt powerAcceleration = power / engine.stats.weight * HpToWatts * powerFactor / (Speed > FInt.OneF ? Speed : FInt.OneF);
        FInt gripAcceleration = (FInt) engine.stats.grip / 10;
        return MathFInt.Min(powerAcceleration, gripAcceleration);
    }
}
