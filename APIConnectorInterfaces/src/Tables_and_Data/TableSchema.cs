using System.Collections.Generic;
using System.Linq;

namespace APIConnectorInterfaces.Tables_and_Data
{
    /// <summary>
    /// What is to happen when a table's rows differ from its declared columns: an error, nothing,
    /// or a warning. The other names are the connectors' own spellings.
    /// </summary>
    public enum eSchemaErrorMode
    {
        Error,
        Ignore,
        Warn,
        ErrorIfExtraDataFound = Error, ExceptionIfSelMissing = Error, Fail = Error, Fixed = Error, SchemaMustMatchExactly = Error,
        THROW = Error, ThrowError = Error, ThrowErrorResult = Error, ThrowExceptions = Error,
        IgnoreExtraData = Ignore, AllowMissingSelectedColumns = Ignore, CreateFirstColumnIfNeeded = Ignore,
        WarnNormally = Warn,
    }

    /// <summary>
    /// Whether a table has exactly its declared columns or may add those its rows bring.
    /// </summary>
    public enum eSchemaColumnMode
    {
        Exact,
        AddIfNotPresent,
        ColumnCountMustMatchExactly = Exact, EXACTLY = Exact, StrictColumns = Exact, SubsetExactOrder = Exact,
        AdditiveOnly = AddIfNotPresent, AllowAdditionalColumns = AddIfNotPresent, Append = AddIfNotPresent, Union = AddIfNotPresent,
    }

    public class TableColumn
    {
        public TableColumn(string name, eDataType type = eDataType.String)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public eDataType Type { get; }
    }

    /// <summary>
    /// The columns a table declares, for user interfaces and load scripts to know before a request.
    /// </summary>
    public class TableSchema
    {
        public TableSchema(IEnumerable<TableColumn> columns, eSchemaErrorMode errorMode, eSchemaColumnMode columnMode, string description = null)
        {
            Columns = columns.ToList();
            ErrorMode = errorMode;
            ColumnMode = columnMode;
            Description = description;
        }

        public IList<TableColumn> Columns { get; }
        public eSchemaErrorMode ErrorMode { get; }
        public eSchemaColumnMode ColumnMode { get; }
        public string Description { get; }

        /// <summary>
        /// An empty table with these columns, each tagged with its type.
        /// </summary>
        public System.Data.DataTable CreateDataTable()
        {
            var dt = new System.Data.DataTable();
            foreach (var column in Columns)
            {
                dt.Columns.Add(column.Name, typeof(object)).EXT_SetDataColumnTag(column.Type, null);
            }
            return dt;
        }
    }
}
