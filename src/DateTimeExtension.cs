/*
 * Converts a DateTime to whole seconds since the Unix epoch in UTC, dropping any fractional
 * second.
 */
using System;

public static class DateTimeExtension
{
    public static DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    
    public static long GetUnixTime (this DateTime dateTime)
    {
        return (long) (dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
    }
}
