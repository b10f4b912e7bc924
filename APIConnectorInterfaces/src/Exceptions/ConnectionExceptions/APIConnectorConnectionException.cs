using System;

namespace APIConnectorInterfaces.Exceptions.ConnectionExceptions
{
    /// <summary>
    /// A connector could not reach or sign in to its service.
    /// </summary>
    public class APIConnectorConnectionException : APIConnectorException
    {
        public APIConnectorConnectionException(string message, object sender, Exception innerException = null)
            : base(message, sender, innerException)
        {
        }
    }
}
