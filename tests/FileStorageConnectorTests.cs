/*
 * Exercises the Amazon S3, Dropbox and Box connectors against services reached through the
 * program's proxy setting, comparing listed columns, raw file bodies and files written to disk.
 * The constructor sets that proxy before each test. Raw asks for the body unformatted and Rows
 * parses the default JSON response, while Load, Run and Column come from WebServiceConnectorTests.
 * S3 signs its requests with access and secret keys passed as parameters. Dropbox and Box first
 * turn a code into a token through the OAuth2 parameter of one of their tables, and every later
 * query starts with that token.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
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
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    /// <summary>
    /// File storage connectors (Amazon S3, Dropbox, Box) on their stand-ins in stubs/WebApis, reached
    /// through the program's proxy setting; their accounts and files are in stubs/WebApis/data.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class FileStorageConnectorTests
    {
        public FileStorageConnectorTests()
        {
            // Every connector's requests go through the proxy named by WEBAPIS_PROXY, set afresh
            // for each test instance.
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        private static string Raw(IAPIConnector conn, string table, string query) => Run(conn, table, query, eResponseFormat.Raw);

        private static JArray Rows(IAPIConnector conn, string table, string query) => JArray.Parse(Run(conn, table, query));

        [Fact]
        public void AmazonS3ListsAndReadsTheBucketsOfTheAccountWhoseKeysSignTheRequests()
        {
            var s3 = Load("AmazonConnector");
            // The secret is escaped because a '+' left raw would decode to a space when the query
            // is parsed.
            var q = "accessKey=AKIAGARVOTEST0000001&secretKeyEncrypted=" + Uri.EscapeDataString("s3cr3t/Garvo+TestKey0000000000000000001") + "&region=eu-west-1&";
            Assert.Equal(new[] { "true" }, Column(s3, "CanAuthenticate", q, "authenticated"));
            Assert.Equal(new[] { "garvo-reports", "garvo-logs" }, Column(s3, "ListBuckets", q, "name"));
            q += "bucketName=garvo-reports&";
            // prefix matches the start of the key, so 2016/s picks the two sales files.
            Assert.Equal(new[] { "2016/sales q1.csv", "2016/sales q2.csv" }, Column(s3, "ListObjects", q + "prefix=2016/s", "key"));
            Assert.Equal(new[] { "42", "33" }, Column(s3, "ListObjects", q + "prefix=2016/s", "size"));
            // Without dir, List shows the bucket's top level, where the folder 2016/ is one key;
            // dir=2016 lists what lies under it.
            Assert.Equal(new[] { "2016/", "readme.txt" }, Column(s3, "List", q, "key"));
            Assert.Equal(new[] { "2016/sales q1.csv", "2016/sales q2.csv" }, Column(s3, "List", q + "dir=2016", "key"));
            // maxLines=2 keeps only the first two lines, joined by the platform's newline.
            Assert.Equal("region,amount" + Environment.NewLine + "north,120", Raw(s3, "GetRawObjectAsText", q + "objectKey=2016/sales q1.csv&maxLines=2"));
            Assert.Equal("Quarterly sales reports.\n", Raw(s3, "GetRawObject", q + "objectKey=readme.txt"));
            var file = Path.Combine(Path.GetTempPath(), "s3-readme-" + Guid.NewGuid() + ".txt");
            // The path is escaped as a parameter value; the saved file must match the raw object.
            Assert.Equal(new[] { "OK" }, Column(s3, "SaveRawObjectToDisk", q + "objectKey=readme.txt&localSaveFile=" + Uri.EscapeDataString(file), "status"));
            Assert.Equal("Quarterly sales reports.\n", File.ReadAllText(file));
            File.Delete(file);

            // garvo-logs holds 1203 keys: two pages of at most 1000, the second after the marker day/1000.log.
            var logs = Column(s3, "ListObjects", q.Replace("eu-west-1", "us-east-1").Replace("garvo-reports", "garvo-logs"), "key");
            // logs[999] is the last key of the first page and the marker the second page starts
            // after; the last key shows that all 1203 arrived.
            Assert.Equal((1203, "day/1000.log", "day/1203.log"), (logs.Length, logs[999], logs.Last()));

            // Changes one letter of the secret in its escaped form, where '+' is %2B, so the
            // computed signature no longer matches.
            var wrongSecret = q.Replace("Garvo%2BTestKey", "Garvo%2BTestKez");
            Assert.StartsWith("SignatureDoesNotMatch: ", Assert.Throws<APIConnectorException>(() => Column(s3, "ListObjects", wrongSecret, "key")).Message);
        }

        [Fact]
        public void DropboxTablesComeFromTheStandInsFilesWithATokenFromTheConnectorsSignIn()
        {
            // Only a client id and secret are configured: this connector gets no redirect URL.
            var dropbox = Load("DropboxConnector", "<ExternalConfig><ClientID>client1</ClientID><ClientSecret>secret1</ClientSecret></ExternalConfig>");
            // The token parameter is the first parameter of AccountInfo's first parameter set, and
            // the code is exchanged through its OAuth2 implementation.
            var token = ((ParameterOAuth2Token)dropbox.GetTableSet().Find("AccountInfo").ParameterSets[0].Parameters[0]).OAuth2Implementation.ConvertCodeToToken("test");
            Assert.Equal("User: garvo.test@example.com", token.ExtraInfoForUI);
            var q = "access_token=" + token.access_token + "&";
            Assert.Equal(new[] { "true" }, Column(dropbox, "CanAuthenticate", q, "authenticated"));
            Assert.Equal(new[] { "Garvo Test" }, Column(dropbox, "AccountInfo", q, "name_display_name"));
            Assert.Contains("<email>garvo.test@example.com</email>", Raw(dropbox, "AccountInfoRawXML", q));
            Assert.Equal(new[] { "136" }, Column(dropbox, "Usage", q, "used"));
            // The path is asked in lower case and still finds the file whose display path is
            // /Homework/math/Prime_Numbers.txt.
            Assert.Equal(new[] { "14" }, Column(dropbox, "Metadata", q + "dropboxPath=/homework/math/prime_numbers.txt", "size"));
            // Nine entries, three a page in data/dropbox.json: the last two pages come by the cursor.
            Assert.Equal(new[] { "/Homework", "/Homework/history essay.txt", "/Homework/math", "/Homework/math/Fractions.csv", "/Homework/math/Prime_Numbers.txt",
                "/Notes.txt", "/Photos", "/Photos/bat cave.txt", "/Photos/batman car.txt" }, Column(dropbox, "List", q + "recursive=true", "path_display"));
            // Without recursive, only the direct children of /Homework are listed.
            Assert.Equal(new[] { "/Homework/history essay.txt", "/Homework/math" }, Column(dropbox, "List", q + "dir=/Homework", "path_display"));
            Assert.Equal(new[] { "14", "8", "4" }, Column(dropbox, "Revisions", q + "filePath=/Homework/math/Prime_Numbers.txt", "size"));
            Assert.Equal(new[] { "bat cave.txt" }, Column(dropbox, "Search", q + "searchQuery=bat c", "metadata_name"));
            Assert.Equal(new[] { "/Photos/batman car.txt" }, Column(dropbox, "Search", q + "searchQuery=car&searchMode=filename_and_content&searchFolderPath=/Photos", "metadata_path_display"));
            Assert.Equal("Buy milk.\nCall the bank.\n", Raw(dropbox, "GetRawFileAsText", q + "dropboxPath=/Notes.txt"));
            Assert.Equal("2 3 5 7 11 13\n", Raw(dropbox, "GetRawFileAsBinary", q + "dropboxPath=/Homework/math/Prime_Numbers.txt"));

            var local = Path.GetTempFileName();
            File.WriteAllText(local, "uploaded text");
            Assert.Equal(new[] { "/Homework/math/Upload.csv" }, Column(dropbox, "UploadFile", q + "uploadPath=/Homework/math/Upload.csv&localPath=" + local, "path_display"));
            // Downloading back into the same local file overwrites it; size 13 is the length of
            // "uploaded text".
            Assert.Equal(new[] { "13" }, Column(dropbox, "DownloadFile", q + "dropboxPath=/Homework/math/Upload.csv&localDownloadPath=" + local, "size"));
            Assert.Equal("uploaded text", File.ReadAllText(local));
            File.Delete(local);

            // With no dropboxPath the Metadata table would address the root folder, which it
            // rejects.
            Assert.Equal("Metadata for the root folder is unsupported.", Assert.Throws<APIConnectorException>(() => Column(dropbox, "Metadata", q, "size")).Message);
        }

        [Fact]
        public void BoxTablesComeFromTheStandInsFoldersWithTheRefreshTokenOfTheConnectorsSignIn()
        {
            var box = Load("BoxConnector", "<ExternalConfig><ClientID>client1</ClientID><ClientSecret>secret1</ClientSecret></ExternalConfig>");
            // As for Dropbox, the token parameter is the first one of FileInfo's first parameter
            // set.
            var token = ((ParameterOAuth2Token)box.GetTableSet().Find("FileInfo").ParameterSets[0].Parameters[0]).OAuth2Implementation.ConvertCodeToToken("test");
            Assert.Equal("User: garvo.test@example.com", token.ExtraInfoForUI);
            // The refresh token, not the access token, is passed as access_token, escaped to
            // survive query parsing.
            var q = "access_token=" + Uri.EscapeDataString(token.refresh_token) + "&";
            Assert.Equal(new[] { "true" }, Column(box, "CanAuthenticate", q, "authenticated"));
            // Box gives a new refresh token with each refresh: the engine keeps it, encrypted.
            Assert.NotEqual("", Column(box, "GetEncryptedRefreshToken", q, "encrypted_refresh_token").Single());
            // With no recurseDepth only the root's three items are listed.
            Assert.Equal(new[] { "Drafts", "Reports", "logo.png" }, Column(box, "ListFilesAndFolders", q, "name"));
            // recurseDepth=-1 walks every level and lists each depth before the next: root items,
            // then the children of Drafts and Reports, then the file inside 2016.
            Assert.Equal(new[] { "Drafts", "Reports", "logo.png", "plan.txt", "2016", "sales.csv", "q2 summary.txt" }, Column(box, "ListFilesAndFolders", q + "recurseDepth=-1", "name"));
            // Depth 2 stops before the contents of Reports/2016; root items have an empty path and
            // parent folder 0, deeper items their folder's name and id.
            Assert.Equal(new[] { "/Drafts@0", "/Reports@0", "/logo.png@0", "Drafts/plan.txt@33333", "Reports/2016@11111", "Reports/sales.csv@11111" },
                Rows(box, "ListFilesAndFolders", q + "recurseDepth=2").Select(i => i["path"] + "/" + i["name"] + "@" + i["parentFolderId"]));
            var reports = (JObject)Rows(box, "FolderInfo", q + "folderId=11111").Single();
            Assert.Equal(("Reports", "67"), ((string)reports["name"], (string)reports["size"]));
            Assert.Equal(new[] { "791293", "791294" }, Column(box, "Collaborations", q + "folderId=11111", "id"));
            var file = q + "fileId=5000948880&";
            Assert.Equal(new[] { "sales.csv" }, Column(box, "FileInfo", file, "name"));
            Assert.Equal(new[] { "26261748" }, Column(box, "FileVersions", file, "id"));
            Assert.Equal(new[] { "1:191969:North looks strong." }, Rows(box, "FileComments", file).Select(c => c["total_count"] + ":" + c["id"] + ":" + c["message"]));
            var task = (JObject)Rows(box, "FileTasks", file).Single();
            Assert.Equal(("1839355", "false"), ((string)task["id"], (string)task["is_completed"]));
            // Text and binary downloads of the same file must give identical bodies.
            Assert.Equal("region,amount\nnorth,120\nsouth,95\n", Raw(box, "GetRawFileAsText", file));
            Assert.Equal("region,amount\nnorth,120\nsouth,95\n", Raw(box, "GetRawFileAsBinary", file));
            var local = Path.GetTempFileName();
            Assert.Equal(new[] { "OK" }, Column(box, "DownloadFile", file + "localPath=" + local, "status"));
            // 33 bytes: "region,amount\n" is 14, "north,120\n" 10 and "south,95\n" 9.
            Assert.Equal(33, new FileInfo(local).Length);
            File.Delete(local);
            // The event stream ends on an empty chunk; the JSON body still parses strictly.
            var events = Run(box, "UserEvents", q);
            // System.Text.Json throws on content after the JSON value, so this parse fails if
            // anything trails the array.
            System.Text.Json.JsonDocument.Parse(events).Dispose();
            Assert.Equal(new[] { "ITEM_UPLOAD:sales.csv:2:All Files", "COMMENT_CREATE:sales.csv:2:All Files", "ITEM_TRASH:old budget.csv:1:All Files", "ITEM_UPLOAD:q2 summary.txt:3:All Files" },
                JArray.Parse(events).Select(e => e["event_type"] + ":" + e["source_name"] + ":" + e["source_path_collection_total_count"] + ":" + e["source_path_collection_name"]));
            // Every event row repeats the stream's chunk size and next position, so Distinct
            // leaves one value.
            Assert.Equal(new[] { "4/4" }, JArray.Parse(events).Select(e => e["chunk_size"] + "/" + e["next_stream_position"]).Distinct());
            // EEType is passed with a trailing comma and space, and only one upload after
            // EECreatedAfter remains.
            Assert.Equal(new[] { "q2 summary.txt" }, Column(box, "EnterpriseEvents", q + "EEType=item_upload, &EECreatedAfter=2016-05-01", "source_name"));
            // Search rows repeat the result set's paging fields, total_count, limit and offset,
            // beside each entry's name.
            Assert.Equal(new[] { "3/200/0:sales.csv", "3/200/0:q2 summary.txt", "3/200/0:plan.txt" },
                Rows(box, "Search", q + "query=sales").Select(e => e["total_count"] + "/" + e["limit"] + "/" + e["offset"] + ":" + e["entries_name"]));
            // fileExtensions=csv narrows the same search to sales.csv.
            Assert.Equal(new[] { "sales.csv" }, Column(box, "Search", q + "query=sales&fileExtensions=csv", "entries_name"));
            Assert.Equal(new[] { "3:garvo.test@example.com", "3:ann.other@example.com", "3:bo.third@example.com" }, Rows(box, "Users", q).Select(u => u["total_count"] + ":" + u["entries_login"]));
            Assert.Equal(new[] { "2:Sales", "2:Support" }, Rows(box, "Groups", q).Select(g => g["total_count"] + ":" + g["entries_name"]));
            Assert.Equal(new[] { "2:folder:Old plans:0", "2:file:old budget.csv:0" },
                Rows(box, "Trash", q).Select(t => t["total_count"] + ":" + t["entries_type"] + ":" + t["entries_name"] + ":" + t["entries_path_collection_id"]));
            Assert.Contains("<name>2016</name>", Raw(box, "CustomRequest", q + "customRequestUrl=folders/22222"));

            // An unknown file id surfaces as an exception carrying the HTTP 404 status text.
            Assert.Contains("(404) Not Found", Assert.Throws<APIConnectorException>(() => Column(box, "FileInfo", q + "fileId=5000948889", "name")).Message);
        }
    }
}
