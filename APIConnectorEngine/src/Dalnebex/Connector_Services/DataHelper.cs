/*
 * Turns selectors, JSON, XML and delimited text into DataTables, and adds, removes or fills table
 * columns. JSON is first converted to an XmlDocument under a "DATA" root element. That document is
 * then either read whole through DataSet.ReadXml, or narrowed by an XPath and flattened node by
 * node into columns named by joining element and attribute names with underscores. Selector-driven
 * conversion builds one object-typed column per selector and fills each cell by evaluating that
 * selector against the node. The logger is the only instance state, and it is handed to XPath
 * selectors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace APIConnectorEngine.Dalnebex.Connector_Services
{
    public class DataHelper : IDataHelper
    {
        // ReSharper disable InconsistentNaming
        private readonly ILogger _logger;
        /// <summary>
        /// With no logger supplied a DummyLogger is used, so _logger is never null when XPath
        /// selectors receive it.
        /// </summary>
        public DataHelper(ILogger logger = null)
        {
            if (logger == null)
            {
                logger = new DummyLogger();
            }
            _logger = logger;
        }

        /// <summary>
        /// If contains, remove
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="colNames"></param>
        public void RemoveColumns(DataTable dt, params string[] colNames)
        {
            // A null table or null name list is a no-op, and names the table lacks are skipped, so
            // repeating a call changes nothing.
            if (dt == null || colNames == null)
            {
                return;
            }
            DataColumnCollection cols = dt.Columns;
            foreach (string colName in colNames)
            {
                if (cols.Contains(colName))
                {
                    cols.Remove(colName);
                }
            }
        }
        /// <summary>
        /// Existing columns are left untouched; missing names are added as string-typed columns,
        /// which is the DataColumnCollection.Add(string) default.
        /// </summary>
        public void EnsureTableHasColumns(DataTable dt, params string[] colNames)
        {
            if (dt == null)
            {
                return;
            }
            DataColumnCollection cols = dt.Columns;
            foreach (string colName in colNames)
            {
                if (!cols.Contains(colName))
                {
                    cols.Add(colName);
                }
            }
        }
        /// <summary>
        /// Columns follow the selector order and are typed object so cells can hold strings or
        /// nodes; when addDefaultRow is set, the table gets exactly one row whose cells are all
        /// DBNull.
        /// </summary>
        public DataTable CreateDataTable(IEnumerable<Selector> sels, bool addDefaultRow)
        {
            DataTable res = new DataTable();
            foreach (Selector sel in sels)
            {
                DataColumn col = res.Columns.Add(sel.Name, typeof(object));
                if (sel.Type != null)
                {
                    col.EXT_SetDataColumnTag(sel.Type.Value, sel.FormatString, sel.Description);
                }
                if (sel.Renderer != null)
                {
                    col.EXT_SetDataColumnRenderer(sel.Renderer);
                }
            }
            if (addDefaultRow)
            {
                res.Rows.Add(res.NewRow());
            }
            return res;
        }


        public DataTable CreateEmptyDataTable(params string[] colNames)
        {
            DataTable dt = new DataTable();
            var dtCols = dt.Columns;
            foreach (string s in colNames)
            {
                dtCols.Add(s);
            }
            return dt;
        }

        /// <summary>
        /// Only columns whose names are keys in the dictionary get tagged, with the data type and
        /// date format but no description.
        /// </summary>
        public void SetKnownColumnTypes(DataTable dt, Dictionary<string, DataTypeInfo> columnNameToDataTypeInfo)
        {
            foreach (DataColumn dataColumn in dt.Columns)
            {
                if (columnNameToDataTypeInfo.ContainsKey(dataColumn.ColumnName))
                {
                    var dataTypeInfo = (DataTypeInfo) columnNameToDataTypeInfo[dataColumn.ColumnName];
                    dataColumn.EXT_SetDataColumnTag(dataTypeInfo.DataType, dataTypeInfo.DateFormat);
                }
            }
        }

        /// <summary>
        /// The root element is always named "DATA", and the key patcher is passed straight through
        /// to Json.JsonToXml.
        /// </summary>
        public XmlDocument ConvertJsonToXml(string json, Func<string, string> troublesomeJSONKeyPatcher)
        {
            return Json.JsonToXml(json, "DATA", troublesomeJSONKeyPatcher);
        }

        /// <summary>
        /// Reachable only through IDataHelper. For example, jsonProp "items" and json "[1,2]" give
        /// "{items: [1,2]}", with the property name neither quoted nor escaped; a null or empty
        /// jsonProp returns json unchanged.
        /// </summary>
        string IDataHelper.ConvertToJsonObject(string json, string jsonProp)
        {
            //Just wrap in object with given property
            if (!String.IsNullOrEmpty(jsonProp))
            {
                json = "{" + jsonProp + ": " + json + "}";
            }
            return json;
        }

        public string EncodeJsString(string s)
        {
            return EncodeJsStringStatic(s);
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public static string EncodeJsStringStatic(string s)
        {
            if (s == null) return null;
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        int i = c;
                        if (i < 32 || i > 127)
                        {
                            sb.AppendFormat("\\u{0:X04}", i);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
        public DataTable ConvertJsonToDataTable(string json, Func<string, string> troublesomeJSONKeyPatcher)
        {
            // A null XPath selects the whole-document path.
            return ConvertJsonToDataTable(json, null, troublesomeJSONKeyPatcher);
        }

        public DataTable ConvertJsonToDataTable(string json, string xPathToTable, Func<string, string> troublesomeJSONKeyPatcher)
        {
            DataTable dt = null;
            // Without an XPath, DataSet.ReadXml infers the tables and only the first is kept, with
            // an empty table if none was inferred. With an XPath, the matched nodes are flattened
            // by processNode instead.
            if (xPathToTable == null)
            {
                XmlDocument xml = ConvertJsonToXml(json, troublesomeJSONKeyPatcher);
                dt = ConvertXmlDocToDataTable(xml) ?? new DataTable();
            }
            else
            {
                XmlDocument xml = ConvertJsonToXml(json, troublesomeJSONKeyPatcher);
                XmlNodeList nl = xml.SelectNodes(xPathToTable);
                dt = ConvertToDataTable(nl.Cast<XmlNode>());
            }
            // Revert any Xml names into their original names
            foreach (DataColumn column in dt.Columns)
            {
                // Runs on both branches; on the XPath branch ConvertToDataTable has already
                // replaced '-' with '_' before this renaming.
                column.ColumnName = Json.RemoveAnyXmlSpecificNaming(column.ColumnName);
            }
            return dt;
        }

        public DataTable ConvertXmlDocToDataTable(XmlDocument doc)
        {
            DataSet ds = new DataSet();

            var xrs = new XmlReaderSettings();
            // A document carrying a DTD makes the reader throw instead of processing the DTD.
            xrs.DtdProcessing = DtdProcessing.Prohibit;

            using (var reader = XmlReader.Create(new XmlNodeReader(doc.DocumentElement), xrs))
            {
                ds.ReadXml(reader);
                reader.Close();
            }
            // ReadXml can infer several related tables from nested elements; only Tables[0] is
            // returned, and null means nothing was inferred.
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            return null;
        }
        //Helper method to convert Xml Nodelist to DataTable
        public DataTable ConvertToDataTable(XmlNodeList nodeList)
        {
            return ConvertToDataTable(nodeList.Cast<XmlNode>().ToList());
        }
        /// <summary>
        /// One row per node, with columns created as names are first met, so earlier rows keep
        /// DBNull in columns that only later nodes introduce. A null sequence gives a table with no
        /// columns and no rows.
        /// </summary>
        public DataTable ConvertToDataTable(IEnumerable<XmlNode> nodes)
        {
            if (nodes == null)
            {
                nodes = Enumerable.Empty<XmlNode>();
            }

            DataTable dt = new DataTable();
            foreach (XmlNode mnode in nodes)
            {
                DataRow newRow = dt.NewRow();
                processNode(dt, newRow, mnode);
                dt.Rows.Add(newRow);
            }
            // Remove any Xml specific naming
            foreach (DataColumn column in dt.Columns)
            {
                // For example "first-name" becomes "first_name".
                column.ColumnName = column.ColumnName.Replace("-", "_");
            }
            return dt;
        }

        
        public DataTable ConvertToDataTable(XmlNodeList nodeList, IEnumerable<Selector> selectors,
            XmlNamespaceManager xmlNamespaceManager)
        {
            IEnumerable<XmlNode> nodes = nodeList.Cast<XmlNode>();
            return ConvertToDataTable(nodes, selectors, xmlNamespaceManager);
        }

        public DataTable ConvertToDataTable(IEnumerable<XmlNode> nodes, IEnumerable<Selector> selectors,
            XmlNamespaceManager xmlNamespaceManager)
        {
            // With no selectors the structural flattening is used and the namespace manager is
            // ignored.
            if (selectors == null)
            {
                return ConvertToDataTable(nodes);
            }

            if (nodes == null)
            {
                nodes = Enumerable.Empty<XmlNode>();
            }

            DataTable dt = new DataTable();
            foreach (Selector sel in selectors)
            {
                DataColumn col = dt.Columns.Add(sel.Name, typeof(object));
                if (sel.Type != null)
                {
                    col.EXT_SetDataColumnTag(sel.Type.Value, sel.FormatString, sel.Description);
                }
                if (sel.Renderer != null)
                {
                    col.EXT_SetDataColumnRenderer(sel.Renderer);
                }
            }
            // Each node yields one row, and its selectors are evaluated in the same order the
            // columns were created.
            foreach (XmlNode node in nodes)
            {
                DataRow dr = dt.NewRow();
                foreach (var sel in selectors)
                {
                    // Using try/catch while selecting the value because some error occurs for some reason, and we need to know how to deal
                    //  with it in the future. 
                    // In a couple of cases, we have set error messages in the selectors
                    try
                    {
                        // A non-empty override message fills the cell without evaluating the
                        // selector, and continue moves on to the next selector.
                        if (!String.IsNullOrEmpty(sel.DeprecatedOverrideMessage))
                        {
                            dr[sel.Name] = sel.DeprecatedOverrideMessage;
                            continue;
                        }
                        {
                            // A selector that is neither SelectorXPath nor SelectorFunction leaves
                            // its cell DBNull.
                            if (sel is SelectorXPath)
                            {
                                string val = ((SelectorXPath)sel).GetValue(_logger,node, xmlNamespaceManager);
                                // Note: when XPath is faulty we get an empty string in return
                                dr[sel.Name] = val;
                            }
                            else if (sel is SelectorFunction)
                            {
                                var self = sel as SelectorFunction;
                                dr[sel.Name] = self.GetValue(node, xmlNamespaceManager); // may return XMLNode
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception message becomes the cell value, so one failing selector
                        // neither drops the row nor stops the table.
                        dr[sel.Name] = ex.Message;
                    }
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>
        /// Walks child elements, naming columns by joining ancestor names with '_'. A repeated
        /// non-leaf name at the same level adds the current row and continues on a copy. For
        /// example,
        /// &lt;order&gt;&lt;id&gt;1&lt;/id&gt;&lt;item&gt;&lt;sku&gt;A&lt;/sku&gt;&lt;/item&gt;&lt;item&gt;&lt;sku&gt;B&lt;/sku&gt;&lt;/item&gt;&lt;/order&gt;
        /// sets item_sku=A, then adds the row (id 1, A) and returns a clone overwritten to B, which
        /// FlattenToDataTable adds as a second row.
        /// </summary>
        private static DataRow BuildRowRecursive(string parentNodeName, XmlNode node, DataTable dt, DataRow row)
        {
           // Both counters are local to one level of recursion, so a name repeated under different
           // parents is not treated as a repeat.
           var leaves = new Dictionary<string, int>();
        var nds = new Dictionary<string, int>();
            foreach (XmlNode child in node.ChildNodes)
            {
                string childName = string.IsNullOrEmpty(parentNodeName) ? child.Name : parentNodeName + "_" + child.Name;

                // A leaf is an element with no children or with a single text child; attributes
                // are not read here.
                if (!child.HasChildNodes || (child.ChildNodes.Count == 1 && child.ChildNodes[0].NodeType == XmlNodeType.Text))
                {
                    AddLeaf(dt, childName, child, row, leaves);
                }
                else
                {
                    // Only the second and later occurrences of a group name split the row; the
                    // first one fills the current row in place.
                    if (nds.ContainsKey(childName) && nds[childName] > 0)
                    {
                        dt.Rows.Add(row);
                        row = BuildRowRecursive(childName, child, dt, CloneRow(dt, row));
                    }
                    else
                    {
                        row = BuildRowRecursive(childName, child, dt, row);
                    }
                    Add(nds, childName);
                }
            }
            return row;
        }
        
        /// <summary>
        /// A name new to the table becomes a column. An existing column is reused for the first
        /// occurrence at this level, while a second occurrence of, say, "tag" writes to "tag_2".
        /// The count is then recorded under the name actually written.
        /// </summary>
        private static void AddLeaf(DataTable dt, string childName, XmlNode child, DataRow row, Dictionary<string, int> leaves)
        {
            //Avoid duplicates in headers
            if (dt.Columns.Contains(childName))
            {
                if (leaves.ContainsKey(childName) && leaves[childName] > 0)
                {
                    // This will only work for up to two of the same name, it looks like a design flaw
                    childName = childName + "_" + (leaves[childName] + 1);
                    if (!dt.Columns.Contains(childName))
                    {
                        dt.Columns.Add(childName);
                    }
                }
            }
            else
            {
                dt.Columns.Add(childName);
            }
            // InnerText gives an empty string for an empty element, so leaves never store DBNull.
            row[childName] = child.InnerText;
            Add(leaves, childName);
        }

        /// <summary>
        /// Copies every column present at the moment of cloning; the clone is not attached to the
        /// table until it is added.
        /// </summary>
        private static DataRow CloneRow(DataTable dt, DataRow row)
        {
            DataRow clone = dt.NewRow();
            foreach (object col in dt.Columns)
            {
                string s = col.ToString();
                clone[s] = row[s];
            }
            return clone;
        }

        private static void Add(Dictionary<string, int> nodeDictionary, string childNodeName)
        {
            // Manage Dictionary of nodes
            if (nodeDictionary.ContainsKey(childNodeName))
            {
                nodeDictionary[childNodeName]++;
            }
            else
            {
                nodeDictionary.Add(childNodeName, 1);
            }
        }

        /// <summary>
        /// Each top-level node starts a fresh row; repeated nested groups may already have added
        /// extra rows before the final row is added here.
        /// </summary>
        public DataTable FlattenToDataTable(IEnumerable<XmlNode> nodes)
        {
            DataTable dt = new DataTable();
            foreach (XmlNode node in nodes)
            {
                var row = BuildRowRecursive("", node, dt, dt.NewRow());
                dt.Rows.Add(row);
            }
            return dt;
        }


        /// <summary>
        /// A missing column makes this a no-op; otherwise every existing row gets the same value.
        /// </summary>
        public void SetAllRowValues(DataTable dt, string columnName, object columnValue)
        {
            if (!dt.Columns.Contains(columnName))
            {
                return;
            }
            foreach (DataRow dr in dt.Rows)
            {
                dr[columnName] = columnValue;
            }
        }
        // Iterator - A node has attributes and child
        private void processNode(DataTable dt, DataRow dr, XmlNode node)
        {
            // Flattens one node's children into a single row. For <row><name
            // first="A">x</name><addr><city>Oslo</city></addr></row> this gives name_first=A,
            // name=x and addr_city=Oslo, with no addr column. A child whose element children all
            // have element children of their own, such as addr holding geo holding lat, gets both
            // addr_geo_lat and an addr column holding its whole InnerText.
            foreach (XmlNode n in node)
            {
                // Current node name
                string nName = n.Name;
                bool isProcessed = false;
                // Add attributes
                if (n.Attributes != null)
                {
                    foreach (XmlAttribute at in n.Attributes)
                    {
                        string headerName = nName + "_" + at.Name;
                        if (dt.Columns[headerName] == null)
                        {
                            dt.Columns.Add(headerName);
                        }
                        dr[headerName] = at.Value;
                    }
                }
                // Check for child nodes.
                foreach (XmlNode nChild in n.ChildNodes)
                {
                    if (nChild is XmlElement)
                    {
                        // If a child node has any child nodes.
                        bool hashChild = false;
                        String nChilddName = nName + "_" + nChild.Name;
                        foreach (XmlNode nChildsChild in nChild.ChildNodes)
                        {
                            if (nChildsChild.NodeType == XmlNodeType.Element)
                            {
                                XmlElement xmlE = nChildsChild as XmlElement;
                                hashChild = true;
                                String nChildsChildName = nChilddName + "_" + xmlE.Name;
                                // Add columns and their values
                                if (dt.Columns[nChildsChildName] == null)
                                {
                                    dt.Columns.Add(nChildsChildName);
                                }
                                dr[nChildsChildName] = xmlE.InnerText;
                            }
                        }
                        // Or else add the child node as column and its value
                        if (hashChild == false)
                        {
                            // add columns and their values
                            if (dt.Columns[nChilddName] == null)
                            {
                                dt.Columns.Add(nChilddName);
                            }
                            dr[nChilddName] = nChild.InnerText;
                            isProcessed = true;
                        }
                    }
                }
                // If the node has child nodes then hasChildNodes will be true. If the node has only attributes, not child then hasChildnodes will be false
                // If the node has no child node and no attribute then isProessed will be false.
                if (isProcessed == false)
                {
                    if (dt.Columns[nName] == null)
                    {
                        dt.Columns.Add(nName);
                    }
                    // An empty element such as <x/> is stored as null, while <x></x> stores the
                    // empty string returned by InnerText.
                    if (n is XmlElement && ((XmlElement)n).IsEmpty)
                    {
                        dr[nName] = null;
                    }
                    else
                    {
                        dr[nName] = n.InnerText;
                    }
                }
            }
        }


        /// <summary>
        /// Converts a Delimited table into a datatable
        /// </summary>
        /// <param name="contents"></param>
        /// <param name="fieldDelimiter"></param>
        /// <param name="includesHeaderRow"></param>
        /// <param name="runMonoSafeSimpleVersion"></param>
        /// <returns></returns>
        public DataTable ConvertDelimitedFileToDataTable(string contents, String fieldDelimiter, bool includesHeaderRow,
            bool runMonoSafeSimpleVersion)
        {
            // The non-short-circuit | evaluates both operands, and either one being true selects
            // the simple delimited parser; both branches differ only in that flag.
            if (Env.IsRunningOnMono() | runMonoSafeSimpleVersion)
            {
                // simple version
                return DelimitedFileHelpers.ConvertDelimitedFileToDataTable(contents, fieldDelimiter, includesHeaderRow, runMonoSafeSimpleVersion:true);
            }
            else
            {
                // smart version - for windows only
                return DelimitedFileHelpers.ConvertDelimitedFileToDataTable(contents, fieldDelimiter, includesHeaderRow, runMonoSafeSimpleVersion: false);

            }
        }

        
    }
}
