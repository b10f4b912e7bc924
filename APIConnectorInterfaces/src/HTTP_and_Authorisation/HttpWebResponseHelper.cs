using System.Collections.Generic;
using System.IO;
using System.Net;
using APIConnectorInterfaces.Helpers;

namespace APIConnectorInterfaces.HTTP_and_Authorisation
{
    public static class HttpWebResponseHelper
    {
        /// <summary>
        /// The name=value pairs of a form-encoded response body (e.g. an OAuth 1.0a token answer), decoded.
        /// </summary>
        public static Dictionary<string, string> ParseResponse(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return new Dictionary<string, string>(Web.ParseQueryString(reader.ReadToEnd(), false).EXT_ToDictionary());
            }
        }
    }
}
