/*
 * Shows a player's avatar on a renderer by id, borrowing textures from VersusManager's avatar
 * keeper. FetchAvatar releases the old id and requests the new one, VersusAvatarReceived applies
 * the reply, and ClearAvatar, which also runs on destroy, blanks the renderer and releases the id.
 */
using UnityEngine;

public class VersusAvatarFetcher : MonoBehaviour, IVersusAvatarFetcher {
    [SerializeField]
    private Renderer avatarRenderer;

    public Texture2D avatarTexture;

    private string currentId;

    public void FetchAvatar(string id) {
        if(string.IsNullOrEmpty(id)) {
            ClearAvatar();
            return;
        }

        if(currentId != id) {
            ClearAvatar();
            currentId = id;
            VersusManager.Instance.avatarKeeper.GetAvatar(id, this);
        }
    }

    public void VersusAvatarReceived(string avatarId, Texture2D avatarTexture) {
        // Replies for an id that has since been replaced or cleared are ignored.
        if(currentId == avatarId) {
            if(avatarRenderer) {
                avatarRenderer.material.mainTexture = avatarTexture;
                // Uses Unity's object-to-bool test, so the renderer shows only when a texture
                // actually arrived.
                avatarRenderer.enabled = avatarTexture;
            }

            this.avatarTexture = avatarTexture;
            return;
        }
    }

    public void ClearAvatar() {
        if(avatarRenderer) {
            avatarRenderer.material.mainTexture = null;
            avatarRenderer.enabled = false;
        }

        avatarTexture = null;
        VersusManager.Instance.avatarKeeper.ReleaseAvatar(currentId, this);
        currentId = null;
    }

    private void OnDestroy() {
        ClearAvatar();
    }
}
