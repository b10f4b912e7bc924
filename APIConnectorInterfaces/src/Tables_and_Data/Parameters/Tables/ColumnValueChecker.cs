using System.Collections.Generic;
using System.Xml;

namespace APIConnectorInterfaces.Tables_and_Data.Parameters.Tables
{
    /// <summary>
    /// Remembers the values a row node holds at an XPath (e.g. an id), so rows that repeat one,
    /// as overlapping pages do, can be dropped.
    /// </summary>
    public class ColumnValueChecker
    {
        private readonly string _xPath;
        private readonly HashSet<string> _seen = new HashSet<string>();

        public ColumnValueChecker(string xPath)
        {
            _xPath = xPath;
        }

        /// <summary>
        /// True the first time a value is seen; a node without the value counts as unique.
        /// </summary>
        public bool IsUnique(XmlNode node)
        {
            var value = node.SelectSingleNode(_xPath)?.InnerText;
            return string.IsNullOrEmpty(value) || _seen.Add(value);
        }
    }
}
