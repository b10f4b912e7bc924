using System;
using System.Collections.Concurrent;
using System.Data;
using APIConnectorInterfaces.Exceptions;

namespace APIConnectorInterfaces.Tables_and_Data
{
    /// <summary>
    /// Tables that one request leaves behind for a later one (e.g. the response headers or the
    /// paging state of a call), kept per table name and request stamp; a connector keeps one in its
    /// connector and user scoped in-memory store.
    /// </summary>
    public class PostReponseTables
    {
        private readonly string _connectorId;
        private readonly ConcurrentDictionary<string, Tuple<DataTable, Action>> _tables = new ConcurrentDictionary<string, Tuple<DataTable, Action>>();

        public PostReponseTables(string connectorId)
        {
            _connectorId = connectorId;
        }

        /// <summary>
        /// Keeps dt under the table name and stamp; beforeWrite, when given, runs each time it is written.
        /// </summary>
        public void Set(string tableName, string stamp, DataTable dt, Action beforeWrite = null)
        {
            _tables[Key(tableName, stamp)] = Tuple.Create(dt, beforeWrite);
        }

        /// <summary>
        /// Writes the table kept under the table name and stamp.
        /// </summary>
        public void WriteTable(RequestPackage r, string stamp, string tableName)
        {
            Tuple<DataTable, Action> kept;
            if (!_tables.TryGetValue(Key(tableName, stamp), out kept))
            {
                throw new APIConnectorException($"{_connectorId}: no {tableName} table is kept for the request stamp '{stamp}'. Request the table that sets it first, with the same stamp.", this);
            }
            kept.Item2?.Invoke();
            r.WriteSingle(kept.Item1);
        }

        private static string Key(string tableName, string stamp) => tableName + "|" + stamp;
    }
}
