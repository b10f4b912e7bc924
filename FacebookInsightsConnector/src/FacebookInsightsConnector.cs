/*
 * Exposes Facebook Graph API insights as host tables. PopulateTableSet builds the table
 * definitions and their parameters from the embedded insights and app-insights metric lists, and
 * onRequestTable answers each request. A request first copies the current parameter values into an
 * Inputs object. It then branches to the authentication check, a raw custom request, the table
 * list, or one of the two per-metric readers. The readers split the requested dates into ranges,
 * fetch each range through getInsightsEx (which builds the URL, throttles calls and caches older
 * replies), and write the flattened rows back through the RequestPackage. PopulateTableSet must
 * run before onRequestTable, because it creates the OAuth helper, the parameters and the lookup
 * maps that the request path reads.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;


public class FacebookInsightsConnector : APIConnectorBase
{
    /// <summary>
    /// Replaced on every uncached fetch in getInsightsEx by the instance held in
    /// ConnectorAndUserScopedInMemoryStore, whose gap is then reset from that request's rate.
    /// </summary>
    private ICallThrottler _callThrottler;

    public override string Name { get { return "Garvovex Facebook Insights Connector"; } }
    
    public override string HelpUrl { get { return APIConnectorInterfaces.APIConnectorBase.ConvertHelpIdToURL("helpid:Facebook_insights_connector"); ; } }

    public override string APIVersion { get { return FacebookInsightsConnector.API_VERSION; } }

    public override DateTime? SunsetDate { get { return new DateTime(2019, 07, 18); } }

    /// <summary>
    /// True because getInsightsEx reads replies from Cache and saves them there.
    /// </summary>
    public override bool NeedCache { get { return true; } }

    /// <summary>
    /// Version segment used in every Graph URL, in the docs links and when loading both embedded
    /// metric lists, so changing it changes the endpoints and the metric definitions together.
    /// </summary>
    public static readonly string API_VERSION = "v2.9";
    /// <summary>
    /// The form without a slash is used for custom requests, whose path is expected to start with
    /// '/'. The slash form is used where the code appends 'me/' or an object id directly.
    /// </summary>
    private static readonly string ROOT_URL_WITHOUT_TRAILING_SLASH = string.Format("https://graph.facebook.com/{0}", API_VERSION);
    private static readonly string ROOT_URL_WITH_TRAILING_SLASH = string.Format("{0}/", ROOT_URL_WITHOUT_TRAILING_SLASH);

    /// <summary>
    /// Leading part of every cache key. Raising it makes all earlier cached replies unreachable,
    /// because the new keys no longer match them.
    /// </summary>
    private const string CACHE_VERSION = "2";

    private IOAuth2Implementation _oauth2;
    private IOAuth2APIHelper _oauth2APIHelper;

    private ParameterOAuth2Token pOAuth2;
    private ParameterSimple pStartDate;
    private ParameterSimple pEndDate;
    private ParameterSimple pObjectId;
    private ParameterSimple pTableName;
    private ParameterSimple pPageId;
    private ParameterSimple pAppId;
    private ParameterSimple pPostId;
    private ParameterSimple pCustomPeriod;
    private ParameterSimple pMaxAPICallsPerSecond;
    private ParameterSimple pAppEventName;
    private ParameterSimple pAppInsightsBreakdowns;
    private ParameterSimple pCustomRequest;
    /// <summary>
    /// Maps each named metric table to the period combo parameter it was registered with.
    /// onRequestTable uses it to read that table's chosen period instead of customPeriod.
    /// </summary>
    readonly IDictionary<string, ParameterSimple> tableNameVsPeriodParam = new Dictionary<string, ParameterSimple>();

    /// <summary>
    /// Filled in PopulateTableSet. onRequestTable checks membership after stripping '_AsXml' to
    /// choose the app_insights path and the application id.
    /// </summary>
    private IList<string> _appInsightsTables;
    /// <summary>
    /// The column order here must match the argument order of every dt.Rows.Add in
    /// getInsightsDaily, because rows are added by position.
    /// </summary>
    private static readonly string[] INSIGHTS_COLS = new string[] {
                    "id", "name", "title", "period", "end_time", "end_date_pacific", "sub_name", "value", "description"
            };

    /// <summary>
    /// Besides the table catalogue, this creates the OAuth objects and every parameter field that
    /// onRequestTable later reads, so none of those exist before it runs.
    /// </summary>
    protected override void PopulateTableSet(TableSet ts)
    {
        var oauthScopes = new string[] { "read_insights", "manage_pages" };
        var ews = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);
        // With complete external OAuth2 configuration, the client id, secret and redirect URL come
        // from it. Otherwise the secret is decrypted from the stored encrypted value and passed
        // without a client id or redirect URL.
        if (ews.AreAllOAuth2ValuesPresent()) {
            _oauth2 = new FacebookOAuth2Implementation(HostServices.APICallTracker, ews.CLIENT_ID, ews.CLIENT_SECRET, oauthScopes, ews.REDIRECT_URL);
        } else {
            var clientSecret = Encryptor.Decrypt("ENCRYPTED_CLIENT_SECRET_PLACEHOLDER");
            _oauth2 = new FacebookOAuth2Implementation(HostServices.APICallTracker, clientSecret, oauthScopes);
        }

        _oauth2APIHelper = HostServices.GetOAuth2APIHelperNoRefreshToken();
        // Makes the helper send the token as the access_token query-string or body field, the same
        // field name the CanAuthenticate check also puts in its URL.
        _oauth2APIHelper.SetAccessTokenMode(eOAuth2AccessTokenPlacement.QueryStringOrPostBody, "access_token");

        pOAuth2 = new ParameterOAuth2Token(_oauth2);
        pStartDate = new ParameterSimple("startDate") { Label = "Start Date", Notes="NOTE: Dates are based on midnight pacific time.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.Date };
        pEndDate = new ParameterSimple("endDate") { Label = "End Date", Notes = "NOTE: Dates are based on midnight pacific time.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.Date };
        pCustomPeriod = new ParameterSimple("customPeriod") { Label = "Period", Notes = "This should usually be day, week, month, days_28 or lifetime.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String };
        pTableName = new ParameterSimple("tableName") { Label = "Insights Table Name", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String };
        pObjectId = new ParameterSimple("objectId") { Label = "Object ID", Notes = "ID of the Page, Application, or Post. You will need to be an owner/admin of this object.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String };
        // A minimum of 0 allows zero, which getInsightsEx treats as no throttling. The field is
        // hidden when IsRunningIntegratedInSense is set.
        pMaxAPICallsPerSecond = new ParameterSimple("maxAPICallsPerSecond") { Label = "Max API Calls/Second", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.Int, Minimum=0, Hidden=HostServices.Environment.IsRunningIntegratedInSense };
        pPageId = new ParameterSimple("pageId") { Label = "Page ID", Notes = "ID of the Page.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String, UiType = eParameterExUIType.Text };
        // Outside that integrated mode, the page id becomes an editable dropdown whose options
        // refreshPagesDropDown loads from the user's accounts.
        if (!HostServices.Environment.IsRunningIntegratedInSense)
        {
            pPageId.UiType = eParameterExUIType.Editable;
            pPageId.PopulatePossibleValues = refreshPagesDropDown;
        }
        pCustomRequest = new ParameterSimple("customRequest") { Label = "Custom API Request", Notes = string.Format("You should only enter the part after {0}, e.g. /123456789/app_insights/app_event?event_name=fb_mobile_first_app_launch&aggregateBy=USERS", ROOT_URL_WITHOUT_TRAILING_SLASH), ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String };
        pPostId = new ParameterSimple("postId") { Label = "Post ID", Notes = "You will need to be an owner/admin of this page which this post is on. Note: The Graph API object {post-id} needs to be entered as {page-id}_{post-id}.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String };
        pAppId = new ParameterSimple("applicationId") { Label = "Application ID", Notes = "You will need to be an owner/admin of this application.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String };
        pAppEventName = new ParameterSimple("appEventName") { Label = "App Event Name", Notes = "Required if you select app_event as your metric name: the name of the app event to query.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String };
        pAppInsightsBreakdowns = new ParameterSimple("breakdowns") { Label = "App Insights Breakdowns", Notes = "A comma separated list of breaksdowns. Note not every breakdown will be available for each metric. See table description for link to breakdowns.", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.String };

        // Picks the id parameter each standard metric table requires, keyed by the metric's group.
        // Only the Page and Post groups have an entry.
        var optionalParamToRequiredParamMap = new Dictionary<string, ParameterSimple>() {
            { "Page", pPageId },
            { "Post", pPostId }
        };

        // Connection check table: the status column must read OK for success, and the reason
        // column carries the explanation.
        tableSet
            .AddTableDefinition("CanAuthenticate")
                .AsRequired(pOAuth2)
                .SetIsConnectionCheckTable("status", "OK", "reason")
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));


        tableSet
            .AddTableDefinition("TableNames")
                .AsRequired()
                .SetNotes("Lists all the preconfigured/known table names. These are taken from <a target='_blank' href='https://developers.facebook.com/docs/graph-api/reference/insights'>this page</a>.");
        ;


        // CustomTable takes the metric name, object id and period as free text. In onRequestTable
        // it goes through the standard insights path with the typed metric name.
        tableSet
            .AddTableDefinition("CustomTable")
                .AddParameterSets(
                    ParameterSetCreator.Required(pOAuth2, pTableName, pObjectId, pCustomPeriod, pStartDate, pEndDate),
                    ParameterSetCreator.Optional(pMaxAPICallsPerSecond))
                .SetNotes("If for some reason the table you require is not available in as one of the other named tables, you can try entering the table name here.<br /><br />Note that this table is not intended for use with application insights.")
                .SetTags("Advanced");

        // Shared by both metric loops, so standard and app-insights tables with the same period
        // string reuse one parameter object.
        Dictionary<string, ParameterSimple> periodLookup = new Dictionary<string,ParameterSimple>();
        // Returns one period combo per distinct Periods string. For 'day, week' it creates a
        // parameter named period with id 'period_day, week' that offers and validates against day
        // and week. A later call with the same string returns that cached object.
        Func<string, ParameterSimple> createUpdateParameterIfRequired = (period) =>
        {
            var periods = period.EXT_SplitCSVAndTrim();
            ParameterSimple ps = null;
            if (!periodLookup.ContainsKey(period)) {
                ps = new ParameterSimple("period", "period_" + period) { Label = "Period", ParameterMode = eInputParameterMode.Required, UiType = eParameterExUIType.ComboBox };
                ps.SetPossibleValues(periods.ToArray());
                ps.SetValidateAgainstPossibleVals();
                periodLookup[period] = ps;
            } else {
                ps = periodLookup[period];
            }
            return ps;
        };

        var allMetrics = InsightsHelper.GetInsightsTables(API_VERSION);
        // Each metric is set up inside its own try block, so a metric that fails is logged and the
        // loop moves on to the next.
        foreach (var metric in allMetrics) {
            try {
                // Added before anything can throw, so a metric whose setup fails still appears in
                // the TableNames output.
                _allTablesList.Add(metric);

                ParameterSimple periodParam = createUpdateParameterIfRequired(metric.Periods);
				var periods = metric.Periods.EXT_SplitCSVAndTrim();
                // The second argument is the display name, which may carry the realtime marker.
                // Lookups such as tableNameVsPeriodParam use MetricName instead.
                var td = tableSet.AddTableDefinition(metric.MetricName, metric.NameWithOrWithoutRealtimeStar);

                tableNameVsPeriodParam[metric.MetricName] = periodParam;

                // The group indexer throws for a group with no entry in the map, and the catch
                // below then logs that metric.
                td.AsRequired(pOAuth2, optionalParamToRequiredParamMap[metric.Group], pStartDate, pEndDate, periodParam)
                    .AsOptional(pMaxAPICallsPerSecond);

                td.Notes = string.Format("<strong>{0}</strong>: {1}", metric.NameWithOrWithoutRealtimeStar, metric.Desc);
                List<string> groups = new List<string>();
                groups.Add(metric.Group);
                if (metric.Realtime) {
                    td.Notes += "<br /><br />This is a realtime table meaning it is refreshed approximately every 15 minutes. Most other metrics will update once every 24 hours.";
                    groups.Add("Realtime Tables");
                } else {
                    td.Notes += "<br /><br />The data in most non realtime tables will update once every 24 hours.";
                }

                // Adds one 'Period: x' tag per listed period, so tables can be filtered by period
                // as well as by group.
                periods.ToList().ForEach(p => groups.Add("Period: " + p));
                td.SetTags(groups.ToArray());
                if (metric.NameWithOrWithoutRealtimeStar.Contains("_unique")) {
                    td.Notes += "<br /><br />The _unique suffix indicates that this metric shows the number of unique users who performed a specific action.";
                }
                if (metric.NameWithOrWithoutRealtimeStar.Contains("_login")) {
                    td.Notes += "<br /><br />The _login suffix indicate whether someone was logged into Facebook.";
                }
                if (metric.NameWithOrWithoutRealtimeStar.Contains("_logout")) {
                    td.Notes += "<br /><br />The _logout suffix indicate whether someone was logged out of Facebook.";
                }
                if (metric.NameWithOrWithoutRealtimeStar.Contains("_source")) {
                    td.Notes += "<br /><br />The _source suffix indicates that the metric will be broken down into a list of referral sources. External referrals are broken down by domain. Internal referrals are broken down by Facebook-specific features such as 'Profile', 'Search', 'Requests', 'Suggestions', 'Stream', etc. In these case the value returned will be an object containing a series of key-value pairs where the key is the source name and the value is the metric for that source.";
                }
                td.Notes += "<br /><br />This metric is available for the following periods: " + metric.Periods;
            } catch (Exception ex) {
                Logger.Error(this, ex, "Error processing table " + metric);
            }
        }

        // All app-insights metrics go in the Application group and are also added to
        // _allTablesList, so TableNames lists them alongside the standard metrics.
        _appInsightsTables = new List<string>();
        var appInsightsMetrics = AppInsightsHelper.GetMetricsFromEmbeddedResource(API_VERSION);
        foreach (var metric in appInsightsMetrics) {
            _appInsightsTables.Add(metric.Metric);
            ParameterSimple periodParam = createUpdateParameterIfRequired(metric.Periods);
            tableNameVsPeriodParam[metric.Metric] = periodParam;
			var periods = metric.Periods.EXT_SplitCSVAndTrim();
            var td = tableSet.AddTableDefinition(metric.Metric, metric.Metric);
            List<string> groups = new List<string>();
            groups.Add("Application");
            periods.ToList().ForEach(p => groups.Add("Period: " + p));
            _allTablesList.Add(new InsightsHelper.InsightsMetric() { NameWithOrWithoutRealtimeStar= metric.Metric, Desc= metric.Desc, Group= "Application", Realtime=false, Periods= metric.Periods });
            // Only app_event requires an event name. Every app-insights table uses the application
            // id rather than a page or post id, and accepts optional breakdowns and throttle
            // settings.
            if (metric.Metric == "app_event") {
                td.AddParameterSets(
                    ParameterSetCreator.Required(pOAuth2, pAppId, pAppEventName, pStartDate, pEndDate, periodParam),
                    ParameterSetCreator.Optional(pAppInsightsBreakdowns, pMaxAPICallsPerSecond));
            } else {
                td.AddParameterSets(
                   ParameterSetCreator.Required(pOAuth2, pAppId, pStartDate, pEndDate, periodParam),
                   ParameterSetCreator.Optional(pAppInsightsBreakdowns, pMaxAPICallsPerSecond));
            }
            td.Notes = string.Format("<strong>{0}</strong>: {1}<br /><br />See <a href='https://developers.facebook.com/docs/graph-api/reference/{2}/application/app_insights#breakdowns' target='_blank'>this page</a> for a list of possible breakdowns.", metric.Metric, metric.Desc, API_VERSION);
            td.Notes += "<br /><br />This metric is available for the following periods: " + metric.Periods;
            td.SetTags(groups.ToArray());
        }
        // Raw table: its result is the converted XML written as one text block rather than as
        // rows.
        tableSet
            .AddTableDefinition("CustomRequestAsXml")
            .SetIsRaw()
                .AddParameterSets(ParameterSetCreator.Required(pOAuth2, pCustomRequest))
                .SetNotes("Runs a custom API request and converts the results to XML.<br /><br />Note that there is no need to include the access_token in your request. You can also exclude the base part of the URL (e.g. https://graph.facebook.com/v2.X), this will be automatically inserted using the current version of the Facebook Insights API which the connector is using.")
                .SetTags("Advanced");
        // Runs last so it covers every table defined above, including linked ones.
        foreach (var table in tableSet.TablesAndLinkedTables) {
            table.SupportAsyncRequests = false;
        }
    }

    /// <summary>
    /// Entry point for each table request. Parameter values are copied first, then the token is
    /// checked, then the table name selects a branch. Any name that is not a special table and not
    /// app insights falls through to the standard insights path.
    /// </summary>
    public override void onRequestTable(RequestPackage r)
    {
        // CheckAccessToken is an alias, compared with EXT_AreSameLetters, and is answered by the
        // CanAuthenticate branch.
        if(r.TableName.EXT_AreSameLetters("CheckAccessToken", true)) {
            r.TableName = "CanAuthenticate";
        }

        var i = new Inputs();
        // Stripping the '_AsXml' suffix lets both an app-insights table and its raw-XML variant be
        // recognised.
        bool isAppInsights = _appInsightsTables.Contains(r.TableName.Replace("_AsXml", ""));

        // Values are copied into the local Inputs inside this callback, so the rest of the request
        // works from that copy rather than from the shared parameter objects.
        tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
         {
             i.urlPartAfterRootUrl = pCustomRequest.CurrentValue;
             i.objectId = pObjectId.CurrentValue;
             i.startDate = pStartDate.CurrentValueAsDate();
             i.endDate = pEndDate.CurrentValueAsDate();
             i.tableName = pTableName.CurrentValue;
             i.accessToken = pOAuth2.access_token;
             i.period = pCustomPeriod.CurrentValue;
             i.appEventName = pAppEventName.CurrentValue;
             i.appInsightsBreakdowns = pAppInsightsBreakdowns.CurrentValue;
             i.maxAPICallsPerSecond = pMaxAPICallsPerSecond.CurrentValueAsInt();
             // An unset rate means 5 calls per second, which getInsightsEx turns into a 200 ms
             // minimum gap.
             if (!i.maxAPICallsPerSecond.HasValue) i.maxAPICallsPerSecond = 5;

             // App insights use the application id. Otherwise the name prefix picks the page or
             // post id, and any other name, such as CustomTable, uses objectId.
             if (isAppInsights) {
                 i.idToUse = pAppId.CurrentValue;
             } else {
                 if (r.TableName.StartsWith("page_")) {
                     i.idToUse = pPageId.CurrentValue;
                 } else if (r.TableName.StartsWith("post_")) {
                     i.idToUse = pPostId.CurrentValue;
                 } else {
                     i.idToUse = pObjectId.CurrentValue;
                 }
             }

             // If the chosen parameter is empty, objectId is used instead.
             if (string.IsNullOrEmpty(i.idToUse)) i.idToUse = i.objectId;

             // Named metric tables take their period from their own combo parameter. CustomTable
             // has no entry here, so it keeps customPeriod.
             if (tableNameVsPeriodParam.ContainsKey(r.TableName)) {
                 var pp = tableNameVsPeriodParam[r.TableName];
                 i.period = pp.CurrentValue;
             }

         });

        // Only tables that require the OAuth parameter are checked. A missing token shows a
        // balloon. CanAuthenticate then carries on so it can report the failure as a row, while
        // every other table stops with an exception.
        if (string.IsNullOrEmpty(i.accessToken) && tableSet.ContainsTableAndParameter(r.TableName, pOAuth2))
        {
            HostServices.AttemptToShowUserBalloon(string.Format("{0} not authenticated.", Name));

            if (!r.TableName.EXT_AreSameLetters("CanAuthenticate", true))
                throw new APIConnectorException(string.Format("No access_token found for {0}", Name), this);
        }

        if (r.TableName == "CanAuthenticate")
        {
            string FacebookUserId = "";

            if (string.IsNullOrEmpty(i.accessToken))
            {
                var errDt = DataHelper.CreateDataTable(TOKEN_SELS);
                // The status here is 'false', not the 'Error' used by the other failure rows
                // below.
                errDt.Rows.Add("false", "No access_token found.");
                r.WriteSingle(errDt);
                return;

            }

            try {
                // Requests the current user's object. A non-empty id in the reply is taken as the
                // sign that the token works.
                var url = string.Format("{0}me/?access_token={1}", ROOT_URL_WITH_TRAILING_SLASH, i.accessToken);
                var response = _oauth2APIHelper.RequestWithAccessToken(eHTTPMethod.GET, url, i.accessToken, TrackingInfo.Table(r.TableName)).ReadString();

                var res_xml = DataHelper.ConvertJsonToXml(response);
                // The JSON is converted to XML under a DATA root. If there is no id element,
                // reading InnerText throws, and the catch writes an Error row.
                FacebookUserId = res_xml["DATA"]["id"].InnerText;
                // The true argument is relied on to supply one row, since Rows[0] is read
                // directly. Status defaults to OK from TOKEN_SELS.
                using (var dt = DataHelper.CreateDataTable(TOKEN_SELS, true)) {
                    var row = dt.Rows[0];
                    if (string.IsNullOrEmpty(FacebookUserId)) {
                        row["status"] = "Error";
                        row["reason"] = "Could not find authenticated user's id in response.";
                    } else {
                        row["status"] = "OK";
                        row["reason"] = "NA";
                    }

                    r.WriteSingle(dt);
                }
            } catch (Exception ex) {
                // When the failure carries an HTTP response body, it is appended so the row shows
                // the server's reply as well as the exception message.
                var wed = WebExceptionDetails.FindAndParseWebException(ex);
                string errorm;
                if (wed != null && !string.IsNullOrEmpty(wed.ResponseBody)) {
                    errorm = string.Format("{0}: {1}", ex.Message, wed.ResponseBody);
                } else {
                    errorm = ex.Message;
                }

                using (var dt = DataHelper.CreateDataTable(TOKEN_SELS, true)) {
                    dt.Rows[0]["status"] = "Error";
                    dt.Rows[0]["reason"] = errorm;
                    r.WriteSingle(dt);
                }
            }
        }
        else if (r.TableName == "CustomRequestAsXml") {
            // Also accepts a full URL. A leading root, matched case-insensitively under the
            // current culture, is cut off, so a pasted root followed by '/123/insights' becomes
            // '/123/insights' before the root is put back in front.
            if (i.urlPartAfterRootUrl.StartsWith(FacebookInsightsConnector.ROOT_URL_WITHOUT_TRAILING_SLASH, true, CultureInfo.CurrentCulture)) {
                i.urlPartAfterRootUrl = i.urlPartAfterRootUrl.Substring(FacebookInsightsConnector.ROOT_URL_WITHOUT_TRAILING_SLASH.Length, i.urlPartAfterRootUrl.Length - FacebookInsightsConnector.ROOT_URL_WITHOUT_TRAILING_SLASH.Length);
            }
            var response = _oauth2APIHelper.RequestWithAccessToken(eHTTPMethod.GET, string.Format("{0}{1}", FacebookInsightsConnector.ROOT_URL_WITHOUT_TRAILING_SLASH, i.urlPartAfterRootUrl), i.accessToken, TrackingInfo.Table(r.TableName)).ReadString();
            var res_xml = DataHelper.ConvertJsonToXml(response);
            // Raw tables write the whole converted XML document rather than rows.
            r.WriteRAW(res_xml.OuterXml);
        } else if (r.TableName == "APIStatus") {
            var url = "https://www.facebook.com/feeds/api_status.php";
            var response = _oauth2APIHelper.RequestWithAccessToken(eHTTPMethod.GET, url, i.accessToken, TrackingInfo.Table(r.TableName)).ReadString();
            // Each top-level DATA node becomes a row of the status table.
            var results = DataHelper.ConvertJsonToXml(response).SelectNodes("DATA").Cast<XmlNode>();
            using (var dt = DataHelper.ConvertToDataTable(results)) {
                r.WriteSingle(dt);
            }
        } else if (r.TableName == "TableNames") {

            // Writes one row per entry of _allTablesList, standard metrics first and then
            // app-insights metrics, in the order PopulateTableSet added them.
            using (var dt = DataHelper.CreateEmptyDataTable(new[] { "TableName", "Group", "Realtime", "Description", "Periods" })) {
                _allTablesList.ForEach(
                    t =>
                    {
                        dt.Rows.Add(new object[]
                        {
                                    t.NameWithOrWithoutRealtimeStar,
                                    t.Group,
                                    t.Realtime,
                                    t.Desc,
                                    t.Periods
                        });
                    }
                );
                r.Write(dt);
            }

        } else if(isAppInsights) {
            processAppInsightsTable(i, r);
        }else {
            var tableName = r.TableName;
            // CustomTable queries the metric name the user typed in tableName. Every other table
            // name is itself the metric.
            if (tableName == "CustomTable") tableName = i.tableName;
            processNonAppInsightsTable(i, tableName, r);
        }

	}

    /// <summary>
    /// Offers extra derived fields for time columns; null means none. For end_time or time it
    /// returns the full timestamp plus a date taken by subfield from the part before 'T'.
    /// end_date_pacific is already a plain date, so only a date field is offered.
    /// </summary>
    public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier) 
    {
        // These tables have no insight time columns to derive from.
        if (tableName == "APIStatus" || tableName == "TableNames") return null;

        if (columnName == "end_time" || columnName == "time") 
        {
            return new[] 
            {
                GetAdditionalFieldsHelper.Timestamp(columnName, "YYYY-MM-DDThh:mm:ss+0000", qualifier, columnName),
                GetAdditionalFieldsHelper.Date($"subfield({columnName}, 'T', 1)", "YYYY-MM-DD", qualifier, columnName)
            };
        } 
        else if (columnName == "end_date_pacific") 
        {
            return new[] 
            {
                GetAdditionalFieldsHelper.Date(columnName, "YYYY-MM-DD", qualifier, columnName)
            };
        }
        
        return null;
    }

    private void log(string msg) {
    }

    /// <summary>
    /// Fills the page dropdown using the stored encrypted token and does nothing when no token is
    /// stored. Any error is logged, and the previous options stay in place.
    /// </summary>
    private void refreshPagesDropDown() {
        try {
            var encryptedAccessTokenObj = Settings.GetSetting(CONSTS.WellKnownSettingsKeys.OAUTH2_ENCRYPTED_ACCESS_TOKEN, "");
            var encryptedAccessToken = encryptedAccessTokenObj.ToString();
            if (!string.IsNullOrEmpty(encryptedAccessToken)) {

                var accessToken = Encryptor.Decrypt(encryptedAccessToken);

                var url = string.Format("{0}me/accounts?fields=global_brand_page_name,category,access_token,id,name,perms,category_list", ROOT_URL_WITH_TRAILING_SLASH);
                var possibleValues = new List<PossibleParameterValue>();
                var notNumber = 1;
                // Follows Graph paging: url is cleared after each call and set again only from
                // paging/next, so the loop ends on the last page. notNumber counts pages for call
                // tracking.
                while (!string.IsNullOrEmpty(url)) {
                    var response = _oauth2APIHelper.RequestWithAccessToken(eHTTPMethod.GET, url, accessToken, TrackingInfo.OperationAndPage("refreshPagesDropDown", notNumber++, ExtraInfo.Create("me/accounts"))).ReadString();
                    url = null;


                    var xml = DataHelper.ConvertJsonToXml(response);
                    var vals = xml.SelectNodes("DATA/data").Cast<XmlNode>().Select(a =>
                    {
                        // The value is the page id, and the label shows the brand page name with
                        // the id in brackets. A node missing global_brand_page_name throws here,
                        // and the catch abandons the whole refresh.
                        return new PossibleParameterValue(a["id"].InnerText, string.Format("{0} ({1})", a["global_brand_page_name"].InnerText, a["id"].InnerText));
                    });
                    possibleValues.AddRange(vals);

                    var nextNode = xml.SelectSingleNode("DATA/paging/next");
                    if (nextNode != null) url = nextNode.InnerText;
                }

                // Options are sorted by their label before they replace the parameter's list.
                pPageId.SetPossibleValues(possibleValues.OrderBy(a => a.FriendlyName).ToArray());
            }
        } catch (Exception ex) {
            Logger.Error(this, ex, "There was a problem refreshing the dropdown of pages.");
        }
    }


    /// <summary>
    /// Flattens standard insights data nodes into rows of INSIGHTS_COLS: one row per values entry,
    /// or one row per child when a value is an object. An empty input returns the typed but empty
    /// table, so callers can still write it.
    /// </summary>
    DataTable getInsightsDaily(IList<XmlNode> results) {
        var resultsList = results;

        log("getInsightsDaily:resultsList parsed. Count = " + (resultsList == null ? "null" : resultsList.Count.ToString()));

        var dt = DataHelper.CreateEmptyDataTable(INSIGHTS_COLS);
        log("getInsightsDaily:dt created");
        // These tags let the host read end_time as a Graph timestamp and end_date_pacific as a
        // date.
        dt.Columns["end_time"].EXT_SetDataColumnTag(eDataType.Timestamp, CONSTS.FormatStrings.FB_TIMESTAMP);
        dt.Columns["end_date_pacific"].EXT_SetDataColumnTag(eDataType.Timestamp, "yyyy-MM-dd");
        dt.Columns["value"].EXT_SetDataColumnTag(eDataType.String);

        if(results.Count == 0) return dt;

        foreach (XmlNode node in resultsList) {

            // Each data node must have id, name, period, description and title children. A missing
            // one makes InnerText throw, which the caller reports as an error for the current
            // range.
            var id = node["id"].InnerText;
            var name = node["name"].InnerText;
            var period = node["period"].InnerText;
            var description = node["description"].InnerText;
            var title = node["title"].InnerText;

            log("getInsightsDaily:col names extracted.");

            var valuesNode = node.SelectNodes("values");
            log("getInsightsDaily:values extracted = " + (valuesNode == null ? "null" : valuesNode.Count.ToString()));

            var jsonProcess = Helpers.Json.DEFAULT_JSON_PATCHER;

            foreach (XmlNode valnod in valuesNode) {
                var endTimeStr = "";
                var end_date_pacific = "";
                if (valnod["end_time"] != null) {
                    endTimeStr = valnod["end_time"].InnerText;
                    //end times are in format 2013-10-19T02:20:00+0000
                    try {
                        log("getInsightsDaily:About to parse " + endTimeStr);
                        TimeZoneInfo pacific;
                        // Windows knows the zone by its Windows id, Mono on Linux by its IANA id.
                        try { pacific = TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time"); }
                        catch (TimeZoneNotFoundException) { pacific = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles"); }
                        // Parse honours the +0000 offset. Stepping back one second before
                        // converting labels an end_time at Pacific midnight with the day that ends
                        // there. For example, 07:00 UTC during daylight time is 00:00 Pacific, and
                        // one second earlier is 23:59:59 of the previous Pacific day.
                        var dtGiven = DateTime.Parse(endTimeStr);
                        end_date_pacific = TimeZoneInfo.ConvertTime(dtGiven.AddSeconds(-1), pacific).EXT_ToStringInvariant("yyyy-MM-dd");
                        log("getInsightsDaily:Parsed to " + end_date_pacific);
                    } catch (Exception FormatErr) {
                        log("getInsightsDaily:Error parsing " + endTimeStr + " - " + FormatErr.Message);
                    }

                }

                if (valnod["value"] != null) {
                    var valNode = valnod["value"];
                    var cNodes = valNode.ChildNodes;
                    // Element children mean the value is an object of key-value pairs. Each child
                    // becomes its own row with the key in sub_name, so a value with two keys
                    // yields two rows that share id and end_time.
                    if (cNodes.Count >= 1 && cNodes[0].NodeType == XmlNodeType.Element) {
                        //We have multiple values, e.g. this is the response for page_stories_by_age_gender_unique.
                        foreach (XmlNode bv in cNodes) {
                            var val2 = bv.InnerText;
                            // Values, names and sub-names pass through DEFAULT_JSON_PATCHER before
                            // being stored.
                            val2 = jsonProcess(val2);
                            dt.Rows.Add(id, jsonProcess(name), title, period, endTimeStr, end_date_pacific, jsonProcess(bv.Name), val2, description);
                            log("getInsightsDaily:Row added " + id);
                            
                        }
                    } else {
                        //This is the normal situation
                        var val = valNode.InnerText;
                        val = jsonProcess(val);
                        dt.Rows.Add(id, jsonProcess(name), title, period, endTimeStr, end_date_pacific, "", val, description);
                        log("getInsightsDaily:Row added " + id);
                    }
                } else {
                    // A values entry without a value element still produces a row, with an empty
                    // value.
                    dt.Rows.Add(id, jsonProcess(name), title, period, endTimeStr, end_date_pacific, "", "", description);
                    log("getInsightsDaily:Row added " + id);
                }

            }

        }
        return dt;
    }



    

	/// <summary>
	/// Returns the raw JSON for one metric, object and date range, using the cache when possible.
	/// Key example: version 2, object 123, metric page_views and period day give
	/// '2_123_page_views_day', and '_start-end' in EXT_FBDate form is appended.
	/// </summary>
	string getInsightsEx(bool isAppInsights, string objectId, Inputs i, string metric, DateTime start, DateTime end, RequestPackage r) 
    {
        // An empty object id, metric or period fails fast with ArgumentNullException, before any
        // cache or network work.
        if (string.IsNullOrEmpty(objectId)) throw new ArgumentNullException("objectId");
        if (string.IsNullOrEmpty(metric)) throw new ArgumentNullException("metric");
        if (string.IsNullOrEmpty(i.period)) throw new ArgumentNullException("period");


		var co = string.Format("{0}_{1}_{2}_{3}", CACHE_VERSION, objectId, metric, i.period);

		if(isAppInsights && !string.IsNullOrEmpty(i.appInsightsBreakdowns)) {
			// Breakdowns are joined with '-' and appended directly, so 'country, age' adds
			// 'country-age' right after the period.
			co += string.Join("-", i.appInsightsBreakdowns.EXT_SplitCSVAndTrim());
		}

		// The event name is part of the key, so different app_event queries over the same range
		// never share a cached reply.
		if (isAppInsights && metric == "app_event" && !string.IsNullOrEmpty(i.appEventName)) co += "_" + i.appEventName;

		co += string.Format("_{0}-{1}", start.EXT_FBDate(), end.EXT_FBDate());

        string json = null;
        json = Cache.GetFromCache(co);

		// A missing or empty cache entry triggers a live request.
		if (string.IsNullOrEmpty(json))
		{
            var insights = isAppInsights ? "/app_insights/" : "/insights/";
            // Example: the root, then 123/insights/page_views?period=day&since=S&until=U.
            // Application metrics use app_insights in place of insights.
            var url = ROOT_URL_WITH_TRAILING_SLASH + objectId + insights + metric;
            if (!string.IsNullOrEmpty(i.period)) url += string.Format("?period={0}&", i.period);
            else url += "?";

            url += string.Format("since={0}&until={1}",
                start.EXT_FBDate(), end.EXT_FBDate());

            if (isAppInsights && metric == "app_event" && !string.IsNullOrEmpty(i.appEventName)) {
                // The event name is escaped because it comes from free text.
                url += string.Format("&event_name={0}", Uri.EscapeDataString(i.appEventName));
            }

            if (isAppInsights && !string.IsNullOrEmpty(i.appInsightsBreakdowns)) {
                url += string.Format("&{0}", AppInsightsHelper.ConvertCSVOfBreakDownsToUrlParams(i.appInsightsBreakdowns));
            }

            // The factory builds a throttler with no gap. The store's instance is shared, and its
            // gap is reset below from this request's rate on every uncached fetch.
            _callThrottler = ConnectorAndUserScopedInMemoryStore.Get(() => { return new CallThrottler(0); });
            if (i.maxAPICallsPerSecond.HasValue && i.maxAPICallsPerSecond > 0) {
                // The gap in milliseconds is 1000 divided by the rate, truncated: 5 gives 200 and
                // 3 gives 333. A rate of zero, or none at all, sets the gap to 0.
                int minMS = (int)(1000f / i.maxAPICallsPerSecond.Value);
                _callThrottler.SetMinimumMilliSecondsBetweenRequests(minMS);
            } else {
                _callThrottler.SetMinimumMilliSecondsBetweenRequests(0);
            }
            // Called just before the request, so the gap applies to outgoing calls and not to
            // cache hits.
            _callThrottler.Wait();
            var ti = TrackingInfo.Table(r.TableName, ExtraInfo.Create(objectId, metric, start.EXT_FBDate(), end.EXT_FBDate()));

            json = _oauth2APIHelper.RequestWithAccessToken(eHTTPMethod.GET, url, i.accessToken, ti).ReadString();

            // Every ',"?' sequence becomes ',"', which drops a question mark at the start of a key
            // or string that follows a comma, before the text is converted or cached.
            json = json.Replace(",\"?", ",\"");

            //Results less than a week old, or empty, are not cached as they may still be incomplete.
            if (end < DateTime.Today.AddDays(-7))
            {
                // The comparison is exact after trimming, so only a reply of exactly {"data":[]}
                // counts as empty. Here end is the exclusive until date passed in by the caller.
                if (json.Trim() != "{\"data\":[]}")
                    Cache.SaveToCache(co, json);
            }
        }

        return json;
    }

    /// <summary>
    /// Reads an app-insights table range by range. The _AsXml variant writes only the first range's
    /// converted XML and then returns.
    /// </summary>
    private void processAppInsightsTable(Inputs i, RequestPackage r) {
        var start = i.startDate.Value;
        var end = i.endDate.Value;

        var tableName = r.TableName.Replace("_AsXml", "");
        // Helpers.GetDateRanges splits the requested dates into consecutive ranges bounded by the
        // 30 argument. Each range costs one request unless it is cached.
        var ranges = Helpers.GetDateRanges(start, end, 30);
        int c = 0;
        IDuplicateXmlNodeTracker tracker = new DuplicateXmlNodeTracker();
        // Cancellation is checked before each range, so rows already written stay and the
        // remaining ranges are skipped.
        foreach (var rangeElem in ranges) {
            if (r.Progress.Cancelled) return;

            var s = rangeElem.Item1;
            //NOTE: Facebook uses non inclusive end dates.
            var e = rangeElem.Item2.AddDays(1);
            var dateRange = string.Format("{0} to {1}", s.EXT_FBDate(), e.EXT_FBDate());
            try {
                var json = getInsightsEx(true, i.idToUse, i, tableName, s, e, r);
                // c++ passes the old count and the message then reads the new one, so after the
                // first range Set receives 0 while the text says 'Processed 1 of N'.
                r.Progress.Set(ranges.Count, c++, string.Format("Processed {0} of {1} items.", c, ranges.Count));
                var data = DataHelper.ConvertJsonToXml(json);
                if (r.TableName.EndsWith("_AsXml")) {
                    r.WriteRAW(data.OuterXml);
                    return;
                }

                var results = data.SelectNodes("/DATA/data");
                // One tracker spans all ranges, so GetUniques can compare each range's nodes with
                // earlier ones. A range with nothing new writes no table.
                var withoutDuplicates = tracker.GetUniques(results.Cast<XmlNode>());
                if (withoutDuplicates.Count == 0)
                    continue;

                using (var dt = DataHelper.FlattenToDataTable(withoutDuplicates)) {
                    // The flattened table must contain a time column, which is tagged with the
                    // Graph timestamp format.
                    dt.Columns["time"].EXT_SetDataColumnTag(eDataType.Timestamp, CONSTS.FormatStrings.FB_TIMESTAMP);
                    r.Write(dt);
                }
            } catch (Exception exc) {
                // Any failure, including one raised while writing, ends the whole read. The
                // message names the full requested dates and the current range, and appends the
                // HTTP response body without a separator when there is one.
                var wed = WebExceptionDetails.FindAndParseWebException(exc);
                string res = "";
                if (wed != null) {
                    res = wed.ResponseBody;
                }

                var msg = string.Format("There was an error retrieving {0} insights for {1} to {2} (range for current API request is {3}).", tableName, start.EXT_FBDate(), end.EXT_FBDate(), dateRange);
                if (!string.IsNullOrEmpty(res)) msg += res;
                throw new APIConnectorException(msg, this);
            }
        }
    }
    /// <summary>
    /// Same range loop as the app-insights reader, but it uses the /insights/ endpoint and
    /// getInsightsDaily. Every range writes a table, even an empty one.
    /// </summary>
    private void processNonAppInsightsTable(Inputs i, string metric, RequestPackage r) {
        var start = i.startDate.Value;
        var end = i.endDate.Value;
        var ranges = Helpers.GetDateRanges(start, end, 30);
        int c = 0;
        IDuplicateXmlNodeTracker tracker = new DuplicateXmlNodeTracker();
        foreach (var rangeElem in ranges) {
            if (r.Progress.Cancelled) return;

            var s = rangeElem.Item1;
            //NOTE: Facebook uses non inclusive end dates.
            var e = rangeElem.Item2.AddDays(1);
            var dateRange = string.Format("{0} to {1}", s.EXT_FBDate(), e.EXT_FBDate());
            try {
                var json = getInsightsEx(false, i.idToUse, i, metric, s, e, r);
                r.Progress.Set(ranges.Count, c++, string.Format("Processed {0} of {1} items.", c, ranges.Count));
                var results = DataHelper.ConvertJsonToXml(json).SelectNodes("/DATA/data");
                var withoutDuplicates = tracker.GetUniques(results.Cast<XmlNode>());
                using (var dt = getInsightsDaily(withoutDuplicates)) {
                    r.Write(dt);
                }
            } catch (Exception exc) {
                var wed = WebExceptionDetails.FindAndParseWebException(exc);
                string res = "";
                if (wed != null) {
                    res = wed.ResponseBody;
                }

                var msg = string.Format("There was an error retrieving {0} insights for {1} to {2} (range for current API request is {3}).", metric, start.EXT_FBDate(), end.EXT_FBDate(), dateRange);
                if (!string.IsNullOrEmpty(res)) msg += res;
                throw new APIConnectorException(msg, this);
            }
        }

    }

    /// <summary>
    /// Shown in the CanAuthenticate notes to point users to where they can remove the app's access.
    /// </summary>
    public override string GetRevokeAccessURL()
    {
        return "https://www.facebook.com/settings?tab=applications";
    }

    public override IEnumerable<UsefulLink> GetAPIDocs() {
        return new List<UsefulLink> {
            new UsefulLink("Facebook Insights Metrics Docs", "https://developers.facebook.com/docs/graph-api/reference/" + API_VERSION + "/insights"),
            new UsefulLink("Facebook App Insights Metrics Docs", "https://developers.facebook.com/docs/graph-api/reference/" + API_VERSION + "/application/app_insights")
        };
    }

    public override IEnumerable<UsefulLink> GetAPIChangeLog() {
        return UsefulLink.Single("API Change Log", "https://developers.facebook.com/docs/apps/changelog");
    }

    public override IEnumerable<UsefulLink> GetAPIStatusPage() {
        return new List<UsefulLink> {
            new UsefulLink("API Status", "https://developers.facebook.com/status/"),
            new UsefulLink("API Issues", "https://developers.facebook.com/status/issues/")
        };
    }

    public override IEnumerable<UsefulLink> GetAPITermsOfUse() {
        return UsefulLink.Single("Facebook Platform Policy", "https://developers.facebook.com/policy/");
    }

    public override IRequiredPermissions GetRequiredPermissions()
    {
        // Lists every distinct OAuth URL of the implementation, plus the versioned Graph root if
        // it is not already in the list.
        return new SimpleRequiredPermissionsList(_oauth2.GetOAuthUrls().Distinct().ToArray()).AddIfNotPresent("https://graph.facebook.com/" + API_VERSION);
    }

    public override ePriceBand GetPriceBand() {
        return ePriceBand.Free;
    }

    public override string LefAttributeName {
        get { return "FACEBOOKINSIGHTS"; }
    }

    /// <summary>
    /// Columns of the authentication check table. Status defaults to OK, so a newly created row
    /// reports success until it is set otherwise.
    /// </summary>
    private readonly List<Selector> TOKEN_SELS = new List<Selector>
            {
                   new SelectorXPath("status", "status") {DefaultValue="OK"},
		           new SelectorXPath("reason", "reason") 
            };

    /// <summary>
    /// Every metric registered in PopulateTableSet, in registration order. TableNames writes it
    /// out.
    /// </summary>
    private readonly List<InsightsHelper.InsightsMetric> _allTablesList = new List<InsightsHelper.InsightsMetric>();
	
	/// <summary>
	/// Copy of the parameter values for one request, filled inside the validation callback in
	/// onRequestTable. Later steps read this copy rather than the shared parameters.
	/// </summary>
	class Inputs
	{
	    /// <summary>
	    /// Id put in the URL: the application, page, post or object id chosen by table name,
	    /// falling back to objectId when empty.
	    /// </summary>
	    public string idToUse;
        public string objectId;
        public string tableName;
        public string accessToken;
        /// <summary>
        /// Starts as customPeriod and is replaced by the table's own combo value for named metric
        /// tables.
        /// </summary>
        public string period;
        public string appEventName;
        public string appInsightsBreakdowns;
        public string urlPartAfterRootUrl;
        /// <summary>
        /// Calls per second. It defaults to 5 when unset, and zero turns throttling off.
        /// </summary>
        public int? maxAPICallsPerSecond;
        public DateTime? startDate;
        public DateTime? endDate;
	}
}
