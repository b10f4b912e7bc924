using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace APIConnectorInterfaces.HTTP_and_Authorisation
{
    public enum eHTTPMethod
    {
        GET,
        POST,
        PUT,
        DELETE,
        PATCH,
        HEAD,
    }

    /// <summary>
    /// Makes HTTP requests for a connector, with retries as its strategy decides.
    /// </summary>
    public interface IHttpHelper
    {
        event EventHandler<HttpHelperBeforeRequestEventArgs> ConfigureRequest;
        void SetRetryStrategy(Func<IRetryWebRequestStrategy> getStrategy);
        /// <summary>
        /// The waits (ms) between retries; setting it installs a WaitRetryStrategy.
        /// </summary>
        int[] RequestRetryWaits { get; set; }
        string Get(string url);
        string Get(string url, object state);
        string Post(string url, string postData);
        string Post(string url, string postData, object state);
        IHttpHelperBasicResponse MakeRequest(eHTTPMethod method, string url, object enclosedEntityStringOrByteArray = null, object state = null);
    }

    public interface IHttpHelperBasicResponse : IDisposable
    {
        HttpStatusCode StatusCode { get; }
        string ContentType { get; }
        WebHeaderCollection Headers { get; }
        CookieContainer Cookies { get; }
        /// <summary>
        /// The response itself, its body already read.
        /// </summary>
        WebResponse Response { get; }
        string ReadString();
        /// <summary>
        /// The body in the encoding named (e.g. "utf-8"); null for the response's own.
        /// </summary>
        string ReadString(string encodingName);
        byte[] ReadBytes();

        /// <summary>
        /// The same as Cookies.
        /// </summary>
        CookieContainer CookieContainer { get; }
        /// <summary>
        /// The headers as name and value pairs.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> ResponseHeaders { get; }
        /// <summary>
        /// The value of the response header of that name; null when absent.
        /// </summary>
        string ResponseHeader(string name);
    }

    /// <summary>
    /// A response whose body is read in full when first asked for (ReadString, ReadBytes), and the
    /// connection then freed; a caller may instead read Response's stream itself.
    /// </summary>
    public class HttpHelperBasicResponse : IHttpHelperBasicResponse
    {
        private readonly Lazy<byte[]> _body;
        private readonly Encoding _encoding;

        public HttpHelperBasicResponse(WebResponse response, CookieContainer cookies)
        {
            // Mono refuses to read a disposed response's properties: they are read before it is closed.
            var http = response as HttpWebResponse;
            StatusCode = http?.StatusCode ?? HttpStatusCode.OK;
            ContentType = response.ContentType;
            Headers = response.Headers;
            Cookies = cookies;
            var charset = http?.CharacterSet;
            Response = response;
            _body = new Lazy<byte[]>(() =>
            {
                using (response)
                using (var ms = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(ms);
                    return ms.ToArray();
                }
            });
            try
            {
                _encoding = string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset);
            }
            catch (ArgumentException)
            {
                _encoding = Encoding.UTF8;
            }
        }

        public HttpStatusCode StatusCode { get; }
        public string ContentType { get; }
        public WebHeaderCollection Headers { get; }
        public CookieContainer Cookies { get; }
        public WebResponse Response { get; }

        public string ReadString() => _encoding.GetString(_body.Value);

        public string ReadString(string encodingName) => encodingName == null ? ReadString() : Encoding.GetEncoding(encodingName).GetString(_body.Value);

        public byte[] ReadBytes() => _body.Value;

        public CookieContainer CookieContainer => Cookies;

        public IEnumerable<KeyValuePair<string, string>> ResponseHeaders => Headers.AllKeys.Select(k => new KeyValuePair<string, string>(k, Headers[k]));

        public string ResponseHeader(string name) => Headers?[name];

        /// <summary>
        /// Frees the connection of a response whose body was not read.
        /// </summary>
        public void Dispose() => Response.Dispose();
    }

    public class HttpHelperBeforeRequestEventArgs : EventArgs
    {
        public HttpHelperBeforeRequestEventArgs(HttpWebRequest webRequest, int attemptNumber, object state)
        {
            WebRequest = webRequest;
            AttemptNumber = attemptNumber;
            State = state;
        }

        public HttpWebRequest WebRequest { get; }
        public int AttemptNumber { get; }
        public object State { get; }

        /// <summary>
        /// Sends "Authorization: Basic base64(userName:password)".
        /// </summary>
        public void SetBasicAuthentication(string userName, string password)
        {
            WebRequest.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
        }
    }

    /// <summary>
    /// Sees each request before it is sent and may answer it itself (non-null), e.g. to record or
    /// replay traffic; then sees the response.
    /// </summary>
    public interface IApiRequestInterceptor
    {
        IHttpHelperBasicResponse OnBeforeRunningHTTPRequest(eHTTPMethod method, string url, object postData, object state, HttpWebRequest request, int attempt);
        void OnAfterRunningHTTPRequest(eHTTPMethod method, string url, object postData, object state, int attempt, IHttpHelperBasicResponse response);
    }

    public interface IRetryWebRequestStrategy
    {
        /// <summary>
        /// Called after a failed attempt; true to try again. May wait before returning.
        /// </summary>
        bool ShouldRetry(TimeSpan elapsed, Exception ex);
    }

    public class DontRetry : IRetryWebRequestStrategy
    {
        public static readonly Func<IRetryWebRequestStrategy> DONT_RETRY_FUNC = () => new DontRetry();

        public bool ShouldRetry(TimeSpan elapsed, Exception ex) => false;
    }

    /// <summary>
    /// Retries once per entry of waits, sleeping that many ms first; only failures without an
    /// HTTP status (network errors) or with a 5xx/429 status are retried.
    /// </summary>
    public class WaitRetryStrategy : IRetryWebRequestStrategy
    {
        private readonly int[] _waits;
        private readonly int _defaultWait;
        private readonly Func<WebExceptionDetails, bool> _retryIf;
        private int _index;

        public WaitRetryStrategy(int[] waits, int defaultWait)
        {
            _waits = waits ?? new int[0];
            _defaultWait = defaultWait;
        }

        /// <summary>
        /// Here retryIf decides for failures with an HTTP response, in place of the status rule.
        /// </summary>
        public WaitRetryStrategy(int[] waits, Func<WebExceptionDetails, bool> retryIf) : this(waits, 0)
        {
            _retryIf = retryIf;
        }

        public bool ShouldRetry(TimeSpan elapsed, Exception ex)
        {
            if (_index >= _waits.Length)
            {
                return false;
            }
            var details = WebExceptionDetails.FindAndParseWebException(ex);
            var status = details?.StatusCode;
            if (_retryIf != null && status != null ? !_retryIf(details) : status != null && (int)status.Value < 500 && (int)status.Value != 429)
            {
                return false;
            }
            var wait = _waits[_index++];
            Thread.Sleep(wait >= 0 ? wait : _defaultWait);
            return true;
        }

        /// <summary>
        /// Google's exponential back-off (1, 2, 4, 8 and 16 s, each with up to a second more at
        /// random): network errors, 5xx and 429 are retried, and the failures retryAlsoIf accepts.
        /// </summary>
        public static IRetryWebRequestStrategy GetGoogleExponentialStrategy(Func<WebExceptionDetails, bool> retryAlsoIf)
        {
            var random = new Random();
            var waits = new[] { 1000, 2000, 4000, 8000, 16000 }.Select(w => w + random.Next(1000)).ToArray();
            return new WaitRetryStrategy(waits, d => d.StatusCode >= 500 || d.StatusCode == 429 || retryAlsoIf(d));
        }
    }

    /// <summary>
    /// The details of a WebException found in an exception or its inner exceptions: status,
    /// headers and the body of the error response.
    /// </summary>
    public class WebExceptionDetails
    {
        private const string RESPONSE_TEXT_KEY = "WebExceptionDetails.ResponseText";

        public WebException WebException { get; private set; }
        public int? StatusCode => (int?)HttpStatusCode;
        public HttpStatusCode? HttpStatusCode { get; private set; }
        public string ContentType { get; private set; }
        public IList<KeyValuePair<string, string>> Headers { get; private set; } = new List<KeyValuePair<string, string>>();
        public string ResponseText { get; private set; }
        public string ResponseBody => ResponseText;
        public string Url { get; private set; }

        /// <summary>
        /// Null when no WebException is found.
        /// </summary>
        public static WebExceptionDetails FindAndParseWebException(Exception ex)
        {
            while (ex != null && !(ex is WebException))
            {
                ex = ex.InnerException;
            }
            var we = ex as WebException;
            if (we == null)
            {
                return null;
            }
            var d = new WebExceptionDetails { WebException = we };
            var response = we.Response as HttpWebResponse;
            if (response != null)
            {
                d.HttpStatusCode = response.StatusCode;
                d.ContentType = response.ContentType;
                d.Url = response.ResponseUri?.ToString();
                d.Headers = response.Headers.AllKeys.Select(k => new KeyValuePair<string, string>(k, response.Headers[k])).ToList();
                // The body can be read only once, so it is kept with the exception for later readers.
                if (!we.Data.Contains(RESPONSE_TEXT_KEY))
                {
                    try
                    {
                        using (var sr = new StreamReader(response.GetResponseStream()))
                        {
                            we.Data[RESPONSE_TEXT_KEY] = sr.ReadToEnd();
                        }
                    }
                    catch (Exception)
                    {
                        we.Data[RESPONSE_TEXT_KEY] = "";
                    }
                }
                d.ResponseText = (string)we.Data[RESPONSE_TEXT_KEY];
            }
            return d;
        }

        public string GetAsSummaryString()
        {
            return GetAsSummaryString(" ", true);
        }

        public string GetAsSummaryString(string separator, bool includeResponseText = true)
        {
            var parts = new List<string> { $"Status={WebException.Status}" };
            if (HttpStatusCode != null) parts.Add($"StatusCode={StatusCode.Value} ({HttpStatusCode.Value})");
            parts.Add($"Message={WebException.Message}");
            if (includeResponseText && !string.IsNullOrEmpty(ResponseText)) parts.Add($"Response={ResponseText}");
            return string.Join(separator, parts);
        }

        /// <summary>
        /// The summary of the WebException within ex (with the response), else ex's message.
        /// </summary>
        public static string GetBestErrorString(Exception ex, string separator)
        {
            var details = FindAndParseWebException(ex);
            return details != null ? details.GetAsSummaryString(separator, true) : ex.Message;
        }

        /// <summary>
        /// The value of the error response's header of that name; null when absent.
        /// </summary>
        public string ResponseHeader(string name)
        {
            return Headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).FirstOrDefault();
        }

        /// <summary>
        /// The same, with the exception's help link (when it has one) unless excludeHelpUrl.
        /// </summary>
        public string GetAsSummaryString(string separator, bool excludeHelpUrl, bool includeResponseText = true)
        {
            var summary = GetAsSummaryString(separator, includeResponseText);
            return excludeHelpUrl || string.IsNullOrEmpty(WebException.HelpLink) ? summary : summary + separator + $"HelpUrl={WebException.HelpLink}";
        }

        private WebExceptionDetails()
        {
        }

        /// <summary>
        /// The details of webException, read as FindAndParseWebException reads them.
        /// </summary>
        public WebExceptionDetails(WebException webException)
        {
            var d = FindAndParseWebException(webException);
            WebException = d.WebException;
            HttpStatusCode = d.HttpStatusCode;
            ContentType = d.ContentType;
            Headers = d.Headers;
            ResponseText = d.ResponseText;
            Url = d.Url;
        }
    }
}
