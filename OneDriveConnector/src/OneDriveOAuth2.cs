/*
 * Implements the OAuth2 authorization-code and refresh-token flows against the Microsoft account
 * login endpoints. GetOAuthInfo builds the authorize URL from the client id, scope, redirect URL
 * and the caller's state. ConvertCodeToToken exchanges the returned code at the token endpoint,
 * then calls the user-details endpoint with the new access token to get a display name and id.
 * RefreshAccessToken later posts the stored refresh token to obtain a fresh access token. Each
 * HTTP call is timed and reported to the tracker, and the credentials and tracker are fixed at
 * construction.
 */
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using System.Text;
using APIConnectorInterfaces;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using System.Collections.Generic;
using System;
// ReSharper disable InconsistentNaming

namespace OneDriveConnector
{
    public class OneDriveOAuth2 : IOAuth2ImplementationRefreshToken
    {
        private static readonly string oAuthUrl = "https://login.live.com/oauth20_authorize.srf";
        private static readonly string oAuthTokenUrl = "https://login.live.com/oauth20_token.srf";
        private static readonly string oAuthUserDetailsUrl = "https://apis.live.net/v5.0/me";
        private static readonly string redirectUrl = CONSTS.GARVOVEX_REDIRECT_URL_v2;
        /// <summary>
        /// Stored URL-encoded for the authorize URL. GetMetaData decodes it to "offline_access
        /// onedrive.readonly". The offline_access scope is what makes the token endpoint issue a
        /// refresh token.
        /// </summary>
        private static readonly string _scope = "offline_access%20onedrive.readonly";

        private readonly string clientId;
        private readonly string clientSecret;
        
        private readonly IAPIUsageTracker _tracker;

        public OneDriveOAuth2(IAPIUsageTracker tracker, string clientId, string clientSecret)
        {
            _tracker = tracker;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
        }

        #region Implementation of IOAuth2Implementation

        /// <summary>
        /// UsesRefreshToken is always true, since this class implements
        /// IOAuth2ImplementationRefreshToken.
        /// </summary>
        public OAuth2MetaData GetMetaData()
        {
            return new OAuth2MetaData
            {
                ClientID = clientId,
                PreventEmbeddingTokenInRequestUrl = PreventEmbeddingTokenInRequestUrl,
                RedirectURL = redirectUrl,
                Scope = _scope.Replace("%20", " "),
                UsesRefreshToken = this is IOAuth2ImplementationRefreshToken,
            };
        }

        /// <summary>
        /// The connector turns this list into its required permissions, after removing duplicates.
        /// </summary>
        public List<string> GetOAuthUrls()
        {
            return new List<string>
            {
                oAuthUrl,
                oAuthTokenUrl,
                oAuthUserDetailsUrl,
                redirectUrl
            };
        }

        /// <summary>
        /// The state value is appended unchanged, so the host can match it against the redirect
        /// when SupportsStateVerification is true.
        /// </summary>
        OAuth2LoginScreenInfo IOAuth2Implementation.GetOAuthInfo(bool usePopup, string state)
        {
            return new OAuth2LoginScreenInfo(usePopup, oAuthUrl + "?client_id=" + clientId + "&scope=" + _scope +
                                                       "&response_type=code&redirect_uri=" + redirectUrl + "&state=" + state);
        }

        public bool SupportsStateVerification => true; // https://blog.onedrive.com/csrf-mitigation-for-onedrive-api-apps/

        /// <summary>
        /// Builds a form-encoded body in which only the secret and the code are URL-encoded. The
        /// tracker is called only after the POST returns, so a failed request is not tracked.
        /// </summary>
        public OAuth2Token ConvertCodeToToken(string code)
        {
            var sb = new StringBuilder();
            sb.Append("client_id=" + clientId);
            sb.Append("&client_secret=" + Web.UrlEncode(clientSecret));
            sb.Append("&redirect_uri=" + redirectUrl);
            sb.Append("&code=" + Web.UrlEncode(code));
            sb.Append("&grant_type=authorization_code");

            var start = DateTime.Now;
            var ResponseBody = Web.HttpWebRequestPost(oAuthTokenUrl, sb.ToString(), "application/x-www-form-urlencoded");
            _tracker.TrackAPICall(start, TrackingInfo.Operation("ConvertCodeToToken"));

            var RES = Json.FromJson<OneDriveOAuthToken>(ResponseBody);
            // The user-info response is parsed into the same token class, but only its name and id
            // are read.
            var USERINFO = Json.FromJson<OneDriveOAuthToken>(GetUserInfo(RES.access_token));
            
            // Only the refresh token is kept. The access token from this exchange is discarded and
            // obtained later through RefreshAccessToken.
            var ret = new OAuth2Token
            {
                refresh_token = RES.refresh_token,
                ExtraInfoForUI = $"User: {USERINFO.name}",
                user_id = USERINFO.id
            };
            return ret;
        }

        /// <summary>
        /// Any failure is rethrown as an APIConnectorException that keeps only the original
        /// message.
        /// </summary>
        private string GetUserInfo(string access_token)
        {
            try
            {
                var start = DateTime.Now;
                var result = Web.HttpWebRequestGet(string.Format("{0}?access_token={1}", oAuthUserDetailsUrl, access_token));
                _tracker.TrackAPICall(start,TrackingInfo.Operation("GetUserInfo"));
                return result;
            }
            catch (Exception ex)
            {
                throw new APIConnectorException(ex.Message, this);
            }
        }

        /// <summary>
        /// Names of the URL and form parameters that this implementation reports as sensitive.
        /// </summary>
        public string[] GetSensitiveUrlParams()
        {
            return new[] { "access_token", "refresh_token", "client_secret" };
        }

        public bool PreventEmbeddingTokenInRequestUrl => false;

        /// <summary>
        /// Uses the same form layout as ConvertCodeToToken, with grant_type refresh_token. The
        /// response's expires_in is copied into expires_in_seconds.
        /// </summary>
        public OAuth2Token RefreshAccessToken(string refresh_token)
        {
            var sb = new StringBuilder();
            sb.Append("client_id=" + clientId);
            sb.Append("&client_secret=" + Web.UrlEncode(clientSecret));
            sb.Append("&redirect_uri=" + redirectUrl);
            sb.Append("&refresh_token=" + refresh_token);
            sb.Append("&grant_type=refresh_token");

            var start = DateTime.Now;
            var response = Web.HttpWebRequestPost(oAuthTokenUrl, sb.ToString(), "application/x-www-form-urlencoded");
            _tracker.TrackAPICall(start,TrackingInfo.Operation("RefreshAccessToken"));
            var oauth = Json.FromJson<OneDriveOAuthToken>(response);

            return new OAuth2Token {access_token = oauth.access_token, refresh_token = oauth.refresh_token, expires_in_seconds = oauth.expires_in};
        }

        /// <summary>
        /// Neither flow hook needs any work for this provider.
        /// </summary>
        public void OnOAuthFlowFinished()
        {
        }

        public void OnOAuthFlowStarting()
        {
            
        }

        #endregion
        
        /// <summary>
        /// One shape covers both the token response and the user-info response. Fields absent from
        /// a response keep their default values.
        /// </summary>
        private class OneDriveOAuthToken
        {
            public string access_token { get; set; }
            public string refresh_token { get; set; }
            public string name { get; set; }
            public string id { get; set; }
            public int expires_in { get; set; }
        }
    }
}
