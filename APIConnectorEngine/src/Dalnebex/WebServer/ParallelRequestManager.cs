using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;

namespace APIConnectorEngine.Dalnebex.WebServer
{
    /// <summary>
    /// Runs the rows of a processParamsParallel file as concurrent requests for one table, writing
    /// every result to the one response. Each table written gets the row's rowKey columns.
    /// </summary>
    internal static class ParallelRequestManager
    {
        /// <summary>
        /// Puts the column at the given position (adding it if missing) and sets value in every row;
        /// a null value changes nothing.
        /// </summary>
        internal static void AddRowKeyIfNotNull(DataTable dt, string columnName, int ordinal, string value)
        {
            if (value == null)
            {
                return;
            }
            if (!dt.Columns.Contains(columnName))
            {
                dt.Columns.Add(columnName).SetOrdinal(Math.Min(ordinal, dt.Columns.Count - 1));
            }
            foreach (DataRow dr in dt.Rows)
            {
                dr[columnName] = value;
            }
        }

        /// <summary>
        /// Runs every row, at most threadCount at a time; the rows' values are added to the query's
        /// parameters. Failed rows are logged, and after all rows have run the first failure is thrown.
        /// </summary>
        internal static void ProcessRequestsInParallel(List<NameValueCollection> liParams, string tableName, ITableWriter tableWriter, IAPIConnector conn,
            AdditionalRequestInfo extReqInfo, AdditionalInfo addInfo, NameValueCollection queryParams, ILogger logger, int threadCount)
        {
            var errors = new ConcurrentQueue<Exception>();
            Parallel.ForEach(liParams.Select((row, index) => new { row, index }), new ParallelOptions { MaxDegreeOfParallelism = threadCount }, p =>
            {
                var rowParams = new NameValueCollection(queryParams);
                Util.AddAcross(p.row, rowParams);
                var writer = new RowKeyTableWriter(tableWriter,
                    p.row.EXT_FirstMatch(CONSTS.ReservedParameterNames.rowKey, CONSTS.ReservedParameterNames.rowKey1),
                    p.row.EXT_FirstMatch(CONSTS.ReservedParameterNames.rowKey2),
                    p.row.EXT_FirstMatch(CONSTS.ReservedParameterNames.rowKey3));
                try
                {
                    conn.OnRequestTable(new RequestPackage(tableName, eEnvironment.DesignTime, false, rowParams, writer, new WebServerProgress(), extReqInfo));
                }
                catch (Exception ex)
                {
                    logger.Error(typeof(ParallelRequestManager), ex, $"Error processing {CONSTS.ReservedParameterNames.processParamsParallel} (row {p.index + 1}).", addInfo);
                    errors.Enqueue(new APIConnectorException($"Error processing {CONSTS.ReservedParameterNames.processParamsParallel} (row {p.index + 1}).", typeof(ParallelRequestManager), ex));
                }
            });
            Exception first;
            if (errors.TryDequeue(out first))
            {
                throw first;
            }
        }

        /// <summary>
        /// Adds a row's keys to each table and hands it on to the shared writer, one table at a time.
        /// </summary>
        private class RowKeyTableWriter : ITableWriter
        {
            private readonly ITableWriter _shared;
            private readonly string _rowKey, _rowKey2, _rowKey3;

            internal RowKeyTableWriter(ITableWriter shared, string rowKey, string rowKey2, string rowKey3)
            {
                _shared = shared;
                _rowKey = rowKey;
                _rowKey2 = rowKey2;
                _rowKey3 = rowKey3;
            }

            public void Start()
            {
            }

            public bool WriteTable(DataTable dt, AdditionalWriteTableInfo additionalWriteTableInfo)
            {
                if (dt != null)
                {
                    AddRowKeyIfNotNull(dt, CONSTS.ReservedParameterNames.rowKey, 0, _rowKey);
                    AddRowKeyIfNotNull(dt, CONSTS.ReservedParameterNames.rowKey2, 1, _rowKey2);
                    AddRowKeyIfNotNull(dt, CONSTS.ReservedParameterNames.rowKey3, 2, _rowKey3);
                }
                lock (_shared)
                {
                    return _shared.WriteTable(dt, AdditionalWriteTableInfo.Empty);
                }
            }

            public void Finish()
            {
            }
        }
    }
}
