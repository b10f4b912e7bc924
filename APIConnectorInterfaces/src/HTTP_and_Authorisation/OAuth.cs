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

        // The sign-in: a request token, the user's approval at GetAuthUri (which shows a verifier),
        // then the access token and secret the tables are called with.
        OAuth1MetaData GetMetaData();
        TokenAndTokenSecret GetTokenAndTokenSecret();
        string GetAuthUri(TokenAndTokenSecret tokenAndTokenSecret);
        /// <summary>
        /// The verifier in the page the service shows after approval; empty when there is none.
        /// </summary>
        string ParseVerifierFromHtml(string html);
        UpgradedTokenAndTokenSecret UpgradeTokenAndTokenSecret(string token, string tokenSecret, string verifier);
        /// <summary>
        /// The addresses the sign-in calls.
        /// </summary>
        List<string> GetRequiredHTTPEndpoints();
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
        /// <summary>
        /// The account signed in, e.g. its login.
        /// </summary>
        public string user_id;
        /// <summary>
        /// A line a user interface shows after sign-in, e.g. "User: Ann".
        /// </summary>
        public string ExtraInfoForUI;
    }

    /// <summary>
    /// What a user interface needs to run a connector's sign-in.
    /// </summary>
    public class OAuth2MetaData
    {
        public string ClientID;
        public string RedirectURL;
        public string Scope;
        public bool UsesRefreshToken;
        public bool PreventEmbeddingTokenInRequestUrl;
    }

    /// <summary>
    /// The service's sign-in page, shown in a popup or in the same window.
    /// </summary>
    public class OAuth2LoginScreenInfo
    {
        public OAuth2LoginScreenInfo(bool usePopup, string url)
        {
            UsePopup = usePopup;
            Url = url;
        }

        public bool UsePopup { get; }
        public string Url { get; }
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

    /// <summary>
    /// A connector's OAuth2 sign-in: the user is sent to GetOAuthInfo's page with a state, the
    /// service returns to the redirect URL with a code, and ConvertCodeToToken gets the token.
    /// </summary>
    public interface IOAuth2Implementation
    {
        OAuth2MetaData GetMetaData();
        /// <summary>
        /// The addresses the sign-in calls.
        /// </summary>
        List<string> GetOAuthUrls();
        OAuth2LoginScreenInfo GetOAuthInfo(bool usePopup, string state);
        /// <summary>
        /// The service returns the state it was given, to be checked against it.
        /// </summary>
        bool SupportsStateVerification { get; }
        OAuth2Token ConvertCodeToToken(string code);
        /// <summary>
        /// The names of URL and body parameters whose values never go into logs.
        /// </summary>
        string[] GetSensitiveUrlParams();
        void OnOAuthFlowStarting();
        void OnOAuthFlowFinished();
        /// <summary>
        /// The token must not be put into a request URL (e.g. of a load script).
        /// </summary>
        bool PreventEmbeddingTokenInRequestUrl { get; }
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
        IHttpHelperBasicResponse RequestWithAccessToken(eHTTPMethod method, string url, string accessToken, object enclosedEntity = null, object state = null, TrackingInfo trackingInfo = null);
    }

    /// <summary>
    /// Also gets (and caches) the access token from a refresh token.
    /// </summary>
    public interface IOAuth2WithRefreshTokenAPIHelper : IOAuth2APIHelper
    {
        CachedOAuth2AccessToken GetCurrentToken(string refresh_token, bool forceRefresh = false);
        IHttpHelperBasicResponse GetWithRefreshToken(string url, string refresh_token, TrackingInfo trackingInfo);
        IHttpHelperBasicResponse MakeRequestWithRefreshToken(eHTTPMethod method, string url, string refresh_token, TrackingInfo trackingInfo);
        /// <summary>
        /// additionalHeaders: the state handed to ConfigureRequest, which may set headers from it.
        /// </summary>
        IHttpHelperBasicResponse MakeRequestWithRefreshToken(eHTTPMethod method, string url, string refresh_token, object entityBody, object additionalHeaders, TrackingInfo trackingInfo);
    }
}
