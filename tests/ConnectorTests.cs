/*
 * Runs each connector from the built connectors folder the way a web request would, capturing the
 * response in memory and comparing its text. Load builds a connector wrapper with standalone dummy
 * services. Run opens a web table writer, hands the connector a request package parsed from a
 * query string, then closes the writer and returns the text with Windows line ends folded to \n.
 * Each test instance owns a fresh temp folder, which queries name as DIR and Dispose removes. The
 * instance is also the progress sink, and it never reports cancellation.
 */
using System;
using System.IO;
using APIConnectorEngine.Dalnebex;
using APIConnectorEngine.Dalnebex.WebServer;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The connectors of out/Connectors, loaded as DalnebexApp does and asked for a table the way
    /// DalnebexWebServer does after its licence check.
    /// </summary>
    public class ConnectorTests : IDisposable, IProgress
    {
        /// <summary>
        /// Two folders above the test binaries' base directory, then out/Connectors.
        /// </summary>
        private static readonly string Connectors = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "out", "Connectors"));
        /// <summary>
        /// A unique folder per instance; xUnit builds a new instance for each test, so tests never
        /// share files.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "connector-tests-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_dir, true);
        void IProgress.Set(int max, int current, string msg) { }
        void IProgress.Finish() { }
        bool IProgress.Cancelled => false;

        /// <summary>
        /// Start comes before the request and Finish after it, so the whole response is written
        /// before its text is read; from becomes the caller's host address, which RequestInfo
        /// echoes and ReplaceTokensInFile checks.
        /// </summary>
        private string Run(IAPIConnector conn, string table, string query, eResponseFormat format = eResponseFormat.Csv, string from = "127.0.0.1")
        {
            var resp = new MemoryRequestAndResponse();
            var writer = new WebTableWriter(conn.ConnectorId, table, resp, format, new DummyLogger(), null);
            writer.Start();
            conn.OnRequestTable(new RequestPackage(table, eEnvironment.DesignTime, false, Web.ParseQueryString(query.Replace("DIR", _dir), false), writer, this,
                new AdditionalRequestInfo(null, eRequestType.Sync, from, false, format)));
            writer.Finish();
            return resp.Text.Replace("\r\n", "\n");
        }

        private static IAPIConnectorWrapper Load(string id) => DalnebexApp.CreateNewAPIConnectorWrapper(id, Connectors, ConnectorCfg.DummyServicesStandalone);

        /// <summary>
        /// Query decoding turns %2B into '+', so the pattern is b?(\d+); in the Replace case $1
        /// repeats the captured letter, so LEFT becomes rEEf.
        /// </summary>
        [Theory]
        [InlineData("SimpleMatch", "text=a1 B22 c&regEx=b?(\\d%2B)", "Match,Index,Length\n1,1,1\n22,4,2\n")]
        [InlineData("Replace", "text=Left or LEFT&regEx=l(e)ft&replaceText=r$1$1f", "Result\nreef or rEEf\n")]
        public void RegExTables(string table, string query, string csv)
        {
            Assert.Equal(csv, Run(Load("TextAnalyser_RegExConnector").Connector, table, query));
        }

        /// <summary>
        /// TestData cells contain commas, so CSV quotes them; ReplaceTokensInFile takes one token
        /// as token_b and the other as a token1Name/token1Value pair.
        /// </summary>
        [Theory]
        [InlineData("EchoParameters", "a=1&b=x y", "Key,Value\na,1\nb,x y\n")]
        [InlineData("RequestInfo", "", "Status,UserHostAddress\nOK,127.0.0.1\n")]
        [InlineData("TestData", "numRows=2&numCols=2&msSleep=1", "Column_1,Column_2\n\"Cell 1, 1\",\"Cell 2, 1\"\n\"Cell 1, 2\",\"Cell 2, 2\"\n")]
        [InlineData("ReplaceTokensInFile", "filePath=DIR/in.txt&fileTarget=DIR/out.txt&token_b=Bo&token1Name=a&token1Value=2", "Status,TokensReplaced,TokensReplacedCount\nOK,\"{a},{b}\",2\n")]
        public void HelperTables(string table, string query, string csv)
        {
            // {x} has no value and must come through unchanged.
            File.WriteAllText(Path.Combine(_dir, "in.txt"), "{b} {a} {x}");
            Assert.Equal(csv, Run(Load("HelperConnector").Connector, table, query));
            if (table == "ReplaceTokensInFile") Assert.Equal("Bo 2 {x}", File.ReadAllText(Path.Combine(_dir, "out.txt")));
        }

        [Fact]
        public void HelperEncryptsDecodesAndRefusesTheBatchTableAndRemoteFileWrites()
        {
            var helper = Load("HelperConnector");
            var row = Run(helper.Connector, "Encrypt", "input=s3cret").Split('\n')[1].Split(',');
            Assert.Equal("s3cret", row[0]);
            // The second column must decrypt back to the input with the wrapper's own encryptor.
            Assert.Equal("s3cret", helper.ConnectorServices.Encryptor.Decrypt(row[1]));

            File.WriteAllText(Path.Combine(_dir, "in.htm"), "&lt;a&gt;1 &amp; 2&lt;/a&gt;");
            Assert.Equal("<a>1 & 2</a>", Run(helper.Connector, "HTMLDecodeFile", "filePath=DIR/in.htm", eResponseFormat.Raw));

            Assert.Throws<APIConnectorUnsupportedTableException>(() => Run(helper.Connector, "TestBatchTable", ""));
            Assert.Contains("this machine", Assert.Throws<APIConnectorException>(() => Run(helper.Connector, "ReplaceTokensInFile", "", from: "10.1.2.3")).Message);
        }

        [Theory]
        [InlineData("TextAnalyser_RegExConnector", "SimpleMatch", "text=abc", "'regEx'")]
        [InlineData("HelperConnector", "Encrypt", "", "'input'")]
        public void AMissingRequiredParameterIsTheConnectorsError(string id, string table, string query, string named)
        {
            // Leaving out a required parameter throws with both the parameter's quoted name and
            // the table in the message.
            var e = Assert.Throws<APIConnectorException>(() => Run(Load(id).Connector, table, query));
            Assert.Contains(named, e.Message);
            Assert.Contains(table, e.Message);
        }
    }
}
