using System;
using UnityEngine;

/// <summary>
/// An audio listener kept across scenes that is on only while no other listener is, so sound is
/// heard in scenes whose camera has none.
/// </summary>
public class FallbackAudioListener : MonoBehaviour
{
    private AudioListener listener;

    public static void Create()
    {
        CreationHelper.SpawnScriptInstance<FallbackAudioListener>(PersistentAnchor.Get());
    }

    private void Awake()
    {
        listener = gameObject.AddComponent<AudioListener>();
    }

    private void LateUpdate()
    {
        listener.enabled = !Array.Exists(FindObjectsOfType<AudioListener>(), l => l != listener && l.enabled);
    }
}
