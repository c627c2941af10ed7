// Stands in for the video ad SDK (Unity Ads style): a local ad service. Every placement is ready
// once initialized, and an ad shown finishes at once.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId)
        {
            isInitialized = true;
            Debug.Log("[Ads] initialized for game " + gameId);
        }

        public static bool IsReady(string placementId)
        {
            return isInitialized && !string.IsNullOrEmpty(placementId);
        }

        public static void Show(string placementId, Action<ShowResult> resultCallback)
        {
            ShowResult result = IsReady(placementId) ? ShowResult.Finished : ShowResult.Failed;
            Debug.Log("[Ads] show " + placementId + ": " + result);
            if (resultCallback != null)
            {
                resultCallback(result);
            }
        }
    }
}
