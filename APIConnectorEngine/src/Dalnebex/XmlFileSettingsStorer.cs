using APIConnectorEngine.Dalnebex.Settings;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace APIConnectorEngine.Dalnebex
{
  /// <summary>
  /// Stores settings to a file on disk (XML).
  /// This class should always be used wrapped in an EncryptedXmlFileSettingsStorer.
  /// This class is not thread safe by default.
  /// </summary>
  public class XmlFileSettingsStorer : XmlFileSettingsStorerGeneric
  {
    // There is a static object here to prevent two different instances from locking against each other
    // It seems this is probably also more thread-safe
    private static readonly object _lock = new object();

    public XmlFileSettingsStorer(string settingsFilePath, ILogger logger) : base(settingsFilePath, logger)
    {
    }

    protected override void RunLocked(Action action)
    {
      lock (_lock)
      {
        action();
      }
    }
  }
}
