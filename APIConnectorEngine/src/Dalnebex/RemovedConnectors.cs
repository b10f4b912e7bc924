namespace APIConnectorEngine.Dalnebex
{
  using APIConnectorInterfaces;
  using APIConnectorInterfaces.Interfaces.Connector_Interfaces;

  using System;
  using System.IO;
  using System.Linq;

  /// <summary>
  /// Decides which connectors count as removed: those whose Id is not in the
  /// whitelist of connector Ids, and those in certain directories.
  /// </summary>
  public static class RemovedConnectors
  {
    public static bool IsRemoved(string connectorId)
    {
      // The comparison ignores case; a null id matches only a null entry in the list.
      bool found=CONSTS.WHITELISTED_CONNECTOR_IDs.Any(id => string.Compare(id,connectorId,true) == 0);

      return !found;
    }

    public static bool IsRemoved(IAPIConnector connector)
    {
      return RemovedConnectors.IsRemoved(connector.ConnectorId);
    }

    public static bool IsRemovedByDirectory(DirectoryInfo directoryInfo)
    {
      //! we don't want 3th part developers release their own connectorbox in GarvovexMarket!
      if (directoryInfo.Name.ToLower().StartsWith("lannolix_"))
      {
        return true;
      }

      return false;
    }
  }
}
