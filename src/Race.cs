/// <summary>
/// The race the menu set up, kept in current across the scene loads to the race and back; the
/// race scene fills in how it went.
/// </summary>
public class Race
{
    /// <summary>
    /// How a car did: its time from the start signal and its judged start and shifts; the player's
    /// also holds the replay of the race.
    /// </summary>
    public class Result
    {
        public int timeMillis;
        public bool perfectStart;
        public int earlyShifts;
        public int perfectShifts;
        public int lateShifts;
        public VersusReplay.Replay replay;
    }

    public static Race current;

    public RaceData raceData;
    public CarParams playerCarParams;
    public Result playerResult;
    public Result opponentResult;
    public bool forfeited;
    public bool quitToShop;
    public bool quitByDisconnect;

    public RaceVariant RaceVariant => raceData.Variant;

    public static void SetNew(RaceData data, CarParams playerCar)
    {
        current = new Race { raceData = data, playerCarParams = playerCar };
    }

    /// <summary>
    /// A daily race is not run in the player's car: the player drives the police car, built as the
    /// criminal's car, so that driving decides it.
    /// </summary>
    public static void SetNewDailyRace(RaceData data)
    {
        SetNew(data, data.opponent.carParams.Clone());
    }

    /// <summary>
    /// A race without an opponent is won by finishing it; a tie goes to the opponent.
    /// </summary>
    public bool HasPlayerWon()
    {
        return opponentResult == null || playerResult.timeMillis < opponentResult.timeMillis;
    }

    /// <summary>
    /// The win or lose reward plus the cash bonuses for a perfect start and for each perfect shift.
    /// </summary>
    public Reward GetTotalReward()
    {
        int bonus = playerResult.perfectShifts * raceData.idealShiftCashBonus + (playerResult.perfectStart ? raceData.idealStartCashBonus : 0);
        return (HasPlayerWon() ? raceData.winReward : raceData.loseReward) + Reward.WithCurrency(CurrencyType.Cash, bonus);
    }
}
