using System;
using System.Linq;
using System.Threading;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation;

/// <summary>
/// Retries a Graph API call that failed with an error Facebook marks as transient (is_transient, or
/// codes 1 and 2: unknown and service errors) or with a rate limit (codes 4, 17, 32, 341 and 613),
/// up to MAX_RETRIES times, waiting one second before the first retry and twice as long before each
/// next one. Any other failure, and one without a Graph error in its body, is not retried.
/// </summary>
class FacebookRetryStrategy : IRetryWebRequestStrategy
{
    const int MAX_RETRIES = 3;
    static readonly int[] TRANSIENT_CODES = { 1, 2 };
    static readonly int[] RATE_LIMIT_CODES = { 4, 17, 32, 341, 613 };

    int _retries;

    public bool ShouldRetry(TimeSpan elapsed, Exception ex)
    {
        var body = WebExceptionDetails.FindAndParseWebException(ex)?.ResponseBody;
        if (_retries >= MAX_RETRIES || string.IsNullOrEmpty(body) || !body.TrimStart().StartsWith("{"))
            return false;

        var error = Json.FromJson<GraphErrorResponse>(body)?.error;
        if (error == null || !(error.is_transient == true || TRANSIENT_CODES.Contains(error.code) || RATE_LIMIT_CODES.Contains(error.code)))
            return false;

        Thread.Sleep(1000 << _retries++);
        return true;
    }

    class GraphErrorResponse
    {
        public GraphError error { get; set; }
    }

    class GraphError
    {
        public int code { get; set; }
        public bool? is_transient { get; set; }
    }
}
