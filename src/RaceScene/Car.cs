using System.Collections.Generic;

/// <summary>
/// A car of the race scene: the race simulation of one car, stepped from its launch. The player
/// launches and shifts it by tapping, each input judged against the engine profile; an opponent
/// drives itself, by a replay's input frames or else shifting at each gear's perfect speed as
/// GameSimulator.SimulateCompletionTime does. The inputs are recorded for the replay.
/// </summary>
public class Car
{
    public enum ShiftType
    {
        Early,
        Good,
        Perfect,
        Late
    }

    public readonly GameSimulator simulator = new GameSimulator();
    public readonly List<CarInputFrame> inputFrames = new List<CarInputFrame>();

    public ShiftType? startType;
    public int earlyShifts;
    public int perfectShifts;
    public int lateShifts;

    private readonly EngineProfile engineProfile;
    private readonly bool selfDriven;
    private readonly CarInputFrame[] replayFrames;
    private int replayIndex;

    public Car(CarParams carParams, RaceDistance distance) : this(carParams, distance, false, null)
    {
    }

    public Car(CarParams carParams, RaceDistance distance, bool selfDriven, CarInputFrame[] replayFrames)
    {
        simulator.Setup(carParams, distance);
        engineProfile = carParams.GetEngineParams().engineProfile;
        this.selfDriven = selfDriven;
        this.replayFrames = replayFrames;
        IsLaunched = selfDriven;
    }

    public bool IsLaunched { get; private set; }

    public bool IsFinished => simulator.IsFinished;

    /// <summary>
    /// Race steps between the start signal and the launch.
    /// </summary>
    public int StartStep { get; private set; }

    public int Steps { get; private set; }

    public EngineProfile.GearData StartGearData => engineProfile.gearData[0];

    public bool CanShift => IsLaunched && !simulator.IsFinished && !simulator.IsShifting && simulator.Gear < engineProfile.GearCount - 1;

    /// <summary>
    /// From the start signal to the line: a late launch costs its delay.
    /// </summary>
    public int TimeMillis => ((FInt) StartStep * GameUtils.SimRaceTimestep * 1000).ToInt() + simulator.CompletionTime;

    /// <summary>
    /// Speeds below the good band are early, the good band is only good, the perfect band ends at
    /// overSpeed.
    /// </summary>
    public static ShiftType Judge(EngineProfile.GearData gear, FInt speed)
    {
        if (speed < gear.goodSpeed)
            return ShiftType.Early;
        if (speed < gear.perfectSpeed)
            return ShiftType.Good;
        return speed < gear.overSpeed ? ShiftType.Perfect : ShiftType.Late;
    }

    /// <summary>
    /// The start is judged by the revs, given as a speed in the start gear's band.
    /// </summary>
    public ShiftType Launch(FInt revSpeed, int startStep)
    {
        startType = Judge(StartGearData, revSpeed);
        StartStep = startStep;
        IsLaunched = true;
        return startType.Value;
    }

    /// <summary>
    /// Only while CanShift. A good shift is counted as early.
    /// </summary>
    public ShiftType Shift()
    {
        ShiftType shiftType = Judge(simulator.CurrentGearData, simulator.Speed);
        if (shiftType == ShiftType.Perfect)
            perfectShifts++;
        else if (shiftType == ShiftType.Late)
            lateShifts++;
        else
            earlyShifts++;
        inputFrames.Add(new CarInputFrame { step = Steps });
        simulator.ShiftUp();
        return shiftType;
    }

    /// <summary>
    /// Returns whether the nitro fired; it fires once a race, on a car that has it.
    /// </summary>
    public bool FireNitro()
    {
        if (!IsLaunched || simulator.IsNitroActive)
            return false;
        simulator.ActivateNitro();
        if (!simulator.IsNitroActive)
            return false;
        inputFrames.Add(new CarInputFrame { step = Steps, nitro = true });
        return true;
    }

    public void Step()
    {
        if (selfDriven)
        {
            DriveItself();
        }
        simulator.Step();
        Steps++;
    }

    private void DriveItself()
    {
        if (replayFrames == null)
        {
            if (CanShift && simulator.Speed >= simulator.CurrentGearData.perfectSpeed)
            {
                simulator.ShiftUp();
                simulator.ActivateNitro();
            }
            return;
        }

        for (; replayIndex < replayFrames.Length && replayFrames[replayIndex].step <= Steps; replayIndex++)
        {
            if (replayFrames[replayIndex].nitro)
                simulator.ActivateNitro();
            else
                simulator.ShiftUp();
        }
    }
}
