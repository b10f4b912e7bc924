using System;

namespace APIConnectorInterfaces.Helpers
{
    /// <summary>
    /// Unix time: seconds since 1970-01-01 00:00:00 UTC.
    /// </summary>
    public static class UnixTime
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime ConvertFromUnixTimeToUtc(double seconds)
        {
            return Epoch.AddSeconds(seconds);
        }
    }
}
