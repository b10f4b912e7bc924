/*
 * Drives engine components directly and reads their results back: the file cache, the plain and
 * encrypted XML settings storers, the XML file logger, the web table writer in each response
 * format, and the data helper that turns JSON into XML and tables. xUnit builds a new instance for
 * each test, so every test gets its own temporary folder name in _dir, which Dispose removes. The
 * constructor sets the static Injected.GlobalSettingsMgr before any component is created.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using APIConnectorEngine.Dalnebex;
using APIConnectorEngine.Dalnebex.Connector_Services;
using APIConnectorEngine.Dalnebex.WebServer;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using Xunit;

namespace Backend.Tests
{
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no hyphens) keeps runs apart. The folder is not
        /// created here; the components that are given it write into it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));

        public EngineTests()
        {
            // The logger test depends on this level: its Info entry reaches the listener, but only
            // the Error entry reaches the log file.
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { LoggingLevel = "Warn" };
        }

        public void Dispose()
        {
            // Only the cache, settings and logger tests write into the folder, so tests that use
            // in-memory responses leave nothing to delete.
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public void FileCacheStoresExpiresAndClearsByPattern()
        {
            ICache cache = new FileBasedCache(_dir, null);
            // These keys contain / and :, which matter for the pattern clear at the end of the
            // test.
            cache.SaveToCache("user/a", "one");
            cache.SaveToCache("user:b", "two");
            cache.SaveToCache("other", "three");
            Assert.Equal("one", cache.GetFromCache("user/a"));
            Assert.Equal("two", cache.GetCachedItem("user:b").Data);
            Assert.Null(cache.GetFromCache("missing"));

            // A one-hour limit leaves the fresh item in place and returns false. After the 50 ms
            // sleep the 10 ms limit is exceeded, so the call returns true and removes the item;
            // the sleep must stay longer than that limit.
            Assert.False(cache.DeleteCacheItemIfOlderThan("other", TimeSpan.FromHours(1)));
            Thread.Sleep(50);
            Assert.True(cache.DeleteCacheItemIfOlderThan("other", TimeSpan.FromMilliseconds(10)));
            Assert.Null(cache.GetFromCache("other"));

            // user_* matches both user/a and user:b, so / and : are compared as _. "other" is
            // already gone, which makes the count 2.
            Assert.Equal(2, cache.ClearCache("user_*", null));
            Assert.Null(cache.GetFromCache("user/a"));
        }

        [Fact]
        public void SettingsStorersRoundTripPlainAndEncrypted()
        {
            var logger = new DummyLogger();
            ISettingsStorer plain = new XmlFileSettingsStorer(Path.Combine(_dir, "plain.xml"), logger);
            plain.SaveSetting("port", "5555");
            // Saving the same key again replaces the value instead of adding a second entry, so
            // GetAllKeys later lists one key.
            plain.SaveSetting("port", "6666");
            plain.SaveSetting("user", "me\nyou");
            Assert.Equal("6666", plain.GetSetting("port"));
            Assert.Equal("me\nyou", plain.GetSetting("user"));
            plain.DeleteSetting("port");
            // After the delete, the default passed as the second argument comes back.
            Assert.Equal("none", plain.GetSetting("port", "none"));
            Assert.Equal(new[] { "user" }, plain.GetAllKeys().ToArray());
            // A value the serializer refuses leaves the stored settings as they were.
            Assert.ThrowsAny<InvalidOperationException>(() => plain.SaveSetting("user", new Uri("http://garvo.test")));
            Assert.Equal("me\nyou", plain.GetSetting("user"));

            var file = Path.Combine(_dir, "enc.xml");
            var encrypted = EncryptedXmlFileSettingsStorer.CreateForTest(file, logger);
            encrypted.SaveEncryptedSetting("secret", "s3cr3t");
            Assert.Equal("s3cr3t", encrypted.GetEncryptedSetting("secret"));
            // Plain GetSetting returns the stored form of an encrypted value, and that form is
            // never the secret itself, not even in the file text.
            Assert.NotEqual("s3cr3t", encrypted.GetSetting("secret"));
            Assert.DoesNotContain("s3cr3t", File.ReadAllText(file));
            // A missing encrypted key gives null without a default and the default when one is
            // given.
            Assert.Null(encrypted.GetEncryptedSetting("missing"));
            Assert.Equal("none", encrypted.GetEncryptedSetting("missing", "none"));
        }

        [Fact]
        public void XmlFileLoggerWritesEntriesAtOrAboveTheLevel()
        {
            var logger = new XmlFileLogger(_dir);
            string heard = null;
            // The listener receives messages even below the level. Only the end of the text is
            // compared because the listener gets more than the message.
            logger.SetListener((level, msg) => heard = msg);
            logger.Info(this, "below the level");
            Assert.EndsWith("below the level", heard);
            // The AdditionalInfo pair is expected back as the entry's Info element.
            logger.Error(this, new InvalidOperationException("boom"), "failed", new APIConnectorInterfaces.AdditionalInfo { { "table", "T1" } });

            var log = logger.GetIDs().Single();
            // Log contents are entries without a root. The helper wraps them in one and requires a
            // single element, which proves the Info call wrote nothing.
            var entry = XElement(logger.GetContents(log.ID));
            Assert.Equal("ERROR", entry.Attribute("Level").Value);
            Assert.Equal("failed", entry.Element("Message").Value);
            Assert.Equal("boom", entry.Element("ExceptionMessage").Value);
            Assert.Equal("T1", entry.Element("Info").Value);
        }

        private static System.Xml.Linq.XElement XElement(string text)
        {
            return Assert.Single(System.Xml.Linq.XElement.Parse("<log>" + text + "</log>").Elements());
        }

        /// <summary>
        /// Expected fragments use \r\n and are rewritten to the platform newline before comparing.
        /// CSV quotes "a, b" because of the comma, TSV keeps it bare, and JSON escapes the newline
        /// in the second note.
        /// </summary>
        [Theory]
        [InlineData(eResponseFormat.Csv, "text/csv", "name,note\r\nAda,\"a, b\"\r\nBo,x y\r\n")]
        [InlineData(eResponseFormat.TsvText, "text/tab-separated-values", "name\tnote\r\nAda\ta, b\r\nBo\tx y\r\n")]
        [InlineData(eResponseFormat.Xml, "application/xml", "<rows>\r\n<row><name>Ada</name><note>a, b</note>\r\n</row>")]
        [InlineData(eResponseFormat.Json, "application/json", "\"name\": \"Bo\",\r\n    \"note\": \"x\\ny\"")]
        [InlineData(eResponseFormat.Html, "text/html", "<td><strong>note</strong></td></tr>")]
        [InlineData(eResponseFormat.Qvx, "text/xml+qvx", "<FieldName>note</FieldName>")]
        public void WebTableWriterWritesEachFormat(eResponseFormat format, string contentType, string expected)
        {
            var resp = new MemoryRequestAndResponse();
            var writer = new WebTableWriter("Conn", "People", resp, format, new DummyLogger(), null);
            var dt = new DataTable();
            dt.Columns.Add("name");
            dt.Columns.Add("note");
            dt.Rows.Add("Ada", "a, b");
            dt.Rows.Add("Bo", "x\ny");
            // Start, WriteTable and Finish are called in this order. IsOnlyOneTable marks this as
            // the only table in the response.
            writer.Start();
            writer.WriteTable(dt, new AdditionalWriteTableInfo { IsOnlyOneTable = true });
            writer.Finish();

            Assert.Equal(contentType, resp.ContentType);
            Assert.Contains(expected.Replace("\r\n", Environment.NewLine), resp.Text);
            if (format == eResponseFormat.Qvx)
            {
                // For Qvx, the binary part that follows the XML header is checked. From the first
                // byte 30 come the first cell's letters and a 0, and the last byte of the whole
                // response is 28.
                Assert.Equal(new byte[] { 30, (byte)'A', (byte)'d', (byte)'a', 0 }, resp.Bytes.SkipWhile(b => b != 30).Take(5).ToArray());
                Assert.Equal(28, resp.Bytes.Last());
            }
        }

        [Theory]
        [InlineData(eResponseFormat.Xml)]
        [InlineData(eResponseFormat.OData)]
        public void WebTableWriterEscapesMarkupAndKeepsTheEnsuredAndFilteredColumns(eResponseFormat format)
        {
            var resp = new MemoryRequestAndResponse();
            // With ensured column extra and filtered columns name and extra, the output has name
            // and extra: note is dropped, and extra is added although the table lacks it.
            var writer = new WebTableWriter("Conn", "People", resp, format, new DummyLogger(), null, new[] { "extra" }, new[] { "name", "extra" });
            var dt = new DataTable();
            dt.Columns.Add("name");
            dt.Columns.Add("note");
            dt.Rows.Add("<b>Ada</b> & Bo", "x");
            writer.Start();
            writer.WriteTable(dt, null);
            writer.Finish();

            // Cells are the children of row (Xml) or properties (OData). LocalName is used so that
            // namespaces are ignored.
            var cells = System.Xml.Linq.XDocument.Parse(resp.Text).Descendants().Where(e => e.Parent?.Name.LocalName is "row" or "properties").ToList();
            Assert.Equal(new[] { "name", "extra" }, cells.Select(e => e.Name.LocalName));
            // Reading the cell back gives the original markup as text, which shows the writer
            // escaped <, > and & instead of emitting elements.
            Assert.Equal("<b>Ada</b> & Bo", cells[0].Value);
        }

        [Fact]
        public void WebTableWriterRefusesATableWithoutColumns()
        {
            var writer = new WebTableWriter("Conn", "People", new MemoryRequestAndResponse(), eResponseFormat.Csv, new DummyLogger(), null);
            // WriteTable is called without Start here, and a table with no columns is refused with
            // DalnebexException.
            Assert.Throws<APIConnectorInterfaces.Exceptions.DalnebexException>(() => writer.WriteTable(new DataTable(), null));
        }

        [Fact]
        public void DataHelperTurnsJsonIntoXmlAndSelectorsIntoATable()
        {
            IDataHelper helper = new DataHelper();
            var json = "{\"data\":{\"items\":[{\"id\":1,\"user\":{\"name\":\"Ada\"}},{\"id\":2,\"user\":{\"name\":\"Bo\"}}]}}";
            XmlDocument xml = helper.ConvertJsonToXml(json, null);
            // The JSON lands under a DATA root, and each array element becomes its own items
            // element, so the path finds 2.
            Assert.Equal(2, xml.SelectNodes("/DATA/data/items").Count);

            // A one-argument SelectorXPath uses its name as the path. A path that finds nothing
            // yields DefaultValue, and SelectorFunction computes its value from the node.
            var dt = helper.ConvertToDataTable(xml.SelectNodes("//items"), new Selector[]
            {
                new SelectorXPath("id"),
                new SelectorXPath("user_name", "user/name"),
                new SelectorXPath("missing", "nothing") { DefaultValue = "n/a" },
                new SelectorFunction("name_length") { GetValue = (node, ns) => node.SelectSingleNode("user/name").InnerText.Length },
            }, null);
            // XPath selectors give strings ("1"), while the function's int stays an int: the first
            // name has length 3.
            Assert.Equal(new object[] { "1", "Ada", "n/a", 3 }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "2", "Bo", "n/a", 2 }, dt.Rows[1].ItemArray);

            // The one-step conversion flattens the nested user name into a column named user_name.
            var flat = helper.ConvertJsonToDataTable(json, "//items", null);
            Assert.Equal("Bo", flat.Rows[1]["user_name"]);
        }
    }
}
