/*
 * Streams one or more DataTables into a web response in one format fixed at construction: QVX,
 * OData Atom, XML, JSON, HTML, TSV, CSV, or a raw pass-through of a single value. Callers call
 * Start to set the content type, then WriteTable once per table, then Finish to write the closing
 * text. The private writers emit headers only when given the first-call flag, so later tables add
 * rows under the first table's header. The first table, held in _dtFirst, fixes the column layout
 * for every later write, and the ensure and filter column lists reshape that layout before each
 * write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;

namespace APIConnectorEngine.Dalnebex.WebServer
{
    /// <summary>
    /// Implements ITableWriter and keeps state across WriteTable calls: the first-call flag, the
    /// first table and the JSON comma flag. One instance therefore belongs to one response.
    /// </summary>
    public class WebTableWriter : ITableWriter
    {
        private readonly IWebRequestAndResponse _reqAndResponse;
        private readonly ILogger _logger;
        private readonly string _connectorId;
        private readonly string _tableName;
        private readonly IList<string> _ensureColumns;
        private readonly IList<string> _filterColumns;
        /// <summary>
        /// The constructor always overwrites this value. It selects the content type in Start, the
        /// writer used for each table and the closing text in Finish.
        /// </summary>
        private readonly eResponseFormat _mode = eResponseFormat.Qvx;

        /// <summary>
        /// Stays true until the first WriteTable call completes. It drives header output, the
        /// OnBeforeFirstWrite callback, content type selection in raw mode and the choice between
        /// taking or copying the first table.
        /// </summary>
        private bool _isFirstTime = true;
        /// <summary>
        /// Set once a JSON batch with at least one row has been written, so a comma is placed only
        /// between non-empty batches.
        /// </summary>
        private bool _jsonRowsWritten;
        /// <summary>
        /// Holds the first table and keeps the column layout that every later table is mapped onto.
        /// Its rows are cleared and refilled on each later call.
        /// </summary>
        private DataTable _dtFirst;
        /// <summary>
        /// Counts WriteTable calls that finished without throwing, raw-mode writes included.
        /// </summary>
        private int _noWrites;
        /// <summary>
        /// A shared empty list that stands in for null ensure or filter arguments. This class only
        /// reads it.
        /// </summary>
        private static readonly IList<string> EMPTY_LIST = new List<string>();

        /// <summary>
        /// May be null. Only its OnBeforeFirstWrite callback is used, and that callback is checked
        /// for null before it is invoked.
        /// </summary>
        private readonly AdditionalProcessHttpRequestCfg _additionalProcessHttpRequestCfg;
        /// <summary>
        /// Row keys added to each non-raw table before it is written. Each key is used only when
        /// the keys before it are also set.
        /// </summary>
        internal string CurrentRowKey;
        internal string CurrentRowKey2;
        internal string CurrentRowKey3;

        internal int NoTableWrites => _noWrites;

        /// <summary>
        /// Null ensure and filter lists are replaced with the shared empty list, so WriteTable can
        /// read Count and Contains without null checks.
        /// </summary>
        public WebTableWriter(string connectorId, string tableName,
            IWebRequestAndResponse response, eResponseFormat mode, ILogger logger,
            AdditionalProcessHttpRequestCfg additionalProcessHttpRequestCfg, IList<string> ensureColumns = null,
            IList<string> filterColumns = null)
        {
            _connectorId = connectorId;
            _tableName = tableName;
            _additionalProcessHttpRequestCfg = additionalProcessHttpRequestCfg;
            _logger = logger;
            _mode = mode;
            _reqAndResponse = response;
            if (ensureColumns == null)
            {
                ensureColumns = EMPTY_LIST;
            }
            if (filterColumns == null)
            {
                filterColumns = EMPTY_LIST;
            }
            _ensureColumns = ensureColumns;
            _filterColumns = filterColumns;
        }

        /// <summary>
        /// Sets only the content type. SkipStandardFormat has no case here because raw writes pick
        /// their content type from the first table they receive.
        /// </summary>
        public void Start()
        {
            switch (_mode)
            {
                case eResponseFormat.OData:
                    _reqAndResponse.ContentType = "application/atom+xml";
                    break;
                case eResponseFormat.Qvx:
                    _reqAndResponse.ContentType = "text/xml+qvx";
                    break;
                case eResponseFormat.Xml:
                    _reqAndResponse.ContentType = "application/xml";
                    break;
                case eResponseFormat.Json:
                    _reqAndResponse.ContentType = "application/json";
                    break;
                case eResponseFormat.Html:
                    _reqAndResponse.ContentType = "text/html";
                    break;
                case eResponseFormat.TsvText:
                    _reqAndResponse.ContentType = "text/tab-separated-values";
                    break;
                case eResponseFormat.Csv:
                    _reqAndResponse.ContentType = "text/csv";
                    break;
            }
        }

        /// <summary>
        /// Writes the closing text that matches what the first WriteTable call opened. For QVX that
        /// is the single byte 28 after the last record; for the markup formats it is the root close
        /// tags; for JSON it is the bracket that closes the array opened in WriteJson. Raw and
        /// delimited output need no trailer.
        /// </summary>
        public void Finish()
        {
            switch (_mode)
            {
                case eResponseFormat.Qvx:
                    _reqAndResponse.WriteData(new byte[] { 28 });
                    break;
                case eResponseFormat.OData:
                    _reqAndResponse.WriteString("</feed>");
                    break;
                case eResponseFormat.Xml:
                    _reqAndResponse.WriteString("</rows>");
                    break;
                case eResponseFormat.Json:
                    _reqAndResponse.WriteString(Environment.NewLine + "]");
                    break;
                case eResponseFormat.Html:
                    _reqAndResponse.WriteString("</table></body></html>");
                    break;
                case eResponseFormat.TsvText:
                case eResponseFormat.Csv:
                case eResponseFormat.SkipStandardFormat:
                    // CSV has no tail/footers, its just text
                    //  Nothing (TSV)
                    break;
            }
        }

        /// <summary>
        /// Runs the configured callback only while _isFirstTime is still true. WriteTable calls it
        /// just before the first body write in both branches; in the raw branch this happens after
        /// the content type has been chosen.
        /// </summary>
        private void callOnBeforeFirstWrite()
        {
            if (_isFirstTime && _additionalProcessHttpRequestCfg != null &&
                _additionalProcessHttpRequestCfg.OnBeforeFirstWrite != null)
                _additionalProcessHttpRequestCfg.OnBeforeFirstWrite(_reqAndResponse);
        }

        /// <summary>
        /// Returns false only for a null table. It throws for a table with no columns, for a raw
        /// table of the wrong shape and for a mode that has no writer. Otherwise it prepares and
        /// writes the table, increments the write count and clears the first-call flag.
        /// </summary>
        public bool WriteTable(DataTable dt, AdditionalWriteTableInfo additionalWriteTableInfo)
        {
            if (additionalWriteTableInfo == null)
            {
                // Substituting the Empty instance lets the first-pass copy decision and the OData
                // count read IsOnlyOneTable and TotalNumberOfRows without null checks.
                additionalWriteTableInfo = AdditionalWriteTableInfo.Empty;
            }

            if (dt == null)
            {
                _logger.Warn(this, null, "WebTableWriter (ITableWriter.WriteTable) passed null datatable.");
                return false;
            }

            if (dt.Columns.Count == 0)
            {
                //  Garvovex throws an exception if you declare a LOAD (without parameters) and attempte to write an empty datatable (no columns)
                //  which will in fact happen in situation.  Therefore we throw an exception before hand.
                throw new DalnebexException(string.Format("No columns returned for {0}", getTableName(dt)));
            }

            // Raw mode: the table carries one cell whose value becomes the whole body. No header,
            // row key, column renaming or ensure/filter step applies.
            if (_mode == eResponseFormat.SkipStandardFormat)
            {
                if (dt.Rows.Count != 1)
                {
                    throw new DalnebexException("Raw table passed with " + dt.Rows.Count + " rows, should have 1");
                }
                // Both shape checks run on every call, not only the first. The value is then read
                // from row 0 of the named column.
                if (!dt.Columns.Contains(CONSTS.RAW_Table_Column_Name))
                {
                    throw new DalnebexException("Raw table passed without column named '" + CONSTS.RAW_Table_Column_Name + "'.");
                }
                var val = dt.Rows[0][CONSTS.RAW_Table_Column_Name];

                var mimeType = dt.EXT_GetRawDataMimeType();
                // The content type is decided only on the first write. The table's raw MIME type
                // wins. Without one, a byte array falls back to application/octet-stream, and a
                // string or other value leaves the content type that Start or the caller set.
                if (_isFirstTime)
                {
                    bool contentTypeRecieved = false;
                    if (!string.IsNullOrEmpty(mimeType))
                    {
                        _reqAndResponse.ContentType = mimeType;
                        contentTypeRecieved = true;
                    }
                    if (val is byte[])
                    {
                        if (!contentTypeRecieved)
                        {
                            _reqAndResponse.ContentType = "application/octet-stream";
                        }
                    }
                }

                callOnBeforeFirstWrite();
                // Byte arrays and strings are written directly. An Action<Stream> is handed the
                // response stream to write into itself. Any other value is written through
                // ToString.
                if (val is byte[])
                {
                    _reqAndResponse.WriteData((byte[])val);
                }
                else if (val is string)
                {
                    _reqAndResponse.WriteString((string)val);
                }
                else if (val is Action<System.IO.Stream>)
                {
                    ((Action<System.IO.Stream>)val)(_reqAndResponse.GetResponseStream);
                }
                else
                {
                    _reqAndResponse.WriteString(val.ToString());
                }
            }
            else
            {
                // Keys are passed in order of nesting, each with 0, to
                // ParallelRequestManager.AddRowKeyIfNotNull. rowKey2 is added only when rowKey is
                // set, and rowKey3 only when rowKey2 is set as well.
                if (CurrentRowKey != null)
                {
                    ParallelRequestManager.AddRowKeyIfNotNull(dt, CONSTS.ReservedParameterNames.rowKey, 0, CurrentRowKey);

                    if (CurrentRowKey2 != null)
                    {
                        ParallelRequestManager.AddRowKeyIfNotNull(dt, CONSTS.ReservedParameterNames.rowKey2, 0,
                            CurrentRowKey2);

                        if (CurrentRowKey3 != null)
                        {
                            ParallelRequestManager.AddRowKeyIfNotNull(dt, CONSTS.ReservedParameterNames.rowKey3, 0,
                                CurrentRowKey3);
                        }
                    }
                }

                //  we want to always ensure our columns do not have Garvovex file chars.
                foreach (DataColumn dc in dt.Columns)
                {
                    // Renaming happens on the incoming table before it is copied or compared. As a
                    // result, the name matching in later passes sees adjusted names on both sides.
                    dc.ColumnName = Helpers.EnsureColNameGarvovexCompatible(dc.ColumnName);
                }

                DataTable dtThis = null;
                if (_isFirstTime)
                {
                    // On the first pass we assign the first table
                    //  (but if there are other calls, we explicitly use the first copy - so table names dont need to be ensured)
                    if (additionalWriteTableInfo.IsOnlyOneTable)
                    {
                        //  Optimisation, no need to copy table if its the only one:
                        _dtFirst = dt;
                        dtThis = _dtFirst;
                    }
                    else
                    {
                        // A copy is taken because later calls clear and refill _dtFirst's rows.
                        // Without the copy, the caller's table would change after it was handed
                        // in.
                        _dtFirst = dt.Copy();
                        dtThis = _dtFirst;
                    }
                }
                else
                {
                    // Later tables are mapped onto the first table's columns. Matching names copy
                    // the value, columns found only in the new table are dropped, and first-table
                    // columns that the new table lacks keep their default value. For example,
                    // first columns A,B and a new table with B,C give rows with A empty, B copied
                    // and C discarded.
                    _dtFirst.Rows.Clear();
                    foreach (DataRow dr in dt.Rows)
                    {
                        DataRow drNew = _dtFirst.NewRow();
                        // The loop runs over _dtFirst's columns, not the new table's, so the first
                        // table's layout (including earlier ensure additions and filter removals)
                        // decides every written row.
                        foreach (DataColumn dc in _dtFirst.Columns)
                        {
                            string colName = dc.ColumnName;
                            if (dt.Columns.Contains(colName))
                            {
                                drNew[colName] = dr[colName];
                            }
                        }
                        //  (In QVX mode missing columns from the 2nd table are set to blank - in order to ensure all tables in the 
                        //     load have the same number of columns)
                        //  In OData mode, rows are agnostic to columns.
                        //  In XML mode, rows are agnostic to columns.
                        //  In JSON mode, rows are agnostic to columns.
                        //  In HTML mode, rows are also expected to be all the same - however given this is a visual mode only, its more of a diagnostic tool
                        //  In DelimitedText mode, there is no such issue.
                        _dtFirst.Rows.Add(drNew);
                    }
                    dtThis = _dtFirst;
                }
                //  To clarify, we put this AFTER the second pass gets the _dtFirst processed into the new datatable
                //    and apply it to dtThis, the table that is written, so the first datatable will always have at least as many columns
                foreach (var colName in _ensureColumns)
                {
                    // dtThis is always _dtFirst, so an ensured column persists in the layout for
                    // all later writes. An ensure column that is absent from a non-empty filter
                    // list is removed again by the filter step below.
                    if (!dtThis.Columns.Contains(colName))
                        dtThis.Columns.Add(colName);
                }

                // A non-empty filter list keeps only the named columns. Names are collected first
                // because removing from Columns while a foreach enumerates it would throw.
                if (_filterColumns.Count > 0)
                {
                    List<string> removeCols = new List<string>();
                    foreach (DataColumn dc in dtThis.Columns)
                    {
                        if (!_filterColumns.Contains(dc.ColumnName))
                        {
                            removeCols.Add(dc.ColumnName);
                        }
                    }
                    removeCols.ForEach(a => dtThis.Columns.Remove(a));
                }

                callOnBeforeFirstWrite();

                // Each writer receives the first-call flag so that headers and document openings
                // are written only once per response.
                switch (_mode)
                {
                    case eResponseFormat.Qvx:
                        WriteQvx(dtThis, _isFirstTime, _reqAndResponse);
                        break;
                    case eResponseFormat.Xml:
                        WriteXml(dtThis, _isFirstTime, _reqAndResponse);
                        break;
                    case eResponseFormat.Json:
                        WriteJson(dtThis, _isFirstTime, _reqAndResponse);
                        break;
                    case eResponseFormat.OData:
                        {
                            // The count prefers an explicit TotalNumberOfRows, then this table's
                            // row count when it is the only table, and otherwise no count. A
                            // single table of 25 rows with no total yields a count of 25. The
                            // count only reaches the output on the first call, where the feed
                            // header is written.
                            int? resultedCount = null;

                            if (additionalWriteTableInfo.TotalNumberOfRows.HasValue)
                            {
                                resultedCount = additionalWriteTableInfo.TotalNumberOfRows.Value;
                            }
                            else if (additionalWriteTableInfo.IsOnlyOneTable)
                            {
                                //  Here we count the number of results because in this table thats the only table in the request/response
                                resultedCount = dtThis.Rows.Count;
                            }

                            WriteOData(dtThis, _isFirstTime, _reqAndResponse, _logger, resultedCount);
                        }
                        break;
                    case eResponseFormat.Html:
                        WriteHTMLData(dtThis, _isFirstTime, _reqAndResponse);
                        break;
                    case eResponseFormat.TsvText:
                        WriteDelimitedTextFile(dtThis, _isFirstTime, _reqAndResponse, "\t",
                            DalnebexHelpers.CleanUpCellForTSVFile);
                        break;
                    case eResponseFormat.Csv:
                        WriteDelimitedTextFile(dtThis, _isFirstTime, _reqAndResponse, ",", DalnebexHelpers.CleanUpCellForCSVFile);
                        break;
                    default:
                        // SkipStandardFormat never reaches this switch because it is handled
                        // above. Any other unlisted mode throws after the OnBeforeFirstWrite
                        // callback has already run.
                        throw new APIConnectorException("Unsupported mode " + _mode, this);
                }
            }
            // Both updates happen only after the write completes without throwing.
            _noWrites++;
            _isFirstTime = false;
            return true;
        }


        /// <summary>
        /// Emits the page head, the table start and a bold header row only on the first call. Later
        /// calls add data rows only, so all rows sit in one table that Finish closes. Each row is
        /// sent as its own string, and every cell is HTML-encoded, including non-string values
        /// converted with Convert.ToString.
        /// </summary>
        private void WriteHTMLData(DataTable dt, bool isFirstTime, IWebRequestAndResponse response)
        {
            StringBuilder sb = new StringBuilder();

            if (isFirstTime)
            {
                sb.Append("<html><head><title>" + Helpers.Web.HtmlEncode(getTableName(dt)) + "</title>" + Environment.NewLine +
                          @"<META HTTP-EQUIV=""Pragma"" CONTENT=""no-cache"">" +
                          @"<META HTTP-EQUIV=""Expires"" CONTENT=""-1"">" + @"</head>" +
                          @"<body><table border='1' style='font-family:verdana; font-size:10px'>");
            }
            DataColumnCollection columns = dt.Columns;
            if (isFirstTime)
            {
                sb.Append(@"<tr>");
                foreach (DataColumn dc in columns)
                {
                    sb.Append("<td><strong>" + Helpers.Web.HtmlEncode(dc.ColumnName) + @"</strong></td>");
                }
                sb.Append("</tr>");
            }
            sb.Append(Environment.NewLine);
            response.WriteString(sb.ToString());
            sb.Clear();
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append(@"<tr>");
                sb.Append(Environment.NewLine);
                foreach (DataColumn dc in columns)
                {
                    sb.Append(@"<td>");
                    object val = dr[dc];
                    if (val is string)
                    {
                        sb.Append(Helpers.Web.HtmlEncode((string)val));
                    }
                    else
                    {
                        sb.Append(Helpers.Web.HtmlEncode(Convert.ToString(val)));
                    }
                    sb.Append(@"</td>");
                }
                sb.Append(Environment.NewLine);
                sb.Append(@"</tr>");
                response.WriteString(sb.ToString());
                sb.Clear();
            }
            response.WriteString(sb.ToString());
        }

        /// <summary>
        /// Builds an Atom feed. The XML declaration, feed element, title, update time and optional
        /// m:count are written only on the first call. After that comes one entry per row, with
        /// each column written as a d: property element named after the column.
        /// </summary>
        private void WriteOData(DataTable dt, bool isFirstTime, IWebRequestAndResponse response, ILogger logger, int? totalNumberOfRows)
        {
            StringBuilder sb = new StringBuilder();

            if (isFirstTime)
            {
                string atomHeader = @"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes""?>" + Environment.NewLine +
                    @"<!--" + getTableName(dt) + "-->" + Environment.NewLine +
                    @"<feed xmlns:d=""http://schemas.microsoft.com/ado/2007/08/dataservices"" xmlns:m=""http://schemas.microsoft.com/ado/2007/08/dataservices/metadata"" xmlns=""http://www.w3.org/2005/Atom"">" + Environment.NewLine +
                    "<title type=\"text\">" + getTableName(dt) + "</title>" + Environment.NewLine +
                    "<updated>" + DateTime.UtcNow.EXT_ToStringInvariant("yyyy-MM-ddTHH:mm:ssZ") + "</updated>";
                sb.Append(atomHeader);

                if (totalNumberOfRows.HasValue)
                {
                    sb.Append(string.Format(
                        @"<m:count>{0}</m:count>"
                        , totalNumberOfRows.Value));
                }
            }

            // On later calls the builder is still empty here, so this write sends nothing.
            response.WriteString(sb.ToString());
            sb.Clear();

            string entryTemplate =
                "<entry>" + Environment.NewLine +
                @"<id>http://services.odata.org/OData/OData.svc/[PLURAL_TOKEN]([ELEMENT_ID])</id>" + Environment.NewLine +
                "<title />" + Environment.NewLine +
                @"<updated>" + DateTime.UtcNow.EXT_ToStringInvariant("yyyy-MM-ddTHH:mm:ssZ") + "</updated>" + Environment.NewLine +
                "<author><name /></author>" + Environment.NewLine +
                "<content type=\"application/xml\">" + Environment.NewLine +
                "<m:properties>";
            // The template's id points at a collection named after the product, with each row's
            // own key placed where [ELEMENT_ID] stands.
            entryTemplate = entryTemplate.Replace("[PLURAL_TOKEN]", CONSTS.ProductNameNoSpaces + "Rows");
            entryTemplate = entryTemplate.Replace("[SINGULAR_TOKEN]", CONSTS.ProductNameNoSpaces + "Row");

            foreach (DataRow dr in dt.Rows)
            {
                sb.Append(Environment.NewLine);
                // Each entry gets a new Guid in its id, so the ids differ between two responses
                // for the same data.
                string entryText = entryTemplate.Replace("[ELEMENT_ID]", (Guid.NewGuid()).ToString());
                sb.Append(entryText);
                foreach (DataColumn dc in dt.Columns)
                {
                    sb.Append(Environment.NewLine);
                    string colName = dc.ColumnName;
                    string colValue = dr[dc].ToString();
                    //  Replace invalid chars first!
                    colValue = colValue.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
                    colValue = Helpers.Xml.CleanInvalidXmlChars(colValue);

                    // Columns without a tag are written as untyped text. Tagged columns get an Edm
                    // type attribute chosen from the tag's DataType, and data types not listed
                    // below fall through to the untyped element after the switch.
                    DataColumnTag dct = dc.EXT_GetDataColumnTag();

                    if(dct == null)
                    {
                        sb.Append(string.Format(@"<d:{0}>{1}</d:{0}>", colName, colValue));
                        continue;
                    }

                    switch (dct.DataType)
                    {
                        case eDataType.DateTime:
                            string value = colValue;
                            DateTime? dtParsed = null;
                            string format = dct.DateFormat;
                            // Values that the tag treats as null become an empty Edm.DateTime
                            // element, and no parse is attempted.
                            if (dct.IsValueNull(colValue))
                            {
                                sb.Append(string.Format(@"<d:{0} m:type=""Edm.DateTime"">{1}</d:{0}>", colName, ""));
                                continue;
                            }

                            try
                            {
                                // With a DateFormat, the text must match it exactly under en-US
                                // culture; without one, DateTime.Parse uses the current culture. A
                                // failed parse is logged, a warning follows, and the escaped
                                // original text is written unchanged.
                                if (!string.IsNullOrEmpty(format))
                                {
                                    dtParsed =  DateTime.ParseExact(colValue, format, new CultureInfo("en-US"));
                                }
                                else
                                {
                                    dtParsed = DateTime.Parse(colValue);
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Error(typeof(DalnebexHelpers), ex, "Error parsing " + colValue + " to DateTime using " + format);
                            }
                            if (dtParsed != null)
                            {
                                // The written value has no time zone suffix, unlike the feed's own
                                // updated stamp.
                                value = dtParsed.Value.EXT_ToStringInvariant("yyyy-MM-ddTHH:mm:ss");
                            }
                            else
                            {
                                logger.Warn(typeof(DalnebexHelpers), null, "No date value found.");
                            }
                            sb.Append(string.Format(@"<d:{0} m:type=""Edm.DateTime"">{1}</d:{0}>", colName, value));
                            continue;
                        case eDataType.Int:
                            sb.Append(string.Format(@"<d:{0} m:type=""Edm.Int32"">{1}</d:{0}>", colName, colValue));
                            continue;
                        case eDataType.Double:
                            sb.Append(string.Format(@"<d:{0} m:type=""Edm.Double"">{1}</d:{0}>", colName, colValue));
                            continue;
                        case eDataType.Boolean:
                            // Only a case-insensitive match of true becomes true. For example,
                            // True or TRUE give true, while 1 or yes give false.
                            string boolValue = "false";
                            if ((colValue != null) && (String.Compare(colValue, "true", true) == 0))
                            {
                                boolValue = "true";
                            }
                            sb.Append(string.Format(@"<d:{0} m:type=""Edm.Boolean"">{1}</d:{0}>", colName, boolValue));
                            continue;
                    }
                    sb.Append(string.Format(@"<d:{0}>{1}</d:{0}>", colName, colValue));
                }
                sb.Append(Environment.NewLine);

                sb.Append("</m:properties>" +
           "</content>" +
       "</entry>" + Environment.NewLine);
                response.WriteString(sb.ToString());
                sb.Clear();
            }
            response.WriteString(sb.ToString());
        }

        /// <summary>
        /// Opens the array on the first call even when that table is empty, so an all-empty result
        /// still ends up as [ ] after Finish. The rows of each non-empty table are spliced into
        /// that one array. A comma goes before a batch only when an earlier batch had rows, so
        /// tables of 2, 0 and 1 rows give the two rows, then a comma, then the single row.
        /// </summary>
        private void WriteJson(DataTable dt, bool isFirstTime, IWebRequestAndResponse response)
        {
            if (isFirstTime)
            {
                response.WriteString("[" + Environment.NewLine);
            }
            if (dt.Rows.Count == 0)
            {
                return;
            }
            if (_jsonRowsWritten)
            {
                response.WriteString(",");
            }
            _jsonRowsWritten = true;

            string json = Helpers.Json.DataTableToJson(dt);

            response.WriteString(json.Substring(1, json.Length - 2)); // remove first and last bracket
        }

        /// <summary>
        /// Writes the declaration, a comment holding the table name and the rows root only on the
        /// first call; Finish closes that root. Each row becomes a row element with one child per
        /// column, named after the column, and values are escaped as in WriteOData.
        /// </summary>
        private void WriteXml(DataTable dt, bool isFirstTime, IWebRequestAndResponse response)
        {
            StringBuilder sb = new StringBuilder();

            if (isFirstTime)
            {
                sb.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes""?>" + Environment.NewLine);
                sb.Append(@"<!--" + getTableName(dt) + "-->" + Environment.NewLine);
                sb.Append("<rows>" + Environment.NewLine);
            }
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append("<row>");
                foreach (DataColumn dc in dt.Columns)
                {
                    string colValue = dr[dc].ToString();
                    colValue = colValue.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
                    sb.Append(string.Format(@"<{0}>{1}</{0}>", dc.ColumnName, colValue));
                }
                sb.Append(Environment.NewLine);
                sb.Append("</row>");
                sb.Append(Environment.NewLine + Environment.NewLine);
                response.WriteString(sb.ToString());
                sb.Clear();
            }
            response.WriteString(sb.ToString());
        }

        private void WriteQvxError(string error, IWebRequestAndResponse response)
        {
            response.WriteString(
                @"<?xml version=""1.0""?><QvxReply><Result>QVX_UNKNOWN_ERROR</Result><ErrorMessage>This is the error detail.</ErrorMessage></QvxReply>");
        }

        /// <summary>
        /// The first call writes an XML table header that describes every column as zero-terminated
        /// text, followed by one zero byte. Every row then starts with the byte 30, and each value
        /// follows as UTF-8 text ending in a zero byte. The header's column count and order
        /// therefore have to match every later table, which the _dtFirst mapping in WriteTable
        /// provides.
        /// </summary>
        private void WriteQvx(DataTable dt, bool isFirstTime, IWebRequestAndResponse response)
        {
            // new byte[1] holds a single zero byte. It is used both after the header and after
            // each value.
            byte[] separator = new byte[1];
            byte[] startRecord = { 30 };
            StringBuilder sb = new StringBuilder();
            if (isFirstTime)
            {
                string tableName = getTableName(dt);
                string header = @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>" +
                                @"<QvxTableHeader>" +
                                @"<MajorVersion>1</MajorVersion>" +
                                @"<MinorVersion>0</MinorVersion>" +
                                @"<CreateUtcTime>" + DateTime.UtcNow.EXT_ToStringInvariant("yyyy-MM-dd HH:mm:ss") +
                                @"</CreateUtcTime>" +
                                "<TableName>" + tableName + "</TableName>" +
                                @"<UsesSeparatorByte>true</UsesSeparatorByte>" +
                                @"<BlockSize>0</BlockSize>" +
                                @"<Fields>";
                sb.Append(header);
                string fieldHeaderTemplate = @"<QvxFieldHeader>" +
                                             @"<FieldName>{0}</FieldName>" +
                                             @"<Type>QVX_TEXT</Type>" +
                                             @"<Extent>QVX_ZERO_TERMINATED</Extent>" +
                                             @"<NullRepresentation>QVX_NULL_NEVER</NullRepresentation>" +
                                             @"<LittleEndian>false</LittleEndian>" +
                                             @"<CodePage>65001</CodePage>" +
                                             @"<ByteWidth>0</ByteWidth>" +
                                             @"<FixPointDecimals>0</FixPointDecimals>" +
                                             @"<FieldFormat><Type>UNKNOWN</Type><nDec>0</nDec><UseThou>0</UseThou><Fmt></Fmt><Dec></Dec><Thou></Thou></FieldFormat>" +
                                             @"<BigEndian>false</BigEndian>" +
                                             @"</QvxFieldHeader>";
                foreach (DataColumn dc in dt.Columns)
                {
                    sb.Append(string.Format(fieldHeaderTemplate, dc.ColumnName));
                }
                sb.Append(@"</Fields></QvxTableHeader>");
                response.WriteString(sb.ToString());
                // This byte closes the header before any record is written.
                response.WriteData(separator);
            }

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                foreach (DataRow dr in dt.Rows)
                {
                    ms.Write(startRecord, 0, 1);
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // Every value is written as text through ToString, and DBNull gives an
                        // empty string, so typed columns and nulls all go out as plain strings.
                        byte[] t = Encoding.UTF8.GetBytes(dr[dc].ToString());
                        ms.Write(t, 0, t.Length);
                        ms.Write(separator, 0, 1);
                    }
                }
                // All rows of one call are buffered in memory and sent in a single write.
                response.WriteData(ms.ToArray());
            }
        }

        /// <summary>
        /// Writes a header line of column names on the first call, then one line per row with cells
        /// joined by the delimiter. Each cell is converted to text and passed through the optional
        /// cleaner, which WriteTable supplies separately for TSV and CSV.
        /// </summary>
        private static void WriteDelimitedTextFile(DataTable dt, bool isFirstTime, IWebRequestAndResponse response, string delimiter, Func<string, string> stringCleanerFunc = null)
        {
            StringBuilder sb = new StringBuilder();

            int n = 0;
            DataColumnCollection columns = dt.Columns;
            int ncols = columns.Count;

            if (isFirstTime)
            {
                foreach (DataColumn dc in columns)
                {
                    string col = dc.ColumnName;
                    sb.Append(col);
                    n++;
                    // n counts the columns written so far, so no delimiter trails the last one.
                    // With three columns, delimiters follow only the first and second.
                    if (n < ncols)
                    {
                        sb.Append(delimiter);
                    }
                }
                sb.Append(Environment.NewLine);
                response.WriteString(sb.ToString());
                sb.Clear();
            }

            int nRows = 0;
            foreach (DataRow dr in dt.Rows)
            {
                n = 0;
                foreach (DataColumn dc in columns)
                {
                    // A null value becomes an empty string. DBNull reaches the ToString branch,
                    // which also yields an empty string.
                    object val = dr[dc.ColumnName];
                    string s = "";
                    if (val is string)
                    {
                        s = ((string)val);
                    }
                    else if (val != null)
                    {
                        s = val.ToString();
                    }

                    if (stringCleanerFunc != null)
                    {
                        s = stringCleanerFunc(s);
                    }

                    sb.Append(s);
                    n++;
                    if (n < ncols)
                    {
                        sb.Append(delimiter);
                    }
                }
                sb.Append(Environment.NewLine);
                nRows++;
                // Don't flush for each row.
                if (nRows > 9)
                {
                    response.WriteString(sb.ToString());
                    sb.Clear();
                    nRows = 0;
                }
            }
            response.WriteString(sb.ToString());
        }

        /// <summary>
        /// Prefers the table's own name. Otherwise it builds
        /// ProductNameNoSpaces:connectorId.tableName from the constructor values. The result is
        /// used in the QVX, OData, XML and HTML headers and in the no-columns error.
        /// </summary>
        private string getTableName(DataTable dt)
        {
            if (!string.IsNullOrEmpty(dt.TableName))
            {
                return dt.TableName;
            }
            return CONSTS.ProductNameNoSpaces + ":" + _connectorId + "." + _tableName;
        }
    }
}
