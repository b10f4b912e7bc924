namespace APIConnectorInterfaces.Interfaces.Connector_Interfaces
{
    /// <summary>
    /// Marks a connector that reaches its source other than through the framework's HTTP calls.
    /// </summary>
    public interface IUseNonStandardHTTPCalls
    {
    }
}
