using System.Linq;
using APIConnectorInterfaces.Helpers;

namespace APIConnectorInterfaces.HTTP_and_Authorisation
{
    /// <summary>
    /// A query string parameter of a request URL.
    /// </summary>
    public class Param
    {
        public Param(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }

        /// <summary>
        /// The query string, values URL-encoded and an empty (or null) value sent empty, e.g.
        /// "?q=a%20b&amp;lang=" for q "a b" and lang null; "" for no parameters. A parameter made
        /// with skipIfEmpty is left out when its value is empty.
        /// </summary>
        public static string Get(params Param[] parameters)
        {
            parameters = parameters.Where(p => !(p.SkipIfEmpty && string.IsNullOrEmpty(p.Value))).ToArray();
            return parameters.Length == 0 ? "" : "?" + string.Join("&", parameters.Select(p => p.Name + "=" + Web.UrlEncode(p.Value ?? "")));
        }

        /// <summary>
        /// skipIfEmpty: Get leaves the parameter out when its value is null or empty.
        /// </summary>
        public Param(string name, string value, bool skipIfEmpty) : this(name, value)
        {
            SkipIfEmpty = skipIfEmpty;
        }

        public Param(string name, int value) : this(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture))
        {
        }

        public bool SkipIfEmpty { get; }
    }
}
