using UnityEngine;
using System.Collections.Generic;
using MIVEFEN.LitJson;

public class SaveManager : MonoBehaviour
{
    const string PrefsKey = "Main";
    const string SaveVersion = "1";

    static SaveManager instance;

    public static SaveManager Instance
    {
        get
        {
            if (instance == null)
            {
                Create();
            }

            return instance;
        }
    }

    public static bool SuppressSaves { get; set; }

    private Dictionary<string, string> save = new Dictionary<string, string>();
    private bool hasChanges;

    private float timeUntilSave = -1;
    private float saveTime = 2.0f;

    public static bool isForcedDelayedSave;

    public static void Create()
    {
        instance = CreationHelper.SpawnScriptInstance<SaveManager>(PersistentAnchor.Get());
        instance.Init();
    }

    void Init()
    {
        enabled = false;

        Load();
    }

    public void SetString(string key, string data)
    {
        if (save.ContainsKey(key))
        {
            save[key] = data;
        }
        else
        {
            save.Add(key, data);
        }

        hasChanges = true;

        if (!IsSaving())
        {
            timeUntilSave = saveTime;
            enabled = true;
        }
    }

    public string GetString(string key)
    {
        if (save.ContainsKey(key))
        {
            return save[key];
        }

        return null;
    }

    private void Save(bool force = false)
    {
        if (hasChanges || force)
        {
            if (save.ContainsKey("version"))
            {
                save["version"] = SaveVersion;
            }
            else
            {
                save.Add("version", SaveVersion);
            }

            string saveJson = JsonMapper.ToJson(save);

#if USE_GAME_LOGGING
            Debug.Log("SAVING: " + saveJson);
#endif
            DistributedPrefs.SetString(PrefsKey, saveJson);

            timeUntilSave = -1;
            enabled = false;

            PlayerPrefs.Save();

            SavePrefsDebugFiles();
        }
    }

    void Update()
    {
        if (SuppressSaves) return;

        if (timeUntilSave > 0.0f)
        {
            timeUntilSave -= Time.deltaTime;

            if (timeUntilSave <= 0.0f)
            {
                Save();
            }
        }
    }

    bool IsSaving()
    {
        return timeUntilSave > 0.0f;
    }

    public void ForceDelayedSave()
    {
        isForcedDelayedSave = true;
        Invoke("ForceSave", 0.0f);
    }

    public void ForceSave()
    {
        Save(true);
    }

    public void Load()
    {
        string saveJson = DistributedPrefs.GetString(PrefsKey, string.Empty);

#if USE_GAME_LOGGING
        Debug.Log("LOADING: " + saveJson);
#endif

        if (!string.IsNullOrEmpty(saveJson))
        {
            save = JsonMapper.ToObject<Dictionary<string, string>>(saveJson);
        }
    }

    public void ForceLoadFromString(string forcedLoad)
    {
        if (!string.IsNullOrEmpty(forcedLoad))
        {
            save = JsonMapper.ToObject<Dictionary<string, string>>(forcedLoad);
            ForceSave();
        }
    }

    void OnApplicationPause(bool paused)
    {
        if (Global.PauseEventSuppressed())
        {
            return;
        }

        if (paused)
        {
            if (IsSaving())
            {
                Save();
            }

            DistributedPrefs.Save();
        }
    }

    void OnApplicationFocus(bool focused)
    {
        if (!focused && IsSaving())
        {
            Save();
        }
    }

    void OnApplicationQuit()
    {
        if (IsSaving())
        {
            Save();
        }

        DistributedPrefs.Save();
    }
        
    void SavePrefsDebugFiles()
    {
    }

    static string GetTag()
    {
        return "[SaveManager] ";
    }
}
