using System.Collections.Generic;

namespace APIConnectorInterfaces
{
    /// <summary>
    /// A named link about a connector's service (docs, terms, status page).
    /// </summary>
    public class UsefulLink
    {
        public UsefulLink(string name, string url)
        {
            Name = name;
            Url = url;
        }

        public string Name { get; }
        public string Url { get; }

        public static IEnumerable<UsefulLink> Single(string name, string url) => new[] { new UsefulLink(name, url) };

        public UsefulLink(string name, string url, string description) : this(name, url)
        {
            Description = description;
        }

        public string Description { get; }

        public static IEnumerable<UsefulLink> Single(string name, string url, string description) => new[] { new UsefulLink(name, url, description) };
    }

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

        public SimpleRequiredPermissionsList(string[] urls)
        {
            _urls = new List<string>(urls);
        }

        public IEnumerable<string> Urls => _urls;

        public SimpleRequiredPermissionsList AddIfNotPresent(params string[] urls)
        {
            foreach (var url in urls)
            {
                if (!_urls.Contains(url)) _urls.Add(url);
            }
            return this;
        }
    }

    /// <summary>
    /// Load-script lines that derive a typed field from a column's text, e.g.
    /// Date("left(created, 10)", "YYYY-MM-DD", "T.", "created") gives
    /// "Date(Date#(left(created, 10), 'YYYY-MM-DD')) as [T.created_date]".
    /// </summary>
    public static class GetAdditionalFieldsHelper
    {
        public static string Timestamp(string expression, string format, string qualifier, string columnName) => Field("Timestamp", expression, format, qualifier, columnName);

        public static string Date(string expression, string format, string qualifier, string columnName) => Field("Date", expression, format, qualifier, columnName);

        public static string Time(string expression, string format, string qualifier, string columnName) => Field("Time", expression, format, qualifier, columnName);

        private static string Field(string kind, string expression, string format, string qualifier, string columnName)
        {
            return $"{kind}({kind}#({expression}, '{format}')) as [{qualifier}{columnName}_{kind.ToLowerInvariant()}]";
        }
    }
}
