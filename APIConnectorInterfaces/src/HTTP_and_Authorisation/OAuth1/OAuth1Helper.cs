using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using APIConnectorInterfaces.Helpers;

namespace APIConnectorInterfaces.HTTP_and_Authorisation.OAuth1
{
    /// <summary>
    /// Signs requests for one consumer key and secret as OAuth 1.0a (RFC 5849) specifies, with
    /// HMAC-SHA1: the Authorization header carries the oauth_* parameters and a signature over the
    /// method, the URL and every query and form parameter, keyed by the consumer secret and the token
    /// secret. Requests go through the proxy of the global settings.
    /// </summary>
    public class OAuth1Helper
    {
        private static readonly RFC3986Encoder Encoder = new RFC3986Encoder();

        private readonly string _consumerKey;
        private readonly string _consumerSecret;

        public OAuth1Helper(string consumerKey, string consumerSecret)
        {
            _consumerKey = consumerKey;
            _consumerSecret = consumerSecret;
        }

        /// <summary>
        /// The header of the temporary-credentials (request token) step, which names the callback.
        /// </summary>
        public string BuildHeader(string method, string url, string callback)
        {
            return BuildHeader(method, url, null, null, new Dictionary<string, string> { { "oauth_callback", callback } }, null);
        }

        /// <summary>
        /// The header of a request signed with a token; url may carry a query, which is signed too.
        /// </summary>
        public string BuildHeader(string method, string url, string token, string tokenSecret)
        {
            return BuildHeader(method, url, token, tokenSecret, new Dictionary<string, string>(), null);
        }

        /// <summary>
        /// A request to url with the parameters as its query and formParams as its form body, signed
        /// with the token.
        /// </summary>
        public HttpWebRequest CreateRequest(string method, string url, IDictionary<string, string> unencodedUrlParams, IDictionary<string, string> formParams, string token, string tokenSecret)
        {
            var query = Join(unencodedUrlParams, "&", "{0}={1}");
            var fullUrl = query.Length == 0 ? url : url + (url.Contains("?") ? "&" : "?") + query;
            var request = Web.CreateWebRequestWithProxyAndOtherDefaults(fullUrl);
            request.Method = method;
            request.Headers[HttpRequestHeader.Authorization] = BuildHeader(method, fullUrl, token, tokenSecret, new Dictionary<string, string>(), formParams);
            if (formParams != null && formParams.Count > 0)
            {
                request.ContentType = "application/x-www-form-urlencoded";
                WriteBody(request, Join(formParams, "&", "{0}={1}"));
            }
            else if (method != "GET" && method != "DELETE")
            {
                request.ContentLength = 0;
            }
            return request;
        }

        /// <summary>
        /// Sends a request with the given Authorization header and, when given, content as its body.
        /// An error status is returned as the response, for the caller to check.
        /// </summary>
        public static HttpWebResponse SendRequest(string url, string method, string header, string content = null)
        {
            var request = Web.CreateWebRequestWithProxyAndOtherDefaults(url);
            request.Method = method;
            request.Headers[HttpRequestHeader.Authorization] = header;
            if (content != null || method != "GET")
            {
                WriteBody(request, content ?? "");
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                return (HttpWebResponse)ex.Response;
            }
        }

        private string BuildHeader(string method, string url, string token, string tokenSecret, IDictionary<string, string> extraOAuthParams, IDictionary<string, string> formParams)
        {
            var oauth = new Dictionary<string, string>(extraOAuthParams)
            {
                { "oauth_consumer_key", _consumerKey },
                { "oauth_nonce", Guid.NewGuid().ToString("N") },
                { "oauth_signature_method", "HMAC-SHA1" },
                { "oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString() },
                { "oauth_version", "1.0" },
            };
            if (!string.IsNullOrEmpty(token))
            {
                oauth.Add("oauth_token", token);
            }
            var uri = new Uri(url);
            var signed = oauth.Concat(Web.ParseQueryString(uri.Query, false).EXT_ToDictionary()).Concat(formParams ?? new Dictionary<string, string>());
            var parameters = string.Join("&", signed.Select(p => new { Key = Encoder.Encode(p.Key), Value = Encoder.Encode(p.Value) })
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            var baseUrl = uri.Scheme + "://" + uri.Host + (uri.IsDefaultPort ? "" : ":" + uri.Port) + uri.AbsolutePath;
            var baseString = method.ToUpperInvariant() + "&" + Encoder.Encode(baseUrl) + "&" + Encoder.Encode(parameters);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encoder.Encode(_consumerSecret) + "&" + Encoder.Encode(tokenSecret ?? ""))))
            {
                oauth.Add("oauth_signature", Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))));
            }
            return "OAuth " + Join(oauth, ", ", "{0}=\"{1}\"");
        }

        private static string Join(IDictionary<string, string> parameters, string separator, string format)
        {
            return string.Join(separator, (parameters ?? new Dictionary<string, string>()).Select(p => string.Format(format, Encoder.Encode(p.Key), Encoder.Encode(p.Value))));
        }

        private static void WriteBody(HttpWebRequest request, string content)
        {
            var body = Encoding.UTF8.GetBytes(content);
            request.ContentLength = body.Length;
            if (body.Length == 0)
            {
                return;
            }
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
        }
    }
}
