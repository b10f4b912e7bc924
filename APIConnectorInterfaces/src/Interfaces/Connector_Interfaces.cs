using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;

namespace APIConnectorInterfaces.Interfaces.Connector_Interfaces
{
    /// <summary>
    /// What the engine calls on a connector.
    /// </summary>
    public interface IAPIConnector
    {
        string ConnectorId { get; }
        ePriceBand GetPriceBand();
        void Initialise(IAPIConnectorServices services);
        TableSet GetTableSet();
        void OnRequestTable(RequestPackage request);
    }

    /// <summary>
    /// A connector that can say it needs no cache.
    /// </summary>
    public interface IRequireACache
    {
        bool NeedCache { get; }
    }

    public interface IWantToControlMyResponseFormats
    {
        /// <summary>
        /// The format used when the request names none; null leaves the engine's default.
        /// </summary>
        eResponseFormat? GetDefaultResponseFormat();
    }

    public enum ePriceBand
    {
        Free,
        Experimental,
        Trial,
        Paid,
    }
}
