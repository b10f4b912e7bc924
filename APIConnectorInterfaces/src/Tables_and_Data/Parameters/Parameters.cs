namespace APIConnectorInterfaces.Tables_and_Data.Parameters
{
    /// <summary>
    /// Where a parameter's value is taken from: the request URL, the connector's saved settings, or both.
    /// </summary>
    public enum eInputParameterMode
    {
        OnlyTryUrlInWebServerOnlyTrySettingsInUI,
        TryUrlFallBackOnSettings,
        TrySettingsOnly,
    }
}
