using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorInterfaces.HTTP_and_Authorisation
{
    /// <summary>
    /// Google's quotaUser query parameter: the user's id, hashed so that it is not sent as it is,
    /// cut to the length Google accepts, so that quota is charged per user.
    /// </summary>
    public class QuotaUser
    {
        private readonly string _paramName;
        private readonly string _value;

        public QuotaUser(IEncryptor encryptor, string paramName, string userId, int maxLength)
        {
            _paramName = paramName;
            var hash = encryptor.Hash(userId ?? "");
            _value = hash.Length > maxLength ? hash.Substring(0, maxLength) : hash;
        }

        /// <summary>
        /// "quotaUser=value", to join to a query with &amp;.
        /// </summary>
        public string GetWithParam()
        {
            return _paramName + "=" + Web.UrlEncode(_value);
        }
    }
}
