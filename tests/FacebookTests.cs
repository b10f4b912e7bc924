/*
 * Signs in to the Facebook Fan Pages and Insights connectors through their own OAuth2 token
 * parameter, then reads their tables through a local proxy and compares columns of the JSON rows.
 * The constructor points the global settings at that proxy before each test. SignIn turns a fixed
 * code into an access token and checks the user text shown in the UI. Rows parses a table's JSON
 * without turning dates into DateTime values, and Column picks one field from each row as a
 * string.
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
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    /// <summary>
    /// The Facebook Fan Pages and Insights connectors on the Graph API stand-in
    /// (stubs/WebApis/Services/FacebookGraph.cs), with a token from the framework's Facebook sign-in.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class FacebookTests
    {
        /// <summary>
        /// OAuth2 client settings that Load passes to every connector as its external config.
        /// </summary>
        private const string App = "<ExternalConfig><ClientID>client1</ClientID><ClientSecret>secret1</ClientSecret><RedirectUrl>http://localhost:5555/oauth2/redirect</RedirectUrl></ExternalConfig>";

        public FacebookTests()
        {
            // Set per instance, so every test's HTTP traffic goes through the proxy named by
            // WEBAPIS_PROXY.
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        private static IAPIConnector Load(string id) => WebServiceConnectorTests.Load(id, App);

        /// <summary>access_token=... from the connector's own sign-in, for a code.</summary>
        private static string SignIn(IAPIConnector conn, string expectUser = "User: Ann Garvo")
        {
            // Single requires CanAuthenticate to offer exactly one OAuth2 token parameter across
            // its parameter sets.
            var token = conn.GetTableSet().Find("CanAuthenticate").ParameterSets.SelectMany(ps => ps.Parameters).OfType<ParameterOAuth2Token>().Single()
                .OAuth2Implementation.ConvertCodeToToken("code1");
            Assert.Equal(expectUser, token.ExtraInfoForUI);
            // Ends with & so table parameters can follow directly.
            return "access_token=" + token.access_token + "&";
        }

        /// <summary>The rows, times left as the connector wrote them.</summary>
        private JArray Rows(IAPIConnector conn, string table, string query)
        {
            // With DateParseHandling.None the end_time strings keep the offset format the
            // connector wrote, which the Insights test compares verbatim.
            return JsonConvert.DeserializeObject<JArray>(Run(conn, table, query), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        private string[] Column(IAPIConnector conn, string table, string query, string column)
        {
            return Rows(conn, table, query).Select(row => (string)row[column]).ToArray();
        }

        [Fact]
        public void FanPagesTablesComeFromTheGraphApi()
        {
            var fb = Load("FacebookFanPagesConnector");
            var q = SignIn(fb);
            Assert.Equal(new[] { "true" }, Column(fb, "CanAuthenticate", q, "authenticated"));
            Assert.Equal(new[] { "page" }, Column(fb, "Type", q + "objectId=p1", "type"));
            Assert.Equal(new[] { "Ann" }, Column(fb, "UserInfo", q + "userId=u1", "first_name"));
            Assert.Equal(new[] { "1520" }, Column(fb, "Page", q + "id=p1", "likes"));
            // A page's id asked as a user's: Graph refuses the user's fields and the page's are asked.
            Assert.Equal(new[] { "Page" }, Column(fb, "UserOrPage", q + "objectId=p1", "type"));

            // Three posts on two pages of the feed; the oldest was last updated before startDate.
            Assert.Equal(new[] { "2", "1", "0" }, Column(fb, "Feed", q + "id=p1", "total_likes"));
            // startDate drops the post last updated before it, leaving two of the three.
            Assert.Equal(new[] { "Fresh rye today!", "Best croissants in town." }, Column(fb, "Feed", q + "id=p1&startDate=2017-02-15", "message"));
            Assert.Equal(new[] { "Ann Garvo", "Bo Lindqvist" }, Column(fb, "LikesForItem", q + "objectId=p1_101", "name"));
            Assert.Equal(new[] { "c1", "c3" }, Column(fb, "CommentsForItem", q + "postId=p1_101", "id"));
            // Top-level comments have an empty parent_id, and the reply carries its parent's id.
            Assert.Equal(new[] { "", "c1", "" }, Column(fb, "CommentsAndRepliesForItem", q + "postId=p1_101", "parent_id"));

            // An unknown page does not throw: Graph's error code lands in the status column.
            Assert.Contains("(#803)", Column(fb, "Page", q + "id=nosuchpage", "status").Single());
        }

        [Fact]
        public void FacebookRetryStrategyRetriesATransientGraphError()
        {
            var fb = Load("FacebookFanPagesConnector");
            // Page p2 first fails with a transient error; an OK row with the page's name means the
            // retry strategy asked again.
            var row = Rows(fb, "Page", SignIn(fb) + "id=p2").Single();
            Assert.Equal(("OK", "Busy Page"), ((string)row["status"], (string)row["name"]));
        }

        [Fact]
        public void InsightsTablesComeFromTheGraphApi()
        {
            var fb = Load("FacebookInsightsConnector");
            var q = SignIn(fb);
            const string days = "startDate=2017-03-01&endDate=2017-03-03&";
            Assert.Equal(new[] { "OK" }, Column(fb, "CanAuthenticate", q, "status"));
            // TableNames needs no sign-in, so its query is empty.
            Assert.Equal(new[] { "page_fans", "page_impressions", "page_fan_adds*", "page_fans_country", "post_impressions", "api_calls" }, Column(fb, "TableNames", "", "TableName"));

            var impressions = Rows(fb, "page_impressions", q + days + "pageId=p1&period=day");
            Assert.Equal(new[] { "120", "95", "143" }, impressions.Select(v => (string)v["value"]));
            // Each day ends at Pacific midnight, dated to the Pacific day it covers.
            Assert.Equal(new[] { "2017-03-02T08:00:00+00:00", "2017-03-03T08:00:00+00:00", "2017-03-04T08:00:00+00:00" }, impressions.Select(v => (string)v["end_time"]));
            // Each end_date_pacific is the day before its end_time's UTC date, since 08:00 UTC is
            // the previous day's Pacific midnight at an eight-hour offset.
            Assert.Equal(new[] { "2017-03-01", "2017-03-02", "2017-03-03" }, impressions.Select(v => (string)v["end_date_pacific"]));
            Assert.Equal(new[] { "US", "GB", "SE" }, Column(fb, "page_fans_country", q + days + "pageId=p1&period=lifetime", "sub_name"));
            Assert.Equal(new[] { "310", "402" }, Column(fb, "post_impressions", q + days + "postId=p1_101&period=lifetime", "value"));
            Assert.Equal(new[] { "5", "4", "6" }, Column(fb, "CustomTable", q + days + "tableName=page_fan_adds&objectId=p1&customPeriod=day", "value"));
            // Breaking down by country splits the daily calls into four values.
            Assert.Equal(new[] { "10", "2", "7", "1" }, Column(fb, "api_calls", q + days + "applicationId=a1&period=daily&breakdowns=country", "value"));
            // %3F keeps the '?' inside the customRequest value, so fields=name,fan_count goes to
            // Graph rather than becoming a parameter of its own.
            Assert.Contains("<fan_count>1520</fan_count>", Run(fb, "CustomRequestAsXml", q + "customRequest=/p1%3Ffields=name,fan_count", eResponseFormat.Raw));

            // An unknown metric throws, with the table name and the requested range at the start
            // of the message.
            var e = Assert.Throws<APIConnectorException>(() => Run(fb, "CustomTable", q + days + "tableName=page_nonsense&objectId=p1&customPeriod=day"));
            Assert.StartsWith("There was an error retrieving page_nonsense insights for 2017-03-01 to 2017-03-03", e.Message);
        }
    }
}
