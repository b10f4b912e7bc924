/*
 * Exposes Google BigQuery as a set of tables. PopulateTableSet builds the OAuth2 credentials,
 * declares the input parameters and registers eight tables. onRequestTable copies the current
 * parameter values into an Inputs snapshot and dispatches on the table name, so PopulateTableSet
 * must run first. Every HTTP call goes through one refresh-token helper, whose ConfigureRequest
 * handler sets the timeout and JSON content type. List tables page through nextPageToken in
 * writeLoopedTable, and the query tables POST a synchronous query and then page through the job's
 * pageToken. JSON responses are converted to XML and read with XPath, either into DataTables
 * shaped by the SELS selector lists or written raw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Web;
using System.Xml;

using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using APIConnectorInterfaces.Interfaces.Connector_Services;


namespace GoogleBigQueryConnector
{
    /// <summary>
    /// **** FEATURES **** 
    /// 
    /// - OAuth2 authentication (using refresh token)
    /// 
    /// </summary>
    internal class GoogleBigQueryConnector : APIConnectorBase
    {
        // Query Parameters

        // All parameters are declared up here, for ease of maintenance
        ParameterSimple pProjectId;
        ParameterSimple pQuery;
        ParameterSimple pDataSetId;
        ParameterSimple pTableId;
        ParameterSimple pUseLegacySql;
        /// <summary>
        /// Holds the refresh token that onRequestTable reads. It is built from the same
        /// _oauth2Implementation as the helper, so the token matches the client credentials.
        /// </summary>
        ParameterOAuth2Token pOAuth2;

        /// <summary>
        /// Assigned in PopulateTableSet, and every API request in this class goes through it, so a
        /// table requested before PopulateTableSet runs has no helper.
        /// </summary>
        IOAuth2WithRefreshTokenAPIHelper _oauth2APIHelper;
        /// <summary>
        /// Kept for the auth-check table, for the token parameter and for GetRequiredPermissions,
        /// which reads its OAuth URLs.
        /// </summary>
        GoogleOAuth2Implementation _oauth2Implementation;

        /// <summary>
        /// Drives the server-side timeOutMs of the query POST and the table notes. The HTTP timeout
        /// in httpHelper_ConfigureRequest is written separately as the same 30 minutes.
        /// </summary>
        const int TIMEOUT_MINS = 30;
        /// <summary>
        /// Sent as maxResults for SynchronousQueryAsXML, which writes only the first response and
        /// does not page.
        /// </summary>
        const int MAX_RESULTS_FOR_XML = 100000;
        /// <summary>
        /// Default maxResults per page for SynchronousQuery. A request pageSize of at least 1000
        /// overrides it.
        /// </summary>
        const int DEFAULT_PAGE_SIZE = 25000;


        public override string HelpUrl
        {
            get
            {
                return ConvertHelpIdToURL("helpid:Google_bigquery_connector");
            }
        }

        public override string Name { get { return "Garvovex Google BigQuery Connector"; } }
        public override string APIVersion { get { return "v2"; } }

        /// <summary>
        /// Chooses the OAuth2 credentials, hooks request configuration, then defines the parameters
        /// and tables. onRequestTable and GetRequiredPermissions depend on the fields set here.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {

            // If client_id and client_secret are defined in an external config file (i.e. included in the Registry Value (formerly Environment Key) for the connector, then use those values
            ExternalConfigWrapper extConWrapper = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);

            // External config is used only when all its OAuth2 values are present. This branch
            // also passes the configured redirect URL, which the fallback branch does not.
            if (extConWrapper.AreAllOAuth2ValuesPresent())
            {
                _oauth2Implementation = new GoogleOAuth2Implementation(HostServices.APICallTracker, extConWrapper.CLIENT_ID, extConWrapper.CLIENT_SECRET, "email profile https://www.googleapis.com/auth/bigquery https://www.googleapis.com/auth/bigquery.readonly", extConWrapper.REDIRECT_URL);
            }
            else
            {
                // Fallback client credentials are decrypted from constants held in the connector.
                string clientid         = Encryptor.Decrypt("<ENCRYPTED_OAUTH2_CLIENT_ID>");
                string clientsecret     = Encryptor.Decrypt("<ENCRYPTED_OAUTH2_CLIENT_SECRET>");
                _oauth2Implementation = new GoogleOAuth2Implementation(HostServices.APICallTracker, clientid, clientsecret, "email profile https://www.googleapis.com/auth/bigquery https://www.googleapis.com/auth/bigquery.readonly");
            }

            // The helper wraps the implementation so calls can carry a refresh token.
            // ConfigureRequest is subscribed here so that every request it sends gets the timeout
            // and content type.
            _oauth2APIHelper = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2Implementation);
            _oauth2APIHelper.ConfigureRequest += new EventHandler<HttpHelperBeforeRequestEventArgs>(httpHelper_ConfigureRequest);
            
            pOAuth2 = new ParameterOAuth2Token(_oauth2Implementation);

            // projectId is concatenated directly into every BigQuery URL path in onRequestTable.
            pProjectId      = new ParameterSimple("projectId") {
                Label       = "Project ID",
                Notes       = "Project ID of the project billed for the query.",
                ParameterMode    = eInputParameterMode.SINGLE,
                Type        = eInputParameterType.NOT_ENUM
            };
            pDataSetId      = new ParameterSimple("datasetId") {
                Label       = "Dataset ID",
                ParameterMode    = eInputParameterMode.SINGLE,
                Type        = eInputParameterType.NOT_ENUM
            };
            pTableId        = new ParameterSimple("tableId") {
                Label       = "Table ID",
                ParameterMode    = eInputParameterMode.SINGLE,
                Type        = eInputParameterType.NOT_ENUM
            };
            // Multiline in the UI, but newlines are replaced by spaces in onRequestTable before
            // the query is put in the JSON body.
            pQuery          = new ParameterSimple("query") {
                Label       = "Query",
                ParameterMode    = eInputParameterMode.SINGLE,
                Type        = eInputParameterType.NOT_ENUM,
                UiType      = eParameterExUIType.MULTILINE
            };

            // A BOOL defaulting to true, so a query uses legacy SQL unless the caller sets it to
            // false. The notes differ only in whether the link is plain text or built with
            // buildLink.
            pUseLegacySql   = new ParameterSimple("useLegacySql")
            {
                Label       = "Use Legacy Sql",
                DefaultValue = true.ToString(),
                ParameterMode    = eInputParameterMode.SINGLE,
                Type        = eInputParameterType.BOOL,
                Notes        = HostServices.Environment.IsRunningIntegratedInSense
                    ? "Specifies whether to use BigQuery's legacy SQL dialect for this query. The default value is true. If set to false, the query will use BigQuery's standard SQL. See 'https://cloud.google.com/bigquery/docs/reference/standard-sql/migrating-from-legacy-sql' for a comparison."
                    : string.Format("Specifies whether to use BigQuery's legacy SQL dialect for this query. The default value is true. If set to false, the query will use BigQuery's standard SQL. See {0} for a comparison.",
                        buildLink("https://cloud.google.com/bigquery/docs/reference/standard-sql/migrating-from-legacy-sql", "this page"))
            };

            // Connection-check table. It requires the token parameter, but onRequestTable lets it
            // run without a refresh token so that its check result can be written.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable(GoogleOAuth2Implementation.CheckAuthTable)
                .SetSchema(GoogleOAuth2Implementation.CanAuthTableSchema)
                .AsRequired(this.pOAuth2)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(this.GetRevokeAccessURL()));

            // Each list table requires exactly the parameters whose values onRequestTable places
            // in that table's URL path.
            ts.AddTableDefinition("Projects")
                .AsRequired(this.pOAuth2)
                .SetNotes("Lists the projects to which you have at least read access.");

            ts.AddTableDefinition("DataSets")
                .AsRequired(this.pOAuth2, this.pProjectId)
                .SetNotes("Lists all the datasets in the specified project to which the caller has read access; however, a project owner can list (but not necessarily get) all datasets in his project.");

            ts.AddTableDefinition("Tables")
                .AsRequired(this.pOAuth2, this.pProjectId, this.pDataSetId)
                .SetNotes("Lists all tables in the specified dataset. To call this method, you must have one of the following rights: Dataset READ, Dataset WRITE, Dataset OWNER.");

            ts.AddTableDefinition("TableSchema")
                .AsRequired(this.pOAuth2, this.pProjectId, this.pDataSetId, this.pTableId)
                .SetNotes("Returns schema information for the specified table.");

            // Raw variant: the whole table resource is converted from JSON to XML, not just the
            // field list.
            ts.AddTableDefinition("TableSchemaAsXml")
                .AsRequired(this.pOAuth2, this.pProjectId, this.pDataSetId, this.pTableId)
                .SetIsRaw(TableDefinition.eRawDataType.XML)
                .SetNotes("Returns schema information for the specified table as XML. This should contain more detail than the TableSchema table.");

            // Both query tables take the same parameters. They differ only in output form and row
            // cap.
            ts.AddTableDefinition("SynchronousQuery")
                .AsRequired(this.pOAuth2, this.pProjectId, this.pQuery)
                .AsOptional(this.pUseLegacySql)
                .SetNotes("Runs a BigQuery SQL query synchronously and returns query results if the query completes within a specified timeout (default " + TIMEOUT_MINS + " mins - contact us if you need longer)." +
                            "<br /><br />See the full query reference <a target='_blank' href='https://developers.google.com/bigquery/query-reference'>here</a> and some example queries <a target='_blank' href='https://developers.google.com/bigquery/browser-tool-quickstart#query'>here</a>." +
                            "<br /><br />You can also build and test your query <a href='https://bigquery.cloud.google.com/' target='_blank'>here</a>.");


            // The notes state the MAX_RESULTS_FOR_XML cap because this table writes only the first
            // response.
            ts.AddTableDefinition("SynchronousQueryAsXML")
                .SetIsRaw(TableDefinition.eRawDataType.XML)
                .AsRequired(this.pOAuth2, this.pProjectId, this.pQuery)
                .AsOptional(this.pUseLegacySql)
                .SetNotes(
                    "Runs a BigQuery SQL query synchronously and returns query results if the query completes within a specified timeout (default " + TIMEOUT_MINS + " mins - contact us if you need longer)." +
                    "<br /><br />See the full query reference <a target='_blank' href='https://developers.google.com/bigquery/query-reference'>here</a> and some example queries <a target='_blank' href='https://developers.google.com/bigquery/browser-tool-quickstart#query'>here</a>." +
                    "<br /><br />" +
                    string.Format("This table converts the results response to XML. NOTE - This table will only return up to {0} rows, please use the SynchronousQuery for larger result sets.",
                                    MAX_RESULTS_FOR_XML) + "<br /><br />" +
                    "You can also build and test your query <a href='https://bigquery.cloud.google.com/' target='_blank'>here</a>.");

        }

        /// <summary>
        /// Snapshots the parameters inside the thread-safe validation callback and checks
        /// authentication. It then dispatches on r.TableName, and each case writes its rows to r
        /// and reports progress.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            // A local snapshot, so the rest of the request reads the values captured in the
            // callback rather than the shared parameter objects.
            Inputs input = new Inputs();


            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                input.refresh_token             = this.pOAuth2.refresh_token;                           //  ok for non-user based authenitcation
                input.projectNumber             = pProjectId.CurrentValue;
                input.query                     = pQuery.CurrentValue;
                // Turns, e.g., "SELECT a\nFROM t" into "SELECT a FROM t" before it goes into the
                // POST body.
                input.query                     = Settings.ReplaceNewlineInRetrievedSetting(input.query, " ");
                input.tableId                   = pTableId.CurrentValue;
                input.datasetId                 = pDataSetId.CurrentValue;
                // The default is set first. A request-level pageSize below replaces it.
                input.pageSize                  = DEFAULT_PAGE_SIZE;
                input.useLegacySql              = pUseLegacySql.CurrentValueAsBool();

                // pageSize comes from the request's query string, not from a declared parameter.
                // int.Parse throws on a non-numeric value, and 500 is rejected while 1000 is
                // accepted.
                if (r.QueryParams != null && r.QueryParams["pageSize"] != null)
                {
                    input.pageSize = int.Parse(r.QueryParams["pageSize"]);
                    if (input.pageSize < 1000)
                        throw new DalnebexException("pageSize should be 1000 or greater.");
                }

            });


            // Only tables that declare the token parameter are checked. CanAuthenticate continues
            // after the balloon so that its check table is still written, while any other table
            // stops with an exception.
            if (String.IsNullOrEmpty(input.refresh_token) && tableSet.ContainsTableAndParameter(r.TableName, pOAuth2))
            {
                HostServices.AttemptToShowUserBalloon(this.Name + " not authenticated.");

                if (r.TableName.EXT_AreSameLetters("CanAuthenticate", true) == false)
                    throw new APIConnectorException(string.Format("No refresh_token found for {0}", this.Name), this);
            }


            switch (r.TableName)
            {
                case "CanAuthenticate":
                    // Writes the single-row auth check built by the OAuth2 implementation from the
                    // possibly empty token.
                    r.WriteSingle(_oauth2Implementation.GetAuthCheckTable(input.refresh_token, DataHelper, Logger));
                    break;


                case "Projects":
                    // Each list case passes the endpoint, the column selectors and the XPath of
                    // the item array inside the converted response.
                    writeLoopedTable(r, input, new APIQuery("https://www.googleapis.com/bigquery/v2/projects"), SELS.PROJECT, "DATA/projects");
                    break;

                case "DataSets":
                    writeLoopedTable(r, input, new APIQuery("https://www.googleapis.com/bigquery/v2/projects/" + input.projectNumber + "/datasets"), SELS.DATASET, "DATA/datasets");
                    break;

                case "Tables":
                    // maxResults=100 limits each page of the table list. Further pages follow
                    // nextPageToken in writeLoopedTable.
                    writeLoopedTable(r, input, new APIQuery("https://www.googleapis.com/bigquery/v2/projects/" + input.projectNumber + "/datasets/" + input.datasetId + "/tables")
                            .SetQueryParam("maxResults", "100"), SELS.TABLE, "DATA/tables");
                    break;

                case "TableSchema":
                case "TableSchemaAsXml":
                    // NOTE - expected tableSchema is identical to TableSchema with XML format
                    APIQuery query = new APIQuery("https://www.googleapis.com/bigquery/v2/projects/" + input.projectNumber + "/datasets/" + input.datasetId + "/tables/" + input.tableId);

                    // The suffix test ignores case: "TableSchemaAsXml" takes the raw path and
                    // "TableSchema" the field list.
                    if (r.TableName.ToLower().EndsWith("asxml"))
                    {
                        // A single GET with no paging. The whole response is converted to XML and
                        // written raw.
                        string result = this._oauth2APIHelper
                                .GetWithRefreshToken(query.GetUrl(), input.refresh_token, TrackingInfo.Table(r.TableName))
                                .ReadString();
                        XmlDocument doc = DataHelper.ConvertJsonToXml(result);
                        r.WriteRAW(doc.OuterXml, RequestPackage.eCommonRawForm.XML);
                    }
                    else
                    {
                        // Same resource, but only the items under DATA/schema/fields become rows,
                        // with name and type columns.
                        writeLoopedTable(r, input, query, SELS.TABLE_FIELD, "DATA/schema/fields");
                    }
                    break;

                case "SynchronousQuery":
                case "SynchronousQueryAsXML":
                    {
                        // Same suffix rule as the schema tables, e.g. "SynchronousQueryAsXML"
                        // gives true.
                        bool asXml = r.TableName.ToLower().EndsWith("asxml");

                        // If XML, don't use the standard page size, cap the result at MAX_RESULTS_FOR_XML.
                        int maxResults = asXml ? MAX_RESULTS_FOR_XML : input.pageSize;

                        // NOTE new 28/07/2015 - don't want to time out too early.
                        // previously the timeout was 10 seconds which seems quiet short given the docs say "The amount of time, in milliseconds, the server should wait for
                        // the query to complete. If the timeout passes before the job completes, the request will fail with a TIMEOUT error. The default value is 10000 milliseconds
                        // (10 seconds).Optional"
                        // 
                        // therefore setting to 30mins instead: 30.0 * 60.0 * 1000.0
                        int timeout = (int)(TIMEOUT_MINS * 60.0 * 1000.0);

                        // Request body of the query POST. timeOutMs is 30 * 60 * 1000 = 1,800,000
                        // ms, and maxResults is 100000 for XML or else the page size (25000 by
                        // default).
                        object postData = Json.ToJson(new
                        {
                            useLegacySql = input.useLegacySql,
                            query = input.query,
                            maxResults = maxResults,
                            timeOutMs = timeout
                        });


                        string url = "https://www.googleapis.com/bigquery/v2/projects/" + input.projectNumber + "/queries";

                        // The code then reads the schema, rows, totalRows, jobComplete,
                        // jobReference and pageToken from this first response.
                        string result = this._oauth2APIHelper
                            .MakeRequestWithRefreshToken(eHTTPMethod.POST, url, input.refresh_token, postData, null, TrackingInfo.Table(r.TableName, ExtraInfo.Create("InitialPost")))
                            .ReadString();

                        XmlDocument doc = DataHelper.ConvertJsonToXml(result);

                        // Read as an int and used as the progress total for every page that
                        // follows.
                        int totalRows = doc.SelectSingleNode("DATA/totalRows").EXT_ParseInnerTextAsInt().Value;

                        // A missing jobComplete node is accepted. Only an explicit "false", in any
                        // case, fails, and the raw response goes into the message.
                        XmlNode jobCompleteNode = doc.SelectSingleNode("DATA/jobComplete");
                        if (jobCompleteNode != null)
                            if (jobCompleteNode.InnerText.ToLower() == "false")
                                throw new APIConnectorException("Job not complete (" + doc.OuterXml + ").", this);


                        // XML mode writes the first response as is and stops, so it returns at
                        // most maxResults rows.
                        if (asXml)
                        {
                            r.WriteRAW(doc.OuterXml, RequestPackage.eCommonRawForm.XML);
                            break;
                        }

                        int rowCounter = 0; // count the number of rows written in order to process progress. Needed to ensure that page previous page size isn't used.
                        // Page number for progress text and call tracking. It is pre-incremented
                        // before each follow-up GET, so the first fetched page is number 2.
                        int page = 1;

                        // Reads the captured doc variable, which the paging loop reassigns, so
                        // each call converts whichever page was fetched last.
                        Action processPage = () =>
                        {
                            using (DataTable tbl = DataHelper.CreateEmptyDataTable())
                            {
                                // Columns are rebuilt from the schema fields in the current page's
                                // document each time the action runs.
                                foreach (XmlNode n in doc.SelectNodes("DATA/schema/fields/name"))
                                {
                                    tbl.Columns.Add(n.InnerText);
                                }

                                foreach (XmlNode row in doc.SelectNodes("DATA/rows"))
                                {
                                    // Cell values are taken in f/v order and added by position, so
                                    // they line up with the schema columns by index.
                                    XmlNodeList cols = row.SelectNodes("f/v");
                                    List<object> colVals = new List<object>();
                                    foreach (XmlNode n in cols)
                                    {
                                        colVals.Add(n.InnerText);
                                    }

                                    tbl.Rows.Add(colVals.ToArray());
                                }
                                

                                r.Write(tbl);
                                r.Progress.Set(totalRows, rowCounter, "Processed page " + page + " of results (" + rowCounter + " of " + totalRows + " rows)");

                                // rowCounter accumulates across pages and feeds the progress text
                                // of the next call.
                                rowCounter += tbl.Rows.Count;
                            }
                        };

                        // The first page is the POST response already held in doc.
                        processPage();

                        // Paginate
                        XmlNode pageToken = doc.SelectSingleNode("DATA/pageToken");
                        // Paging is skipped if the caller cancelled while the first page was
                        // written.
                        if (!r.Progress.Cancelled)
                        {
                            // jobId is read before the loop even when there is no pageToken, so
                            // the response must contain jobReference/jobId.
                            string jobId = doc.SelectSingleNode("DATA/jobReference/jobId").InnerText;

                            while (pageToken != null)
                            {
                                // Each follow-up GET names the query job and passes the token
                                // taken from the previous page.
                                string jsonGetWithPageTokenUrl = "https://www.googleapis.com/bigquery/v2/projects/" + input.projectNumber + "/queries/" + jobId + "?pageToken=" + pageToken.InnerText;
                                string jsonGetWithToken = this._oauth2APIHelper
                                    .GetWithRefreshToken(jsonGetWithPageTokenUrl, input.refresh_token, TrackingInfo.TableAndPage(r.TableName, ++page))
                                    .ReadString();

                                // Replacing doc makes both processPage and the next pageToken
                                // lookup see the new page.
                                doc = DataHelper.ConvertJsonToXml(jsonGetWithToken);

                                processPage();

                                // The loop ends when a page carries no pageToken.
                                pageToken = doc.SelectSingleNode("DATA/pageToken");

                                // Cancellation is checked after each page is written, so the page
                                // in progress is still delivered.
                                if (r.Progress.Cancelled)
                                    break;
                            }
                        }

                    }
                    break;

            }



        }




        /// <summary>
        /// Pages through a list endpoint. It GETs the url, converts the JSON to XML, selects items
        /// with xpath and writes them through the sels columns. It follows DATA/nextPageToken until
        /// none remains, a page is empty or the caller cancels.
        /// </summary>
        private void writeLoopedTable(RequestPackage r, Inputs i, APIQuery q, List<Selector> sels, String xpath)
        {
            String url = q.GetUrl();
            int total = 0;

            while (url != null)
            {
                string result = this._oauth2APIHelper
                    .GetWithRefreshToken(url, i.refresh_token, TrackingInfo.Table(r.TableName))
                    .ReadString();

                XmlDocument jsonAsXml = DataHelper.ConvertJsonToXml(result);

                // totalItems is optional. When it is absent, progress shows only a running count.
                int? totalItems = jsonAsXml.SelectSingleNode("DATA/totalItems").EXT_ParseInnerTextAsInt();
                var results = jsonAsXml.SelectNodes(xpath);

                // An empty first page still writes a table with the selector columns, so the
                // caller gets the column layout. An empty later page just ends the loop.
                if (results.Count == 0)
                {
                    // if first time and results.Count == 0, write an empty table.
                    if (total == 0)
                    {
                        using (DataTable resultsTable = DataHelper.CreateDataTable(sels, false))
                            r.WriteSingle(resultsTable);
                    }

                    break;
                }

                // Counts items across pages, e.g. pages of 100 and 37 items give 137.
                total += results.Count;
                if (totalItems.HasValue)
                {
                    r.Progress.Set(totalItems.Value, total, "Retrieved " + total + " of " + totalItems + " items.");
                }
                else
                {
                    r.Progress.Set(0, 0, "Retrieved " + total + " items.");
                }

                // Each page is written as its own DataTable and disposed after writing.
                using (DataTable resultsTable = DataHelper.ConvertToDataTable(results, sels))
                    r.Write(resultsTable);

                if (r.Progress.Cancelled)
                    break;

                var next = jsonAsXml.SelectSingleNode("DATA/nextPageToken");
                // The next URL is rebuilt from q with this response's token, and the loop repeats
                // with it.
                if (next != null)
                    url = q.SetQueryParam("pageToken", next.InnerText)
                                .GetUrl();
                else
                    url = null;
            }

        }


        /// <summary>
        /// Holds one request's parameter values. It is filled inside the validation callback and
        /// read afterwards by onRequestTable and writeLoopedTable.
        /// </summary>
        private class Inputs
        {
            internal string projectNumber;
            internal string datasetId;
            internal string tableId;
            /// <summary>
            /// Null or empty means not authenticated, which the check after the callback acts on.
            /// </summary>
            internal string refresh_token;
            internal string query;
            internal int pageSize;
            internal bool useLegacySql;
        }



        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("API Reference", "https://cloud.google.com/bigquery/docs/reference/v2/", null);
        }

        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return new List<UsefulLink>()
            {
                new UsefulLink("Google Cloud Platform Terms of Service", "https://cloud.google.com/terms/", ""),

                new UsefulLink("Google Cloud Storage, Google Prediction API, and Google BigQuery SLA", "https://cloud.google.com/bigquery/sla", ""),

                new UsefulLink("Google Cloud Platform Acceptable Use Policy", "https://cloud.google.com/terms/aup", ""),
            };
        }

        /// <summary>
        /// Also used in the CanAuthenticate notes built in PopulateTableSet.
        /// </summary>
        public override string GetRevokeAccessURL()
        {
            return GoogleOAuth2Implementation.OAUTH_REVOKE_URL;
        }

        // Configure the HttpWebRequest. This handler is required.
        void httpHelper_ConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            // 30 * 60 * 1000 = 1,800,000 ms per request, the same length as the timeOutMs sent
            // with queries, so the HTTP call does not end before the server's wait.
            e.WebRequest.Timeout = 30 * 60 * 1000; // 30 mins
            // Set on every request, GETs included, because the handler does not check the method.
            e.WebRequest.ContentType = "application/json";
        }


        /// <summary>
        /// Built from _oauth2Implementation, so PopulateTableSet must have run first. The BigQuery
        /// base URL is added to the OAuth URLs only if it is not already listed.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            // we require access to the OAuth2 URLS, we require access to the google APIs
            return new SimpleRequiredPermissionsList(_oauth2Implementation.GetOAuthUrls().ToArray())
                .AddIfNotPresent("https://www.googleapis.com/bigquery/v2");
        }

        public override ePriceBand GetPriceBand() { return ePriceBand.OfficialPlusExecutables; }

        public override string LefAttributeName { get { return "GOOGLEBIGQUERY"; } }
    }




    /// <summary>
    /// Column selectors for writeLoopedTable. Entries with a second argument map a flattened column
    /// name to a nested path inside each item, e.g. projectReference/projectId fills
    /// projectReference_projectId.
    /// </summary>
    class SELS
    {
        static internal List<Selector> PROJECT = new List<Selector>()
        {
                new SelectorXPath("id"),
                new SelectorXPath("kind"),
                new SelectorXPath("numericId"),
                new SelectorXPath("friendlyName"),
                new SelectorXPath("projectReference_projectId", "projectReference/projectId")
        };

        /// <summary>
        /// Used for the DataSets table. The dataset and project ids come from the nested
        /// datasetReference.
        /// </summary>
        static internal List<Selector> DATASET = new List<Selector>()
        {
                new SelectorXPath("id"),
                new SelectorXPath("kind"),
                new SelectorXPath("datasetReference_datasetId", "datasetReference/datasetId"),
                new SelectorXPath("datasetReference_projectId", "datasetReference/projectId"),
        };


        /// <summary>
        /// Used for the Tables table. The tableReference parts become three flat columns.
        /// </summary>
        static internal List<Selector> TABLE = new List<Selector>()
        {
                new SelectorXPath("id"),
                new SelectorXPath("kind"),
                new SelectorXPath("type"),
                new SelectorXPath("tableReference_projectId", "tableReference/projectId"),
                new SelectorXPath("tableReference_datasetId", "tableReference/datasetId"),
                new SelectorXPath("tableReference_tableId", "tableReference/tableId"),
        };

        /// <summary>
        /// Used for TableSchema. Only the name and type of each item under DATA/schema/fields are
        /// read.
        /// </summary>
        static internal List<Selector> TABLE_FIELD = new List<Selector>()
        {
                new SelectorXPath("name"),
                new SelectorXPath("type"),
        };
    }


}
