using System.Xml;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace APIConnectorInterfaces
{
    /// <summary>
    /// An XmlDocument (made by Xml.CreateSafeXmlDocumentEx) that loads text with SanitiseAndLoad.
    /// </summary>
    public class XmlDocumentEx : XmlDocument
    {
        private readonly ILogger _logger;

        public XmlDocumentEx(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Loads the text with the characters XML 1.0 does not allow dropped; an XmlException is
        /// logged with info (e.g. the URL it came from) and thrown on.
        /// </summary>
        public void SanitiseAndLoad(string xml, AdditionalInfo info)
        {
            try
            {
                LoadXml(Helpers.Xml.CleanInvalidXmlChars(xml));
            }
            catch (XmlException e)
            {
                _logger?.Warn(this, e, "Could not load XML", info);
                throw;
            }
        }
    }
}
