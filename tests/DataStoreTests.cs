/*
 * Drives the MongoDB and MSCRM connectors against servers on the local machine and checks the rows
 * they return, using the Load, Run and Column helpers imported from WebServiceConnectorTests. A
 * static constructor first hooks assembly resolution so that each connector's own libraries load
 * from its DLLs folder. The MongoDB test loads its connector with an external config that allows
 * local host access and builds every query on a shared server-and-port prefix. The MSCRM test
 * signs in with a connection string whose password varies from call to call.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Tables_and_Data;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    /// <summary>
    /// Connectors to data stores: MongoDB on the stand-in server of stubs/MongoServer, which
    /// run-tests.sh starts on 127.0.0.1 (MONGOSERVER names its port).
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class DataStoreTests
    {
        /// <summary>
        /// Without this setting the MongoDB connector refuses the local server, as the last
        /// assertion of the MongoDB test shows.
        /// </summary>
        private const string AllowLocalHost = "<ExternalConfig><AllowLocalHostAccess>true</AllowLocalHostAccess></ExternalConfig>";
        /// <summary>
        /// As the program does once it has listed its connectors: a connector's own libraries are
        /// found in its DLLs folder.
        /// </summary>
        static DataStoreTests()
        {
            var connectors = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "out", "Connectors"));
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                // The simple name is the part of the full assembly name before its first comma;
                // the first connector folder holding a matching DLL wins, and null leaves the load
                // to fail as usual.
                var file = Directory.GetDirectories(connectors).Select(d => Path.Combine(d, "DLLs", e.Name.Split(',')[0] + ".dll")).FirstOrDefault(File.Exists);
                return file == null ? null : Assembly.LoadFile(file);
            };
        }

        /// <summary>
        /// MONGOSERVER is read as host:port and only the text after the colon is used; the trailing
        /// &amp; lets tests append more parameters.
        /// </summary>
        private static readonly string Mongo = "server=127.0.0.1&port=" + (Environment.GetEnvironmentVariable("MONGOSERVER") ?? "127.0.0.1:27821").Split(':')[1] + "&";

        [Fact]
        public void MongoDBTablesComeFromTheServersCollections()
        {
            var mongo = Load("MongoDBConnector", AllowLocalHost);
            Assert.Equal(new[] { "orders", "customers" }, Column(mongo, "Collections", Mongo + "database=shop", "Name"));
            var shop = Mongo + "database=shop&collection=orders&";
            // Only orders with a total above 100 match; the JSON filter is escaped so its braces,
            // quotes and $ survive the query string.
            Assert.Equal(new[] { "A-100", "A-102" }, Column(mongo, "Collection", shop + "jsonQuery=" + Uri.EscapeDataString("{\"total\": {$gt: 100}}"), "orderNo"));
            // Each order's items array becomes rows of its own, and subDocumentKeyPath adds a
            // linking_id column carrying the parent's orderNo, so the last item row names its
            // order.
            var items = JArray.Parse(Run(mongo, "Collection", shop + "subDocumentKeyPath=orderNo&subDocumentPath=items"));
            Assert.Equal(new[] { "tulip", "rake", "spade", "tulip", "compost", "gloves" }, items.Select(i => (string)i["sku"]));
            Assert.Equal("A-102", (string)items[5]["linking_id"]);
            Assert.Contains("<orderNo>A-101</orderNo>", Run(mongo, "DocumentAsXML", shop + "_id=5416f68f63141569f692b8b6", eResponseFormat.Raw));

            // 130 readings: past the server's first batch of 101, in tables of 50 rows.
            var readings = Column(mongo, "Collection", Mongo + "database=plant&collection=readings&maxRows=120&tableBufferSize=50", "value");
            // maxRows caps the 130 documents at 120, which arrive as tables of 50, 50 and 20.
            Assert.Equal(120, readings.Length);
            Assert.Equal(new[] { "37", "40" }, new[] { readings[0], readings[119] });

            Assert.Equal("server", Assert.Throws<APIConnectorInvalidParameterException>(() => Run(Load("MongoDBConnector"), "Collections", Mongo + "database=shop")).ParameterKey);
        }

        [Fact]
        public void MSCRMTablesComeFromTheOrganisationsRecordsPageByPage()
        {
            var crm = Load("MSCRMConnector");
            // The password is spliced into a connection string, which is escaped whole as one
            // parameter value.
            Func<string, string> signIn = password => "connectionString=" + Uri.EscapeDataString("AuthType=Office365;Url=https://garvo.crm.test;UserName=ann@garvo.test;Password=" + password) + "&";
            var auth = JArray.Parse(Run(crm, "CanAuthenticate", signIn("tulip-42")))[0];
            Assert.Equal(("OK", "5e3b2a10-7c4d-4e8f-b1a2-93c4d5e6f701", "9.0.2.60"), ((string)auth["Status"], (string)auth["UserID"], (string)auth["Version"]));
            // A wrong password comes back as a row with an Error column rather than an exception.
            Assert.Contains("password is incorrect", Column(crm, "CanAuthenticate", signIn("rose"), "Error")[0]);

            const string fetch = "<fetch><entity name='account'><attribute name='name'/><attribute name='revenue'/><attribute name='statuscode'/><attribute name='primarycontactid'/>"
                + "<order attribute='revenue' descending='true'/><filter><condition attribute='revenue' operator='gt' value='10000'/></filter></entity></fetch>";
            // pageSize=2 makes the connector fetch a second page for the third matching account.
            var rows = JArray.Parse(Run(crm, "FetchXML", signIn("tulip-42") + "pageSize=2&fetchXML=" + Uri.EscapeDataString(fetch)));
            Assert.Equal(new[] { "Acre Farms", "Garvo Gardens", "Leeds Seeds" }, rows.Select(r => (string)r["name"]));
            // Lookup attributes gain a _Name column and option sets a _Formatted one beside their
            // raw value.
            Assert.Equal(("310000", "Ann Lee", "Inactive"), ((string)rows[0]["revenue"], (string)rows[1]["primarycontactid_Name"], (string)rows[2]["statuscode_Formatted"]));
            var file = Path.GetTempFileName();
            // The filter becomes revenue below 10000, so the file query returns the account the
            // FetchXML table left out.
            File.WriteAllText(file, fetch.Replace("gt", "lt"));
            Assert.Equal(new[] { "Kim Tools" }, Column(crm, "FetchXMLFromFile", signIn("tulip-42") + "fetchXMLFile=" + file, "name"));
            File.Delete(file);

            // <all-attributes/> keeps every attribute of the records of stubs/XrmTooling/organization.xml.
            Func<string, string> all = entity => signIn("tulip-42") + "fetchXML=" + Uri.EscapeDataString($"<fetch><entity name='{entity}'><all-attributes/></entity></fetch>");
            Assert.Equal(new[] { "Ann Lee", "Bo Kim" }, Column(crm, "FetchXML", all("contact"), "fullname"));
            var acre = JArray.Parse(Run(crm, "FetchXML", all("account"))).Single(a => (string)a["accountid"] == "a1000000-0000-4000-8000-000000000004");
            Assert.Equal(("Acre Farms", "85", "310000", "05/30/2014 10:00:00"), ((string)acre["name"], (string)acre["numberofemployees"], (string)acre["revenue"], (string)acre["createdon"]));

            // The ';' in the password ends it inside the connection string, so Timeout=5 arrives
            // as a key of its own and is refused.
            Assert.Equal("The connection string cannot contain 'Timeout'", Assert.Throws<APIConnectorInvalidParameterException>(() => Run(crm, "CanAuthenticate", signIn("tulip-42;Timeout=5"))).Message);
        }
    }
}
