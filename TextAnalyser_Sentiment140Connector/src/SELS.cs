/*
 * Defines the column selectors that turn each data element of a Sentiment140 response, once
 * converted to XML, into a table row. The single-request set yields status, text and a numeric
 * score. The batched set also reads each element's id into the reserved row-key column, so results
 * can be matched back to their input rows.
 */
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace TextAnalyser_Sentiment140Connector
{
    internal class SELS
    {
        internal static System.Collections.Generic.List<Selector> SENTIMENT = new System.Collections.Generic.List<Selector>
        {
            new SelectorXPath("status"){DefaultValue = "OK", Type= eDataType.STRING},
            new SelectorXPath{Name="text", XPath = "text", Type=eDataType.STRING},
            new SelectorFunction("score"){GetValue = Polarity, Type=eDataType.NUMERIC}            
        };

        internal static System.Collections.Generic.List<Selector> SENTIMENTBATCH = new System.Collections.Generic.List<Selector>
        {
           new SelectorXPath(CONSTS.ReservedParameterNames.rowKey, "id")  { Type=eDataType.STRING},
           new SelectorXPath("status"){DefaultValue = "OK", Type= eDataType.STRING},
           new SelectorXPath{Name="text", XPath = "text", Type=eDataType.STRING},
           new SelectorFunction("score"){GetValue = Polarity, Type=eDataType.NUMERIC}            
        };

        private static object Polarity(XmlNode n, XmlNamespaceManager nsm)
        {
            {
                switch (n["polarity"].InnerText)
                {
                    // Polarity 4 maps to 1 and 2 maps to 0. Any other value, including 0, gives
                    // -1.
                    case "4": return 1;
                    case "2": return 0;
                    default: return -1;
                }
            }
        }
    }
}
