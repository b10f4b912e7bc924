/*
 * Tests the Microsoft connectors and the OData connector end to end by loading each one from the
 * built connectors folder and reading its tables through the shared Run and Column helpers. The
 * Microsoft tests first get a refresh token through SignIn, which drives the connector's own
 * OAuth2 code exchange, and then prefix that token to the queries they send. Each test compares
 * rows or single columns against known values and ends with one failing case, such as a rejected
 * token, a 404 or an unsupported table. The constructor resets the static global settings to use
 * the proxy, so this class belongs to the collection that runs without parallelism.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using APIConnectorEngine.Dalnebex;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    /// <summary>
    /// The Microsoft connectors (OneDrive, OneDrive v2, Outlook 365, Office 365 SharePoint) and the
    /// OData connector. The Microsoft ones sign in with the client of
    /// stubs/WebApis/data/microsoft-login.json; their services are the stand-ins of stubs/WebApis.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class MicrosoftTests
    {
        /// <summary>
        /// External configuration XML with the client id and secret; SignIn parses it and hands its
        /// root element to each Microsoft connector as ExternalConfig before the wrapper is
        /// created.
        /// </summary>
        private const string Client = "<ExternalConfig><ClientID>garvo-ms-client</ClientID><ClientSecret>garvo-ms-secret</ClientSecret></ExternalConfig>";

        public MicrosoftTests()
        {
            // Injected.GlobalSettingsMgr is static and shared by every test class, so each
            // constructor sets it again; the proxy address comes from WEBAPIS_PROXY when that is
            // set, otherwise from the fixed default.
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        /// <summary>
        /// The connector and the query part carrying the refresh token its own sign-in gave for a code;
        /// a site is asked for once before the sign-in.
        /// </summary>
        private static (IAPIConnector conn, string q) SignIn(string id, string user, string site = "")
        {
            var cfg = ConnectorCfg.DummyServicesStandalone;
            cfg.ExternalConfig = new XmlDocument { InnerXml = Client }.DocumentElement;
            // Only the connector of the new wrapper is kept; Connectors is the built connectors
            // folder defined in WebServiceConnectorTests.
            var conn = DalnebexApp.CreateNewAPIConnectorWrapper(id, Connectors, cfg).Connector;
            // With a site, CanAuthenticate is first asked without a token and must say false, so
            // the true result further down can only come from the token.
            if (site != "")
                Assert.Equal(new[] { "false" }, Column(conn, "CanAuthenticate", site, "authenticated"));
            // Single finds the one OAuth2 token parameter across all parameter sets of
            // CanAuthenticate and throws if there are none or several; the code to exchange is
            // built from the connector id, e.g. code-OneDriveConnector.
            var token = conn.GetTableSet().Find("CanAuthenticate").ParameterSets.SelectMany(ps => ps.Parameters).OfType<ParameterOAuth2Token>().Single()
                .OAuth2Implementation.ConvertCodeToToken("code-" + id);
            // The exchange also returns the signed-in user for the UI, and each test passes the
            // name it expects.
            Assert.Equal("User: " + user, token.ExtraInfoForUI);
            // The refresh token, not the access token, is escaped and sent under the access_token
            // key after the optional site part; the trailing & lets callers append more
            // parameters, e.g. "baseUrl=...&access_token=abc&folderId=01DOCS".
            var q = site + "access_token=" + Uri.EscapeDataString(token.refresh_token) + "&";
            // The same query with the token must now authenticate; it is returned with the
            // connector for the test's own requests.
            Assert.Equal(new[] { "true" }, Column(conn, "CanAuthenticate", q, "authenticated"));
            return (conn, q);
        }

        [Fact]
        public void OneDriveListsDrivesFolderItemsAndFileContents()
        {
            var (od, q) = SignIn("OneDriveConnector", "Ann Garvo");
            Assert.Equal(new[] { "b!Ann1", "b!Team2" }, Column(od, "Drives", q, "id"));
            Assert.Equal(new[] { "107", "33" }, Column(od, "Drives", q, "quota_used"));
            // Items without folderId or driveId returns three entries; joining type and name per
            // row tells folders from files, e.g. folder:Documents. Each of the next two queries
            // narrows it to a folder or another drive.
            Assert.Equal(new[] { "folder:Documents", "file:sales.csv", "file:notes.txt" }, JArray.Parse(Run(od, "Items", q)).Select(i => i["type"] + ":" + i["name"]));
            Assert.Equal(new[] { "plan.txt" }, Column(od, "Items", q + "folderId=01DOCS", "name"));
            Assert.Equal(new[] { "prices.csv" }, Column(od, "Items", q + "driveId=b!Team2", "name"));
            // Raw format returns the file's text as written, not wrapped in JSON rows.
            Assert.Equal("Order more bread before the sale.", Run(od, "GetRawFileAsText", q + "fileId=01NOTES", eResponseFormat.Raw));
            // DownloadFile writes to a local path taken from the query, so the temp path is
            // escaped, read back after the request and then deleted.
            var path = Path.GetTempFileName();
            Assert.Equal(new[] { "OK" }, Column(od, "DownloadFile", q + "fileId=01SALES&localPath=" + Uri.EscapeDataString(path), "status"));
            Assert.Equal("region,amount\nNorth,120\nSouth,80\n", File.ReadAllText(path));
            File.Delete(path);

            // A refresh token that SignIn never produced must not authenticate; this query carries
            // no valid token at all.
            Assert.Equal(new[] { "false" }, Column(od, "CanAuthenticate", "access_token=M.R3.forged&", "authenticated"));
        }

        [Fact]
        public void OneDriveV2ReadsDrivesItemsSearchRecentAndSharedFilesFromGraph()
        {
            var (od, q) = SignIn("OneDriveConnectorV2", "ann@garvo.onmicrosoft.com");
            Assert.Equal(new[] { "OneDrive", "Team Documents" }, Column(od, "Drives", q, "name"));
            // maxResults=2 keeps only the first two items.
            Assert.Equal(new[] { "Documents", "sales.csv" }, Column(od, "Items", q + "maxResults=2", "name"));
            // Nested fields appear as flattened column names joined by underscores, as in
            // parentReference_path or remoteItem_parentReference_driveId.
            Assert.Equal(new[] { "/drive/root:/Documents" }, Column(od, "Items", q + "folderId=01DOCS", "parentReference_path"));
            Assert.Equal(new[] { "notes.txt", "plan.txt" }, Column(od, "SearchFiles", q + "searchItem=bread", "name"));
            Assert.Equal(new[] { "sales.csv", "notes.txt" }, Column(od, "RecentFiles", q, "name"));
            Assert.Equal(new[] { "b!Team2" }, Column(od, "SharedFiles", q, "remoteItem_parentReference_driveId"));
            Assert.Equal("Spring sale plan: bread, rolls and cakes.", Run(od, "GetRawFileAsText", q + "fileId=01PLAN", eResponseFormat.Raw));

            // A file id with no match comes back as APIConnectorException whose message carries
            // the HTTP status (404).
            Assert.Contains("(404)", Assert.Throws<APIConnectorException>(() => Run(od, "GetRawFileAsText", q + "fileId=nothing", eResponseFormat.Raw)).Message);
        }

        [Fact]
        public void Outlook365ReadsProfileMailFoldersMessagesAttachmentsEventsContactsAndUsers()
        {
            var (ol, q) = SignIn("Outlook365Connector", "ann@garvo.onmicrosoft.com");
            Assert.Equal(new[] { "Buyer" }, Column(ol, "MyProfile", q, "jobTitle"));
            Assert.Equal(new[] { "Inbox", "Sent Items", "Drafts" }, Column(ol, "MailFolders", q, "displayName"));
            // folderID lists the child folders of the named folder instead of the top-level ones.
            Assert.Equal(new[] { "Orders" }, Column(ol, "MailFolders", q + "folderID=Inbox", "displayName"));
            Assert.Equal(new[] { "Re: Bread order for Friday", "Bread order for Friday", "Invoice 1042" }, Column(ol, "Mail", q + "maxResults=3", "subject"));
            // folderID and query together restrict messages to one folder and a search term; from
            // is read as a single address string.
            Assert.Equal(new[] { "bob@bakers.example" }, Column(ol, "Mail", q + "folderID=Inbox&query=loaves", "from"));
            Assert.Equal(new[] { "invoice-1042.pdf", "logo.png" }, Column(ol, "Attachments", q + "messageID=AAMsg2", "name"));
            // Calendar is parsed whole rather than through Column so subject and recurrence can be
            // read from the same rows.
            var events = JArray.Parse(Run(ol, "Calendar", q));
            Assert.Equal(new[] { "Supplier call", "Spring sale planning", "Team lunch" }, events.Select(e => (string)e["subject"]));
            // The supplier call is a weekly series; the others are single events.
            Assert.StartsWith("<pattern><type>weekly</type><interval>1</interval>", (string)events[0]["recurrence"]);
            // Single events give an empty recurrence string rather than a missing field, which
            // would cast to null and fail this check.
            Assert.Equal(new[] { "", "" }, events.Skip(1).Select(e => (string)e["recurrence"]));
            Assert.Equal(new[] { "Bob Baker", "Flo Miller" }, Column(ol, "Contacts", q, "displayName"));
            Assert.Equal(new[] { "cy@garvo.onmicrosoft.com", "dee@garvo.onmicrosoft.com" }, Column(ol, "Users", q, "mail"));

            // A table name the connector does not offer makes Run throw
            // APIConnectorUnsupportedTableException.
            Assert.Throws<APIConnectorUnsupportedTableException>(() => Run(ol, "OtherData", q));
        }

        [Fact]
        public void Office365ReadsSitesListsItemsFoldersAndFilesOverODataWithATokenForTheSite()
        {
            // The site part is given to SignIn so the token is obtained for this site; every later
            // query carries both baseUrl and the token.
            var (sp, q) = SignIn("Office365Connector", "ann@garvo.onmicrosoft.com", "baseUrl=https://garvo.sharepoint.com&");
            Assert.Equal(new[] { "Sales" }, Column(sp, "SubSites", q, "Title"));
            Assert.Equal(new[] { "Orders", "Tasks" }, Column(sp, "Lists", q, "Title"));
            Assert.Equal(new[] { "Leads" }, Column(sp, "Lists", q + "subSite=sales", "Title"));
            // The items feed path of the first list, reused below as a dataFeed value.
            var orders = "Web/Lists(guid'4a1b2c3d-0000-4000-8000-000000000001')/Items";
            // Items_Feed holds each list's relative link to its items, one per list in the same
            // order as Title.
            Assert.Equal(new[] { orders, "Web/Lists(guid'4a1b2c3d-0000-4000-8000-000000000002')/Items" }, Column(sp, "Lists", q, "Items_Feed"));
            // ListItemsFromID takes the bare GUID, without the guid'' wrapper used in the feed
            // path.
            Assert.Equal(new[] { "40", "120", "20" }, Column(sp, "ListItemsFromID", q + "listId=4a1b2c3d-0000-4000-8000-000000000001", "Quantity"));
            // Pages of two: the feed's next link is followed until maxResults.
            Assert.Equal(new[] { "Bread", "Rolls", "Flour" }, Column(sp, "GetDataFeed", q + "dataFeed=" + Uri.EscapeDataString(orders + "?$top=2"), "Title"));
            // With $top=1 each page holds one row, and maxResults=2 stops after two rows even
            // though a third is left.
            Assert.Equal(new[] { "Bread", "Rolls" }, Column(sp, "GetDataFeed", q + "maxResults=2&dataFeed=" + Uri.EscapeDataString(orders + "?$top=1"), "Title"));
            Assert.Equal(new[] { "Shared Documents", "SitePages" }, Column(sp, "ListFolders", q, "Name"));
            // folder is URL-encoded in the query; ServerRelativeUrl shows the subfolder beneath
            // it.
            Assert.Equal(new[] { "/Shared Documents/Reports" }, Column(sp, "ListFolders", q + "folder=Shared%20Documents", "ServerRelativeUrl"));
            Assert.Equal(new[] { "9aee9951-ea6b-4c37-8b8d-4e2d3fb1745e", "9aee9951-ea6b-4c37-8b8d-4e2d3fb1745f" }, Column(sp, "ListFiles", q + "folder=Shared%20Documents", "UniqueId"));
            Assert.Equal("Welcome to the Garvo team site.", Run(sp, "GetFile", q + "fileId=9aee9951-ea6b-4c37-8b8d-4e2d3fb1745f", eResponseFormat.Raw));

            // A token that the sign-in did not issue yields a row whose error_message carries the
            // service's AADSTS70000 code, rather than an exception.
            Assert.Contains("AADSTS70000", Column(sp, "CanAuthenticate", "baseUrl=https://garvo.sharepoint.com&access_token=M.R3.forged", "error_message")[0]);
        }

        [Fact]
        public void ODataListsResourcesAndReadsAnEntitySetOverPagesWithQueryOptions()
        {
            // OData needs no sign-in: it is loaded with empty external config and its credentials
            // travel in the query.
            var od = Load("ODataConnector");
            const string q = "oDataServiceRoot=http://odata.garvo.test/svc&authType=Basic&username=ann&passwordEncrypted=pa55&";
            Assert.Equal(new[] { "true" }, Column(od, "CanAuthenticate", q, "authenticated"));
            Assert.Equal(new[] { "Products", "Categories" }, Column(od, "ListResources", q, "Resource"));
            // Pages of two (the service's page size), filtered, ordered and cut as the options ask.
            var options = "oDataQueryOptions=" + Uri.EscapeDataString("$filter=Price gt 1|$orderby=Price desc|$select=Name,Price") + "&";
            // Four products pass the filter and arrive over two pages, ordered by descending
            // price.
            Assert.Equal(new[] { "Cake", "Cheese", "Bread", "Rolls" }, Column(od, "GetData", q + options + "oDataResourcePath=Products", "Name"));
            // maxResults=3 stops partway through the second page.
            Assert.Equal(new[] { "Cake", "Cheese", "Bread" }, Column(od, "GetData", q + options + "oDataResourcePath=Products&maxResults=3", "Name"));
            // Navigation properties become _Feed columns holding relative paths; the path for the
            // filtered category is read as a resource on the next line.
            Assert.Equal(new[] { "Categories(2)/Products" }, Column(od, "GetData", q + "oDataResourcePath=Categories&oDataQueryOptions=$filter=Name eq 'Dairy'", "Products_Feed"));
            Assert.Equal(new[] { "Milk", "Cheese" }, Column(od, "GetData", q + "oDataResourcePath=Categories(2)/Products", "Name"));
            // RawAsXml fetches an absolute URL as given; the $metadata document contains the
            // EntityType definitions.
            Assert.Contains("<EntityType Name=\"Product\">", Run(od, "RawAsXml", q + "rawUrl=http://odata.garvo.test/svc/$metadata", eResponseFormat.Raw));
            // Although a JSON content type is asked for, the test expects GetDataAsXml's output to
            // contain XML elements.
            Assert.Contains("<Name>Bakery</Name>", Run(od, "GetDataAsXml", q + "oDataResourcePath=Products(1)/Category&acceptContentType=application/json", eResponseFormat.Raw));

            // A wrong password is reported as a row whose error_message includes the 401 status,
            // not as an exception.
            Assert.Contains("(401)", Column(od, "CanAuthenticate", q.Replace("pa55", "wrong"), "error_message")[0]);
        }
    }
}
