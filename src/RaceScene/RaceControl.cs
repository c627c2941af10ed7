using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Root of the race scene. Runs Race.current: a countdown during which the revs climb through the
/// start gear's band, then the race in simulation steps until both cars are over the line. The
/// player taps to launch (best when the revs are in the perfect band as the countdown ends) and
/// to shift; the opponent drives itself. At the end the results go into Race.current and the menu
/// is loaded; quitting forfeits.
/// </summary>
public class RaceControl : MonoBehaviour
{
    public const string MenuSceneName = "Menu";

    private static readonly int StepsPerSecond = ((FInt) 1 / GameUtils.SimRaceTimestep).ToInt();
    private static readonly int CountdownSteps = 3 * StepsPerSecond;

    public static event Action<int, Car.ShiftType> PlayerGearShiftedEvent = delegate (int gear, Car.ShiftType shiftType) { };

    public TextMesh display;

    private Race race;
    private Car playerCar;
    private Car opponentCar;
    private float elapsed;
    private int step;
    private bool ended;
    private string lastShift = string.Empty;

    void Start()
    {
        race = Race.current;
        RaceData raceData = race.raceData;
        playerCar = new Car(race.playerCarParams, raceData.distance);

        Opponent opponent = raceData.GetOpponent();
        if (opponent != null)
        {
            opponentCar = new Car(opponent.GetCarParams(), raceData.distance, true, opponent.UseReplay ? opponent.ReplayInputFrames : null);
        }

        if (race.RaceVariant == RaceVariant.Versus)
        {
            Connectivity.networkStateChange += NetworkStateChanged;
        }

        TutorialManager.Instance.RaceLoaded();
    }

    void OnDestroy()
    {
        Connectivity.networkStateChange -= NetworkStateChanged;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        while (!ended && step < (int) (elapsed * StepsPerSecond))
        {
            RaceStep();
        }

        if (!ended)
        {
            RefreshDisplay();
        }
    }

    /// <summary>
    /// The countdown, the gear, the revs or speed against the gear's perfect band, the last judgement.
    /// </summary>
    private void RefreshDisplay()
    {
        EngineProfile.GearData gear = playerCar.IsLaunched ? playerCar.simulator.CurrentGearData : playerCar.StartGearData;
        FInt speed = playerCar.IsLaunched ? playerCar.simulator.Speed : StartRevSpeed();
        string countdown = step < CountdownSteps ? ((CountdownSteps - step + StepsPerSecond - 1) / StepsPerSecond).ToString() : "GO";
        display.text = string.Format("{0}  gear {1}  {2} (perfect {3}-{4})  {5}", countdown, gear.gear, speed.ToInt(), gear.perfectSpeed, gear.overSpeed, lastShift);
    }

    private void RaceStep()
    {
        if (step >= CountdownSteps)
        {
            if (opponentCar != null && !opponentCar.IsFinished)
            {
                opponentCar.Step();
            }
            if (playerCar.IsLaunched && !playerCar.IsFinished)
            {
                playerCar.Step();
            }
        }
        step++;

        if (playerCar.IsFinished && (opponentCar == null || opponentCar.IsFinished))
        {
            Finish();
        }
    }

    /// <summary>
    /// The revs, as a speed of the start gear's band, climb from its minimum to its maximum over
    /// the countdown and stay there.
    /// </summary>
    private FInt StartRevSpeed()
    {
        EngineProfile.GearData start = playerCar.StartGearData;
        return MathFInt.Lerp(start.minSpeed, start.maxSpeed, MathFInt.Clamp((FInt) step / CountdownSteps, FInt.ZeroF, FInt.OneF));
    }

    /// <summary>
    /// The first tap launches: during the countdown the car leaves on the start signal, after it
    /// at once, the delay counting in its time. Later taps shift up.
    /// </summary>
    public void ShiftAction()
    {
        if (ended)
        {
            return;
        }

        if (!playerCar.IsLaunched)
        {
            Car.ShiftType startType = playerCar.Launch(StartRevSpeed(), Mathf.Max(0, step - CountdownSteps));
            lastShift = startType.ToString();
            PlayerGearShiftedEvent(0, startType);
        }
        else if (playerCar.CanShift)
        {
            int gear = playerCar.simulator.Gear;
            Car.ShiftType shiftType = playerCar.Shift();
            lastShift = shiftType.ToString();
            PlayerGearShiftedEvent(gear, shiftType);
        }
    }

    public void NitroAction()
    {
        if (!ended && playerCar.FireNitro())
        {
            TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.NitroUsed);
        }
    }

    public void QuitAction()
    {
        Forfeit();
    }

    public void ShopAction()
    {
        race.quitToShop = true;
        Forfeit();
    }

    private void NetworkStateChanged(bool connected)
    {
        if (!connected)
        {
            race.quitByDisconnect = true;
            Forfeit();
        }
    }

    private void Forfeit()
    {
        if (ended)
        {
            return;
        }

        ended = true;
        race.forfeited = true;
        SceneManager.LoadScene(MenuSceneName);
    }

    private void Finish()
    {
        ended = true;
        race.playerResult = new Race.Result
        {
            timeMillis = playerCar.TimeMillis,
            perfectStart = playerCar.startType == Car.ShiftType.Perfect,
            earlyShifts = playerCar.earlyShifts,
            perfectShifts = playerCar.perfectShifts,
            lateShifts = playerCar.lateShifts
        };
        if (opponentCar != null)
        {
            race.opponentResult = new Race.Result { timeMillis = opponentCar.TimeMillis };
        }

        // Races in the player's own car make the replay that others race against.
        if (race.RaceVariant != RaceVariant.Tutorial && race.RaceVariant != RaceVariant.Daily)
        {
            race.playerResult.replay = new VersusReplay.Replay
            {
                rating = race.playerCarParams.Rating,
                carDescriptor = race.playerCarParams.GetDescriptor(),
                inputFrames = playerCar.inputFrames.ToArray()
            };
        }

        if (race.HasPlayerWon())
        {
            TutorialManager.Instance.PlayerWonRace(race.RaceVariant);
        }
        else
        {
            TutorialManager.Instance.PlayerLostRace(race.RaceVariant);
        }

        SceneManager.LoadScene(MenuSceneName);
    }
}
