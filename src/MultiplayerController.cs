using System;
using System.Collections.Generic;
using GameServer;

/// <summary>
/// Races against other players: while online and signed in to the game server, a map race's
/// opponent is replaced by another player's replay of the same tier. Losing the connection turns
/// it off for the rest of the session.
/// </summary>
public static class MultiplayerController
{
    private const int MaxOpponentsPerTier = 10;

    public static MultiplayerPlayerData nextUsedOpponent;
    public static bool IsInMultiplayerRace;
    public static bool DeclinedMultiplayer;
    public static bool lostConnectionInThisSession;

    public static void Init()
    {
        Connectivity.networkStateChange += NetworkStateChanged;
        LogIn();
        if (CanUseMultiplayer())
        {
            GetAllDataForTier(false, false);
        }
    }

    /// <summary>
    /// Signs in to the game server with this install's id, made on the first sign-in, under the
    /// player's current name and Facebook id.
    /// </summary>
    public static bool LogIn()
    {
        if (string.IsNullOrEmpty(PlayerData.PlayfabCustomId))
        {
            PlayerData.SetPlayfabCustomId(Guid.NewGuid().ToString("N"));
        }

        bool loggedIn = false;
        string facebookId = SocialMedia.instance != null ? SocialMedia.instance.fbId : null;
        GameServerClient.LoginWithCustomId(PlayerData.PlayfabCustomId, PlayerData.Name, facebookId, (bool success) => loggedIn = success);
        return loggedIn;
    }

    public static bool CanUseMultiplayer()
    {
        return !DeclinedMultiplayer && !lostConnectionInThisSession && Connectivity.IsInternetConnected() &&
               GameServerClient.IsLoggedIn && TutorialManager.Instance.IsDone();
    }

    /// <summary>
    /// Fetches the opponents of the highest unlocked tier, unless some are still left and force is
    /// off.
    /// </summary>
    public static void GetAllDataForTier(bool force, bool popupOnFailure)
    {
        int tier = RaceManager.Instance.ClampedUnlockedTier;
        if (force || !MultiplayerPlayerData.HasOpponents(tier))
        {
            FetchOpponents(tier, popupOnFailure);
        }
    }

    /// <summary>
    /// Starts the race against the next unused opponent of its tier. Boss and tutorial races keep
    /// their own opponents; with no opponent left this returns false and a new fetch is started
    /// for the next time.
    /// </summary>
    public static bool GoRaceMultiplayer(RaceData raceData)
    {
        IsInMultiplayerRace = false;
        nextUsedOpponent = null;
        if (raceData.Variant == RaceVariant.Boss || raceData.Variant == RaceVariant.Tutorial)
        {
            return false;
        }

        MultiplayerPlayerData opponentData = MultiplayerPlayerData.GetOpponent(raceData.Tier);
        if (opponentData == null)
        {
            FetchOpponents(raceData.Tier, false);
            return false;
        }

        RaceData multiplayerRace = raceData.Clone();
        Opponent opponent = multiplayerRace.opponent;
        VersusReplay.Replay replay = opponentData.replay.replay;
        opponent.carParams = CarParams.FromDescriptor(replay.carDescriptor);
        opponent.rating = replay.rating;
        opponent.name = replay.playerName;
        opponent.MultiPlayerId = opponentData.playerId;
        opponent.UseReplay = true;
        opponent.ReplayInputFrames = replay.inputFrames;
        opponent.RefreshColor();
        opponent.RefreshDecal();

        nextUsedOpponent = opponentData;
        MenuControl.instance.GoRace(multiplayerRace);
        nextUsedOpponent = null;
        return true;
    }

    /// <summary>
    /// While races are offline, tells the player so on the way to the map, until they have closed
    /// the message once this session.
    /// </summary>
    public static void ConnectionStatePopup()
    {
        if (!DeclinedMultiplayer && TutorialManager.Instance.IsDone() &&
            (lostConnectionInThisSession || !Connectivity.IsInternetConnected()))
        {
            PopupManager.CreateNoNetPopup(() => DeclinedMultiplayer = true);
        }
    }

    private static void FetchOpponents(int tier, bool popupOnFailure)
    {
        GameServerClient.GetReplays(tier, MaxOpponentsPerTier, (bool success, List<ReplayEntry> entries) =>
        {
            if (!success)
            {
                if (popupOnFailure)
                {
                    PopupManager.CreateNoNetPopup();
                }
                return;
            }

            List<MultiplayerPlayerData> opponents = new List<MultiplayerPlayerData>();
            foreach (ReplayEntry entry in entries)
            {
                VersusReplay replay = VersusManager.ParseReplay(entry);
                if (replay.replay.inputFrames != null && replay.replay.inputFrames.Length > 0)
                {
                    opponents.Add(new MultiplayerPlayerData { playerId = entry.playerId, tier = tier, replay = replay });
                }
            }
            MultiplayerPlayerData.SetOpponents(tier, opponents);
        });
    }

    private static void NetworkStateChanged(bool connected)
    {
        if (!connected)
        {
            lostConnectionInThisSession = true;
        }
    }
}
