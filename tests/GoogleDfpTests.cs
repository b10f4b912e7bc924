/*
 * Runs the DoubleClick for Publishers connector end to end against a test service. The constructor
 * routes traffic through a proxy, and the single test signs in by trading a code for a token, then
 * walks networks, saved queries, report jobs and PQL selects. The query string q grows as the test
 * goes: each step adds a parameter that later tables need, and every piece ends with '&' so the
 * next one can be appended. Column and Run come from WebServiceConnectorTests, and Run returns the
 * table's JSON unless it is given eResponseFormat.Raw.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using APIConnectorEngine.Dalnebex;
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
    /// <summary>
    /// The DoubleClick for Publishers connector over its WCF clients, signed in as the Google tests
    /// are; its service is stubs/WebApis/Services/GoogleDfp.cs.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class GoogleDfpTests
    {
        public GoogleDfpTests()
        {
            // xUnit builds a new instance for each test, so the proxy settings are set again
            // before each one; the environment variable WEBAPIS_PROXY overrides the default
            // address.
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
            // As the program's start does (BaseBootstrap.SetDefaultWebProxy): WCF clients take the default proxy.
            WebRequest.DefaultWebProxy = Web.GetProxy();
        }

        [Fact]
        public void DfpListsNetworksAndSavedQueriesRunsReportJobsAndPqlSelects()
        {
            var cfg = ConnectorCfg.DummyServicesStandalone;
            cfg.ExternalConfig = new XmlDocument { InnerXml = "<ExternalConfig><ClientID>garvo-test.apps.googleusercontent.com</ClientID><ClientSecret>garvo-secret</ClientSecret>" +
                                                             "<RedirectUrl>http://localhost:5555/oauth2/redirect</RedirectUrl></ExternalConfig>" }.DocumentElement;
            var dfp = DalnebexApp.CreateNewAPIConnectorWrapper("GoogleDFPConnector", Connectors, cfg).Connector;
            // The token comes from the connector's own OAuth2 implementation, reached through the
            // first ParameterOAuth2Token among the CanAuthenticate table's parameter sets, so the
            // sign-in goes the same way the tables do.
            var token = dfp.GetTableSet().Find("CanAuthenticate").ParameterSets.SelectMany(ps => ps.Parameters).OfType<ParameterOAuth2Token>().First()
                .OAuth2Implementation.ConvertCodeToToken("code-dfp");
            // The access_token parameter carries the refresh token, escaped so that characters not
            // allowed in a query survive, and ends with '&' so later parameters can follow.
            var q = "access_token=" + Uri.EscapeDataString(token.refresh_token) + "&";

            Assert.Equal(new[] { "12345678", "87654321" }, Column(dfp, "Networks", q, "networkCode"));
            // Every later table runs inside the first network, so its code stays in q for the rest
            // of the test.
            q += "networkCode=12345678&";
            Assert.Equal(new[] { "Impressions by ad unit", "Old delivery report" }, Column(dfp, "SavedQueries", q, "name"));

            // Report runs a report job over a custom date range; dimensions and columns are comma
            // lists, and the JSON rows name them with Dimension_ and Column_ prefixes.
            var report = JArray.Parse(Run(dfp, "Report", q + "dateRangeType=CUSTOM_DATE&startDate=2017-06-01&endDate=2017-06-30&dimensions=DATE,COUNTRY_NAME&columns=AD_SERVER_IMPRESSIONS,AD_SERVER_CLICKS"));
            Assert.Equal(new[] { "2017-06-01", "2017-06-01", "2017-06-02", "2017-06-15" }, report.Select(row => (string)row["Dimension_DATE"]));
            Assert.Equal(new[] { "400", "1200", "800", "3000" }, report.Select(row => (string)row["Column_AD_SERVER_IMPRESSIONS"]));
            var raw = Run(dfp, "ReportRaw", q + "dateRangeType=CUSTOM_DATE&startDate=2017-06-01&endDate=2017-07-31&dimensions=ORDER_NAME&dimensionAttributes=ORDER_TRAFFICKER" +
                                            "&customFieldIds=61&columns=AD_SERVER_CLICKS&reportFilter=" + Uri.EscapeDataString("WHERE LINE_ITEM_ID != 5002"), eResponseFormat.Raw);
            // Raw output is tab separated, with a header line first and then one line per row;
            // custom field 61 gets a CF[61]_Value column, and a row may hold '-' there.
            Assert.Equal("Dimension.ORDER_NAME\tDimensionAttribute.ORDER_TRAFFICKER\tCF[61]_Value\tColumn.AD_SERVER_CLICKS\nHouse ads\tBo Lind\t-\t15\nSummer campaign\tAnn Garvo\tSport\t41\n", raw);
            Assert.Equal(new[] { "4200", "1200" }, Column(dfp, "ReportViaSavedQuery", q + "savedQueryId=301", "Column_AD_SERVER_IMPRESSIONS"));

            var pql = "pql=" + Uri.EscapeDataString("SELECT Id, Name, StartDateTime, IsMissingCreatives FROM Line_Item WHERE Status = 'DELIVERING' ORDER BY Id DESC");
            var lines = JArray.Parse(Run(dfp, "PQL", q + pql));
            Assert.Equal(new[] { "Brand house ad", "Summer banner" }, lines.Select(row => (string)row["Name"]));
            // A PQL date-time comes back as one string: the date, then the time without zero
            // padding, then the time zone id in parentheses.
            Assert.Equal("1/1/2017 - 6:30:0 (Europe/London)", (string)lines[0]["StartDateTime"]);
            Assert.Contains("<labelName>CountryCode</labelName>", Run(dfp, "PQLAsXml", q + "pql=" + Uri.EscapeDataString("select CountryCode, Name from Geo_Target where Type = 'COUNTRY'"), eResponseFormat.Raw));

            // An unknown saved query id raises an APIConnectorException whose message names the
            // id.
            Assert.Equal("No saved query found for id 999", Assert.Throws<APIConnectorException>(() => Run(dfp, "ReportViaSavedQuery", q + "savedQueryId=999")).Message);
        }
    }
}
