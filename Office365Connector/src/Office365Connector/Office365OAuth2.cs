/*
 * Runs the OAuth2 authorization-code flow against the Microsoft login endpoints for a tenant base
 * URL that `getClientDetails` supplies. The caller first opens the authorize URL from
 * `GetOAuthInfo`. It then passes the returned code to `ConvertCodeToToken`, which exchanges it for
 * tokens and reads the signed-in user from the base URL. Later, `RefreshAccessToken` trades the
 * stored refresh token for new tokens. Each outbound request is reported to the usage tracker,
 * stamped with the time taken before the request was sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Helpers;

namespace Office365Connector
{
    public class Office365OAuth2 : IOAuth2ImplementationRefreshToken, IAlwaysCreatesNewRefreshToken
    {
        private readonly string clientId;
        private readonly string clientSecret;
        /// <summary>
        /// Called on every token request rather than cached, so the current `BaseUrl` is always
        /// sent as `resource`.
        /// </summary>
        private readonly Func<ClientDetails> getClientDetails;
        private readonly ILogger logger;
        private readonly IAPIUsageTracker _tracker;
        private static readonly string oAuthUrl = "https://login.microsoftonline.com/common/oauth2/authorize";
        private static readonly string oAuthTokenUrl = "https://login.microsoftonline.com/common/oauth2/token";
        /// <summary>
        /// The constructor always overwrites this initializer with its `redirectUrl` argument.
        /// </summary>
        private readonly string redirectUrl = CONSTS.GARVOVEX_REDIRECT_URL_v2;
        private static readonly string _scope = "user_impersonation";

        public Office365OAuth2(IAPIUsageTracker tracker, string clientId, string clientSecret, string redirectUrl, Func<ClientDetails> getClientDetailsFunc, ILogger logger)
        {
            _tracker = tracker;
            this.redirectUrl = redirectUrl;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.getClientDetails = getClientDetailsFunc;
            this.logger = logger;
        }

        /// <summary>
        /// `UsesRefreshToken` is true for this class because it implements
        /// `IAlwaysCreatesNewRefreshToken`. The scope contains no "%20", so `Replace` leaves it
        /// unchanged.
        /// </summary>
        public OAuth2MetaData GetMetaData() => new OAuth2MetaData
        {
            ClientID = this.clientId,
            PreventEmbeddingTokenInRequestUrl = this.PreventEmbeddingTokenInRequestUrl,
            RedirectURL = this.redirectUrl,
            Scope = _scope.Replace("%20", " "),
            UsesRefreshToken = this is IAlwaysCreatesNewRefreshToken
        };

        public List<string> GetOAuthUrls() => new List<string> {
            oAuthUrl,
            oAuthTokenUrl,
            redirectUrl
        };

        /// <summary>
        /// Values are inserted into the query as given, without escaping. `prompt=consent` makes
        /// the login page show the consent screen on every sign-in.
        /// </summary>
        OAuth2LoginScreenInfo IOAuth2Implementation.GetOAuthInfo(bool usePopup, string state) => new OAuth2LoginScreenInfo(usePopup, $"{oAuthUrl}" +
                    $"?client_id={this.clientId}" +
                    $"&scope={Office365OAuth2._scope}" +
                    "&response_type=code" +
                    $"&redirect_uri={this.redirectUrl}" +
                    $"&state={state}" +
                    "&prompt=consent");

        public bool SupportsStateVerification => true;

        /// <summary>
        /// The returned token carries only the refresh token and user details, not the access
        /// token. The access token is used here just once, to look up the user.
        /// </summary>
        public OAuth2Token ConvertCodeToToken(string code)
        {
            var sb = new StringBuilder();
            sb.Append($"grant_type=authorization_code");
            sb.Append($"&redirect_uri={this.redirectUrl}");
            sb.Append($"&client_id={this.clientId}");
            var url = this.getClientDetails().BaseUrl;
            // The secret is optional, so a client registered without one can still authenticate.
            if (!String.IsNullOrEmpty(this.clientSecret))
                sb.Append($"&client_secret={Uri.EscapeDataString(this.clientSecret)}");
            sb.Append($"&code={Uri.EscapeDataString(code)}");
            sb.Append($"&resource={url}");

            var now = DateTime.Now;
            var result = Web.HttpWebRequestPost(oAuthTokenUrl, sb.ToString(), "application/x-www-form-urlencoded");
            _tracker.TrackAPICall(now, TrackingInfo.Operation(nameof(ConvertCodeToToken)));
            
            // The same DTO type parses both the token response and the current-user response.
            // Fields absent from a response keep their default values.
            var authInfo = Json.FromJson<O365OAuthToken>(result);

            this.logger.Trace(this, $"{nameof(Office365OAuth2)} completed OAuth flow with scopes '{authInfo.scope}' to resource {authInfo.resource}.");
            var meResult = Json.FromJson<O365OAuthToken>(GetUserInfo(url, authInfo.access_token));

            var info = new OAuth2Token();
            info.refresh_token = authInfo.refresh_token;
            info.ExtraInfoForUI = $"User: {meResult.LoginName.Split('|').FirstOrDefault(x => x.Contains("@"))}";
            info.user_id = meResult.UserId.NameId;

            return info;
        }

        /// <summary>
        /// Returns the raw JSON from the base URL's /_api/web/currentuser endpoint. The access
        /// token is sent as a Bearer header, not in the URL.
        /// </summary>
        private string GetUserInfo(string baseUrl, string access_token)
        {
            try
            {
                var url = $"{ConnectorHelpers.ConcatenateUrls(baseUrl, @"/_api/web/currentuser")}";
                var now = DateTime.Now;
                var result = Web.HttpWebRequestGet(url, null, request =>
                {
                    request.Headers.Add("Authorization", $"Bearer {access_token}");
                    request.Accept = "application/json";
                });
                _tracker.TrackAPICall(now, TrackingInfo.Operation(nameof(GetUserInfo)));
                return result;
            }
            catch (Exception ex)
            {
                // Any failure, including one from URL building, is rethrown as
                // `APIConnectorException` with only the message kept.
                throw new APIConnectorException(ex.Message, this);
            }
        }

        public string[] GetSensitiveUrlParams() => new string[] { "access_token", "refresh_token", "client_secret" };

        /// <summary>
        /// Refresh tokens issued here are treated as valid for 14 days.
        /// </summary>
        int IAlwaysCreatesNewRefreshToken.ValidityOfRefreshTokenDays => 14;

        /// <summary>
        /// Unlike `ConvertCodeToToken`, the refresh token is appended without escaping. Only the
        /// client secret is escaped. The response supplies a new refresh token along with the
        /// access token and its lifetime.
        /// </summary>
        public OAuth2Token RefreshAccessToken(string refresh_token)
        {
            var sb = new StringBuilder();
            sb.Append($"client_id=" + this.clientId);
            sb.Append($"&refresh_token=" + refresh_token);
            sb.Append($"&grant_type=refresh_token");
            sb.Append($"&resource=" + this.getClientDetails().BaseUrl);
            if (!String.IsNullOrEmpty(this.clientSecret))
                sb.Append($"&client_secret=" + Uri.EscapeDataString(this.clientSecret));

            var now = DateTime.Now;
            var result = Web.HttpWebRequestPost(oAuthTokenUrl, sb.ToString(), "application/x-www-form-urlencoded");
            _tracker.TrackAPICall(now, TrackingInfo.Operation(nameof(RefreshAccessToken)));
            var info = Json.FromJson<O365OAuthToken>(result);
            return new OAuth2Token()
            {
                access_token = info.access_token,
                refresh_token = info.refresh_token,
                expires_in_seconds = info.expires_in
            };
        }

        public void OnOAuthFlowFinished() { }
        public void OnOAuthFlowStarting() { }

        public bool PreventEmbeddingTokenInRequestUrl { get; } = true;
        /// <summary>
        /// Mirrors the JSON field names of both responses. `expires_in` is in seconds.
        /// </summary>
        private class O365OAuthToken
        {
            public string access_token { get; set; }
            public string refresh_token { get; set; }
            public int expires_in { get; set; }
            public string resource { get; set; }
            public string scope { get; set; }
            public string LoginName { get; set; }
            public UserId UserId { get; set; }
        }

        /// <summary>
        /// `BaseUrl` is used both as the OAuth `resource` and as the root for the user lookup.
        /// </summary>
        public class ClientDetails
        {
            public readonly string ClientId;
            public readonly string BaseUrl;

            public ClientDetails(string clientId, string baseUrl)
            {
                ClientId = clientId;
                BaseUrl = baseUrl;
            }
        }

        public class UserId
        {
            public string NameId { get; set; }
        }
    }
}
