using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using APIConnectorInterfaces.Interfaces;

namespace APIConnectorInterfaces.Helpers
{
    /// <summary>
    /// Encoding and web request helpers. Requests go through the proxy that the global settings name.
    /// </summary>
    public class Web
    {
        protected Web() { }

        public static string HtmlEncode(string s) => WebUtility.HtmlEncode(s);

        public static string HtmlDecode(string s) => WebUtility.HtmlDecode(s);

        public static string UrlEncode(string s) => s == null ? null : Uri.EscapeDataString(s);

        /// <summary>
        /// True when the URL's host is this machine (localhost or a loopback address).
        /// </summary>
        public static bool IsUriLocalHost(string url)
        {
            Uri uri;
            IPAddress ip;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return false;
            }
            return uri.IsLoopback || (IPAddress.TryParse(uri.Host.Trim('[', ']'), out ip) && IPAddress.IsLoopback(ip));
        }

        /// <summary>
        /// A form body from names and values given in turn, e.g. ("a", "1 2", "b", "3") gives "a=1%202&amp;b=3".
        /// </summary>
        public static string GetHttpPostString(params string[] namesAndValues)
        {
            var pairs = new List<string>();
            for (var i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                pairs.Add(UrlEncode(namesAndValues[i]) + "=" + UrlEncode(namesAndValues[i + 1] ?? ""));
            }
            return string.Join("&", pairs);
        }

        /// <summary>
        /// Parses "?a=1&amp;b=2"; the values are URL-decoded unless leaveEncoded is set.
        /// </summary>
        public static NameValueCollection ParseQueryString(string query, bool leaveEncoded)
        {
            if (!leaveEncoded)
            {
                return HttpUtility.ParseQueryString(query ?? "");
            }
            var nvc = new NameValueCollection();
            foreach (var pair in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                nvc.Add(kv[0], kv.Length > 1 ? kv[1] : "");
            }
            return nvc;
        }

        /// <summary>
        /// The proxy from the global settings when UseProxy is on and an address is set, else none.
        /// </summary>
        public static IWebProxy GetProxy()
        {
            var cfg = Injected.GlobalSettingsMgr;
            if (cfg == null || !cfg.UseProxy || string.IsNullOrEmpty(cfg.proxyAddress))
            {
                return null;
            }
            var parts = new ProxyConfigHelper(cfg);
            var proxy = new WebProxy(parts.Host, parts.Port) { BypassProxyOnLocal = true };
            if (!string.IsNullOrEmpty(parts.Username))
            {
                proxy.Credentials = new NetworkCredential(parts.Username, parts.Password, parts.Domain);
            }
            return proxy;
        }

        public static HttpWebRequest CreateWebRequestWithProxyAndOtherDefaults(string url)
        {
            var w = (HttpWebRequest)WebRequest.Create(url);
            w.Proxy = GetProxy();
            w.UserAgent = CONSTS.ProductName;
            w.CookieContainer = new CookieContainer();
            w.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return w;
        }

        /// <summary>
        /// GETs url and returns the body; configure may change the request before it is sent.
        /// </summary>
        public static string HttpWebRequestGet(string url, CookieContainer cookies = null, Action<HttpWebRequest> configure = null)
        {
            var w = CreateWebRequestWithProxyAndOtherDefaults(url);
            if (cookies != null) w.CookieContainer = cookies;
            configure?.Invoke(w);
            using (var response = w.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// POSTs postData (UTF-8) as contentType, asking for accept, and returns the body; the request
        /// is made by HttpWebRequestGet, whose configure step here writes the body after configure.
        /// </summary>
        public static string HttpWebRequestPost(string url, string postData, string contentType, string accept = null, Action<HttpWebRequest> configure = null)
        {
            return HttpWebRequestGet(url, null, w =>
            {
                configure?.Invoke(w);
                var body = Encoding.UTF8.GetBytes(postData ?? "");
                w.Method = "POST";
                w.ContentType = contentType;
                w.Accept = accept;
                w.ContentLength = body.Length;
                using (var stream = w.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            });
        }

        public static string HttpWebRequestPost(string url, string postData, string contentType) => HttpWebRequestPost(url, postData, contentType, null);
    }
}
