// Stands in for Unity's social platform service (UnityEngine.Social, Game Center / Google Play
// Games): a local player who signs in at once; scores and achievements are kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static readonly LocalUser player = new LocalUser();
        private static readonly Dictionary<string, long> scores = new Dictionary<string, long>();
        private static readonly Dictionary<string, double> achievements = new Dictionary<string, double>();

        public static ILocalUser localUser
        {
            get { return player; }
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = player.authenticated;
            if (ok)
            {
                scores[board] = score;
                Debug.Log("[Social] score " + score + " on " + board);
            }
            callback?.Invoke(ok);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = player.authenticated;
            if (ok)
            {
                double known;
                achievements.TryGetValue(achievementID, out known);
                achievements[achievementID] = Math.Max(known, progress);
                Debug.Log("[Social] achievement " + achievementID + " at " + progress);
            }
            callback?.Invoke(ok);
        }

        /// <summary>The only player here is the local one, so a board holds at most one score.</summary>
        public static void LoadScores(string leaderboardID, Action<IScore[]> callback)
        {
            long value;
            if (player.authenticated && scores.TryGetValue(leaderboardID, out value))
            {
                callback(new IScore[] { new Score(player.id, 1, value) });
            }
            else
            {
                callback(new IScore[0]);
            }
        }

        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            var found = new List<IUserProfile>();
            foreach (string userID in userIDs)
            {
                if (player.authenticated && userID == player.id)
                {
                    found.Add(player);
                }
            }
            callback(found.ToArray());
        }

        public static void ShowAchievementsUI()
        {
            // Only logs each kept achievement; Unity's call opens the platform's achievements
            // screen.
            foreach (KeyValuePair<string, double> achievement in achievements)
            {
                Debug.Log("[Social] achievement " + achievement.Key + ": " + achievement.Value + "%");
            }
        }

        public static void ShowLeaderboardUI()
        {
            // Only logs each kept score; Unity's call opens the platform's leaderboard screen.
            foreach (KeyValuePair<string, long> score in scores)
            {
                Debug.Log("[Social] " + score.Key + ": " + player.userName + " " + score.Value);
            }
        }

        private class LocalUser : ILocalUser
        {
            public string userName { get { return "Player"; } }
            public string id { get { return "local"; } }
            public bool isFriend { get { return false; } }
            public UserState state { get { return authenticated ? UserState.Online : UserState.Offline; } }
            public Texture2D image { get { return null; } }
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                // Sign-in always succeeds at once without asking the player or a platform; a real
                // platform's sign-in can fail or wait for the player.
                authenticated = true;
                callback?.Invoke(true);
            }
        }

        private class Score : IScore
        {
            public Score(string userID, int rank, long value)
            {
                this.userID = userID;
                this.rank = rank;
                this.value = value;
            }

            public string userID { get; private set; }
            public int rank { get; private set; }
            public long value { get; private set; }
        }
    }
}
