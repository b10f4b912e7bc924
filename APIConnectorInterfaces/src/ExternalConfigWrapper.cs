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

        /// <summary>
        /// The ExternalConfig element itself, for a connector's own entries; null when there is none.
        /// </summary>
        public XmlElement Config => _xml;

        /// <summary>
        /// The deployment gives the client id, secret and redirect URL of its own OAuth2 app.
        /// </summary>
        public bool AreAllOAuth2ValuesPresent() => !string.IsNullOrEmpty(CLIENT_ID) && !string.IsNullOrEmpty(CLIENT_SECRET) && !string.IsNullOrEmpty(REDIRECT_URL);

        private string Get(string name) => _xml?[name]?.InnerText;
    }
}
