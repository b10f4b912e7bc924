/*
 * Connects to a Dynamics CRM organization with a connection string and returns a connection-check
 * table or the results of a FetchXML query as DataTables. PopulateTableSet builds the parameters
 * and table definitions. onRequestTable copies the validated parameter values into an Inputs
 * object, and writeTable then logs in and branches on the table name. For the FetchXML tables, the
 * query is converted once to learn its requested columns, and PageFetchXml then stamps page, count
 * and cookie attributes into the query for each RetrieveMultiple call. Each entity's attributes
 * are flattened into columns that are added the first time they appear, and pages are either
 * streamed one by one or collected and written once. Every server call is reported through
 * TrackAPICall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Tooling.Connector;
using System.Data;
using System.Diagnostics;
using System.Xml;
using Microsoft.Crm;
using Microsoft.Xrm.Sdk.Messages;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Helpers;
using Microsoft.Xrm.Sdk.Query;
using APIConnectorInterfaces.Exceptions;
using System.CodeDom;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using System.Linq.Expressions;
using System.IO;

namespace MSCRMConnector
{
    public class MSCRMConnector : APIConnectorInterfaces.APIConnectorBase, IUseNonStandardHTTPCalls, IAmAnInterfaceWhichCanBeAppliedToAConnector
    {
        /// <summary>
        /// Page size used when the hidden pageSize parameter is left at its default. It also
        /// appears in the notes of the column-checking parameter, so that text matches the actual
        /// first-page size.
        /// </summary>
        private const int DEFAULT_PAGE_SIZE = 5000;

        /// <summary>
        /// Internal static key under which the connection string parameter is registered.
        /// </summary>
        internal static readonly string ConnectionStringKey = "connectionString";
        /// <summary>
        /// Column order of the CanAuthenticate table. The success row fills these columns in
        /// exactly this order. Error rows fill only Status and Error and leave the rest empty.
        /// </summary>
        private static readonly string[] CAN_AUTH_COLS = new string[] { "Status", "Error", "UserID", "OrganisationID", "BusinessUnitId", "Version", "response_time_ms" };

        /// <summary>
        /// Holds the parameter values for a single request. It is filled inside the validation
        /// callback so that writeTable works from these copies instead of reading the shared
        /// parameter objects.
        /// </summary>
        private class Inputs
        {
            /// <summary>
            /// Null means no row limit. When running as a Sense preview, the value is clamped to
            /// the preview limit.
            /// </summary>
            internal int? maxRows = null;
            internal string connectionString;
            internal string fetchXML;
            internal string fetchXMLFile;
            internal bool baseColumnsOnAllPagesOfResults = false;
            /// <summary>
            /// writeTable may lower this value to maxRows, so a small row limit also shrinks each
            /// requested page.
            /// </summary>
            internal int pageSizeHidden = DEFAULT_PAGE_SIZE;
        }

        #region Inputs

        /// <summary>
        /// These parameter objects are created in PopulateTableSet and shared by all requests.
        /// Their CurrentValue is only read inside the validation callback in onRequestTable.
        /// </summary>
        ParameterSimple pConnectionString;
        ParameterSimple pFetchXML;
        ParameterSimple pFetchXMLFile;
        ParameterSimple pBaseColumnsOnAllPagesOfResults;
        ParameterSimple pMaxRows;
        ParameterSimple pPageSizeHIDDEN;

        #endregion

        #region APIConnector members

        public override string Name => "Garvovex Microsoft Dynamics CRM Connector";

        public override string HelpUrl { get { return ConvertHelpIdToURL("helpid:MSCRM_connector"); } }

        /// <summary>
        /// Declares the parameters first, because each table definition refers to them. It then
        /// registers the connection check table, the two FetchXML tables and a placeholder table.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            ExternalConfigWrapper externalConfigWrapper = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);

            pConnectionString = new ParameterSimple(ConnectionStringKey)
            {
                ParameterMode = eInputParameterMode.Mandatory,
                UiType = eParameterExUIType.ConnectionString,
                Label = "Connection String",
                Type = eInputParameterType.String,
                Notes = $"See {buildLink("https://msdn.microsoft.com/en-us/library/mt608573.aspx", "this page")} and note in particular the RequireNewInstance parameter.",
                Encrypted = true,
                IsConnectionParam = true,
            };

            // The checker receives two flags: whether the connector runs integrated in Sense, and
            // whether localhost access is disallowed according to the external config.
            pConnectionString.AddValidationRule(new CustomValidationRule(new ConnectionStringChecker(HostServices.Environment.IsRunningIntegratedInSense, !externalConfigWrapper.AllowLocalHostAccess).CheckConnectionString));

            if (!HostServices.Environment.IsRunningIntegratedInSense)
            {
                // Outside Sense this replaces the earlier note entirely, so the link to the
                // connection string documentation is only shown when integrated.
                pConnectionString.Notes = @"If you delete this parameter from the generated load script, the value stored in the settings will be used.";
            }

            // Accepts values from 1 up to int.MaxValue, so a zero or negative limit is rejected by
            // validation.
            pMaxRows = new ParameterSimple("maxRows")
            {
                ParameterMode = eInputParameterMode.Optional,
                Label = "Max Rows",
                Notes = "Useful if you want to just return a few results to be able to generate the load request.",
                Minimum = 1,
                Maximum = int.MaxValue,
                Type = eInputParameterType.Integer
            };

            pFetchXML = new ParameterSimple("fetchXML")
            {
                ParameterMode = eInputParameterMode.Optional,
                Label = "FetchXML",
                Notes = "Fetch is a proprietary query language that is used in Microsoft Dynamics CRM.",
                Type = eInputParameterType.Text,
                UiType = eParameterExUIType.SQLQuery,
                InputHeight = 500,
            };

            pFetchXMLFile = new ParameterSimple("fetchXMLFile")
            {
                ParameterMode = eInputParameterMode.Optional,
                Label = "File Containing FetchXML Query",
                Notes = "Fetch is a proprietary query language that is used in Microsoft Dynamics CRM.",
                Type = eInputParameterType.String,
            };

            // Defaults to false, which means pages are streamed as they arrive. True keeps every
            // row in memory until the end, so columns from all pages end up in one table.
            pBaseColumnsOnAllPagesOfResults = new ParameterSimple("baseColumnsOnAllPagesOfResults")
            {
                Type = eInputParameterType.Boolean,
                ParameterMode = eInputParameterMode.Optional,
                Label = "Check All Data For Columns",
                Notes = $"By default this connector uses only the first page of up to {DEFAULT_PAGE_SIZE} results to establish the columns for the results table. Set this to check all pages of data, this will result in higher memory usage for the connector.",
                DefaultValue = false.ToString(),
                AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Include,
            };

            // Hidden from the UI but still carried in the additional URL parameters, so a request
            // can override the default page size.
            pPageSizeHIDDEN = new ParameterSimple("pageSize")
            {
                Label = "Page Size",
                DefaultValue = DEFAULT_PAGE_SIZE.ToString(),
                ParameterMode = eInputParameterMode.Optional,
                AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Include,
                Type = eInputParameterType.Integer,
                Hidden = true,
            };

            // Rows of this table report "OK" or "Error" in the Status column. The host uses that
            // value as the connection check. Unknown columns are appended instead of raising an
            // error.
            TableDefinition canAuthTable = ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("Status", "OK", "Error")
                .SetColumns(CAN_AUTH_COLS, eSchemaErrorMode.Ignore, eSchemaColumnMode.Append)
                .SetNotes(APIConnectorInterfaces.CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()))
                .AsRequired(new[] { pConnectionString });

            // Schemaless because the output columns depend entirely on what the query returns.
            // Schema errors are raised as errors.
            ts.AddTableDefinition("FetchXML")
                .SetSchemaless(eSchemaErrorMode.Error)
                .AsRequired(new[] { pConnectionString, pFetchXML })
                .AsOptional(new[] { pMaxRows, pBaseColumnsOnAllPagesOfResults, pPageSizeHIDDEN })
                .SetNotes(@"Allows you to run a <a href='https://msdn.microsoft.com/en-us/library/gg328332.aspx' target='_blank'>FetchXML</a> query.<br /><br /><a href='https://msdn.microsoft.com/en-us/library/gg328332.aspx' target='_blank'>FetchXML</a> is a proprietary query language that is used in Microsoft Dynamics CRM. It is based on a schema that describes the capabilities of the language. The FetchXML language supports similar query capabilities as query expression.");

            // Same output as FetchXML, but the query text is read from a local file, and the table
            // is marked as needing file handling.
            ts.AddTableDefinition("FetchXMLFromFile")
                .SetSchemaless(eSchemaErrorMode.Error)
                .AsRequired(new[] { pConnectionString, pFetchXMLFile })
                .AsOptional(new[] { pMaxRows, pBaseColumnsOnAllPagesOfResults, pPageSizeHIDDEN })
                .SetNotes(@"Allows you to run <a href='https://msdn.microsoft.com/en-us/library/gg328332.aspx' target='_blank'>FetchXML</a> query stored in a local file.<br /><br /><a href='https://msdn.microsoft.com/en-us/library/gg328332.aspx' target='_blank'>FetchXML</a> is a proprietary query language that is used in Microsoft Dynamics CRM. It is based on a schema that describes the capabilities of the language. The FetchXML language supports similar query capabilities as query expression.")
                .SpecialTableRequirements.Add(eSpecialTableRequirement.FileHandlingIsApplicable);

            // Has no parameters; requesting it always throws the contact-us message in writeTable.
            ts.AddTableDefinition("OtherData")
                .SetNotes(@"Please contact us if there is other data in MS CRM you would like to be able to access.");
        }

        /// <summary>
        /// All parameter reads happen inside the callback, and the resulting Inputs copy is then
        /// passed on to writeTable.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            Inputs i = new Inputs();
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                i.connectionString = pConnectionString.CurrentValue;
                i.fetchXML = pFetchXML.CurrentValue;
                i.fetchXMLFile = pFetchXMLFile.CurrentValue;
                i.baseColumnsOnAllPagesOfResults = pBaseColumnsOnAllPagesOfResults.CurrentValueAsBool();
                i.maxRows = pMaxRows.CurrentValueAsInt();
                if (HostServices.Environment.IsRunningIntegratedInSense && r.Environment == eEnvironment.SensePreview)
                {
                    // Sense preview clamp: a null or too-large maxRows becomes
                    // SENSE_PREVIEW_ROW_LIMIT. A smaller value, for example 10, is kept as it is.
                    i.maxRows = (i.maxRows != null && i.maxRows <= CONSTS.SENSE_PREVIEW_ROW_LIMIT) ? i.maxRows.Value : CONSTS.SENSE_PREVIEW_ROW_LIMIT;
                }
                // Read with .Value; the parameter is declared with DEFAULT_PAGE_SIZE as its
                // default.
                i.pageSizeHidden = pPageSizeHIDDEN.CurrentValueAsInt().Value;
            });
            writeTable(r, i);
        }

        /// <summary>
        /// Builds a CrmServiceClient from the connection string. It uses the web proxy client when
        /// that is present and otherwise falls back to the service proxy.
        /// </summary>
        private IOrganizationService login(Inputs i)
        {
            CrmServiceClient crmSvc = new CrmServiceClient(i.connectionString);
            IOrganizationService org = crmSvc.OrganizationWebProxyClient != null ? (IOrganizationService)crmSvc.OrganizationWebProxyClient : (IOrganizationService)crmSvc.OrganizationServiceProxy;

            // Throws only when the client reports an error text and neither proxy was obtained.
            if (!string.IsNullOrEmpty(crmSvc.LastCrmError) && org == null)
            {
                throw new APIConnectorException($"Could not authenticate with server, LastCrmError={crmSvc.LastCrmError}.", this);
            }
            return org;
        }

        /// <summary>
        /// Branches on the requested table name. Unsupported names throw, and OtherData always
        /// throws.
        /// </summary>
        private void writeTable(RequestPackage r, Inputs i)
        {
            switch (r.TableName)
            {
                case "CanAuthenticate":
                    using (DataTable table = DataHelper.CreateEmptyDataTable(CAN_AUTH_COLS))
                    {
                        // Set to int so the elapsed milliseconds written below are stored as
                        // numbers, not text.
                        table.Columns["response_time_ms"].DataType = typeof(int);
                        try
                        {
                            IOrganizationService org = login(i);

                            // The stopwatch measures only the WhoAmI call; that value becomes
                            // response_time_ms. The DateTime start values are passed separately to
                            // API tracking.
                            Stopwatch s = Stopwatch.StartNew();
                            DateTime start = DateTime.Now;
                            WhoAmIResponse response = (WhoAmIResponse)org.Execute(new WhoAmIRequest());
                            s.Stop();
                            this.TrackAPICall(start, TrackingInfo.Table(r.TableName, ExtraInfo.Create(nameof(WhoAmIRequest))));

                            // The version request is tracked as its own call and is not part of
                            // the measured response time.
                            start = DateTime.Now;
                            RetrieveVersionResponse versionResponse = (RetrieveVersionResponse)org.Execute(new RetrieveVersionRequest());
                            this.TrackAPICall(start, TrackingInfo.Table(r.TableName, ExtraInfo.Create(nameof(RetrieveVersionRequest))));

                            table.Rows.Add("OK", "", response.UserId.ToString(), response.OrganizationId.ToString(), response.BusinessUnitId.ToString(), versionResponse.Version, s.ElapsedMilliseconds);
                        }
                        catch (NullReferenceException nre)
                        {
                            string msg = nre.Message;
                            if (i.connectionString.ToLower().Contains("url=http://"))
                            {
                                msg += " (are you sure your connection string is correct and should not use https rather than http?)";
                            }
                            table.Rows.Add("Error", msg);
                        }
                        catch (Exception e)
                        {
                            table.Rows.Add("Error", e.Message);
                        }
                        // Exactly one row is written, either the OK row or an Error row, so the
                        // connection check always gets a result.
                        r.WriteSingle(table);
                    }
                    break;
                case "FetchXML":
                case "FetchXMLFromFile":
                    IOrganizationService org2 = login(i);

                    string fetchXmlToUse = "";

                    if (r.TableName.EndsWith("FromFile"))
                    {
                        // The file path must pass the host's permission checker before it is read;
                        // when access is not allowed, that call throws instead of reading.
                        HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(i.fetchXMLFile);

                        fetchXmlToUse = File.ReadAllText(i.fetchXMLFile);
                    }
                    else
                    {
                        fetchXmlToUse = i.fetchXML;
                    }

                    // validate/throw earlier
                    FetchExpression ex = new FetchExpression(fetchXmlToUse);

                    int? entCount = null;
                    // Without maxRows, int.MaxValue acts as "no limit" for the row counter below.
                    int totalRows = int.MaxValue;
                    if (i.maxRows != null)
                    {
                        totalRows = i.maxRows.Value;
                        // Shrinks the page to the row limit. Example: maxRows 100 with page size
                        // 5000 requests pages of 100 rows, so the first page already reaches the
                        // limit.
                        if (i.maxRows.Value < i.pageSizeHidden)
                        {
                            i.pageSizeHidden = i.maxRows.Value;
                        }
                    }

                    DataTable dt = new DataTable();
                    // Returns the new column only when it had to be created, and null if the
                    // column already existed. The DateTime branch relies on this to tag a column
                    // just once.
                    Func<string, DataColumn> addColIfNotPresent = (c) => dt.Columns.Contains(c) ? null : dt.Columns.Add(c);

                    // Adds a "<name>_Formatted" column only when the entity carries a formatted
                    // value for that attribute, so this column appears only for attributes that
                    // have formatted values.
                    Action<string, FormattedValueCollection, DataRow> addFormattedValue = (name, formattedVals, row) =>
                    {
                        String val = "";
                        if (formattedVals.TryGetValue(name, out val))
                        {
                            addColIfNotPresent(name + "_Formatted");
                            DataRow row2 = row;
                            row2[name + "_Formatted"] = val;
                        }
                    };

                    int rowCount = 0;
                    bool done = false;
                    int? lastColumnCount = null;

                    // Converts the FetchXML into a QueryExpression. Only its ColumnSet is used, to
                    // decide which plain attributes are written out.
                    Func<FetchXmlToQueryExpressionResponse> f_getFetchXmlToQueryExpressionResponse = () => {
                        FetchXmlToQueryExpressionRequest req = new FetchXmlToQueryExpressionRequest();
                        req.FetchXml = fetchXmlToUse;
                        return (FetchXmlToQueryExpressionResponse)org2.Execute(req);
                    };

                    // Executed once before paging starts, and tracked like the other calls.
                    FetchXmlToQueryExpressionResponse response3 = TrackAPICall(f_getFetchXmlToQueryExpressionResponse, TrackingInfo.Table(r.TableName, ExtraInfo.Create(nameof(FetchXmlToQueryExpressionResponse))));
                    string pagingCookie = "";
                    // CreateXml re-parses the original query on every page, so the paging
                    // attributes never pile up from earlier pages.
                    PageFetchXml fa = new PageFetchXml();
                    int page = 0;
                    while (!done)
                    {
                        // Page numbers start at 1. On the first page the cookie is empty, so no
                        // paging-cookie attribute is sent.
                        page++;
                        string fetchxml = fa.CreateXml(fetchXmlToUse, pagingCookie, page, i.pageSizeHidden);

                        // Cancellation is checked once per page, before the request. Breaking out
                        // skips straight to the final write step below.
                        if (r.Progress.Cancelled)
                        {
                            break;
                        }

                        RetrieveMultipleRequest req = new RetrieveMultipleRequest();
                        req.Query = new FetchExpression(fetchxml);
                        DateTime start = DateTime.Now;
                        RetrieveMultipleResponse response2 = (RetrieveMultipleResponse)org2.Execute(req);
                        EntityCollection ec = response2.EntityCollection;
                        this.TrackAPICall(start, TrackingInfo.TableAndPage(r.TableName, page, ExtraInfo.Create(nameof(RetrieveMultipleRequest))));

                        Logger.Trace(this, $"{ec.Entities?.Count ?? 0} Entities x {ec.Entities?.FirstOrDefault()?.Attributes.Count ?? 0} columns returned for page {page}");

                        // The total count is requested through returntotalrecordcount and is used
                        // only for the progress messages.
                        if (ec.TotalRecordCount > 0)
                        {
                            entCount = ec.TotalRecordCount;
                        }
                        else
                        {
                            Logger.Warn(this, $".TotalRecordCount={ec.TotalRecordCount}, not expected. This means we cannot report progress.");
                        }

                        // When MoreRecords is false, the current page is still processed and the
                        // loop ends afterwards. Otherwise the cookie is kept for the next request.
                        if (!ec.MoreRecords)
                        {
                            done = true;
                        }
                        else
                        {
                            pagingCookie = ec.PagingCookie;
                        }

                        // A page without an entity collection ends the loop before any of its rows
                        // are processed.
                        if (ec.Entities == null)
                        {
                            break;
                        }

                        // An empty first page throws, so a query that matches nothing produces an
                        // error instead of an empty table.
                        if (page == 1 && ec.Entities.Count == 0)
                        {
                            throw new APIConnectorException("No rows (Entities) found.", this);
                        }

                        // Each entity becomes one row. Columns are created as attributes are met,
                        // so rows that come earlier simply have no value in columns that are added
                        // later.
                        foreach (Entity ent in ec.Entities)
                        {
                            DataRow row = dt.NewRow();
                            foreach (KeyValuePair<String, Object> attrib in ent.Attributes)
                            {
                                // A lookup is split into three columns. For example, attribute
                                // "owner" yields owner_Id, owner_LogicalName and owner_Name. These
                                // special types are written whether or not the ColumnSet names
                                // them.
                                if (attrib.Value is EntityReference)
                                {
                                    EntityReference er = attrib.Value as EntityReference;
                                    addColIfNotPresent(attrib.Key + "_Id");
                                    addColIfNotPresent(attrib.Key + "_LogicalName");
                                    addColIfNotPresent(attrib.Key + "_Name");
                                    DataRow row2 = row;
                                    row2[attrib.Key + "_Id"] = er.Id.ToString();
                                    row[attrib.Key + "_LogicalName"] = er.LogicalName;
                                    row[attrib.Key + "_Name"] = er.Name;
                                    addFormattedValue(attrib.Key, ent.FormattedValues, row);
                                }
                                else if (attrib.Value is OptionSetValue)
                                {
                                    OptionSetValue osv = attrib.Value as OptionSetValue;
                                    addColIfNotPresent(attrib.Key);
                                    // Only the numeric option value is stored here; the label
                                    // reaches owner_Formatted-style columns through
                                    // addFormattedValue.
                                    row[attrib.Key] = osv.Value; // we could add FormattedValue to this but this column is generally used for joins so is more useful as the numeric value
                                    addFormattedValue(attrib.Key, ent.FormattedValues, row);
                                }
                                else if (attrib.Value is AliasedValue)
                                { // this appears to happen where the return value as been renamed with the alias tag in the query
                                    AliasedValue av = attrib.Value as AliasedValue;
                                    addColIfNotPresent(attrib.Key);
                                    addColIfNotPresent(attrib.Key + "_LogicalName");
                                    // Stores the unwrapped value, plus the underlying attribute
                                    // name in a companion _LogicalName column.
                                    row[attrib.Key] = av.Value;
                                    row[attrib.Key + "_LogicalName"] = av.AttributeLogicalName;
                                    addFormattedValue(attrib.Key, ent.FormattedValues, row);
                                }
                                else if (attrib.Value is Money)
                                {
                                    Money m = attrib.Value as Money;
                                    addColIfNotPresent(attrib.Key);
                                    // Stores the decimal amount; any currency-formatted text goes
                                    // to the _Formatted column.
                                    row[attrib.Key] = m.Value;
                                    addFormattedValue(attrib.Key, ent.FormattedValues, row);
                                }
                                else
                                {
                                    // if the fetch xml doesn't want an attribute (all-attributes wants all) do not add it
                                    if (response3.Query.ColumnSet.AllColumns || response3.Query.ColumnSet.Columns.Contains(attrib.Key))
                                    {
                                        DataColumn dc = addColIfNotPresent(attrib.Key);
                                        if (HostServices.Environment.IsRunningIntegratedInSense)
                                        {
                                            // In Sense, a DateTime is written as an invariant
                                            // string in the connector's date-time format. The
                                            // column is tagged as a time column only when this row
                                            // created it.
                                            if (attrib.Value is DateTime)
                                            {
                                                // we must ensure that the Sense UI recognises this as a date time value
                                                if (dc != null)
                                                {
                                                    dc.EXT_SetDataColumnTag(eDataType.Time, CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING);
                                                }
                                                row[attrib.Key] = ((DateTime)attrib.Value).EXT_ToStringInvariant(CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING);
                                            }
                                            else
                                            {
                                                row[attrib.Key] = attrib.Value;
                                            }
                                        }
                                        else
                                        {
                                            row[attrib.Key] = attrib.Value;
                                        }

                                        addFormattedValue(attrib.Key, ent.FormattedValues, row);
                                    }
                                }
                            }

                            dt.Rows.Add(row);
                            rowCount++;
                            // When the row limit is reached, the entity loop ends and done stops
                            // the page loop. The rows collected so far are still written below.
                            if (rowCount >= totalRows)
                            {
                                done = true;
                                break;
                            }

                            // Updates progress every 1000 rows. Example: with a known total of
                            // 12000 and pages of 5000, the first page reports at 1000, 2000 and so
                            // on up to 5000.
                            if (rowCount % 1000 == 0)
                            {
                                if (entCount != null)
                                {
                                    r.Progress.Set(entCount.Value, rowCount, $"Retrieved {rowCount} of {entCount.Value} records.");
                                }
                                else
                                {
                                    r.Progress.Set(0, 0, $"Retrieved {rowCount} records (total count not available).");
                                }
                            }
                        }

                        // only one table up to PAGE_SIZE rows will be returned unless we detect a problem with changing columns between pages
                        // use a nullable here because we also use this variable between pages
                        if (lastColumnCount != null && lastColumnCount != dt.Columns.Count && !i.baseColumnsOnAllPagesOfResults)
                        {
                            string m = $"It appears the number of columns in the table has changed from {lastColumnCount} to {dt.Columns.Count} in the latest page of data and these additional columns will not have been written to the output.";
                            Logger.Warn(this, m);
                        }
                        lastColumnCount = dt.Columns.Count;

                        // Streaming mode writes each page and clears only its rows. The column
                        // definitions stay in place for the next page.
                        if (!i.baseColumnsOnAllPagesOfResults)
                        {
                            r.Write(dt);
                            dt.Rows.Clear();
                        }
                    }

                    // now decide how to write the data
                    if (i.baseColumnsOnAllPagesOfResults)
                    {
                        r.WriteSingle(dt);
                    }
                    else if (dt.Rows.Count > 0)
                    {
                        r.Write(dt);
                    }
                    break;

                case "OtherData":
                    throw new APIConnectorException(GetContactUsMessage(), this);
                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }

        /// <summary>
        /// Fixed price band for this connector.
        /// </summary>
        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.Band1;
        }

        /// <summary>
        /// Fixed attribute name "MSCRM" reported to the host.
        /// </summary>
        public override string LefAttributeName
        {
            get
            {
                return "MSCRM";
            }
        }

        /// <summary>
        /// No terms-of-use links are reported.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return Enumerable.Empty<UsefulLink>();
        }

        #endregion
    }

    /// <summary>
    /// Adds paging attributes to the root fetch element of a FetchXML query and returns the query
    /// as a string.
    /// </summary>
    class PageFetchXml
    {
        public string CreateXml(string xml, string cookie, int page, int count)
        {
            // The text is loaded with DTD processing prohibited before the attributes are added.
            XmlTextReader reader = new XmlTextReader(new StringReader(xml));
            reader.DtdProcessing = DtdProcessing.Prohibit;
            XmlDocument doc = APIConnectorInterfaces.Helpers.Xml.CreateSafeXmlDocument();
            doc.Load(reader);

            return this.CreateXml(doc, cookie, page, count);
        }

        /// <summary>
        /// Appends paging-cookie (only when a cookie is given), page, count and
        /// returntotalrecordcount="true" to the root element. Appending an attribute whose name
        /// already exists replaces the existing one, so a query's own page or count is overridden.
        /// </summary>
        public string CreateXml(XmlDocument doc, string cookie, int page, int count)
        {
            XmlAttributeCollection attrs = doc.DocumentElement.Attributes;

            if (!string.IsNullOrEmpty(cookie))
            {
                XmlAttribute pagingAttr = doc.CreateAttribute("paging-cookie");
                pagingAttr.Value = cookie;
                attrs.Append(pagingAttr);
            }

            XmlAttribute pageAttr = doc.CreateAttribute("page");
            pageAttr.Value = System.Convert.ToString(page);
            attrs.Append(pageAttr);

            XmlAttribute countAttr = doc.CreateAttribute("count");
            countAttr.Value = System.Convert.ToString(count);
            attrs.Append(countAttr);

            XmlAttribute totalCountAttr = doc.CreateAttribute("returntotalrecordcount");
            totalCountAttr.Value = "true";
            attrs.Append(totalCountAttr);

            // The document is written into a StringBuilder through an XmlTextWriter. The result is
            // the text that writeTable wraps in a FetchExpression.
            StringBuilder sb = new StringBuilder(1024);
            StringWriter stringWriter = new StringWriter(sb);

            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            doc.WriteTo(writer);
            writer.Close();

            return sb.ToString();
        }
    }
}
