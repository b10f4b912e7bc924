/*
 * Runs Twitter's three-legged OAuth 1.0a sign-in over HTTP. It obtains a temporary token, builds
 * the authorize URL, pulls the numeric PIN verifier out of the returned page, and trades the token
 * and verifier for a long-lived token pair. All signing goes through one OAuth1Helper built from
 * the consumer key and secret. Both token calls are timed and reported to the usage tracker once a
 * response arrives. The steps must run in order, each feeding the next, and CreateRequest then
 * signs ordinary API calls with the upgraded pair.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth1;
using APIConnectorInterfaces.Interfaces.Connector_Services;

// ReSharper disable CheckNamespace

internal class TwitterOAuth1Implementation : IOAuth1Implementation
// ReSharper restore CheckNamespace
{
    private static readonly string _oauthRequestTokenUri = "https://api.twitter.com/oauth/request_token";
    /// <summary>
    /// Sent as the callback when requesting the temporary token, and reported to callers through
    /// GetMetaData.
    /// </summary>
    private static readonly string _oauthRedirectUri = "oob"; // Out of band
    private static readonly string _oauthAuthenticateUri = "https://api.twitter.com/oauth/authenticate";
    private static readonly string _oauthUpgradeTokenUri = "https://api.twitter.com/oauth/access_token";
    /// <summary>
    /// No request is made to this URI here; it appears only in the endpoint list.
    /// </summary>
    private static readonly string _oauthTestUri = "https://api.twitter.com/1.1/account/verify_credentials.json";

    private readonly OAuth1Helper _oauth1Helper;
    private readonly string _consumerKey;
    private readonly IAPIUsageTracker _tracker;

    /// <summary>
    /// The consumer secret is kept only inside the helper, so it never leaves this object through
    /// GetMetaData.
    /// </summary>
    internal TwitterOAuth1Implementation(IAPIUsageTracker tracker, string consumerKey, string consumerSecret)
    {
        _tracker = tracker;
        _consumerKey = consumerKey;
        _oauth1Helper = new OAuth1Helper(consumerKey, consumerSecret);
    }

    public OAuth1MetaData GetMetaData()
    {
        return new OAuth1MetaData
               {
                   ConsumerKey = _consumerKey,
                   RedirectURL = _oauthRedirectUri
               };
    }

    public TokenAndTokenSecret GetTokenAndTokenSecret()
    {
        var header = _oauth1Helper.BuildHeader("POST", _oauthRequestTokenUri, _oauthRedirectUri);

        Dictionary<string, string> outputParams;

        // The timer starts before sending, and tracking happens before the status check, so failed
        // calls are still counted with their duration.
        var startDateTime = DateTime.Now;
        using (var tokenResponse = OAuth1Helper.SendRequest(_oauthRequestTokenUri, "POST", header))
        {
            _tracker.TrackAPICall(startDateTime, TrackingInfo.Operation(nameof(GetTokenAndTokenSecret)));

            if (tokenResponse.StatusCode != HttpStatusCode.OK)
            {
                throw new DalnebexException($"OAuth token request failed with status {tokenResponse.StatusCode:G}");
            }

            outputParams = HttpWebResponseHelper.ParseResponse(tokenResponse);
        }

        // A reply missing either key throws KeyNotFoundException rather than DalnebexException.
        var token = outputParams["oauth_token"];
        var tokenSecret = outputParams["oauth_token_secret"];
        // bool.Parse throws on any value other than "true" or "false", and a missing key throws
        // before this check, so a malformed reply fails with a framework exception rather than a
        // DalnebexException.
        if (!bool.Parse(outputParams["oauth_callback_confirmed"]))
        {
            throw new DalnebexException("OAuth token request callback failed");
        }

        return new TokenAndTokenSecret
               {
                   Token = token,
                   TokenSecret = tokenSecret
               };
    }

    public string GetAuthUri(TokenAndTokenSecret tokenAndTokenSecret)
    {
        // The token is RFC 3986 encoded; force_login=true asks Twitter to prompt for credentials
        // even when a session already exists.
        return _oauthAuthenticateUri + "?" +
               "oauth_token" + "=" + new RFC3986Encoder().Encode(tokenAndTokenSecret.Token) + "&" +
               "force_login=true";
    }

    public string ParseVerifierFromHtml(string html)
    {
        // Null or blank HTML, no match, or digits too large for an int all yield an empty string.
        // For example, "<code>9876543</code>" returns "9876543", while a 12-digit code fails
        // int.TryParse and returns empty. Only the first match is checked.
        if (!string.IsNullOrWhiteSpace(html))
        {
            //Parse the verifier out of html like this
            // <code>9876543</code>>
            var valueCheck = Regex.Match(html, "<code>([0-9]+)</code>").Groups[1].Value;
            //Parse to an int to check it is a verifier
            var intCheck = 0;
            if (int.TryParse(valueCheck, out intCheck))
            {
                return valueCheck;
            }
        }
        return string.Empty;
    }

    public UpgradedTokenAndTokenSecret UpgradeTokenAndTokenSecret(string token, string token_secret, string verifier)
    {
        // This header is signed with the temporary token and secret from GetTokenAndTokenSecret,
        // not with an access token.
        var header = _oauth1Helper.BuildHeader("POST",
                                               _oauthUpgradeTokenUri,
                                               token,
                                               token_secret);

        // The verifier is placed in the body without any encoding.
        var verifierContent = "oauth_verifier" + "=" + verifier;

        var startDateTime = DateTime.Now;
        using (var upgradeResponse = OAuth1Helper.SendRequest(_oauthUpgradeTokenUri,
                                                              "POST",
                                                              header,
                                                              verifierContent))
        {
            // Unlike the request-token step, no status code is checked, so a reply lacking any of
            // the four keys read below throws KeyNotFoundException.
            _tracker.TrackAPICall(startDateTime, TrackingInfo.Operation(nameof(UpgradeTokenAndTokenSecret)));

            var outputParams = HttpWebResponseHelper.ParseResponse(upgradeResponse);

            var finalToken = outputParams["oauth_token"];
            var finalTokenSecret = outputParams["oauth_token_secret"];

            var screenName = outputParams["screen_name"];
            var user_id = outputParams["user_id"];

            //Twitter does not provide this in response, so we set to -1
            var expiresIn = -1;

            // ExtraInfo holds the whole parsed reply, so fields beyond the four read above stay
            // available to callers.
            return new UpgradedTokenAndTokenSecret
                   {
                       Token = finalToken,
                       TokenSecret = finalTokenSecret,
                       ExpiresInSeconds = expiresIn,
                       ExtraInfo = outputParams,
                       ExtraInfoForUI = "User: " + screenName,
                       user_id = user_id
                   };
        }
    }

    /// <summary>
    /// Lists every Twitter URI this class uses, including the verify-credentials URI that is never
    /// called here.
    /// </summary>
    public List<string> GetRequiredHTTPEndpoints()
    {
        return new List<string>
               {
                   _oauthRequestTokenUri,
                   _oauthAuthenticateUri,
                   _oauthUpgradeTokenUri,
                   _oauthTestUri
               };
    }

    public HttpWebRequest CreateRequest(string httpMethod,
                                        string uri,
                                        IDictionary<string, string> unencodedUrlParams,
                                        object enclosedEntity,
                                        string token,
                                        string token_secret)
    {
        // Signs with the upgraded token pair; enclosedEntity is not forwarded to the helper.
        return _oauth1Helper.CreateRequest(httpMethod,
                                           uri,
                                           unencodedUrlParams,
                                           new Dictionary<string, string>(), /*form data needs to be in enc ent*/
                                           token,
                                           token_secret);
    }
}
