using System.Xml.Serialization;
using APIConnectorInterfaces.Interfaces;

namespace APIConnectorWeb.Services.Settings
{
    /// <summary>
    /// The program-wide settings, read from the GlobalSettings element of the deploy config; Port
    /// is the deploy config's own.
    /// </summary>
    public class GlobalSettingsMgr : IGlobalSettingsMgr
    {
        [XmlAttribute] public string LoggingLevel { get; set; } = "Info";
        [XmlAttribute] public bool LogAPICalls { get; set; }
        [XmlAttribute] public bool UseProxy { get; set; }
        [XmlIgnore] public int Port { get; set; }
        /// <summary>
        /// "host:port"
        /// </summary>
        [XmlAttribute] public string proxyAddress { get; set; }
        [XmlAttribute] public string proxyDomain { get; set; }
        [XmlAttribute] public string proxyUsername { get; set; }
        [XmlAttribute] public string proxyPassword { get; set; }
    }
}
