using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;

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
        BatchedRequest = Batch, BatchedStreamingRT = Batch,
    }

    /// <summary>
    /// Where a request comes from: DesignTime is a table asked for over HTTP (the web server, a
    /// load script), Preview a look at a few rows in a user interface, CLOUD a request on the cloud
    /// host. The other names are the connectors' own spellings of the first two.
    /// </summary>
    public enum eEnvironment
    {
        DesignTime,
        Preview,
        CLOUD,
        RuntimeServer = DesignTime, Server = DesignTime, Production = DesignTime, PROD = DesignTime,
        DataLoad = DesignTime, Script = DesignTime, GarvovexScript = DesignTime, DesigntimeReloadScript = DesignTime,
        Standard = DesignTime, LocalQDC = DesignTime, DCS = DesignTime, PackageBuilder = DesignTime,
        PREVIEW = Preview, Preview_if_POSSIBLE = Preview, PreviewInConfigApp = Preview, SensePreview = Preview,
        SENSE_ENTITLEMENT_CHECK = Preview,
    }

    public enum eDataType
    {
        String,
        Int,
        Double,
        Boolean,
        DateTime,
        Alphanumeric = String, DB_String = String, NULLABLE_STRING = String, S = String, STRING = String,
        TEXT = String, Text = String, VARCHAR = String, str = String, text = String,
        BIGINT = Int, DB_Int = Int, INT = Int, INTEGER = Int, Int32 = Int, Int64 = Int, NULLABLE_INT = Int, count = Int,
        DECIMAL = Double, DOUBLE = Double, Float = Double, NUMBER = Double, NUMERIC = Double, Real = Double, flt = Double,
        BIT = Boolean, BOOLEAN = Boolean, Bool = Boolean, DB_Boolean = Boolean, NULLABLE_BOOL = Boolean, boolean = Boolean,
        DAT = DateTime, DATE = DateTime, DATETIME = DateTime, Date = DateTime, DateTime2 = DateTime, DateTime6 = DateTime,
        DateTimeEpochUnixSeconds = DateTime, DateTimeString = DateTime, Datetime = DateTime, DB_DateTimeOffset = DateTime,
        NULLABLE_DATETIME = DateTime, TIME = DateTime, TIMESTAMP = DateTime, Time = DateTime, Timestamp = DateTime,
        datetime = DateTime,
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

        /// <summary>
        /// Whether a value of the column stands for null; a connector may set its own test.
        /// </summary>
        public Func<string, bool> IsValueNull = string.IsNullOrEmpty;
    }

    public class AdditionalWriteTableInfo
    {
        public static readonly AdditionalWriteTableInfo Empty = new AdditionalWriteTableInfo();

        /// <summary>
        /// The table written is the only one of the response.
        /// </summary>
        public bool IsOnlyOneTable;
        public int? TotalNumberOfRows;

        /// <summary>
        /// The table written is the only one of the response.
        /// </summary>
        public static AdditionalWriteTableInfo SingleTable => new AdditionalWriteTableInfo { IsOnlyOneTable = true };
    }

    /// <summary>
    /// Where a connector writes the rows of a table.
    /// </summary>
    public interface ITableWriter
    {
        bool WriteTable(DataTable dt, AdditionalWriteTableInfo additionalWriteTableInfo = null);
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

        /// <summary>
        /// The rows of a Batch request, each made into the connector's own request type.
        /// </summary>
        public List<T> ConvertBatchedArgsToList<T>(Func<NameValueCollection, T> convert)
        {
            return (BatchParams ?? new List<NameValueCollection>()).Select(convert).ToList();
        }
    }

    /// <summary>
    /// Where a table may run: a NoSense table is refused when running integrated in Sense, an
    /// OnlyOnLocalhost table to a request from another machine.
    /// </summary>
    public enum eSpecialTableRequirement
    {
        None,
        NoSense,
        OnlyOnLocalhost,
        /// <summary>
        /// The table writes a file to a local path the request names.
        /// </summary>
        LocalPathWriteRequired,
        /// <summary>
        /// For user interfaces: a linked table takes its parameter in every parameter set, or the same sets as its parent.
        /// </summary>
        MustHaveParameterInAllParameterSets,
        MustHaveSameParameterSetsAsSelf,
        /// <summary>
        /// Markers the connectors set and the engine does not act on: the table's data comes with
        /// the request, the table takes no input rows, only neighbouring joined tables are fetched
        /// with a single fetch.
        /// </summary>
        Mandatory_DataDeliveredWithRequest,
        NoInput,
        ONLY_GET_NEIGHBOURING_JOINED_TABLES_IF_FETCH_SINGLE,
        /// <summary>
        /// The table reads a local file the request names.
        /// </summary>
        FileHandlingIsApplicable,
        /// <summary>
        /// The table cannot be asked for a subset of its columns (e.g. OData tables, whose columns follow the feed).
        /// </summary>
        DoesNotSupportSelect,
        /// <summary>
        /// The table's columns are not declared in advance.
        /// </summary>
        doesNotRequireSchema,
        EnableFileSystemAccess = LocalPathWriteRequired,
        /// <summary>
        /// The table acts (e.g. uploads a file) and is asked for no rows of data.
        /// </summary>
        RequestsZeroRows,
        /// <summary>
        /// The table's result is an action's status, not data from the service.
        /// </summary>
        DoesNotRequestData,
        /// <summary>
        /// The table writes a file to a local path the request names, as Sense's environment sees it.
        /// </summary>
        AffectsSenseEnvironmentFilesWriteAccess = LocalPathWriteRequired,
        /// <summary>
        /// The table is offered in the connector's list of tables (and for on-demand apps).
        /// </summary>
        MustBeListed,
        MustBeListedForOnDemand,
        /// <summary>
        /// The table sends the request's data to the service (an upload, an e-mail).
        /// </summary>
        SendsData,
        /// <summary>
        /// The table runs only in a synchronous request.
        /// </summary>
        Sync,
        /// <summary>
        /// A request may ask for some of the table's columns only.
        /// </summary>
        CanHaveSubsetColumns,
    }

}

namespace APIConnectorInterfaces.Tables_and_Data.Parameters
{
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

        /// <summary>
        /// The form of a raw table's value; the other names are the connectors' own spellings.
        /// </summary>
        public enum eRawDataType
        {
            Text,
            Html,
            Xml,
            /// <summary>Delimited text.</summary>
            Csv,
            Binary,
            TEXT = Text, Txt = Text, text = Text, COMMON_RAW = Text, PreLoad_and_LoadText = Text,
            HtmlRaw = Html,
            XML = Xml, XMLOutput = Xml, Json_Xml = Xml,
            CSV = Csv, TabSeparatedVariables = Csv,
            BINARY = Binary, Bin = Binary, binary = Binary, BinaryCSV = Binary, CustomBinary = Binary, OCTET_STREAM = Binary,
        }

        public eRawDataType RawDataType { get; private set; }

        /// <summary>
        /// Every set's rule must hold for a request of this table.
        /// </summary>
        public List<ParameterSet> ParameterSets { get; } = new List<ParameterSet>();

        public List<eSpecialTableRequirement> SpecialTableRequirements { get; } = new List<eSpecialTableRequirement>();

        /// <summary>
        /// The declared columns; null when the table declares none.
        /// </summary>
        public TableSchema Schema { get; private set; }

        /// <summary>
        /// Set on the table that checks a connection: its one row has Column equal to TrueValue when
        /// the connection works, else the reason in ErrorMessageColumn.
        /// </summary>
        public (string Column, string TrueValue, string ErrorMessageColumn)? ConnectionCheck { get; private set; }

        /// <summary>
        /// Hidden from the list of tables a user interface offers (e.g. tables for tests).
        /// </summary>
        public bool DontShowInUIList { get; private set; }

        public TableDefinition AddParameterSets(params ParameterSet[] parameterSets)
        {
            ParameterSets.AddRange(parameterSets);
            return this;
        }

        public TableDefinition AsRequired(params ParameterSimple[] parameters) => AddParameterSets(ParameterSetCreator.Required(parameters));

        public TableDefinition AsOptional(params ParameterSimple[] parameters) => AddParameterSets(ParameterSetCreator.Optional(parameters));

        public TableDefinition AtLeastOneOf(params ParameterSimple[] parameters) => AddParameterSets(ParameterSetCreator.AtLeastOneOf(parameters));

        public TableDefinition AsExactlyOneOf(params ParameterSimple[] parameters) => AddParameterSets(ParameterSetCreator.ExactlyOneOf(parameters));
        public TableDefinition AsRequired(params ParameterBase[] parameters) => AsRequired(parameters.Cast<ParameterSimple>().ToArray());

        public TableDefinition AsOptional(params ParameterBase[] parameters) => AsOptional(parameters.Cast<ParameterSimple>().ToArray());

        /// <summary>
        /// The columns are those named, as text.
        /// </summary>
        public TableDefinition SetColumns(IEnumerable<string> columnNames, eSchemaErrorMode errorMode, eSchemaColumnMode columnMode)
        {
            return SetSchema(new TableSchema(columnNames.Select(name => new TableColumn(name)), errorMode, columnMode));
        }

        /// <summary>
        /// tableName names the column that says whether the connection works.
        /// </summary>
        public TableDefinition SetIsConnectionCheckTable(string tableName, string trueValue, string errorMessageColumnName)
        {
            ConnectionCheck = (tableName, trueValue, errorMessageColumnName);
            return this;
        }

        public TableDefinition SetSchema(TableSchema schema)
        {
            Schema = schema;
            return this;
        }

        /// <summary>
        /// The columns are those the selectors make, in their order.
        /// </summary>
        public TableDefinition SetColumns(IEnumerable<Selector> selectors, eSchemaErrorMode errorMode)
        {
            return SetSchema(new TableSchema(selectors.Select(sel => new TableColumn(sel.Name, sel.Type ?? eDataType.String)), errorMode, eSchemaColumnMode.Exact));
        }

        /// <summary>
        /// The columns come with the rows (e.g. a raw table's one value).
        /// </summary>
        public TableDefinition SetSchemaless(eSchemaErrorMode errorMode, string description = null)
        {
            return SetSchema(new TableSchema(new TableColumn[0], errorMode, eSchemaColumnMode.AddIfNotPresent, description));
        }

        public TableDefinition SetNotes(string notes)
        {
            Notes = notes;
            return this;
        }

        public TableDefinition SetIsRaw(eRawDataType rawDataType)
        {
            IsRaw = true;
            RawDataType = rawDataType;
            return this;
        }

        public TableDefinition AddSpecialTableRequirements(params eSpecialTableRequirement[] requirements)
        {
            SpecialTableRequirements.AddRange(requirements);
            return this;
        }

        public TableDefinition SetDontShowInUIList()
        {
            DontShowInUIList = true;
            return this;
        }

        /// <summary>
        /// The name a user interface shows; the table's name when not set.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Words a user interface groups the tables by.
        /// </summary>
        public string[] Tags { get; private set; } = new string[0];

        public TableDefinition SetTags(params string[] tags)
        {
            Tags = tags;
            return this;
        }

        /// <summary>
        /// A raw table of text.
        /// </summary>
        public TableDefinition SetIsRaw() => SetIsRaw(eRawDataType.Text);

        /// <summary>
        /// The table that checks a connection, by the host's own test; check may add to the table it writes.
        /// </summary>
        public Action<DataTable> ConnectionCheckTest { get; private set; }

        public TableDefinition SetIsConnectionCheckTable(Action<DataTable> check)
        {
            ConnectionCheckTest = check;
            return this;
        }

        /// <summary>
        /// The rows of a processParams file may come to the connector as one Batch request.
        /// </summary>
        public TableDefinition SetSupportBatchRequests()
        {
            SupportBatchRequests = true;
            return this;
        }

        /// <summary>
        /// The check as one value, e.g. an OAuth2 implementation's CheckAuthTable.
        /// </summary>
        public TableDefinition SetIsConnectionCheckTable((string Column, string TrueValue, string ErrorMessageColumn) check)
        {
            return SetIsConnectionCheckTable(check.Column, check.TrueValue, check.ErrorMessageColumn);
        }

        /// <summary>
        /// The columns named, as text.
        /// </summary>
        public TableDefinition SetColumns(string[] columnNames, eSchemaErrorMode errorMode)
        {
            return SetSchema(new TableSchema(columnNames.Select(name => new TableColumn(name)), errorMode, eSchemaColumnMode.Exact));
        }

        public TableDefinition SetSchemaless() => SetSchemaless(eSchemaErrorMode.Ignore, null);

        public TableDefinition(string name, string label) : this(name)
        {
            Label = label;
        }

        /// <summary>
        /// Tables linked to this one, e.g. one that reports on a request of this table by its request stamp.
        /// </summary>
        public List<TableDefinition> LinkedTables { get; } = new List<TableDefinition>();

        /// <summary>
        /// The rows' values have the declared columns' types.
        /// </summary>
        public bool IsTyped { get; private set; }

        public TableDefinition SetColumns(IEnumerable<Selector> selectors) => SetColumns(selectors, eSchemaErrorMode.IgnoreExtraData);

        public TableDefinition SetIsConnectionCheckTable(string columnName, bool trueValue, string errorMessageColumnName) => SetIsConnectionCheckTable(columnName, trueValue.ToString(), errorMessageColumnName);

        public TableDefinition SetAsTyped()
        {
            IsTyped = true;
            return this;
        }

        public TableDefinition AddLinkedTable(TableDefinition table)
        {
            LinkedTables.Add(table);
            return this;
        }

        /// <summary>
        /// The table checks a connection by running without an error.
        /// </summary>
        public TableDefinition SetIsConnectionCheckTable() => SetIsConnectionCheckTable(dt => { });

        /// <summary>
        /// By parameter key, the input a host integrated in Sense shows for it (CONSTS.CustomSensePropertyTypes).
        /// </summary>
        public Dictionary<string, string> SenseParameterTypeOverrides { get; } = new Dictionary<string, string>();

        public TableDefinition SetSenseParameterTypeOverride(string parameterKey, string senseType)
        {
            SenseParameterTypeOverrides[parameterKey] = senseType;
            return this;
        }

        /// <summary>
        /// The columns given, exactly.
        /// </summary>
        public TableDefinition SetColumns(IEnumerable<TableColumn> columns)
        {
            return SetSchema(new TableSchema(columns, eSchemaErrorMode.Error, eSchemaColumnMode.Exact));
        }

        /// <summary>
        /// The columns named, as text, exactly.
        /// </summary>
        public TableDefinition SetColumns(string[] columnNames) => SetColumns(columnNames, eSchemaErrorMode.Error);
    }

}

namespace APIConnectorInterfaces
{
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

        /// <summary>
        /// A connector may point the request at the table an old name stands for.
        /// </summary>
        public string TableName { get; set; }
        public eEnvironment Environment { get; }
        public bool IsPreview { get; }
        public NameValueCollection QueryParams { get; }
        public ITableWriter TableWriter { get; }
        public IProgress Progress { get; }
        public AdditionalRequestInfo AdditionalRequestInfo { get; }

        /// <summary>
        /// The table asked for is one of names (in any case).
        /// </summary>
        public bool TableNameIsOneOf(params string[] names)
        {
            return names.Any(n => TableName.EXT_AreSameLetters(n));
        }

        /// <summary>
        /// Writes one of several tables of the response.
        /// </summary>
        public void Write(DataTable dt)
        {
            TableWriter.WriteTable(dt, AdditionalWriteTableInfo.Empty);
        }

        /// <summary>
        /// Writes the only table of the response.
        /// </summary>
        public void WriteSingle(DataTable dt)
        {
            TableWriter.WriteTable(dt, new AdditionalWriteTableInfo { IsOnlyOneTable = true });
        }

        /// <summary>
        /// Writes the one value of a raw table: a string, a byte[] or an Action&lt;Stream&gt; that
        /// writes to the response, sent with the given MIME type. isFinal marks the last piece of a
        /// streamed value; the web writer sends every piece as it comes. Without a MIME type the
        /// response keeps the writer's own.
        /// </summary>
        public bool WriteRAW(object data, string mimeType = null, bool isFinal = false)
        {
            using (var dt = new DataTable())
            {
                dt.Columns.Add(CONSTS.RAW_Table_Column_Name, typeof(object));
                dt.Rows.Add(data);
                dt.EXT_SetRawDataMimeType(mimeType);
                return TableWriter.WriteTable(dt, AdditionalWriteTableInfo.Empty);
            }
        }

        /// <summary>
        /// Writes the one value of a raw table with no MIME type (the writer's default).
        /// </summary>
        public bool WriteRAW(object data) => WriteRAW(data, null);

        /// <summary>
        /// Writes the one value of a raw table by handing the response stream to write.
        /// </summary>
        public bool WriteRAW(Action<System.IO.Stream> write, string mimeType = null, bool isFinal = false) => WriteRAW((object)write, mimeType, isFinal);

        /// <summary>
        /// The MIME types of common raw values.
        /// </summary>
        public static class eCommonRawForm
        {
            public const string XML = "text/xml";
            public const string Xml = XML;
            public const string XMLorJSON = XML;
            public const string SOAPResponse = XML;
        }
    }
}

namespace APIConnectorInterfaces.Tables_and_Data.Parameters
{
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

        public IEnumerable<TableDefinition> TablesAndLinkedTables => _tables.Concat(_tables.SelectMany(t => t.LinkedTables)).Distinct();

        public TableDefinition AddTableDefinition(string name, string label)
        {
            return AddTableDefinition(new TableDefinition(name) { Label = label });
        }

        /// <summary>
        /// True when the named table exists and takes the parameter.
        /// </summary>
        public bool ContainsTableAndParameter(string tableName, ParameterSimple parameter)
        {
            return Find(tableName)?.ParameterSets.Any(ps => ps.Parameters.Contains(parameter)) == true;
        }

        /// <summary>
        /// The table of that name, in any case; null when there is none.
        /// </summary>
        public TableDefinition Find(string tableName)
        {
            return TablesAndLinkedTables.FirstOrDefault(t => t.Name.EXT_AreSameLetters(tableName));
        }

        /// <summary>
        /// The parameters are shared by every request of a connector, so this holds a lock while it
        /// sets each one's CurrentValue from the request's query (ParameterSimple.ReadValue), checks
        /// the asked table's parameter sets (throwing the first broken rule) and runs copyValues, in
        /// which the connector copies the values out. An unknown table is left to the connector to answer.
        /// In a Batch request a parameter that the URL does not give is read from the first row (the
        /// connector reads each row's own values).
        /// </summary>
        public void ValidateAndUpdateParameterCurrentValuesThreadSafe(RequestPackage r, Action copyValues)
        {
            var query = r.QueryParams;
            var firstRow = r.AdditionalRequestInfo?.BatchParams?.FirstOrDefault();
            if (firstRow != null)
            {
                query = new NameValueCollection(firstRow);
                Helpers.Util.AddAcross(r.QueryParams, query);
            }
            lock (_tables)
            {
                foreach (var p in TablesAndLinkedTables.SelectMany(t => t.ParameterSets).SelectMany(ps => ps.Parameters))
                {
                    p.ReadValue(query);
                }
                var table = Find(r.TableName);
                table?.ParameterSets.ForEach(ps => ps.Validate(table.Name));
                copyValues();
            }
        }

        /// <summary>
        /// Find, as some connectors name it: TablesAndLinkedTables holds every table.
        /// </summary>
        public TableDefinition FindInTopLevelOrLinked(string tableName) => Find(tableName);
    }
}
