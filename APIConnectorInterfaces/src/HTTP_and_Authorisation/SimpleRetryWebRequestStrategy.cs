using System;

namespace APIConnectorInterfaces.HTTP_and_Authorisation
{
    /// <summary>
    /// Retries as the connector's function says: it is given each failure, may wait, and returns
    /// true to try again.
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
