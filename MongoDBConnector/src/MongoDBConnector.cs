/*
 * Exposes a MongoDB source as a set of tables. PopulateTableSet builds the parameter objects and
 * registers three table definitions that share them. For each request, onRequestTable validates
 * the parameters and copies their current values into a fresh Inputs snapshot inside a thread-safe
 * callback. It then builds an MDB from that snapshot, optionally rejects localhost hosts, and
 * dispatches on the table name to list collections, stream a collection, or return one document as
 * XML. The parameter fields are assigned only in PopulateTableSet, so it must run before
 * onRequestTable reads them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Exceptions;
using MongoDB.Bson;

namespace MongoDBConnector
{
    internal class MongoDBConnector : APIConnectorBase, IUseNonStandardHTTPCalls, IAmAnInterfaceWhichCanBeAppliedToAConnector
    {
        /// <summary>
        /// Per-request copy of the parameter values. It is filled inside the validation callback,
        /// so MDB and the table switch read these copies rather than the parameter fields that
        /// every request shares. The integer members are nullable because they receive the results
        /// of CurrentValueAsInt.
        /// </summary>
        internal class Inputs
        {
            internal int? Port;
            internal int? MaxRows;
            internal int? bufferSize;
            internal int? maxRowsToUseBuilding;
            internal string _id;
            internal string Server;
            internal string DBName;
            internal string Collection;
            internal string UserName;
            internal string Password;
            internal string JSONQuery;
            internal string SubDocumentKeyPath;
            internal string SubDocumentPath;
        }

        /// <summary>
        /// Each parameter object is created once and then added to several table definitions, so
        /// one instance serves Collections, Collection and DocumentAsXML alike.
        /// </summary>
        ParameterSimple pId;
        ParameterSimple pServerOrConnectionString;
        ParameterSimple pPort;
        ParameterSimple pMaxRows;
        ParameterSimple pDBName;
        ParameterSimple pCollection;
        ParameterSimple pUserName;
        ParameterSimple pPassword;
        // ReSharper disable once InconsistentNaming
        ParameterSimple pMaxRowsToUseBuilding;
        ParameterSimple pJSONQuery;
        ParameterSimple pSubDocumentKeyPath;
        ParameterSimple pSubDocumentPath;
        ParameterSimple pBufferSize;

        /// <summary>
        /// The key and label are used both to declare the server parameter and to name it in the
        /// localhost validation rule, so that rule reports against the same input the user filled
        /// in.
        /// </summary>
        internal const string SERVER_PARAM_KEY = "server";
        internal const string SERVER_PARAM_LABEL = "Server / Connection String";

        public override string Name
        {
            get { return "Garvovex MongoDB Connector"; }
        }

        public override string HelpUrl
        {
            // The help address is derived from a help id through the base class rather than stored
            // as a literal.
            get { return ConvertHelpIdToURL("helpid:MongoDB_connector"); }
        }

        protected override void PopulateTableSet(TableSet ts)
        {

            pServerOrConnectionString = new ParameterSimple(SERVER_PARAM_KEY) { Label = SERVER_PARAM_LABEL, Notes = "If your value begins with mongodb:// it will be used as a standard connection string" + Environment.NewLine + "(i.e. port, username/password and database inputs will be ignored).", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String, IsConnectionParam = true};
            pId = new ParameterSimple("_id") { Label = "_id", Notes="e.g. 5416f68f63141569f692b8b5.", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.String };
            pPort = new ParameterSimple("port") { Label = "Port", Notes = "Defaults to 27017.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.Integer, IsConnectionParam = true };
            pUserName = new ParameterSimple("userName") { Label = "Username", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String, IsConnectionParam = true };
            pPassword = new ParameterSimple("password") { Label = "Password", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String, Encrypted = true, UiType = eParameterExUIType.Password, IsConnectionParam = true };
            pDBName = new ParameterSimple("database") { Label = "Database Name", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String, IsConnectionParam = true};
            pMaxRows = new ParameterSimple("maxRows") { Label = "Max Number Of Documents", Notes = "This might be useful to limit the number of documents processed during application development. Note that the connector will also then only inspect this many items when establishing the columns for the table.", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Integer };
            pCollection = new ParameterSimple("collection") { Label = "Collection Name", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.String };
            pJSONQuery = new ParameterSimple("jsonQuery") { Label = "JSON Query", Notes = "e.g. {\"year\": 2000}, {\"Sales\":{ $gte: 5000}}, {\"published\": { $gte: { \"$date\": \"2016-07-20T23:23:50Z\" }}}. See the docs page for a link to a full list of operators supported.", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.String };
            pSubDocumentKeyPath = new ParameterSimple("subDocumentKeyPath") { Label = "Sub Document Key Path", Notes = "e.g. subdoc1/field2. You can also access array elements e.g. subdoc1/subdoc2[2]/subdoc3.", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.String };
            pSubDocumentPath = new ParameterSimple("subDocumentPath") { Label = "Sub Document Path", Notes = "e.g. subdoc1/subdoc2.", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.String };
            // Defaults to 10000 and is added to the additional URL parameters only when its value
            // differs from that default. Its value reaches LoadCollection as inputs.bufferSize.
            pBufferSize = new ParameterSimple("tableBufferSize") { Label = "Table Buffer Size", Notes = CONSTS.ProductName + " will stream the results in tables of this size.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.Integer, DefaultValue = "10000", AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.IfNonDefaultValue};
            // Hidden from the UI and declared with a minimum of 1. onRequestTable also discards
            // values below 1, so an out-of-range value cannot reach MDB.
            pMaxRowsToUseBuilding = new ParameterSimple("maxRowsToUseBuilding") { Label = "Max Documents For Establishing Columns", Notes = "Leave this empty to test all documents to establish table columns.", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Integer, Minimum = 1, Hidden = true };

            // Marked as the connection check table, so it needs only the connection inputs. The
            // server and database are required, while the port and the username/password pair are
            // optional.
            tableSet.AddTableDefinition("Collections")
                .SetIsConnectionCheckTable()
                .AddParameterSets(
                    ParameterSetCreator.Required(pServerOrConnectionString),
                    ParameterSetCreator.Optional(pPort),
                    ParameterSetCreator.Required(pDBName),
                    ParameterSetCreator.Optional(pUserName, pPassword)
                    )
                .SetNotes(
                    "Lists all the Collections for the database specified." 
                    + "<br /><br />" 
                    + "Note that this table may error if you do not have sufficient permissions to list collections however you can still enter a known collection name in the Collection table."
                );
            
            // Same connection inputs as Collections, plus a required collection name. All the
            // query, sub-document, row-limit and buffer inputs are optional.
            tableSet.AddTableDefinition("Collection")
                .AddParameterSets(
                    ParameterSetCreator.Required(pServerOrConnectionString),
                    ParameterSetCreator.Optional(pPort),
                    ParameterSetCreator.Required(pDBName, pCollection),
                    ParameterSetCreator.Optional(pUserName, pPassword, pMaxRows, pJSONQuery, pSubDocumentKeyPath, pSubDocumentPath, pBufferSize, pMaxRowsToUseBuilding)
                )
                .SetNotes(
                    "Lists all the documents for the database and collection specified." +
                    "<br /><br />" +
                    "Note however that it is only able to extract the top level values from the document. You can use the 'Sub Document' inputs to extract deeper structures from your MongoDB documents.");

            // Left out of the table list: reached when the caller asks for it by name.
            tableSet.AddTableDefinition("DocumentAsXML")
                .SetDontShowInUIList()
                .AddParameterSets(
                    ParameterSetCreator.Required(pServerOrConnectionString),
                    ParameterSetCreator.Optional(pPort),
                    ParameterSetCreator.Required(pDBName, pCollection, pId),
                    ParameterSetCreator.Optional(pUserName, pPassword)
                );
        }

        public override void onRequestTable(RequestPackage r)
        {
            // A new Inputs is created per call, so concurrent requests never share one snapshot.
            Inputs inputs = new Inputs();

            // The current values are read only inside this callback, after validation has updated
            // them for this request r. Reading them outside it could pick up values set by another
            // request.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r,
                () =>
                    {
                        inputs.Server = pServerOrConnectionString.CurrentValue;
                        inputs.DBName = pDBName.CurrentValue;
                        inputs.Collection = pCollection.CurrentValue;
                        inputs._id = pId.CurrentValue;
                        inputs.JSONQuery = pJSONQuery.CurrentValue;
                        inputs.Password = pPassword.CurrentValue;
                        inputs.UserName = pUserName.CurrentValue;
                        inputs.SubDocumentKeyPath = pSubDocumentKeyPath.CurrentValue;
                        inputs.SubDocumentPath = pSubDocumentPath.CurrentValue;
                        inputs.Port = pPort.CurrentValueAsInt();
                        inputs.MaxRows = pMaxRows.CurrentValueAsInt();
                        inputs.bufferSize = pBufferSize.CurrentValueAsInt();
                        inputs.maxRowsToUseBuilding = pMaxRowsToUseBuilding.CurrentValueAsInt();
                        // A lifted comparison: for example, 0 becomes null, while null stays null
                        // because null < 1 evaluates to false.
                        if (inputs.maxRowsToUseBuilding < 1)
                        {
                            inputs.maxRowsToUseBuilding = null;
                        }
                    }
                );

            // MDB receives the whole snapshot. Its Host, not the raw server text (which may be a
            // full connection string), is what the localhost check inspects next.
            MDB mdb = new MDB(inputs);

            // The rule runs only when the external configuration disallows localhost access. It
            // runs before any table is dispatched, so a blocked host is rejected before any of the
            // table calls below are made.
            if (!new ExternalConfigWrapper(HostServices.Environment.ExternalConfig).AllowLocalHostAccess)
            {
                new BlockLocalhostNameValidationRule().Run(SERVER_PARAM_KEY, mdb.Host, SERVER_PARAM_LABEL);
            }


            switch (r.TableName)
            {
                case "Collections":
                    // The using block disposes the one-column table once WriteSingle has written
                    // it.
                    using (DataTable dtColNames = fromList("Name", mdb.GetCollections(inputs.DBName)))
                        r.WriteSingle(dtColNames);
                    break;
                case "Collection":
                case "CollectionAsXML":
                    // The XML flag comes from the table-name suffix: "Collection" passes false and
                    // "CollectionAsXML" passes true. The buffer size may be null if no value was
                    // supplied.
                    mdb.LoadCollection(r, inputs.DBName, r.TableName.EndsWith("AsXML"), inputs.bufferSize);
                    break;
                // The document is fetched as JSON by its _id and converted to XML before being
                // written raw.
                case "DocumentAsXML":
                    // MDB looks the document up by the _id taken from the snapshot. The JSON text
                    // it returns is parsed into XML, and the outer markup is written unchanged.
                    string s = mdb.GetDocumentAsXML(inputs._id);
                    r.WriteRAW(DataHelper.ConvertJsonToXml(s).OuterXml);
                    break;
                // These names and any other unrecognised table name all end in the same
                // unsupported-table exception.
                case "Databases":
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
                case "DatabasesAndCollections":
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }

        }

        /// <summary>
        /// Builds a one-column table named by colName with one row per list entry, keeping list
        /// order and duplicates. An empty list yields a table with the column but no rows.
        /// </summary>
        DataTable fromList(string colName, List<string> list)
        {
            DataTable dt = DataHelper.CreateEmptyDataTable(colName);
            list.ForEach(s => { dt.Rows.Add(s); });
            return dt;
        }

        public override ePriceBand GetPriceBand()
        {
            // A fixed band, independent of the request or the table chosen.
            return ePriceBand.Regular_AppEditorAlwaysFree;
        }


        public override string LefAttributeName { get { return "MONGODB"; } }
    }
}
