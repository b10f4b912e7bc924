using System;
using System.Collections.Generic;
using System.Net;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorInterfaces.HTTP_and_Authorisation.OAuth1
{
    /// <summary>
    /// A connector's OAuth1 signing: builds the signed request for a call.
    /// </summary>
    public interface IOAuth1Implementation
    {
        HttpWebRequest CreateRequest(string method, string urlWithoutQueryParams, IDictionary<string, string> unencodedUrlParams, object enclosedEntity, string token, string tokenSecret);
    }

    public interface IOAuth1APIHelper
    {
        IHttpHelperBasicResponse MakeRequest(eHTTPMethod method, string urlWithQueryParams, string token, string tokenSecret, object enclosedEntityEgPost, TrackingInfo trackingInfo);
        IHttpHelperBasicResponse MakeRequest(eHTTPMethod method, string urlWithoutQueryParams, string token, string tokenSecret, IDictionary<string, string> unencodedUrlParams, object enclosedEntityEgPost, TrackingInfo trackingInfo);
    }
}

namespace APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2
{
    /// <summary>
    /// Where a request carries the access token.
    /// </summary>
    public enum eOAuth2AccessTokenPlacement
    {
        AuthorizationHeaderBearerToken,
        AuthorizationHeader_OAuthAccessTokenToken,
        QueryStringToken,
        AccessTokenAsGetParam = QueryStringToken, QueryParameter = QueryStringToken, QueryString = QueryStringToken,
        QueryStringOrPostBody = QueryStringToken, QueryStringParameter = QueryStringToken, URL_ARG = QueryStringToken,
    }

    public class OAuth2Token
    {
        public string access_token;
        public string refresh_token;
        public int? expires_in_seconds;
    }

    public class CachedOAuth2AccessToken
    {
        private static readonly TimeSpan ABOUT_TO_EXPIRE_MARGIN = TimeSpan.FromMinutes(2);

        public string AccessToken;
        /// <summary>
        /// Null when the service gave no lifetime; such a token is used until a request fails.
        /// </summary>
        public DateTime? Expires;
        public string Notes;

        public bool IsAboutToExpire => Expires.HasValue && DateTime.Now + ABOUT_TO_EXPIRE_MARGIN >= Expires.Value;
    }

    /// <summary>
    /// Keeps access tokens by the refresh token they were made from.
    /// </summary>
    public interface IOAuth2AccessTokenCachingService
    {
        CachedOAuth2AccessToken Get(string refreshToken);
        void Save(string refreshToken, CachedOAuth2AccessToken token);
    }

    public interface IOAuth2Implementation
    {
    }

    public interface IOAuth2ImplementationRefreshToken : IOAuth2Implementation
    {
        OAuth2Token RefreshAccessToken(string refreshToken);
    }

    /// <summary>
    /// Makes requests with an access token placed as SetAccessTokenMode says.
    /// </summary>
    public interface IOAuth2APIHelper
    {
        event EventHandler<HttpHelperBeforeRequestEventArgs> ConfigureRequest;
        void SetAccessTokenMode(eOAuth2AccessTokenPlacement accessTokenPlacement, string parameterNameForUrl = "access_token");
        IHttpHelper UnderlyingHttpHelper { get; }
        IHttpHelperBasicResponse GetWithAccessToken(string url, string accessToken, TrackingInfo trackingInfo);
        IHttpHelperBasicResponse RequestWithAccessToken(eHTTPMethod method, string url, string accessToken, TrackingInfo trackingInfo);
        IHttpHelperBasicResponse RequestWithAccessToken(eHTTPMethod method, string url, string accessToken, object enclosedEntity, object state, TrackingInfo trackingInfo);
    }

    /// <summary>
    /// Also gets (and caches) the access token from a refresh token.
    /// </summary>
    public interface IOAuth2WithRefreshTokenAPIHelper : IOAuth2APIHelper
    {
        CachedOAuth2AccessToken GetCurrentToken(string refresh_token, bool forceRefresh = false);
        IHttpHelperBasicResponse GetWithRefreshToken(string url, string refresh_token, TrackingInfo trackingInfo);
        IHttpHelperBasicResponse MakeRequestWithRefreshToken(eHTTPMethod method, string url, string refresh_token, TrackingInfo trackingInfo);
        IHttpHelperBasicResponse MakeRequestWithRefreshToken(eHTTPMethod method, string url, string refresh_token, object enclosedEntity, object state, TrackingInfo trackingInfo);
    }
}
