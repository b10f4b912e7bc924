using System;
using System.Xml;
using System.Xml.XPath;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data.Rendering;

namespace APIConnectorInterfaces.Tables_and_Data.Sels
{
    /// <summary>
    /// Picks one column's value out of an XML node; a plain Selector only declares a column.
    /// </summary>
    public class Selector
    {
        public string Name { get; set; }
        public eDataType? Type { get; set; }
        public string FormatString { get; set; }
        public string Description { get; set; }
        public IColumnRenderer Renderer { get; set; }
        /// <summary>
        /// When set, every row gets this text instead of a value (for columns the service dropped).
        /// </summary>
        public string DeprecatedOverrideMessage { get; set; }
        /// <summary>
        /// Any value the connector keeps with the column.
        /// </summary>
        public object Tag { get; set; }
    }

    /// <summary>
    /// The text an XPath selects, relative to the row's node.
    /// </summary>
    public class SelectorXPath : Selector
    {
        public SelectorXPath()
        {
        }

        /// <summary>
        /// The column name, and the XPath (the name itself when not given).
        /// </summary>
        public SelectorXPath(string name, string xPath = null)
        {
            Name = name;
            XPath = xPath ?? name;
        }

        public string XPath { get; set; }

        /// <summary>
        /// The value when the XPath selects nothing.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// The inner text of the first node selected, else DefaultValue or an empty string. A faulty
        /// XPath is logged and gives an empty string.
        /// </summary>
        public string GetValue(ILogger logger, XmlNode node, XmlNamespaceManager xmlNamespaceManager)
        {
            try
            {
                var found = xmlNamespaceManager == null ? node.SelectSingleNode(XPath) : node.SelectSingleNode(XPath, xmlNamespaceManager);
                return found != null ? found.InnerText : DefaultValue ?? "";
            }
            catch (XPathException e)
            {
                logger?.Warn(this, e, $"Invalid XPath '{XPath}' for column {Name}");
                return "";
            }
        }
    }

    /// <summary>
    /// A value computed by a function of the row's node.
    /// </summary>
    public class SelectorFunction : Selector
    {
        public SelectorFunction()
        {
        }

        public SelectorFunction(string name)
        {
            Name = name;
        }

        public Func<XmlNode, XmlNamespaceManager, object> GetValue { get; set; }
    }
}
