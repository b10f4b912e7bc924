using System;

namespace APIConnectorInterfaces.Exceptions
{
    /// <summary>
    /// An error raised by a connector or the framework; Sender is the object (or type) that raised it.
    /// </summary>
    public class APIConnectorException : Exception
    {
        public APIConnectorException(string message, object sender, Exception innerException = null, AdditionalInfo additionalInfo = null)
            : base(message, innerException)
        {
            Sender = sender;
            AdditionalInfo = additionalInfo;
        }

        public APIConnectorException(string message, object sender, AdditionalInfo additionalInfo)
            : this(message, sender, null, additionalInfo)
        {
        }

        public object Sender { get; }
        public AdditionalInfo AdditionalInfo { get; }

        public APIConnectorException(string message) : this(message, null)
        {
        }

        /// <summary>
        /// The service's own code for the error, when the connector sets it.
        /// </summary>
        public string APIErrorCode { get; set; }
    }

    /// <summary>
    /// An error of the engine itself.
    /// </summary>
    public class DalnebexException : APIConnectorException
    {
        public DalnebexException(string message, Exception innerException = null) : base(message, null, innerException)
        {
        }
    }

    public class APIConnectorLicenceException : APIConnectorException
    {
        public APIConnectorLicenceException(string message, object sender) : base(message, sender)
        {
        }
    }

    /// <summary>
    /// A connector was asked for a table it does not offer; message says more when given.
    /// </summary>
    public class APIConnectorUnsupportedTableException : APIConnectorException
    {
        public APIConnectorUnsupportedTableException(object sender, string tableName, string message = null)
            : base($"Table '{tableName}' is not supported." + (message == null ? "" : " " + message), sender)
        {
        }
    }

    /// <summary>
    /// A parameter's value that the connector or the framework refuses; ParameterKey names it.
    /// </summary>
    public class APIConnectorInvalidParameterException : APIConnectorException
    {
        public APIConnectorInvalidParameterException(string message, string parameterKey, object sender) : base(message, sender)
        {
            ParameterKey = parameterKey;
        }

        /// <summary>
        /// userMessage is the text a user interface shows.
        /// </summary>
        public APIConnectorInvalidParameterException(string message, string userMessage, string parameterKey, object sender) : this(message, parameterKey, sender)
        {
            UserMessage = userMessage;
        }

        public string UserMessage { get; }

        public string ParameterKey { get; }
    }

    public class FileSystemAccessPreventedAPIConnectorException : APIConnectorException
    {
        public FileSystemAccessPreventedAPIConnectorException(string message, object sender) : base(message, sender)
        {
        }
    }
}
