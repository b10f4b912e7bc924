using System;
using System.Linq;
using System.Net;
using APIConnectorInterfaces.Exceptions;

namespace APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules
{
    // Each rule refuses a value with an APIConnectorInvalidParameterException without a key;
    // ParameterSimple names its parameter in the message and the key.

    /// <summary>
    /// The value has at most maxLength characters.
    /// </summary>
    public class LengthValidationRule : IValidationRule
    {
        private readonly int _maxLength;

        public LengthValidationRule(int maxLength)
        {
            _maxLength = maxLength;
        }

        public void Validate(string value)
        {
            if (value != null && value.Length > _maxLength)
            {
                throw new APIConnectorInvalidParameterException($"must be at most {_maxLength} characters long.", null, this);
            }
        }
    }

    /// <summary>
    /// The value is made of the digits 0-9 alone, e.g. an id.
    /// </summary>
    public class NumericValidationRule : IValidationRule
    {
        public void Validate(string value)
        {
            if (!string.IsNullOrEmpty(value) && !value.All(c => c >= '0' && c <= '9'))
            {
                throw new APIConnectorInvalidParameterException("must be made of digits only.", null, this);
            }
        }
    }

    /// <summary>
    /// The value is an absolute http or https URL; https only when httpsOnly is set.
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
                throw new APIConnectorInvalidParameterException(_httpsOnly ? "must be an https URL." : "must be an http or https URL.", null, this);
            }
        }
    }

    /// <summary>
    /// When block is set, the value is a URL whose host is not this machine (localhost or a
    /// loopback address).
    /// </summary>
    public class BlockLocalhostUrlValidationRule : IValidationRule
    {
        private readonly bool _block;

        public BlockLocalhostUrlValidationRule(bool block = true)
        {
            _block = block;
        }

        public void Validate(string value)
        {
            Uri uri;
            IPAddress ip;
            if (_block && Uri.TryCreate(value, UriKind.Absolute, out uri) &&
                (uri.IsLoopback || uri.Host.EXT_AreSameLetters("localhost") || (IPAddress.TryParse(uri.Host.Trim('[', ']'), out ip) && IPAddress.IsLoopback(ip))))
            {
                throw new APIConnectorInvalidParameterException("may not point at this machine.", null, this);
            }
        }
    }
}
