/*
 * Builds the set of services a served connector is handed, with its files rooted under the program
 * folder. One call to Create makes one logger, one settings storer, one cache and one
 * connector-scoped store. The returned delegates hand back those same instances on every call. The
 * connector-and-user store and the API usage tracker are made new on each call. The logger is
 * passed to the settings storer, the cache and the tracker.
 */
using System;
using System.IO;
using System.Xml;
using APIConnectorEngine.Dalnebex;
using APIConnectorEngine.Dalnebex.Connector_Services;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorWeb.Services
{
    /// <summary>
    /// The services a served connector gets, kept in files under the program's folder:
    /// Logs/, Cache/ and APILogs/ (when API calls are logged) each with a folder per connector,
    /// and Settings/&lt;ConnectorId&gt;.xml.
    /// </summary>
    public static class ConnectorServicesCfg
    {
        public static ConnectorCfg Create(string appRoot, string connectorId, XmlElement externalConfig)
        {
            // For example, appRoot C:\App, kind "Logs" and connector Box give C:\App\Logs\Box.
            Func<string, string> dir = kind => Path.Combine(appRoot, kind, connectorId);
            var logger = new XmlFileLogger(dir("Logs"));
            var settings = EncryptedXmlFileSettingsStorer.Create(Path.Combine(appRoot, CONSTS.SettingsRoot, connectorId + ".xml"), logger);
            var cache = new FileBasedCache(dir("Cache"), logger);
            var connectorStore = new InMemoryStore();
            // LogAPICalls is read once, when Create runs. When it is false, the delegate itself is
            // null rather than a delegate that returns null.
            return new ConnectorCfg
            {
                ExternalConfig = externalConfig,
                GetLogger = () => logger,
                GetUserSpecificSettingsStorer = () => settings,
                GetUserSpecificCache = () => cache,
                GetUserSpecificAPICallLogger = Injected.GlobalSettingsMgr.LogAPICalls
                    ? () => new FileBasedAPIUsageTracker(dir("APILogs"), connectorId, logger)
                    : (Func<IAPIUsageTracker>)null,
                GetConnectorAndUserScopedInMemoryStore = () => new InMemoryStore(),
                GetConnectorScopedInMemoryStore = () => connectorStore,
                OAuth2AccessTokenCachingService = new InMemoryOAuth2AccessTokenCachingService(),
            };
        }
    }
}
