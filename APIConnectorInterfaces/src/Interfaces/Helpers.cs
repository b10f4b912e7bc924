using System.Text.RegularExpressions;

namespace APIConnectorInterfaces.Interfaces
{
    /// <summary>
    /// The framework's helpers under one name, for code that calls them as Helpers.Web, Helpers.Xml...
    /// </summary>
    public static class Helpers
    {
        public class Web : APIConnectorInterfaces.Helpers.Web { }

        public class Xml : APIConnectorInterfaces.Helpers.Xml { }

        public class Json : APIConnectorInterfaces.Helpers.Json { }

        /// <summary>
        /// Replaces the characters a load script cannot take in a field name (e.g. "a.b[c]" gives
        /// "a_b_c_").
        /// </summary>
        public static string EnsureColNameGarvovexCompatible(string columnName)
        {
            return Regex.Replace(columnName, @"[\[\]\.\s""'`]", "_");
        }
    }
}
