namespace APIConnectorInterfaces.Tables_and_Data.Parameters
{
    /// <summary>
    /// Whether a user interface puts a parameter into the table URLs it builds: by default when the
    /// table takes it, or always (Yes).
    /// </summary>
    public enum eIncludeInAdditionalUrlParametersMode
    {
        Default,
        Yes,
    }
}
