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
        /// "?q=a%20b&amp;lang=" for q "a b" and lang null; "" for no parameters.
        /// </summary>
        public static string Get(params Param[] parameters)
        {
            return parameters.Length == 0 ? "" : "?" + string.Join("&", parameters.Select(p => p.Name + "=" + Web.UrlEncode(p.Value ?? "")));
        }
    }
}
