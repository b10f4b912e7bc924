using System.Collections.Generic;
using System.Linq;
using APIConnectorInterfaces.Helpers;

namespace APIConnectorInterfaces.HTTP_and_Authorisation
{
    /// <summary>
    /// A request URL whose query parameters can be set one at a time, e.g. each page's pageToken:
    /// SetQueryParam replaces a parameter already there (or adds it) and GetUrl builds the URL.
    /// </summary>
    public class APIQuery
    {
        private readonly string _urlWithoutQuery;
        /// <summary>
        /// Names and URL-encoded values, in their order.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _params = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// url may hold a query already; its parameters are kept as given.
        /// </summary>
        public APIQuery(string url)
        {
            var q = url.IndexOf('?');
            _urlWithoutQuery = q < 0 ? url : url.Substring(0, q);
            if (q < 0) return;
            foreach (var pair in url.Substring(q + 1).Split('&').Where(p => p.Length > 0))
            {
                var eq = pair.IndexOf('=');
                _params.Add(eq < 0 ? new KeyValuePair<string, string>(pair, "") : new KeyValuePair<string, string>(pair.Substring(0, eq), pair.Substring(eq + 1)));
            }
        }

        public APIQuery SetQueryParam(string name, string value)
        {
            var encoded = new KeyValuePair<string, string>(name, Web.UrlEncode(value));
            var i = _params.FindIndex(p => p.Key == name);
            if (i < 0) _params.Add(encoded); else _params[i] = encoded;
            return this;
        }

        public string GetUrl()
        {
            return _params.Count == 0 ? _urlWithoutQuery : _urlWithoutQuery + "?" + string.Join("&", _params.Select(p => p.Key + "=" + p.Value));
        }
    }
}
