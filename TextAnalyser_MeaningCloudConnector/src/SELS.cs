/*
 * Lists the XPath selectors, one per column and in column order, that shape the sentiment table;
 * they are read against each response node and also shape the error rows.
 */
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System.Collections.Generic;

namespace TextAnalyser_MeaningCloudConnector
{
    class SELS {
        internal static List<Selector> Sentiment = new List<Selector>{
            new SelectorXPath("status"),
            new SelectorXPath("status_info"),
            new SelectorXPath("model"),
            new SelectorXPath("score_tag"),
            new SelectorXPath("agreement"),
            new SelectorXPath("subjectivity"),
            new SelectorXPath("confidence"),
            new SelectorXPath("irony"),
            new SelectorXPath("length")
        };
    }
}
