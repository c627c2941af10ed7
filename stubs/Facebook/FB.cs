// Stands in for the Facebook SDK: a local player who logs in at once and stays logged in; no
// friend has the game, so no request ever arrives. Requests sent and app events go to the log.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Facebook
{
    public class FacebookUser
    {
        public string id;
        public string name;
    }

    /// <summary>A request a friend sent to the player; data is what the game put in it.</summary>
    public class AppRequest
    {
        public string id;
        public FacebookUser from;
        public string data;
    }

    public static class FB
    {
        private const string LoggedInPrefsKey = "StandInFacebookLoggedIn";

        private static readonly FacebookUser player = new FacebookUser { id = "local", name = "Player" };
        private static readonly List<AppRequest> received = new List<AppRequest>();

        public static bool IsLoggedIn
        {
            get { return PlayerPrefs.GetInt(LoggedInPrefsKey, 0) == 1; }
        }

        public static void LogIn(Action<bool> callback)
        {
            PlayerPrefs.SetInt(LoggedInPrefsKey, 1);
            PlayerPrefs.Save();
            callback(true);
        }

        /// <summary>Null when not logged in.</summary>
        public static void GetUser(Action<FacebookUser> callback)
        {
            callback(IsLoggedIn ? player : null);
        }

        public static void GetAppRequests(Action<AppRequest[]> callback)
        {
            callback(IsLoggedIn ? received.ToArray() : new AppRequest[0]);
        }

        public static void DeleteAppRequest(string requestId)
        {
            received.RemoveAll(r => r.id == requestId);
        }

        /// <summary>
        /// Sends to the players given, or with none to the friends the player picks (none here);
        /// the callback gets the recipients.
        /// </summary>
        public static void SendAppRequest(string data, string[] to, Action<string[]> callback)
        {
            string[] recipients = IsLoggedIn && to != null ? to : new string[0];
            Debug.Log("[Facebook] request " + data + " to " + string.Join(",", recipients));
            callback(recipients);
        }

        public static void LogAppEvent(string name, Dictionary<string, object> parameters)
        {
            Debug.Log(Describe("[Facebook] event " + name, parameters));
        }

        public static void LogPurchase(float amount, string currency, Dictionary<string, object> parameters)
        {
            Debug.Log(Describe("[Facebook] purchase " + amount + " " + currency, parameters));
        }

        private static string Describe(string head, Dictionary<string, object> parameters)
        {
            var line = new StringBuilder(head);
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> pair in parameters)
                {
                    line.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
                }
            }
            return line.ToString();
        }
    }
}
