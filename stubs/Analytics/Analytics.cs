// Stands in for Unity Analytics (UnityEngine.Analytics): custom events and transactions are
// written to the log.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Only two results are listed here, while Unity's AnalyticsResult has more, such as
    /// NotInitialized, which this stub never returns.
    /// </summary>
    public enum AnalyticsResult
    {
        Ok,
        InvalidData
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName))
            {
                return AnalyticsResult.InvalidData;
            }
            var line = new StringBuilder("[Analytics] ").Append(customEventName);
            if (eventData != null)
            {
                foreach (KeyValuePair<string, object> pair in eventData)
                {
                    line.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
                }
            }
            Debug.Log(line.ToString());
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            if (string.IsNullOrEmpty(productId))
            {
                return AnalyticsResult.InvalidData;
            }
            Debug.Log("[Analytics] transaction " + productId + " " + amount + " " + currency + (signature != null ? " signed" : ""));
            return AnalyticsResult.Ok;
        }
    }
}
