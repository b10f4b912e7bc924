/*
 * Implements the GitHub OAuth2 authorization-code flow for the connector. GetOAuthInfo builds the
 * login URL with the client id, the repo scope, the redirect URL and the caller's state value.
 * After the user approves, ConvertCodeToToken posts the code and the client secret to the token
 * endpoint, and GetUserInfo then fetches the user's login and id to label the token. No refresh
 * token is involved, and the flow start and finish hooks do nothing.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Declares only IOAuth2Implementation, so the refresh-token check in GetMetaData is false for this
/// class.
/// </summary>
internal class GitHubOAuth2 : IOAuth2Implementation
{
    public bool PreventEmbeddingTokenInRequestUrl => false;

    private static readonly string _oAuthUrl = "https://github.com/login/oauth/authorize";
    private static readonly string _oAuthTokenUrl = "https://github.com/login/oauth/access_token";
    private static readonly string _oAuthUserDetailsUrl = "https://api.github.com/user";
    private static readonly string _redirectUrl = CONSTS.GARVOVEX_REDIRECT_URL_v2;
    private static readonly string _scope = "repo";
    private readonly string _clientId;
    private readonly string _clientSecret;
    private readonly IAPIUsageTracker _tracker;

    public GitHubOAuth2(IAPIUsageTracker tracker, string clientId, string clientSecret)
    {
        _tracker = tracker;
        _clientId = clientId;
        _clientSecret = clientSecret;
    }

    public OAuth2MetaData GetMetaData()
    {
        // Metadata the host uses to drive the flow. UsesRefreshToken is worked out from the
        // runtime type instead of being fixed.
        return new OAuth2MetaData
        {
            ClientID = _clientId,
            PreventEmbeddingTokenInRequestUrl = PreventEmbeddingTokenInRequestUrl,
            RedirectURL = _redirectUrl,
            Scope = "",
            UsesRefreshToken = (this is IOAuth2ImplementationRefreshToken)
        };
    }

    public List<string> GetOAuthUrls()
    {
        return new List<string>()
        {
            _oAuthUrl,
            _oAuthTokenUrl,
            _redirectUrl
        };
    }

    /// <summary>
    /// The state value is appended as given, while the client id and the redirect URL are
    /// URL-encoded.
    /// </summary>
    public OAuth2LoginScreenInfo GetOAuthInfo(bool usePopup, string state)
    {
        return new OAuth2LoginScreenInfo(
            usePopup,
            _oAuthUrl
                + "?client_id=" + Web.UrlEncode(_clientId)
                + "&scope=" + _scope
                + "&redirect_uri=" + Web.UrlEncode(_redirectUrl)
                + "&state=" + state
                + "&response_type=code&approval_prompt=force");
    }

    /// <summary>
    /// Query parameter names whose values hold the token or the client secret.
    /// </summary>
    public string[] GetSensitiveUrlParams()
    {
        return new[] { "access_token", "client_secret" };
    }

    public bool SupportsStateVerification => true;

    /// <summary>
    /// The exchange runs in a fixed order: post the code for a token, stop if GitHub rejects the
    /// code, then look up the user so the token can show who it belongs to.
    /// </summary>
    public OAuth2Token ConvertCodeToToken(string code)
    {
        StringBuilder postData = new StringBuilder();
        postData.Append("client_id=" + _clientId);
        postData.Append("&client_secret=" + Web.UrlEncode(_clientSecret));
        postData.Append("&code=" + Web.UrlEncode(code));
        // The start time is taken before the POST so that the tracker can record how long the call
        // took.
        DateTime dtStart = DateTime.Now; string res = Web.HttpWebRequestPost(_oAuthTokenUrl, postData.ToString(), "application/x-www-form-urlencoded", "application/json", null);
        _tracker.TrackAPICall(dtStart, TrackingInfo.Operation("ConvertCodeToToken"));
        GitHubOAuthToken token = Json.FromJson<GitHubOAuthToken>(res);
        // Only the bad_verification_code error throws, and it uses the raw response text as the
        // message.
        if (token.error == "bad_verification_code")
        {
            throw new APIConnectorException(res, this);
        }


        // GitHubOAuthToken is reused to read the user reply, taking just its login and id.
        GitHubOAuthToken userDetails = Json.FromJson<GitHubOAuthToken>(GetUserInfo(token.access_token));
        return new OAuth2Token
        {
            access_token = token.access_token,
            ExtraInfoForUI = string.Format("User: {0}", userDetails.login),
            user_id = userDetails.id
        };
    }

    class GitHubOAuthToken
    {
        public string error { get; set; }
        public string access_token { get; set; }
        public string login { get; set; }
        public string id { get; set; }
    }

    /// <summary>
    /// Sends the token as a query parameter to the user endpoint. The call is tracked only if it
    /// succeeds, and any failure is rethrown as an APIConnectorException carrying the original
    /// message.
    /// </summary>
    private string GetUserInfo(string access_token)
    {
        try
        {
            var start = DateTime.Now;
            var result = Web.HttpWebRequestGet(_oAuthUserDetailsUrl + "?access_token=" + access_token, null, null);
            _tracker.TrackAPICall(start, TrackingInfo.Operation("GetUserInfo"));
            return result;
        }
        catch (Exception ex)
        {
            throw new APIConnectorException(ex.Message, this);
        }
    }

    public void OnOAuthFlowStarting()
    {
        //nothing to do
    }

    public void OnOAuthFlowFinished()
    {
        //Nothing to do
    }
}
