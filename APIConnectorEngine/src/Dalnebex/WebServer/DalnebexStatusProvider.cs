/*
 * Builds the server's status document by walking the registered connector wrappers. It returns the
 * document as raw XML or as HTML rendered with the embedded status stylesheet, tagged with the
 * format used.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Licensing;

namespace APIConnectorEngine.Dalnebex.WebServer
{
    /// <summary>
    /// The status page the web server answers when no connector is named: the product, the engine
    /// version and each registered connector with its table count and licence state. format=xml
    /// gives the XML, anything else an HTML table.
    /// </summary>
    public class DalnebexStatusProvider
    {
        public enum eStatusResponseFormat
        {
            html,
            xml
        }

        public class StatusResponse
        {
            public eStatusResponseFormat Format;
            public string Response;
        }

        private readonly DalnebexWebServer _server;
        private readonly ILogger _logger;

        public DalnebexStatusProvider(DalnebexWebServer server, ILogger logger)
        {
            _server = server;
            _logger = logger;
        }

        public StatusResponse GetResponse(ILicenceManager licenceManager, NameValueCollection queryParams)
        {
            var sources = new XElement("Sources",
                new XAttribute("Product", CONSTS.ProductName),
                new XAttribute("EngineVersion", GeneralHelpers.GetEngineVersion()));
            // Reads the handlers through the server's thread-safe enumerator. Each Source records
            // the id, the count of tables plus linked tables, and the licence state checked at
            // request time.
            _server.EnumerateRegisteredHandlersThreadSafe(cw => sources.Add(new XElement("Source",
                new XAttribute("ConnectorId", cw.Connector.ConnectorId),
                new XAttribute("Tables", cw.Connector.GetTableSet().TablesAndLinkedTables.Count()),
                new XAttribute("Licensed", licenceManager.IsConnectorLicensed(cw.Connector.ConnectorId)))));

            // Only a format value that EXT_AreSameLetters matches with xml returns XML; every
            // other value falls through to HTML.
            if (queryParams[CONSTS.ReservedParameterNames.format].EXT_AreSameLetters("xml"))
            {
                return new StatusResponse { Format = eStatusResponseFormat.xml, Response = sources.ToString() };
            }

            // The stylesheet is loaded and compiled again on every HTML request, with DTD
            // processing prohibited.
            var xsl = new XslCompiledTransform();
            xsl.Load(XmlReader.Create(new StringReader(Properties.Resources.QVSourceStatusXSL), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }));
            using (var sw = new StringWriter())
            {
                xsl.Transform(sources.CreateReader(), null, sw);
                return new StatusResponse { Format = eStatusResponseFormat.html, Response = sw.ToString() };
            }
        }
    }
}
