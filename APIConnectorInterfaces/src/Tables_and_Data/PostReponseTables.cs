using System;
using System.Collections.Concurrent;
using System.Data;
using APIConnectorInterfaces.Exceptions;

namespace APIConnectorInterfaces.Tables_and_Data
{
    /// <summary>
    /// Tables that a request stores under its request stamp, for a linked table asked later with the
    /// same stamp (e.g. whether the first request was rate limited and where to carry on).
    /// </summary>
    public class PostReponseTables
    {
        private readonly string _owner;
        private readonly ConcurrentDictionary<string, Tuple<DataTable, Action>> _tables = new ConcurrentDictionary<string, Tuple<DataTable, Action>>();

        public PostReponseTables(string owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Stores dt for tableId under stamp; beforeWrite, when given, refreshes it each time it is written.
        /// </summary>
        public void Set(string tableId, string stamp, DataTable dt, Action beforeWrite = null)
        {
            _tables[tableId + "\n" + stamp] = Tuple.Create(dt, beforeWrite);
        }

        public void WriteTable(RequestPackage r, string stamp, string tableId)
        {
            Tuple<DataTable, Action> stored;
            if (!_tables.TryGetValue(tableId + "\n" + stamp, out stored))
            {
                throw new APIConnectorException($"{_owner}: nothing is stored for {tableId} under request stamp '{stamp}'; request its parent table with that stamp first.", this);
            }
            stored.Item2?.Invoke();
            r.WriteSingle(stored.Item1);
        }
    }
}
