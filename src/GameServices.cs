/*
 * Wraps Unity's Social API for sign-in, achievement and score reporting, and paged leaderboard
 * reads. A signed-out flag stored in PlayerPrefs overrides Social's own sign-in state. After
 * LogOut, every report and read treats the player as signed out, and the silent sign-in in Init is
 * skipped. Each sign-in result goes through AuthenticationFinished, which raises one of the two
 * events. A page read loads the whole board, and CreatePage cuts out the slice and builds tokens
 * holding the bounds of the neighbouring pages.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// The platform's game services over Unity's Social API: sign-in, achievements and leaderboards,
/// read a page at a time.
/// </summary>
public static class GameServices
{
    /// <summary>
    /// A centred page starts PageSize / 2, so 12 places, above the player.
    /// </summary>
    private const int PageSize = 25;
    private const string SignedOutPrefsKey = "GameServicesSignedOut";

    /// <summary>
    /// Both events start with an empty handler, so they can be raised without a null check.
    /// </summary>
    public static event Action PlayerAuthdEvent = () => { };
    public static event Action PlayerAuthFailedEvent = () => { };

    /// <summary>
    /// Set once the first sign-in attempt has finished, whether or not it succeeded.
    /// </summary>
    public static bool arePrefsReady;

    /// <summary>
    /// Mirrors the PlayerPrefs key. Init reads it, so Init has to run before the other methods can
    /// see a stored logout.
    /// </summary>
    private static bool signedOut;

    public static void Init()
    {
        signedOut = PlayerPrefs.GetInt(SignedOutPrefsKey, 0) == 1;
        AuthenticatePlayer(true);
    }

    public static bool IsPlayerAuthenticated()
    {
        // Social can still report the user as authenticated after LogOut. The flag decides.
        return !signedOut && Social.localUser.authenticated;
    }

    /// <summary>
    /// A silent attempt does not sign in again a player who logged out.
    /// </summary>
    public static void AuthenticatePlayer(bool silent)
    {
        if (silent && signedOut)
        {
            // Reports failure at once without contacting the platform, so PlayerAuthFailedEvent
            // fires inside this call.
            AuthenticationFinished(false);
        }
        else
        {
            Social.localUser.Authenticate(AuthenticationFinished);
        }
    }

    private static void AuthenticationFinished(bool success)
    {
        arePrefsReady = true;
        if (success)
        {
            // A successful sign-in clears the flag, so an explicit sign-in undoes LogOut.
            SetSignedOut(false);
            PlayerAuthdEvent();
        }
        else
        {
            PlayerAuthFailedEvent();
        }
    }

    public static void LogOut()
    {
        // Only the flag is set and saved. The Social session itself is not ended.
        SetSignedOut(true);
    }

    private static void SetSignedOut(bool value)
    {
        signedOut = value;
        PlayerPrefs.SetInt(SignedOutPrefsKey, value ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static string GetPlayerName()
    {
        return IsPlayerAuthenticated() ? Social.localUser.userName : null;
    }

    public static string GetAchieveBundleId(string achievId)
    {
        string bundleId;
        // A non-numeric id makes int.Parse throw. An id with no entry returns null, which
        // ReportAchiev skips.
        GameServicesIds.achievIDMap.TryGetValue((AchievID)int.Parse(achievId), out bundleId);
        return bundleId;
    }

    public static void ReportAchiev(string bundleId)
    {
        if (IsPlayerAuthenticated() && !string.IsNullOrEmpty(bundleId))
        {
            // A progress of 100.0 reports the achievement as complete.
            Social.ReportProgress(bundleId, 100.0, null);
        }
    }

    public static void ShowAchievements()
    {
        if (IsPlayerAuthenticated())
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            // When the player is not signed in, the call starts a non-silent sign-in and does not
            // show the UI.
            AuthenticatePlayer(false);
        }
    }

    public static void ShowLeaderboards()
    {
        if (IsPlayerAuthenticated())
        {
            Social.ShowLeaderboardUI();
        }
        else
        {
            AuthenticatePlayer(false);
        }
    }

    public static void TryReportCollectedCars(int count)
    {
        TryReportScore(LeaderboardID.CollectedCars, count);
    }

    public static void TryReportTotalCash(long totalCash)
    {
        TryReportScore(LeaderboardID.TotalCashEarned, totalCash);
    }

    public static void TryReportPerfectShiftsAndPerfectStarts(int perfectShifts, int perfectStarts)
    {
        TryReportScore(LeaderboardID.AllPerfectShifts, perfectShifts);
        TryReportScore(LeaderboardID.AllPerfectStarts, perfectStarts);
    }

    /// <summary>
    /// Times are in milliseconds; the total distance goes in hundredths of a mile.
    /// </summary>
    public static void TryReportTimeAndDistance(int time, int tier, string carId, RaceDistance distance, float totalDistance, bool overallBest)
    {
        // The board name is built from text. Tier 2 with a half mile looks for
        // Tier_2_BestTimeHalfMile, and if the enum has no such member, the tier board is skipped.
        // Any distance other than Half counts as a quarter mile.
        string mile = distance == RaceDistance.Half ? "HalfMile" : "QuarterMile";
        LeaderboardID tierBoard;
        if (Enum.TryParse("Tier_" + tier + "_BestTime" + mile, out tierBoard))
        {
            // The tier's best, so a slower race does not replace it on the board.
            BestTimePair best = ProfileData.tierBestTimes[tier - 1];
            TryReportScore(tierBoard, distance == RaceDistance.Half ? best.BestHalfTime : best.BestQuarterTime);
        }
        if (overallBest)
        {
            TryReportScore(distance == RaceDistance.Half ? LeaderboardID.PersonalBestTimeHalfMile : LeaderboardID.PersonalBestTimeQuarterMile, time);
        }
        // A total of 3.2 miles is reported as 320.
        TryReportScore(LeaderboardID.TotalDistance, (long)Math.Round(totalDistance * 100));
    }

    private static void TryReportScore(LeaderboardID leaderboard, long score)
    {
        if (IsPlayerAuthenticated())
        {
            // A board with no entry in leaderboardIDMap makes the indexer throw.
            Social.ReportScore(score, GameServicesIds.leaderboardIDMap[leaderboard], null);
        }
    }

    public static void GetTopScores(string leaderboardId, Action<LeaderboardScoreData> callback)
    {
        Social.LoadScores(leaderboardId, scores => callback(CreatePage(leaderboardId, scores, 0, PageSize)));
    }

    /// <summary>
    /// The page around the player's own score, or the top page when the player has none.
    /// </summary>
    public static void GetCenteredScores(string leaderboardId, Action<LeaderboardScoreData> callback)
    {
        Social.LoadScores(leaderboardId, scores =>
        {
            // FindIndex returns -1 when the player is absent, which gives -13, raised to 0, so the
            // top page. If the player is at index 40, the page covers 28 to 53.
            int from = Math.Max(0, Array.FindIndex(scores, s => s.userID == Social.localUser.id) - PageSize / 2);
            callback(CreatePage(leaderboardId, scores, from, from + PageSize));
        });
    }

    public static void GetMoreScores(ScorePageToken token, Action<LeaderboardScoreData> callback)
    {
        // The cast holds only for tokens made by CreatePage.
        var page = (PageToken)token;
        Social.LoadScores(page.LeaderboardId, scores => callback(CreatePage(page.LeaderboardId, scores, page.from, page.to)));
    }

    public static void GetUserData(string[] userIds, Action<IUserProfile[]> callback)
    {
        Social.LoadUsers(userIds, callback);
    }

    private static LeaderboardScoreData CreatePage(string leaderboardId, IScore[] scores, int from, int to)
    {
        // Both bounds are clamped to the board. With 30 scores and a page of 25 to 50, the page
        // holds five scores and has no next token.
        from = Math.Min(from, scores.Length);
        to = Math.Min(to, scores.Length);

        var data = new LeaderboardScoreData(leaderboardId);
        data.Id = leaderboardId;
        data.Valid = IsPlayerAuthenticated();
        data.Status = data.Valid ? "Success" : "NotAuthorized";
        data.Scores = new IScore[to - from];
        Array.Copy(scores, from, data.Scores, 0, to - from);
        // PlayerScore is null when the player is not on the board.
        data.PlayerScore = Array.Find(scores, s => s.userID == Social.localUser.id);
        // A page at either end of the board has no token past that end.
        data.PrevPageToken = from > 0 ? new PageToken(leaderboardId, Math.Max(0, from - PageSize), from) : null;
        // The next token may point past the end. The next CreatePage call clamps it.
        data.NextPageToken = to < scores.Length ? new PageToken(leaderboardId, to, to + PageSize) : null;
        return data;
    }

    private class PageToken : ScorePageToken
    {
        /// <summary>
        /// A half-open range of score indexes, from inclusive to exclusive.
        /// </summary>
        public readonly int from;
        public readonly int to;

        public PageToken(string leaderboardId, int from, int to)
        {
            LeaderboardId = leaderboardId;
            this.from = from;
            this.to = to;
        }
    }
}
