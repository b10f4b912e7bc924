namespace MSCRMConnector
{
    using APIConnectorInterfaces.Exceptions;
    using APIConnectorInterfaces.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class checks connection strings to ensure that they are valid.
    /// </summary>
    public class ConnectionStringChecker
    {
        /// <summary>
        /// Whitelisted and duplicate-checked like the other keys, though its value is never read
        /// here.
        /// </summary>
        private static readonly string _RequireNewInstanceKey = "RequireNewInstance"; // 'Require New Instance' is ignored by Dynamics SDK, but Tooling Connector uses it to correctly handle caching
        private static readonly List<string> _AuthTypeKeys = new List<string>() { "AuthenticationType", "AuthType" };
        private static readonly List<string> _UrlKeys = new List<string>() { "ServiceUri", "Service Uri", "Url", "Server" };
        private static readonly List<string> _UserNameKeys = new List<string>() { "UserName", "User Name", "UserId", "User Id" };
        private static readonly string _PasswordKey = "Password";
        private static readonly string _DomainKey = "Domain";

        private static readonly List<string> _whitelistedKeys = new List<string>();
        /// <summary>
        /// The whitelist is built once from the key lists above, so adding a new accepted key to
        /// one of those lists also whitelists it.
        /// </summary>
        static ConnectionStringChecker()
        {
            // Populate the whitelisted keys list
            _whitelistedKeys.Add(_RequireNewInstanceKey);
            _whitelistedKeys.AddRange(_AuthTypeKeys);
            _whitelistedKeys.AddRange(_UrlKeys);
            _whitelistedKeys.AddRange(_UserNameKeys);
            _whitelistedKeys.Add(_PasswordKey);
            _whitelistedKeys.Add(_DomainKey);
        }

        /// <summary>
        /// Compared case-insensitively against the whole configured value.
        /// </summary>
        private static readonly List<string> _whitelistedAuthTypes = new List<string>() { "Office365", "AD", "IFD" };

        private readonly bool _isRunningIntegratedInSense;
        private readonly bool _externalConfigBlocksLocalhost;

        public ConnectionStringChecker(
            bool isRunningIntegratedInSense,
            bool externalConfigBlocksLocalhost)
        {
            _isRunningIntegratedInSense = isRunningIntegratedInSense;
            _externalConfigBlocksLocalhost = externalConfigBlocksLocalhost;
        }

        /// <summary>
        /// This method checks the connection string to ensure that it is valid.  This check
        /// includes:
        /// * checking that only whitelisted keys are used in the connection string
        /// * checking that there are not multiple configurations for one of the connection string components (url, username, authtype, etc)
        /// * checking that the url is https (or http when not integrated in Sense), and not localhost if required
        /// * checking that the authentication type is in the CRM white list
        /// </summary>
        /// <param name="connectionString">The connection string being verified</param>
        /// <exception cref="APIConnectorInvalidParameterException">This method will throw
        /// an APIConnectorInvalidParameterException if any of the checks fail</exception>
        public void CheckConnectionString(string connectionString)
        {
            // A null or empty connection string passes every check without throwing.
            if (!string.IsNullOrEmpty(connectionString))
            {
                // Split on ";" drops empty entries, so "a=1;;b=2" yields two components. Each
                // component is trimmed, but a key is not trimmed again before the "=".
                IEnumerable<string> components = connectionString.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim());

                // Ensure no invalid keys are present
                foreach (string component in components)
                {
                    // A component with no "=" is not checked against the whitelist at all and
                    // passes silently.
                    if (component.Contains("="))
                    {
                        string key = component.Substring(0, component.IndexOf("="));
                        // A component starting with "=" has an empty key and is skipped rather
                        // than rejected.
                        if (!string.IsNullOrEmpty(key))
                        {
                            key = key.Trim();
                            if (!IsWhitelisted(key))
                            {
                                throw new APIConnectorInvalidParameterException(string.Format("The connection string cannot contain '{0}'", key), MSCRMConnector.ConnectionStringKey, this);
                            }
                        }
                    }
                }

                // Ensure that there is not more than one of each connection string component
                CheckForDuplicates(components, _RequireNewInstanceKey);
                CheckForDuplicates(components, _AuthTypeKeys.ToArray());
                CheckForDuplicates(components, _UrlKeys.ToArray());
                CheckForDuplicates(components, _UserNameKeys.ToArray());
                CheckForDuplicates(components, _PasswordKey);
                CheckForDuplicates(components, _DomainKey);
                
                // Check the url
                string configuredUrl = GetConnectionStringValue(components, _UrlKeys.ToArray());
                // The url is optional; when absent or empty, neither the scheme nor the localhost
                // check runs.
                if (!string.IsNullOrEmpty(configuredUrl))
                {
                    configuredUrl = configuredUrl.Trim();
                    
                    string urlKey = "connection string url";
                    // Integrated in Sense only https is accepted; standalone plain http is allowed
                    // too.
                    if (_isRunningIntegratedInSense)
                    {
                        if (!Validation.IsHttps(configuredUrl))
                        {
                            throw new APIConnectorInvalidParameterException(string.Format("The {0} must be https", urlKey), urlKey, this);
                        }
                    }
                    else
                    { // not integrated with Sense
                        if (!Validation.IsHttpOrHttps(configuredUrl))
                        {
                            throw new APIConnectorInvalidParameterException(string.Format("The {0} must be http or https", urlKey), urlKey, this);
                        }
                    }

                    // When integrated in Sense, localhost is always rejected. Otherwise it is
                    // rejected only when the external configuration asks for it.
                    if (_isRunningIntegratedInSense || _externalConfigBlocksLocalhost)
                    {
                        // Check that the configured url doesn't contain localhost
                        Validation.ValidateUrlIsNotLocalhost(urlKey, configuredUrl);
                    }
                }

                string configuredAuthType = GetConnectionStringValue(components, _AuthTypeKeys.ToArray());
                // An absent or empty auth type is not rejected here.
                if (!string.IsNullOrEmpty(configuredAuthType))
                {
                    // Check that the authentication type is valid
                    if (!IsWhitelistedAuthType(configuredAuthType))
                    {
                        throw new APIConnectorInvalidParameterException(string.Format("The authentication type '{0}' is not supported", configuredAuthType), MSCRMConnector.ConnectionStringKey, this);
                    }
                }
            }
        }

        private bool IsWhitelisted(string key)
        {
            // Case-insensitive exact match, so "authtype" is accepted the same as "AuthType".
            return _whitelistedKeys.Any(wlk => wlk.ToLowerInvariant() == key.ToLowerInvariant()
            );
        }

        private void CheckForDuplicates(IEnumerable<string> components, string singleKey)
        {
            CheckForDuplicates(components, new string[] { singleKey });
        }

        private void CheckForDuplicates(IEnumerable<string> components, string[] keys)
        {
            if (ThereAreDuplicates(components, keys))
            {
                throw new APIConnectorInvalidParameterException(string.Format("The connection string should only contain one of: {0}", string.Join(", ", keys)), MSCRMConnector.ConnectionStringKey, this);
            }
        }

        /// <summary>
        /// Returns true when the total number of matches across all synonyms exceeds one, so
        /// "Url=x;Server=y" is rejected as a duplicate.
        /// </summary>
        private bool ThereAreDuplicates(IEnumerable<string> components, params string[] keys)
        {
            int num = 0;
            foreach (string key in keys)
            {
                // Matching is by case-insensitive prefix, so "UserName" and "User Name" each count
                // once, but "UserId" also matches any component starting with "User", such as
                // "UserName=x", giving a count of 2 from one component. Every matching component
                // counts once per key it starts with.
                int numOfMatches = components.Count(c => c.ToLowerInvariant().StartsWith(key.ToLowerInvariant()));
                num += numOfMatches;
            }

            return num > 1;
        }

        private string GetConnectionStringValue(IEnumerable<string> components, params string[] keys)
        {
            foreach (string key in keys)
            {
                // SingleOrDefault throws InvalidOperationException if two components start with
                // the same key; the duplicate checks must run first so that case is reported as
                // the connector's own exception.
                string component = components.SingleOrDefault(c => c.ToLowerInvariant().StartsWith(key.ToLowerInvariant()));
                if (!string.IsNullOrEmpty(component))
                {
                    if (component.Contains("="))
                    {
                        // Takes everything after the first "=", so values containing "=" are kept
                        // whole; "Password=a=b" gives "a=b". An empty value is returned as an
                        // empty string, not null.
                        string value = component.Substring(component.IndexOf("=") + 1);
                        if (!string.IsNullOrEmpty(value))
                        {
                            value = value.Trim();
                        }

                        // Returns the first key in list order that has a component with "="; later
                        // synonyms are not consulted.
                        return value;
                    }
                }
            }

            return null;
        }

        private bool IsWhitelistedAuthType(string authType)
        {
            return _whitelistedAuthTypes.Any(wat => wat.ToLowerInvariant() == authType.ToLowerInvariant()
            );
        }
    }
}
