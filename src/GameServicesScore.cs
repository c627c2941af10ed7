/*
 * Holds one leaderboard entry copied from an IScore. profile stays null until code such as
 * LeaderboardPlayerAggregator sets it.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameServicesScore
{
    public string userId;
    public int rank;
    public long value;
    public GameServicesUserProfile profile;

    public GameServicesScore()
    {

    }

    public GameServicesScore(IScore score)
    {
        SetFrom(score);
    }

    private void SetFrom(IScore score)
    {
        userId = score.userID;
        rank = score.rank;
        value = score.value;
    }
}
