namespace APIConnectorInterfaces.Tables_and_Data.Parameters
{
    /// <summary>
    /// Whether a user interface puts a parameter into the table URLs it builds: by default when the
    /// table takes it, always (Yes), or never. The other names are the connectors' own spellings.
    /// </summary>
    public enum eIncludeInAdditionalUrlParametersMode
    {
        Default,
        Yes,
        Never,
        Allow = Default, AllowWithDefaults = Default, APPEND_IF_IN_URL = Default, IfNonDefaultValue = Default,
        UseCurrentValueIfRequired = Default, SUBSTITUTE_FOR_STRING_CONSTANT_IN_URL_IF_OPTIONAL_AND_MISSING = Default,
        Value = Default, EncodedValue = Default,
        Include = Yes, IncludeWhenBlank = Yes,
        ExcludeEvenIfDefaultValueIsSet = Never, NotForDataProp = Never, Unnecessary = Never,
    }
}
