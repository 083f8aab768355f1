/*
 * Uses whole total hours, so 1 day 2h 5m 3s gives 26:05:03.
 */
using System;

public static class TimeSpanExtensions
{
    public static string ToCountdown (this TimeSpan time)
    {
        return string.Format ("{0:D2}:{1:D2}:{2:00}", 
            Convert.ToInt32 (Math.Floor (time.TotalHours)), 
            time.Minutes,
            time.Seconds);
    }
}
