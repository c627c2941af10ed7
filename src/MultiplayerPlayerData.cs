using System.Collections.Generic;

/// <summary>
/// Another player whose replay can drive a race's opponent, and the pool of such players fetched
/// for each tier. A player raced against leaves the pool.
/// </summary>
public class MultiplayerPlayerData
{
    private static Dictionary<int, List<MultiplayerPlayerData>> opponentsByTier = new Dictionary<int, List<MultiplayerPlayerData>>();

    public string playerId;
    public int tier;
    public VersusReplay replay;

    public static bool HasOpponents(int tier)
    {
        return GetOpponent(tier) != null;
    }

    public static MultiplayerPlayerData GetOpponent(int tier)
    {
        List<MultiplayerPlayerData> opponents;
        return opponentsByTier.TryGetValue(tier, out opponents) && opponents.Count > 0 ? opponents[0] : null;
    }

    public static void SetOpponents(int tier, List<MultiplayerPlayerData> opponents)
    {
        opponentsByTier[tier] = opponents;
    }

    public static void MarkOpponentAsUsed(MultiplayerPlayerData opponent)
    {
        List<MultiplayerPlayerData> opponents;
        if (opponentsByTier.TryGetValue(opponent.tier, out opponents))
        {
            opponents.Remove(opponent);
        }
    }
}
