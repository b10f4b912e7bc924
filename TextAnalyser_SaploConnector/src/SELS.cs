/*
 * Holds static selector lists that name the fields to pull from XML response nodes for three
 * text-analysis calls. Most selectors read an XPath relative to the current node; related groups
 * also take collection and text ids from the parent node. The prediction list adds a computed
 * field that turns the sentiment label into a number.
 */
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System.Collections.Generic;
using System.Xml;

namespace TextAnalyser_SaploConnector
{
    /// <summary>
    /// List of default selectors for  SAPLO text analysis.
    /// </summary>
    class SELS
    {
        /// <summary>
        /// List of default selectors for the related_groups function.
        /// </summary>
        internal static List<Selector> COLLECTION_RELATEDGROUPS = new List<Selector>
        {
            new SelectorXPath("collection_id", "../collection_id"),
            new SelectorXPath("text_id","../text_id"),
            new SelectorXPath("name"),
            new SelectorXPath("group_id"),
            new SelectorXPath("relevance")
        };

        internal static List<Selector> PREDICT = new List<Selector>
        {
            new SelectorXPath("text_id"),
            new SelectorXPath("value"),
            new SelectorFunction("value_numeric")
            {
                GetValue = (n, xNmspManager) =>
                {
                    // The indexer returns the first child element named value, or null when there
                    // is none.
                    XmlElement value_node = n["value"];
                    // A missing value element yields an empty string, not a number.
                    if (value_node != null)
                        switch (value_node.InnerText)
                        {
                            // For example, "negative" gives -1, "positive" gives 1, and any other
                            // text, such as "neutral", gives 0.
                            case "negative": return -1;
                            case "positive": return 1;
                            default: return 0;
                        }
                    else
                        return "";
                }
            }
        };

        /// <summary>
        /// The id is read from the node itself, while the other three fields sit under its result
        /// child.
        /// </summary>
        internal static List<Selector> ADDTEXT = new List<Selector>()
        {
            new SelectorXPath("id", "id"),
            new SelectorXPath("text_id", "result/text_id"),
            new SelectorXPath("ext_text_id", "result/ext_text_id"),
            new SelectorXPath("collection_id", "result/collection_id")
        };
    }
}
