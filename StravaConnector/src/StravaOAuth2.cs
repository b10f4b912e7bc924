/*
 * Runs an OAuth2 authorisation-code login against Strava's authorise, token and athlete endpoints.
 * GetOAuthInfo builds the login URL from the client id, redirect URL, scope and a caller-supplied
 * state. When the user returns with a code, ConvertCodeToToken posts it with the client secret to
 * the token endpoint. It then passes the new access token to GetUserInfo to fetch the user's name
 * and id. Both HTTP calls are timed and reported to the usage tracker given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces;

namespace StravaConnector
{
    internal class StravaOAuth2 : IOAuth2Implementation
    {
        private static readonly string _oAuthUrl = "https://www.strava.com/oauth/authorize";
        private static readonly string _oAuthTokenUrl = "https://www.strava.com/oauth/token";
        private static readonly string _oAuthUserDetailsUrl = "https://www.strava.com/api/v3/athlete";
        private static readonly string _redirectUrl = CONSTS.GARVOVEX_REDIRECT_URL_v2;
        private static readonly string _scope = "view_private";
        
        private readonly IAPIUsageTracker _tracker;
        private readonly string _clientId;
        private readonly string _clientSecret;

        /// <summary>
        /// False here agrees with GetUserInfo, which sends the access token as a query parameter.
        /// </summary>
        public bool PreventEmbeddingTokenInRequestUrl => false;

        public StravaOAuth2(
            IAPIUsageTracker tracker,
            string clientId,
            string clientSecret)
        {
            _tracker = tracker;
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        public OAuth2MetaData GetMetaData()
        {
            // UsesRefreshToken is false because ConvertCodeToToken keeps only the access token and
            // no refresh token.
            return new OAuth2MetaData()
            {
                ClientID = _clientId,
                PreventEmbeddingTokenInRequestUrl = PreventEmbeddingTokenInRequestUrl,
                RedirectURL = _redirectUrl,
                Scope = _scope,
                UsesRefreshToken = false
            };
        }

        public List<string> GetOAuthUrls()
        {
            // Holds the three endpoints used in the flow plus the redirect URL.
            return new List<string>() { _oAuthUrl, _oAuthTokenUrl, _oAuthUserDetailsUrl, _redirectUrl };
        }

        public OAuth2LoginScreenInfo GetOAuthInfo(
            bool usePopup,
            string state)
        {
            // Every value is URL-encoded, so a state that contains '&' or '=' cannot break the
            // query string.
            var oauthUrl = _oAuthUrl
                + "?client_id=" + Web.UrlEncode(_clientId)
                + "&redirect_uri=" + Web.UrlEncode(_redirectUrl)
                + "&response_type=code&approval_prompt=force&scope=" + Web.UrlEncode(_scope)
                + "&state=" + Web.UrlEncode(state);

            return new OAuth2LoginScreenInfo(usePopup, oauthUrl);
        }

        /// <summary>
        /// These names match the access_token query parameter in GetUserInfo and the client_secret
        /// field in the token request.
        /// </summary>
        public string[] GetSensitiveUrlParams()
        {
            return new string[] { "access_token", "client_secret" };
        }

        public bool SupportsStateVerification => true;

        public OAuth2Token ConvertCodeToToken(string code)
        {
            var content = new StringBuilder();
            content.Append("client_id=" + Web.UrlEncode(_clientId));
            content.Append("&client_secret=" + Web.UrlEncode(_clientSecret));
            content.Append("&code=" + Web.UrlEncode(code));

            // The start time is taken before the request so that the tracked duration covers the
            // whole round trip.
            var startTime = DateTime.Now;
            var postResponseString = Web.HttpWebRequestPost(_oAuthTokenUrl, content.ToString(),
                "application/x-www-form-urlencoded");
            _tracker.TrackAPICall(startTime, TrackingInfo.Operation(nameof(ConvertCodeToToken)));

            var receivedToken = Json.FromJson<StravaOAuthToken>(postResponseString);
            // The athlete JSON is read into the same class as the token response, and only its
            // firstname, lastname and id are used. For example, a user Ann Lee with id 42 yields
            // the label "User: Ann Lee" and user_id "42".
            var userDetails = Json.FromJson<StravaOAuthToken>(GetUserInfo(receivedToken.access_token));

            var newToken = new OAuth2Token()
            {
                access_token = receivedToken.access_token,
                ExtraInfoForUI = $"User: {userDetails.firstname} {userDetails.lastname}",
                user_id = userDetails.id
            };

            return newToken;
        }

        class StravaOAuthToken
        {
            public string access_token { get; set; }
            public string firstname { get; set; }
            public string lastname { get; set; }
            public string id { get; set; }
        }

        private string GetUserInfo(string accessToken)
        {
            try
            {
                var startTime = DateTime.Now;
                var response = Web.HttpWebRequestGet(_oAuthUserDetailsUrl + $"?access_token={Web.UrlEncode(accessToken)}");
                _tracker.TrackAPICall(startTime, TrackingInfo.Operation(nameof(GetUserInfo)));

                return response;
            }
            catch (Exception ex)
            {
                // Any failure of the GET is rethrown as an APIConnectorException that carries the
                // original message and this implementation.
                throw new APIConnectorException(ex.Message, this);
            }
        }

        /// <summary>
        /// Left empty because the flow needs no setup before it starts.
        /// </summary>
        public void OnOAuthFlowStarting()
        {
        }

        public void OnOAuthFlowFinished()
        {
        }
    }
}
