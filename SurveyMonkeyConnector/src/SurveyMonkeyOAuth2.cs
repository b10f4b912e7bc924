/*
 * Implements the authorisation-code flow for the survey API. GetOAuthInfo builds the login URL
 * from the client id, redirect URL and caller-supplied state. ConvertCodeToToken posts the
 * returned code with the client credentials to the token endpoint, then calls the users/me
 * endpoint with the new token to add the user name and id. The resulting token holds only the
 * access token, a user label and the user id, and the flow start and finish hooks do nothing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace SurveyMonkeyConnector
{
    class SurveyMonkeyOAuth2 : IOAuth2Implementation
    {
        private static readonly string oAuthUrl = "https://api.surveymonkey.net/oauth/authorize";
        private static readonly string oAuthTokenUrl = "https://api.surveymonkey.net/oauth/token";
        private static readonly string oAuthUserDetailsUrl = "https://api.surveymonkey.net/v3/users/me";
        /// <summary>
        /// The same redirect URL goes into both the login URL and the token request, which OAuth2
        /// requires to match.
        /// </summary>
        private static readonly string _redirectUrl = CONSTS.GARVOVEX_REDIRECT_URL_v2;

        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly IAPIUsageTracker _tracker;


        public SurveyMonkeyOAuth2(IAPIUsageTracker tracker, string clientId, string clientSecret)
        {
            _tracker = tracker;
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        /// <summary>
        /// UsesRefreshToken is true only if this class also implements
        /// IOAuth2ImplementationRefreshToken.
        /// </summary>
        public OAuth2MetaData GetMetaData()
        {
            return new OAuth2MetaData()
            {
                ClientID = _clientId,
                PreventEmbeddingTokenInRequestUrl = PreventEmbeddingTokenInRequestUrl,
                RedirectURL = _redirectUrl,
                UsesRefreshToken = this is IOAuth2ImplementationRefreshToken
            };
        }

        /// <summary>
        /// These URLs feed the connector's required-permissions list.
        /// </summary>
        public List<string> GetOAuthUrls()
        {
            return new List<string>() { oAuthUrl, oAuthTokenUrl, oAuthUserDetailsUrl, _redirectUrl };
        }

        // https://api.surveymonkey.net/oauth/authorize?
        // 1 response_type: either 'code' or 'token'
        // 2 client_id: client id as issued when your application was registered
        // 3 redirect_uri: url to redirect to after response_type has been issued, redirect_uri must match where callbacks are handled
        public OAuth2LoginScreenInfo GetOAuthInfo(bool usePopup, string state)
        {

            // Client id and redirect URL are URL-encoded; the state value is inserted as given.
            return new OAuth2LoginScreenInfo(usePopup, $"{oAuthUrl}?client_id={Web.UrlEncode(_clientId)}&response_type=code&redirect_uri={Web.UrlEncode(_redirectUrl)}&state={state}");
        }

        /// <summary>
        /// Names the URL parameters that carry credentials, including access_token, which the
        /// connector sends in the query string.
        /// </summary>
        public string[] GetSensitiveUrlParams()
        {
            return new string[] { "access_token", "client_secret", "client_id" };
        }

        public bool SupportsStateVerification
        {
            get { return true; }
        }

        /// <summary>
        /// Reads both replies: access_token from the token endpoint, then username and id from
        /// users/me.
        /// </summary>
        class SurveyMonkeyOAuthToken
        {
            public string access_token { get; set; }
            public string username { get; set; }
            public string id { get; set; }

        }

        public OAuth2Token ConvertCodeToToken(string code)
        {
            // Resource /oauth/token                : https://developer.surveymonkey.com/mashery/authentication
            // Resource /v3/users           : https://developer.surveymonkey.com/api/v3/#users
            // Resource /v3/users/{me}      : https://developer.surveymonkey.com/api/v3/#api-endpoints-get-users-me

            // docs for authentication harvesting
            // https://developer.surveymonkey.com/api/v3/#api-endpoints-get-users-me
            // https://developer.surveymonkey.com/mashery/authentication

            var sb = new StringBuilder();
            // The leading "&" makes the body start with an empty field. The values are URL
            // encoded, so a secret or code with "&", "+" or "=" keeps the form fields intact.
            sb.Append("&client_secret=" + Web.UrlEncode(_clientSecret));
            sb.Append("&code=" + Web.UrlEncode(code));
            sb.Append("&redirect_uri=" + Web.UrlEncode(_redirectUrl));
            sb.Append("&client_id=" + Web.UrlEncode(_clientId));
            sb.Append("&grant_type=authorization_code");            //https://api.surveymonkey.net/oauth/token

            // The duration of each call is reported to the usage tracker.
            DateTime start = DateTime.Now;
            string parseResponse = Web.HttpWebRequestPost(oAuthTokenUrl, sb.ToString(), "application/x-www-form-urlencoded");
            _tracker.TrackAPICall(start, TrackingInfo.Operation("ConvertCodeToToken"));

            SurveyMonkeyOAuthToken o = Json.FromJson<SurveyMonkeyOAuthToken>(parseResponse);
            // The second call needs the new access token, so it can only run after the token reply
            // is parsed.
            SurveyMonkeyOAuthToken userDetails = Json.FromJson<SurveyMonkeyOAuthToken>(GetUserInfo(o.access_token));

            return new OAuth2Token()
            {
                access_token = o.access_token,
                ExtraInfoForUI = $"User: {userDetails.username}",
                user_id = userDetails.id
            };
        }

        /// <summary>
        /// Sends the token as a Bearer header, unlike the connector's data calls, which put it in
        /// the query string.
        /// </summary>
        private string GetUserInfo(string access_token)
        {
            // Get user info using access_token for any additional information retrieval if required in the future.
            try
            {
                DateTime start = DateTime.Now;
                string gucResponse = Web.HttpWebRequestGet(oAuthUserDetailsUrl, null, wr => {
                                wr.ContentType = "application/json";
                    wr.Headers.Add("Authorization", "Bearer " + access_token);
                });

                _tracker.TrackAPICall(start, TrackingInfo.Operation("GetUserInfo"));

                return gucResponse;
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a connector exception carrying only the original
                // message.
                throw new APIConnectorException(e.Message, this);
            }
        }

        public void OnOAuthFlowFinished()
        {
        }

        public bool PreventEmbeddingTokenInRequestUrl
        {
            get { return false; }
        }

        public void OnOAuthFlowStarting()
        {
        }

    }
}
