/*
 * Exposes the JIRA REST API as a set of named tables. PopulateTableSet declares the connection and
 * filter parameters and the tables that take them. onRequestTable copies the parameter values into
 * an Inputs object under the table set's lock, then WriteTable picks a handler by table name.
 * Every HTTP call goes through MakeRequest, which wraps the credentials in a BasicAuth state
 * object and records the call; onConfigureRequest, subscribed to the shared HTTP helper, turns
 * that state into a Basic Authorization header. Paged endpoints go through WriteLoopedTable, which
 * converts each JSON page to XML, selects row nodes and follows startAt/total paging.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;

// ReSharper disable once CheckNamespace
namespace JIRAConnector
{
    // ReSharper disable once UnusedMember.Global
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class JIRAConnector : APIConnectorBase
    {
        /// <summary>
        /// Response header that GetExtraInfo reads when an authentication request fails, to add a
        /// reason to the error message.
        /// </summary>
        private const string HeaderAuthDeniedReason = "X-Authentication-Denied-Reason";
        /// <summary>
        /// Marker looked for inside the denial header value; when present, the user is told to
        /// complete a CAPTCHA challenge by logging in manually.
        /// </summary>
        private const string CaptchaChallenge = "CAPTCHA_CHALLENGE";
        /// <summary>
        /// Separator used to split the denial header value; the text after it is treated as the
        /// login address shown to the user.
        /// </summary>
        private const string LoginUrlAttributeName = "login-url=";
        private ParameterSimple pBaseUrl;
        private ParameterSimple pUserName;
        private ParameterSimple pPassword;
        private ParameterSimple pBaseColumnsOnFirstPageOfResults;
        private ParameterSimple pProjectIdOrKey;
        private ParameterSimple pIssueIdOrKey;
        private ParameterSimple pCreatedBefore;
        private ParameterSimple pCreatedAfter;
        private ParameterSimple pUpdatedBefore;
        private ParameterSimple pUpdatedAfter;
        private ParameterSimple pCustomRequestUrl;
        private ParameterSimple pMaxResults;
        /// <summary>
        /// Shared HTTP helper obtained in PopulateTableSet; MakeRequest sends every request through
        /// it, and its ConfigureRequest event adds the auth header.
        /// </summary>
        private IHttpHelper _httpHelper;
        public override string Name => "Garvovex JIRA Connector";
        public override string HelpUrl => "";

        /// <summary>
        /// Builds the parameter objects held in the fields and registers each table with its
        /// required and optional parameters. onRequestTable later reads the same fields, so this
        /// must run before any table request.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            // The helper is fetched and the handler subscribed here, so a second call to this
            // method would subscribe onConfigureRequest again on the new helper instance.
            _httpHelper = HostServices.GetHttpHelper();
            _httpHelper.ConfigureRequest += onConfigureRequest;
            // Wraps the host's external configuration; only AllowLocalHostAccess is read from it,
            // to decide whether localhost base URLs are blocked.
            var wrapper = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);
            pBaseUrl = new ParameterSimple("baseUrl")
            {
                Label = "JIRA base URL",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.String,
                Notes = "E.g. http://YOUR-JIRA-SERVER:8081, https://YOUR-CLOUD-NAME.atlassian.net, https://YOUR-CLOUD-NAME.jira.com",
                IsConnectionParam = true,
            };
            // The base URL must pass an HTTP/HTTPS check, whose setting depends on whether the
            // connector runs integrated in the host.
            pBaseUrl.AddValidationRule(new HttpHttpsValidationRule(HostServices.Environment.IsRunningIntegratedInSense));
            // The localhost block is switched on when running integrated, or when the external
            // configuration does not allow localhost access. Outside the integrated host, the
            // configuration can therefore open up local servers.
            pBaseUrl.AddValidationRule(new BlockLocalhostUrlValidationRule(HostServices.Environment.IsRunningIntegratedInSense || !wrapper.AllowLocalHostAccess));
            pUserName = new ParameterSimple("username")
            {
                Label = "Username",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.String,
                Notes = "JIRA username",
                IsConnectionParam = true,
            };
            // Marked Encrypted and shown as a password field; WriteTable still receives its
            // CurrentValue as a plain string for building the Basic header.
            pPassword = new ParameterSimple("passwordEncrypted")
            {
                Label = "Password",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.Password,
                Encrypted = true,
                Notes = "JIRA password",
                IsConnectionParam = true,
            };
            // Default is true, which makes WriteLoopedTable write rows page by page. When false,
            // all pages are gathered first and written in one call, so columns can be taken from
            // every row.
            pBaseColumnsOnFirstPageOfResults = new ParameterSimple("baseColumnsOnFirstPageOfResults")
            {
                Label = "Base columns on first page of results",
                Notes = "If checked, columns will be based on the first page of results only. If you are experiencing problems with missing columns, try unchecking this option.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Bool,
                DefaultValue = true.ToString()
            };
            pProjectIdOrKey = new ParameterSimple("projectIdOrKey")
            {
                Label = "Project id/key",
                Notes = "Project id or key",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String,
            };
            pIssueIdOrKey = new ParameterSimple("issueIdOrKey")
            {
                Label = "Issue id/key",
                Notes = "Issue id or key",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String,
            };
            pCreatedBefore = new ParameterSimple("createdBefore")
            {
                Label = "Created before date",
                Notes = "Return issues created before this date.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Date,
            };
            pCreatedAfter = new ParameterSimple("createdAfter")
            {
                Label = "Created after date",
                Notes = "Return issues created after this date.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Date,
            };
            pUpdatedBefore = new ParameterSimple("updatedBefore")
            {
                Label = "Updated before date",
                Notes = "Return issues updated before this date.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Date,
            };
            pUpdatedAfter = new ParameterSimple("updatedAfter")
            {
                Label = "Updated after date",
                Notes = "Return issues updated after this date.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Date,
            };
            pCustomRequestUrl = new ParameterSimple("customRequestUrl")
            {
                Label = "Custom request URL",
                Notes = "e.g. /rest/api/2/search?jql=assignee=username ORDER BY createdDate",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String,
            };
            // Minimum of 1 keeps the caps in WriteLoopedTable positive; when left empty, paging
            // runs until the server reports no further pages.
            pMaxResults = new ParameterSimple("maxResults")
            {
                Label = "Max results",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Int,
                Minimum = 1,
                Notes = "Value should be greater than {lowerLimitMaxResults}"
            };

            // Column names here must match those written by WriteAuthCheckTable: "authenticated"
            // with value "true" marks success, and "error_message" carries the reason on failure.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .AsRequired(pBaseUrl, pUserName, pPassword)
                .SetNotes(
                    CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            ts.AddTableDefinition("AllProjects")
                .AsRequired(pBaseUrl, pUserName, pPassword)
                .AsOptional(pMaxResults)
                .SetNotes("Get all projects for the authenticated user.")
                ;

            ts.AddTableDefinition("AllIssues")
                .AsRequired(pBaseUrl, pUserName, pPassword)
                .AsOptional(pBaseColumnsOnFirstPageOfResults, pProjectIdOrKey, pCreatedAfter, pCreatedBefore, pUpdatedAfter, pUpdatedBefore, pMaxResults)
                .SetNotes("Get all issues.")
                ;

            // Takes the same filters as AllIssues but is marked raw. WriteTable returns the first
            // search response as one XML string, without paging, so maxResults and the column
            // option have no effect on it.
            ts.AddTableDefinition("IssuesAsRawXml")
                .AsRequired(pBaseUrl, pUserName, pPassword)
                .AsOptional(pBaseColumnsOnFirstPageOfResults, pProjectIdOrKey, pCreatedAfter, pCreatedBefore, pUpdatedAfter, pUpdatedBefore, pMaxResults)
                .SetIsRaw().SetNotes("Get all issues as raw XML.")
                ;

            ts.AddTableDefinition("Worklog")
                .AsRequired(pBaseUrl, pUserName, pPassword, pIssueIdOrKey)
                .AsOptional(pMaxResults)
                .SetNotes("Get worklog for an issue.")
                ;

            ts.AddTableDefinition("Comments")
                .AsRequired(pBaseUrl, pUserName, pPassword, pIssueIdOrKey)
                .AsOptional(pMaxResults)
                .SetNotes("Get comments for an issue.")
                ;

            ts.AddTableDefinition("History")
                .AsRequired(pBaseUrl, pUserName, pPassword, pIssueIdOrKey)
                .AsOptional(pMaxResults)
                .SetNotes("Get history for an issue.")
                ;

            // Raw table whose URL path is supplied by the user and appended to the base URL; the
            // response is converted to XML and returned unpaged.
            ts.AddTableDefinition("CustomRequest")
                .AsRequired(pBaseUrl, pUserName, pPassword, pCustomRequestUrl)
                .SetIsRaw()
                .SetNotes("See <a href='https://docs.atlassian.com/jira/REST/latest/' target='_blank'>API docs</a> to construct a custom request. Note that any parameters e.g. JQL should be URL encoded. Returns results as XML.")
                ;
        }

        /// <summary>
        /// Runs before each request the helper sends. When the request state is a BasicAuth, it
        /// sets a JSON content type and a Basic Authorization header built from that state.
        /// Requests whose state is anything else are sent unchanged.
        /// </summary>
        private void onConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            var ba = e.State as BasicAuth;

            // Add Basic Authentication to the request. For more information, see: http://en.wikipedia.org/wiki/Basic_access_authentication

            if (ba != null)
            {
                e.WebRequest.ContentType = "application/json";
                e.WebRequest.Headers.Add("Authorization", ba.GetAuthHeaderValue());

            }
        }

        // The backend calls this method to get the requested data
        public override void onRequestTable(RequestPackage r)
        {
            // Snapshot of all parameter values, filled inside the locked callback so later work
            // does not see concurrent UI changes.
            var inputs = new Inputs();
            // A common pattern is for the Connector to, on the background thread, lock and collect any required input parameter values. It can then use those values
            // without the fear that said values will be changed irrespective of how long it takes to do the work. This is important because any modifications to
            // an input parameter UI control through use and settings of values that are bound to it, such as IsEnabled or CurrentValueAsDateTime, are mirrored on your
            // parameter behind the scenes. You do not need to worry about any races you may create as you're leveraging the protection that this method provides by
            // taking the lock and holding it while all your tables configure the incoming parameter values for use on the background thread.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.baseUrl = pBaseUrl.CurrentValue;
                inputs.username = pUserName.CurrentValue;
                inputs.password = pPassword.CurrentValue;
                inputs.baseColumnsOnFirstPageOfResults = pBaseColumnsOnFirstPageOfResults.CurrentValueAsBool();
                inputs.projectIdOrKey = pProjectIdOrKey.CurrentValue;
                inputs.issueIdOrKey = pIssueIdOrKey.CurrentValue;
                inputs.customRequestUrl = pCustomRequestUrl.CurrentValue;
                inputs.createdBefore = pCreatedBefore.CurrentValueAsDate();
                inputs.createdAfter = pCreatedAfter.CurrentValueAsDate();
                inputs.updatedBefore = pUpdatedBefore.CurrentValueAsDate();
                inputs.updatedAfter = pUpdatedAfter.CurrentValueAsDate();
                inputs.maxResults = pMaxResults.CurrentValueAsInt();
            });


            // Every table except the name checked here needs both a username and a password.
            // Without them the user sees a balloon and the request fails with an exception before
            // any HTTP call.
            if ((string.IsNullOrEmpty(inputs.username) || string.IsNullOrEmpty(inputs.password)) && !r.TableNameIsOneOf("OtherData"))
            {
                HostServices.AttemptToShowUserBalloon($"{Name} not authenticated.");
                throw new APIConnectorException($"No username or password found for {Name}", this);
            }

            // Dispatches using the snapshot, not the live parameters, so the values stay fixed for
            // the whole download.
            WriteTable(r, r.TableName, inputs);
        }

        /// <summary>
        /// Chooses the endpoint and output shape for each table name. Paged tables go through
        /// WriteLoopedTable with an XPath selecting the row nodes, raw tables write the converted
        /// XML of a single response, and unknown names throw an unsupported-table exception.
        /// </summary>
        private void WriteTable(RequestPackage r, string tbl, Inputs inputs)
        {
            /*
             * The JQL begins with the Project or Filter fields, so you can build a search that broadly hits one or more projects and then narrow it down using more refined criteria. 
             * Each clause consists of a field name (e.g. Project), an operator (e.g. =) and a value. 
             * More advanced clauses are joined with additional keywords such as AND and OR.
             */

            switch (tbl)
            {
                case "CanAuthenticate":
                    WriteAuthCheckTable(r, inputs.baseUrl, inputs.username, inputs.password);
                    return;
                case "AllProjects":
                    const string allProjectsUrl = "/rest/api/2/project";
                    // The projects endpoint returns a JSON array; WriteLoopedTable wraps arrays
                    // under a "projects" key, which is why this selector is "//projects".
                    WriteLoopedTable(allProjectsUrl, r, inputs, "//projects"
                        // do not hit the tuning widths logic
                        , false
                    );
                    return;
                case "AllIssues":

                    /* 
                     * JQL RELATED LINKS
                     * https://confluence.atlassian.com/display/JIRA/Advanced+Searching
                     * https://confluence.atlassian.com/display/JIRA/Saving+a+Search 
                     * https://confluence.atlassian.com/display/JIRA/Configuring+Advanced+Issue+Searching
                     * 
                     * JQL REFERENCE
                     * https://confluence.atlassian.com/display/JIRA/Advanced+Searching
                     */

                    var allQuery = Param.Get(new Param("jql",
                        BuildJql(
                            new JqlIdOperation("project", "=", inputs.projectIdOrKey)
                            , new JqlDateOperation("created", ">", inputs.createdAfter)
                            , new JqlDateOperation("created", "<", inputs.createdBefore)
                            , new JqlDateOperation("updated", ">", inputs.updatedAfter)
                            , new JqlDateOperation("updated", "<", inputs.updatedBefore)
                            )));

                    // The query string from Param.Get is appended straight to the path;
                    // WriteLoopedTable later adds startAt with "&" or "?" depending on whether the
                    // path already holds a "?".
                    var allRecentIssues = string.Format("/rest/api/2/search{0}", allQuery);
                    WriteLoopedTable(allRecentIssues, r, inputs, "//issues"
                        // do not hit the tuning widths logic
                        , false
                    );
                    return;
                case "IssuesAsRawXml":
                    var rawQuery = Param.Get(new Param("jql",
                        BuildJql(
                            new JqlIdOperation("project", "=", inputs.projectIdOrKey)
                            , new JqlDateOperation("created", ">", inputs.createdAfter)
                            , new JqlDateOperation("created", "<", inputs.createdBefore)
                            , new JqlDateOperation("updated", ">", inputs.updatedAfter)
                            , new JqlDateOperation("updated", "<", inputs.updatedBefore)
                            )));

                    var rawUrl = string.Format("/rest/api/2/search{0}", rawQuery);

                    // A single GET with no paging: only the first page of search results is
                    // returned.
                    var responseData = MakeRequest(eHTTPMethod.GET,
                        ConnectorHelpers.ConcatenateUrls(inputs.baseUrl, rawUrl), inputs.username, inputs.password, null
                        , "IssuesAsRawXml");
                    // The JSON body is converted to an XML document and written whole as the raw
                    // result.
                    var xml = DataHelper.ConvertJsonToXml(responseData.ReadString(), null);
                    r.WriteRAW(xml.OuterXml);
                    return;
                case "Worklog":
                    string worklogUrl = string.Format("/rest/api/2/issue/{0}/worklog", inputs.issueIdOrKey);
                    WriteLoopedTable(worklogUrl, r, inputs, "//worklogs"
                        // do not hit the tuning widths logic
                        , false
                    );
                    return;
                case "Comments":
                    string commentUrl = string.Format("/rest/api/2/issue/{0}/comment", inputs.issueIdOrKey);
                    WriteLoopedTable(commentUrl, r, inputs, "//comments"
                        // do not hit the tuning widths logic
                        , false
                    );
                    return;
                case "History":
                    // This URL already has a query string, so WriteLoopedTable adds startAt with
                    // "&". The row nodes come from the changelog expansion and are flattened
                    // rather than converted directly.
                    string historyUrl = string.Format("/rest/api/2/issue/{0}?fields=summary&expand=changelog", inputs.issueIdOrKey);
                    WriteLoopedTable(historyUrl, r, inputs, "//histories"
                        // do not hit the tuning widths logic
                        , true
                    );
                    return;
                case "CustomRequest":
                    // The custom path is joined to the base URL as given; any query values in it
                    // must already be URL encoded.
                    var responseData1 = MakeRequest(eHTTPMethod.GET,
                        ConnectorHelpers.ConcatenateUrls(inputs.baseUrl, inputs.customRequestUrl), inputs.username, inputs.password, null
                        , "CustomRequest");
                    var xml1 = DataHelper.ConvertJsonToXml(responseData1.ReadString(), null);
                    r.WriteRAW(xml1.OuterXml);
                    return;
                default:
                    throw new APIConnectorUnsupportedTableException(this, tbl);
            }
        }

        /// <summary>
        /// Holds the values copied from the parameters for one request. Nullable fields stay null
        /// when a parameter is left empty; for example, a null maxResults means no cap.
        /// </summary>
        private class Inputs
        {
            internal string baseUrl;
            internal string username;
            internal string password;
            internal string projectIdOrKey;
            internal string issueIdOrKey;
            internal string customRequestUrl;
            internal bool? baseColumnsOnFirstPageOfResults;
            internal DateTime? createdBefore;
            internal DateTime? createdAfter;
            internal DateTime? updatedBefore;
            internal DateTime? updatedAfter;
            internal int? maxResults;
        }

        /// <summary>
        /// Joins the valid operations with " and ", skipping invalid ones. For example, a project
        /// and a created-after filter give "&lt;project clause&gt; and &lt;created clause&gt;",
        /// while no valid operations give an empty string. Each clause is written from the
        /// operation's ToString.
        /// </summary>
        private string BuildJql(params JqlOperation[] operations)
        {
            // documentation for jql api
            // expand=changelog, if used in conjunction with ID or Key.
            // https://confluence.atlassian.com/display/JIRADEV/JIRA+REST+API+for+Remote+Applications

            var sb = new StringBuilder();

            foreach (var op in operations)
            {
                if (op.IsValid)
                {
                    // The separator goes before every clause except the first kept one, so skipped
                    // operations never leave a leading or doubled " and ".
                    if (sb.Length > 0)
                    {
                        sb.Append(" and ");
                    }

                    sb.Append(op);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Downloads a paged endpoint. Each page is fetched and converted to XML, the nodes
        /// matching nodeSelector are collected up to maxResults, and the next page is requested
        /// while the response's total exceeds startAt plus maxResults. Rows are written per page or
        /// once at the end, depending on baseColumnsOnFirstPageOfResults.
        /// </summary>
        private void WriteLoopedTable(string partialUrl, RequestPackage r, Inputs inputs, string nodeSelector, bool flatten = false)
        {
            var limitOnResultsPerRequest = true;

            string requestUrl = ConnectorHelpers.ConcatenateUrls(inputs.baseUrl, partialUrl);

            int nodesWritten = 0;
            // In accumulate mode this list keeps growing across pages; in per-page mode it is
            // cleared after each write.
            var nodesToProcess = new List<XmlNode>();

            // Stops when no next page URL was set, or when the row cap is reached. With no
            // maxResults, only the end of paging or an empty page ends the loop.
            while (requestUrl != null && (!inputs.maxResults.HasValue || nodesWritten < inputs.maxResults.Value))
            {
                var responseData = MakeRequest(eHTTPMethod.GET, requestUrl, inputs.username,
                    inputs.password, null
                    , r.TableName);

                string responseString = responseData.ReadString();

                // json lists must be prefixed so they will round trip to xml
                if (responseString.StartsWith("[") && responseString.EndsWith("]"))
                {
                    // Wraps a top-level JSON array in an object under the key "projects" so it
                    // converts to XML with a root. For example, "[{...},{...}]" becomes
                    // "{projects: [{...},{...}]}", and selector "//projects" then yields one node
                    // per element.
                    responseString = string.Format("{{projects: {0}}}", responseString);
                }

                var xml = DataHelper.ConvertJsonToXml(responseString);
                if (r.Progress.Cancelled) break;

                var nodes = xml.SelectNodes(nodeSelector);

                // Caps this page at the rows still allowed. For example, maxResults 120 with 100
                // rows already counted and a page of 50 nodes takes 20.
                var nodesReturned = inputs.maxResults.HasValue ? Math.Min(nodes.Count, inputs.maxResults.Value - nodesWritten) : nodes.Count;
                
                // An empty page ends the loop even if the total says more rows exist.
                if (nodesReturned == 0)
                {
                    break;
                }

                for (var i = 0; i < nodesReturned; i++)
                {
                    var node = nodes.Item(i);
                    nodesToProcess.Add(node);
                }

                // The flag is read without a null check; it holds a value through the parameter's
                // default of true.
                if (inputs.baseColumnsOnFirstPageOfResults.Value)
                {
                    // Per-page mode: rows are counted, written immediately, and the list is
                    // cleared so the next page starts empty.
                    nodesWritten += nodesToProcess.Count;
                    WriteNodes(r, flatten, nodesToProcess);
                    nodesToProcess.Clear();
                }
                else
                {
                    // Accumulate mode: the count is the size of the growing list, since nothing
                    // has been written yet.
                    nodesWritten = nodesToProcess.Count;
                }

                if (r.Progress.Cancelled) break;

                // Check if there are additional items to return: https://developer.atlassian.com/static/rest/jira/4.2.html
                var total = 0;
                bool totalParsedSuccessfully = false;
                var totalRow = xml.SelectSingleNode("//total");
                
                // "//total" takes the first total element anywhere in the page; a missing or
                // non-numeric value leaves the progress total unknown and also stops paging below.
                if (!string.IsNullOrEmpty(totalRow?.InnerText))
                {
                    totalParsedSuccessfully = int.TryParse(totalRow.InnerText, out total);
                }

                if (totalParsedSuccessfully)
                {
                    // Progress total is the smaller of the server total and the cap. For example,
                    // total 500 with maxResults 120 shows progress out of 120.
                    int progressTotalCount = inputs.maxResults.HasValue ? Math.Min(inputs.maxResults.Value, total) : total;
                    r.Progress.Set(progressTotalCount, nodesWritten, $"Downloaded {nodesWritten} of {progressTotalCount} rows");
                }
                else
                {
                    r.Progress.Set(0, nodesWritten, $"Downloaded {nodesWritten} rows");
                }

                var startAtRow = xml.SelectSingleNode("//startAt");
                var maxResultRow = xml.SelectSingleNode("//maxResults");
                // Next page only when startAt, maxResults and total all parse and total is larger
                // than startAt plus maxResults. For example, with pages of 50 and total 120,
                // startAt goes 0, 50, 100; at 100, 150 is not below 120, so paging stops.
                if (!string.IsNullOrEmpty(startAtRow?.InnerText) && !string.IsNullOrEmpty(maxResultRow?.InnerText)
                    && limitOnResultsPerRequest && int.TryParse(startAtRow.InnerText, out int startAt) &&
                    int.TryParse(maxResultRow.InnerText, out int maxResults1) && totalParsedSuccessfully &&
                    total > startAt + maxResults1)
                {
                    int startAtToUse = startAt + maxResults1;

                    // Adds startAt with "&" if the path already has a query string, else "?". The
                    // parameter is appended to the original partial URL each time, so it never
                    // repeats.
                    string charToUse = partialUrl.Contains("?") ? "&" : "?";
                    requestUrl = ConnectorHelpers.ConcatenateUrls(inputs.baseUrl, partialUrl + $"{charToUse}startAt={startAtToUse}");
                }
                else
                {
                    requestUrl = null;
                }
            }

            // When no rows were gathered, a single-column "message" table is written instead, so
            // the caller always receives some output.
            if (nodesWritten == 0)
            {
                using (var dt = new DataTable())
                {
                    dt.Columns.Add("message");
                    dt.Rows.Add("No results returned.");
                    r.WriteSingle(dt);
                }
            }
            else if (inputs.baseColumnsOnFirstPageOfResults != null && !inputs.baseColumnsOnFirstPageOfResults.Value)
            {
                r.Progress.Set(nodesToProcess.Count,nodesToProcess.Count, $"Writing {nodesToProcess.Count} rows");
                WriteNodes(r, flatten, nodesToProcess);
            }
        }

        /// <summary>
        /// Turns XML nodes into a data table and writes it. The flatten flag picks
        /// FlattenToDataTable; otherwise the nodes go through ConvertToDataTable. The table is
        /// disposed after writing.
        /// </summary>
        private void WriteNodes(RequestPackage r, bool flatten, List<XmlNode> nodesToProcess)
        {
            if (flatten)
            {
                using (var data = DataHelper.FlattenToDataTable(nodesToProcess))
                {
                    r.Write(data);
                }
            }
            else
            {
                using (var data = DataHelper.ConvertToDataTable(nodesToProcess))
                {
                    r.Write(data);
                }
            }
        }

        /// <summary>
        /// Writes one row: "true" with "NA" when the current-user endpoint returns a name equal to
        /// the username, ignoring case. Otherwise it writes "false" and a reason; request failures
        /// are caught and their message, plus any header hint, becomes the reason.
        /// </summary>
        private void WriteAuthCheckTable(RequestPackage r, string baseUrl, string username, string password)
        {
            using (var dt = new DataTable())
            {
                dt.Columns.Add("authenticated");
                dt.Columns.Add("error_message");

                // Empty credentials are reported as rows here instead of being sent to the server.
                if (string.IsNullOrEmpty(username))
                {
                    dt.Rows.Add("false", "No username found.");
                }
                else if (string.IsNullOrEmpty(password))
                {
                    dt.Rows.Add("false", "No password found.");
                }
                else
                {
                    try
                    {
                        var currentUserUrl = "/rest/api/2/myself";
                        var data = MakeRequest(eHTTPMethod.GET,
                            ConnectorHelpers.ConcatenateUrls(baseUrl, currentUserUrl), username, password, null
                            , "CanAuthenticate");

                        var xml = DataHelper.ConvertJsonToXml(data.ReadString());
                        // "//name" takes the first name element in the whole response, which is
                        // compared to the given username.
                        var name = xml.SelectSingleNode("//name");

                        if (name != null && name.InnerText.Equals(username, StringComparison.InvariantCultureIgnoreCase))
                        {
                            dt.Rows.Add("true", "NA");
                        }
                        else
                        {
                            dt.Rows.Add("false", name == null ? "No username returned" : "Username did not match");
                        }

                    }
                    catch (Exception excp)
                    {
                        var msg = excp.Message;

                        // Appends the denial-header hint, if any, directly to the exception
                        // message with no separator.
                        var extra = GetExtraInfo(excp);
                        if (!string.IsNullOrEmpty(extra))
                        {
                            msg += extra;
                        }

                        dt.Rows.Add("false", msg);
                    }
                }

                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Reads the authentication-denied header from an inner WebException's response. A CAPTCHA
        /// marker gives a login hint, and any other value is returned as is. Returns empty when
        /// there is no such header or when reading it throws, because every exception is swallowed.
        /// </summary>
        private static string GetExtraInfo(Exception excp)
        {
            string extra = string.Empty;

            try
            {
                if (excp.InnerException is System.Net.WebException)
                {
                    var wex = (System.Net.WebException) excp.InnerException;
                    var headerValue = wex.Response?.Headers[HeaderAuthDeniedReason];
                    if (!string.IsNullOrEmpty(headerValue))
                    {
                        if (headerValue.Contains(CaptchaChallenge))
                        {
                            // Splitting on "login-url=" with empty entries removed; exactly two
                            // parts means the text after the marker is used as the login address
                            // in the message.
                            var values = headerValue.Split(new string[] {LoginUrlAttributeName},
                            StringSplitOptions.RemoveEmptyEntries);
                            if (values.Length == 2 && !string.IsNullOrEmpty(values[1]))
                            {
                                var url = values[1];
                                extra = $"Please login manually at {url} and complete the CAPTCHA challenge.";
                            }
                            else
                            {
                                extra = "Please login manually and complete the CAPTCHA challenge.";
                            }
                        }
                        else
                        {
                            extra = headerValue;
                        }
                    }
                }
            }
            catch ( Exception )
            {
            }

            return extra;
        }

        /// <summary>
        /// Sends one request through the shared helper with a fresh BasicAuth as its state, then
        /// records timing against the table name. If the helper throws, the call is not tracked and
        /// the exception reaches the caller.
        /// </summary>
        private IHttpHelperBasicResponse MakeRequest(eHTTPMethod method, string url, string username, string password, object enclosedEntityStringOrByteArray
            , string tableName)
        {
            var basicAuth = new BasicAuth(username, password);
            var startedAt = DateTime.Now;
            var result = _httpHelper.MakeRequest(method, url, enclosedEntityStringOrByteArray, basicAuth);
            TrackAPICall(startedAt, TrackingInfo.Table(tableName));
            return result;
        }

        /// <summary>
        /// Carries credentials from MakeRequest to onConfigureRequest and builds the Basic header
        /// value.
        /// </summary>
        private class BasicAuth
        {
            private readonly string _username;
            private readonly string _password;

            public BasicAuth(string username, string password)
            {
                _username = username;
                _password = password;
            }

            /// <summary>
            /// Encodes "username:password" as UTF-8 Base64. For example, username "a" and password
            /// "b" give "a:b", which becomes "Basic YTpi".
            /// </summary>
            public string GetAuthHeaderValue()
            {
                string authInfo = $"{_username}:{_password}";
                string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo));
                return $"Basic {auth}";
            }
        }

        public override IRequiredPermissions GetRequiredPermissions()
        {
            var baseUrl = Settings.GetSetting("baseUrl", "YOUR-BASE-URL").ToString();
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }

            baseUrl += "*";

            return new SimpleRequiredPermissionsList(baseUrl);
        }

        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return UsefulLink.Single("Latest updates", "https://developer.atlassian.com/jiradev/latest-updates");
        }

        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("REST API docs", "https://docs.atlassian.com/jira/REST/latest/");
        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single("Atlassian Cloud System Status", "https://www.atlassian.com/cloud/status");
        }

        /// <summary>
        /// No RSS feed is offered for this API; null is returned.
        /// </summary>
        public override string GetRSSFeedForAPI()
        {
            return null;
        }


        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return new List<UsefulLink>() {new UsefulLink("Atlassian Customer Agreement", "https://www.atlassian.com/legal/customer-agreement", "")};
        }

        /// <summary>
        /// Fixed price band for this connector.
        /// </summary>
        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.Silver;
        }

        public override string LefAttributeName => "JIRA";
    }
}
