using System.Collections.Generic;
using System.Linq;

namespace APIConnectorInterfaces.Tables_and_Data.Sels
{
    public static class SelectorListExtensions
    {
        /// <summary>
        /// The selectors followed by those of more whose column name is not among them yet, so no
        /// column is declared twice.
        /// </summary>
        public static IEnumerable<Selector> AppendUnique(this IEnumerable<Selector> selectors, IEnumerable<Selector> more)
        {
            var list = selectors.ToList();
            var names = new HashSet<string>(list.Select(s => s.Name));
            return list.Concat(more.Where(s => names.Add(s.Name)));
        }
    }
}
