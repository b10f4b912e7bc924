using System;

namespace APIConnectorInterfaces.Helpers
{
    /// <summary>
    /// Unix time: seconds since 1970-01-01 UTC.
    /// </summary>
    public static class UnixTime
    {
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Whole seconds; a time of unspecified kind counts as UTC.
        /// </summary>
        public static long ConvertToUnixTime(DateTime time)
        {
            var utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
            return (long)Math.Floor((utc - EPOCH).TotalSeconds);
        }

        /// <summary>
        /// Keeps the fraction of a second, e.g. 1500000000.5.
        /// </summary>
        public static DateTime ConvertFromUnixTimeToUtc(double seconds)
        {
            return EPOCH.AddTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
        }
    }
}
