using System;
using System.Xml;
using System.Xml.Serialization;
using APIConnectorWeb.Services.Email;
using APIConnectorWeb.Services.Settings;

namespace APIConnectorWeb.Services.Deploy
{
    public enum eAuthType
    {
        None,
        Windows,
    }

    public class AuthConfig
    {
        [XmlAttribute] public eAuthType Type { get; set; }
    }

    /// <summary>
    /// The deploy config (deploy.config beside the exe, or the file named on the command line):
    /// where the web server listens, how it is reached, and the program's global settings.
    /// </summary>
    [XmlRoot("Deploy")]
    public class DeployConfig
    {
        [XmlAttribute] public int Port { get; set; } = 5555;
        /// <summary>
        /// The path the web server answers under, with its leading '/', e.g. "/web".
        /// </summary>
        [XmlAttribute] public string SubPath { get; set; } = "/web";
        [XmlAttribute] public bool RequireSSL { get; set; }
        [XmlAttribute] public bool AllowRemoteAccess { get; set; }
        /// <summary>
        /// Null for anonymous access.
        /// </summary>
        public AuthConfig Auth { get; set; }
        public GlobalSettingsMgr GlobalSettings { get; set; } = new GlobalSettingsMgr();
        public EmailConfig Email { get; set; } = new EmailConfig();
        /// <summary>
        /// Handed to every connector as its ExternalConfig (e.g. OAuth client ids); null when absent.
        /// </summary>
        [XmlAnyElement("ExternalConfig")] public XmlElement ExternalConfig { get; set; }

        public static DeployConfig Load(string path)
        {
            using (var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                var deploy = (DeployConfig)new XmlSerializer(typeof(DeployConfig)).Deserialize(reader);
                deploy.GlobalSettings.Port = deploy.Port;
                return deploy;
            }
        }
    }

    public static class DeployHelper
    {
        /// <summary>
        /// e.g. http://localhost:5555/web; with localhost false and remote access allowed, the
        /// machine's name takes the place of localhost.
        /// </summary>
        public static string GetBaseUrl(DeployConfig deploy, bool localhost)
        {
            var host = localhost || !deploy.AllowRemoteAccess ? "localhost" : Environment.MachineName;
            return $"{(deploy.RequireSSL ? "https" : "http")}://{host}:{deploy.Port}{deploy.SubPath}";
        }
    }
}
