using System.Collections.Generic;
using System.Linq;
using System.Xml;
using APIConnectorInterfaces.Interfaces;

namespace APIConnectorInterfaces
{
    /// <summary>
    /// Tells nodes apart by the text of their child element idElementName, or by their whole XML when
    /// none is named.
    /// </summary>
    public class DuplicateXmlNodeTracker : IDuplicateXmlNodeTracker
    {
        private readonly string _idElementName;
        private readonly HashSet<string> _seen = new HashSet<string>();

        public DuplicateXmlNodeTracker(string idElementName = null)
        {
            _idElementName = idElementName;
        }

        public int DuplicateCount { get; private set; }

        public IList<XmlNode> GetUniques(IEnumerable<XmlNode> nodes)
        {
            var uniques = nodes.Where(n => _seen.Add(_idElementName == null ? n.OuterXml : n[_idElementName]?.InnerText ?? n.OuterXml)).ToList();
            DuplicateCount += nodes.Count() - uniques.Count;
            return uniques;
        }

        /// <summary>
        /// True when the node was seen before (and is counted as a duplicate).
        /// </summary>
        public bool Track(XmlNode node) => GetUniques(new[] { node }).Count == 0;

        public int UniqueCount => _seen.Count;
    }
}
