namespace APIConnectorInterfaces.Tables_and_Data.Parameters
{
    /// <summary>
    /// The base of every parameter kind (ParameterSimple and those derived from it); connectors
    /// list a table's parameters under this type.
    /// </summary>
    public abstract class ParameterBase
    {
    }
}
