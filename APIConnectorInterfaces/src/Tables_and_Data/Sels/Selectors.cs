using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data.Rendering;
using APIConnectorInterfaces.Tables_and_Data.Sels.Converters;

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

        /// <summary>
        /// Name and XPath set by the initializer; the value is post-processed as given (not at all
        /// when null).
        /// </summary>
        public SelectorXPath(ePostProcessing? postProcessing)
        {
            PostProcessing = postProcessing;
        }

        /// <summary>
        /// URLEncoded: the value is URL-encoded. The other names are the connectors' own spellings.
        /// </summary>
        public enum ePostProcessing
        {
            URLEncoded,
            URL = URLEncoded, UrlEncoded = URLEncoded, MakeURLSafeXMLEncode = URLEncoded,
        }

        public ePostProcessing? PostProcessing { get; set; }

        public string XPath { get; set; }

        /// <summary>
        /// The value when the XPath selects nothing.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// The inner text of the first node selected, else DefaultValue or an empty string; an empty
        /// XPath selects nothing. A faulty XPath is logged and gives an empty string.
        /// </summary>
        public string GetValue(ILogger logger, XmlNode node, XmlNamespaceManager xmlNamespaceManager)
        {
            try
            {
                var found = string.IsNullOrEmpty(XPath) ? null : xmlNamespaceManager == null ? node.SelectSingleNode(XPath) : node.SelectSingleNode(XPath, xmlNamespaceManager);
                var value = found != null ? found.InnerText : DefaultValue ?? "";
                if (RegEx != null) value = Regex.Match(value, RegEx).Groups[1].Value;
                return PostProcessing == ePostProcessing.URLEncoded ? Uri.EscapeDataString(value) : value;
            }
            catch (XPathException e)
            {
                logger?.Warn(this, e, $"Invalid XPath '{XPath}' for column {Name}");
                return "";
            }
        }

        /// <summary>
        /// When set, the value is the first group this regular expression captures in the text.
        /// </summary>
        public string RegEx { get; set; }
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

        public SelectorFunction(string name, Func<XmlNode, XmlNamespaceManager, object> getValue)
        {
            Name = name;
            GetValue = getValue;
        }

        public Func<XmlNode, XmlNamespaceManager, object> GetValue { get; set; }
    }

    public static class SelectorCreator
    {
        /// <summary>
        /// The texts of every node the XPath selects, joined by ", " (e.g. a JSON array's items).
        /// </summary>
        public static SelectorFunction CreateConcatenatorSelectorFunction(string name, string xPath, eDataType type)
        {
            return new SelectorFunction(name)
            {
                Type = type,
                GetValue = (node, ns) => string.Join(", ", Select(node, xPath, ns).Select(n => n.InnerText)),
            };
        }

        /// <summary>
        /// The Unix time (seconds) the XPath selects as a UTC date and time, e.g. 0 gives
        /// "1970-01-01 00:00:00"; empty when there is no number.
        /// </summary>
        public static SelectorFunction UnixEpochToUtc(string xPath, string name)
        {
            return new SelectorFunction(name)
            {
                Type = eDataType.DateTime,
                FormatString = CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING,
                GetValue = (node, ns) =>
                {
                    long seconds;
                    return long.TryParse(Select(node, xPath, ns).FirstOrDefault()?.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds)
                        ? DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime.EXT_ToStringInvariant(CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING)
                        : "";
                },
            };
        }

        /// <summary>
        /// The texts of every node the XPath selects, joined by ", " (see CreateConcatenatorSelectorFunction).
        /// </summary>
        public static SelectorFunction ConcatenateToCsv(string xPath, string name, eDataType type)
        {
            return CreateConcatenatorSelectorFunction(name, xPath, type);
        }

        private static IEnumerable<XmlNode> Select(XmlNode node, string xPath, XmlNamespaceManager ns)
        {
            return (ns == null ? node.SelectNodes(xPath) : node.SelectNodes(xPath, ns)).Cast<XmlNode>();
        }

        /// <summary>
        /// The ISO 8601 duration the XPath selects as a TimeSpan's text ([-][d.]hh:mm:ss), e.g.
        /// "PT1H2M3S" gives "01:02:03"; empty when it is no duration.
        /// </summary>
        public static SelectorFunction ConvertFromISO8601(string xPath, string name, eDataType type)
        {
            return new SelectorFunction(name)
            {
                Type = type,
                GetValue = (node, ns) => ISO8601Duration.ToTimeSpan(Select(node, xPath, ns).FirstOrDefault()?.InnerText)?.ToString("c", CultureInfo.InvariantCulture) ?? "",
            };
        }

        /// <summary>
        /// The ISO 8601 duration the XPath selects in whole seconds, e.g. "PT1H2M3S" gives 3723.
        /// </summary>
        public static SelectorFunction ConvertFromISO8601ToSeconds(string xPath, string name, eDataType type)
        {
            return new SelectorFunction(name)
            {
                Type = type,
                GetValue = (node, ns) => ((long?)ISO8601Duration.ToTimeSpan(Select(node, xPath, ns).FirstOrDefault()?.InnerText)?.TotalSeconds)?.ToString(CultureInfo.InvariantCulture) ?? "",
            };
        }
    }
}
