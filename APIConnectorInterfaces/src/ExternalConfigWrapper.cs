using System.Xml;

namespace APIConnectorInterfaces
{
    /// <summary>
    /// The deployment's values for connectors, from the ExternalConfig element's children
    /// ClientID, ClientSecret, RedirectUrl and AllowLocalHostAccess; null (false) when absent.
    /// </summary>
    public class ExternalConfigWrapper
    {
        private readonly XmlElement _xml;

        public ExternalConfigWrapper(XmlElement externalConfig)
        {
            _xml = externalConfig;
        }

        public string CLIENT_ID => Get("ClientID");
        public string CLIENT_SECRET => Get("ClientSecret");
        public string REDIRECT_URL => Get("RedirectUrl");

        /// <summary>
        /// Whether connectors may call this machine (localhost URLs, local servers).
        /// </summary>
        public bool AllowLocalHostAccess => Get("AllowLocalHostAccess").EXT_AreSameLetters("true");

        private string Get(string name) => _xml?[name]?.InnerText;

        /// <summary>
        /// Whether the deployment gives its own OAuth2 client: ClientID, ClientSecret and RedirectUrl.
        /// </summary>
        public bool AreAllOAuth2ValuesPresent()
        {
            return !string.IsNullOrEmpty(CLIENT_ID) && !string.IsNullOrEmpty(CLIENT_SECRET) && !string.IsNullOrEmpty(REDIRECT_URL);
        }
    }
}
