/*
 * Relays Unity's application pause, resume and quit callbacks as static events. The relay runs
 * through a listener that Create spawns on the persistent anchor.
 */
using System;
using UnityEngine;

/// <summary>
/// Turns the application's pause, resume and quit messages into events.
/// </summary>
public static class AppStateEventDispatcher
{
    /// <summary>
    /// Each event starts with an empty handler, so it can be raised with no subscribers.
    /// </summary>
    public static event Action WillResume = () => { };
    public static event Action WillPause = () => { };
    public static event Action WillQuit = () => { };

    public static void Create()
    {
        CreationHelper.SpawnScriptInstance<AppStateListener>(PersistentAnchor.Get());
    }

    private class AppStateListener : MonoBehaviour
    {
        private void OnApplicationPause(bool paused)
        {
            // One callback carries both directions, and its flag picks the event.
            if (paused)
            {
                WillPause();
            }
            else
            {
                WillResume();
            }
        }

        private void OnApplicationQuit()
        {
            WillQuit();
        }
    }
}
