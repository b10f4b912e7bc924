using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;

namespace APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations
{
    /// <summary>
    /// Google's OAuth2 sign-in, shared by the Google connectors: offline access, so a code gives an
    /// access token and a refresh token; the connectors keep the refresh token and get access tokens
    /// from it (IOAuth2WithRefreshTokenAPIHelper).
    /// </summary>
    public class GoogleOAuth2Implementation : IOAuth2ImplementationRefreshToken
    {
        public const string OAUTH_URL = "https://accounts.google.com/o/oauth2/auth";
        public const string OAUTH_TOKEN_URL = "https://accounts.google.com/o/oauth2/token";
        public const string OAUTH_USERINFO_URL = "https://www.googleapis.com/oauth2/v2/userinfo";
        /// <summary>
        /// The page where a user removes the access given to a connector.
        /// </summary>
        public const string OAUTH_REVOKE_URL = "https://myaccount.google.com/permissions";

        /// <summary>
        /// A CanAuthenticate table's check: "authenticated" is "true" when the refresh token works,
        /// else "error_message" says why.
        /// </summary>
        public static readonly (string Column, string TrueValue, string ErrorMessageColumn) CheckAuthTable = ("authenticated", "true", "error_message");

        public static readonly TableSchema CanAuthTableSchema = new TableSchema(new[] {
            new TableColumn("authenticated"), new TableColumn("error_message")
        }, eSchemaErrorMode.IgnoreExtraData, eSchemaColumnMode.AddIfNotPresent);

        private readonly IAPIUsageTracker _tracker;
        private readonly string _scope;
        private readonly string _redirectUrl;
        private string _clientId;
        private string _clientSecret;
        private Action _onOAuthFlowFinished;

        /// <summary>
        /// scope: space-separated; without redirectUrl, the program's own redirect page is used.
        /// </summary>
        public GoogleOAuth2Implementation(IAPIUsageTracker tracker, string clientId, string clientSecret, string scope, string redirectUrl = null)
        {
            _tracker = tracker;
            _clientId = clientId;
            _clientSecret = clientSecret;
            _scope = scope;
            _redirectUrl = string.IsNullOrEmpty(redirectUrl) ? CONSTS.GARVOVEX_REDIRECT_URL_v2 : redirectUrl;
        }

        /// <summary>
        /// For connectors whose client id and secret are parameters, changed after construction.
        /// </summary>
        public void ResetClientIdAndSecret(string clientId, string clientSecret)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        public void SetOnOAuthFlowFinishedHandler(Action handler)
        {
            _onOAuthFlowFinished = handler;
        }

        public OAuth2MetaData GetMetaData() => new OAuth2MetaData
        {
            ClientID = _clientId,
            RedirectURL = _redirectUrl,
            Scope = _scope,
            UsesRefreshToken = true,
            PreventEmbeddingTokenInRequestUrl = PreventEmbeddingTokenInRequestUrl
        };

        public List<string> GetOAuthUrls() => new List<string> { OAUTH_URL, OAUTH_TOKEN_URL, OAUTH_USERINFO_URL, _redirectUrl };

        /// <summary>
        /// access_type=offline with approval_prompt=force: every sign-in returns a refresh token.
        /// </summary>
        public OAuth2LoginScreenInfo GetOAuthInfo(bool usePopup, string state) => new OAuth2LoginScreenInfo(usePopup, OAUTH_URL +
            "?response_type=code&access_type=offline&approval_prompt=force" +
            "&client_id=" + Web.UrlEncode(_clientId) +
            "&redirect_uri=" + Web.UrlEncode(_redirectUrl) +
            "&scope=" + Web.UrlEncode(_scope) +
            "&state=" + Web.UrlEncode(state));

        public bool SupportsStateVerification => true;

        /// <summary>
        /// The code for an access and a refresh token, then the signed-in user from the user info call.
        /// </summary>
        public OAuth2Token ConvertCodeToToken(string code)
        {
            var token = PostToTokenUrl("grant_type=authorization_code&code=" + Web.UrlEncode(code) + "&redirect_uri=" + Web.UrlEncode(_redirectUrl), nameof(ConvertCodeToToken));
            var user = GetUserInfo(token.access_token);
            return new OAuth2Token
            {
                access_token = token.access_token,
                refresh_token = token.refresh_token,
                expires_in_seconds = token.expires_in,
                user_id = user.id,
                ExtraInfoForUI = "User: " + (string.IsNullOrEmpty(user.email) ? user.name : user.email)
            };
        }

        /// <summary>
        /// A new access token for the refresh token; Google keeps the refresh token, so it comes back
        /// only when the reply holds a new one.
        /// </summary>
        public OAuth2Token RefreshAccessToken(string refreshToken)
        {
            var token = PostToTokenUrl("grant_type=refresh_token&refresh_token=" + Web.UrlEncode(refreshToken), nameof(RefreshAccessToken));
            return new OAuth2Token { access_token = token.access_token, refresh_token = token.refresh_token, expires_in_seconds = token.expires_in };
        }

        /// <summary>
        /// The CanAuthenticate table: one row, "true" when the refresh token gives an access token
        /// that the user info call accepts, else "false" and the reason.
        /// </summary>
        public DataTable GetAuthCheckTable(string refreshToken, IDataHelper dataHelper, ILogger logger)
        {
            var dt = dataHelper.CreateEmptyDataTable(CheckAuthTable.Column, CheckAuthTable.ErrorMessageColumn);
            if (string.IsNullOrEmpty(refreshToken))
            {
                dt.Rows.Add("false", "No refresh token was given.");
                return dt;
            }
            try
            {
                GetUserInfo(RefreshAccessToken(refreshToken).access_token);
                dt.Rows.Add(CheckAuthTable.TrueValue, "NA");
            }
            catch (Exception e)
            {
                logger.Warn(this, e, "Google authentication check failed.");
                dt.Rows.Add("false", e.Message);
            }
            return dt;
        }

        public string[] GetSensitiveUrlParams() => new[] { "access_token", "refresh_token", "client_secret", "code" };

        public void OnOAuthFlowStarting()
        {
        }

        public void OnOAuthFlowFinished()
        {
            _onOAuthFlowFinished?.Invoke();
        }

        public bool PreventEmbeddingTokenInRequestUrl => false;

        private GoogleToken PostToTokenUrl(string grant, string operation)
        {
            var body = grant + "&client_id=" + Web.UrlEncode(_clientId) + "&client_secret=" + Web.UrlEncode(_clientSecret);
            var startTime = DateTime.Now;
            var json = Call(() => Web.HttpWebRequestPost(OAUTH_TOKEN_URL, body, "application/x-www-form-urlencoded", "application/json"));
            _tracker.TrackAPICall(startTime, TrackingInfo.Operation(operation));
            var token = Json.FromJson<GoogleToken>(json);
            if (string.IsNullOrEmpty(token.access_token))
                throw new APIConnectorException("Google sign-in gave no access token: " + json, this);
            return token;
        }

        private GoogleUser GetUserInfo(string accessToken)
        {
            var startTime = DateTime.Now;
            var json = Call(() => Web.HttpWebRequestGet(OAUTH_USERINFO_URL, null, w => w.Headers["Authorization"] = "Bearer " + accessToken));
            _tracker.TrackAPICall(startTime, TrackingInfo.Operation(nameof(GetUserInfo)));
            return Json.FromJson<GoogleUser>(json);
        }

        /// <summary>
        /// A refusal is Google's JSON error in the body of a 400 or 401: its text becomes the message.
        /// </summary>
        private string Call(Func<string> request)
        {
            try
            {
                return request();
            }
            catch (WebException e) when (e.Response != null)
            {
                using (var reader = new StreamReader(e.Response.GetResponseStream(), Encoding.UTF8))
                {
                    throw new APIConnectorException("Google sign-in refused: " + reader.ReadToEnd(), this, e);
                }
            }
        }

        private class GoogleToken
        {
            public string access_token { get; set; }
            public string refresh_token { get; set; }
            public int? expires_in { get; set; }
        }

        private class GoogleUser
        {
            public string id { get; set; }
            public string email { get; set; }
            public string name { get; set; }
        }
    }
}
