using System;
using System.Collections.Generic;
using System.Linq;
using APIConnectorInterfaces;

/// <summary>
/// Extension methods used by the Facebook connector.
/// </summary>
internal static class FBExtensions
{
    /// <summary>
    /// Formats a date as Facebook expects.
    /// </summary>
    /// <param name="dt">The date to format</param>
    /// <returns>The formatted date</returns>
    internal static string EXT_FBDate(this DateTime dt)
    {
        // Formats through the invariant-culture helper, so a local calendar or culture never
        // changes the digits, e.g. 5 March 2024 gives "2024-03-05".
        return dt.EXT_ToStringInvariant("yyyy-MM-dd");
    }

    /// <summary>
    /// Removes specific values from a CSV string.
    /// </summary>
    /// <param name="x">The CSV string</param>
    /// <param name="valsToRemove">The values to remove</param>
    /// <returns>A string without the values</returns>
    internal static string EXT_RemoveCSVValues(this string x, params string[] valsToRemove)
    {
        // Empty entries are dropped and each value trimmed, so "a, ,b" yields "a" and "b" before
        // matching.
        IEnumerable<string> strs = x.EXT_SplitCSVAndTrim();
        List<string> final = new List<string>();
        foreach (string str in strs)
        {
            // Matching is exact and case-sensitive, and every occurrence of a listed value is
            // removed.
            if (!valsToRemove.Contains(str))
            {
                final.Add(str);
            }
        }
        // The result is rejoined with bare commas, so "a, b, c" minus "b" becomes "a,c".
        return string.Join(",", final);
    }

    /// <summary>
    /// CSVs are very common (eg: "field1, field2, field3").  We need to trim each one for certain filtering.
    /// </summary>
    /// <param name="str">CSV string</param>
    /// <returns>Items split by the comma and trimmed of extra whitespace</returns>
    internal static IEnumerable<string> EXT_SplitCSVAndTrim(this string str)
    {
        // An empty or all-comma input gives an empty sequence.
        return str.Split(COMMA, StringSplitOptions.RemoveEmptyEntries).ToList().Select(a => a.Trim());
    }

    private static readonly char[] COMMA = new char[1] { ',' };
}
