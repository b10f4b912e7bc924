using System.Collections.Generic;
using System.Xml;

namespace APIConnectorInterfaces.Interfaces
{
    /// <summary>
    /// Remembers the nodes it has seen, across pages, to drop the ones seen before.
    /// </summary>
    public interface IDuplicateXmlNodeTracker
    {
        IList<XmlNode> GetUniques(IEnumerable<XmlNode> nodes);
        int DuplicateCount { get; }
    }
}
