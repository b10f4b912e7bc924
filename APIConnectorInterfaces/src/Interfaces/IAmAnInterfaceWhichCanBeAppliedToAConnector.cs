namespace APIConnectorInterfaces.Interfaces.Connector_Interfaces
{
    /// <summary>
    /// Marks a connector class as one that the engine may load and list (its documentation links,
    /// price band and the rest come from APIConnectorBase).
    /// </summary>
    public interface IAmAnInterfaceWhichCanBeAppliedToAConnector
    {
    }
}
