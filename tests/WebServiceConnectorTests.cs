/*
 * Holds the helpers the other connector test classes import statically, and tests for connectors
 * that call web services. Load builds a connector from the built connectors folder with the given
 * external config; Run sends one table request through a WebTableWriter into an in-memory response
 * and returns what was written; Column parses that text as a JSON array and takes one field per
 * row. The collection definition turns off parallel runs for every class in it, because each
 * constructor overwrites the static Injected.GlobalSettingsMgr.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using APIConnectorEngine.Dalnebex;
using APIConnectorEngine.Dalnebex.WebServer;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The global settings are shared: these tests run alone, after the others.
    /// </summary>
    [CollectionDefinition(nameof(WebServiceConnectorTests), DisableParallelization = true)]
    public class WebServicesCollection
    {
    }

    /// <summary>
    /// Connectors that call web services, answered by the stand-ins of stubs/WebApis, which
    /// run-tests.sh starts; the program reaches them through its own proxy setting.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class WebServiceConnectorTests
    {
        /// <summary>
        /// Internal so the other test classes reuse the same folder, out/Connectors two levels
        /// above the test assembly.
        /// </summary>
        internal static readonly string Connectors = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "out", "Connectors"));

        public WebServiceConnectorTests()
        {
            // Every class in the collection sets the same settings, so the order in which they run
            // does not change them.
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        internal static IAPIConnector Load(string id, string externalConfig = "<ExternalConfig />")
        {
            var cfg = ConnectorCfg.DummyServicesStandalone;
            // ExternalConfig is replaced by the root element of the given XML; by default that is
            // an empty ExternalConfig element.
            cfg.ExternalConfig = new XmlDocument { InnerXml = externalConfig }.DocumentElement;
            return DalnebexApp.CreateNewAPIConnectorWrapper(id, Connectors, cfg).Connector;
        }

        /// <summary>
        /// The table as the web server writes it; with batch, one Batch request of those rows.
        /// </summary>
        internal static string Run(IAPIConnector conn, string table, string query, eResponseFormat format = eResponseFormat.Json, List<NameValueCollection> batch = null)
        {
            var resp = new MemoryRequestAndResponse();
            // Writes the connector's rows for the table into resp in the requested format; Start
            // comes before the request and Finish after it, and resp.Text is read only once Finish
            // has run.
            var writer = new WebTableWriter(conn.ConnectorId, table, resp, format, new DummyLogger(), null);
            writer.Start();
            // The query string is parsed into parameters and the request runs as design time; the
            // type is Sync unless batch rows are given, in which case it is Batch and the rows
            // travel in AdditionalRequestInfo.
            conn.OnRequestTable(new RequestPackage(table, eEnvironment.DesignTime, false, Web.ParseQueryString(query, false), writer, new WebServerProgress(),
                new AdditionalRequestInfo(null, batch == null ? eRequestType.Sync : eRequestType.Batch, "127.0.0.1", false, format, batch)));
            writer.Finish();
            return resp.Text;
        }

        internal static string[] Column(IAPIConnector conn, string table, string query, string column)
        {
            // Assumes JSON output: each row's field is cast to string, so a missing field gives
            // null and numbers come back as text, e.g. 17 as "17".
            return JArray.Parse(Run(conn, table, query)).Select(row => (string)row[column]).ToArray();
        }

        [Fact]
        public void AylienSentimentScoresAndSummarisesTheTextGiven()
        {
            var aylien = Load("AYLIEN_SentimentConnector");
            // apiCallsPerMinute goes with every request; 6000 is accepted, while 10 is refused in
            // the theory below.
            const string keys = "appId=app1&appKey=key1&apiCallsPerMinute=6000&";
            Assert.Equal(new[] { "true" }, Column(aylien, "CanAuthenticate", keys, "authenticated"));
            var sentiment = JArray.Parse(Run(aylien, "Sentiment", keys + "text=I love this great phone, it is excellent."))[0];
            Assert.Equal("positive", (string)sentiment["polarity"]);
            Assert.Equal("subjective", (string)sentiment["subjectivity"]);

            string[] text = { "The launch was a great success.", "Weather was grey.", "Sales of the phone were great and fans love the phone." };
            // The three sentences are joined with spaces and escaped; with sentencesNumber=2 the
            // first and third come back.
            var summary = Column(aylien, "SummarizeText", keys + "title=News&sentencesNumber=2&text=" + Uri.EscapeDataString(string.Join(" ", text)), "sentences");
            Assert.Equal(new[] { text[0], text[2] }, summary);
            Assert.Equal(new[] { "great news today." }, Column(aylien, "SummarizeUrl", keys + "sentencesNumber=1&url=https://example.com/great-news/today", "sentences"));

            // An empty text with no url fails with this message.
            Assert.Equal("You need to set either Text or Url.", Assert.Throws<APIConnectorException>(() => Run(aylien, "Sentiment", keys + "text=")).Message);
        }

        [Fact]
        public void BitlyTablesComeFromTheStandInsLinksWithATokenFromTheConnectorsSignIn()
        {
            var bitly = Load("BitlyConnector", "<ExternalConfig><ClientID>client1</ClientID><ClientSecret>secret1</ClientSecret></ExternalConfig>");
            // The OAuth2 token parameter is taken from the UserInfo table's parameter sets here,
            // not from CanAuthenticate.
            var tokenParameter = bitly.GetTableSet().Find("UserInfo").ParameterSets.SelectMany(ps => ps.Parameters).OfType<ParameterOAuth2Token>().Single();
            var token = tokenParameter.OAuth2Implementation.ConvertCodeToToken("test");
            Assert.Equal("User: Garvo Test", token.ExtraInfoForUI);
            // The access token itself goes into the query, unlike the Microsoft tests, which send
            // the refresh token.
            var q = "access_token=" + token.access_token + "&";
            Assert.Equal(new[] { "true" }, Column(bitly, "CanAuthenticate", q, "authenticated"));
            Assert.Equal(new[] { "bit.ly, j.mp, bitly.com" }, Column(bitly, "UserInfo", q, "domain_options"));
            Assert.Equal(new[] { "twitter" }, Column(bitly, "ShareAccounts", q, "account_type"));
            Assert.Equal(new[] { "Launch news", "Spring sale", "Old page" }, Column(bitly, "LinkHistory", q, "title"));

            // Spring sale's clicks in data/bitly.json: 5+2+3+1+4+2, of which 2+4+1+3+2 in the 7 days to "now".
            var link = q + "bitlink=http://bit.ly/2SpRnG1";
            Assert.Equal(new[] { "17" }, Column(bitly, "Clicks", link, "link_clicks"));
            // ClicksByDay gives seven values, with zero for the two days in that range that had no
            // clicks.
            Assert.Equal(new[] { "2", "4", "1", "0", "0", "3", "2" }, Column(bitly, "ClicksByDay", link, "clicks"));
            Assert.Equal(new[] { "US", "GB", "DE" }, Column(bitly, "Countries", link, "country"));
            Assert.Equal(new[] { "11", "3", "3" }, Column(bitly, "Referrers", link, "clicks"));
            Assert.Equal(new[] { "https://example.com/spring-sale" }, Column(bitly, "Expand", q + "bitlinkOrHash=http://bit.ly/2SpRnG1", "long_url"));
            Assert.Equal(new[] { "Launch news" }, Column(bitly, "Info", q + "bitlinkOrHash=2NeWs7a", "title"));
            // The custom path is escaped once so its own ? stays inside the customRequestUrl
            // value; Raw returns the service's body, here XML.
            Assert.Contains("<clicks>12</clicks><country>US</country>", Run(bitly, "CustomRequest", q + "customRequestUrl=link/countries%3Flink=http://bit.ly/2SpRnG1", eResponseFormat.Raw));

            // An unknown bitlink throws with the service's NOT_FOUND status in the message.
            Assert.Contains("NOT_FOUND", Assert.Throws<APIConnectorException>(() => Run(bitly, "Clicks", q + "bitlink=http://bit.ly/nothing")).Message);
        }

        [Theory]
        [InlineData("AYLIEN_SentimentConnector", "Sentiment", "appId=a&appKey=k&text=good&apiCallsPerMinute=10", "apiCallsPerMinute")]
        [InlineData("BitlyConnector", "Clicks", "access_token=t&url=not-a-link", "bitlink")]
        public void ARefusedParameterValueIsNamedBeforeAnyCall(string id, string table, string query, string key)
        {
            // The thrown APIConnectorInvalidParameterException's ParameterKey must name the
            // expected parameter, e.g. apiCallsPerMinute for the AYLIEN query with a value of 10.
            Assert.Equal(key, Assert.Throws<APIConnectorInvalidParameterException>(() => Run(Load(id), table, query)).ParameterKey);
        }

        [Fact]
        public void ProxyConfigHelperSplitsTheProxySetting()
        {
            // proxyAddress is split at the colon into Host and a numeric Port, and the user name
            // is passed through as given.
            var proxy = new ProxyConfigHelper(new FixedGlobalSettings { proxyAddress = "proxy.local:3128", proxyUsername = "ann" });
            Assert.Equal(("proxy.local", 3128, "ann"), (proxy.Host, proxy.Port, proxy.Username));
        }
    }
}
