/*
 * Fills one leaderboard row from a VersusLeaderboardPlayer: rank, shortened name, points, a
 * placement underlay when one is given, local-player highlighting, and the avatar fetched by
 * facebookId.
 */
using UnityEngine;

public class VersusLeaderboardItem : MonoBehaviour {
    [SerializeField]
    private TextMesh posDisplay;
    [SerializeField]
    private TextMesh nameDisplay;
    [SerializeField]
    private TextMesh pointsDisplay;
    [SerializeField]
    private SpriteRenderer underlayRenderer;
    [SerializeField]
    private Renderer bgRenderer;

    public float height;

    [SerializeField]
    private Color normalColor;
    [SerializeField]
    private Color localPlayerColor;

    [SerializeField]
    private VersusAvatarFetcher avatarFetcher;

    public void Set(VersusLeaderboardPlayer leaderboardPlayer, Sprite underlaySprite = null) {
        // pos is zero-based, so pos 0 shows as "1.".
        posDisplay.text = string.Format("{0}.", leaderboardPlayer.pos + 1);
        nameDisplay.text = leaderboardPlayer.name.ShortenTo(14);
        pointsDisplay.text = leaderboardPlayer.points.ToString();

        // Only rank and name take the highlight colour, while the points keep their own.
        Color color = leaderboardPlayer.isLocal ? localPlayerColor : normalColor;
        posDisplay.color = color;
        nameDisplay.color = color;

        // With no sprite the underlay object is hidden, and the background shows only on the local
        // player's row.
        underlayRenderer.gameObject.SetActive(underlaySprite != null);
        underlayRenderer.sprite = underlaySprite;

        bgRenderer.gameObject.SetActive(leaderboardPlayer.isLocal);

        avatarFetcher.FetchAvatar(leaderboardPlayer.facebookId);
    }

    public void SetActive(bool active) {
        gameObject.SetActive(active);
    }
}
