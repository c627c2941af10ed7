using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// A leaderboard player's name, id and avatar URL; isFriend, state and image stay at their defaults.
/// </summary>
[Serializable]
public class GameServicesUserProfile : IUserProfile
{
    public string userName { get; private set; }
    public string id { get; private set; }
    public bool isFriend { get; private set; }
    public UserState state { get; private set; }
    public Texture2D image { get; private set; }

    public GameServicesUserProfile(string userName, string id, string avatarUrl)
    {
        this.userName = userName;
        this.id = id;
        AvatarURL = avatarUrl;
    }


    public string AvatarURL { get; private set; }


    /// <summary>
    /// Reports true while no avatar texture is set, that is, while a preload would still be needed.
    /// </summary>
    public bool PreloadAvatar()
    {
        return image == null;
    }
}
