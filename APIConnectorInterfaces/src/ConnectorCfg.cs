using System;
using System.Collections.Concurrent;
using System.Xml;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorInterfaces
{
    /// <summary>
    /// How to make the services of one connector instance; the engine turns it into the
    /// connector's IAPIConnectorServices.
    /// </summary>
    public class ConnectorCfg
    {
        public string UserID { get; set; }
        public bool IsRunningIntegratedInSense { get; set; }
        public FileSystemAccess FileSystemAccess { get; set; } = FileSystemAccess.Unrestricted;
        /// <summary>
        /// Deployment-specific values for connectors (e.g. OAuth client id and secret).
        /// </summary>
        public XmlElement ExternalConfig { get; set; }
        public Func<ILogger> GetLogger { get; set; }
        public Func<ISettingsStorer> GetUserSpecificSettingsStorer { get; set; }
        public Func<IAPIUsageTracker> GetUserSpecificAPICallLogger { get; set; }
        public Func<ICache> GetUserSpecificCache { get; set; }
        public Func<IInMemoryStore> GetConnectorAndUserScopedInMemoryStore { get; set; }
        public Func<IInMemoryStore> GetConnectorScopedInMemoryStore { get; set; }
        public Func<string, ISerialisationService> GetConnectorAndUserScopedSerializationServiceCreator { get; set; }
        public Func<string, ISerialisationService> GetConnectorScopedSerializationServiceCreator { get; set; }
        public IOAuth2AccessTokenCachingService OAuth2AccessTokenCachingService { get; set; }

        /// <summary>
        /// The program's ExternalConfig, handed also to connectors that are only listed or inspected,
        /// so those that read their credentials from it can be made.
        /// </summary>
        public static XmlElement ProgramExternalConfig { get; set; }

        /// <summary>
        /// Services that keep nothing: for connectors that are only listed or inspected.
        /// </summary>
        public static ConnectorCfg DefaultServicesForInMemoryList => Dummy(false);

        public static ConnectorCfg DummyServicesStandalone => Dummy(false);

        public static ConnectorCfg DummyServicesSenseIntegrated => Dummy(true);

        private static ConnectorCfg Dummy(bool senseIntegrated)
        {
            return new ConnectorCfg
            {
                IsRunningIntegratedInSense = senseIntegrated,
                ExternalConfig = ProgramExternalConfig,
                GetLogger = () => new DummyLogger(),
                GetUserSpecificSettingsStorer = () => new DummySettingsStorer(),
                GetUserSpecificCache = () => NotACache.Default,
                GetConnectorAndUserScopedInMemoryStore = () => new InMemoryStore(),
                GetConnectorScopedInMemoryStore = () => new InMemoryStore(),
                GetConnectorAndUserScopedSerializationServiceCreator = InMemorySerialisationService.CreatorOfOneStore(),
                GetConnectorScopedSerializationServiceCreator = InMemorySerialisationService.CreatorOfOneStore(),
                OAuth2AccessTokenCachingService = new InMemoryOAuth2AccessTokenCachingService(),
            };
        }
    }

    public class InMemoryStore : IInMemoryStore
    {
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// A null from create is not stored, so a later call with another factory still creates
        /// the value.
        /// </summary>
        public T Get<T>(string key, Func<T> create)
        {
            object value;
            if (_values.TryGetValue(key, out value)) return (T)value;
            var created = create();
            return created == null ? created : (T)_values.GetOrAdd(key, created);
        }

        public T Get<T>(Func<T> create)
        {
            return Get(typeof(T).FullName, create);
        }
    }

    public class InMemoryOAuth2AccessTokenCachingService : IOAuth2AccessTokenCachingService
    {
        private readonly ConcurrentDictionary<string, CachedOAuth2AccessToken> _tokens = new ConcurrentDictionary<string, CachedOAuth2AccessToken>();

        public CachedOAuth2AccessToken Get(string refreshToken)
        {
            CachedOAuth2AccessToken token;
            return _tokens.TryGetValue(refreshToken, out token) ? token : null;
        }

        public void Save(string refreshToken, CachedOAuth2AccessToken token)
        {
            _tokens[refreshToken] = token;
        }
    }
}
