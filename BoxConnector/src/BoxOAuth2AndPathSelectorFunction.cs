/*
 * Runs Box's OAuth2 authorization-code flow for the connector, and supplies an XPath selector that
 * joins text values. BoxOAuth2 builds the login URL and posts form-encoded requests to the token
 * endpoint, either to exchange a code or to refresh a token. After a code exchange it calls the
 * users/me endpoint to label the connection. Each outbound call is timed and reported to the usage
 * tracker. PathSelectorFunction is independent of the OAuth class.
 */
using System;
using System.Collections.Generic;
using System.Text;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Helpers;
using System.Xml;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace BoxConnector
{
	public class BoxOAuth2 : IOAuth2ImplementationRefreshToken, IOAuth2Implementation, IAlwaysCreatesNewRefreshToken
    {
        /// <summary>
        /// Deserialization target for both the token response and the users/me response; each
        /// caller reads only the fields it needs.
        /// </summary>
        private class BoxOAuthToken
		{
			public int expires_in { get; set; }
			public string access_token { get; set; }
			public string refresh_token { get; set; }
			public string token_type { get; set; }
			public string login { get; set; }
			public string id { get; set; }
		}

		private static readonly string oAuthUrl = "https://app.box.com/api/oauth2/authorize";
		private static readonly string oAuthTokenUrl = "https://api.box.com/oauth2/token";
		private static readonly string oAuthUserDetailsUrl = "https://api.box.com/2.0/users/me";
		private static readonly string redirectUrl = CONSTS.GARVOVEX_REDIRECT_URL_v2;
       
        private readonly string clientId;
		private readonly string clientSecret;
        private readonly IAPIUsageTracker _tracker;

        /// <summary>
        /// clientId and clientSecret go into every token request body; clientSecret is URL-encoded
        /// there, clientId is not.
        /// </summary>
        public BoxOAuth2(IAPIUsageTracker tracker, string clientId, string clientSecret)
        {
            _tracker = tracker;
            this.clientId = clientId;
			this.clientSecret = clientSecret;
		}

		public OAuth2MetaData GetMetaData()
		{
            return new OAuth2MetaData
			{ 
				ClientID = clientId,
				PreventEmbeddingTokenInRequestUrl = PreventEmbeddingTokenInRequestUrl,
				RedirectURL = redirectUrl,
				Scope = "",
				UsesRefreshToken = this != null
			};
		}

		public List<string> GetOAuthUrls()
		{
			return new List<string> { oAuthUrl, oAuthTokenUrl, oAuthUserDetailsUrl, redirectUrl };
		}

        OAuth2LoginScreenInfo IOAuth2Implementation.GetOAuthInfo(bool usePopup, string state)
		{
			// Built by plain concatenation, so clientId, redirectUrl and state enter the query
			// exactly as passed.
			return new OAuth2LoginScreenInfo(usePopup, oAuthUrl + "?client_id=" + clientId + "&response_type=code&redirect_uri=" + redirectUrl + "&state=" + state);
		}

		public bool SupportsStateVerification => true;

		public OAuth2Token ConvertCodeToToken(string code)
		{
			var sb = new StringBuilder();
			sb.Append("client_id=" + clientId);
			sb.Append("&client_secret=" + Web.UrlEncode(clientSecret));
			sb.Append("&redirect_uri=" + redirectUrl);
			sb.Append("&code=" + Web.UrlEncode(code));
			sb.Append("&grant_type=authorization_code");

            // The clock starts just before the POST, so the tracker records only the request's
            // duration; if the POST throws, no call is tracked.
            var startAt = DateTime.Now;
            string oAuthResponse = Web.HttpWebRequestPost(oAuthTokenUrl, sb.ToString(), "application/x-www-form-urlencoded", "application/json");
            _tracker.TrackAPICall(startAt, TrackingInfo.Operation("ConvertCodeToToken"));

            var token = Json.FromJson<BoxOAuthToken>(oAuthResponse);
            // The new access token is used only for the user lookup; the returned OAuth2Token
            // carries the refresh token, the user's login for display and the user id, but no
            // access token.
            var userInfo = Json.FromJson<BoxOAuthToken>(GetUserInfo(token.access_token));
           
            return new OAuth2Token
			{
				refresh_token = token.refresh_token,
				ExtraInfoForUI = $@"User: {userInfo.login}",
				user_id = userInfo.id,
			};

		}
		string GetUserInfo(string access_token)
		{
			// Any failure, including one from the tracker, is rethrown as APIConnectorException
			// and keeps only the original message.
			try
			{
                var startAt = DateTime.Now;
                string res = Web.HttpWebRequestGet(oAuthUserDetailsUrl + "?access_token=" + access_token);
                _tracker.TrackAPICall(startAt, TrackingInfo.Operation("GetUserInfo"));
                return res;
            }
			catch (Exception e)
			{
				throw new APIConnectorException(e.Message, this);
			}
		}



        public string[] GetSensitiveUrlParams() { 
            return new string[] { "access_token", "refresh_token", "client_secret" };
        }

        int IAlwaysCreatesNewRefreshToken.ValidityOfRefreshTokenDays { get { return 0; } }

        /// <summary>
        /// Posts a refresh_token grant to the same token endpoint and returns the new access token,
        /// the refresh token from the response, and the lifetime in seconds taken from expires_in.
        /// </summary>
        public OAuth2Token RefreshAccessToken(string refresh_token)
		{
			var sb = new StringBuilder();
			sb.Append("client_id=" + clientId);
			sb.Append("&client_secret=" + Web.UrlEncode(clientSecret));
			sb.Append("&redirect_uri=" + redirectUrl);
			sb.Append("&refresh_token=" + refresh_token);
			sb.Append("&grant_type=refresh_token");
                 
            var startAt = DateTime.Now;
            string res = Web.HttpWebRequestPost(oAuthTokenUrl, sb.ToString(), "application/x-www-form-urlencoded", "application/json");
            _tracker.TrackAPICall(startAt, TrackingInfo.Operation("RefreshAccessToken"));

            BoxOAuthToken token = Json.FromJson<BoxOAuthToken>(res);
            return new OAuth2Token{ 				
				access_token = token.access_token,
				refresh_token = token.refresh_token,
				expires_in_seconds = token.expires_in
			};
		}

		public void OnOAuthFlowFinished(){ }
		public void OnOAuthFlowStarting(){ }

		public bool PreventEmbeddingTokenInRequestUrl => true;
	}

	public class PathSelectorFunction : SelectorFunction
	{
		string _collectionXPath;
		string _propertyXPath;

		/// <summary>
		/// Write-only; GetValue reads both fields on every call, so set them before it runs.
		/// </summary>
		public string CollectionXPath { set { _collectionXPath = value; } }
		public string PropertyXPath { set { _propertyXPath = value; } }

		public PathSelectorFunction()
		{
			// For each node matched by the collection path, takes the first node matched by the
			// property path and joins the non-empty texts with "/". For example, texts "A", "" and
			// "B" give "A/B", and no matches give an empty string.
			GetValue = (XmlNode node, XmlNamespaceManager manager) =>
			{
				XmlNodeList nodeList = node.SelectNodes(_collectionXPath);

				StringBuilder names = new StringBuilder();

				if (nodeList != null)
				{
					foreach (XmlNode child in nodeList)
					{
						XmlNode name = child.SelectSingleNode(_propertyXPath);
						if (name != null && !string.IsNullOrEmpty(name.InnerText))
						{
							if (names.Length > 0)
							{
								names.Append("/");
							}

							names.Append(name.InnerText);
						}
					}
				}
				return names.ToString();
			};
		}
	}
}
