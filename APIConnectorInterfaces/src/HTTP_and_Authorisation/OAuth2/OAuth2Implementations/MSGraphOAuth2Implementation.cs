/*
 * Signs a user in to Microsoft Graph with the OAuth 2.0 authorization code flow and renews access
 * with refresh tokens. GetOAuthInfo builds the authorize link carrying the caller's state.
 * ConvertCodeToToken trades the returned code at the token endpoint through PostToTokenUrl, then
 * reads the user's id and name from Graph's /me with the new access token. RefreshAccessToken
 * takes the same token-endpoint path with a refresh_token grant. Each call to Microsoft is timed
 * for the usage tracker, and a token reply without an access token ends in APIConnectorException.
 */
using System;
using System.Collections.Generic;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations
{
    /// <summary>
    /// Microsoft's sign-in for the Graph API (Microsoft identity platform v2.0): the authorize page
    /// returns a code to the redirect URL, the token endpoint exchanges it (and later the refresh
    /// token, which offline_access in the scope asks for) for tokens, and Graph's /me names the user.
    /// </summary>
    public class MSGraphOAuth2Implementation : IOAuth2ImplementationRefreshToken
    {
        public const string OAUTH_URL = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
        public const string OAUTH_TOKEN_URL = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
        public const string USER_DETAILS_URL = "https://graph.microsoft.com/v1.0/me";

        private readonly ILogger _logger;
        private readonly IAPIUsageTracker _tracker;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _redirectUrl;
        private readonly string _scope;

        public MSGraphOAuth2Implementation(ILogger logger, IAPIUsageTracker tracker, string clientId, string clientSecret, string redirectUrl, string scope)
        {
            _logger = logger;
            _tracker = tracker;
            _clientId = clientId;
            _clientSecret = clientSecret;
            _redirectUrl = redirectUrl;
            _scope = scope;
        }

        public OAuth2MetaData GetMetaData() => new OAuth2MetaData
        {
            ClientID = _clientId,
            RedirectURL = _redirectUrl,
            Scope = _scope,
            UsesRefreshToken = true,
            PreventEmbeddingTokenInRequestUrl = PreventEmbeddingTokenInRequestUrl
        };

        /// <summary>
        /// The three Microsoft endpoints plus the configured redirect URL: every URL the sign-in
        /// flow visits.
        /// </summary>
        public List<string> GetOAuthUrls() => new List<string> { OAUTH_URL, OAUTH_TOKEN_URL, USER_DETAILS_URL, _redirectUrl };

        /// <summary>
        /// The state is URL-encoded into the link and returns alongside the code.
        /// response_mode=query puts both in the redirect URL's query string.
        /// </summary>
        public OAuth2LoginScreenInfo GetOAuthInfo(bool usePopup, string state) => new OAuth2LoginScreenInfo(usePopup, OAUTH_URL +
            "?response_type=code&response_mode=query" +
            "&client_id=" + Web.UrlEncode(_clientId) +
            "&redirect_uri=" + Web.UrlEncode(_redirectUrl) +
            "&scope=" + Web.UrlEncode(_scope) +
            "&state=" + Web.UrlEncode(state));

        public bool SupportsStateVerification => true;

        public bool PreventEmbeddingTokenInRequestUrl => true;

        public OAuth2Token ConvertCodeToToken(string code)
        {
            var token = PostToTokenUrl("grant_type=authorization_code&code=" + Web.UrlEncode(code), nameof(ConvertCodeToToken));
            var start = DateTime.Now;
            // The access token goes in the Authorization header, not the URL, matching
            // PreventEmbeddingTokenInRequestUrl.
            var user = Json.FromJson<GraphUser>(Web.HttpWebRequestGet(USER_DETAILS_URL, null, w => w.Headers["Authorization"] = "Bearer " + token.access_token));
            // start is taken after PostToTokenUrl returns, so this entry times only the /me call.
            // The token request is tracked inside PostToTokenUrl.
            _tracker.TrackAPICall(start, TrackingInfo.Operation("GetUserInfo"));
            _logger.Trace(this, $"{nameof(MSGraphOAuth2Implementation)} signed in {user.userPrincipalName} with scopes '{token.scope}'.");
            // The UI text falls back to displayName when userPrincipalName is null or empty.
            return new OAuth2Token
            {
                access_token = token.access_token,
                refresh_token = token.refresh_token,
                expires_in_seconds = token.expires_in,
                user_id = user.id,
                ExtraInfoForUI = "User: " + (string.IsNullOrEmpty(user.userPrincipalName) ? user.displayName : user.userPrincipalName)
            };
        }

        public OAuth2Token RefreshAccessToken(string refreshToken)
        {
            var token = PostToTokenUrl("grant_type=refresh_token&refresh_token=" + Web.UrlEncode(refreshToken), nameof(RefreshAccessToken));
            // There is no /me call here, so user_id and ExtraInfoForUI stay unset.
            return new OAuth2Token { access_token = token.access_token, refresh_token = token.refresh_token, expires_in_seconds = token.expires_in };
        }

        public string[] GetSensitiveUrlParams() => new[] { "access_token", "refresh_token", "client_secret", "code" };

        public void OnOAuthFlowStarting()
        {
        }

        public void OnOAuthFlowFinished()
        {
        }

        private MSToken PostToTokenUrl(string grant, string operation)
        {
            // Both grants get the same client fields. For example, a refresh sends
            // grant_type=refresh_token&refresh_token=X&client_id=Y&client_secret=Z&redirect_uri=R&scope=S,
            // each value URL-encoded.
            var body = grant + "&client_id=" + Web.UrlEncode(_clientId) + "&client_secret=" + Web.UrlEncode(_clientSecret)
                + "&redirect_uri=" + Web.UrlEncode(_redirectUrl) + "&scope=" + Web.UrlEncode(_scope);
            var start = DateTime.Now;
            var token = Json.FromJson<MSToken>(Web.HttpWebRequestPost(OAUTH_TOKEN_URL, body, "application/x-www-form-urlencoded"));
            _tracker.TrackAPICall(start, TrackingInfo.Operation(operation));
            // A reply with no access token stops here, so neither caller builds an OAuth2Token
            // without one.
            if (string.IsNullOrEmpty(token.access_token))
                throw new APIConnectorException("Microsoft sign-in gave no access token.", this);
            return token;
        }

        private class MSToken
        {
            public string access_token { get; set; }
            public string refresh_token { get; set; }
            /// <summary>
            /// Nullable, so a missing expires_in can pass through as null rather than zero.
            /// </summary>
            public int? expires_in { get; set; }
            public string scope { get; set; }
        }

        private class GraphUser
        {
            public string id { get; set; }
            public string displayName { get; set; }
            public string userPrincipalName { get; set; }
        }
    }
}
