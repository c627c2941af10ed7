using System;
using System.Collections.Generic;
using GameServer;
using MIVEFEN.LitJson;

/// <summary>
/// The versus mode: a car chosen for each tier, opponents' replays found on the game server (or
/// made up when there are none), bets, versus points kept as server statistics with their
/// leaderboards, and a daily streak of wins with a reward for each step.
/// </summary>
public class VersusManager : MonoSingleton<VersusManager>
{
    private const string PrefsKey = "versus";
    private const int ReplaysPerSearch = 5;
    private const int DummyReplayCount = 5;

    private class TierState
    {
        public int tier;
        public string carId;
        public int streakStep;
        /// <summary>
        /// The streak reward reached last and not yet shown, or -1.
        /// </summary>
        public int pendingStreak = -1;
        public List<int> claimedRewards = new List<int>();
    }

    private class SaveContainer
    {
        /// <summary>
        /// The day the streaks were made on; they start over on another day.
        /// </summary>
        public string streakDay;
        public List<TierState> tiers = new List<TierState>();
    }

    public bool modeEnabled;
    public bool previousWeekLeaderboardEnabled = true;

    public VersusAvatarKeeper avatarKeeper = new VersusAvatarKeeper();

    public bool searchingForReplays;
    public List<VersusReplay> foundReplays = new List<VersusReplay>();

    private HashSet<string> usedReplayIds = new HashSet<string>();
    private int searchId;

    private SaveContainer save = new SaveContainer();

    public IEnumerable<VersusReplay> disabledReplays
    {
        get { return foundReplays.FindAll(r => usedReplayIds.Contains(r.id)); }
    }

    public int DailyStreakRemainingSeconds
    {
        get { return DateTimeUtils.GetSecondsUntilMidnight(DateTime.Now); }
    }

    protected override void Init()
    {
        Load();
    }

    public void Load()
    {
        save = Helper.LoadJson<SaveContainer>(PrefsKey);
    }

    private void Save()
    {
        SaveManager.Instance.SetString(PrefsKey, JsonMapper.ToJson(save));
    }

    private TierState GetState(int tier)
    {
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        if (save.streakDay != today)
        {
            save.streakDay = today;
            foreach (TierState state in save.tiers)
            {
                state.streakStep = 0;
                state.pendingStreak = -1;
                state.claimedRewards.Clear();
            }
        }

        TierState tierState = save.tiers.Find(s => s.tier == tier);
        if (tierState == null)
        {
            tierState = new TierState { tier = tier };
            save.tiers.Add(tierState);
        }
        return tierState;
    }

    public bool HasCarForTier(int tier)
    {
        return CarManager.Instance.GetPlayerCar(GetCarId(tier)) != null;
    }

    public string GetCarId(int tier)
    {
        return GetState(tier).carId;
    }

    public void SetCarId(int tier, string carId)
    {
        GetState(tier).carId = carId;
        Save();
    }

    public CarParams GetCarParams(int tier)
    {
        return CarManager.Instance.GetPlayerCar(GetCarId(tier)).GetParams();
    }

    public bool HasReplays()
    {
        return foundReplays.Count > 0;
    }

    /// <summary>
    /// Other players' replays for the tier; made-up ones stand in when the server has none or
    /// cannot be reached.
    /// </summary>
    public void SearchForReplays(int tier, Action done)
    {
        int search = ++searchId;
        searchingForReplays = true;
        MultiplayerController.LogIn();
        GameServerClient.GetReplays(tier, ReplaysPerSearch, (bool success, List<ReplayEntry> entries) =>
        {
            // Answers to a stopped or older search are dropped.
            if (search != searchId)
            {
                return;
            }

            searchingForReplays = false;
            foundReplays.Clear();
            if (success)
            {
                foundReplays.AddRange(entries.ConvertAll(ParseReplay));
            }

            if (foundReplays.Count == 0)
            {
                GetDummyReplays(tier, done);
            }
            else
            {
                done();
            }
        });
    }

    /// <summary>
    /// Made-up opponents: cars of the tier under random names, rated close to the player's versus
    /// car. They have no input frames, so the race drives them by their rating.
    /// </summary>
    public void GetDummyReplays(int tier, Action done)
    {
        searchId++;
        searchingForReplays = false;
        foundReplays.Clear();

        CarData[] cars = CarManager.Instance.GetCarsByTier(tier.ToString(), false);
        bool hasCar = HasCarForTier(tier);
        for (int i = 0; i < DummyReplayCount && cars.Length > 0; i++)
        {
            CarData car = cars.GetRandom();
            CarParams carParams = new CarParams { id = car.id, colorId = car.colorIds.GetRandom(), decalId = car.decals.GetRandom().decalId };
            int rating = hasCar ? GetCarParams(tier).Rating * UnityEngine.Random.Range(90, 111) / 100 : car.ratingBase;
            foundReplays.Add(new VersusReplay
            {
                id = Guid.NewGuid().ToString("N"),
                replay = new VersusReplay.Replay
                {
                    playerName = GameData.instance.opponentNames.GetRandom(),
                    rating = rating,
                    carDescriptor = carParams.GetDescriptor()
                }
            });
        }

        done();
    }

    public void StopSearchingForReplays()
    {
        searchId++;
        searchingForReplays = false;
    }

    public void ClearReplays()
    {
        foundReplays.Clear();
    }

    /// <summary>
    /// A used replay stays listed but can't be raced again, also when a later search finds it.
    /// </summary>
    public void MarkReplayUsed(VersusReplay replay)
    {
        usedReplayIds.Add(replay.id);
    }

    /// <summary>
    /// Puts the player's race on the server as the replay others of the car's tier race against.
    /// </summary>
    public void SaveLocalPlayerReplay(VersusReplay.Replay replay)
    {
        if (!MultiplayerController.LogIn())
        {
            return;
        }

        if (string.IsNullOrEmpty(replay.playerName))
        {
            replay.playerName = PlayerData.Name;
        }
        int tier = CarManager.Instance.GetCar(replay.carDescriptor.id).tier;
        GameServerClient.UploadReplay(tier, JsonMapper.ToJson(replay), (bool success) => { });
    }

    public static VersusReplay ParseReplay(ReplayEntry entry)
    {
        return new VersusReplay
        {
            id = entry.replayId,
            facebookId = entry.facebookId,
            replay = JsonMapper.ToObject<VersusReplay.Replay>(entry.data)
        };
    }

    public VersusBetData GetBetData(int tier)
    {
        return Array.Find(GameData.instance.versusBetData, d => d.tier == tier);
    }

    /// <summary>
    /// A win pays the bet back twice, a loss pays nothing (the bet is spent when the race starts).
    /// </summary>
    public VersusRaceData GenerateRaceData(int tier, VersusReplay replay, int bet)
    {
        VersusRaceData raceData = new VersusRaceData();
        raceData.Tier = tier;
        raceData.betValue = bet;
        raceData.distance = RaceDistance.Quarter;
        raceData.winReward = new Reward { VersusCurrency = bet * 2 };
        raceData.loseReward = new Reward();

        Opponent opponent = raceData.opponent;
        opponent.carParams = CarParams.FromDescriptor(replay.replay.carDescriptor);
        opponent.rating = replay.replay.rating;
        opponent.name = replay.replay.playerName;
        opponent.UseReplay = replay.replay.inputFrames != null && replay.replay.inputFrames.Length > 0;
        opponent.ReplayInputFrames = replay.replay.inputFrames;
        opponent.RefreshColor();
        opponent.RefreshDecal();
        return raceData;
    }

    /// <summary>
    /// Each win of the day moves the tier's streak one step on, up to its last reward.
    /// </summary>
    public void RaceFinished(VersusRaceData raceData, bool won)
    {
        TierState state = GetState(raceData.Tier);
        if (won && state.streakStep < GetStreakMax(raceData.Tier))
        {
            state.pendingStreak = state.streakStep;
            state.streakStep++;
            Save();
        }
    }

    public void ChangeVersusPoints(int tier, int delta)
    {
        if (MultiplayerController.LogIn())
        {
            GameServerClient.AddToStatistic(GetStatisticName(tier), delta, (bool success) => { });
        }
    }

    public VersusLeaderboardData GetLeaderboardData(int tier)
    {
        return Array.Find(GameData.instance.versusLeaderboardData, d => d.tier == tier);
    }

    public void GetGlobalLeaderboardPlayers(int tier, Action<bool, List<VersusLeaderboardPlayer>> done)
    {
        GetLeaderboardPlayers(tier, LeaderboardPeriod.AllTime, done);
    }

    public void GetResettableLeaderboardPlayers(int tier, bool currentWeek, Action<bool, List<VersusLeaderboardPlayer>> done)
    {
        GetLeaderboardPlayers(tier, currentWeek ? LeaderboardPeriod.ThisWeek : LeaderboardPeriod.LastWeek, done);
    }

    private void GetLeaderboardPlayers(int tier, LeaderboardPeriod period, Action<bool, List<VersusLeaderboardPlayer>> done)
    {
        VersusLeaderboardData data = GetLeaderboardData(tier);
        int maxPlayers = data != null ? data.maxPlayers : new VersusLeaderboardData().maxPlayers;
        GameServerClient.GetLeaderboard(GetStatisticName(tier), period, maxPlayers, (bool success, List<LeaderboardEntry> entries) =>
        {
            if (!success)
            {
                done(false, null);
                return;
            }

            done(true, entries.ConvertAll(e => new VersusLeaderboardPlayer
            {
                pos = e.position,
                name = e.displayName ?? string.Empty,
                points = e.value,
                facebookId = e.facebookId,
                isLocal = e.playerId == GameServerClient.LoggedInPlayerId
            }));
        });
    }

    private static string GetStatisticName(int tier)
    {
        return "versus_points_" + tier;
    }

    public int GetStreakStep(int tier)
    {
        return GetState(tier).streakStep;
    }

    public int GetStreakMax(int tier)
    {
        VersusStreakData data = GetStreakData(tier);
        return data != null ? data.rewards.Length : 0;
    }

    public VersusStreakData GetStreakData(int tier)
    {
        return Array.Find(GameData.instance.versusStreakData, d => d.tier == tier);
    }

    public bool HasPendingStreak(int tier)
    {
        return GetState(tier).pendingStreak >= 0;
    }

    public int GetPendingStreak(int tier)
    {
        return GetState(tier).pendingStreak;
    }

    public void MarkPendingStreakAsShown(int tier)
    {
        GetState(tier).pendingStreak = -1;
        Save();
    }

    /// <summary>
    /// The reached steps of today's streak whose rewards are not claimed yet.
    /// </summary>
    public List<int> GetRewardsToClaim(int tier)
    {
        TierState state = GetState(tier);
        List<int> rewards = new List<int>();
        for (int step = 0; step < state.streakStep; step++)
        {
            if (!state.claimedRewards.Contains(step))
            {
                rewards.Add(step);
            }
        }
        return rewards;
    }

    public void MarkRewardClaimed(int tier, int step)
    {
        GetState(tier).claimedRewards.Add(step);
        Save();
    }
}
