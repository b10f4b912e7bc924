using System;

namespace APIConnectorInterfaces.HTTP_and_Authorisation
{
    /// <summary>
    /// Retries when shouldRetry says so for the failure (which may wait before it answers).
    /// </summary>
    public class SimpleRetryWebRequestStrategy : IRetryWebRequestStrategy
    {
        private readonly Func<Exception, bool> _shouldRetry;

        public SimpleRetryWebRequestStrategy(Func<Exception, bool> shouldRetry)
        {
            _shouldRetry = shouldRetry;
        }

        public bool ShouldRetry(TimeSpan elapsed, Exception ex) => _shouldRetry(ex);
    }
}
