/*
 * Holds shared race constants (simulation timestep, race distances in meters and centimeters) and
 * static helpers that grade a race against a car rating or a target time, and scale power by the
 * ratio of two ratings.
 */
using UnityEngine;

public class GameUtils
{
    public static readonly FInt SimRaceTimestep = (FInt) 1 / 64; // Race loop calculation timestep in seconds (1/64)
    public const float Miles2Meters = 1609.0f;

    // Race Length/Laps
    public const float QuarterMileInMeters = 402.25f;
    public const float HalfMileInMeters = QuarterMileInMeters * 2f;
    public const int Miles2Centimeters = 160934;

    public const int QuarterMileInCentimeters = 40234;

    public const int HalfMileInCentimeters = QuarterMileInCentimeters * 2;

    #region Race Difficulty

    /// <summary>
    /// Thresholds are offsets from raceDifficulty; for example, at difficulty 100 a rating of 146
    /// or more is Easy, 116–145 Challenging, 56–115 Difficult and 55 or less Impossible.
    /// </summary>
    public static RaceDifficulty CalcRelativeDifficulty(int raceDifficulty, int carRating)
    {
        if (carRating > raceDifficulty + 45)
        {
            return RaceDifficulty.Easy;
        }

        if (carRating > raceDifficulty + 15)
        {
            return RaceDifficulty.Challenging;
        }

        if (carRating > raceDifficulty - 45)
        {
            return RaceDifficulty.Difficult;
        }

        return RaceDifficulty.Impossible;
    }

    public static RaceDifficulty CalcRelativeDifficultyByTime(int raceTime, int playerTime)
    {
        // A positive diff means the player was faster; a tie or a slower player falls through to
        // Impossible.
        int diff = raceTime - playerTime;
        if (diff > 500) // greater than 5 seconds
        {
            return RaceDifficulty.Easy;
        }

        if (diff > 250) // greater than 2.5 seconds
        {
            return RaceDifficulty.Challenging;
        }

        if (diff > 0)
        {
            return RaceDifficulty.Difficult; 
        }

        return RaceDifficulty.Impossible;
    }

    #endregion

    public static float GetPowerMultiplier(int currentRating, int targetRating)
    {
        // Moves one fifth of the way from 1 toward target/current; for example, 100 and 200 give 1
        // - (1 - 2)/5 = 1.2.
        return 1 - (1 - (float) targetRating / currentRating) / 5;
    }

    /// <summary>
    /// The float version in percent, e.g. current 100, target 200 gives 120.
    /// </summary>
    public static int GetPowerMultiplierPercent(int currentRating, int targetRating)
    {
        // Uses the same formula in FInt, then scales by 100 before ToInt.
        FInt rate = (FInt) targetRating / currentRating;
        return ((1 - (1 - rate) / 5) * 100).ToInt();
    }
}
