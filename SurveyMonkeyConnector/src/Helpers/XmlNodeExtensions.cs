/*
 * Reads the inner text of the first node an XPath selects under a node; a missing node throws
 * unless ignoreEmptyNode is set, which returns an empty string instead.
 */
using System;
using System.Xml;

namespace SurveyMonkeyConnector.Helpers
{
    public static class XmlNodeExtensions
    {
        public static String GetString(this XmlNode xmlNode, string xpath, bool ignoreEmptyNode=false)
        {
            XmlNode node = xmlNode.SelectSingleNode(xpath);
            String result = string.Empty;

            if (node == null || node.InnerText == null)
            {
                if (!ignoreEmptyNode) throw new InvalidOperationException(string.Format("there is no node/string at xpath={0}", xpath));
            }
            else
            {
                result = node.InnerText;
            }
            return result;
        }
    }
}
