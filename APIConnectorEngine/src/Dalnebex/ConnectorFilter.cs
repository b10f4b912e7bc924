/*
 * Applies the RemovedConnectors rules by connector Id, connector instance or directory. An
 * instance must also report one of four accepted price bands.
 */
namespace APIConnectorEngine.Dalnebex
{
  using APIConnectorInterfaces.Interfaces;
  using APIConnectorInterfaces.Interfaces.Connector_Interfaces;

  using System.IO;

  public class ConnectorFilter : IConnectorFilter
  {
    public bool Allow(string connectorId)
    {
      if (RemovedConnectors.IsRemoved(connectorId))
      {
        return false;
      }

      return true;
    }

    public bool Allow(IAPIConnector connector)
    {
      if (RemovedConnectors.IsRemoved(connector))
      {
        return false;
      }

      // The price band is read only after the Id passes the whitelist. Any ePriceBand value
      // outside the four cases below is rejected.
      ePriceBand priceBand=connector.GetPriceBand();

      switch (priceBand)
      {
        case ePriceBand.Free:
        case ePriceBand.Experimental:
        case ePriceBand.Trial:
        case ePriceBand.Paid:
        {
          return true;
        }
        default:
        {
          return false;
        }
      }
    }

    public bool AllowByDirectory(DirectoryInfo connectorDirectoryInfo)
    {
      if (RemovedConnectors.IsRemovedByDirectory(connectorDirectoryInfo))
      {
        return false;
      }

      return true;
    }
  }
}
