/*
 * Holds fixed release dates, parsed with the invariant culture so that the result doesn't depend
 * on the machine's locale.
 */
using System;
using System.Globalization;

namespace TorleNor
{
    static class ReleaseBuildInfo
    {
        internal static readonly DateTime BuildDate = DateTime.ParseExact("2018-01-09", "yyyy-MM-dd", CultureInfo.InvariantCulture);
        internal static readonly DateTime ReleaseDate = DateTime.ParseExact("2017-11-30", "yyyy-MM-dd", CultureInfo.InvariantCulture);
        internal static readonly DateTime ProductTimeBombDate = DateTime.ParseExact("2018-11-30", "yyyy-MM-dd", CultureInfo.InvariantCulture);
        /// <summary>
        /// The beta cutoff always equals the product date.
        /// </summary>
        internal static readonly DateTime BetaTimeBombDate = ProductTimeBombDate;
    }
}
