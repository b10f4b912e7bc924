using System;

namespace APIConnectorInterfaces.Helpers
{
    /// <summary>
    /// Seconds since 1970-01-01 UTC, as web APIs give times.
    /// </summary>
    public static class UnixTime
    {
        /// <summary>
        /// A date of unspecified kind counts as UTC.
        /// </summary>
        public static long ConvertToUnixTime(DateTime dt)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(dt, dt.Kind == DateTimeKind.Local ? DateTimeKind.Local : DateTimeKind.Utc)).ToUnixTimeSeconds();
        }
    }
}
