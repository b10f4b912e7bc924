using System;
using APIConnectorInterfaces.Exceptions;

namespace APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules
{
    /// <summary>
    /// The value must be an absolute http or https URL; https only when httpsOnly is set.
    /// </summary>
    public class HttpHttpsValidationRule : IValidationRule
    {
        private readonly bool _httpsOnly;

        public HttpHttpsValidationRule(bool httpsOnly)
        {
            _httpsOnly = httpsOnly;
        }

        public void Validate(string value)
        {
            Uri uri;
            if (!Uri.TryCreate(value, UriKind.Absolute, out uri) || !(uri.Scheme == Uri.UriSchemeHttps || (!_httpsOnly && uri.Scheme == Uri.UriSchemeHttp)))
            {
                throw new APIConnectorException($"'{value}' is not an {(_httpsOnly ? "https" : "http or https")} URL.", this);
            }
        }
    }
}
