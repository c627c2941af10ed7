using System;
using MIVEFEN.LitJson;
using UnityEngine;

/// <summary>
/// Gives back one unit of fuel each refill interval while the tank is not full, also for the time
/// the game was closed.
/// </summary>
public class FreeFuelTimer : MonoSingleton<FreeFuelTimer>
{
    private const string PrefsKey = "freefuel";

    private class SaveContainer
    {
        /// <summary>
        /// When the running interval started; null while the tank is full.
        /// </summary>
        public DateTime? refillStart;
    }

    private SaveContainer save = new SaveContainer();

    /// <summary>
    /// Seconds until the next unit comes back, or -1 while the tank is full.
    /// </summary>
    public int NextRefillSeconds
    {
        get
        {
            Refill();
            if (save.refillStart == null)
            {
                return -1;
            }
            return Mathf.Max(0, GetRefillTime() - DateTimeUtils.GetSecondsBetweenDates(save.refillStart.Value, DateTime.Now));
        }
    }

    protected override void Init()
    {
        string saveString = PlayerPrefs.GetString(PrefsKey);
        try
        {
            save = string.IsNullOrEmpty(saveString) ? new SaveContainer() : JsonMapper.ToObject<SaveContainer>(saveString);
        }
        catch (Exception)
        {
            // A broken save loads as a new one, as the game's other JSON saves do.
            save = new SaveContainer();
        }
        Refill();
        InvokeRepeating("Refill", 1f, 1f);
    }

    public int GetRefillTime()
    {
        return GameData.instance.fuelRefillSeconds;
    }

    /// <summary>
    /// Adds the units of all intervals passed; the interval starts when fuel first drops below full.
    /// </summary>
    private void Refill()
    {
        DateTime now = DateTime.Now;
        if (PlayerData.IsFuelFull())
        {
            if (save.refillStart != null)
            {
                save.refillStart = null;
                Save();
            }
            return;
        }

        if (save.refillStart == null)
        {
            save.refillStart = now;
            Save();
            return;
        }

        int units = DateTimeUtils.GetSecondsBetweenDates(save.refillStart.Value, now) / GetRefillTime();
        if (units > 0)
        {
            PlayerData.AddFuel(units);
            save.refillStart = PlayerData.IsFuelFull() ? (DateTime?) null : save.refillStart.Value.AddSeconds(units * GetRefillTime());
            Save();
        }
    }

    /// <summary>
    /// Kept beside the fuel in PlayerPrefs and written at once, as the fuel is, so a reload of the
    /// main save never brings back an interval start whose fuel was already given.
    /// </summary>
    private void Save()
    {
        PlayerPrefs.SetString(PrefsKey, JsonMapper.ToJson(save));
        PlayerPrefs.Save();
    }
}
