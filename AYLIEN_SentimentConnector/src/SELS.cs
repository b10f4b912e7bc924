/*
 * Declares two fixed lists of XPath selectors, each pairing an output field name and data type
 * with the path read from a response node.
 */
namespace AYLIEN_SentimentConnector
{
    using global::System.Collections.Generic;
    using global::APIConnectorInterfaces.Tables_and_Data;
    using global::APIConnectorInterfaces.Tables_and_Data.Sels;

    class SELS
    {
        /// <summary>
        /// Four selectors whose XPath equals their name; the two confidence fields are typed as
        /// floats and the two labels as strings.
        /// </summary>
        internal static List<Selector> Sentiment = new List<Selector>()
        {
            new SelectorXPath(null)
            {
                Name = "polarity",
                Type = eDataType.str,
                XPath = "polarity"
            },
            new SelectorXPath(null)
            {
                Name = "polarity_confidence",
                Type = eDataType.flt,
                XPath = "polarity_confidence"
            },
            new SelectorXPath(null)
            {
                Name = "subjectivity",
                Type = eDataType.str,
                XPath = "subjectivity"
            },
            new SelectorXPath(null)
            {
                Name = "subjectivity_confidence",
                Type = eDataType.flt,
                XPath = "subjectivity_confidence"
            },
        };
        internal static List<Selector> Summarization = new List<Selector>()
        {
            new SelectorXPath(null)
            {
                // The XPath "." selects the context node itself rather than a child, so that
                // node's own value is read as one string named "sentences".
                Name = "sentences",
                Type = eDataType.str,
                XPath = "."
            },
        };
    }
}
