using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The clock that delivery timers start from. It remembers the latest time it gave out, also
/// across sessions, and never gives an earlier one, so a device clock set ahead and back again
/// wins no time on the next timer.
/// </summary>
public static class DateTimeStore
{
    private const string PrefsKey = "DateTimeStore";

    private static DateTime latest = DateTime.MinValue;

    public static DateTime Now
    {
        get
        {
            DateTime now = DateTime.Now;
            if (now > latest)
            {
                latest = now;
                PlayerPrefs.SetString(PrefsKey, latest.Ticks.ToString(CultureInfo.InvariantCulture));
            }
            return latest;
        }
    }

    public static void Init()
    {
        long ticks;
        if (long.TryParse(PlayerPrefs.GetString(PrefsKey, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks) && ticks > latest.Ticks)
        {
            latest = new DateTime(ticks);
        }
    }
}
