/*
 * Exposes the Search Console v3 API as a set of named tables for the host connector framework.
 * PopulateTableSet must run first: it builds the OAuth2 implementation, the HTTP helper, the
 * parameter objects and the table definitions that onRequestTable later reads. For each request,
 * onRequestTable copies the current parameter values into a private Inputs snapshot, checks the
 * refresh token and the table name, then hands off to one of three writers. WriteTable makes one
 * call, WriteTableWithStatusColumn makes one call and reports failure as a row, and
 * WriteLoopedTable pages a POST query by startRow until rows run out, a cap is met or preview mode
 * stops it. Each writer converts the JSON reply to XML and selects nodes by XPath before building
 * a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;

namespace GoogleSearchConsoleConnector
{
    /// <summary>
    /// The parameter fields are shared by every request to this connector, so request values are
    /// copied out into Inputs and the later steps read only that copy.
    /// </summary>
    internal class GoogleSearchConsoleConnector : APIConnectorBase
    {        
        // ReSharper disable once MemberCanBePrivate.Global
        public int RowLimit = 5000;  
      
        /// <summary>
        /// Each parameter object is created in PopulateTableSet and named by dropping the leading
        /// 'p' from its field name. Its current value is read only inside the validation callback
        /// in onRequestTable.
        /// </summary>
        private ParameterSimple pSiteUrl;
        private ParameterSimple pStartDate;
        private ParameterSimple pEndDate;
        private ParameterSimple pDimensions;
        private ParameterSimple pSearchType;
        private ParameterSimple pDimensionFilter;
        private ParameterSimple pAggregationType;
        private ParameterSimple pMaxResults;
        /// <summary>
        /// Holds the OAuth2 token parameter. Its refresh_token is what each API call hands to the
        /// helper.
        /// </summary>
        private ParameterOAuth2Token pOauthToken;

        private static readonly IEnumerable<string> notImplementedTableNames = new List<string>() { 
            "OtherData"
        };
                        
        /// <summary>
        /// Assigned once in PopulateTableSet. Used for the auth check table, the token parameter
        /// and the permission list.
        /// </summary>
        private GoogleOAuth2Implementation _oauth2Implementation;
        /// <summary>
        /// HTTP helper bound to the OAuth2 implementation. Its ConfigureRequest event is wired to
        /// onConfigureRequest, so every call it makes gets a JSON content type.
        /// </summary>
        private IOAuth2WithRefreshTokenAPIHelper _httpGAPI;

        public override string HelpUrl => ConvertHelpIdToURL("helpid:Google_search_console_connector");
        public override string APIVersion => "v3";
        public override string Name => "Garvovex Google Search Console Connector";

        /// <summary>
        /// Builds the credentials, the helper, the parameters and four table definitions. The order
        /// matters: the helper and the token parameter both need the OAuth2 implementation to exist
        /// first.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            // External configuration decides whether caller-supplied OAuth2 client values are
            // used. Only that branch passes a redirect URL.
            var conf = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);
         
            // using customer provided credentials
            if (conf.AreAllOAuth2ValuesPresent())
                _oauth2Implementation = new GoogleOAuth2Implementation(HostServices.APICallTracker, conf.CLIENT_ID, conf.CLIENT_SECRET, "email https://www.googleapis.com/auth/webmasters.readonly", conf.REDIRECT_URL);
            // or not
            else
            {
                // Without complete external values, embedded encrypted client credentials are
                // decrypted at runtime and the same read-only scope is requested.
                var CLIENT_ID =
                    Encryptor.Decrypt("ENCRYPTED_CLIENT_ID_PLACEHOLDER");
                var CLIENT_SECRET = Encryptor.Decrypt("ENCRYPTED_CLIENT_SECRET_PLACEHOLDER");
                _oauth2Implementation = new GoogleOAuth2Implementation(HostServices.APICallTracker, CLIENT_ID, CLIENT_SECRET, "email https://www.googleapis.com/auth/webmasters.readonly");
            }

            // The helper must be created after _oauth2Implementation is chosen, because it is
            // built from it.
            _httpGAPI = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2Implementation);

            _httpGAPI.ConfigureRequest += onConfigureRequest;

            pOauthToken = new ParameterOAuth2Token(_oauth2Implementation);
                        
            // nameof(pSiteUrl).Substring(1) yields 'SiteUrl', so renaming the field also renames
            // the parameter users see.
            pSiteUrl = new ParameterSimple(nameof(pSiteUrl).Substring(1))
            {
                Label = "Site Url",
                ParameterMode = eInputParameterMode.MANDATORY,
                Type = eInputParameterType.STRING,
                Notes = "Site URL as returned by ListSites table."
            };

            pStartDate = new ParameterSimple(nameof(pStartDate).Substring(1))
            {
                Label = "Start Date",
                ParameterMode = eInputParameterMode.MANDATORY,
                Type = eInputParameterType.DATE,
                Notes = "Start date of the requested date range, in PST time (UTC - 8:00). Must be less than or equal to the end date. This value is included in the range."
            };
            pEndDate = new ParameterSimple(nameof(pEndDate).Substring(1))
            {
                Label = "End Date",
                ParameterMode = eInputParameterMode.MANDATORY,
                Type = eInputParameterType.DATE,
                Notes = "End date of the requested date range, in PST time (UTC - 8:00). Must be greater than or equal to the start date. This value is included in the range."
            };

            pDimensions = new ParameterSimple(nameof(pDimensions).Substring(1))
            {
                Label = "Dimensions",
                ParameterMode = eInputParameterMode.MANDATORY,
                Type = eInputParameterType.STRING,
                Notes = "Zero or more dimensions to group results by. Results are grouped in the order that you supply these dimensions. The list of valid dimension names is: date, country, device, page, query"
            };
            pSearchType = new ParameterSimple(nameof(pSearchType).Substring(1))
            {
                Label = "Search type",
                ParameterMode = eInputParameterMode.MANDATORY,
                Type = eInputParameterType.STRING,
                UiType = eParameterExUIType.DROPDOWN,
                Notes = "The search type to filter for."
            };
            // Limits the dropdown to the three search types offered.
            pSearchType.SetPossibleValues(new[] { "image", "video", "web" });
            var docsMarkup = "<a href='https://developers.google.com/webmaster-tools/v3/searchanalytics/query' target='_blank'>docs</a>";
            // The value is sent unescaped as the dimensionFilterGroups field of the query body, so
            // it must already be a JSON array like the example. onRequestTable rejects values that
            // repeat that key.
            pDimensionFilter = new ParameterSimple(nameof(pDimensionFilter).Substring(1))
            {
                Label = "Dimension Filter (JSON)",
                ParameterMode = eInputParameterMode.MANDATORY,
                Type = eInputParameterType.JSON,
                UiType = eParameterExUIType.TEXTAREA,
                Notes = "Filter to apply to the dimension grouping values. Must be in JSON format as per " + docsMarkup + " Consists of a dimension name, an operator, and a value. Examples: " + Environment.NewLine
                + "country equals FRA is [{\"groupType\": \"and\", \"filters\": [{\"dimension\": \"country\", \"operator\": \"equals\", \"expression\": \"FRA\"}]}]" + Environment.NewLine
            };

            // Inside the integrated host the notes drop the HTML anchor and show the link as plain
            // bracketed text.
            if (HostServices.Environment.IsRunningIntegratedInSense)
            {
                pDimensionFilter.Notes = "Filter to apply to the dimension grouping values. Must be in JSON format. [https://developers.google.com/webmaster-tools/v3/searchanalytics/query]"
                    + Environment.NewLine
                    + "Consists of a dimension name, an operator, and a value. Examples: " + Environment.NewLine
                    + "country equals FRA is [{\"groupType\": \"and\", \"filters\": [{\"dimension\": \"country\", \"operator\": \"equals\", \"expression\": \"FRA\"}]}]" + Environment.NewLine;
            }

            pAggregationType = new ParameterSimple(nameof(pAggregationType).Substring(1))
            {
                Label = "Aggregation Type",
                ParameterMode = eInputParameterMode.MANDATORY,
                Type = eInputParameterType.STRING,
                UiType = eParameterExUIType.DROPDOWN,
                Notes = "How data is aggregated. If aggregated by property, all data for the same property is aggregated; if aggregated by page, all data is aggregated by canonical URI. If you filter or group by page, choose auto; otherwise you can aggregate either by property or by page, depending on how you want your data calculated"
            };
            // The value becomes Inputs.maxResults, which WriteLoopedTable uses as an overall row
            // cap across all pages rather than as a page size.
            pMaxResults = new ParameterSimple(nameof(pMaxResults).Substring(1))
            {
                Label = "Max results",
                ParameterMode = eInputParameterMode.MANDATORY,
                Type = eInputParameterType.INTEGER,
                Minimum = 1,
                Notes = "Value should be greater than 0. Note that this is an approximate value as the API may return duplicates which are removed."
            };
            // Restricts the aggregation dropdown to three values.
            pAggregationType.SetPossibleValues(new[] { "auto", "byPage", "byProperty" });

            //CanAuthenticate Table
            var t = ts.AddTableDefinition("CanAuthenticate");

            // Marks CanAuthenticate as the connection-check table, with its schema and check
            // supplied by the OAuth2 implementation.
            t.SetIsConnectionCheckTable(GoogleOAuth2Implementation.CheckAuthTable)
             .SetSchema(GoogleOAuth2Implementation.CanAuthTableSchema)
             .AsRequired(pOauthToken)
             .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            // Needs only the token. Its rows come from siteEntry nodes through the single-call
            // writer.
            ts.AddTableDefinition("ListSites")
              .AsRequired(pOauthToken)
              .SetNotes("Lists the user's Search Console sites.");

            // Needs the token and a site URL. Errors are reported in a status column rather than
            // thrown.
            ts.AddTableDefinition("Site")
              .AsRequired(pOauthToken, pSiteUrl)
              .SetNotes("Retrieves information about specific site.");

            // Only this table accepts the query parameters. The date range is required and the
            // grouping, filter, aggregation and cap are optional.
            ts.AddTableDefinition("SearchAnalyticsQuery")
              .AsRequired(pOauthToken, pSiteUrl, pStartDate, pEndDate)
              .AsOptional(pDimensions, pSearchType, pDimensionFilter, pAggregationType, pMaxResults)
              .SetNotes(
                  "Allows you to query your search traffic data with filters and parameters that you define. The method returns zero or more rows grouped by the row keys (dimensions) that you define. You must define a date range of one or more days. When date is one of the dimensions, any days without data are omitted from the result list. To learn which days have data, issue a query without filters grouped by date, for the date range of interest."
                  + "<br />"
                  + "<strong>NOTE</strong> that totals as viewed in the Google Search Console may differ from values returned by the API/this connector - see " + buildLink(
                      "https://support.google.com/webmasters/answer/6155685?hl=en&ref_topic=4589099",
                      "here") + " 'Totals' section."
                  + "<br />"
                  + "<strong>NOTE</strong> that aggregating data by site may give different results to aggregating by page - see " + buildLink(
                      "https://support.google.com/webmasters/answer/6155685#urlorsite", "here") + " (also see the responseAggregationType column)."
                  + "<br />"
                  );           
        }
        
        /// <summary>
        /// Runs for every request made through _httpGAPI, the GETs included, because it is attached
        /// to the helper and not to a single call.
        /// </summary>
        private void onConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            // application/json seems to be the only way
            e.WebRequest.ContentType = "application/json";
        }

        /// <summary>
        /// The first switch validates, serves the single-call tables and rejects unknown names. The
        /// second switch runs the paged query for SearchAnalyticsQuery.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            var inputs = new Inputs();

            // Parameter values are read only inside this callback and copied into the local
            // Inputs. The rest of the method works from that snapshot instead of the shared
            // parameter objects.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.refresh_token = pOauthToken.refresh_token;
                inputs.siteUrl = pSiteUrl.CurrentValue;
                // Dates and max results are nullable. A null date is sent as an empty string, and
                // a null maxResults means WriteLoopedTable applies no row cap.
                inputs.startDate = pStartDate.CurrentValueAsDate();
                inputs.endDate = pEndDate.CurrentValueAsDate();
                inputs.dimensions = pDimensions.CurrentValue;
                inputs.searchType = pSearchType.CurrentValue;
                inputs.dimensionFilter = pDimensionFilter.CurrentValue;
                inputs.aggregationType = pAggregationType.CurrentValue;
                inputs.maxResults = pMaxResults.CurrentValueAsInt();
            });
            
            // A missing token only matters for tables that declare the token parameter. The user
            // is warned, and each such table except CanAuthenticate then fails, so the auth check
            // can still report the unauthenticated state.
            if (string.IsNullOrEmpty(inputs.refresh_token) &&
                tableSet.ContainsTableAndParameter(r.TableName, pOauthToken))
            {                
                HostServices.AttemptToShowUserBalloon(this.Name + " not authenticated.");

                if (!r.TableName.EXT_AreSameLetters("CanAuthenticate"))
                    throw new APIConnectorException($"No refresh_token found for {Name}", this);
            }

            switch (r.TableName)
            {
                case "CanAuthenticate":
                    // The OAuth2 implementation builds the auth check table from the refresh
                    // token, which may be empty here, and it is written as a single result.
                    using (var dt = _oauth2Implementation.GetAuthCheckTable(inputs.refresh_token, DataHelper, Logger))
                        r.WriteSingle(dt);
                    
                    break;

                case "ListSites":
                    {
                        var url =
                            "https://www.googleapis.com/webmasters/v3/sites";

                        // No body parameters are sent. Each siteEntry node in the reply becomes
                        // one row.
                        WriteTable(eHTTPMethod.GET, url, null, r, inputs, "//siteEntry", SELS.ListSites);
                    }
                    break;

                case "Site":
                {
                        var url =
                            string.Format(
                                "https://www.googleapis.com/webmasters/v3/sites/{0}",
                                GetSiteUrl(inputs.siteUrl));

                        // The ListSites selectors are reused on the //DATA node. Failures are
                        // turned into a status row instead of propagating.
                        WriteTableWithStatusColumn(eHTTPMethod.GET, url, null, r, inputs, "//DATA", SELS.ListSites);
                }
                break;

                case "SearchAnalyticsQuery":
                    {
                        // Only validation happens here. The connector wraps the value under
                        // dimensionFilterGroups itself, so a value that already names that key, in
                        // any letter case, is rejected.
                        if (!string.IsNullOrEmpty(inputs.dimensionFilter) && inputs.dimensionFilter.ToLowerInvariant().Contains("dimensionfiltergroups"))
                            throw new APIConnectorException("dimensionFilter parameter is incorrect - there is no need to include 'dimensionFilterGroups' - only the value is required.", this);
                    }
                    break;
                // Unknown table names stop here, before the second switch is reached.
                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);

            }

            switch (r.TableName)
            {
                case "SearchAnalyticsQuery":
                {
                    // The body fields are built once and reused for every page. WriteLoopedTable
                    // appends startRow and rowLimit to a copy on each pass.
                    var url = string.Format("https://www.googleapis.com/webmasters/v3/sites/{0}/searchAnalytics/query", GetSiteUrl(inputs.siteUrl));

                        var p = new IJsonParam[]
                        {
                            new JsonParam("startDate", inputs.startDate.HasValue ? ToGoogleDate(inputs.startDate.Value) : string.Empty),
                            new JsonParam("endDate", inputs.endDate.HasValue ? ToGoogleDate(inputs.endDate.Value) : string.Empty),
                            new JsonArrayParam("dimensions", inputs.dimensions),
                            new JsonParam("searchType", inputs.searchType),
                            new UnescapedJsonParam("dimensionFilterGroups", inputs.dimensionFilter),
                            new JsonParam("aggregationType", inputs.aggregationType)
                        };

                        // for pagination
                        WriteLoopedTable(eHTTPMethod.POST, url, p, r, inputs, "//rows", SELS.Analytics);
                }
                    break;

            }

        }
        /// <summary>
        /// Formats with the pattern yyyy-MM-dd through EXT_ToStringInvariant. This is the form the
        /// query body sends for both date fields.
        /// </summary>
        internal static string ToGoogleDate(DateTime d)
        {
            // format of dates accepted by Google is:
            // yyyy-MM-dd
            return d.EXT_ToStringInvariant("yyyy-MM-dd");
        }

        /// <summary>
        /// Trims the site URL, then URL-encodes it, because it is placed in the request path right
        /// after /sites/.
        /// </summary>
        private string GetSiteUrl(string siteUrl)
        {
            return Web.UrlEncode(siteUrl.Trim());
        }

        /// <summary>
        /// Pages through a POST query. url only controls the loop: it never changes and is set to
        /// null to stop, while startRow advances by the page size on each pass.
        /// </summary>
        private void WriteLoopedTable(eHTTPMethod method, string startUrl, IJsonParam[] startParameters, RequestPackage r, Inputs inputs,
            string nodeXPath, List<Selector> sels)
        {
            var url = startUrl;
            // runningStartRow is the offset sent as startRow. rowCount counts rows already
            // written, after removing duplicates and applying the cap.
            int runningStartRow = 0;
            int rowCount = 0;
            int pages = 0;
            // Page size starts from the public RowLimit field, 5000 unless changed, and is sent as
            // rowLimit with every page.
            int rowLimit = RowLimit;

            // Created once, outside the loop, so the same tracker sees the nodes of every page.
            var duplicateXmlNodeTracker = new DuplicateXmlNodeTracker();

            // In this mode the loop must stop after the first page. Otherwise it can keep
            // receiving changing data and never exit. Lowering rowLimit to the preview limit is
            // also what the last exit test below looks for.
            if (r.Environment == eEnvironment.DesigntimeReloadScript && HostServices.Environment.IsRunningIntegratedInSense)
            {
                // Data Load Edition is giving the connector this instruction, even as far back as version 4.1 SR2
                // the API is returning different data which caused the loop not to exit
                // until Garvovex's out of memory exception

                rowLimit = CONSTS.SENSE_PREVIEW_ROW_LIMIT;
            }

            while (url != null)
            {
                pages++;

                // A fresh list is built for each page so startParameters stays unchanged.
                // Otherwise startRow and rowLimit entries would pile up across pages.
                var p = startParameters.ToList();
                p.Add(new JsonParam("startRow", runningStartRow));
                p.Add(new JsonParam("rowLimit", rowLimit));

                // The combined list becomes the request body, and onConfigureRequest marks it as
                // JSON.
                var parameters = JsonParameterHelper.Get(p);

                var js = _httpGAPI
                            .MakeRequestWithRefreshToken(method, url,
                                inputs.refresh_token, parameters,
                                tracker: TrackingInfo.TableAndPage(r.TableName, pages))
                            .ReadString();

                // Cancellation is checked right after the network call, so a cancelled request
                // writes nothing from this page.
                if (r.Progress.Cancelled)
                    break;

                // Later XPath queries work on this XML form of the reply, including the
                // per-response aggregation type.
                var doc = DataHelper.ConvertJsonToXml(js);

                // select all the nodes we want
                var allNodes = doc.SelectNodes(nodeXPath);

                // Duplicates are removed before counting. That is why maxResults is only
                // approximate against what the API itself returned.
                var uniques = duplicateXmlNodeTracker.GetUniques(allNodes.Cast<XmlNode>());

                var uniquesCount = uniques.Count;

                // Cap trace with maxResults 7000 and pages of 5000. Page one keeps min(5000,
                // 7000-0) = 5000. Page two keeps min(5000, 7000-5000) = 2000, so rowCount reaches
                // 7000 and the loop stops.
                if (inputs.maxResults.HasValue)
                {
                    uniquesCount = Math.Min(uniquesCount, inputs.maxResults.Value - rowCount);
                }

                var nodes = new List<XmlNode>();

                for (var i = 0; i < uniquesCount; i++)
                {
                    nodes.Add(uniques[i]);
                }

                if (inputs.maxResults.HasValue)
                {
                    // Progress is set before rowCount is increased, so it shows the rows written
                    // by earlier pages only.
                    r.Progress.Set(inputs.maxResults.Value, rowCount, string.Format("Retrieving page ({0}) of results ({1}) of ({2})", pages, rowCount, inputs.maxResults));
                }
                else
                {
                    r.Progress.Set(0, rowCount, string.Format("Retrieving page ({0}) of results ({1})", pages, rowCount));
                }

                rowCount += nodes.Count;

                // Rows are built only from the kept nodes, so capped or duplicate nodes never
                // reach the output.
                using (var dt = DataHelper.ConvertToDataTable(nodes, sels))
                {
                    var dimensionValues = inputs.dimensions == null ? string.Empty : inputs.dimensions.Trim();

                    // Dimension keys arrive as a list in the tempKeys column. Each named dimension
                    // gets its own column, inserted at the front in the order given.
                    if (!string.IsNullOrEmpty(dimensionValues) && dt.Columns.Contains("tempKeys"))
                    {
                        // Example: dimensions 'query,page' produces dimension_query at position 0
                        // and dimension_page at position 1, filled from keys[0] and keys[1].
                        // Entries are not trimmed, so spaces after commas stay in the column
                        // names.
                        var dimensions = dimensionValues.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);

                        var position = 0;

                        foreach (var d in dimensions)
                            dt.Columns.Add("dimension_" + d).SetOrdinal(position++);

                        foreach (DataRow row in dt.Rows)
                        {
                            var val = (List<string>)row["tempKeys"];

                            var position2 = 0;

                            foreach (var d in dimensions)
                                row["dimension_" + d] = val[position2++];
                        }
                    }

                    // tempKeys is dropped even when no dimensions were given, so the raw list
                    // never reaches the output.
                    if (dt.Columns.Contains("tempKeys"))
                    {
                        dt.Columns.Remove("tempKeys");
                    }

                    // The aggregation type from the reply is copied onto every row, so each row
                    // shows whether the data was aggregated by page or by property.
                    var aggregationTypeNode = doc.SelectSingleNode("//responseAggregationType");
                    string aggregationType = null;

                    if (aggregationTypeNode != null && !string.IsNullOrEmpty(aggregationTypeNode.InnerText))
                    {
                        aggregationType = aggregationTypeNode.InnerText;
                    }

                    if (!string.IsNullOrEmpty(aggregationType))
                    {
                        dt.Columns.Add("responseAggregationType");

                        foreach (DataRow row in dt.Rows)
                        {
                            row["responseAggregationType"] = aggregationType;
                        }
                    }

                    r.Write(dt);
                }

                if (r.Progress.Cancelled)
                    break;

                // The loop stops on any of three conditions. A page that is empty after
                // deduplication and capping, including one made only of duplicates. The cap
                // reached exactly. Or the preview page size in effect, which ends after one page.
                if (nodes.Count == 0)
                    url = null;
                else if (inputs.maxResults.HasValue && rowCount == inputs.maxResults.Value)
                    url = null;
                else if (rowLimit == CONSTS.SENSE_PREVIEW_ROW_LIMIT)
                    url = null;

                // The offset moves by the requested page size, not by the rows kept, because
                // deduplication and capping can shrink a page.
                runningStartRow += rowLimit;
            }
        }

        /// <summary>
        /// One request with no paging. It shares the tempKeys and responseAggregationType handling
        /// with WriteLoopedTable, which only applies when the reply contains those fields.
        /// </summary>
        private void WriteTable(eHTTPMethod method, string url, string parameters, RequestPackage r, Inputs inputs,
            string nodeXPath, List<Selector> sels)
        {
            var js = _httpGAPI
                        .MakeRequestWithRefreshToken(method, url,
                            inputs.refresh_token, parameters,
                            tracker: TrackingInfo.Table(r.TableName))
                        .ReadString();

            var doc = DataHelper.ConvertJsonToXml(js);

            // select all the nodes we want
            var nodes = doc.SelectNodes(nodeXPath);

            // The node list is converted directly. There is no deduplication and no cap here,
            // unlike the paged writer.
            using (var dt = DataHelper.ConvertToDataTable(nodes, sels))
            {
                var dimensionValues = inputs.dimensions == null ? string.Empty : inputs.dimensions.Trim();

                if (!string.IsNullOrEmpty(dimensionValues) && dt.Columns.Contains("tempKeys"))
                {
                    var dimensions = dimensionValues.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    var position = 0;

                    foreach (var d in dimensions)
                        dt.Columns.Add("dimension_" + d).SetOrdinal(position++);

                    foreach (DataRow row in dt.Rows)
                    {
                        var val = (List<string>)row["tempKeys"];

                        var position2 = 0;

                        foreach (var d in dimensions)
                            row["dimension_" + d] = val[position2++];
                    }

                }

                if (dt.Columns.Contains("tempKeys"))
                {
                    dt.Columns.Remove("tempKeys");
                }

                var aggregationTypeNode = doc.SelectSingleNode("//responseAggregationType");
                string aggregationType = null;

                if (aggregationTypeNode != null && !string.IsNullOrEmpty(aggregationTypeNode.InnerText))
                {
                    aggregationType = aggregationTypeNode.InnerText;
                }

                if (!string.IsNullOrEmpty(aggregationType))
                {
                    dt.Columns.Add("responseAggregationType");

                    foreach (DataRow row in dt.Rows)
                    {
                        row["responseAggregationType"] = aggregationType;
                    }
                }

                r.Write(dt);

            }
        }

        /// <summary>
        /// Used for Site. Any exception from the call or the conversion becomes one row in which
        /// every selector column holds '-' and status carries the message.
        /// </summary>
        private void WriteTableWithStatusColumn(eHTTPMethod method, string url, string parameters, RequestPackage r, Inputs inputs,
    string nodeXPath, List<Selector> sels)
        {
            try
            {
                var js = _httpGAPI
                            .MakeRequestWithRefreshToken(method, url,
                                inputs.refresh_token, parameters,
                                tracker: TrackingInfo.Table(r.TableName))
                            .ReadString();

                var doc = DataHelper.ConvertJsonToXml(js);

                var nodes = doc.SelectNodes(nodeXPath);

                using (var dt = DataHelper.ConvertToDataTable(nodes, sels))
                {
                    dt.Columns.Add("status");
                    // On success only the first row is marked OK. The status column stays empty on
                    // any other rows.
                    dt.Rows[0]["status"] = "OK";

                    r.Write(dt);
                }
            }

            catch (Exception ex)
            {
                // The fallback table mirrors the selector columns, so the column layout matches
                // the success case.
                using (var dt = new DataTable())
                {
                    foreach (var sel in sels)
                        dt.Columns.Add(sel.Name);

                    dt.Columns.Add("status");

                    var row = dt.NewRow();

                    foreach (var sel in sels)
                        row[sel.Name] = "-";

                    var msg = ex.Message;

                    // Web exception details are appended when found, so status includes the HTTP
                    // error summary as well as the exception message.
                    var details = WebExceptionDetails.FindAndParseWebException(ex);

                    if (details != null)
                    {
                        msg += $" Details: {details.GetAsSummaryString()}";
                    }

                    row["status"] = msg;

                    dt.Rows.Add(row);

                    r.Write(dt);
                }

            }
        }

        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            // A single link to the API's blog, used as its change log.
            return UsefulLink.Single("Blog", "https://googlewebmastercentral.blogspot.co.uk/");
        }
        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("Products Search Console API (Search Console API) Reference",
                "https://developers.google.com/webmaster-tools/v3/");
        }

        /// <summary>
        /// Reuses the revoke URL from the OAuth2 implementation. PopulateTableSet also places it in
        /// the CanAuthenticate notes.
        /// </summary>
        public override string GetRevokeAccessURL()
        {
            return GoogleOAuth2Implementation.OAUTH_REVOKE_URL;
        }

        /// <summary>
        /// Relies on PopulateTableSet having already assigned _oauth2Implementation. The OAuth URLs
        /// are deduplicated, and the API wildcard path is added only if not already present.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            var pl = new SimpleRequiredPermissionsList(_oauth2Implementation.GetOAuthUrls().Distinct().ToArray());
            pl.AddIfNotPresent("https://www.googleapis.com/webmasters/v3/*");
            return pl;
        }

        public override string GetRSSFeedForAPI()
        {
            return "http://feeds.feedburner.com/blogspot/amDG"; // of main/official API blog
        }
        
        /// <summary>
        /// One terms-of-service link, with an empty third argument.
        /// </summary>
        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return new List<UsefulLink>()
            {
                new UsefulLink("Google APIs Terms of Service", "https://developers.google.com/terms/", "")
            };
        }

        public override APIQuotaInfo GetAPIQuotaInfo()
        {
            return base.GetAPIQuotaInfo();
        }

        /// <summary>
        /// Reports the simple price band to the host.
        /// </summary>
        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.Simple;
        }

        public override string LefAttributeName => "GOOGLESEARCHCONSOLE";

        /// <summary>
        /// Per-request snapshot of the parameter values. The nullable fields let later code test
        /// HasValue before using dates or the row cap.
        /// </summary>
        private class Inputs
        {
            internal string refresh_token;
            internal string siteUrl;
            internal string dimensions;
            internal string searchType;
            internal string dimensionFilter;
            internal string aggregationType;
            internal DateTime? startDate;
            internal DateTime? endDate;
            internal int? maxResults;
        }
    }
}
