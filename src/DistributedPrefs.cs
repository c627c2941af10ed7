using System;
using System.Collections.Generic;
using MIVEFEN.LitJson;
using UnityEngine;

/// <summary>
/// Prefs kept on the device (PlayerPrefs) and, once the player allows it, mirrored to the cloud
/// on Save. When Init finds a cloud value that differs from the device's, the cloud one is held
/// in pendingSave and announced by SaveConflictEvent; the mirror waits until ClearSaveConflict.
/// The cloud copy is kept in PlayerPrefs.
/// </summary>
public static class DistributedPrefs
{
    private const string AllowedPrefsKey = "DistributedPrefsAllowed";
    private const string AskedPrefsKey = "DistributedPrefsAsked";
    private const string CloudPrefsKey = "DistributedPrefsCloud";

    private static readonly HashSet<string> keys = new HashSet<string>();

    public static event Action SaveConflictEvent;

    /// <summary>
    /// The cloud's value of the conflicting key, or null when there is no conflict.
    /// </summary>
    public static string pendingSave;

    public static bool Allowed { get; private set; }

    public static void Init()
    {
        Allowed = PlayerPrefs.GetInt(AllowedPrefsKey, 0) == 1;
        pendingSave = null;
        if (!Allowed)
        {
            return;
        }

        foreach (KeyValuePair<string, string> cloudValue in LoadCloud())
        {
            keys.Add(cloudValue.Key);
            if (cloudValue.Value != PlayerPrefs.GetString(cloudValue.Key, null))
            {
                pendingSave = cloudValue.Value;
                SaveConflictEvent?.Invoke();
                return;
            }
        }
    }

    public static string GetString(string key, string defaultValue)
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetString(string key, string value)
    {
        keys.Add(key);
        PlayerPrefs.SetString(key, value);
    }

    /// <summary>
    /// Writes the prefs to the device and, while allowed and without a conflict, to the cloud.
    /// </summary>
    public static void Save()
    {
        PlayerPrefs.Save();
        if (!Allowed || SaveConflictExists())
        {
            return;
        }

        Dictionary<string, string> cloud = new Dictionary<string, string>();
        foreach (string key in keys)
        {
            cloud[key] = PlayerPrefs.GetString(key, string.Empty);
        }
        PlayerPrefs.SetString(CloudPrefsKey, JsonMapper.ToJson(cloud));
        PlayerPrefs.Save();
    }

    public static bool SaveConflictExists()
    {
        return pendingSave != null;
    }

    /// <summary>
    /// Settles the conflict with the device's prefs as they are now; the next Save mirrors them.
    /// </summary>
    public static void ClearSaveConflict()
    {
        pendingSave = null;
    }

    /// <summary>
    /// The player is asked once, and not again once the mirror is allowed.
    /// </summary>
    public static bool CanAsk()
    {
        return !Allowed && PlayerPrefs.GetInt(AskedPrefsKey, 0) == 0;
    }

    /// <summary>
    /// The cloud account is always available, so permission is granted at once.
    /// </summary>
    public static void AskForPermission(Action callback)
    {
        PlayerPrefs.SetInt(AskedPrefsKey, 1);
        PlayerPrefs.SetInt(AllowedPrefsKey, 1);
        PlayerPrefs.Save();
        Allowed = true;
        callback?.Invoke();
    }

    private static Dictionary<string, string> LoadCloud()
    {
        string cloud = PlayerPrefs.GetString(CloudPrefsKey, string.Empty);
        return string.IsNullOrEmpty(cloud) ? new Dictionary<string, string>() : JsonMapper.ToObject<Dictionary<string, string>>(cloud);
    }
}
