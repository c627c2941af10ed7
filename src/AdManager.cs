/*
 * Pages through a leaderboard and attaches player profiles to the scores it collects, then drops
 * any score whose player can't be found. GetScores sends the first request. The caller must then
 * call Tick every frame to send the follow-up page requests, spaced 0.1 s apart, or 10 s after an
 * invalid response. Each reply goes to ScoresReceived, which adds to rawScores and decides whether
 * another page is needed. The final page starts a user-data lookup, after which IsCompleted
 * becomes true and scores holds the result. While a request is pending, waitingForScores stops
 * Tick from sending a second one.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Decides when interstitials may show, from total fuel used and premium status, and shows them and
/// rewarded videos through the ad service.
/// </summary>
public class AdManager : MonoSingleton<AdManager>
{
    /// <summary>
    /// Both events start with an empty handler so the Invoke calls below work when nothing has
    /// subscribed.
    /// </summary>
    public static event Action RewardedVideoReceivedRewardEvent = () => { };
    public static event Action InterstitialDismissedEvent = () => { };

    private const string FuelTriggerName = "fuel_used";
    private const string ExitCounterTriggerName = "game_exit";

    public const string ExitShowTriggerName = "game_exit";

    /// <summary>
    /// Gameplays since the last in-game interstitial. CameBackFromGame increments it, and it resets
    /// to 0 only when an in-game interstitial is actually shown.
    /// </summary>
    private int currGameplayCounter;

    private DateTime initTime;

    private string interstitialPlacementId = "video";
    private string rewardedPlacementId = "rewardedVideo";
    private string gameId = "YOUR_GAME_ID";

    /// <summary>
    /// These three defaults are overwritten by ConfigSystem as soon as Init runs.
    /// </summary>
    private bool entryEnabled = true;
    private bool ingameEnabled = true;
    private int gameplaysPerInterstitial = 3;

    #region Monobehaviour Messages

    protected override void Init()
    {
        // The fuel amount is ignored; each use just re-evaluates the tiers from the profile's
        // running total.
        PlayerData.FuelUsedEvent += FuelUsed;

        initTime = DateTime.Now;
        Advertisement.Initialize(gameId);

        ConfigSystem();
    }

    #endregion

    public bool IsInitFinished()
    {
        return Advertisement.isInitialized;
    }

    private void FuelUsed(int amount)
    {
        ConfigSystem();
    }

    public void CameBackFromGame()
    {
        ++currGameplayCounter;
    }
    public bool AdsEnabled => !PlayerData.IsPremium();

    public bool ShowInGameInterstitial(string placement)
    {
        // The readiness check comes last, so the ad service is queried only once the counter
        // qualifies. Example: with 3 per interstitial, the third return makes the counter 3; if no
        // ad is ready, the counter keeps growing and each later return retries.
        if (ingameEnabled && currGameplayCounter >= gameplaysPerInterstitial && IsInterstitialReady())
        { 
            currGameplayCounter = 0;
            ShowInterstitial();
            return true;
        }
        return false;
    }

    public bool CanShowEntryInterstitial()
    {
        return AdsEnabled && entryEnabled;
    }

    public bool IsEntryReady()
    {
        return IsInterstitialReady();
    }
    /// <summary>
    /// This checks only entryEnabled and readiness; the AdsEnabled check lives in
    /// CanShowEntryInterstitial.
    /// </summary>
    public bool TryShowEntry()
    {
        if (entryEnabled && IsEntryReady())
        {
            ShowInterstitial();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The callback ignores the result, so the dismissed event fires whether the ad finished, was
    /// skipped or failed.
    /// </summary>
    private void ShowInterstitial()
    {
        // Fires InterstitialDismissedEvent half a second of real time after the ad closes, which
        // still runs while Time.timeScale is 0.
        Advertisement.Show(interstitialPlacementId, result => StartCoroutine(InterstitialClosedCoro()));
    }

    private bool IsInterstitialReady()
    {
        return Advertisement.IsReady(interstitialPlacementId);
    }

    private IEnumerator InterstitialClosedCoro()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        InterstitialDismissedEvent.Invoke();
    }

    public bool IsGameReady()
    {
        return IsInterstitialReady();
    }

    public bool IsVideoReady()
    {
        return Advertisement.IsReady(rewardedPlacementId);
    }

    public void TryShowVideo()
    {
        if (IsVideoReady())
        {
            Advertisement.Show(rewardedPlacementId, VideoClosed);
        }
    }

    private void VideoClosed(ShowResult result)
    {
        // Skipped or failed videos grant nothing.
        if (result == ShowResult.Finished)
        {
            RewardedVideoReceivedRewardEvent.Invoke();
        }
    }

    public string GetDebugString()
    {
        return "Fuel: " + ProfileData.TotalUsedFuel + "\nEntryEnabled: " + entryEnabled + "\nIngameEnabled: " + ingameEnabled + "\nCounter: " + currGameplayCounter + "/" + gameplaysPerInterstitial + "\nReady: " + IsInterstitialReady() + " | " + IsVideoReady() + "\nAdsEnabled: " + AdsEnabled;
    }

    /// <summary>
    /// Picks the tier from TotalUsedFuel: below 30 both ad types are off; 30–49 allows in-game ads
    /// every 3 gameplays; 50 and up allows both, every 2 gameplays. Example: 45 fuel gives entry
    /// off and in-game every 3. If the threshold drops from 3 to 2 while the counter is already 2,
    /// the next in-game check qualifies at once.
    /// </summary>
    private void ConfigSystem()
    {
        if (ProfileData.TotalUsedFuel < 30)
        {
            entryEnabled = false;
            ingameEnabled = false;
        }
        else if (ProfileData.TotalUsedFuel < 50)
        {
            entryEnabled = false;
            ingameEnabled = true;
            gameplaysPerInterstitial = 3;
        }
        else
        {
            entryEnabled = true;
            ingameEnabled = true;
            gameplaysPerInterstitial = 2;
        }
    }
}
