/// <summary>
/// One leaderboard row: position, name, points, and whether it is the local player.
/// </summary>
public class VersusLeaderboardPlayer
{
    public int pos;
    public string name;
    public int points;
    public bool isLocal;
    public string facebookId;
}
