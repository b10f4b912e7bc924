/*
 * Implements Bitly's OAuth2 authorization-code login for the connector framework. A caller sends
 * the user to the URL from GetOAuthInfo, then passes the returned code to ConvertCodeToToken. That
 * method form-POSTs the code to the token endpoint and checks the JSON reply. It then uses the new
 * token to fetch the user's display name for the UI. Each HTTP call is timed and reported to the
 * usage tracker.
 */
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using System;
using System.Collections.Generic;
using System.Text;

namespace BitlyConnector
{
    public class BitlyOAuth2 : IOAuth2Implementation
    {
        /// <summary>
        /// GetOAuthUrls exposes these three endpoints, followed by the redirect URL.
        /// </summary>
        private static readonly string oAuthUrl = @"https://bitly.com/oauth/authorize";
        private static readonly string oAuthTokenUrl = @"https://api-ssl.bitly.com/oauth/access_token";
        private static readonly string oAuthUserDetailsUrl = "https://api-ssl.bitly.com/v3/user/info";
        private readonly string clientId;
        private readonly string clientSecret;
        private readonly string redirectUrl;
        private readonly IAPIUsageTracker _tracker;

        public BitlyOAuth2(IAPIUsageTracker tracker, string clientId, string clientSecret, string redirectUrl)
        {
            _tracker = tracker;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.redirectUrl = redirectUrl;
        }

        public OAuth2MetaData GetMetaData()
        {
            var md = new OAuth2MetaData();
            md.ClientID = clientId;
            md.PreventEmbeddingTokenInRequestUrl = this.PreventEmbeddingTokenInRequestUrl;
            md.RedirectURL = redirectUrl;
            md.Scope = "";
            // Decided by a runtime type check, so this is true only when the actual object also
            // implements the refresh-token interface.
            md.UsesRefreshToken = this is IOAuth2ImplementationRefreshToken;
            return md;
        }

        public List<string> GetOAuthUrls()
        {
            return new List<string> { oAuthUrl, oAuthTokenUrl, oAuthUserDetailsUrl, redirectUrl };
        }

        public OAuth2LoginScreenInfo GetOAuthInfo(bool usePopup, string state)
        {
            // The caller's state value is carried in the authorize URL, which matches
            // SupportsStateVerification returning true.
            return new OAuth2LoginScreenInfo(usePopup, oAuthUrl + "?client_id=" + clientId + "&redirect_uri=" + redirectUrl + "&state=" + state);
        }

        public bool SupportsStateVerification { get 
            { 
                return true; 
            } }

        public OAuth2Token ConvertCodeToToken(string code)
        {
            // The code and secret are URL encoded, so a value containing '&' or '=' stays one
            // field.
            var postData = new StringBuilder();
            postData.Append("client_id=" + clientId);
            postData.Append("&client_secret=" + Web.UrlEncode(clientSecret));
            postData.Append("&redirect_uri=" + redirectUrl);
            postData.Append("&code=" + Web.UrlEncode(code));

            // The start time is taken before the POST, so the tracked duration covers the whole
            // request.
            var startTime = DateTime.Now;
            var response = Web.HttpWebRequestPost(oAuthTokenUrl, postData.ToString(), "application/x-www-form-urlencoded", "application/json");
            _tracker.TrackAPICall(startTime, TrackingInfo.Operation("ConvertCodeToToken"));      

            var token = Json.FromJson<BitlyToken>(response);
            // Any non-empty status_txt counts as failure, and the full response body goes into the
            // exception message.
            if (!string.IsNullOrEmpty(token.status_txt))
                throw new APIConnectorInterfaces.Exceptions.APIConnectorException("Error authenticating with bit.ly - response was "+response, this);

            // This is a second request, so if the name lookup fails the whole conversion throws
            // even though a token was already issued.
            string extraInfoForUI = "User: " + GetUserName(token.access_token);
            return new OAuth2Token { access_token = token.access_token, ExtraInfoForUI = extraInfoForUI, user_id = token.login };
        }

        private string GetUserName(string access_token)
        {
            try
            {
                var startTime = DateTime.Now;
                var res = Web.HttpWebRequestGet(string.Format("{0}?access_token={1}", oAuthUserDetailsUrl, access_token));
                _tracker.TrackAPICall(startTime, TrackingInfo.Operation("GetUserName"));      

                // The JSON is mapped to XML under a "data" root and then queried by XPath. If
                // display_name is absent, InnerText is read on null and throws; the catch rewraps
                // that error with its message.
                var userXml = Json.JsonToXml(res, "data");
                string name = userXml.SelectSingleNode("//data/display_name").InnerText;
                return name;
            }
            catch (Exception ex)
            {
                throw new APIConnectorInterfaces.Exceptions.APIConnectorException(ex.Message, this);
            }
        }

        /// <summary>
        /// These are the query parameter names whose values are sensitive: the token used in
        /// GetUserName and the secret sent at exchange.
        /// </summary>
        public string[] GetSensitiveUrlParams()
        {
            return new string[] { "access_token", "client_secret" };
        }

        /// <summary>
        /// Both flow hooks do nothing for Bitly.
        /// </summary>
        public void OnOAuthFlowFinished()
        {
        }
        public void OnOAuthFlowStarting()
        {
        }

        /// <summary>
        /// Returning false allows the token in request URLs, as GetUserName sends it.
        /// </summary>
        public bool PreventEmbeddingTokenInRequestUrl
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Deserialisation target whose property names match the JSON keys; only access_token,
        /// login and status_txt are read.
        /// </summary>
        class BitlyToken
        {
            public string access_token { get; set; }
            public string login { get; set; }
            public string apiKey { get; set; }
            public string status_code { get; set; }
            public string status_txt { get; set; }
        }
    }
}
