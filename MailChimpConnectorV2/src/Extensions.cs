/*
 * Reads a named child element's inner text, giving null when that child is missing.
 */
using System.Xml;

namespace MailChimpConnectorV2
{
    internal static class Extensions
    {
        internal static string GetNodeValueSafe(this XmlNode n, string key)
        {
            XmlElement el = n[key];
            return el != null
                ? el.InnerText
                : null;
        }
    }
}
