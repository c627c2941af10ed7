/*
 * Leaderboard settings for one tier: top players displayed and the most players fetched.
 */
using System;

[Serializable]
public class VersusLeaderboardData
{
    public int tier;
    public int displayPlayersTopCount = 3;
    public int maxPlayers = 100;
}
