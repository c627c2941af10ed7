/*
 * Wraps the Facebook SDK and the Twitter links behind one instance created by Init.
 * RefreshFBUserInfo fetches friends' app requests into a local list. Gifts are counted and used
 * from that list, and the return-favour lists are built from its senders. A request's data string
 * names its type and reward, such as Send.Fuel or AskFor.PowerBoost, and every lookup matches on
 * that string. Replying to requests deletes the answered asks, marks the matching player boxes and
 * pays the daily cash reward once per local day, which is tracked in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using Facebook;
using UnityEngine;

/// <summary>
/// The game's Facebook side (login, user info, gifts of fuel and power boosts between friends, the
/// daily return of favours, app events) and its Twitter follow and tweet rewards.
/// </summary>
public class SocialMedia
{
    /// <summary>
    /// The first half of a request's data string; the member name is written out by string
    /// concatenation, so renaming a member changes the data sent and matched.
    /// </summary>
    public enum RequestType
    {
        Send,
        AskFor
    }

    /// <summary>
    /// The second half of the data string, after the dot.
    /// </summary>
    public enum RewardType
    {
        Fuel,
        PowerBoost
    }

    /// <summary>
    /// Cash paid by CompleteDaily for the first reply of a local day.
    /// </summary>
    private const int DailyCashAmount = 500;
    private const int TwitterFuelReward = 1;
    /// <summary>
    /// Compared strictly in TweetForFuel, so exactly twelve hours since the last paid tweet is not
    /// enough.
    /// </summary>
    private const double HoursBetweenTweets = 12;
    private const string TwitterFollowUrl = "https://twitter.com/intent/follow?screen_name=gamestudio";
    private const string TweetUrl = "https://twitter.com/intent/tweet";

    /// <summary>
    /// DAILY_DAY holds the local date as yyyyMMdd; DAILY_STATE is 1 once that day's reward has been
    /// paid.
    /// </summary>
    private const string DailyStatePrefsKey = "DAILY_STATE";
    private const string DailyDayPrefsKey = "DAILY_DAY";
    private const string TwitterFollowedPrefsKey = "TwitterFollowed";
    private const string LastTweetPrefsKey = "LastTweet";

    /// <summary>
    /// Set only by Init; the static methods and other classes reach the state through it, so Init
    /// must run before them.
    /// </summary>
    public static SocialMedia instance;

    /// <summary>
    /// Starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public static event Action FBLoggedInEvent = () => { };

    /// <summary>
    /// Set once the player has opened the social rewards this session, which clears the main
    /// pane's mark.
    /// </summary>
    public static bool dailyNotifCenterNotifOnce;

    public bool isFbLoggingIn;
    public bool isRefreshingFBUserInfo;
    public bool isFBUserInfoCurrent;
    public string fbName;
    public string fbId;

    /// <summary>
    /// Replaced wholesale by each refresh, and shrunk locally as gifts are used or asks are
    /// answered.
    /// </summary>
    private List<AppRequest> receivedRequests = new List<AppRequest>();
    private bool socialPromoShown;

    /// <summary>
    /// Kept from InitReturnData so that a later reply can find the boxes of the players it went to.
    /// </summary>
    private GameObject returnDataParent;

    public static int SecondsUntilDayEnd
    {
        get { return DateTimeUtils.GetSecondsUntilMidnight(DateTime.Now); }
    }

    public bool IsTwitterFollowed
    {
        // Only FollowOnTwitter sets this flag, as it opens the follow page; the follow itself is
        // never checked.
        get { return PlayerPrefs.GetInt(TwitterFollowedPrefsKey, 0) == 1; }
    }

    public static void Init()
    {
        // Replaces any earlier instance; user info is fetched only when the SDK already reports a
        // login.
        instance = new SocialMedia();
        if (instance.IsFbSessionValid())
        {
            instance.RefreshFBUserInfo();
        }
    }

    public static void LoginToFb(Action loggedIn = null)
    {
        instance.isFbLoggingIn = true;
        // isFbLoggingIn is cleared whatever the outcome, but LoggedIn and the caller's callback
        // run only on success.
        FB.LogIn(success =>
        {
            instance.isFbLoggingIn = false;
            if (success)
            {
                instance.LoggedIn();
                if (loggedIn != null)
                {
                    loggedIn();
                }
            }
        });
    }

    private void LoggedIn()
    {
        // PlayerData keeps the flag, so the premium reward is paid once overall, not once per
        // login.
        if (!PlayerData.ReceivedRewardForFacebook)
        {
            PlayerData.AddCurrency(CurrencyType.Premium, GameData.instance.facebookLoginReward);
            PlayerData.SetReceivedFacebookReward(true);
        }
        RefreshFBUserInfo();
        FBLoggedInEvent();
    }

    public bool IsFbSessionValid()
    {
        return FB.IsLoggedIn;
    }

    /// <summary>
    /// Fetches the player's name and id, then the gift requests friends have sent.
    /// </summary>
    public void RefreshFBUserInfo()
    {
        isRefreshingFBUserInfo = true;
        // The requests are fetched even when no user came back, and isRefreshingFBUserInfo stays
        // true until they arrive.
        FB.GetUser(user =>
        {
            isFBUserInfoCurrent = user != null;
            if (user != null)
            {
                fbName = user.name;
                fbId = user.id;
            }
            FB.GetAppRequests(requests =>
            {
                // Copied into a new list, so later local removals change only this list.
                receivedRequests = new List<AppRequest>(requests);
                isRefreshingFBUserInfo = false;
            });
        });
    }

    /// <summary>
    /// Sends a gift of the reward, or asks friends for one. A new request goes to friends the player
    /// picks; a reply goes to the comma-separated players given, and answers their requests.
    /// </summary>
    public void CreateRequest(RequestType type, RewardType reward, bool isNew = true, string playerIds = null)
    {
        // A null or empty id string becomes null; a string such as "12,34" splits into two ids.
        string[] to = string.IsNullOrEmpty(playerIds) ? null : playerIds.Split(',');
        FB.SendAppRequest(type + "." + reward, to, recipients =>
        {
            // Only replies are followed up; a new request's recipients change nothing here.
            if (!isNew && recipients.Length > 0)
            {
                RepliedTo(recipients);
            }
        });
    }

    private void RepliedTo(string[] recipients)
    {
        // Deletes each ask from every recipient, whatever reward it asked for; gifts those friends
        // sent stay in the list.
        foreach (AppRequest request in receivedRequests.FindAll(r => Array.IndexOf(recipients, r.from.id) >= 0 && IsOfType(r, RequestType.AskFor)))
        {
            DeleteRequest(request);
        }
        if (returnDataParent)
        {
            foreach (ReturnFavorPlayerBox box in returnDataParent.GetComponentsInChildren<ReturnFavorPlayerBox>())
            {
                if (Array.IndexOf(recipients, box.playerId) >= 0)
                {
                    box.RequestSent();
                }
            }
        }
        // Any reply with at least one recipient completes the daily favour.
        CompleteDaily();
    }

    public int GetFuelCountInt()
    {
        return CountGifts(RewardType.Fuel);
    }

    public string GetFuelCount()
    {
        return GetFuelCountInt().ToString();
    }

    public int GetPowerBoostsCountInt()
    {
        return CountGifts(RewardType.PowerBoost);
    }

    public string GetPowerBoostsCount()
    {
        return GetPowerBoostsCountInt().ToString();
    }

    /// <summary>
    /// Takes one fuel gift; with deleteRequest the gift's request is also removed at Facebook.
    /// </summary>
    public void UseFuel(bool deleteRequest)
    {
        UseGift(RewardType.Fuel, deleteRequest);
    }

    public void UsePowerBoost(bool deleteRequest)
    {
        UseGift(RewardType.PowerBoost, deleteRequest);
    }

    private int CountGifts(RewardType reward)
    {
        return receivedRequests.FindAll(r => IsOfType(r, RequestType.Send, reward)).Count;
    }

    private void UseGift(RewardType reward, bool deleteRequest)
    {
        // Takes the first matching gift in list order; when none is left, nothing happens.
        AppRequest gift = receivedRequests.Find(r => IsOfType(r, RequestType.Send, reward));
        if (gift != null)
        {
            receivedRequests.Remove(gift);
            // Without deleteRequest the gift is removed only from the local list.
            if (deleteRequest)
            {
                FB.DeleteAppRequest(gift.id);
            }
        }
    }

    private void DeleteRequest(AppRequest request)
    {
        receivedRequests.Remove(request);
        FB.DeleteAppRequest(request.id);
    }

    /// <summary>
    /// The friends behind the received requests of the type, each once.
    /// </summary>
    private List<FacebookUser> GetFriendsWhoSent(RequestType type)
    {
        var friends = new List<FacebookUser>();
        foreach (AppRequest request in receivedRequests)
        {
            // Deduplicated by sender id: a friend with two fuel gifts and one boost counts once
            // here, while CountGifts counts two fuel.
            if (IsOfType(request, type) && !friends.Exists(f => f.id == request.from.id))
            {
                friends.Add(request.from);
            }
        }
        return friends;
    }

    public int GetDonorsCount()
    {
        return GetFriendsWhoSent(RequestType.Send).Count;
    }

    public int GetRequestersCount()
    {
        return GetFriendsWhoSent(RequestType.AskFor).Count;
    }

    public void InitReturnData(GameObject parent, PlayerBoxRoller roller, bool isAsk = false)
    {
        returnDataParent = parent;
        // Cleared first so that boxes from the other list do not remain; the parent is kept for
        // RepliedTo.
        roller.Clear();
        foreach (FacebookUser friend in GetFriendsWhoSent(isAsk ? RequestType.AskFor : RequestType.Send))
        {
            roller.AddBox(friend.id, friend.name);
        }
    }

    private static bool IsOfType(AppRequest request, RequestType type)
    {
        // Prefix match including the dot, so AskFor matches AskFor.Fuel and AskFor.PowerBoost
        // alike.
        return request.data.StartsWith(type + ".");
    }

    private static bool IsOfType(AppRequest request, RequestType type, RewardType reward)
    {
        // Exact match on the whole data string.
        return request.data == type + "." + reward;
    }

    public bool IsNewNotificationCenterNotif()
    {
        // A received request of either type counts.
        return !dailyNotifCenterNotifOnce && IsFbSessionValid() && receivedRequests.Count > 0;
    }

    public int GetDailyCashAmount()
    {
        return DailyCashAmount;
    }

    /// <summary>
    /// On a new day the return of favours can be rewarded again.
    /// </summary>
    public void InitDaily()
    {
        // Local date, so the day turns at local midnight, the same point SecondsUntilDayEnd counts
        // to.
        string today = DateTime.Now.ToString("yyyyMMdd");
        if (PlayerPrefs.GetString(DailyDayPrefsKey) != today)
        {
            PlayerPrefs.SetString(DailyDayPrefsKey, today);
            PlayerPrefs.SetInt(DailyStatePrefsKey, 0);
            PlayerPrefs.Save();
            // The pane may not exist; the stored state is reset regardless.
            if (SocialRewardsPane.instance)
            {
                SocialRewardsPane.instance.DailyReactivate();
            }
        }
    }

    private void CompleteDaily()
    {
        // Rolls the day over first, so a reply after midnight pays again instead of finding the
        // previous day's 1.
        InitDaily();
        if (PlayerPrefs.GetInt(DailyStatePrefsKey, 0) != 1)
        {
            PlayerPrefs.SetInt(DailyStatePrefsKey, 1);
            PlayerPrefs.Save();
            PlayerData.AddCurrency(CurrencyType.Cash, DailyCashAmount);
            if (SocialRewardsPane.instance)
            {
                SocialRewardsPane.instance.DailyCompleted();
            }
        }
    }

    /// <summary>
    /// The social promotion shows once a session while the player is not both logged in to Facebook
    /// and following on Twitter.
    /// </summary>
    public bool GetSocialPromoStatus()
    {
        if (socialPromoShown || (IsFbSessionValid() && IsTwitterFollowed))
        {
            return false;
        }
        // Returning true records the showing, so a caller that only wants to check still uses up
        // this instance's one showing.
        socialPromoShown = true;
        return true;
    }

    public void FollowOnTwitter()
    {
        Application.OpenURL(TwitterFollowUrl);
        // Repeated calls open the page each time but pay the fuel only once.
        if (!IsTwitterFollowed)
        {
            PlayerPrefs.SetInt(TwitterFollowedPrefsKey, 1);
            PlayerPrefs.Save();
            PlayerData.AddFuel(TwitterFuelReward);
        }
    }

    /// <summary>
    /// A tweet gives fuel at most once every twelve hours.
    /// </summary>
    public void TweetForFuel()
    {
        Application.OpenURL(TweetUrl);
        // For example, with the last paid tweet 11.5 hours ago the page opens, but no fuel is paid
        // and the stored time stays, so the wait is not reset.
        if (GetHoursSinceLastTweet() > HoursBetweenTweets)
        {
            // Stored as a string of ticks because PlayerPrefs has no long type.
            PlayerPrefs.SetString(LastTweetPrefsKey, DateTime.Now.Ticks.ToString());
            PlayerPrefs.Save();
            PlayerData.AddFuel(TwitterFuelReward);
        }
    }

    public double GetHoursSinceLastTweet()
    {
        long ticks;
        if (!long.TryParse(PlayerPrefs.GetString(LastTweetPrefsKey), out ticks))
        {
            // A missing or unreadable time counts as no tweet yet, so the first tweet always pays.
            return double.MaxValue;
        }
        return (DateTime.Now - new DateTime(ticks)).TotalHours;
    }

    public void ReportEvent(string eventName, Dictionary<string, object> parameters)
    {
        FB.LogAppEvent(eventName, parameters);
    }

    public void ReportPurchaseEvent(float amount, string currency, Dictionary<string, object> parameters)
    {
        FB.LogPurchase(amount, currency, parameters);
    }

}
