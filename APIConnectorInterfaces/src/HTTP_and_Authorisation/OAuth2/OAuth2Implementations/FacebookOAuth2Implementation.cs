/*
 * Runs Facebook's code-for-token sign-in for one app. GetOAuthInfo builds the login dialog address
 * with the client id, the redirect URL, the comma-joined scopes and the caller's state.
 * ConvertCodeToToken is called once the redirect URL has received the code, and makes two GET
 * calls, each timed and recorded with the usage tracker. The first turns the code into an access
 * token; the second reads the user's id and name with that token. The result never carries a
 * refresh token, matching UsesRefreshToken = false in the metadata.
 */
using System;
using System.Collections.Generic;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations
{
    /// <summary>
    /// Facebook's sign-in: the login dialog returns a code to the redirect URL, and the Graph API's
    /// oauth/access_token exchanges it for an access token (Facebook issues no refresh token).
    /// </summary>
    public class FacebookOAuth2Implementation : IOAuth2Implementation
    {
        private const string OAUTH_URL = "https://www.facebook.com/dialog/oauth";
        private const string TOKEN_URL = "https://graph.facebook.com/oauth/access_token";
        private const string USER_DETAILS_URL = "https://graph.facebook.com/me";

        private readonly IAPIUsageTracker _tracker;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string[] _scopes;
        private readonly string _redirectUrl;

        public FacebookOAuth2Implementation(IAPIUsageTracker tracker, string clientId, string clientSecret, string[] scopes, string redirectUrl)
        {
            _tracker = tracker;
            _clientId = clientId;
            _clientSecret = clientSecret;
            _scopes = scopes;
            _redirectUrl = redirectUrl;
        }

        /// <summary>
        /// The app's credentials in one value, as Facebook writes an app access token:
        /// "{app-id}|{app-secret}"; the program's own redirect URL.
        /// </summary>
        public FacebookOAuth2Implementation(IAPIUsageTracker tracker, string appCredentials, string[] scopes)
            : this(tracker, appCredentials.Split('|')[0], appCredentials.Substring(appCredentials.IndexOf('|') + 1), scopes, CONSTS.GARVOVEX_REDIRECT_URL_v2)
        {
        }

        /// <summary>
        /// The state given to GetOAuthInfo is sent in the dialog URL, so the service returns it for
        /// checking.
        /// </summary>
        public bool SupportsStateVerification => true;

        public bool PreventEmbeddingTokenInRequestUrl => false;

        public OAuth2MetaData GetMetaData()
        {
            return new OAuth2MetaData
            {
                ClientID = _clientId,
                RedirectURL = _redirectUrl,
                Scope = string.Join(",", _scopes),
                UsesRefreshToken = false,
                PreventEmbeddingTokenInRequestUrl = PreventEmbeddingTokenInRequestUrl,
            };
        }

        public List<string> GetOAuthUrls()
        {
            // The redirect page is listed with the service's addresses, since the sign-in ends
            // there.
            return new List<string> { OAUTH_URL, TOKEN_URL, USER_DETAILS_URL, _redirectUrl };
        }

        public OAuth2LoginScreenInfo GetOAuthInfo(bool usePopup, string state)
        {
            // Each value is URL-encoded on its own; scopes are joined by commas, so { "email",
            // "public_profile" } gives "email,public_profile" before encoding.
            var url = OAUTH_URL + "?client_id=" + Web.UrlEncode(_clientId) + "&redirect_uri=" + Web.UrlEncode(_redirectUrl)
                + "&response_type=code&scope=" + Web.UrlEncode(string.Join(",", _scopes)) + "&state=" + Web.UrlEncode(state);
            return new OAuth2LoginScreenInfo(usePopup, url);
        }

        public OAuth2Token ConvertCodeToToken(string code)
        {
            // The same redirect URL as in the dialog is sent again, together with the secret, in
            // the query string.
            var url = TOKEN_URL + "?client_id=" + Web.UrlEncode(_clientId) + "&redirect_uri=" + Web.UrlEncode(_redirectUrl)
                + "&client_secret=" + Web.UrlEncode(_clientSecret) + "&code=" + Web.UrlEncode(code);
            var startTime = DateTime.Now;
            var token = Json.FromJson<FacebookToken>(Web.HttpWebRequestGet(url));
            // startTime is taken before the call, so the tracked duration covers the whole
            // request; an exception from the GET skips tracking.
            _tracker.TrackAPICall(startTime, TrackingInfo.Operation(nameof(ConvertCodeToToken)));

            startTime = DateTime.Now;
            // Only the id and name fields are asked for, and they fill user_id and the UI line.
            var user = Json.FromJson<FacebookUser>(Web.HttpWebRequestGet(USER_DETAILS_URL + "?fields=id,name&access_token=" + Web.UrlEncode(token.access_token)));
            _tracker.TrackAPICall(startTime, TrackingInfo.Operation("GetUserName"));

            // expires_in_seconds stays null when the reply has no expires_in.
            return new OAuth2Token { access_token = token.access_token, expires_in_seconds = token.expires_in, user_id = user.id, ExtraInfoForUI = "User: " + user.name };
        }

        public string[] GetSensitiveUrlParams()
        {
            // These names cover the secret and code of the token call and the token of the user
            // call.
            return new[] { "access_token", "client_secret", "code" };
        }

        public void OnOAuthFlowStarting()
        {
        }

        public void OnOAuthFlowFinished()
        {
        }

        /// <summary>
        /// Property names equal the JSON keys, which is how the replies map onto them.
        /// </summary>
        private class FacebookToken
        {
            public string access_token { get; set; }
            public int? expires_in { get; set; }
        }

        private class FacebookUser
        {
            public string id { get; set; }
            public string name { get; set; }
        }
    }
}
