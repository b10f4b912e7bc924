/*
 * Adapts an HttpListener request and response pair to IWebRequestAndResponse. Request fields are
 * read straight from the HttpListenerRequest. Response output is chunked with keep-alive off, and
 * each non-empty write is flushed at once and counted. Custom headers are set on the response and
 * also kept in a list so callers can read them back. An optional trace logger gets one line per
 * operation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorEngine.Dalnebex.WebServer
{
    public class HttpListenerRequestAndResponse : APIConnectorInterfaces.Interfaces.IWebRequestAndResponse
    {
        private readonly HttpListenerResponse _response;
        private readonly HttpListenerRequest _req;
        /// <summary>
        /// Counts only non-empty writes, so zero still means no body bytes have been sent.
        /// </summary>
        private int _writeCount;
        /// <summary>
        /// Created on the first AddCustomHeader; null means none were added.
        /// </summary>
        private IList<KeyValuePair<string, string>> _customHeaders;
        private readonly ILogger _traceLogger;
        
        /// <summary>
        /// Does nothing when no logger was given.
        /// </summary>
        void log(string msg)
        {
            if (_traceLogger != null)
            {
                _traceLogger.Trace(this, "HttpListenerRequestAndResponse:" + msg);
            }
        }

        public Stream GetResponseStream
        {
            get
            {
                return _response.OutputStream;
            }
        }

        public HttpListenerRequestAndResponse(HttpListenerRequest req, HttpListenerResponse resp, ILogger traceLogger = null)
        {
            if (req == null)
            {
                throw new ArgumentNullException("HttpListenerRequestAndResponse: req");
            }
            if (resp == null)
            {
                throw new ArgumentNullException("HttpListenerRequestAndResponse: resp");
            }
            _response = resp;
            _req = req;
            _traceLogger = traceLogger;
            // Chunked sending lets the body stream out without a Content-Length being known in
            // advance; keep-alive off closes the connection after this response.
            resp.KeepAlive = false;
            resp.SendChunked = true;
        }

        public void WriteString(string txt)
        {
            // The whole text goes to the trace log, so large bodies make large trace entries.
            log("WriteString ("+ txt+ ")");
            // when running under IIS, encoded text sent to the client was corrupted (question marks).
            // encoding text in UTF-8, which uses 1 - 4 bytes per character resolved the issue.
            byte[] data = Encoding.UTF8.GetBytes(txt);
            WriteData(data);
        }

        public void WriteData(byte[] data)
        {
            // An empty write, e.g. WriteString(""), sends nothing and leaves WriteCount unchanged.
            if (data.Length == 0)
            {
                log("WriteData skipped, zero length");
                return;
            }
            _writeCount ++;

            _response.OutputStream.Write(data, 0, data.Length);
            // Flushing after every write pushes each chunk to the client immediately. Status,
            // content type and headers should therefore be set before the first write.
            _response.OutputStream.Flush();
            log("WriteData");
            
        }

        /// <summary>
        /// After this the output stream is closed, so any later WriteData or WriteString call
        /// fails.
        /// </summary>
        public void FlushAndCloseOutputStream()
        {
            _response.OutputStream.Flush();
            _response.OutputStream.Close();
            log("Close");
        }

        public void AddCustomHeader(string name, string val)
        {
            log("AddCustomHeader "+ name + ", "+ val);
            if (_customHeaders == null)
            {
                _customHeaders = new List<KeyValuePair<string, string>>();
            }
            // Headers.Add appends, so adding the same name twice keeps both values, and the list
            // records both in order.
            _response.Headers.Add(name, val);
            _customHeaders.Add(new KeyValuePair<string, string>(name, val));
        }

        /// <summary>
        /// Returns the stored list itself, so headers added later also show up in a result obtained
        /// earlier.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetCustomHeaders()
        {
            if(_customHeaders == null)
            {
                return Enumerable.Empty<KeyValuePair<string, string>>();
            }
            return _customHeaders;
        }

        public string ContentType
        {
            get
            {
                return _response.ContentType;
            }
            set
            {
                log("ContentType -> " + value);
                _response.ContentType = value;
            }
        }



        public int StatusCode
        {
            get
            {
                return _response.StatusCode;
            }

            set
            {
                log("StatusCode -> " + value);
                _response.StatusCode = value;
            }
        }


        public string UserHostAddress
        {
            get
            {
                return _req.UserHostAddress;
            }
        }


        /// <summary>
        /// Uri.Query includes the leading "?" and is empty when the URL has no query.
        /// </summary>
        public string Query
        {
            get
            {
                return _req.Url.Query;
            }
        }

        public string Url
        {
            get
            {
                return _req.Url.ToString();
            }
        }

        public string UserAgent
        {
            get
            {
                return _req.UserAgent;
            }
        }

        public int WriteCount
        {
            get
            {
                return _writeCount;
            }

        }
    }
}
