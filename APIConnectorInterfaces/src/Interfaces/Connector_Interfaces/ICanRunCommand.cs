using System.Collections.Specialized;

namespace APIConnectorInterfaces.Interfaces.Connector_Interfaces
{
    /// <summary>
    /// A connector that answers commands of its host (e.g. the items a picker offers), given the
    /// connection's properties.
    /// </summary>
    public interface ICanRunCommand
    {
        object RunCommand(string dalnebexCommandID, NameValueCollection connectionProperties, string dalnebexCommandData);
    }
}
