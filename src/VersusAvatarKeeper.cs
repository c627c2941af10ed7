using System.Collections.Generic;
using GameServer;
using UnityEngine;

/// <summary>
/// Shares avatar textures between the fetchers that show them: one request per id, the texture kept
/// while any fetcher still uses it.
/// </summary>
public class VersusAvatarKeeper
{
    private class Avatar
    {
        public bool received;
        public Texture2D texture;
        public List<IVersusAvatarFetcher> users = new List<IVersusAvatarFetcher>();
    }

    private Dictionary<string, Avatar> avatars = new Dictionary<string, Avatar>();

    public void GetAvatar(string id, IVersusAvatarFetcher fetcher)
    {
        Avatar avatar;
        if (avatars.TryGetValue(id, out avatar))
        {
            avatar.users.Add(fetcher);
            if (avatar.received)
            {
                fetcher.VersusAvatarReceived(id, avatar.texture);
            }
            return;
        }

        avatar = new Avatar();
        avatar.users.Add(fetcher);
        avatars[id] = avatar;
        GameServerClient.GetAvatar(id, (bool success, Texture2D texture) => AvatarReceived(id, avatar, texture));
    }

    public void ReleaseAvatar(string id, IVersusAvatarFetcher fetcher)
    {
        Avatar avatar;
        if (id == null || !avatars.TryGetValue(id, out avatar))
        {
            return;
        }

        avatar.users.Remove(fetcher);
        if (avatar.users.Count == 0)
        {
            avatars.Remove(id);
            if (avatar.texture)
            {
                Object.Destroy(avatar.texture);
            }
        }
    }

    private void AvatarReceived(string id, Avatar avatar, Texture2D texture)
    {
        // An avatar released by all its users before the answer came is no longer kept.
        if (avatars.ContainsKey(id) && avatars[id] == avatar)
        {
            avatar.received = true;
            avatar.texture = texture;
            foreach (IVersusAvatarFetcher user in avatar.users.ToArray())
            {
                user.VersusAvatarReceived(id, texture);
            }
        }
        else if (texture)
        {
            Object.Destroy(texture);
        }
    }
}
