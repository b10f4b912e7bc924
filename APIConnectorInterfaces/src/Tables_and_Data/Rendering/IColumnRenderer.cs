namespace APIConnectorInterfaces.Tables_and_Data.Rendering
{
    /// <summary>
    /// Turns a column's value into the HTML shown for it.
    /// </summary>
    public interface IColumnRenderer
    {
        string Render(object value);
    }
}
