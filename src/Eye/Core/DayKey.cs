/*
 * Converts days to and from invariant-culture "yyyy-MM-dd" string keys.
 */
namespace Eye.Core;

using System;
using System.Globalization;

/// <summary>Days keyed as ISO dates; streaks are days.</summary>
public static class DayKey
{
    /// <summary>
    /// Uses local time, so the key changes at local midnight.
    /// </summary>
    public static string Today() => DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    public static DateTime? Date(string key) =>
        DateTime.TryParseExact(key, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d : null;
    /// <summary>
    /// A key that does not parse comes back unchanged, so "bad" yields "bad".
    /// </summary>
    public static string Previous(string key) => Date(key)?.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? key;
}
