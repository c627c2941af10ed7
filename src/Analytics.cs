/*
 * Sends events to Unity Analytics and Firebase. The Firebase wrappers pass calls straight through,
 * while ordinary Unity events are held to a per-hour budget that store events also use up. Named
 * events can be parked in a pending list, merged by name, and flushed on pause or quit. All of
 * this state is static; the one spawned instance exists only to run the hourly timer and receive
 * application callbacks, so Init has to run before anything is reported.
 */
using System;
using System.Collections.Generic;
using MIVEFEN.LitJson;
using UnityEngine;
using UnityEngine.Analytics;

public class Analytics : MonoBehaviour
{
    /// <summary>
    /// Component spawned by Init under the persistent anchor; ReportEvent and ReportStoreEvent call
    /// StartTimer on it.
    /// </summary>
    private static Analytics instance;

    /// <summary>
    /// Counts successful normal and store events in the current window; zero means no window has
    /// started yet.
    /// </summary>
    private static int currentEventCount = 0;
    /// <summary>
    /// ReportEvent sends only while currentEventCount is at most this value, so an empty window
    /// allows 81 normal sends.
    /// </summary>
    private static int normalEventCountMax = 80;

    // debug values
    private static int normalEventsSkippedCount = 0;
    private static int storeEventsSkippedCount = 0;

    /// <summary>
    /// Holds at most one entry per event name, because AddPendingEvent merges into an entry that
    /// has the same name.
    /// </summary>
    private static List<PendingEvent> pendingEvents = new List<PendingEvent>();
    private DateTime startDate;

    private class PendingEvent
    {
        public string eventName;
        public Dictionary<string, object> eventParams;
    }

    /// <summary>
    /// Must run before the first ReportEvent or ReportStoreEvent call, since both call
    /// instance.StartTimer when the count is zero.
    /// </summary>
    public static void Init () {
        instance = CreationHelper.SpawnScriptInstance<Analytics>(PersistentAnchor.Get());
    }

    /// <summary>
    /// These overloads forward to Firebase with no limit and no counting.
    /// </summary>
    public static void ReportFirebaseEvent(string eventName) {
        Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName);
    }

    public static void ReportFirebaseEvent(string eventName, string paramName, int paramVal) {
        Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName, paramName, paramVal);
    }

    public static void ReportFirebaseEvent(string eventName, string paramName, float paramVal) {
        Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName, paramName, paramVal);
    }

    public static void ReportFirebaseEvent(string eventName, string paramName, string paramVal) {
        Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName, paramName, paramVal);
    }

	public static void ReportFirebaseEvent(string eventName, params Parameter[] parameters)
	{
        // Converts each Analytics.Parameter into a Firebase parameter built from its id and val.
        Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName, Array.ConvertAll(parameters, p => new Firebase.Analytics.Parameter(p.id, p.val)));
    }

    /// <summary>
    /// The Important variants behave exactly like the plain ReportFirebaseEvent overloads they
    /// forward to.
    /// </summary>
    public static void ReportFirebaseImportantEvent(string eventName)
    {
        ReportFirebaseEvent(eventName);
    }

    public static void ReportFirebaseImportantEvent(string eventName, string paramName, int paramVal)
    {
        ReportFirebaseEvent(eventName, paramName, paramVal);
    }

    public static void ReportFirebaseImportantEvent(string eventName, string paramName, float paramVal)
    {
        ReportFirebaseEvent(eventName, paramName, paramVal);
    }

    public static void ReportFirebaseImportantEvent(string eventName, string paramName, string paramVal)
    {
        ReportFirebaseEvent(eventName, paramName, paramVal);
    }

    public static void ReportFirebaseImportantEvent(string eventName, params Parameter[] parameters)
    {
        ReportFirebaseEvent(eventName, parameters);
    }

    /// <summary>
    /// For a name already pending, copies each new key onto the stored parameters and overwrites
    /// keys that already exist. For a new name, stores the caller's dictionary object itself, so
    /// later merges write into that dictionary.
    /// </summary>
    public static void AddPendingEvent(string eventName, Dictionary<string,object> eventParams)
    {
        PendingEvent existing = pendingEvents.Find(pe => pe.eventName == eventName);

        if( existing != null )
        {
            foreach(KeyValuePair<string,object> param in eventParams)
            {
                if( existing.eventParams.ContainsKey(param.Key))
                {
                    existing.eventParams[param.Key] = param.Value;
                }
                else
                {
                    existing.eventParams.Add(param.Key, param.Value);
                }
            }
        }
        else
        {
            PendingEvent newEvent = new PendingEvent();
            newEvent.eventName = eventName;
            newEvent.eventParams = eventParams;
            pendingEvents.Add(newEvent);
        }
    }

    /// <summary>
    /// Sends through ReportEvent, so it is subject to the hourly cap. The list is cleared even for
    /// events that were capped or failed, and those events are lost.
    /// </summary>
    static void ReportAllPendingEvents()
    {
        foreach( PendingEvent pendingEvent in pendingEvents )
        {
            ReportEvent(pendingEvent.eventName, pendingEvent.eventParams);
        }
        pendingEvents.Clear();
    }

    /// <summary>
    /// Sends and removes one pending event by name; an unknown name does nothing.
    /// </summary>
    public static void ReportPendingEvent(string eventName)
    {
        PendingEvent existing = pendingEvents.Find(pe => pe.eventName == eventName);

        if( existing != null )
        {
            ReportEvent(existing.eventName, existing.eventParams);
            pendingEvents.Remove(existing);
        }
        else
        {
        }
    }

    /// <summary>
    /// Example: with the count at 80 the event is sent and the count becomes 81, and every later
    /// call in the window is counted as skipped. A non-Ok result leaves the count unchanged.
    /// </summary>
    public static void ReportEvent(string eventName, Dictionary<string, object> eventParams)
    {
        if( currentEventCount == 0 )
        {
            // Start timer!
            instance.StartTimer();
        }

        if(currentEventCount <= normalEventCountMax )
        {
            var result = UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventParams);
            if(result != AnalyticsResult.Ok )
            {
                normalEventsSkippedCount++;
            }
            else
            {
                currentEventCount++;
            }
        }
        else
        {
            normalEventsSkippedCount++;
        }
    }

    /// <summary>
    /// A success still adds to currentEventCount, so store traffic uses up room for normal events;
    /// the first count of a window starts the one-hour timer here too.
    /// </summary>
    public static void ReportStoreEvent(string eventName, Dictionary<string, object> eventParams)
    {
        // store events are sent regardless of the event count limit
        var result = UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventParams);
        if(result != AnalyticsResult.Ok )
        {
            storeEventsSkippedCount++;
        }
        else
        {
            if( currentEventCount == 0 )
            {
                instance.StartTimer();
            }
            currentEventCount++;
        }
    }

    public static void ReportTransaction(string id, decimal price, string receipt)
    {
        // Stays null when the receipt is empty, is not JSON, or has no "signature" key.
        string signature = null;
        try
        {
            if (!string.IsNullOrEmpty(receipt))
            {
                JsonData jsonData = JsonMapper.ToObject(receipt);
                if (jsonData.Keys.Contains("signature"))
                {
                    signature = jsonData["signature"].ToString();
                }
                else
                {
                }
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            // Runs in finally, so the transaction is always reported in USD, even when parsing the
            // receipt threw.
            UnityEngine.Analytics.Analytics.Transaction(id, price, "USD", receipt, signature);
        }
    }

    /// <summary>
    /// startDate is kept so OnApplicationPause can work out how much of the hour is left after a
    /// resume.
    /// </summary>
    void StartTimer()
    {
        startDate = DateTime.Now;

        this.Invoke(TimerEnded, 60 * 60);
    }

    /// <summary>
    /// Zeroing the count opens a fresh window; the next event starts a new timer.
    /// </summary>
    void TimerEnded()
    {
        currentEventCount = 0;
    }

	/// <summary>
	/// Unpausing recomputes the window from startDate, so time spent in the background still counts
	/// toward the hour. Pausing flushes pending events.
	/// </summary>
	void OnApplicationPause(bool paused)
	{		
		if (Global.PauseEventSuppressed())
		{
			return;
		}

		if (!paused)
		{
			int secondsSinceTimerStart = (int)(DateTime.Now - startDate).TotalSeconds;

			// Example: resuming 3000 seconds after the start reschedules TimerEnded in 600
			// seconds; at 3600 or more the count is reset at once.
			if(secondsSinceTimerStart >= (60 * 60))
			{
				this.CancelInvoke(TimerEnded);
				TimerEnded();
			}
			else
			{
				// Let timer continue counting time since we have paused the game.
				this.Reinvoke(TimerEnded, (60 * 60) - (float)secondsSinceTimerStart );	
			}
		}
		else
		{
			// Flushing on pause gets pending events out in case the app is killed while it is in
			// the background.
			ReportAllPendingEvents();
		}
	}

    void OnApplicationQuit()
    {
        ReportAllPendingEvents();
    }

    /// <summary>
    /// Produces one "key =&gt; value" line per entry; a null value prints as empty, and a null
    /// dictionary gives an empty string.
    /// </summary>
    private static string PrintDictionary(Dictionary<string, object> dictionary)
    {
        string res = string.Empty;

        if (dictionary != null)
        {
            foreach (var item in dictionary)
            {
                res += item.Key + " => " + (item.Value == null ? string.Empty : item.Value.ToString()) + "\n";
            }
        }

        return res;
    }

    private static string GetTag()
    {
        return "[Analytics] ";
    }

    /// <summary>
    /// Key/value pair that ReportFirebaseEvent converts into a Firebase parameter.
    /// </summary>
    public class Parameter
    {
        public string id;
        public object val;

        public Parameter(string id, object val)
        {
            this.id = id;
            this.val = val;
        }
    }
}
