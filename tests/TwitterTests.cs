/*
 * Tests the Twitter connector against its web service through the proxy, signing in with the
 * connector's own OAuth1 flow before each test. SignIn takes the OAuth1 parameter of
 * CanAuthenticate, gets a request token, fetches the approval page, parses the PIN from it and
 * upgrades to an access token, then returns token and secret as query parameters. One test reads
 * several paged tables; the other checks how follower ids stop at the rate limit and what the info
 * table reports afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using APIConnectorEngine.Dalnebex;
using APIConnectorEngine.Dalnebex.WebServer;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    [Collection(nameof(WebServiceConnectorTests))]
    public class TwitterTests
    {
        public TwitterTests()
        {
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        /// <summary>
        /// Hides the shared Load with a version that supplies the consumer key and secret as
        /// external config.
        /// </summary>
        private static IAPIConnector Load() => WebServiceConnectorTests.Load("TwitterConnector", "<ExternalConfig><ConsumerKey>garvo-ck</ConsumerKey><ConsumerSecret>garvo-cs</ConsumerSecret></ExternalConfig>");

        /// <summary>
        /// The connector's OAuth1 sign-in: request token, the approval page's PIN, access token.
        /// </summary>
        private static string SignIn(IAPIConnector twitter)
        {
            var oauth = twitter.GetTableSet().Find("CanAuthenticate").ParameterSets.SelectMany(ps => ps.Parameters).OfType<ParameterOAuth1Token>().Single().OAuth1Implementation;
            var request = oauth.GetTokenAndTokenSecret();
            // The approval page is fetched with a plain GET and the verifier parsed from its HTML,
            // so the flow needs no browser.
            var verifier = oauth.ParseVerifierFromHtml(Web.HttpWebRequestGet(oauth.GetAuthUri(request)));
            // The request token and secret from the first step must be passed back together with
            // the verifier.
            var access = oauth.UpgradeTokenAndTokenSecret(request.Token, request.TokenSecret, verifier);
            Assert.Equal("User: garvo_test", access.ExtraInfoForUI);
            // Token and secret go into the query unescaped, ending with & so more parameters can
            // follow.
            return $"oauth_token={access.Token}&oauth_token_secret={access.TokenSecret}&";
        }

        [Fact]
        public void TwitterTablesPageThroughTheStandInsDataWithATokenFromTheConnectorsOAuth1SignIn()
        {
            var twitter = Load();
            var q = SignIn(twitter);
            // This connector reports authenticated as True with a capital, unlike the lowercase
            // true of the others.
            Assert.Equal(new[] { "True" }, Column(twitter, "CanAuthenticate", q, "authenticated"));
            // Pages of at most 4 in data/twitter.json: search follows next_results, timelines max_id, followers the cursor.
            Assert.Equal(new[] { "900112", "900110", "900109", "900108", "900106", "900105", "900103", "900102", "900101" }, Column(twitter, "Search", q + "searchTerm=%23data", "id"));
            Assert.Equal(new[] { "900112", "900111", "900108", "900105", "900101" }, Column(twitter, "UserTimeline", q + "userName=garvo_test", "id"));
            Assert.Equal(new[] { "ann_lee", "bob_k", "cara_dev", "dev_news", "eve_m" }, Column(twitter, "Followers", q + "userName=garvo_test", "user_screen_name"));
            // userNames takes a comma-separated list and gives one row per name.
            Assert.Equal(new[] { "2", "2" }, Column(twitter, "UserLookup", q + "userNames=ann_lee,dev_news", "user_followers_count"));
            Assert.Equal(new[] { "dev_news", "ann_lee" }, Column(twitter, "DirectMessagesReceived", q, "sender_screen_name"));
            Assert.Equal(new[] { "6" }, Column(twitter, "TrendsForPlace", q + "WOEID=44418", "tweet_volume"));

            // Followers with no userName throws APIConnectorException with the connector's own
            // message.
            Assert.Equal("No screen_name or user_id parameter passed.", Assert.Throws<APIConnectorException>(() => Run(twitter, "Followers", q)).Message);
        }

        [Fact]
        public void FollowerIdsStopAtTheRateLimitAndTellWhereToCarryOn()
        {
            var twitter = Load();
            var q = SignIn(twitter);
            // followers/ids allows 2 calls in data/twitter.json: two pages of 4 ids, then the 429.
            Assert.Equal(8, Column(twitter, "FollowerIds", q + "userName=garvo_test&requestStamp=s1", "id").Length);
            // Post_FollowerIds_Info is read without the token, keyed only by the stamp.
            var info = JArray.Parse(Run(twitter, "Post_FollowerIds_Info", "requestStamp=s1"))[0];
            // next_cursor 8 matches the eight ids already received, two pages of four, as the
            // point to carry on from.
            Assert.Equal(("true", "8"), ((string)info["was_rate_limited"], (string)info["next_cursor"]));
            // The wait until reset depends on timing, so only its range is checked.
            Assert.InRange((int)info["seconds_to_reset"], 1, 901);
            // Of the rows RateLimit lists, the followers/ids one must show nothing remaining after
            // the two calls.
            Assert.Equal(new[] { "0" }, JArray.Parse(Run(twitter, "RateLimit", q)).Where(row => (string)row["resource"] == "followers/ids").Select(row => (string)row["remaining"]));
        }
    }
}
