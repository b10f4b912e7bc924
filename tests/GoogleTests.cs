/*
 * Tests the Calendar, BigQuery, Prediction and DFA connectors and the access-token refresh against
 * test services, and supplies the sign-in that the other Google test classes import. SignIn loads
 * a connector with the Client configuration and exchanges a code for tokens through the
 * connector's own OAuth2 implementation. It returns the connector together with a query prefix
 * that carries the refresh token, and each test appends table parameters to that prefix. The
 * refresh test passes its own ConnectorCfg so that it can reach the same access-token cache the
 * connector uses.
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
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    /// <summary>
    /// The Google connectors, signed in through GoogleOAuth2Implementation with the client of
    /// stubs/WebApis/data/google-oauth.json; their services are the Google stand-ins of stubs/WebApis.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class GoogleTests
    {
        /// <summary>
        /// The shared OAuth2 client configuration, which SignIn puts into ExternalConfig for every
        /// Google connector.
        /// </summary>
        internal const string Client = "<ExternalConfig><ClientID>garvo-test.apps.googleusercontent.com</ClientID><ClientSecret>garvo-secret</ClientSecret>" +
                                      "<RedirectUrl>http://localhost:5555/oauth2/redirect</RedirectUrl></ExternalConfig>";

        public GoogleTests()
        {
            // Runs before every test, since xUnit builds one instance per test; WEBAPIS_PROXY
            // overrides the default proxy address.
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        /// <summary>
        /// The connector, loaded as DalnebexApp does, and the query part that carries the refresh
        /// token its own sign-in gave for a code; a connection query is run once before the sign-in.
        /// </summary>
        internal static (IAPIConnector conn, string q) SignIn(string id, ConnectorCfg cfg = null, string connection = null)
        {
            // When a cfg is passed, its ExternalConfig is overwritten, and the caller keeps the
            // same object so it can reach the connector's services.
            cfg = cfg ?? ConnectorCfg.DummyServicesStandalone;
            cfg.ExternalConfig = new XmlDocument { InnerXml = Client }.DocumentElement;
            var conn = DalnebexApp.CreateNewAPIConnectorWrapper(id, WebServiceConnectorTests.Connectors, cfg).Connector;
            // The optional connection query must report authenticated as false, since no token
            // exists yet.
            if (connection != null)
                Assert.Equal(new[] { "false" }, Column(conn, "CanAuthenticate", connection, "authenticated"));
            // The code is 'code-' plus the connector id, e.g. 'code-GoogleCalendarConnector', and
            // it is exchanged through the first ParameterOAuth2Token of the CanAuthenticate table.
            var token = conn.GetTableSet().Find("CanAuthenticate").ParameterSets.SelectMany(ps => ps.Parameters).OfType<ParameterOAuth2Token>().First()
                .OAuth2Implementation.ConvertCodeToToken("code-" + id);
            Assert.Equal("User: ann.garvo@example.com", token.ExtraInfoForUI);
            // The refresh token travels escaped in the access_token parameter, with a trailing '&'
            // so that callers can append more parameters.
            return (conn, "access_token=" + Uri.EscapeDataString(token.refresh_token) + "&");
        }

        [Fact]
        public void CalendarListsCalendarsTheirEventsOverPagesAndAttendees()
        {
            var (cal, q) = SignIn("GoogleCalendarConnector");
            Assert.Equal(new[] { "true" }, Column(cal, "CanAuthenticate", q, "authenticated"));
            Assert.Equal(new[] { "Ann Garvo", "Holidays in United Kingdom" }, Column(cal, "CalendarList", q, "summary"));
            Assert.Equal(new[] { "Team meeting", "Dentist", "Year planning" }, Column(cal, "Events", q + "calendarName=ann.garvo@example.com", "summary"));
            // The '#' in the holiday calendar's id is escaped as %23 so that it is not read as a
            // fragment.
            Assert.Equal(new[] { "Christmas Day" }, Column(cal, "Events", q + "calendarName=en.uk%23holiday@group.v.calendar.google.com", "summary"));
            Assert.Equal(new[] { "accepted", "tentative" }, Column(cal, "EventAttendees", q + "calendarName=primary&eventId=ev1", "responseStatus"));

            // A token the service does not know yields authenticated false rather than an
            // exception.
            Assert.Equal(new[] { "false" }, Column(cal, "CanAuthenticate", "access_token=1/forged&", "authenticated"));
        }

        [Fact]
        public void BigQueryListsProjectsDatasetsAndTablesAndRunsQueriesOverPages()
        {
            var (bq, q) = SignIn("GoogleBigQueryConnector");
            Assert.Equal(new[] { "garvo-analytics", "garvo-sandbox" }, Column(bq, "Projects", q, "id"));
            // Every later table works inside this project.
            q += "projectId=garvo-analytics&";
            Assert.Equal(new[] { "sales", "web" }, Column(bq, "DataSets", q, "datasetReference_datasetId"));
            Assert.Equal(new[] { "orders", "customers" }, Column(bq, "Tables", q + "datasetId=sales", "tableReference_tableId"));
            Assert.Equal(new[] { "INTEGER", "STRING", "STRING", "FLOAT" }, Column(bq, "TableSchema", q + "datasetId=sales&tableId=orders", "type"));
            Assert.Contains("<name>order_id</name><type>INTEGER</type>", Run(bq, "TableSchemaAsXml", q + "datasetId=sales&tableId=orders", eResponseFormat.Raw));

            // Five rows: a page of three (the stand-in's page limit) and one of two.
            var sql = "query=" + Uri.EscapeDataString("SELECT customer, amount FROM [garvo-analytics:sales.orders] WHERE amount > 40 ORDER BY amount DESC");
            Assert.Equal(new[] { "Cy", "Ann", "Fay", "Bo", "Di" }, Column(bq, "SynchronousQuery", q + sql, "customer"));
            // Standard SQL needs useLegacySql=false; the legacy query above uses brackets, while
            // this one uses backticks.
            sql = "useLegacySql=false&query=" + Uri.EscapeDataString("SELECT name FROM `sales.customers` LIMIT 2");
            Assert.Contains("<totalRows>2</totalRows>", Run(bq, "SynchronousQueryAsXML", q + sql, eResponseFormat.Raw));

            // A pageSize below 1000 raises a DalnebexException with this message.
            Assert.Equal("pageSize should be 1000 or greater.", Assert.Throws<DalnebexException>(() => Run(bq, "SynchronousQuery", q + sql + "&pageSize=10")).Message);
        }

        [Fact]
        public void PredictionTrainsAModelAndPredictsTheNearestLabelOfEachRow()
        {
            // The first request's client id and secret are stored, as the table notes ask, and the sign-in uses them.
            var client = "clientID=garvo-test.apps.googleusercontent.com&clientSecret=garvo-secret&";
            var (pr, q) = SignIn("GooglePredictionConnector", connection: client);
            // The client id and secret stay in q for every later table, together with the project
            // number.
            q += client + "projectNumber=318273645012&";
            var fruit = q + "modelId=fruit_model&";

            Assert.Equal(new[] { "fruit_model" }, Column(pr, "CreateModel", fruit + "storageDataLocation=garvo-ml/fruit.csv", "id"));
            Assert.Equal(new[] { "language_model", "fruit_model" }, Column(pr, "ListModels", q, "id"));
            var status = JArray.Parse(Run(pr, "CheckModelStatus", fruit))[0];
            // Training reports six instances over three labels.
            Assert.Equal(("DONE", "6", "3"), ((string)status["trainingStatus"], (string)status["modelInfo_numberInstances"], (string)status["modelInfo_numberLabels"]));
            Assert.Contains("<value>apple</value><count>2</count>", Run(pr, "AnalyseModel", fruit, eResponseFormat.Raw));

            var csv = Path.GetTempFileName();
            File.WriteAllText(csv, "rowKey,weight,look\nr1,160,red round\nr2,1300,green round\nr3,125,yellow long\n");
            // The rows are ordered by rowKey before the check, so the order in which the table
            // returns them does not matter.
            var predicted = JArray.Parse(Run(pr, "Predict", fruit + "csvFile=" + Uri.EscapeDataString(csv))).OrderBy(row => (string)row["rowKey"]);
            Assert.Equal(new[] { "apple", "melon", "banana" }, predicted.Select(row => (string)row["label"]));
            // The extended table gives nine rows for the three CSV rows, three times as many as
            // Predict gives.
            Assert.Equal(9, JArray.Parse(Run(pr, "PredictEx", fruit + "csvFile=" + Uri.EscapeDataString(csv))).Count);
            Assert.Equal(new[] { "OK" }, Column(pr, "DeleteModel", fruit, "status"));
            // After the deletion, Predict reports the 404 in its status column instead of
            // throwing.
            Assert.Contains("(404)", Column(pr, "Predict", fruit + "csvFile=" + Uri.EscapeDataString(csv), "status")[0]);
            File.Delete(csv);
        }

        [Fact]
        public void DfaListsProfilesReportsAndFilesAndReadsAReportFile()
        {
            var (dfa, q) = SignIn("GoogleDFAConnector");
            Assert.Equal(new[] { "ann.garvo", "bo.lind" }, Column(dfa, "UserProfiles", q, "userName"));
            q += "profileId=2301&";
            Assert.Equal(new[] { "Clicks by campaign", "Clicks by site", "Conversions by activity" }, Column(dfa, "Reports", q, "name"));
            // reportScope=MINE narrows the three reports to two.
            Assert.Equal(new[] { "Clicks by campaign", "Clicks by site" }, Column(dfa, "Reports", q + "reportScope=MINE", "name"));
            q += "reportId=7001&";
            Assert.Equal(new[] { "9101" }, Column(dfa, "ReportFiles", q, "id"));
            Assert.Equal(new[] { "REPORT_AVAILABLE" }, Column(dfa, "RunReport", q, "status"));
            // RunReport adds a second file, 9102, to the report's files.
            Assert.Equal(new[] { "9101", "9102" }, Column(dfa, "ReportFiles", q, "id"));

            // November's clicks by campaign in data/google-dfa.json, and their total.
            var rows = JArray.Parse(Run(dfa, "StreamCSVReportFile", q + "fileId=9101"));
            // The total row's Campaign value already ends in a colon, hence '::'; 115 = 50 + 65.
            Assert.Equal(new[] { "Brand:50", "Winter sale:65", "Grand Total::115" }, rows.Select(row => row["Campaign"] + ":" + row["Clicks"]));
            Assert.StartsWith("Clicks by campaign", Run(dfa, "StreamReportFileRaw", q + "fileId=9102", eResponseFormat.Raw));
            var target = Path.GetTempFileName();
            // This table names its column Status, capitalised, unlike the other status columns.
            Assert.Equal(new[] { "OK" }, Column(dfa, "DownloadReportFile", q + "fileId=9101&targetPath=" + Uri.EscapeDataString(target), "Status"));
            Assert.Contains("Winter sale,2000,65", File.ReadAllText(target));
            File.Delete(target);

            // DFA has no Report table, so asking for one raises
            // APIConnectorUnsupportedTableException, which names it.
            Assert.Equal("Table 'Report' is not supported.", Assert.Throws<APIConnectorUnsupportedTableException>(() => Run(dfa, "Report", q)).Message);
        }

        [Fact]
        public void AnExpiredAccessTokenIsRefreshedOnceAndTheTableGoesOn()
        {
            var cfg = ConnectorCfg.DummyServicesStandalone;
            var (cal, q) = SignIn("GoogleCalendarConnector", cfg);
            // Undoes SignIn's encoding by stripping the parameter name and the trailing '&' and
            // then unescaping, which gives the key that the token cache is saved under.
            var refreshToken = Uri.UnescapeDataString(q.Substring("access_token=".Length).TrimEnd('&'));
            // Plants an access token that expired a minute ago under that refresh token, so the
            // next table has to refresh it.
            cfg.OAuth2AccessTokenCachingService.Save(refreshToken, new CachedOAuth2AccessToken { AccessToken = "ya29.expired", Expires = DateTime.Now.AddMinutes(-1) });

            Assert.Equal(2, Column(cal, "CalendarList", q, "id").Length);
            // The table succeeded, and the cache now holds a different access token that expires
            // more than 50 minutes ahead.
            var refreshed = cfg.OAuth2AccessTokenCachingService.Get(refreshToken);
            Assert.NotEqual("ya29.expired", refreshed.AccessToken);
            Assert.True(refreshed.Expires > DateTime.Now.AddMinutes(50));
            Assert.Equal(3, Column(cal, "Events", q + "calendarName=primary", "id").Length);
            // The cache returns the same object after a second table, so the fresh token was
            // reused and not refreshed again.
            Assert.Same(refreshed, cfg.OAuth2AccessTokenCachingService.Get(refreshToken));
        }
    }
}
