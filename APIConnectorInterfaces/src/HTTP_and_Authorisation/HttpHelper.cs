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
        IHttpHelperBasicResponse MakeRequest(eHTTPMethod method, string url, object enclosedEntityStringOrByteArray, object state);
    }

    public interface IHttpHelperBasicResponse : IDisposable
    {
        HttpStatusCode StatusCode { get; }
        string ContentType { get; }
        WebHeaderCollection Headers { get; }
        CookieContainer Cookies { get; }
        string ReadString();
        byte[] ReadBytes();
        /// <summary>
        /// The body read in the given encoding, or in the response's own when null.
        /// </summary>
        string ReadString(Encoding encoding);
        /// <summary>
        /// The value of the response header of that name; null when absent.
        /// </summary>
        string ResponseHeader(string name);
        /// <summary>
        /// The response, whose stream gives the body.
        /// </summary>
        WebResponse Response { get; }
    }

    /// <summary>
    /// A response whose body is read in full when it is made, so the connection is freed at once.
    /// </summary>
    public class HttpHelperBasicResponse : IHttpHelperBasicResponse
    {
        private readonly byte[] _body;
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
            using (response)
            using (var ms = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(ms);
                _body = ms.ToArray();
            }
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

        public string ReadString() => _encoding.GetString(_body);

        public byte[] ReadBytes() => _body;

        public string ReadString(Encoding encoding) => (encoding ?? _encoding).GetString(_body);

        public string ResponseHeader(string name) => Headers?[name];

        /// <summary>
        /// The body is read already: the response given is one whose stream reads it from memory.
        /// </summary>
        public WebResponse Response => new BufferedWebResponse(this);

        /// <summary>
        /// Nothing to free: the response was closed once its body was read.
        /// </summary>
        public void Dispose()
        {
        }

        private class BufferedWebResponse : WebResponse
        {
            private readonly HttpHelperBasicResponse _owner;

            public BufferedWebResponse(HttpHelperBasicResponse owner)
            {
                _owner = owner;
            }

            public override Stream GetResponseStream() => new MemoryStream(_owner._body, false);
            public override string ContentType => _owner.ContentType;
            public override long ContentLength => _owner._body.Length;
            public override WebHeaderCollection Headers => _owner.Headers;
        }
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
        private int _index;

        public WaitRetryStrategy(int[] waits, int defaultWait)
        {
            _waits = waits ?? new int[0];
            _defaultWait = defaultWait;
        }

        public bool ShouldRetry(TimeSpan elapsed, Exception ex)
        {
            if (_index >= _waits.Length)
            {
                return false;
            }
            var status = WebExceptionDetails.FindAndParseWebException(ex)?.StatusCode;
            if (status != null && (int)status.Value < 500 && (int)status.Value != 429)
            {
                return false;
            }
            var wait = _waits[_index++];
            Thread.Sleep(wait >= 0 ? wait : _defaultWait);
            return true;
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
        public HttpStatusCode? StatusCode { get; private set; }
        public string ContentType { get; private set; }
        public IList<KeyValuePair<string, string>> Headers { get; private set; } = new List<KeyValuePair<string, string>>();
        public string ResponseText { get; private set; }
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
                d.StatusCode = response.StatusCode;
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

        public string GetAsSummaryString(string separator, bool includeResponseText)
        {
            var parts = new List<string> { $"Status={WebException.Status}" };
            if (StatusCode != null) parts.Add($"StatusCode={(int)StatusCode.Value} ({StatusCode.Value})");
            parts.Add($"Message={WebException.Message}");
            if (includeResponseText && !string.IsNullOrEmpty(ResponseText)) parts.Add($"Response={ResponseText}");
            return string.Join(separator, parts);
        }
    }
}
