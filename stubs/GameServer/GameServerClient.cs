// Stands in for the game's online server (player accounts, versus replays, versus point statistics
// with all-time and weekly leaderboards, title data such as feature switches, profile pictures): a
// plain store kept in memory on this machine. Nothing reaches the network; every answer comes back
// at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameServer
{
    public enum LeaderboardPeriod
    {
        AllTime,
        ThisWeek,
        LastWeek
    }

    public class ReplayEntry
    {
        public string replayId;
        public string playerId;
        public string facebookId;
        public string data;
    }

    public class LeaderboardEntry
    {
        public int position;
        public string playerId;
        public string displayName;
        public string facebookId;
        public int value;
    }

    public static class GameServerClient
    {
        private class Account
        {
            public string playerId;
            public string displayName;
            public string facebookId;
        }

        private static readonly Dictionary<string, Account> accountsByCustomId = new Dictionary<string, Account>();
        private static readonly Dictionary<string, Account> accountsById = new Dictionary<string, Account>();
        private static readonly Dictionary<int, Dictionary<string, ReplayEntry>> replaysByTier = new Dictionary<int, Dictionary<string, ReplayEntry>>();
        // statistic name -> period key ("all" or a week number) -> player id -> value
        private static readonly Dictionary<string, Dictionary<string, Dictionary<string, int>>> statistics =
            new Dictionary<string, Dictionary<string, Dictionary<string, int>>>();
        // The title's switches as set on the server: the versus mode is on, the Christmas theme unset (off).
        private static readonly Dictionary<string, string> titleData = new Dictionary<string, string> { { "versus_enabled", "true" } };
        private static readonly System.Random random = new System.Random();

        public static string LoggedInPlayerId { get; private set; }

        public static bool IsLoggedIn
        {
            get { return LoggedInPlayerId != null; }
        }

        /// <summary>
        /// Finds the account of the custom id or creates one, and updates its display name and
        /// Facebook id.
        /// </summary>
        public static void LoginWithCustomId(string customId, string displayName, string facebookId, Action<bool> done)
        {
            if (string.IsNullOrEmpty(customId))
            {
                done(false);
                return;
            }

            Account account;
            if (!accountsByCustomId.TryGetValue(customId, out account))
            {
                account = new Account { playerId = Guid.NewGuid().ToString("N") };
                accountsByCustomId[customId] = account;
                accountsById[account.playerId] = account;
            }
            account.displayName = displayName;
            account.facebookId = facebookId;
            LoggedInPlayerId = account.playerId;
            done(true);
        }

        /// <summary>
        /// Keeps the player's latest replay for the tier, replacing an earlier one.
        /// </summary>
        public static void UploadReplay(int tier, string data, Action<bool> done)
        {
            if (!IsLoggedIn)
            {
                done(false);
                return;
            }

            Dictionary<string, ReplayEntry> replays;
            if (!replaysByTier.TryGetValue(tier, out replays))
            {
                replays = new Dictionary<string, ReplayEntry>();
                replaysByTier[tier] = replays;
            }
            replays[LoggedInPlayerId] = new ReplayEntry
            {
                replayId = Guid.NewGuid().ToString("N"),
                playerId = LoggedInPlayerId,
                data = data
            };
            done(true);
        }

        /// <summary>
        /// Up to maxCount replays of other players for the tier, in random order.
        /// </summary>
        public static void GetReplays(int tier, int maxCount, Action<bool, List<ReplayEntry>> done)
        {
            if (!IsLoggedIn)
            {
                done(false, null);
                return;
            }

            List<ReplayEntry> found = new List<ReplayEntry>();
            Dictionary<string, ReplayEntry> replays;
            if (replaysByTier.TryGetValue(tier, out replays))
            {
                foreach (ReplayEntry replay in replays.Values)
                {
                    if (replay.playerId != LoggedInPlayerId)
                    {
                        found.Add(new ReplayEntry
                        {
                            replayId = replay.replayId,
                            playerId = replay.playerId,
                            facebookId = accountsById[replay.playerId].facebookId,
                            data = replay.data
                        });
                    }
                }
            }
            for (int i = found.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                ReplayEntry swap = found[i];
                found[i] = found[j];
                found[j] = swap;
            }
            if (found.Count > maxCount)
            {
                found.RemoveRange(maxCount, found.Count - maxCount);
            }
            done(true, found);
        }

        /// <summary>
        /// Adds to the player's all-time sum and to the sum of the current week (weeks start on
        /// Monday, UTC).
        /// </summary>
        public static void AddToStatistic(string name, int delta, Action<bool> done)
        {
            if (!IsLoggedIn)
            {
                done(false);
                return;
            }

            AddToPeriod(name, "all", delta);
            AddToPeriod(name, GetWeekKey(0), delta);
            done(true);
        }

        public static void GetLeaderboard(string name, LeaderboardPeriod period, int maxCount, Action<bool, List<LeaderboardEntry>> done)
        {
            string periodKey = period == LeaderboardPeriod.AllTime ? "all" : GetWeekKey(period == LeaderboardPeriod.ThisWeek ? 0 : -1);
            List<LeaderboardEntry> entries = new List<LeaderboardEntry>();

            Dictionary<string, Dictionary<string, int>> periods;
            Dictionary<string, int> values;
            if (statistics.TryGetValue(name, out periods) && periods.TryGetValue(periodKey, out values))
            {
                foreach (KeyValuePair<string, int> pair in values)
                {
                    Account account = accountsById[pair.Key];
                    entries.Add(new LeaderboardEntry { playerId = pair.Key, displayName = account.displayName, facebookId = account.facebookId, value = pair.Value });
                }
            }
            entries.Sort((a, b) => b.value.CompareTo(a.value));
            if (entries.Count > maxCount)
            {
                entries.RemoveRange(maxCount, entries.Count - maxCount);
            }
            for (int i = 0; i < entries.Count; i++)
            {
                entries[i].position = i;
            }
            done(true, entries);
        }

        /// <summary>
        /// A key that was never set answers null.
        /// </summary>
        public static void GetTitleData(string key, Action<bool, string> done)
        {
            string value;
            titleData.TryGetValue(key, out value);
            done(true, value);
        }

        /// <summary>
        /// No profile pictures are kept on this machine, so none is found.
        /// </summary>
        public static void GetAvatar(string facebookId, Action<bool, Texture2D> done)
        {
            done(false, null);
        }

        private static void AddToPeriod(string name, string periodKey, int delta)
        {
            Dictionary<string, Dictionary<string, int>> periods;
            if (!statistics.TryGetValue(name, out periods))
            {
                periods = new Dictionary<string, Dictionary<string, int>>();
                statistics[name] = periods;
            }
            Dictionary<string, int> values;
            if (!periods.TryGetValue(periodKey, out values))
            {
                values = new Dictionary<string, int>();
                periods[periodKey] = values;
            }
            int value;
            values.TryGetValue(LoggedInPlayerId, out value);
            values[LoggedInPlayerId] = value + delta;
        }

        private static string GetWeekKey(int weeksFromNow)
        {
            // 1 Jan 0001 was a Monday, so whole weeks since then start on Mondays.
            return (DateTime.UtcNow.Ticks / TimeSpan.TicksPerDay / 7 + weeksFromNow).ToString();
        }
    }
}
