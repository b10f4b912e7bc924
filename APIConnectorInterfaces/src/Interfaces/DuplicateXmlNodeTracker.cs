using System.Collections.Generic;
using System.Xml;

namespace APIConnectorInterfaces.Interfaces
{
    /// <summary>
    /// Remembers the nodes it has seen, across the pages of one request.
    /// </summary>
    public interface IDuplicateXmlNodeTracker
    {
        /// <summary>
        /// The nodes not seen before, in their order.
        /// </summary>
        IList<XmlNode> GetUniques(IEnumerable<XmlNode> nodes);
    }

    /// <summary>
    /// Two nodes are the same when their XML is.
    /// </summary>
    public class DuplicateXmlNodeTracker : IDuplicateXmlNodeTracker
    {
        private readonly HashSet<string> _seen = new HashSet<string>();

        public IList<XmlNode> GetUniques(IEnumerable<XmlNode> nodes)
        {
            var uniques = new List<XmlNode>();
            foreach (var node in nodes)
            {
                if (_seen.Add(node.OuterXml))
                {
                    uniques.Add(node);
                }
            }
            return uniques;
        }
    }
}
