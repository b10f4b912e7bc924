using System;
using System.Globalization;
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
        /// A parameter left out of the query string when omitIfEmpty is set and the value is empty.
        /// </summary>
        public Param(string name, object value, bool omitIfEmpty = false) : this(name, value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture))
        {
            OmitIfEmpty = omitIfEmpty;
        }

        public bool OmitIfEmpty { get; }

        /// <summary>
        /// The query string, values URL-encoded and an empty (or null) value sent empty, e.g.
        /// "?q=a%20b&amp;lang=" for q "a b" and lang null; "" for no parameters.
        /// </summary>
        public static string Get(params Param[] parameters)
        {
            parameters = parameters.Where(p => !(p.OmitIfEmpty && string.IsNullOrEmpty(p.Value))).ToArray();
            return parameters.Length == 0 ? "" : "?" + string.Join("&", parameters.Select(p => p.Name + "=" + Web.UrlEncode(p.Value ?? "")));
        }
    }
}
