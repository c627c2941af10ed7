using System;
using UnityEngine;

/// <summary>
/// Betting limits of one tier's versus races.
/// </summary>
[Serializable]
public class VersusBetData
{
    public int tier;
    public IntRange betRange = new IntRange();
    public int buttonDelta;
    public int maxBetChangeCount;
    public IntRange allowedChange = new IntRange();
    /// <summary>
    /// How wide the opponent's accepted bet range is.
    /// </summary>
    public int aiBetRangeSize;
    /// <summary>
    /// Rating lead at which the opponent bets the most (or, behind by as much, the least).
    /// </summary>
    public int ratingDifferenceForMaxBet = 1;

    /// <summary>
    /// The stronger the opponent's car against the player's, the higher the bets it accepts. Equal
    /// ratings centre its range in betRange.
    /// </summary>
    public IntRange GetAIBetRange(int playerRating, int opponentRating)
    {
        float progress = Mathf.Clamp01(0.5f + (opponentRating - playerRating) / (2f * ratingDifferenceForMaxBet));
        int centre = betRange.LerpInt(progress);
        return new IntRange(betRange.ClampValue(centre - aiBetRangeSize / 2), betRange.ClampValue(centre + aiBetRangeSize / 2));
    }
}
