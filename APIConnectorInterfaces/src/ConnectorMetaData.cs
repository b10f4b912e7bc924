/*
 * Holds connector metadata and script helpers in three independent parts. UsefulLink is an
 * immutable name, URL and description record. IRequiredPermissions exposes the addresses a
 * connector needs; its list implementation collects them and skips an address already present when
 * one is added. GetAdditionalFieldsHelper formats load-script lines that convert a column's text
 * into a date, time or timestamp field named after that column.
 */
using System.Collections.Generic;

namespace APIConnectorInterfaces
{
    /// <summary>
    /// A named link about a connector's service (docs, terms, status page).
    /// </summary>
    public class UsefulLink
    {
        public UsefulLink(string heading, string url, string description = null)
        {
            Name = heading;
            Url = url;
            Description = description;
        }

        public string Name { get; }
        public string Url { get; }
        public string Description { get; }

        /// <summary>
        /// Wraps one link in a one-element array, for members that return a sequence of links.
        /// </summary>
        public static IEnumerable<UsefulLink> Single(string heading, string url, string description = null) => new[] { new UsefulLink(heading, url, description) };
    }
}

namespace APIConnectorInterfaces.Interfaces.Connector_Interfaces
{
    /// <summary>
    /// The addresses a connector needs to reach.
    /// </summary>
    public interface IRequiredPermissions
    {
        IEnumerable<string> Urls { get; }
    }

    public class SimpleRequiredPermissionsList : IRequiredPermissions
    {
        private readonly List<string> _urls;

        public SimpleRequiredPermissionsList(params string[] urls)
        {
            // Duplicates passed here are kept; only AddIfNotPresent checks for an address already
            // present.
            _urls = new List<string>(urls);
        }

        public IEnumerable<string> Urls => _urls;

        public SimpleRequiredPermissionsList AddIfNotPresent(string url)
        {
            if (!_urls.Contains(url)) _urls.Add(url);
            return this;
        }

        /// <summary>
        /// Each URL goes through the single-URL overload, so duplicates within urls are also added
        /// only once.
        /// </summary>
        public SimpleRequiredPermissionsList AddIfNotPresent(params string[] urls)
        {
            foreach (var url in urls) AddIfNotPresent(url);
            return this;
        }
    }
}

namespace APIConnectorInterfaces
{

    /// <summary>
    /// Load-script lines that derive a typed field from a column's text, e.g.
    /// Date("left(created, 10)", "YYYY-MM-DD", "T.", "created") gives
    /// "Date(Date#(left(created, 10), 'YYYY-MM-DD')) as [T.created_date]".
    /// </summary>
    public static class GetAdditionalFieldsHelper
    {
        public static string Timestamp(string formula, string formatS, string qualifier, string fromColumn) => Field("Timestamp", formula, formatS, qualifier, fromColumn);

        public static string Date(string formula, string formatS, string qualifier, string fromColumn) => Field("Date", formula, formatS, qualifier, fromColumn);

        public static string Time(string formula, string formatS, string qualifier, string fromColumn) => Field("Time", formula, formatS, qualifier, fromColumn);

        private static string Field(string kind, string expression, string format, string qualifier, string columnName)
        {
            // The kind appears in three places, e.g. Time("x", "hh:mm", "", "t") gives
            // "Time(Time#(x, 'hh:mm')) as [t_time]"; the qualifier is joined to the column name
            // with no separator, so it must carry its own dot.
            return $"{kind}({kind}#({expression}, '{format}')) as [{qualifier}{columnName}_{kind.ToLowerInvariant()}]";
        }
    }
}
