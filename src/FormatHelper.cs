using System;
using System.Globalization;
using UnityEngine;

public static class FormatHelper
{
    /// <summary>
    /// Groups thousands with commas whatever the device's language, e.g. 12,500.
    /// </summary>
    public static readonly IFormatProvider numberFormatter = CultureInfo.InvariantCulture;

    /// <summary>
    /// "M:SS" under an hour, else "H:MM:SS"; e.g. 75 gives "1:15" and 3725 gives "1:02:05".
    /// </summary>
    public static string FormatSeconds(int seconds)
    {
        string sign = seconds < 0 ? "-" : string.Empty;
        TimeSpan time = TimeSpan.FromSeconds(Math.Abs(seconds));
        if (time.TotalHours >= 1)
        {
            return string.Format("{0}{1}:{2:D2}:{3:D2}", sign, (int)time.TotalHours, time.Minutes, time.Seconds);
        }
        return string.Format("{0}{1}:{2:D2}", sign, time.Minutes, time.Seconds);
    }

    /// <summary>
    /// Reads "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        hex = hex.TrimStart('#');
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        byte a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }
}
