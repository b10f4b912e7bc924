/*
 * Extends the access-token helper so callers pass only a refresh token. Each request goes through
 * getToken, which, while holding a lock, looks up a cached access token keyed by the refresh
 * token. It refreshes through the implementation when forced, when nothing is cached, or when the
 * token is about to expire. A refresh token returned by the provider is saved encrypted in
 * settings, and the new access token is cached before the base RequestWithAccessToken sends the
 * request.
 */
using System;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorEngine.OAuth.OAuth2
{
	// this class is thread safe because it doesn't hold internal state until it delegates to the a 
	// specific instance where it first takes a lock
	internal class OAuth2APIHelperWithRefreshToken : OAuth2APIHelper, IOAuth2WithRefreshTokenAPIHelper
	{
		/// <summary>
		/// Stored as the base interface, but the constructor takes only the refresh-token
		/// interface, so the cast in refreshAccessToken succeeds for instances built here.
		/// </summary>
		private readonly IOAuth2Implementation _oauth2Impl;
		private readonly IOAuth2AccessTokenCachingService _cachingService;
		/// <summary>
		/// Each instance has its own lock, so concurrent callers on one helper do not refresh the
		/// same token twice.
		/// </summary>
		private readonly object _lock = new object(); //this object manages the caching of the access token


		internal OAuth2APIHelperWithRefreshToken(IAPIConnectorServices host, IOAuth2ImplementationRefreshToken oauthImpl, IOAuth2AccessTokenCachingService cachingService) : base(host)
		{
			_oauth2Impl = oauthImpl;
			_cachingService = cachingService;
		}


		/// <summary>
		/// With forceRefresh set, the cache is bypassed and the token is always refreshed.
		/// </summary>
		public CachedOAuth2AccessToken GetCurrentToken(string refresh_token, bool forceRefresh = false)
		{
			return getToken(refresh_token, forceRefresh);
		}

		//one with no data - GET
		public IHttpHelperBasicResponse GetWithRefreshToken(string url, string refresh_token, TrackingInfo trackingInfo)
		{
			// Passes a null body and an empty-string state, while the overload below passes an
			// empty-string body and a null state.
			return MakeRequestWithRefreshToken(eHTTPMethod.GET,
				                                 url,
				                                 refresh_token,
				                                 null,
				                                 "",
				                                 trackingInfo);
		}

		public IHttpHelperBasicResponse MakeRequestWithRefreshToken(eHTTPMethod method, string url, string refresh_token, TrackingInfo trackingInfo)
		{
			return MakeRequestWithRefreshToken(method,
				                                 url,
				                                 refresh_token,
				                                 "",
				                                 null,
												 trackingInfo);
		}

		// eg to call web requests with just a refresh_token value - a changed refresh token
		// is saved to the settings
		public IHttpHelperBasicResponse MakeRequestWithRefreshToken(eHTTPMethod method, string url, string refresh_token, object enclosedEntity, object state, TrackingInfo trackingInfo)
		{
			// May be a cached token or a newly refreshed one.
			var fetchedToken = getToken(refresh_token);

			return RequestWithAccessToken(method, url, fetchedToken.AccessToken, enclosedEntity, state, trackingInfo);
		}

		private CachedOAuth2AccessToken getToken(string refreshToken, bool force = false)
		{
			lock (_lock)
			{
				var cached = _cachingService.Get(refreshToken);
				if (force || cached == null || cached.IsAboutToExpire)
				{
					var token = refreshAccessToken(refreshToken);
					var cacheKey = refreshToken;

					// When the provider rotates the refresh token, the new one is stored encrypted
					// and becomes the cache key for the new access token.
					if (!string.IsNullOrEmpty(token.refresh_token) && token.refresh_token != refreshToken)
					{
						_logger.Trace(this, $"{_oauth2Impl.GetType().Name} - Refresh token updated.");
						_settings.SaveSetting(CONSTS.WellKnownSettingsKeys.OAUTH2_ENCRYPTED_REFRESH_TOKEN, _encryptor.Encrypt(token.refresh_token));
						cacheKey = token.refresh_token;
					}

					cached = new CachedOAuth2AccessToken {AccessToken = token.access_token};
					// For example, expires_in_seconds 3600 sets Expires to one hour from now;
					// without it Expires keeps its default.
					if (token.expires_in_seconds.HasValue)
					{
						cached.Expires = DateTime.Now.AddSeconds(token.expires_in_seconds.Value);
					}

					cached.Notes = $"Saved by {_oauth2Impl.GetType().Name} - {System.DateTime.Now.EXT_ToStringInvariant(CONSTS.FormatStrings.UNAMBIGUOUS_DATE_TIME_FORMAT_STRING)}.";
					_cachingService.Save(cacheKey, cached);
				}

				// Returns the existing cache entry, or the entry just saved.
				return cached;
			}
		}

		/// <summary>
		/// Throws when the implementation does not support refreshing.
		/// </summary>
		private OAuth2Token refreshAccessToken(string refreshToken)
		{
			var oauth2ImplRT = _oauth2Impl as IOAuth2ImplementationRefreshToken;
			if (oauth2ImplRT == null)
			{
				throw new DalnebexException($"{_oauth2Impl} does not implement {nameof(IOAuth2ImplementationRefreshToken)}.");
			}

			return oauth2ImplRT.RefreshAccessToken(refreshToken);
		}
	}
}
