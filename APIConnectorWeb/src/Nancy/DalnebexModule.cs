/*
 * Resolves which registered connector a request's path names, then passes the request with the
 * licence manager to the web server core. A named but unknown connector never reaches the core.
 */
using System;
using System.Net;
using APIConnectorEngine.Dalnebex.WebServer;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Licensing;
using Nancy;

namespace APIConnectorWeb.Nancy
{
    /// <summary>
    /// Hands each request under the sub path to the web server core: the status page when the path
    /// names no connector, else that connector's table, e.g.
    /// /web/TextAnalyser_RegExConnector?table=SimpleMatch&amp;format=csv&amp;text=...
    /// </summary>
    public class DalnebexModule : NancyModule
    {
        private readonly DalnebexWebServer _webServer;
        private readonly ILicenceManager _licenceManager;

        public DalnebexModule(string subPath, DalnebexWebServer webServer, ILicenceManager licenceManager) : base(subPath)
        {
            _webServer = webServer;
            _licenceManager = licenceManager;
        }

        public override void Handle(string path, HttpListenerContext context)
        {
            var reqAndResp = new HttpListenerRequestAndResponse(context.Request, context.Response);
            // Trim only strips slashes at the ends, so "/Foo/" becomes "Foo" while "a/b" stays
            // "a/b" and matches no connector id.
            var connectorId = path.Trim('/');
            IAPIConnectorWrapper wrapper = null;
            if (connectorId != "")
            {
                // Ids compare ignoring case; if two ids matched, the last one enumerated would be
                // kept.
                _webServer.EnumerateRegisteredHandlersThreadSafe(cw =>
                {
                    if (cw.Connector.ConnectorId.Equals(connectorId, StringComparison.OrdinalIgnoreCase)) wrapper = cw;
                });
                // A named connector that is not registered is answered with a plain-text 404 here.
                if (wrapper == null)
                {
                    reqAndResp.StatusCode = 404;
                    reqAndResp.ContentType = "text/plain";
                    reqAndResp.WriteString($"No {CONSTS.ProductName} connector {connectorId} is installed.");
                    return;
                }
            }
            // An empty path leaves wrapper null here.
            _webServer.ProcessHttpRequest(_licenceManager, reqAndResp, wrapper, new AdditionalProcessHttpRequestCfg());
        }
    }
}
