namespace APIConnectorInterfaces.Interfaces.Connector_Interfaces
{
    /// <summary>
    /// Marks a connector that reaches its service by other means than the framework's HTTP helpers
    /// (mail, file transfer, database clients).
    /// </summary>
    public interface IUseNonStandardHTTPCalls
    {
    }
}
