namespace APIConnectorInterfaces.Interfaces.Connector_Interfaces
{
    /// <summary>
    /// Marks a connector as one its host may offer as a connection of its own.
    /// </summary>
    public interface IAmAnInterfaceWhichCanBeAppliedToAConnector
    {
    }
}
