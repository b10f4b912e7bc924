/*
 * Defines the field selectors that turn XML nodes from two API responses into named, typed values.
 * ListSites reads two string fields by XPath. Analytics pairs a list-building selector for the
 * keys elements with XPath selectors for clicks, impressions, ctr and position. SelectorCreator2
 * builds that list selector as a function selector whose callback runs against each node when
 * values are extracted.
 */
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Sels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

// ReSharper disable InconsistentNaming

namespace GoogleSearchConsoleConnector
{
    class SELS
    {
        /// <summary>
        /// used for ListSites api-call
        /// </summary>
        internal static List<Selector> ListSites = new List<Selector>
        {
            new SelectorXPath { XPath = "siteUrl", Name="siteUrl", Type = eDataType.String },
            new SelectorXPath { XPath = "permissionLevel", Name="permissionLevel", Type = eDataType.String}
        };

        /// <summary>
        /// used for Analytics api-call
        /// </summary>
        internal static List<Selector> Analytics = new List<Selector>
        {
            SelectorCreator2.ConcatenateToList("keys", "tempKeys", eDataType.String),

            new SelectorXPath { XPath = "clicks", Name="clicks", Type = eDataType.Int },
            new SelectorXPath { XPath = "impressions", Name="impressions", Type = eDataType.Int },
            new SelectorXPath { XPath = "ctr", Name="ctr", Type = eDataType.Float },
            new SelectorXPath { XPath = "position", Name="position", Type = eDataType.Float },
        };
    }



    public class SelectorCreator2
    {
        /// <summary>
        /// Returns a selector whose value is a List&lt;string&gt; holding the inner XML of each
        /// node that matches xpath under the given node, so two keys children give two strings.
        /// </summary>
        public static Selector ConcatenateToList(string xpath, string name, eDataType dataType)
        {
            var sel = new SelectorFunction();
            sel.Name = name;
            sel.Type = dataType;
            sel.GetValue = (XmlNode n, XmlNamespaceManager ns) =>
            {
                var list = n.SelectNodes(xpath);
                var ret = new List<string>();
                // A null result from SelectNodes gives an empty list rather than null.
                if (list != null)
                    ret.AddRange(from XmlNode node in list select node.InnerXml);
                return ret;
            };

            return sel;
        }
    }
}
