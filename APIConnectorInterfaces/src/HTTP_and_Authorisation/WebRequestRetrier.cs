using System;
using System.Linq;
using System.Threading;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorInterfaces.HTTP_and_Authorisation
{
    /// <summary>
    /// Runs a web call again, after a wait, while it fails with one of the given HTTP status codes
    /// and retries are left; then the last failure is thrown.
    /// </summary>
    public class WebRequestRetrier<T>
    {
        private readonly ILogger _logger;
        private readonly int[] _statusCodes;
        private readonly Func<int, int> _waitBeforeRetry;
        private readonly int _maxRetries;

        private WebRequestRetrier(ILogger logger, int maxRetries, Func<int, int> waitBeforeRetry, int[] statusCodes)
        {
            _logger = logger;
            _maxRetries = maxRetries;
            _waitBeforeRetry = waitBeforeRetry;
            _statusCodes = statusCodes;
        }

        /// <summary>
        /// Up to maxRetries retries, waiting 1, 2, 4... seconds, while the status is one of statusCodes.
        /// </summary>
        public static WebRequestRetrier<T> GetExponentialBackOff(ILogger logger, int maxRetries, params int[] statusCodes)
        {
            return new WebRequestRetrier<T>(logger, maxRetries, retry => 1000 << (retry - 1), statusCodes);
        }

        /// <summary>
        /// One retry after delayMs when the status is statusCode (e.g. 429, too many requests).
        /// </summary>
        public static WebRequestRetrier<T> GetDelayedRetry(ILogger logger, int statusCode, int delayMs)
        {
            return new WebRequestRetrier<T>(logger, 1, retry => delayMs, new[] { statusCode });
        }

        public T Run(Func<T> call)
        {
            for (var retry = 1; ; retry++)
            {
                try
                {
                    return call();
                }
                catch (Exception ex)
                {
                    var status = WebExceptionDetails.FindAndParseWebException(ex)?.StatusCode;
                    if (retry > _maxRetries || status == null || !_statusCodes.Contains(status.Value))
                        throw;
                    var wait = _waitBeforeRetry(retry);
                    _logger?.Warn(this, ex, $"HTTP status {status}: retry {retry} of {_maxRetries} in {wait} ms.");
                    Thread.Sleep(wait);
                }
            }
        }
    }
}
