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
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Blue Yonder, Adobe Analytics, JIRA and SurveyMonkey, answered by their stand-ins in stubs/WebApis.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class BusinessServicesTests
    {
        private static readonly string Connectors = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "out", "Connectors"));

        public BusinessServicesTests()
        {
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        private static IAPIConnector Load(string id, string externalConfig = "<ExternalConfig />")
        {
            var cfg = ConnectorCfg.DummyServicesStandalone;
            cfg.ExternalConfig = new XmlDocument { InnerXml = externalConfig }.DocumentElement;
            return DalnebexApp.CreateNewAPIConnectorWrapper(id, Connectors, cfg).Connector;
        }

        private static string Run(IAPIConnector conn, string table, string query, eResponseFormat format = eResponseFormat.Json)
        {
            var resp = new MemoryRequestAndResponse();
            var writer = new WebTableWriter(conn.ConnectorId, table, resp, format, new DummyLogger(), null);
            writer.Start();
            conn.OnRequestTable(new RequestPackage(table, eEnvironment.DesignTime, false, Web.ParseQueryString(query, false), writer, null,
                new AdditionalRequestInfo(null, eRequestType.Sync, "127.0.0.1", true, format)));
            writer.Finish();
            return resp.Text;
        }

        private static string[] Column(IAPIConnector conn, string table, string query, string column)
        {
            return JArray.Parse(Run(conn, table, query)).Select(row => (string)row[column]).ToArray();
        }

        [Fact]
        public void BlueYonderPredictsDemandForTheTenantsProductsAndDays()
        {
            var by = Load("BlueYonderConnector");
            const string q = "BaseURL=https://secure.blue-yonder.com/forward/demand/c03/retrieval&Version=1.14.7&UserName=planner&Password=pw-acme&TenantID=acme&";
            Assert.Equal(new[] { "14.0", "16.25", "7.75", "8.5" }, Column(by, "DemandPredictions", q + "ProductID=P100", "Expectation"));
            Assert.Equal(new[] { "L1" }, Column(by, "DemandPredictions", q + "ProductID=P100&PredictionDay=2024-05-09", "LocationID"));
            Assert.Equal(new[] { "P100", "P200" }, Column(by, "DemandPredictions", q + "LocationID=L1&PredictionDay=2024-05-11", "ProductID"));

            var refused = Assert.Throws<APIConnectorException>(() => Run(by, "DemandPredictions", q.Replace("https:", "ftp:")));
            Assert.Equal("'ftp://secure.blue-yonder.com/forward/demand/c03/retrieval' is not an http or https URL.", refused.Message);
        }
    }
}
