using System;
using System.Globalization;

namespace APIConnectorInterfaces
{
    /// <summary>
    /// Small conversions the connectors share.
    /// </summary>
    public static class ConnectorHelpers
    {
        /// <summary>
        /// The date and time in RFC 3339 form with its offset, e.g. "2017-03-05T14:30:00+00:00"
        /// (a value of unspecified kind counts as local time); null for null.
        /// </summary>
        public static string ToRFC3339DateTime(DateTime? value)
        {
            return value.HasValue ? new DateTimeOffset(value.Value).ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture) : null;
        }
    }
}
