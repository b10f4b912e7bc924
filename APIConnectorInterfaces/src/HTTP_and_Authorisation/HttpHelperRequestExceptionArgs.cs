using System;
using System.Net;

namespace APIConnectorInterfaces.HTTP_and_Authorisation
{
    /// <summary>
    /// A failed attempt of a request, for a handler that may cancel the retries still to come.
    /// </summary>
    public class HttpHelperRequestExceptionArgs : EventArgs
    {
        public HttpHelperRequestExceptionArgs(Exception exception, int attempt, WebResponse webResponse)
        {
            Exception = exception;
            Attempt = attempt;
            WebResponse = webResponse;
        }

        public Exception Exception { get; }
        /// <summary>
        /// 1 for the first attempt.
        /// </summary>
        public int Attempt { get; }
        public WebResponse WebResponse { get; }
        public bool CancelFutureRetries { get; set; }
    }
}
