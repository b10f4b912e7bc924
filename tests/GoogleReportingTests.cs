/*
 * Checks the Google Analytics and Search Console connectors table by table against test services.
 * Each test signs in through GoogleTests.SignIn, adds table parameters to the returned query
 * prefix, and compares the results through Rows, which flattens each JSON row to the chosen
 * columns joined by '|'. The Analytics test goes from the management tables through query-URI,
 * template, multi-channel, realtime and v4 reports, then inserts an unsampled report and reads it
 * back. The Search Console test lists sites and runs search analytics queries with and without a
 * filter.
 */
using System;
using System.Linq;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.GoogleTests;
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    /// <summary>
    /// Google Analytics and Search Console, signed in through GoogleOAuth2Implementation with the
    /// client of stubs/WebApis/data/google-oauth.json; their reports are computed by the stand-ins
    /// from the daily figures of data/google-analytics.json and data/google-search-console.json.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class GoogleReportingTests
    {
        public GoogleReportingTests()
        {
            // Runs before every test, as xUnit makes one instance per test; WEBAPIS_PROXY
            // overrides the default proxy address.
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        /// <summary>
        /// Parses Run's JSON array and turns each row into its requested columns' values joined by
        /// '|', in the order given. An absent column gives an empty segment, so a goal without a
        /// URL reads 'Long visit|'.
        /// </summary>
        private static string[] Rows(IAPIConnector conn, string table, string query, params string[] columns)
        {
            return JArray.Parse(Run(conn, table, query)).Select(row => string.Join("|", columns.Select(c => (string)row[c]))).ToArray();
        }

        [Fact]
        public void AnalyticsListsItsManagementTablesAndReportsTheFiguresAsked()
        {
            var (ga, q) = SignIn("GoogleAnalyticsConnector");
            Assert.Equal(new[] { "Garvo|COLLABORATE,EDIT,READ_AND_ANALYZE", "Garvo Blog|READ_AND_ANALYZE" }, Rows(ga, "Accounts", q, "name", "permissions_effective"));
            Assert.Equal(new[] { "UA-1001-1|2", "UA-1002-1|1" }, Rows(ga, "WebProperties", q, "id", "profileCount"));
            Assert.Equal(new[] { "111", "112", "221" }, Rows(ga, "WebProfiles", q, "id"));
            Assert.Equal(new[] { "Checkout|/checkout/done", "Long visit|", "Newsletter|" }, Rows(ga, "Goals", q, "name", "urlDestinationDetails_url"));
            Assert.Equal(5, Rows(ga, "Segments", q, "segmentId").Length);
            // Custom dimensions and metrics are listed per property, so the account and web
            // property ids are passed.
            Assert.Equal(new[] { "Member level", "Basket size" }, Rows(ga, "CustomDimensions", q + "accountID=1001&webPropertyID=UA-1001-1", "name"));
            Assert.Equal(new[] { "Coupons used|10" }, Rows(ga, "CustomMetrics", q + "accountID=1001&webPropertyID=UA-1001-1", "name", "max_value"));
            Assert.Contains("ga:sessions", Rows(ga, "MetaDataColumns", q, "id"));

            // Organic or referral sessions on 1 and 2 November, by source.
            var feed = "feed=" + Uri.EscapeDataString("ids=ga:111&dimensions=ga:source&metrics=ga:sessions,ga:pageviews&filters=ga:medium==organic,ga:medium==referral&start-date=2026-11-01&end-date=2026-11-02");
            // The whole feed query is escaped into one parameter; inside it, the comma between the
            // two filters means a row matches if either medium does.
            Assert.Equal(new[] { "google|70|190", "news.example|15|45" }, Rows(ga, "DataFromQueryURI", q + feed, "dim_source", "metric_sessions", "metric_pageviews"));
            // The query info table describes the same feed: two results, one per source row above.
            Assert.Equal(new[] { "2|111|UA-1001-1" }, Rows(ga, "DataFromQueryURIQueryInfo", q + feed, "totalResults", "profileId", "webPropertyId"));
            // The template is percent-encoded before being escaped again, so after one round of
            // unescaping it still keeps its own encoding; the profile and dates go as separate
            // parameters.
            var template = "prebuiltQuery=" + Uri.EscapeDataString("dimensions=ga%3Amedium&metrics=ga%3Asessions&sort=-ga%3Asessions");
            // The rows come sorted by sessions, descending, because of the '-' in the template's
            // sort.
            Assert.Equal(new[] { "organic|105", "cpc|45", "referral|15", "(none)|10" },
                Rows(ga, "DataFromTemplateQuery", q + "profileId=111&startDate=2026-11-01&endDate=2026-11-03&" + template, "dim_medium", "metric_sessions"));
            Assert.Equal(new[] { "cpc|3", "organic|2" }, Rows(ga, "MCFData", q + "mcfIDs=111&mcfMetrics=mcf:totalConversions&mcfDimensions=mcf:medium&startDate=2026-11-01&endDate=2026-11-02",
                "dim_mcf:medium", "metric_mcf:totalConversions"));
            Assert.Equal(new[] { "Germany|1", "United Kingdom|5" }, Rows(ga, "RealtimeData", q + "realtimeQuery=" + Uri.EscapeDataString("ids=ga:111&dimensions=rt:country&metrics=rt:activeUsers"),
                "dim_rt:country", "metric_rt:activeUsers"));

            // Reporting API v4: mobile traffic's sessions and goals by country, 1 to 3 November.
            Assert.Equal(new[] { "Germany|Mobile Traffic|30|1", "United Kingdom|Mobile Traffic|60|5" }, Rows(ga, "CreateReport",
                q + "ViewId=111&Dimensions=ga:country&Metrics=ga:sessions,ga:goalCompletionsAll&Segments=gaid::-11&TimePeriod=01112026-03112026",
                "ga:country", "ga:segment", "ga:sessions", "ga:goalCompletionsAll"));

            var view = q + "accountID=1001&webPropertyID=UA-1001-1&profileId=111&";
            // The report definition is JSON escaped into one parameter; the insert returns the new
            // report's id, which Get then reads back.
            var report = "unsampledReportJSON=" + Uri.EscapeDataString("{\"title\":\"November\",\"start-date\":\"2026-11-01\",\"end-date\":\"2026-11-30\",\"metrics\":\"ga:sessions\"}");
            var id = Rows(ga, "UnsampledReportsInsert", view + report, "id").Single();
            Assert.Equal(new[] { "November|COMPLETED" }, Rows(ga, "UnsampledReportsGet", view + "unsampledReportID=" + id, "title", "status"));
            // Distinct keeps the check independent of how many reports in the list share a title.
            Assert.Equal(new[] { "October sessions", "November" }, Rows(ga, "UnsampledReportsList", view, "title").Distinct());

            // An ids value without the ga: prefix is rejected, and ParameterKey names the feed
            // parameter that held it.
            Assert.Equal("feed", Assert.Throws<APIConnectorInvalidParameterException>(() => Run(ga, "DataFromQueryURI", q + "feed=" + Uri.EscapeDataString("ids=111&metrics=ga:sessions"))).ParameterKey);
        }

        [Fact]
        public void SearchConsoleListsSitesAndQueriesSearchAnalyticsWithTheFiltersOfTheBody()
        {
            var (sc, q) = SignIn("GoogleSearchConsoleConnector");
            Assert.Equal(new[] { "true" }, Rows(sc, "CanAuthenticate", q, "authenticated"));
            Assert.Equal(new[] { "https://shop.garvo.test/", "sc-domain:garvo.test", "https://blog.garvo.test/" }, Rows(sc, "ListSites", q, "siteUrl"));
            Assert.Equal(new[] { "siteOwner|OK" }, Rows(sc, "Site", q + "SiteUrl=https://shop.garvo.test/", "permissionLevel", "status"));
            // An unknown site does not throw; the HTTP 403 code shows up in its status column.
            Assert.Contains("(403)", Rows(sc, "Site", q + "SiteUrl=https://nowhere.test/", "status")[0]);

            // Web searches from the United Kingdom on 1 and 2 November, by query.
            q += "SiteUrl=" + Uri.EscapeDataString("https://shop.garvo.test/") + "&StartDate=2026-11-01&EndDate=2026-11-02&Dimensions=query,country&";
            // The filter is a JSON array of groups; its expression GBR comes back in lower case in
            // the country column.
            var uk = "DimensionFilter=" + Uri.EscapeDataString("[{\"groupType\":\"and\",\"filters\":[{\"dimension\":\"country\",\"operator\":\"equals\",\"expression\":\"GBR\"}]}]");
            // ctr is clicks over impressions: 54/360 = 0.15 and 6/120 = 0.05.
            Assert.Equal(new[] { "garvo shoes|gbr|54|360|0.15|1.777778|byProperty", "winter boots|gbr|6|120|0.05|8|byProperty" },
                Rows(sc, "SearchAnalyticsQuery", q + uk, "dimension_query", "dimension_country", "clicks", "impressions", "ctr", "position", "responseAggregationType"));
            // Without the filter, all four query and country rows come back.
            Assert.Equal(4, Rows(sc, "SearchAnalyticsQuery", q, "clicks").Length);

            // A filter given as an object rather than an array fails with a message that starts
            // 'dimensionFilter parameter is incorrect'.
            Assert.StartsWith("dimensionFilter parameter is incorrect", Assert.Throws<APIConnectorException>(() =>
                Run(sc, "SearchAnalyticsQuery", q + "DimensionFilter=" + Uri.EscapeDataString("{\"dimensionFilterGroups\":[]}"))).Message);
        }
    }
}
