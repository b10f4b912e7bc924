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
    /// <summary>
    /// Blue Yonder, Adobe Analytics, JIRA and SurveyMonkey, answered by their stand-ins in stubs/WebApis.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class BusinessServicesTests
    {
        public BusinessServicesTests()
        {
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        [Fact]
        public void BlueYonderPredictsDemandForTheTenantsProductsAndDays()
        {
            var by = Load("BlueYonderConnector");
            const string q = "BaseURL=https://secure.blue-yonder.com/forward/demand/c03/retrieval&Version=1.14.7&UserName=planner&Password=pw-acme&TenantID=acme&";
            // Without a day, product P100 yields four expectation rows; adding PredictionDay
            // narrows it to one location, and filtering by location and day instead yields two
            // products.
            Assert.Equal(new[] { "14.0", "16.25", "7.75", "8.5" }, Column(by, "DemandPredictions", q + "ProductID=P100", "Expectation"));
            Assert.Equal(new[] { "L1" }, Column(by, "DemandPredictions", q + "ProductID=P100&PredictionDay=2024-05-09", "LocationID"));
            Assert.Equal(new[] { "P100", "P200" }, Column(by, "DemandPredictions", q + "LocationID=L1&PredictionDay=2024-05-11", "ProductID"));

            // Only the scheme changes, so the expected message quotes the whole ftp URL as given.
            var refused = Assert.Throws<APIConnectorException>(() => Run(by, "DemandPredictions", q.Replace("https:", "ftp:")));
            Assert.Equal("'ftp://secure.blue-yonder.com/forward/demand/c03/retrieval' is not an http or https URL.", refused.Message);
        }

        [Fact]
        public void SurveyMonkeyTablesTurnResponsesIntoReadableAnswersWithATokenFromTheConnectorsSignIn()
        {
            // The second argument supplies the OAuth client id and secret as external
            // configuration.
            var sm = Load("SurveyMonkeyConnector", "<ExternalConfig><ClientID>client1</ClientID><ClientSecret>secret1</ClientSecret></ExternalConfig>");
            // Single() also asserts that GetSurveyList has exactly one OAuth2 token parameter; its
            // implementation exchanges the code "test" for a token.
            var token = sm.GetTableSet().Find("GetSurveyList").ParameterSets.SelectMany(ps => ps.Parameters).OfType<ParameterOAuth2Token>().Single()
                .OAuth2Implementation.ConvertCodeToToken("test");
            // The token carries the signed-in user's name for display.
            Assert.Equal("User: garvo_test", token.ExtraInfoForUI);
            var q = "access_token=" + token.access_token + "&";
            Assert.Equal(new[] { "true" }, Column(sm, "CanAuthenticate", q, "authenticated"));
            Assert.Equal(new[] { "view_surveys,view_responses" }, Column(sm, "GetUserDetails", q, "scopes_granted"));
            Assert.Equal(new[] { "Customer satisfaction", "Staff survey", "Event feedback" }, Column(sm, "GetSurveyList", q, "title"));
            Assert.Equal(new[] { "2", "1" }, Column(sm, "GetCollectorList", q + "surveyId=101", "response_count"));
            Assert.Equal(new[] { "7003" }, Column(sm, "GetRespondentList", q + "collectorId=902", "respondent_id"));
            Assert.Contains("<title>Customer satisfaction</title>", Run(sm, "GetSurveyDetailsAsXml", q + "surveyId=101", eResponseFormat.Raw));

            // Each response row becomes "respondent sub_question: answer"; answers without a
            // sub-question show "N/A" in the expected list.
            var answers = JArray.Parse(Run(sm, "GetResponses", q + "surveyId=101")).Select(a => $"{a["respondent_id"]} {a["sub_question"]}: {a["answer"]}");
            Assert.Equal(new[] { "7001 N/A: Very satisfied", "7001 Speed: Good", "7001 Friendliness: Poor", "7001 N/A: Great shop", "7002 N/A: Unhappy",
                "7003 N/A: Satisfied", "7003 N/A: Faster delivery please" }, answers);

            // A token the service doesn't recognise is reported as a row with authenticated false,
            // not as an exception.
            Assert.Equal(new[] { "false" }, Column(sm, "CanAuthenticate", "access_token=forged.0000", "authenticated"));
        }

        [Fact]
        public void JiraTablesComeFromTheServerGivenWithBasicAuthAndJqlPaging()
        {
            var jira = Load("JIRAConnector");
            const string q = "baseUrl=https://jira.garvo.test&username=ann&passwordEncrypted=pw-ann&";
            Assert.Equal(new[] { "true" }, Column(jira, "CanAuthenticate", q, "authenticated"));
            Assert.Equal(new[] { "ACME", "OPS" }, Column(jira, "AllProjects", q, "key"));
            // Pages of two: ACME's issues created after 2 March, by "project=ACME and created>..." JQL.
            Assert.Equal(new[] { "ACME-2", "ACME-3", "ACME-4" }, Column(jira, "AllIssues", q + "projectIdOrKey=ACME&createdAfter=2024-03-02", "key"));
            // With no project given, maxResults=3 caps the result at the first three issues.
            Assert.Equal(new[] { "ACME-1", "ACME-2", "ACME-3" }, Column(jira, "AllIssues", q + "maxResults=3&baseColumnsOnFirstPageOfResults=false", "key"));
            Assert.Contains("<key>OPS-1</key>", Run(jira, "IssuesAsRawXml", q + "projectIdOrKey=OPS", eResponseFormat.Raw));
            Assert.Equal(new[] { "7200", "3600", "1800" }, Column(jira, "Worklog", q + "issueIdOrKey=ACME-1", "timeSpentSeconds"));
            Assert.Equal(new[] { "Seen on mobile too." }, Column(jira, "Comments", q + "issueIdOrKey=ACME-1", "body"));
            Assert.Equal(new[] { "In Progress", "Done" }, Column(jira, "History", q + "issueIdOrKey=ACME-1", "items_toString"));
            // The JQL is escaped as part of the URL, then the whole URL is escaped again as a
            // parameter value, so its "?", "=" and "&" don't split the test's own query string.
            var done = Run(jira, "CustomRequest", q + "customRequestUrl=" + Uri.EscapeDataString("/rest/api/2/search?jql=" + Uri.EscapeDataString("project = ACME AND status = Done")), eResponseFormat.Raw);
            Assert.Contains("<total>2</total>", done);
            Assert.Contains("<key>ACME-3</key>", done);

            // A wrong password yields a row rather than an exception, with the HTTP 401 status in
            // error_message.
            var refused = JArray.Parse(Run(jira, "CanAuthenticate", q.Replace("pw-ann", "wrong")))[0];
            Assert.Equal("false", (string)refused["authenticated"]);
            Assert.Contains("(401) Unauthorized", (string)refused["error_message"]);
        }

        [Fact]
        public void AdobeAnalyticsSignsEachCallAndGetsReportsComputedFromTheDailyFigures()
        {
            var adobe = Load("AdobeAnalyticsConnector");
            const string q = "environment=api.omniture.com&username=ann:Acme&secret=secret-acme&";
            Assert.Equal(new[] { "true" }, Column(adobe, "CanAuthenticate", q, "authenticated"));
            Assert.Equal(new[] { "acme-web", "acme-shop" }, Column(adobe, "CompanyGetReportSuites", q, "rsid"));
            Assert.Equal(new[] { "Return visitors", "Mobile visitors" }, Column(adobe, "ReportSuiteGetSegments", q + "reportSuiteIds=acme-web", "name"));
            Assert.Equal(new[] { "Campaign", "Search term", "Product" }, Column(adobe, "ReportSuiteGetEVars", q + "reportSuiteIds=acme-web, acme-shop", "name"));

            // Page views and visits of 2 and 3 May in data/adobeanalytics.json.
            var description = "reportDescription=" + Uri.EscapeDataString(@"{""reportDescription"":{""reportSuiteID"":""acme-web"",""dateFrom"":""2024-05-02"",""dateTo"":""2024-05-03"",""metrics"":[{""id"":""pageviews""},{""id"":""visits""}]}}");
            // The two rows are 2 and 3 May; counts_2 holds the second metric, visits, matching the
            // 52 of the 3 May line downloaded below.
            Assert.Equal(new[] { "31", "52" }, Column(adobe, "ReportQueueAndWait", q + description, "counts_2"));
            // Queues the same report without waiting, keeping its reportID for the calls below.
            var reportId = q + "reportId=" + Column(adobe, "ReportQueue", q + description, "reportID")[0];
            // The first ReportGet on a freshly queued report must fail with 400 and the next one
            // return the figures, so these two lines have to stay in this order.
            Assert.Contains("(400) Bad Request", Assert.ThrowsAny<Exception>(() => Run(adobe, "ReportGet", reportId)).Message);
            // counts holds the first metric, page views: 95 and 143 for the two days, and 143 also
            // appears in the downloaded 3 May line.
            Assert.Equal(new[] { "95", "143" }, Column(adobe, "ReportGet", reportId, "counts"));

            // The description is passed under the name dwreportDescription by prefixing "dw" to
            // the encoded parameter.
            var requestId = q + "reportSuiteId=acme-web&requestId=" + Column(adobe, "DWRequestReport", q + "reportSuiteId=acme-web&dw" + description, "request_id")[0];
            Assert.Equal(new[] { "95", "143" }, Column(adobe, "DWGetReportData", requestId, "pageviews"));
            // The check answers with a URL whose raw download is a CSV of date, page views and
            // visits.
            var dataUrl = Column(adobe, "DWCheckRequest", requestId, "data_url")[0];
            Assert.Contains("2024-05-03,143,52", Run(adobe, "DWDownloadRaw", q + "dataUrl=" + dataUrl, eResponseFormat.Raw));

            // A wrong secret is reported like a wrong JIRA password: a row with authenticated
            // false and 401 in error_message.
            var refused = JArray.Parse(Run(adobe, "CanAuthenticate", q.Replace("secret-acme", "wrong")))[0];
            Assert.Equal("false", (string)refused["authenticated"]);
            Assert.Contains("(401) Unauthorized", (string)refused["error_message"]);
        }
    }
}
