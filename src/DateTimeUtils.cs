/*
 * Static helpers giving int counts of calendar days, months, seconds or milliseconds between
 * DateTime values.
 */
using System;
using UnityEngine;

public class DateTimeUtils 
{
    public static int GetMidnightsBetweenDates(DateTime date1, DateTime date2)
    {
        // Time of day is dropped first, so 23:00 to 01:00 the next day gives 1; the result is
        // negative if date2 is earlier.
        return (date2.Subtract(date2.TimeOfDay) - date1.Subtract(date1.TimeOfDay)).Days;
    }

    public static int GetMonthChangesBetweenDates(DateTime date1, DateTime date2)
    {
        int yearDif = date2.Year - date1.Year;
        int monthDif = date2.Month - date1.Month;

        // Days are ignored and the sign is dropped: 31 Jan to 1 Feb gives 1.
        return Mathf.Abs(yearDif * 12 + monthDif);
    }

    public static int GetSecondsUntilMidnight(DateTime date)
    {
        // At exactly midnight this gives 86400, not 0.
        var timeUntilMidnight = date.Subtract(date.TimeOfDay).AddDays(1) - date;
        return (int) timeUntilMidnight.TotalSeconds;
    }
    
    public static int GetSecondsBetweenDates(DateTime dt1, DateTime dt2)
    {
        // Clamping before the cast keeps huge spans from overflowing int.
        return (int)Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, (dt2 - dt1).TotalSeconds));
    }
    public static int GetSecondsBetweenDates(DateTime dt1, DateTime dt2, int minValue)
    {
        // minValue floors the result, e.g. 0 turns a dt2 earlier than dt1 into 0.
        return Mathf.Max((int)Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, (dt2 - dt1).TotalSeconds)), minValue);
    }
    
    public static int GetMillisBetweenDates(DateTime dt1, DateTime dt2)
    {
        return (int)Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, (dt2 - dt1).TotalMilliseconds));
    }
    public static int GetMillisBetweenDates(DateTime dt1, DateTime dt2, int minValue)
    {
        return Mathf.Max((int)Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, (dt2 - dt1).TotalMilliseconds)), minValue);
    }
}
