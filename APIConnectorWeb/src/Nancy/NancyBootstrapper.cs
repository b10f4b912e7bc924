using System.Collections.Generic;
using APIConnectorEngine.Dalnebex.WebServer;
using APIConnectorInterfaces.Licensing;
using Nancy;

namespace APIConnectorWeb.Nancy
{
    /// <summary>
    /// Serves the web server core under the deploy config's sub path.
    /// </summary>
    public class NancyBootstrapper : DefaultNancyBootstrapper
    {
        private readonly DalnebexWebServer _webServer;
        private readonly ILicenceManager _licenceManager;
        private readonly string _subPath;

        public NancyBootstrapper(DalnebexWebServer webServer, ILicenceManager licenceManager, string subPath)
        {
            _webServer = webServer;
            _licenceManager = licenceManager;
            _subPath = subPath;
        }

        protected override IEnumerable<NancyModule> GetModules()
        {
            yield return new DalnebexModule(_subPath, _webServer, _licenceManager);
        }

        /// <summary>
        /// Ends the web server: its last usage reports are sent.
        /// </summary>
        public void Stop()
        {
            _webServer.SendFinalUsageReports();
        }
    }
}
