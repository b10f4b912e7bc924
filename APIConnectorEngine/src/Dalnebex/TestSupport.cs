/*
 * Builds a connector instance from a file using the first implementation type found in it. First
 * throws if the file yields no implementation type.
 */
namespace APIConnectorEngine.Dalnebex
{
  using APIConnectorInterfaces;
  using APIConnectorInterfaces.Interfaces.Connector_Interfaces;

  using System;
  using System.Linq;

  public static class TestSupport
  {
    public static IAPIConnector CreateTestInstanceFromFile(string file, ConnectorCfg cfg)
    {
      Type[] types= APIConnectorWrapper.GetImplementations(file).Item2.ToArray();

      Type type=types.First();

      return APIConnectorWrapper.Create(file, type, cfg, false).Connector;
    }
  }
}
