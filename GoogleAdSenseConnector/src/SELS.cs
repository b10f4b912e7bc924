/*
 * Declares fixed column layouts for the records that the connector reads from XML: accounts, ad
 * clients, ad units, saved reports and URL channels. Each list pairs an output column name and
 * data type with an XPath relative to one record node. Nested elements become flat columns, their
 * path steps joined by underscores. A single computed column in the account layout turns a
 * millisecond epoch value into a formatted UTC date string.
 */
using APIConnectorInterfaces;
using static APIConnectorInterfaces.CONSTS;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;
using System.Xml;

namespace GoogleAdSenseConnector
{
    /// <summary>
    /// Holds only static, read-only selector lists and one private helper, so callers pick a list
    /// by record type and never create an instance.
    /// </summary>
    internal class SELS
    {
        /// <summary>
        /// Keeps creation_time twice: as its raw string, and as creation_time_utc. The computed
        /// selector reads the creation_time child straight from the node, so it does not depend on
        /// the raw column.
        /// </summary>
        internal static readonly List<Selector> ACCOUNTS = new List<Selector>
        {
            new SelectorXPath { Name = "kind", XPath = "kind", Type = eDataType.String },
            new SelectorXPath { Name = "id", XPath = "id", Type = eDataType.String },
            new SelectorXPath { Name = "name", XPath = "name", Type = eDataType.String },
            new SelectorXPath { Name = "premium", XPath = "premium", Type = eDataType.Boolean },
            new SelectorXPath { Name = "timezone", XPath = "timezone", Type = eDataType.String },
            new SelectorXPath { Name = "creation_time", XPath = "creation_time", Type = eDataType.String },
            new SelectorFunction ("creation_time_utc") {GetValue = ConvertUnixToDateFunc("creation_time"),FormatString=FormatStrings.DATE_TIME_FORMAT_STRING,Type = eDataType.DateTime,},
        };

        /// <summary>
        /// supportsReporting and arcOptIn are typed Boolean, so their element text must be a value
        /// the Boolean conversion accepts.
        /// </summary>
        internal static readonly List<Selector> AD_CLIENTS = new List<Selector>
        {
            new SelectorXPath { Name = "id", XPath = "id", Type = eDataType.String },
            new SelectorXPath { Name = "kind", XPath = "kind", Type = eDataType.String },
            new SelectorXPath { Name = "productCode", XPath = "productCode", Type = eDataType.String },
            new SelectorXPath { Name = "supportsReporting", XPath = "supportsReporting", Type = eDataType.Boolean },
            new SelectorXPath { Name = "arcOptIn", XPath = "arcOptIn", Type = eDataType.Boolean },
        };
        /// <summary>
        /// Child elements of customStyle and contentAdsSettings are read by multi-step XPaths. A
        /// missing nested element affects only its own column.
        /// </summary>
        internal static readonly List<Selector> AD_UNITS = new List<Selector>
        {
            new SelectorXPath { Name = "code", XPath = "code", Type = eDataType.String },
            new SelectorXPath { Name = "id", XPath = "id", Type = eDataType.String },
            new SelectorXPath { Name = "kind", XPath = "kind", Type = eDataType.String },
            new SelectorXPath { Name = "name", XPath = "name", Type = eDataType.String },
            new SelectorXPath { Name = "status", XPath = "status", Type = eDataType.String },

            new SelectorXPath { Name = "customStyle_kind", XPath = "customStyle/kind", Type = eDataType.String },

            new SelectorXPath { Name = "customStyle_colors_border", XPath = "customStyle/colors/border", Type = eDataType.String },
            new SelectorXPath { Name = "customStyle_colors_title", XPath = "customStyle/colors/title", Type = eDataType.String },
            new SelectorXPath { Name = "customStyle_colors_background", XPath = "customStyle/colors/background", Type = eDataType.String },
            new SelectorXPath { Name = "customStyle_colors_text", XPath = "customStyle/colors/text", Type = eDataType.String },
            new SelectorXPath { Name = "customStyle_colors_url", XPath = "customStyle/colors/url", Type = eDataType.String },

            new SelectorXPath { Name = "contentAdsSettings_type", XPath = "contentAdsSettings/type", Type = eDataType.String },
            new SelectorXPath { Name = "contentAdsSettings_size", XPath = "contentAdsSettings/size", Type = eDataType.String },

            new SelectorXPath { Name = "contentAdsSettings_backupOption_type", XPath = "contentAdsSettings/backupOption/type", Type = eDataType.String },

            new SelectorXPath { Name = "savedStyleId", XPath = "savedStyleId", Type = eDataType.String },

            new SelectorXPath { Name = "customStyle_font_family", XPath = "customStyle/font/family", Type = eDataType.String },
            new SelectorXPath { Name = "customStyle_font_size", XPath = "customStyle/font/size", Type = eDataType.String },
        };

        /// <summary>
        /// Keeps just the identifying fields of a saved report, and nothing about its contents.
        /// </summary>
        internal static readonly List<Selector> SAVED_REPORTS = new List<Selector>
        {
            new SelectorXPath { Name = "id", XPath = "id", Type = eDataType.String },
            new SelectorXPath { Name = "kind", XPath = "kind", Type = eDataType.String },
            new SelectorXPath { Name = "name", XPath = "name", Type = eDataType.String },
        };

        /// <summary>
        /// urlPattern is kept as plain text with no parsing or validation here.
        /// </summary>
        internal static readonly List<Selector> URL_CHANNELS = new List<Selector>
        {
            new SelectorXPath { Name = "kind", XPath = "kind", Type = eDataType.String },
            new SelectorXPath { Name = "id", XPath = "id", Type = eDataType.String },
            new SelectorXPath { Name = "urlPattern", XPath = "urlPattern", Type = eDataType.String },
        };

        /// <summary>
        /// Builds the value function for a selector. It parses the named child's text as a double,
        /// treats that as milliseconds, and passes TimeSpan.TotalSeconds to
        /// UnixTime.ConvertFromUnixTimeToUtc. The result is formatted invariantly with
        /// DATE_TIME_FORMAT_STRING. For example, "1500" becomes 1.5 seconds. When the child element
        /// is absent, n[elementName] is null and reading InnerText throws.
        /// </summary>
        private static Func<XmlNode, XmlNamespaceManager, object> ConvertUnixToDateFunc(string elementName)
            => new Func<XmlNode, XmlNamespaceManager, object>(
                (XmlNode n, XmlNamespaceManager nsm) => UnixTime.ConvertFromUnixTimeToUtc(
                    TimeSpan.FromMilliseconds(Parsing.ParseStandardDouble(n[elementName].InnerText)).TotalSeconds).EXT_ToStringInvariant(FormatStrings.DATE_TIME_FORMAT_STRING));
    }
}
