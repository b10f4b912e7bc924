/*
 * Provides in-memory versions of two engine interfaces: a request and response that collects
 * whatever a writer puts into it, and global settings whose values tests set directly. Tests build
 * a WebTableWriter on MemoryRequestAndResponse and read Text afterwards; FixedGlobalSettings is
 * assigned to Injected.GlobalSettingsMgr or handed to ProxyConfigHelper.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using APIConnectorInterfaces.Interfaces;

namespace Backend.Tests
{
    /// <summary>
    /// A request and response held in memory: what the web server core wrote, for tests to read.
    /// </summary>
    public class MemoryRequestAndResponse : IWebRequestAndResponse
    {
        private readonly MemoryStream _body = new MemoryStream();
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

        public MemoryRequestAndResponse(string query = "")
        {
            Query = query;
        }

        /// <summary>
        /// Text and Bytes copy the whole body with ToArray, which ignores the stream position, so
        /// they can be read at any point during or after writing.
        /// </summary>
        public string Text => Encoding.UTF8.GetString(_body.ToArray());
        public byte[] Bytes => _body.ToArray();

        public Stream GetResponseStream => _body;
        public void WriteString(string txt) => WriteData(Encoding.UTF8.GetBytes(txt));
        public void WriteData(byte[] data)
        {
            _body.Write(data, 0, data.Length);
            // WriteCount counts calls rather than bytes, so a test can tell how many pieces a
            // writer sent.
            WriteCount++;
        }
        /// <summary>
        /// Closing does nothing, so the body stays readable after the writer has finished.
        /// </summary>
        public void FlushAndCloseOutputStream() { }
        public void AddCustomHeader(string name, string val) => _headers.Add(new KeyValuePair<string, string>(name, val));
        public IEnumerable<KeyValuePair<string, string>> GetCustomHeaders() => _headers;
        public string ContentType { get; set; }
        public int StatusCode { get; set; } = 200;
        public string UserHostAddress => "127.0.0.1";
        public string Query { get; }
        /// <summary>
        /// Query is appended unchanged after a fixed base ending in /web, e.g. "?a=1" follows it
        /// directly.
        /// </summary>
        public string Url => "http://localhost/web" + Query;
        public string UserAgent => "tests";
        public int WriteCount { get; private set; }
    }

    /// <summary>
    /// Global settings with fixed values, for tests of the engine below the program's start.
    /// </summary>
    public class FixedGlobalSettings : IGlobalSettingsMgr
    {
        public string LoggingLevel { get; set; } = "Trace";
        public bool LogAPICalls { get; set; } = true;
        public bool UseProxy { get; set; }
        public int Port { get; set; } = 5555;
        public string proxyAddress { get; set; }
        public string proxyDomain { get; set; }
        public string proxyUsername { get; set; }
        public string proxyPassword { get; set; }
    }
}
