/*
 * Adds an XmlNode extension that returns the inner text of the first node matching an XPath, or a
 * caller-given default when nothing matches.
 */
using System.Xml;
using System.Xml.XPath;

namespace TextAnalyser_AlchemyConnector
{
    static class Extensions
    {
  
        internal static string EXT_GetNodeValueEx(this XmlNode n, string xPath, string defaultValue = "")
        {
            var node = n.SelectSingleNode(xPath);
            if (node != null)
            {
                return node.InnerText;
            }
            else
            {
                return defaultValue;
            }
        }

  }
}
