using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using APIConnectorInterfaces.Interfaces;

namespace APIConnectorInterfaces.Tables_and_Data
{
    /// <summary>
    /// The formats a table can be answered in. The second names of a format are aliases used by
    /// the engine's request parsing.
    /// </summary>
    public enum eResponseFormat
    {
        Qvx,
        Xml,
        Json,
        Html,
        TsvText,
        Csv,
        OData,
        SkipStandardFormat,
        QvxCsv = Qvx,
        TabSeparatedCsv = TsvText,
        CommaSeparatedCsv = Csv,
        ODataJson_EXPERIMENTAL = OData,
        Raw = SkipStandardFormat,
    }

    /// <summary>
    /// How the rows of a processParams file are run: one by one, in parallel, as one batch, or
    /// as the table supports best.
    /// </summary>
    public enum eRequestType
    {
        Sync,
        Csv,
        Parallel,
        Batch,
        Auto,
    }

    public enum eEnvironment
    {
        DesignTime,
        Preview,
    }

    public enum eDataType
    {
        String,
        Int,
        Double,
        Boolean,
        DateTime,
    }

    public class DataTypeInfo
    {
        public eDataType DataType;
        public string DateFormat;
    }

    /// <summary>
    /// The declared type of a column, kept with the column for the OData writer.
    /// </summary>
    public class DataColumnTag
    {
        public eDataType DataType;
        public string DateFormat;
        public string Description;

        public bool IsValueNull(string value) => string.IsNullOrEmpty(value);
    }

    public class AdditionalWriteTableInfo
    {
        public static readonly AdditionalWriteTableInfo Empty = new AdditionalWriteTableInfo();

        /// <summary>
        /// The table written is the only one of the response.
        /// </summary>
        public bool IsOnlyOneTable;
        public int? TotalNumberOfRows;
    }

    /// <summary>
    /// Where a connector writes the rows of a table.
    /// </summary>
    public interface ITableWriter
    {
        void Start();
        bool WriteTable(DataTable dt, AdditionalWriteTableInfo additionalWriteTableInfo);
        void Finish();
    }

    public class AdditionalRequestInfo
    {
        public AdditionalRequestInfo(string appID, eRequestType requestType, string userHostAddress, bool ignoreCache, eResponseFormat responseFormat, List<NameValueCollection> batchParams = null)
        {
            AppID = appID;
            RequestType = requestType;
            UserHostAddress = userHostAddress;
            IgnoreCache = ignoreCache;
            ResponseFormat = responseFormat;
            BatchParams = batchParams;
        }

        public string AppID { get; }
        public eRequestType RequestType { get; }
        public string UserHostAddress { get; }
        public bool IgnoreCache { get; }
        public eResponseFormat ResponseFormat { get; }
        /// <summary>
        /// The rows of the processParams file, for a Batch request.
        /// </summary>
        public List<NameValueCollection> BatchParams { get; }
    }

    /// <summary>
    /// One request for a table: its name and parameters, and where its rows are written.
    /// </summary>
    public class RequestPackage
    {
        public RequestPackage(string tableName, eEnvironment environment, bool isPreview, NameValueCollection queryParams, ITableWriter tableWriter, IProgress progress, AdditionalRequestInfo additionalRequestInfo)
        {
            TableName = tableName;
            Environment = environment;
            IsPreview = isPreview;
            QueryParams = queryParams;
            TableWriter = tableWriter;
            Progress = progress;
            AdditionalRequestInfo = additionalRequestInfo;
        }

        public string TableName { get; }
        public eEnvironment Environment { get; }
        public bool IsPreview { get; }
        public NameValueCollection QueryParams { get; }
        public ITableWriter TableWriter { get; }
        public IProgress Progress { get; }
        public AdditionalRequestInfo AdditionalRequestInfo { get; }

        /// <summary>
        /// Writes one of several tables of the response.
        /// </summary>
        public bool Write(DataTable dt)
        {
            return TableWriter.WriteTable(dt, AdditionalWriteTableInfo.Empty);
        }

        /// <summary>
        /// Writes the only table of the response.
        /// </summary>
        public bool WriteSingle(DataTable dt)
        {
            return TableWriter.WriteTable(dt, new AdditionalWriteTableInfo { IsOnlyOneTable = true });
        }
    }

    /// <summary>
    /// A table a connector offers.
    /// </summary>
    public class TableDefinition
    {
        public TableDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Notes { get; set; }
        /// <summary>
        /// A raw table answers with one value (text or bytes) instead of rows.
        /// </summary>
        public bool IsRaw { get; set; }
        /// <summary>
        /// Null when the table does not say; false forbids parallel requests.
        /// </summary>
        public bool? SupportAsyncRequests { get; set; }
        public bool SupportBatchRequests { get; set; }
    }

    /// <summary>
    /// The tables of a connector.
    /// </summary>
    public class TableSet
    {
        private readonly List<TableDefinition> _tables = new List<TableDefinition>();

        public TableDefinition AddTableDefinition(string name)
        {
            return AddTableDefinition(new TableDefinition(name));
        }

        public TableDefinition AddTableDefinition(TableDefinition table)
        {
            _tables.Add(table);
            return table;
        }

        public IEnumerable<TableDefinition> TablesAndLinkedTables => _tables;
    }
}
