namespace APIConnectorInterfaces
{
    /// <summary>
    /// URL helpers shared by connectors.
    /// </summary>
    public static class ConnectorHelpers
    {
        /// <summary>
        /// Joins a base URL and a path with one slash between, e.g. "https://a.b/" and "/rest/x" give
        /// "https://a.b/rest/x".
        /// </summary>
        public static string ConcatenateUrls(string baseUrl, string path)
        {
            return baseUrl.TrimEnd('/') + "/" + (path ?? "").TrimStart('/');
        }
    }
}
