using System;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth1;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorEngine.OAuth.OAuth2;
using APIConnectorEngine.OAuth.OAuth1;
using APIConnectorEngine.Dalnebex.Connector_Services;

namespace APIConnectorEngine.Dalnebex
{
	/// <summary>
	/// Reachable only through IAPIConnectorServices or IEncryptor references, because all members
	/// are explicit interface implementations.
	/// </summary>
	internal class APIConnectorServices : IAPIConnectorServices,IEncryptor
	{
		private readonly ISettingsStorer _settingsStorer;
		private readonly IAPIUsageTracker _apiTracker;
		private readonly ICache _cache;
		private readonly IDataHelper _dataHelper;
		private readonly ILogger _logger;
		private readonly IInMemoryStore _connectorAnduserInMemporyStore;
		private readonly Func<string, ISerialisationService> _connectorAndUserScopedSerialisationService;
		private readonly Func<string, ISerialisationService> _connectorScopedSerialisationService;
		private readonly IOAuth2AccessTokenCachingService _oAuth2AccessTokenCachingService;
		private readonly IInMemoryStore _connectorWideInMemoryStore;
		private readonly IEnvironment _env;

		internal APIConnectorServices(IRequireACache cacheDecision, ConnectorCfg cfg)
		{
		    // Built before anything else. ProxyFunc is a lambda, so each read of IsProxyEnabled
		    // queries the global settings at that moment instead of keeping a value from
		    // construction time.
		    _env = new Environment()
		    {
                UserID = cfg.UserID,
                IsRunningIntegratedInSense = cfg.IsRunningIntegratedInSense,
                FileSystemAccess = cfg.FileSystemAccess,
                ProxyConfig = Injected.GlobalSettingsMgr,
                ProxyFunc = () => Injected.GlobalSettingsMgr.UseProxy//this is a property of global settings, but its best not to copy it across, as it its a mutable state that can be toggled
                ,
		        ExternalConfig = cfg.ExternalConfig
		    };

            // The logger is resolved first because the DataHelper below needs it. A null delegate
            // and a delegate returning null each throw with their own message.
            if (cfg.GetLogger == null)
		    {
                throw new DalnebexException($"cfg.GetLogger = null");
		    }
			_logger = cfg.GetLogger();
			if (_logger == null)
			{
                throw new DalnebexException($"cfg.GetLogger returned null.");
			}
			_dataHelper = new DataHelper(_logger);


			// The settings storer is mandatory: both a missing delegate and a null result abort
			// construction.
			ISettingsStorer settings = null;
			if (cfg.GetUserSpecificSettingsStorer != null)
			{
				settings = cfg.GetUserSpecificSettingsStorer();
				if (settings==null) 
				{
                    throw new DalnebexException($"cfg.GetUserSpecificSettingsStorer() returned null.");
				}
			}
			else
			{
                throw new DalnebexException($"cfg.GetUserSpecificSettingsStorer is null.");
			}
			_settingsStorer=settings;

			
			// The usage tracker is optional. With no delegate a DummyAPIUsageTracker is used, but
			// a delegate that returns null is treated as an error rather than falling back to the
			// dummy.
			if (cfg.GetUserSpecificAPICallLogger == null)
			{
				_apiTracker = new DummyAPIUsageTracker();
			}
			else
			{
				_apiTracker = cfg.GetUserSpecificAPICallLogger();
                if(_apiTracker==null)
                    throw new DalnebexException($"cfg.GetUserSpecificAPICallLogger() returned null.");
			}



			// Both in-memory stores are fetched once, here. The serialisation entries are kept as
			// uncalled delegates and handed out as they are, so consumers call them later with a
			// string key.
			_connectorAnduserInMemporyStore = cfg.GetConnectorAndUserScopedInMemoryStore();
			_connectorWideInMemoryStore = cfg.GetConnectorScopedInMemoryStore();
			_connectorAndUserScopedSerialisationService = cfg.GetConnectorAndUserScopedSerializationServiceCreator;
			_connectorScopedSerialisationService = cfg.GetConnectorScopedSerializationServiceCreator;
			_oAuth2AccessTokenCachingService = cfg.OAuth2AccessTokenCachingService;



            // A null decider means a cache is needed. With NeedCache false the user cache delegate
            // is never called and NotACache.Default is used, so a config without
            // GetUserSpecificCache only fails when a cache is actually required.
            bool needCache = true;
            if (cacheDecision != null) needCache = cacheDecision.NeedCache;

            if (needCache)
            {
                if (cfg.GetUserSpecificCache != null)
                {
                    _cache = cfg.GetUserSpecificCache();
                    if (_cache == null)
                        throw new DalnebexException($"cfg.GetUserSpecificCache() returned null.");
                }
                else
                {
                    throw new DalnebexException($"cfg.GetUserSpecificCache is null.");
                }

            }
            else
            {
                _cache = NotACache.Default;
            }
        }

        IEnvironment IAPIConnectorServices.Environment => _env;

        IOAuth2AccessTokenCachingService IAPIConnectorServices.OAuth2AccessTokenCachingService => _oAuth2AccessTokenCachingService;

        IInMemoryStore IAPIConnectorServices.ConnectorAndUserScopedInMemoryStore => _connectorAnduserInMemporyStore;

        IInMemoryStore IAPIConnectorServices.ConnectorWideInMemoryStore => _connectorWideInMemoryStore;

        Func<string, ISerialisationService> IAPIConnectorServices.GetConnectorAndUserScopedSerializationServiceCreator => _connectorAndUserScopedSerialisationService;

        Func<string, ISerialisationService> IAPIConnectorServices.GetConnectorScopedSerializationServiceCreator => _connectorScopedSerialisationService;

        IAPIUsageTracker IAPIConnectorServices.APICallTracker => _apiTracker;

		IDataHelper IAPIConnectorServices.DataHelper => _dataHelper;

		ICache IAPIConnectorServices.Cache => _cache;

		/// <summary>
		/// Returns the instance itself, so callers use the IEncryptor methods implemented below.
		/// </summary>
		IEncryptor IAPIConnectorServices.Encryptor => this;

		ISettingsStorer IAPIConnectorServices.Settings => _settingsStorer;

		ILogger IAPIConnectorServices.Logger => _logger;




        #region interface impl 


        /// <summary>
        /// Forwards to whatever handler is held in Injected.ShowBalloon; nothing here checks
        /// whether a balloon can be shown.
        /// </summary>
        void IAPIConnectorServices.AttemptToShowUserBalloon(string message)
		{
            Injected.ShowBalloon(message);
        }

        /// <summary>
        /// Each call builds a new HttpHelper, so retry settings and ConfigureRequest subscribers on
        /// one helper do not affect another. IsRunningIntegratedInSense is passed as the helper's
        /// logFinalErrorInternally flag.
        /// </summary>
        IHttpHelper IAPIConnectorServices.GetHttpHelper()
		{
			return new HttpHelper(_logger, _env.IsRunningIntegratedInSense);
		}

        IOAuth1APIHelper IAPIConnectorServices.GetOAuth1APIHelper(IOAuth1Implementation oAuth1Implementation)
		{
            // The OAuth1 helper receives the usage tracker directly instead of the whole service
            // bundle.
            return new OAuth1APIHelper(oAuth1Implementation, _apiTracker);
        }

        IOAuth2WithRefreshTokenAPIHelper IAPIConnectorServices.GetOAuth2WithRefreshTokenAPIHelper(IOAuth2ImplementationRefreshToken oauthImpl)
        {
            // Passing this gives the OAuth2 helper access to the logger, HTTP helper and the other
            // services, alongside the shared access-token caching service.
            return new OAuth2APIHelperWithRefreshToken(this, oauthImpl, _oAuth2AccessTokenCachingService);
        }

        IOAuth2APIHelper IAPIConnectorServices.GetOAuth2APIHelperNoRefreshToken()
        {
            return new OAuth2APIHelper(this);
        }


        #region IEncryptor

        /// <summary>
        /// Each IEncryptor member simply forwards to a static helper and keeps no state of its own.
        /// </summary>
        string IEncryptor.GenerateNonce(int numberOfCharacters)
        {
            return Security.GenerateNonce(numberOfCharacters);
        }
        
        string IEncryptor.Base64SHA1Digest(string input)
        {
            return Security.FIPS_Base64SHA1Digest(input);
        }

        string IEncryptor.Hash(string input)
        {
            return Security.Hash(input);
        }

        string IEncryptor.Encrypt(string data)
        {
            // Encrypt and Decrypt are served by the MasterEncrypt/MasterDecrypt pair on
            // DalnebexHelpers.
            return DalnebexHelpers.MasterEncrypt(data);
        }

        string IEncryptor.Decrypt(string data)
        {
            return DalnebexHelpers.MasterDecrypt(data);
        }




        #endregion
        #endregion

        /// <summary>
        /// Property setters are internal, so only this assembly fills them, except UserID, which
        /// has a public setter.
        /// </summary>
        internal class Environment : IEnvironment
        {
            public bool IsRunningIntegratedInSense { get; internal set; }

            public FileSystemAccess FileSystemAccess { get; internal set; }

            internal Func<bool> ProxyFunc;
            /// <summary>
            /// Invokes ProxyFunc on every read, so the result follows the current global UseProxy
            /// value. The constructor above always assigns ProxyFunc before the object is exposed.
            /// </summary>
            public bool IsProxyEnabled => ProxyFunc.Invoke();

            public IProxyConfig ProxyConfig { get; internal set; }


            public string UserID { get; set; }

            public System.Xml.XmlElement ExternalConfig { get; internal set; }
        }
    }
}
