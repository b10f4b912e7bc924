using System;

namespace APIConnectorInterfaces.HTTP_and_Authorisation
{
    /// <summary>
    /// Retries while shouldRetry says so; shouldRetry does any waiting itself.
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
