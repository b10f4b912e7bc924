/*
 * Exposes a MailChimp account as a set of named tables: PopulateTableSet declares the parameters
 * and table schemas and configures the shared HTTP helper, and onRequestTable later serves each
 * table request. Most tables go through runAPIRequest1/runAPIRequest2, which page through a JSON
 * endpoint with count and offset, convert each page to XML and write rows through the table's
 * selectors. The List table instead downloads a line-per-record export, builds columns from the
 * first line and streams rows in batches. The _http helper and parameter fields are set once in
 * PopulateTableSet and must exist before any request is served. Responses for List and MemberInfo
 * are cached for DEFAULT_CONNECTIONS_CACHE_HOURS.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace MailChimpConnectorV2
{
    public class MailChimpConnectorV2 : APIConnectorBase
    {
        /// <summary>
        /// Page size sent as the count query value on every paged endpoint; also the step used to
        /// compute each next offset.
        /// </summary>
        const int DEFAULT_COUNT = 300;
        /// <summary>
        /// Prefix of every cache key built here, so changing it makes all earlier cache entries
        /// unreachable.
        /// </summary>
        const string CACHE_VERSION = "1";
        /// <summary>
        /// Used both in the user-facing table note and as the age after which cached responses are
        /// deleted before a read.
        /// </summary>
        const int DEFAULT_CONNECTIONS_CACHE_HOURS = 6;

        /// <summary>
        /// Format tagged onto list export date columns so the host can parse them as timestamps.
        /// </summary>
        static readonly string _listDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Matched by prefix in GetAdditionalFields, so renamed duplicates such as CONFIRM_TIME_1
        /// still count as date columns.
        /// </summary>
        static readonly IList<string> LIST_DATE_COLS = new List<string>
{
    "CONFIRM_TIME", "LAST_CHANGED"
};
        /// <summary>
        /// Matched by exact name in GetAdditionalFields; these are column names produced from the
        /// JSON endpoints.
        /// </summary>
        static readonly IList<string> OTHER_DATE_COLS = new List<string>
{
    "clicks_last_click", "create_time", "created_at", "date_created", "last_changed", "last_click", "last_login", "opens_last_open", "send_time", "stats_campaign_last_sent", "stats_last_sub_date", "stats_last_unsub_date", "timestamp", "timestamp_opt", "timestamp_signup", "updated_at"
};

        /// <summary>
        /// Returned whenever no usable API key is stored, since the data centre part of the host
        /// name cannot be known without one.
        /// </summary>
        readonly static IRequiredPermissions NO_KEY_SET_PERMISSIONS = new SimpleRequiredPermissionsList
(new[]
{
    "https://[YOUR_DATA_CENTRE].api.mailchimp.com/"
});

        #region boilerplate code that doesn't need changing

        public override string APIVersion => "3.0";

        /// <summary>
        /// For a date column, returns three derived fields that slice the stored text: characters
        /// 1-10 give the date and characters 12-19 give the time, skipping the separator at
        /// position 11. A value shaped like YYYY-MM-DDThh:mm:ss becomes timestamp "YYYY-MM-DD
        /// hh:mm:ss", date "YYYY-MM-DD" and time "hh:mm:ss". Any other column returns null, meaning
        /// no extra fields.
        /// </summary>
        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {
            if (LIST_DATE_COLS.Any(columnName.StartsWith) || OTHER_DATE_COLS.Contains(columnName))
            {
                return new[]
                {
                    GetAdditionalFieldsHelper.Timestamp($"left({columnName}, 10) & ' ' & mid({columnName}, 12, 8)", "YYYY-MM-DD hh:mm:ss", qualifier, columnName),
                    GetAdditionalFieldsHelper.Date($"left({columnName}, 10)", "YYYY-MM-DD", qualifier, columnName),
                    GetAdditionalFieldsHelper.Time($"mid({columnName}, 12, 8)", "hh:mm:ss", qualifier, columnName)
                };
            }

            return null;
        }

        #endregion

        #region Parameters

        IHttpHelper _http;
        ParameterSimple pAPIKey;
        ParameterSimple pCampaignId;
        ParameterSimple pListId;
        ParameterSimple pEmail;

        /// <summary>
        /// Adds the Authorization header only when the request state is a MailChimpAPIKey. Requests
        /// sent without state, such as the List export download, get no header and carry the key in
        /// the query string instead.
        /// </summary>
        static void _http_ConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            var apiKey = e.State as MailChimpAPIKey;
            if (apiKey != null) e.WebRequest.Headers.Add("Authorization", $"apikey {apiKey.APIKey}");
        }
        #endregion

        #region PopulateTableSet

        /// <summary>
        /// Runs before any onRequestTable call; it assigns _http and the parameter fields that
        /// request handling reads, and registers each table with its required parameters and
        /// schema.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            _http = HostServices.GetHttpHelper();
            // The factory builds a fresh strategy per request, so isFirst is per request. That
            // strategy retries exactly once, after a one second pause, and only when the failure
            // parses as a web error with status 500; any other error, or a second 500, is passed
            // on.
            _http.SetRetryStrategy(() =>
            {
                var isFirst = true;
                return new SimpleRetryWebRequestStrategy(ex =>
                {
                    var ex2 = WebExceptionDetails.FindAndParseWebException(ex);
                    if (!isFirst || ex2 == null || ex2.StatusCode != 500)
                        return false;
                    isFirst = false;
                    Thread.Sleep(1000);
                    return true;
                });
            });
            // Hooking this handler here means every request made through _http can receive the
            // Authorization header from its state object.
            _http.ConfigureRequest += _http_ConfigureRequest;

            // The cache note is left empty when IsRunningIntegratedInSense is true and appended to
            // the List and MemberInfo notes otherwise.
            var extraCacheTableDesc = HostServices.Environment.IsRunningIntegratedInSense
                ? ""
                : $"<br /><br />Note that the results of this table will be cached for {DEFAULT_CONNECTIONS_CACHE_HOURS} hours." +
                  $". You can clear the cache either via the UI or via a <a href='{ConvertHelpIdToURL("helpid:Using_web_connectors")}' target='_blank'>load script request</a>.";

            // Create Parameters
            pAPIKey = new ParameterSimple("APIKeyEncrypted") {Label = "API Key", ParameterMode = eInputParameterMode.StaticLoadScript, Type = eInputParameterType.String, UiType = eParameterExUIType.TxtBox, Encrypted = true, IsConnectionParam = true};
            // Campaign, list and email parameters have no mode set, unlike the API key, which is a
            // static, encrypted connection parameter.
            pCampaignId = new ParameterSimple("campaignId") {Label = "Campaign ID", Type = eInputParameterType.String};
            pListId = new ParameterSimple("listId") {Label = "List ID", Type = eInputParameterType.String};
            pEmail = new ParameterSimple("email") {Label = "Email Address", Type = eInputParameterType.String};

            // The email is validated before MemberInfo hashes it into the member URL.
            pEmail.AddValidationRule(new EmailValidationRule());

            // Create table definitions
            tableSet.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .SetColumns(new[] { "authenticated", "error_message", "response_time_ms" }, eSchemaErrorMode.Fixed, eSchemaColumnMode.Union)
                .AsRequired(pAPIKey)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            // UserInfo and CanAuthenticate both call the API root; UserInfo maps the whole DATA
            // node through SELS.AUTHED_USER.
            tableSet.AddTableDefinition("UserInfo")
                .SetColumns(SELS.AUTHED_USER, eSchemaErrorMode.ExceptionIfSelMissing)
                .AsRequired(pAPIKey);

            tableSet.AddTableDefinition("Lists")
                .AsRequired(pAPIKey)
                .SetColumns(SELS.LISTS, eSchemaErrorMode.ExceptionIfSelMissing)
                .SetNotes($"Retrieves all of the lists defined for your user account using {buildLink("http://developer.mailchimp.com/documentation/mailchimp/reference/lists/#read-get_lists", "this")} API endpoint.");

            // Schemaless because the export's columns come from the first line of the response,
            // not from a fixed selector list.
            tableSet.AddTableDefinition("List")
                .AsRequired(pAPIKey, pListId)
                .SetSchemaless(eSchemaErrorMode.ExceptionIfSelMissing)
                .SetNotes($"Returns members of a list and all of their associated details using {buildLink("https://developer.mailchimp.com/documentation/mailchimp/guides/how-to-use-the-export-api/", "this")} API endpoint.{extraCacheTableDesc}");

            tableSet.AddTableDefinition("ListGrowthHistory")
                .AsRequired(pAPIKey, pListId)
                .SetColumns(SELS.LIST_GROWTH_HISTORY, eSchemaErrorMode.ExceptionIfSelMissing)
                .SetNotes($"Returns a month-by-month summary of a specific list’s growth activity {buildLink("http://developer.mailchimp.com/documentation/mailchimp/reference/lists/growth-history/#read-get_lists_list_id_growth_history", "this")} API endpoint.");

            tableSet.AddTableDefinition("ListSegments")
                .AsRequired(pAPIKey, pListId)
                .SetColumns(SELS.LIST_SEGMENTS, eSchemaErrorMode.ExceptionIfSelMissing)
                .SetNotes($"Retrieves information about all available segments for a specific list using {buildLink("http://developer.mailchimp.com/documentation/mailchimp/reference/lists/segments/#read-get_lists_list_id_segments", "this")} API endpoint.");

            tableSet.AddTableDefinition("Campaigns")
                .AsRequired(pAPIKey)
                .SetColumns(SELS.CAMPAIGN, eSchemaErrorMode.ExceptionIfSelMissing)
                .SetNotes($"Gets the list of campaigns and their details using {buildLink("http://developer.mailchimp.com/documentation/mailchimp/reference/campaigns/#read-get_campaigns", "this")} API endpoint.");

            tableSet.AddTableDefinition("CampaignReport")
                .AsRequired(pAPIKey, pCampaignId)
                .SetColumns(SELS.CAMPAIGN_REPORT, eSchemaErrorMode.ExceptionIfSelMissing)
                .SetNotes($"Retrieves a specific campaign report using {buildLink("http://developer.mailchimp.com/documentation/mailchimp/reference/reports/#read-get_reports_campaign_id", "this")} API endpoint.");

            tableSet.AddTableDefinition("CampaignClickReport")
                .AsRequired(pAPIKey, pCampaignId)
                .SetColumns(SELS.CAMPAIGN_CLICKS, eSchemaErrorMode.ExceptionIfSelMissing)
                .SetNotes($"Retrieves a specific campaign report using {buildLink("http://developer.mailchimp.com/documentation/mailchimp/reference/reports/click-details/#read-get_reports_campaign_id_click_details", "this")} API endpoint.");

            tableSet.AddTableDefinition("CampaignTimeSeriesReport")
                .AsRequired(pAPIKey, pCampaignId)
                .SetColumns(SELS.CAMPAIGN_TIME_SERIES, eSchemaErrorMode.ExceptionIfSelMissing)
                .SetNotes($"Retrieves a specific campaign report using {buildLink("http://developer.mailchimp.com/documentation/mailchimp/reference/reports/#read-get_reports_campaign_id", "this")} API endpoint.");

            tableSet.AddTableDefinition("CampaignEmailActivityReport")
                .AsRequired(pAPIKey, pCampaignId)
                .SetColumns(SELS.CAMPAIGN_EMAIL_ACTIVITY, eSchemaErrorMode.ExceptionIfSelMissing)
                .SetNotes($"Retrieves a specific campaign report using {buildLink("http://developer.mailchimp.com/documentation/mailchimp/reference/reports/email-activity/", "this")} API endpoint.");

            // MemberInfo needs all three parameters: the list id and the hashed email together
            // form the member path.
            tableSet.AddTableDefinition("MemberInfo")
                    .AsRequired(pAPIKey, pListId, pEmail)
                    .SetColumns(SELS.MEMBER_INFO, eSchemaErrorMode.ExceptionIfSelMissing)
                    .SetNotes($"Get all the information for particular members of a list using {buildLink("http://apidocs.mailchimp.com/api/2.0/lists/member-info.php", "this")} API endpoint." + extraCacheTableDesc);
        }

        #endregion

        #region onRequestTable

        /// <summary>
        /// Parameter values are copied into a local Inputs object inside the thread-safe validation
        /// callback, so the rest of the method works on this request's snapshot rather than on the
        /// shared parameter objects.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            var inputs = new Inputs();
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.apiKey = pAPIKey.CurrentValue;
                inputs.campaignId = pCampaignId.CurrentValue;
                inputs.listId = pListId.CurrentValue;
                inputs.email = pEmail.CurrentValue;
            });
            
            // A missing key is reported only for tables that declare the API key parameter.
            // CanAuthenticate is let through so it can return a false row rather than throw.
            if (string.IsNullOrEmpty(inputs.apiKey) && tableSet.ContainsTableAndParameter(r.TableName, pAPIKey))
            {
                HostServices.AttemptToShowUserBalloon($"{Name} not authenticated.");
                if (!r.TableName.EXT_AreSameLetters("CanAuthenticate", true))
                    throw new APIConnectorException($"No API Key found for {Name}", this);
            }

            // Built even when the key is empty, so that CanAuthenticate can reach its own
            // empty-key branch.
            var mailChimpAPIKey = new MailChimpAPIKey(inputs.apiKey);

            switch (r.TableName)
            {
                // Failures never escape this table: both an empty key and any exception during the
                // check become a single row with authenticated set to false, an error message and
                // the elapsed time.
                case "CanAuthenticate":
                    using (var dt = DataHelper.CreateEmptyDataTable(new[] { "authenticated", "error_message", "response_time_ms" }))
                    {
                        if (string.IsNullOrEmpty(inputs.apiKey))
                        {
                            dt.Rows.Add("false", "No API Key found.", 0);
                        }
                        else
                        {
                            var sw = Stopwatch.StartNew();
                            try
                            {
                                // The check counts as a success only when the root response
                                // contains an account_id node; a reply without one is raised and
                                // caught below as a failure.
                                var response = _http.Get($"{mailChimpAPIKey.APIRoot}?exclude_fields=_links", mailChimpAPIKey);
                                var jsonXml = DataHelper.ConvertJsonToXml(response);
                                var account_id = jsonXml.SelectSingleNode("//account_id");
                                if (account_id == null)
                                    throw new APIConnectorException("Could not locate account_id in response.", this);
                                dt.Rows.Add("true", "", sw.Elapsed.TotalMilliseconds);
                            }
                            catch (Exception ex)
                            {
                                // Web errors are summarised with their parsed details; other
                                // exceptions fall back to their message.
                                var web = WebExceptionDetails.FindAndParseWebException(ex);
                                if (web != null)
                                    dt.Rows.Add("false", web.GetAsSummaryString(", "), sw.Elapsed.TotalMilliseconds);
                                else
                                    dt.Rows.Add("false", ex.Message, sw.Elapsed.TotalMilliseconds);
                            }

                        }
                        r.WriteSingle(dt);
                    }
                    break;
                case "UserInfo":
	            {
		            // The time is captured before the call so TrackAPICall records when the
		            // request started.
		            var apiCallDT = DateTime.Now;
		            var response = _http.Get($"{mailChimpAPIKey.APIRoot}?exclude_fields=_links", mailChimpAPIKey);
		            base.TrackAPICall(apiCallDT, TrackingInfo.Table(r.TableName));
		            var jsonXml = DataHelper.ConvertJsonToXml(response);
		            using (var dt = DataHelper.ConvertToDataTable(jsonXml.SelectNodes("DATA"), SELS.AUTHED_USER))
		            {
			            r.WriteSingle(dt);
		            }

                    break;
	            }
                case "List":
	            {
		            // The key holds the list id, so each list is cached separately. Expired
		            // entries are removed first so the following read returns only a fresh
		            // response or nothing.
		            var key = $"{CACHE_VERSION}_List_{inputs.listId}";
		            Cache.DeleteCacheItemIfOlderThan(key, TimeSpan.FromHours(DEFAULT_CONNECTIONS_CACHE_HOURS));
		            var response = Cache.GetFromCache(key); //cached for 6 hours
		            if (string.IsNullOrEmpty(response))
		            {
			            // The export download uses the export path on the key's data centre and
			            // passes the key as a query parameter, with no state object for the
			            // request handler.
			            var url = $"https://{mailChimpAPIKey.DataCentre}.api.mailchimp.com/export/1.0/list/?output=xml&id={inputs.listId}&apikey={inputs.apiKey}";
			            var apiCallDT = DateTime.Now;

			            response = _http.Get(url);
			            base.TrackAPICall(apiCallDT, TrackingInfo.Table(r.TableName));
			            Cache.SaveToCache(key, response);
		            }

		            // The whole response is first parsed as JSON only to spot an error object. A
		            // found error is rethrown as APIConnectorException, while any parse failure is
		            // ignored, because the export body is line-based and need not parse as one
		            // JSON document.
		            XmlDocument jsonXml;
		            try
		            {
			            jsonXml = DataHelper.ConvertJsonToXml(response);
                        var error = jsonXml.SelectSingleNode("DATA/error");
			            if (error != null)
                            throw new APIConnectorException("Error: " + response, this);
		            }
		            catch (APIConnectorException)
		            {
			            throw;
		            }
		            catch (Exception)
		            {
			            //don't worry about json issues for now. continue and hope the csv xml is ok
		            }

		            // Each non-empty line is treated as one JSON array: the first line holds the
		            // column names and every later line holds one record's values in the same
		            // order.
		            var splitForXml = response.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
		            var xmlNodeCount = splitForXml.Count();
		            var doStartupCols = true;
		            var xmlNodesDownloadedSoFar = 0;

		            using (var startupColsDt = new DataTable())
		            {
			            foreach (var xmlNode in splitForXml)
			            {
				            // Wrapping the line as the value of a data property lets the
				            // JSON-to-XML converter turn each array element into its own DATA/data
				            // node.
				            var xmlNodeDoc = DataHelper.ConvertJsonToXml($"{{data: {xmlNode}}}");

				            if (doStartupCols)
				            {
					            foreach (XmlNode xmNode in xmlNodeDoc.SelectNodes("//DATA/data"))
					            {
						            var colName = xmNode.InnerText;
                                    // Duplicate header names are renamed so the DataTable accepts
                                    // them, e.g. a second EMAIL column becomes EMAIL_1.
                                    var finalColName = getNextAvailableColumnName(startupColsDt, colName);
						            startupColsDt.Columns.Add(finalColName);
                                    // The check uses the original header name, so renamed
                                    // duplicates of a list date column are tagged too.
                                    if (LIST_DATE_COLS.Contains(colName))
					                    startupColsDt.Columns[finalColName].EXT_SetDataColumnTag(eDataType.Timestamp, _listDateTimeFormat);
					            }

					            doStartupCols = false;
				            }
				            else
				            {
					            // Values are placed by position, so the nth value of a line fills
					            // the nth header column.
					            var dr = startupColsDt.NewRow();
					            var col = 0;

					            foreach (XmlNode xmNode in xmlNodeDoc.SelectNodes("//DATA/data"))
					            {
						            dr[col] = xmNode.InnerText;
						            col++;
					            }

					            startupColsDt.Rows.Add(dr);

					            xmlNodesDownloadedSoFar++;

					            // Rows are flushed in batches of 10000 to keep memory bounded;
					            // progress and cancellation are checked only at these flush
					            // points.
					            if (startupColsDt.Rows.Count >= 10000)
					            {
						            r.Write(startupColsDt);
						            startupColsDt.Rows.Clear();
						            r.Progress.Set(splitForXml.Count(), xmlNodesDownloadedSoFar,
							         $"Processed {xmlNodesDownloadedSoFar} rows of {xmlNodeCount}.");
						            if (r.Progress.Cancelled) break;
					            }

					            // In preview within the integrated host, reading stops once the
					            // preview row limit of data rows has been reached.
					            if (HostServices.Environment.IsRunningIntegratedInSense && r.Environment == eEnvironment.Preview)
					            {
						            if (xmlNodesDownloadedSoFar >= CONSTS.SENSE_PREVIEW_ROW_LIMIT)
							            break;
					            }
				            }
			            }

			            // Writes the final partial batch, or everything when fewer than 10000 rows
			            // were read.
			            if (startupColsDt.Rows.Count > 0)
				            r.Write(startupColsDt);
		            }
                    break;
		            

	            }
                case "ListGrowthHistory":
                    // The xpath argument both counts rows for paging and selects the nodes that
                    // become rows.
                    runAPIRequest1(mailChimpAPIKey, r, $"lists/{inputs.listId}/growth-history", DEFAULT_COUNT, "DATA/history", SELS.LIST_GROWTH_HISTORY);
                    break;
                case "ListSegments":
                    runAPIRequest1(mailChimpAPIKey, r, $"lists/{inputs.listId}/segments", DEFAULT_COUNT, "DATA/segments", SELS.LIST_SEGMENTS);
                    break;
                case "Lists":
                    runAPIRequest1(mailChimpAPIKey, r, "lists?exclude_fields=_links", DEFAULT_COUNT, "DATA/lists", SELS.LISTS);
                    break;
                case "Campaigns":
                    runAPIRequest1(mailChimpAPIKey, r, "campaigns", DEFAULT_COUNT, "DATA/campaigns", SELS.CAMPAIGN);
                    break;
                case "CampaignReport":
                    // A null page size means a single request with no count or offset, suited to
                    // endpoints returning one object.
                    runAPIRequest1(mailChimpAPIKey, r, $"reports/{inputs.campaignId}", null, "DATA", SELS.CAMPAIGN_REPORT);
                    break;
                case "CampaignClickReport":
                    runAPIRequest1(mailChimpAPIKey, r, $"reports/{inputs.campaignId}/click-details", DEFAULT_COUNT, "DATA/urls_clicked", SELS.CAMPAIGN_CLICKS);
                    break;
                case "CampaignTimeSeriesReport":
                    // Reuses the report endpoint but extracts the timeseries nodes; unpaged, so
                    // only the first response is read.
                    runAPIRequest1(mailChimpAPIKey, r, $"reports/{inputs.campaignId}", null, "DATA/timeseries", SELS.CAMPAIGN_TIME_SERIES);
                    break;
                case "CampaignEmailActivityReport":
                    // Paging is counted on the email nodes, while rows come from their nested
                    // activity nodes, so one email can yield several rows.
                    runAPIRequest2(mailChimpAPIKey, r, $"reports/{inputs.campaignId}/email-activity", DEFAULT_COUNT, "DATA/emails", "DATA/emails/activity", SELS.CAMPAIGN_EMAIL_ACTIVITY);
                    break;
                case "MemberInfo":
	            {
		            // The email is lowercased before hashing, so addresses differing only in case
		            // map to the same member path.
		            var hashedEmail = md5(inputs.email.ToLower());
		            // The member cache key holds the list id and the email hash, so the same
		            // email in two lists maps to two cache entries.
		            var baseCacheKey = $"{CACHE_VERSION}_{r.TableName}_{inputs.listId}_{hashedEmail}";
		            // Passing a cache key makes this member lookup cached like the List export.
		            runAPIRequest1(mailChimpAPIKey, r, $"lists/{inputs.listId}/members/{hashedEmail}", null, "DATA", SELS.MEMBER_INFO, baseCacheKey);
		            break;
	            }

                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }

        /// <summary>
        /// Hashes the ASCII bytes of the input and renders each byte as two uppercase hex digits,
        /// giving a 32-character string.
        /// </summary>
        static string md5(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var sb = new StringBuilder();
                var inputBytes = Encoding.ASCII.GetBytes(input);
                var hash = md5.ComputeHash(inputBytes);

                for (var i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Single-xpath form of runAPIRequest2, for endpoints whose paging nodes are also the row
        /// nodes.
        /// </summary>
        void runAPIRequest1(MailChimpAPIKey apiKey, RequestPackage r, string endpoint, int? pageSize, string xpathToEstablishPagingContentsAndRows, List<Selector> SELS, string cacheKeyRoot = null)
        {
            runAPIRequest2(apiKey, r, endpoint, pageSize, xpathToEstablishPagingContentsAndRows, xpathToEstablishPagingContentsAndRows, SELS, cacheKeyRoot);
        }

        /// <summary>
        /// Requests the first page, writes its rows, then, when paged and total_items parses, keeps
        /// requesting until the counted nodes reach the total. Example with page size 300 and
        /// total_items 650: requests at offsets 0, 300 and 600 yield 300, 300 and 50 nodes, and the
        /// loop ends once 650 have been counted.
        /// </summary>
        void runAPIRequest2(MailChimpAPIKey apiKey, RequestPackage r, string endpoint, int? pageSize, string xpathToEstablishPagingContents, string xpathToExtractRowNodes, List<Selector> SELS, string cacheKeyRoot = null)
        {
            var url = apiKey.APIRoot + endpoint;
            // The joiner depends on whether the endpoint already carries a query, e.g.
            // lists?exclude_fields=_links gets &count=300 rather than ?count=300.
            var joiner = url.Contains("?") ? "&" : "?";
            if (pageSize != null)
                url += $"{joiner}count={pageSize.Value}";

            // Recomputed after count is added, so offset is always appended with an ampersand when
            // count is present.
            joiner = url.Contains("?") ? "&" : "?";

            var rqst = new Func<int, XmlDocument>(offset =>
            {
                var thisUrl = url;
                if (pageSize != null)
                    thisUrl += $"{joiner}offset={offset}";
                // Each offset gets its own cache entry, so cached pages line up with their
                // requests; with no cache root, caching is skipped entirely.
                var key = string.IsNullOrEmpty(cacheKeyRoot) ? null : $"{cacheKeyRoot}_{offset}";
                var response = "";
                if (!string.IsNullOrEmpty(key)) //only check the cache if the param has been set
                {
                    Cache.DeleteCacheItemIfOlderThan(key, TimeSpan.FromHours(DEFAULT_CONNECTIONS_CACHE_HOURS));
                    response = Cache.GetFromCache(key); //cached for 6 hours
                }

                if (string.IsNullOrEmpty(response))
                {
                    var apiCallDT = DateTime.Now;
                    // Every page is read with GET.
                    var httpResponse = _http.MakeRequest(eHTTPMethod.GET, thisUrl, state: apiKey);
                    base.TrackAPICall(apiCallDT, TrackingInfo.Table(r.TableName, ExtraInfo.Create(offset.ToString())));
                    response = httpResponse.ReadString();
	                if (!string.IsNullOrEmpty(key)) //only store in the cache if the param has been set
	                {
		                Cache.SaveToCache(key, response);
	                }
                }

                // Cached and fresh responses both go through the same JSON-to-XML conversion, so
                // callers cannot tell them apart.
                return DataHelper.ConvertJsonToXml(response);
            });

            r.Progress.Set(0, 0, $"Beginning download for {r.TableName}.");

            var sOffset = 0;
            var noOfRowsProcessed = 0;
            var extractedSoFar = 0;

            // The first page is always fetched at offset 0, paged or not.
            var xmlDoc = rqst(0);
            var nodes = xmlDoc.SelectNodes(xpathToEstablishPagingContents);
            noOfRowsProcessed += nodes.Count;

            // The extracted count is tracked separately from the paging count, because in preview
            // only part of a page may be written and nested row nodes can outnumber paging nodes.
            var nodesToExtract = Limit(xmlDoc.SelectNodes(xpathToExtractRowNodes), r.Environment, extractedSoFar);
            extractedSoFar += nodesToExtract.Count;

            using (var dt = DataHelper.ConvertToDataTable(nodesToExtract, SELS))
                r.Write(dt);

            var totalNode = xmlDoc.SelectSingleNode("//total_items");

            // Unpaged endpoints stop after the single response.
            if (pageSize == null)
                return;

            // If total_items is missing or not an integer, only the first page is returned.
            if (totalNode != null && int.TryParse(totalNode.InnerText, out var totalRows))
            {
                //directly from mailchimp 'Each endpoint requires you to pass in a count and an offset as URL parameters.' So we need to add this info to make a request.
                var total = Limit(totalRows, r.Environment);

                while (noOfRowsProcessed < total)
                {
                    if (r.Progress.Cancelled) break;

                    // The page index is multiplied by the page size, so offsets step 300, 600 and
                    // so on.
                    sOffset++;
                    xmlDoc = rqst(sOffset * pageSize.Value);
                    nodes = xmlDoc.SelectNodes(xpathToEstablishPagingContents);
                    r.Progress.Set(total, extractedSoFar, $"Processed {extractedSoFar} rows.");
                    noOfRowsProcessed += nodes.Count;

                    //if there are no rows, stop the load even if the noOfRowsProcessed doesn!t match the MC reported total number of rows. yep, it happens.
                    if (nodes.Count == 0)
                        break;

                    nodesToExtract = Limit(xmlDoc.SelectNodes(xpathToExtractRowNodes), r.Environment, extractedSoFar);
                    extractedSoFar += nodesToExtract.Count;

                    using (var dt = DataHelper.ConvertToDataTable(nodesToExtract, SELS))
                        r.Write(dt);
                }
            }
        }

        /// <summary>
        /// In preview within the integrated host, returns the preview row limit whatever the
        /// reported total; otherwise the total is kept unchanged.
        /// </summary>
        int Limit(int total, eEnvironment env)
        {
            if (HostServices.Environment.IsRunningIntegratedInSense && env == eEnvironment.Preview)
                return CONSTS.SENSE_PREVIEW_ROW_LIMIT;
            return total;
        }

        /// <summary>
        /// Trims a page so rows already written plus this page never exceed the preview limit, e.g.
        /// with a limit of 100 and 80 written, only the first 20 nodes are kept; outside preview,
        /// all nodes are returned.
        /// </summary>
        List<XmlNode> Limit(XmlNodeList xmlNodeList, eEnvironment env, int nodesDownloadedAlready)
        {
            var nodesToExtract = xmlNodeList.Cast<XmlNode>().ToList();

            if (HostServices.Environment.IsRunningIntegratedInSense && env == eEnvironment.Preview)
            {
                var rowLimit = CONSTS.SENSE_PREVIEW_ROW_LIMIT;

                if (nodesDownloadedAlready >= rowLimit)
                    return new List<XmlNode>();

                return nodesToExtract.Take(rowLimit - nodesDownloadedAlready).ToList();
            }
            return nodesToExtract;
        }

        /// <summary>
        /// Tries the name as given, then appends _1, _2 and so on until a name is free, e.g. EMAIL,
        /// EMAIL_1 and EMAIL_2 for three EMAIL headers.
        /// </summary>
        static string getNextAvailableColumnName(DataTable dt, string desiredColumnName)
        {
            if (dt.Columns[desiredColumnName] == null)
                return desiredColumnName;

            var candidate = desiredColumnName;
            var i = 1;

            while (dt.Columns[candidate] != null)
            {
                candidate = $"{desiredColumnName}_{i}";
                i++;
            }

            return candidate;
        }

        #endregion

        #region Connector properties

        /// <summary>
        /// Turned on because the List and MemberInfo requests read and write the connector cache.
        /// </summary>
        public override bool NeedCache => true;

        public override string Name => "Garvovex MailChimp Connector (v2)";

        public override string HelpUrl => ConvertHelpIdToURL("helpid:Mailchimp_connector");

        public override IEnumerable<UsefulLink> GetAPITermsOfUse() => UsefulLink.Single("API Use Policy", "http://mailchimp.com/legal/api_use/");

        public override IEnumerable<UsefulLink> GetAPIStatusPage() => UsefulLink.Single("API Status", "http://developer.mailchimp.com/status/");

        public override ePriceBand GetPriceBand() => ePriceBand.Five;

        public override string LefAttributeName => "MAILCHIMP";

        public override IEnumerable<UsefulLink> GetAPIChangeLog() => UsefulLink.Single("API Changelog", "http://developer.mailchimp.com/documentation/mailchimp/guides/changelog/");

        /// <summary>
        /// The stored APIKey setting decides the data centre host the connector needs; an empty
        /// setting or any failure while parsing the key falls back to the placeholder permission.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            try
            {
                var strAPIKey = Settings.GetSetting("APIKey", "").ToString();
                if (string.IsNullOrEmpty(strAPIKey)) return NO_KEY_SET_PERMISSIONS;
                var mcrAPIKey = new MailChimpAPIKey(strAPIKey);
                var permissions = new SimpleRequiredPermissionsList
(new[]
{
      $"https://{mcrAPIKey.DataCentre}.api.mailchimp.com/"
});
                return permissions;
            }
            catch (Exception)
            {
                return NO_KEY_SET_PERMISSIONS;
            }
        }

        #endregion

        /// <summary>
        /// Per-request copy of the parameter values, filled inside the thread-safe validation
        /// callback in onRequestTable.
        /// </summary>
        class Inputs
        {
            internal string apiKey;
            internal string campaignId;
            internal string listId;
            internal string email;
        }
    }
}
