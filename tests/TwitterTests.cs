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

namespace Backend.Tests
{
    [Collection(nameof(WebServiceConnectorTests))]
    public class TwitterTests
    {
        private static readonly string Connectors = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "out", "Connectors"));

        public TwitterTests()
        {
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        private static IAPIConnector Load()
        {
            var cfg = ConnectorCfg.DummyServicesStandalone;
            cfg.ExternalConfig = new XmlDocument { InnerXml = "<ExternalConfig><ConsumerKey>garvo-ck</ConsumerKey><ConsumerSecret>garvo-cs</ConsumerSecret></ExternalConfig>" }.DocumentElement;
            return DalnebexApp.CreateNewAPIConnectorWrapper("TwitterConnector", Connectors, cfg).Connector;
        }

        /// <summary>
        /// The web server's own progress of a request (the connector reports paging and checks cancellation there).
        /// </summary>
        private static IProgress Progress => (IProgress)Activator.CreateInstance(typeof(WebTableWriter).Assembly.GetType("APIConnectorEngine.Dalnebex.WebServer.WebServerProgress"), true);

        private static string Run(IAPIConnector conn, string table, string query, eResponseFormat format = eResponseFormat.Json)
        {
            var resp = new MemoryRequestAndResponse();
            var writer = new WebTableWriter(conn.ConnectorId, table, resp, format, new DummyLogger(), null);
            writer.Start();
            conn.OnRequestTable(new RequestPackage(table, eEnvironment.DesignTime, false, Web.ParseQueryString(query, false), writer, Progress,
                new AdditionalRequestInfo(null, eRequestType.Sync, "127.0.0.1", false, format)));
            writer.Finish();
            return resp.Text;
        }

        private static string[] Column(IAPIConnector conn, string table, string query, string column)
        {
            return JArray.Parse(Run(conn, table, query)).Select(row => (string)row[column]).ToArray();
        }

        /// <summary>
        /// The connector's OAuth1 sign-in: request token, the approval page's PIN, access token.
        /// </summary>
        private static string SignIn(IAPIConnector twitter)
        {
            var oauth = twitter.GetTableSet().Find("CanAuthenticate").ParameterSets.SelectMany(ps => ps.Parameters).OfType<ParameterOAuth1Token>().Single().OAuth1Implementation;
            var request = oauth.GetTokenAndTokenSecret();
            var verifier = oauth.ParseVerifierFromHtml(Web.HttpWebRequestGet(oauth.GetAuthUri(request)));
            var access = oauth.UpgradeTokenAndTokenSecret(request.Token, request.TokenSecret, verifier);
            Assert.Equal("User: garvo_test", access.ExtraInfoForUI);
            return $"oauth_token={access.Token}&oauth_token_secret={access.TokenSecret}&";
        }

        [Fact]
        public void TwitterTablesPageThroughTheStandInsDataWithATokenFromTheConnectorsOAuth1SignIn()
        {
            var twitter = Load();
            var q = SignIn(twitter);
            Assert.Equal(new[] { "True" }, Column(twitter, "CanAuthenticate", q, "authenticated"));
            // Pages of at most 4 in data/twitter.json: search follows next_results, timelines max_id, followers the cursor.
            Assert.Equal(new[] { "900112", "900110", "900109", "900108", "900106", "900105", "900103", "900102", "900101" }, Column(twitter, "Search", q + "searchTerm=%23data", "id"));
            Assert.Equal(new[] { "900112", "900111", "900108", "900105", "900101" }, Column(twitter, "UserTimeline", q + "userName=garvo_test", "id"));
            Assert.Equal(new[] { "ann_lee", "bob_k", "cara_dev", "dev_news", "eve_m" }, Column(twitter, "Followers", q + "userName=garvo_test", "user_screen_name"));
            Assert.Equal(new[] { "2", "2" }, Column(twitter, "UserLookup", q + "userNames=ann_lee,dev_news", "user_followers_count"));
            Assert.Equal(new[] { "dev_news", "ann_lee" }, Column(twitter, "DirectMessagesReceived", q, "sender_screen_name"));
            Assert.Equal(new[] { "6" }, Column(twitter, "TrendsForPlace", q + "WOEID=44418", "tweet_volume"));

            Assert.Equal("No screen_name or user_id parameter passed.", Assert.Throws<APIConnectorException>(() => Run(twitter, "Followers", q)).Message);
        }

        [Fact]
        public void FollowerIdsStopAtTheRateLimitAndTellWhereToCarryOn()
        {
            var twitter = Load();
            var q = SignIn(twitter);
            // followers/ids allows 2 calls in data/twitter.json: two pages of 4 ids, then the 429.
            Assert.Equal(8, Column(twitter, "FollowerIds", q + "userName=garvo_test&requestStamp=s1", "id").Length);
            var info = JArray.Parse(Run(twitter, "Post_FollowerIds_Info", "requestStamp=s1"))[0];
            Assert.Equal(("true", "8"), ((string)info["was_rate_limited"], (string)info["next_cursor"]));
            Assert.InRange((int)info["seconds_to_reset"], 1, 901);
            Assert.Equal(new[] { "0" }, JArray.Parse(Run(twitter, "RateLimit", q)).Where(row => (string)row["resource"] == "followers/ids").Select(row => (string)row["remaining"]));
        }
    }
}
