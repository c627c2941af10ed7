/*
 * Polls Application.internetReachability every frame through a hidden watcher object. The watcher
 * is spawned under PersistentAnchor the first time a handler subscribes, and it passes each change
 * of state to the subscribed handlers.
 */
using System;
using UnityEngine;

/// <summary>
/// Internet reachability, with an event raised when it changes while anyone listens.
/// </summary>
public static class Connectivity
{
    private static Action<bool> stateChanged;
    private static ReachabilityWatcher watcher;

    public static event Action<bool> networkStateChange
    {
        add
        {
            // Unity's null test is also true for a destroyed watcher, so a later subscription
            // spawns a new one.
            if (!watcher)
            {
                watcher = CreationHelper.SpawnScriptInstance<ReachabilityWatcher>(PersistentAnchor.Get());
            }
            stateChanged += value;
        }
        remove
        {
            stateChanged -= value;
        }
    }

    public static bool IsInternetConnected()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    private class ReachabilityWatcher : MonoBehaviour
    {
        private bool connected;

        private void Awake()
        {
            connected = IsInternetConnected();
        }

        private void Update()
        {
            if (connected != IsInternetConnected())
            {
                // Reachability is reduced to two states here, so a mismatch always means the
                // opposite value.
                connected = !connected;
                stateChanged?.Invoke(connected);
            }
        }
    }
}
