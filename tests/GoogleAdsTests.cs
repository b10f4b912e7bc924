/*
 * Signs in to the Google AdWords connector through its OAuth2 token parameter and reads customers,
 * report fields and ad hoc reports through a local proxy. The constructor sets both the program's
 * proxy setting and WebRequest.DefaultWebProxy. Dispose puts the default proxy back after each
 * test, so later tests see the original one. Reports are asked for by AWQL query or by XML report
 * definition, with the refresh token and a client customer id as the query prefix.
 */
using System;
using System.Linq;
using System.Net;
using APIConnectorEngine.Dalnebex;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    /// <summary>
    /// The Google ad services' connectors, signed in as GoogleTests does, against the stand-ins of
    /// stubs/WebApis (AdWords: Services/GoogleAdWords.cs, its data google-adwords.json).
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class GoogleAdsTests : IDisposable
    {
        /// <summary>
        /// Besides the OAuth2 client settings, the config carries a developer token.
        /// </summary>
        private const string Config = "<ExternalConfig><ClientID>garvo-test.apps.googleusercontent.com</ClientID><ClientSecret>garvo-secret</ClientSecret>" +
                                      "<RedirectUrl>http://localhost:5555/oauth2/redirect</RedirectUrl><DeveloperToken>garvo-adwords-dev-token</DeveloperToken></ExternalConfig>";
        /// <summary>
        /// Captured before the constructor replaces it, so Dispose can restore it.
        /// </summary>
        private readonly IWebProxy _defaultProxy = WebRequest.DefaultWebProxy;

        public GoogleAdsTests()
        {
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
            // As the program's start sets it (BaseBootstrap.SetDefaultWebProxy): the WCF clients take the default proxy.
            WebRequest.DefaultWebProxy = Web.GetProxy();
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _defaultProxy;
        }

        [Fact]
        public void AdWordsListsCustomersAndReportFieldsAndDownloadsReports()
        {
            var adwords = Load("GoogleAdWordsConnector", Config);
            var token = adwords.GetTableSet().Find("CanAuthenticate").ParameterSets.SelectMany(ps => ps.Parameters).OfType<ParameterOAuth2Token>().First()
                .OAuth2Implementation.ConvertCodeToToken("code-adwords");
            // The refresh token goes in as access_token, escaped for the query string.
            var q = "access_token=" + Uri.EscapeDataString(token.refresh_token) + "&";
            Assert.Equal(new[] { "Garvo Agency", "Garvo Travel" }, Column(adwords, "Customers", q, "descriptiveName"));
            var managed = JArray.Parse(Run(adwords, "ManagedCustomers", q + "clientCustomerId=1234567890"));
            // accountLabels joins a customer's label names with commas and is empty for a customer
            // without labels.
            Assert.Equal(new[] { "1234567890:", "2345678901:Retail,UK", "3456789012:" }, managed.Select(c => c["customerId"] + ":" + c["accountLabels"]));
            // Each field of the report type is listed by its XML attribute name.
            Assert.Equal(new[] { "campaignID", "campaign", "campaignState", "startDate", "endDate", "day", "impressions", "clicks", "cost" },
                Column(adwords, "ReportDefinition", q + "reportType=CAMPAIGN_PERFORMANCE_REPORT", "xmlAttributeName"));

            // Garvo Shoes' October stats in data/google-adwords.json with more than 660 impressions, by campaign.
            q += "clientCustomerId=2345678901&";
            var awql = "awqlQuery=" + Uri.EscapeDataString("SELECT CampaignName, Clicks, Cost FROM CAMPAIGN_PERFORMANCE_REPORT WHERE Impressions > 660 DURING 20171001,20171031");
            // The query is escaped whole; only two campaigns pass the impressions filter within
            // the range.
            var rows = JArray.Parse(Run(adwords, "AdHocReportFromAWQL", q + awql));
            Assert.Equal(new[] { "Autumn boots:123:55500000", "Running shoes:9:4100000" }, rows.Select(r => r["campaign"] + ":" + r["clicks"] + ":" + r["cost"]));
            // The report's dates are typed; its "--" end date is null.
            awql = "awqlQuery=" + Uri.EscapeDataString("SELECT EndDate, Date, Clicks FROM CAMPAIGN_PERFORMANCE_REPORT WHERE CampaignId = 502 DURING 20171002,20171002");
            // The expected text is written with \r\n and rewritten to the platform's newline, so
            // it matches the OData output on any system.
            Assert.Contains("<d:endDate m:type=\"Edm.DateTime\"></d:endDate>\r\n<d:day m:type=\"Edm.DateTime\">2017-10-02T00:00:00</d:day>".Replace("\r\n", Environment.NewLine),
                Run(adwords, "AdHocReportFromAWQL", q + awql, eResponseFormat.OData));
            var xml = "<reportDefinition><selector><fields>Date</fields><fields>Impressions</fields><dateRange><min>20170930</min><max>20171002</max></dateRange></selector>" +
                      "<reportName>Daily</reportName><reportType>ACCOUNT_PERFORMANCE_REPORT</reportType><dateRangeType>CUSTOM_DATE</dateRangeType><downloadFormat>XML</downloadFormat></reportDefinition>";
            // A three-day custom range gives one row of impressions per day.
            Assert.Equal(new[] { "800", "1850", "2200" }, Column(adwords, "AdHocReportFromXML", q + "xmlReportDefinition=" + Uri.EscapeDataString(xml), "impressions"));

            // Only the downloadFormat element contains >XML<, so the Replace turns just that
            // element to CSV, which the connector refuses.
            Assert.Equal("You must include the element <downloadFormat>XML</downloadFormat>", Assert.Throws<APIConnectorException>(() =>
                Run(adwords, "AdHocReportFromXML", q + "xmlReportDefinition=" + Uri.EscapeDataString(xml.Replace(">XML<", ">CSV<")))).Message);
        }
    }
}
