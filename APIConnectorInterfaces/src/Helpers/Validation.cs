using System;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;

namespace APIConnectorInterfaces.Helpers
{
    /// <summary>
    /// Checks of URLs that a parameter gives.
    /// </summary>
    public static class Validation
    {
        /// <summary>
        /// An absolute http or https URL.
        /// </summary>
        public static bool IsHttpOrHttps(this string url)
        {
            Uri uri;
            return Uri.TryCreate(url?.Trim(), UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Refuses a URL of this machine, naming the parameter (key) that gave it.
        /// </summary>
        public static void ValidateUrlIsNotLocalhost(this string key, string url)
        {
            try
            {
                new BlockLocalhostUrlValidationRule().Validate(url);
            }
            catch (APIConnectorException ex)
            {
                throw new APIConnectorInvalidParameterException(ex.Message, key, null);
            }
        }
    }
}
