/*
 * Implements the Slack OAuth2 sign-in flow for the connector framework. GetOAuthInfo builds the
 * authorize URL from the client id, a fixed scope, the redirect URL and a caller-supplied state.
 * ConvertCodeToToken posts the returned code to Slack's token endpoint, checks the reply, then
 * calls auth.test with the new token to fetch a user name for display. Each HTTP call is timed and
 * reported to the shared usage tracker.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using System;
using System.Collections.Generic;
using System.Text;

internal class SlackOAuth2 : IOAuth2Implementation
{
    private static readonly string _oAuthUrl = "https://slack.com/oauth/authorize";
    private static readonly string _oAuthTokenUrl = "https://slack.com/api/oauth.access";
    private static readonly string _oAuthUserDetailsUrl = "https://slack.com/api/auth.test";
    private static readonly string _redirectUrl = APIConnectorInterfaces.CONSTS.GARVOVEX_REDIRECT_URL_v2;
    /// <summary>
    /// Already URL-encoded (':' as %3A, spaces as '+'), so GetOAuthInfo appends it without encoding
    /// it again.
    /// </summary>
    private static readonly string _scope = "team%3Aread+users%3Aread+channels%3Ahistory+channels%3Aread+groups%3Aread+groups%3Ahistory+im%3Ahistory+im%3Aread+users%3Aread.email";

    private readonly string _clientId;
    private readonly string _clientSecret;
    private readonly IAPIUsageTracker _tracker;

    public bool PreventEmbeddingTokenInRequestUrl
    {
        get { return false; }
    }

    public SlackOAuth2(IAPIUsageTracker tracker, string clientId, string clientSecret)
    {
        _tracker = tracker;
        _clientId = clientId;
        _clientSecret = clientSecret;
    }

    public OAuth2MetaData GetMetaData()
    {
        // Scope is reported empty here; the real scope is sent only in the login URL.
        // UsesRefreshToken is true only if the runtime type also implements
        // IOAuth2ImplementationRefreshToken.
        return new OAuth2MetaData
        {
            ClientID = _clientId,
            PreventEmbeddingTokenInRequestUrl = PreventEmbeddingTokenInRequestUrl,
            RedirectURL = _redirectUrl,
            Scope = "",
            UsesRefreshToken = (this is IOAuth2ImplementationRefreshToken)
        };
    }

    /// <summary>
    /// Every endpoint this class contacts, plus the redirect target.
    /// </summary>
    public List<string> GetOAuthUrls()
    {
        return new List<string> { _oAuthUrl, _oAuthTokenUrl, _oAuthUserDetailsUrl, _redirectUrl };
    }

    /// <summary>
    /// State is appended as given, so the caller must pass a value that is already URL-safe.
    /// </summary>
    public OAuth2LoginScreenInfo GetOAuthInfo(bool usePopup, string state)
    {
        return new OAuth2LoginScreenInfo(usePopup, _oAuthUrl + "?client_id=" + Web.UrlEncode(_clientId) +
            "&scope=" + _scope +
            "&redirect_uri=" + Web.UrlEncode(_redirectUrl) +
            "&response_type=code&approval_prompt=force&state=" + state);
    }

    public string[] GetSensitiveUrlParams()
    {
        return new[] { "access_token", "client_secret" };
    }

    public bool SupportsStateVerification
    {
        get { return true; }
    }

    /// <summary>
    /// Property names match Slack's JSON keys so Json.FromJson can map the reply; ok is read as a
    /// string.
    /// </summary>
    private class SlackOAuthToken
    {
        public string ok { get; set; }
        public string access_token { get; set; }
        public string user_id { get; set; }
    }

    public OAuth2Token ConvertCodeToToken(string code)
    {
        var content = new StringBuilder();
        content.Append("client_id=" + _clientId);
        content.Append("&client_secret=" + Web.UrlEncode(_clientSecret));
        // The code is encoded, as the redirect URI is.
        content.Append("&code=" + Web.UrlEncode(code));
        content.Append("&redirect_uri=" + Web.UrlEncode(_redirectUrl));

        // Captured before the request so the tracked time spans the whole round trip.
        var start = DateTime.Now;
        var result = Web.HttpWebRequestPost(_oAuthTokenUrl, content.ToString(), "application/x-www-form-urlencoded");
        _tracker.TrackAPICall(start, TrackingInfo.Operation("ConvertCodeToToken"));

        var tokenResult = Json.FromJson<SlackOAuthToken>(result);

        // Any ok value other than the exact string "true", including a missing one, fails and
        // passes the raw reply as the message.
        if (tokenResult.ok != "true")
        {
            throw new APIConnectorException(result, this);
        }

        // A second request using the new token; if it fails, no token is returned.
        var info = "User: " + GetUserName(tokenResult.access_token);

        return new OAuth2Token
        {
            access_token = tokenResult.access_token,
            ExtraInfoForUI = info,
            user_id = tokenResult.user_id
        };
    }

    private string GetUserName(string access_token)
    {
        try
        {
            var start = DateTime.Now;
            var result = Web.HttpWebRequestGet(string.Format("{0}?token={1}", _oAuthUserDetailsUrl, access_token));
            _tracker.TrackAPICall(start, TrackingInfo.Operation("GetUserName"));

            var doc = Json.JsonToXml(result);

            // JsonToXml places the reply under a root element, so this reads the top-level "user"
            // field of auth.test.
            return doc.SelectSingleNode("//root/user").InnerText;

        }
        catch (Exception ex)
        {
            // Wraps any failure, such as a network error or a missing user node, keeping only its
            // message.
            throw new APIConnectorException(ex.Message, this);
        }
    }

    /// <summary>
    /// Nothing to prepare or clean up around the flow for Slack.
    /// </summary>
    public void OnOAuthFlowStarting()
    {
    }

    public void OnOAuthFlowFinished()
    {

    }
}
