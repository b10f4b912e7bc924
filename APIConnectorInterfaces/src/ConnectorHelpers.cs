using System;
using System.Globalization;
using System.Linq;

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

        /// <summary>
        /// Separates the name=value pairs of a parameter that holds several, e.g. "$top=5|$orderby=Name".
        /// </summary>
        public const string ParameterDelimiter = "|";

        /// <summary>
        /// A URL as a user typed it: trimmed, and without a trailing slash unless keepTrailingSlash.
        /// </summary>
        public static string CleanupUrl(string url, bool keepTrailingSlash)
        {
            url = (url ?? "").Trim();
            return keepTrailingSlash ? url : url.TrimEnd('/');
        }

        /// <summary>
        /// "?a=1&amp;b=x%20y" from "a=1|b=x y" (pairs split by ParameterDelimiter, values URL-encoded);
        /// "" for none.
        /// </summary>
        public static string BuildParameterString(string delimitedPairs)
        {
            if (string.IsNullOrWhiteSpace(delimitedPairs))
            {
                return "";
            }
            var pairs = delimitedPairs.Split(new[] { ParameterDelimiter }, StringSplitOptions.RemoveEmptyEntries).Select(pair =>
            {
                var eq = pair.IndexOf('=');
                return eq < 0 ? pair.Trim() : pair.Substring(0, eq).Trim() + "=" + Uri.EscapeDataString(pair.Substring(eq + 1).Trim());
            });
            return "?" + string.Join("&", pairs);
        }
    }
}
