/*
 * Sends HTTP requests with optional retries and, on final failure, throws an APIConnectorException
 * carrying diagnostic details: the attempt count, status code, censored URL, method, response
 * time, content type and non-sensitive response headers. Every public Get, Post and MakeRequest
 * path goes through makeRequestWithRetries, which creates one retry strategy per call and loops up
 * to MAX_TRIES times, calling makeRequest. makeRequest builds a request with proxy defaults,
 * raises ConfigureRequest, lets an injected interceptor replace or observe the request, writes any
 * body and wraps the response. Retrying is off by default and can be turned on with
 * SetRetryStrategy or by assigning RequestRetryWaits; whichever is set last wins.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorEngine.Dalnebex.Connector_Services;

namespace APIConnectorEngine.Dalnebex
{
    /// <summary>
    /// NOTES: 
    /// 
    /// Service Proivders deserve the best error messages they can get. A DALNEBEX coder throwing a WebException from 
    /// HTTP generates a lot of customer support calls we are not able to diagnose, because 
    /// it doesnt help diagnose the error. This class is the work-around for previous idiocy
    /// to include more information in a WebException
    /// </summary>
    internal class HttpHelper : IHttpHelper
    {


        private readonly ILogger _logger;
        /// <summary>
        /// A factory rather than an instance, so each request sequence gets a strategy with its own
        /// state.
        /// </summary>
        private Func<IRetryWebRequestStrategy> createRetryStrategy; //DONT USE THIS DIRECTLY - USE NEW INSTANCES NO MATTER WHAT!
        /// <summary>
        /// When true, the final failure is also logged as an Error before the exception is thrown.
        /// </summary>
        private readonly bool _logFinalErrorInternally;

        /// <summary>
        /// Raised once per attempt with the request, the 1-based attempt number and the caller's
        /// state object.
        /// </summary>
        public event EventHandler<HttpHelperBeforeRequestEventArgs> ConfigureRequest;

        private int[] _RequestRetryWaits;




        internal HttpHelper(ILogger logger, bool logFinalErrorInternally)
        {
            _logger = logger;
            this._logFinalErrorInternally = logFinalErrorInternally;
            // The default strategy never retries, so without configuration each request gets
            // exactly one attempt.
            createRetryStrategy = DontRetry.DONT_RETRY_FUNC;
        }

        public void SetRetryStrategy(Func<IRetryWebRequestStrategy> getStrategy)
        {
            createRetryStrategy = getStrategy;
        }


        /// <summary>
        /// Used in WaitRetryStrategy instantiation.
        /// </summary>
        public int[] RequestRetryWaits
        {
            get { return _RequestRetryWaits; }
            set
            {
                _RequestRetryWaits = value;
                // The lambda captures this array, so the strategy built for the next request uses
                // the new waits. It also discards any factory given earlier through
                // SetRetryStrategy.
                createRetryStrategy = () => new WaitRetryStrategy(value, 500);//refresh the createRetryStrategy after changing the values
            }
        }

        #region IHttpHelper methods

        string IHttpHelper.Get(string url)
        {
            return ((IHttpHelper)this).Get(url, null);
        }

        string IHttpHelper.Post(string url, string postData)
        {
            return ((IHttpHelper)this).Post(url, postData, null);
        }

        string IHttpHelper.Get(string url, object state)
        {
            // An empty string body is treated by makeRequest as no body, so a GET writes nothing
            // to the request stream.
            var response = makeRequestWithRetries(eHTTPMethod.GET, url, "", state);
            return response.ReadString();
        }

        string IHttpHelper.Post(string url, string postData, object state)
        {
            var response = makeRequestWithRetries(eHTTPMethod.POST, url, postData, state);
            return response.ReadString();
        }

        IHttpHelperBasicResponse IHttpHelper.MakeRequest(eHTTPMethod method, string url, object enclosedEntityStringOrByteArray, object state)
        {
            return makeRequestWithRetries(method, url, enclosedEntityStringOrByteArray, state);
        }
        #endregion


        /// <summary>
        /// A hard cap of six attempts that applies whatever the strategy says.
        /// </summary>
        private readonly int MAX_TRIES = 6;
        private IHttpHelperBasicResponse makeRequestWithRetries(eHTTPMethod method, string url, object postData, object state)
        {
            // Created once per call and shared across all its attempts, so a strategy can count
            // attempts or back off between them.
            var tryStrategy = createRetryStrategy();
            for (var tryNum = 0; tryNum < MAX_TRIES; tryNum++)
            {
                var currentAttempt = tryNum + 1;
                // A new stopwatch per attempt, so both the logged responseTime and the elapsed
                // time passed to ShouldRetry cover only the failing attempt.
                var sw = new Stopwatch();
                try
                {
                    sw.Start();
                    return makeRequest(method, url, postData, state, currentAttempt);
                }

                catch (Exception ex)
                {
                    var responseTime = sw.Elapsed.TotalMilliseconds;
                    // Only failures that can be traced to a web exception are retried or enriched.
                    // Any other exception is rethrown unchanged on its first occurrence.
                    var wed = WebExceptionDetails.FindAndParseWebException(ex);

                    //we don't know how to generate this exceptin so any assumptions about things like HTTP status codes, etc might not be true.
                    if (wed == null)
                    {
                        throw;
                    }

                    // Builds the diagnostic bag only when something is logged or thrown. It
                    // captures this attempt's number and response time.
                    Func<WebExceptionDetails, AdditionalInfo> parseWebExceptionToAdditionalInfo = (exWed) =>
                    {
                        var ai = new AdditionalInfo()
                            .Add("attempt", currentAttempt)
                            .Add("maxAttempts", MAX_TRIES)
                            .Add("StatusCode", exWed.StatusCode?.ToString() ?? "NULL")
                            .Add("url", url.CensorCommonSensitiveUrlParams())
                            .Add("method", method)
                            .Add("responseTime", responseTime.FormatToPointDecimal())
                            .Add("responseContentType", wed.ContentType);

                        foreach (KeyValuePair<string, string> header in exWed.Headers)
                        {
                            // Headers whose names match an entry in SENSITIVE_HTTP_HEADERS under
                            // EXT_AreSameLetters are left out of the diagnostics.
                            bool contains = CONSTS.SENSITIVE_HTTP_HEADERS.Any(a => a.EXT_AreSameLetters(header.Key));

                            if (!contains) ai.Add($"HTTPHeader_{header.Key}", header.Value);
                        }

                        return ai;
                    };

                    // With MAX_TRIES 6, tryNum runs 0 to 5, so isLast is true only on the sixth
                    // attempt.
                    var isLast = (tryNum == MAX_TRIES - 1);

                    var shouldRetry = false;
                    // An exception thrown by the strategy is logged as a warning and counts as
                    // do-not-retry, so a faulty strategy ends the loop instead of masking the HTTP
                    // error.
                    if (!isLast) //always break after no more tries
                    {
                        try
                        {
                            shouldRetry = tryStrategy.ShouldRetry(sw.Elapsed, ex);
                            _logger.Trace(this, $"{tryStrategy.GetType().Name} returned shouldRetry={shouldRetry} for {wed.GetAsSummaryString()}.");
                        }
                        catch (Exception retryEx)
                        {
                            _logger.Warn(this, retryEx, $"{tryStrategy.GetType().Name} errored for {wed.GetAsSummaryString()}.");
                            shouldRetry = false;
                        }
                    }

                    var message = $"Failed on attempt {currentAttempt} to {method}.";

                    // For example, if the strategy declines after a failed second GET, the
                    // exception reads "Failed on attempt 2 to GET. (inner message)" and wraps the
                    // original exception.
                    if (isLast || !shouldRetry)
                    {


                        if (_logFinalErrorInternally)
                        {
                            var messageFinal = message;
                            if (wed != null) messageFinal += " " + wed.GetAsSummaryString();
                            _logger.Error(this, ex, messageFinal, parseWebExceptionToAdditionalInfo(wed));
                        }


                        // The info bag is rebuilt for the exception even when it was already built
                        // for the error log above.
                        var v = parseWebExceptionToAdditionalInfo(wed);
                        throw new APIConnectorException($"{message} ({ex.Message})", this, ex, v);
                    }
                    else
                    {

                        var messageFinal = $"{message} Will try again.";
                        if (wed != null) messageFinal += " " + wed.GetAsSummaryString();

                        // The retry path only logs a warning and moves to the next attempt. Any
                        // waiting is up to the strategy inside ShouldRetry.
                        _logger.Warn(this, ex, messageFinal, parseWebExceptionToAdditionalInfo(wed));
                    }

                    continue;
                }
            }

            //This should never happen:
            var ai = new AdditionalInfo()
                .Add("url", url.CensorCommonSensitiveUrlParams())
                .Add("method", method);

            throw new APIConnectorException("THIS SHOULD NEVER BE REACHED: Failed on all attempts to " + method, this, ai);
        }



        private IHttpHelperBasicResponse makeRequest(eHTTPMethod method, string url, object postData, object state, int attempt)
        {
            var w = Web.CreateWebRequestWithProxyAndOtherDefaults(url);

            // Handlers run before Method is set, so a Method assigned by a handler is overwritten
            // on the next line.
            configureWebRequest(w, state, attempt);
            w.Method = method.ToString();



            // A non-null result from the interceptor is returned in place of a real request. The
            // body is then not sent, and OnAfterRunningHTTPRequest is not called.
            if(Injected.ApiRequestInterceptor!=null)
            {
                var toReturn=Injected.ApiRequestInterceptor.OnBeforeRunningHTTPRequest(method,url,postData,state,w,attempt);
                if (toReturn != null) return toReturn;
            }


            // Strings are UTF-8 encoded, and byte arrays are sent as they are. An empty string,
            // null, or any other type results in no body.
            byte[] bodyBytes = null;
            if (postData != null)
            {
                if (postData is string)
                {
                    if ((string)postData != "") bodyBytes = Encoding.UTF8.GetBytes((string)postData);
                }
                else if (postData is byte[])
                    bodyBytes = (byte[])postData;
            }


            var sw = Stopwatch.StartNew();



            IHttpHelperBasicResponse toReturnOnAfterWards=null;

            _logger.LogToTestOnly(this, $"About to make attempt {attempt} to {method} to {url.CensorCommonSensitiveUrlParams()}");
            // ContentLength is the byte count, not the character count: "héllo" has 5 characters
            // but encodes to 6 bytes.
            if (bodyBytes != null && bodyBytes.Length != 0)
            {


                //// 'Add the post data to the web request
                w.ContentLength = bodyBytes.Length;
                using (var requestStream = w.GetRequestStream())
                {
                    requestStream.Write(bodyBytes, 0, bodyBytes.Length);
                    requestStream.Close();

                    // The response is requested after the body is written and closed, and it is
                    // wrapped together with the request's CookieContainer.
                    toReturnOnAfterWards=  new HttpHelperBasicResponse(w.GetResponse(), w.CookieContainer);
                }
            }
            else
            {
                toReturnOnAfterWards =new HttpHelperBasicResponse(w.GetResponse(), w.CookieContainer);
            }

            // The after-hook only runs when a real response was obtained. A thrown WebException
            // skips it and goes to the retry loop.
            if (Injected.ApiRequestInterceptor != null)
            {
                Injected.ApiRequestInterceptor.OnAfterRunningHTTPRequest(method, url, postData, state, attempt, toReturnOnAfterWards);
            }
            return toReturnOnAfterWards;
        }



        private void configureWebRequest(HttpWebRequest w, object state, int attemptNumber)
        {
            // The null-conditional invoke skips the event when it has no subscribers.
            ConfigureRequest?.Invoke(this, new HttpHelperBeforeRequestEventArgs(w, attemptNumber, state));
        }

        
    }
}
