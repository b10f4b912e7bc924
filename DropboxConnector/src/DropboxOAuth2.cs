/*
 * Runs the Dropbox authorization-code OAuth2 flow. It builds the login URL from the client id,
 * redirect URL and the caller's state, then swaps the returned code for an access token with a
 * form-encoded POST to the token endpoint. It then looks up the account email to label the token
 * in the UI. Each HTTP call is reported to the usage tracker with the time taken just before the
 * request.
 */
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using System;
using System.Net;

namespace DropboxConnector
{

    public class DropboxOAuth2 : IOAuth2Implementation
    {
        private readonly string _redirectUrl;
        private readonly string _clientId;
        private readonly string _clientSecret;
        /// <summary>
        /// Receives one call record per HTTP request this class makes.
        /// </summary>
        private readonly APIConnectorInterfaces.Interfaces.Connector_Services.IAPIUsageTracker _tracker;

        internal DropboxOAuth2(APIConnectorInterfaces.Interfaces.Connector_Services.IAPIUsageTracker tracker, string clientId, string clientSecret, string redirUrl)
        {
            _tracker = tracker;
            _clientId = clientId;
            _clientSecret = clientSecret;
            _redirectUrl = redirUrl;
        }

        public OAuth2MetaData GetMetaData()
        {
            return new OAuth2MetaData()
            {
                ClientID = _clientId,
                PreventEmbeddingTokenInRequestUrl = PreventEmbeddingTokenInRequestUrl,
                RedirectURL = _redirectUrl,
                Scope = "",
                UsesRefreshToken = this is IOAuth2ImplementationRefreshToken
            };
        }

        public System.Collections.Generic.List<string> GetOAuthUrls()
        {
            // Authorize URL, token URL, then redirect URL, in that order.
            return new System.Collections.Generic.List<string>() { oAuthUrl, oAuthTokenUrl, _redirectUrl };
        }

        public OAuth2LoginScreenInfo GetOAuthInfo(bool usePopup, string state)
        {
            // The client id and redirect URL are appended without URL encoding, and state is
            // passed through as given so it can be checked on return.
            return new OAuth2LoginScreenInfo(usePopup, oAuthUrl + "?client_id=" + _clientId + "&response_type=code&redirect_uri=" + _redirectUrl + "&force_reapprove=true&state=" + state);
        }

        public bool SupportsStateVerification { get { return true; } }

        public OAuth2Token ConvertCodeToToken(string code)
        {
            var data = new System.Text.StringBuilder();
            data.Append("client_id=" + _clientId);
            data.Append("&client_secret=" + WebUtility.UrlEncode(_clientSecret));
            // Must match the redirect URL sent in the authorize request.
            data.Append("&redirect_uri=" + _redirectUrl);
            // The secret and code are URL encoded into the form body, so a value containing '&' or
            // '=' stays one field.
            data.Append("&code=" + WebUtility.UrlEncode(code));
            data.Append("&grant_type=authorization_code");

            // Captured before the POST so the tracker gets the start time of the call.
            var trackingInfo = DateTime.Now;
            var result = APIConnectorInterfaces.Helpers.Web.HttpWebRequestPost(oAuthTokenUrl, data.ToString(), "application/x-www-form-urlencoded", null, null);
            _tracker.TrackAPICall(trackingInfo, APIConnectorInterfaces.Interfaces.Connector_Services.TrackingInfo.Operation("ConvertCodeToToken", null));

            // Only access_token and account_id are read; account_id becomes the token's user_id.
            var token = APIConnectorInterfaces.Helpers.Json.FromJson<DropboxOAuthToken>(result);
            var oatoken = new OAuth2Token()
            {
                access_token = token.access_token,
                user_id = token.account_id
            };

            // A failed lookup yields null, so the token is still returned, just without
            // ExtraInfoForUI.
            var username = GetUserName(token.access_token);
            if (!string.IsNullOrEmpty(username))
            {
                oatoken.ExtraInfoForUI = "User: " + username;
            }

            return oatoken;
        }

        private string GetUserName(string access_token)
        {
            try
            {
                var trackingInfo = DateTime.Now;
                // A POST with no body; the access token goes only in the bearer Authorization
                // header.
                var result = APIConnectorInterfaces.Helpers.Web.HttpWebRequestPost("https://api.dropboxapi.com/2/users/get_current_account", null, null, null, (HttpWebRequest req) =>
                {
                    req.Headers.Add("Authorization", "Bearer " + access_token);
                });
                _tracker.TrackAPICall(trackingInfo, APIConnectorInterfaces.Interfaces.Connector_Services.TrackingInfo.Operation("GetUserName", null));

                return APIConnectorInterfaces.Helpers.Json.FromJson<UserJSON>(result).email;
            }
            catch (Exception)
            {
                // Any failure, from the request, the tracking call or the JSON parsing, becomes
                // null instead of failing the token exchange.
                return null;
            }
        }

        public void OnOAuthFlowFinished()
        {

        }

        public void OnOAuthFlowStarting()
        {

        }

        public bool PreventEmbeddingTokenInRequestUrl { get { return false; } }

        public string[] GetSensitiveUrlParams()
        {
            // Query parameters that carry credentials.
            return new string[] { "access_token", "refresh_token", "client_secret" };
        }

        private static readonly string oAuthUrl = "https://www.dropbox.com/1/oauth2/authorize";
        private static readonly string oAuthTokenUrl = "https://api.dropboxapi.com/1/oauth2/token";


        /// <summary>
        /// Property names match the JSON field names of the token response so deserialization can
        /// fill them.
        /// </summary>
        class DropboxOAuthToken
        {
            public string access_token { get; set; }
            public string account_id { get; set; }
        }

        /// <summary>
        /// Only email is used, from the current-account response.
        /// </summary>
        public class UserJSON
        {
            public string email { get; set; }

            public string account_id { get; set; }

        }

    }
}
