using System;
using UnityEngine;

/// <summary>
/// Runs the chain of daily races. The current race is raced until it is won; each attempt starts
/// that race's cooldown, a win moves on to the next race, and once the last one is won the chain
/// starts over when its cooldown ends. Progress is kept under the save key "Daily".
/// </summary>
public class DailyManager
{
    private const string PrefsKey = "Daily";
    private const char SaveSeparator = ';';

    private static DailyManager instance;

    private DailyRaceData[] races = new DailyRaceData[0];
    private bool currentFailed;
    private DateTime nextRaceTime;

    public static DailyManager Instance => instance ?? (instance = new DailyManager());

    public int CurrentRaceIndex { get; private set; }

    public int CooldownSeconds => (int) Math.Ceiling(Math.Max(0, (this.nextRaceTime - DateTime.Now).TotalSeconds));

    public void Setup(DailyRaceData[] races)
    {
        this.races = races;
        Load();
    }

    public int GetMaxStep() => this.races.Length;

    public bool AreAllWon() => this.CurrentRaceIndex >= this.races.Length;

    public DailyRaceData GetCurrentRace()
    {
        RestartIfAllWon();
        return this.races[Mathf.Min(this.CurrentRaceIndex, this.races.Length - 1)];
    }

    public bool CanRace()
    {
        RestartIfAllWon();
        return !AreAllWon() && this.CooldownSeconds <= 0;
    }

    public DailyState GetRaceState(int index)
    {
        if (index < this.CurrentRaceIndex)
            return DailyState.Completed;
        if (index > this.CurrentRaceIndex)
            return DailyState.Inactive;
        return this.currentFailed ? DailyState.ActiveFailed : DailyState.Active;
    }

    /// <summary>
    /// MenuControl reports a loss as a daily race starts, so a race left unfinished counts as lost;
    /// the real result follows when the race ends.
    /// </summary>
    public void RaceFinished(bool won)
    {
        if (AreAllWon())
            return;
        this.nextRaceTime = DateTime.Now.AddSeconds(this.races[this.CurrentRaceIndex].cooldownSeconds);
        this.currentFailed = !won;
        if (won)
            this.CurrentRaceIndex++;
        Save();
    }

    private void RestartIfAllWon()
    {
        if (AreAllWon() && this.CooldownSeconds <= 0)
        {
            this.CurrentRaceIndex = 0;
            this.currentFailed = false;
            Save();
        }
    }

    private void Save()
    {
        SaveManager.Instance.SetString(PrefsKey, this.CurrentRaceIndex.ToString() + SaveSeparator + this.currentFailed.ToBitString() + SaveSeparator + this.nextRaceTime.Ticks);
    }

    private void Load()
    {
        string saved = SaveManager.Instance.GetString(PrefsKey);
        string[] parts = string.IsNullOrEmpty(saved) ? new string[0] : saved.Split(SaveSeparator);
        try
        {
            this.CurrentRaceIndex = parts.Length == 3 ? Mathf.Min(int.Parse(parts[0]), this.races.Length) : 0;
            this.currentFailed = parts.Length == 3 && parts[1] == "1";
            this.nextRaceTime = parts.Length == 3 ? new DateTime(long.Parse(parts[2])) : DateTime.MinValue;
        }
        catch (Exception)
        {
            // A broken save loads as a missing one.
            this.CurrentRaceIndex = 0;
            this.currentFailed = false;
            this.nextRaceTime = DateTime.MinValue;
        }
    }
}
