namespace APIConnectorInterfaces.Tables_and_Data.Parameters
{
    /// <summary>
    /// Whether a user interface that builds a table's request URL puts a parameter into it:
    /// as its own rules say (Default), or only when the URL it starts from has the parameter.
    /// </summary>
    public enum eIncludeInAdditionalUrlParametersMode
    {
        Default,
        APPEND_IF_IN_URL,
    }
}
