using System;
using System.Globalization;

namespace APIConnectorInterfaces
{
    public static class ConnectorHelpers
    {
        /// <summary>
        /// E.g. 2020-01-02T03:04:05Z; a time of unspecified kind counts as UTC; null for none.
        /// </summary>
        public static string ToRFC3339DateTime(this DateTime? time)
        {
            if (time == null)
            {
                return null;
            }
            var utc = time.Value.Kind == DateTimeKind.Local ? time.Value.ToUniversalTime() : time.Value;
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Joins a base URL and a path with one slash between, e.g. "https://a.b/" and "/rest/x" give
        /// "https://a.b/rest/x".
        /// </summary>
        public static string ConcatenateUrls(string baseUrl, string path)
        {
            return baseUrl.TrimEnd('/') + "/" + (path ?? "").TrimStart('/');
        }
    }
}
