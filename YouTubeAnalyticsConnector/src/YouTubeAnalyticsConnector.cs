/*
 * Exposes the YouTube Analytics and YouTube Data APIs as queryable tables behind Google OAuth2.
 * PopulateTableSet runs first: it builds the OAuth2 implementation, the quota-user helper and the
 * input parameters, then registers the CanAuthenticate, MyChannel and Report tables.
 * onRequestTable copies validated parameter values into a per-request Inputs object, checks for a
 * refresh token and dispatches on the table name. Report builds a query URL, fetches JSON through
 * the refresh-token helper, converts it to XML and reshapes it with getDataTable. MyChannel maps
 * channel items to columns through the selector list in SELS.
 */
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace YouTubeAnalyticsConnector
{
    internal class YouTubeAnalyticsConnector : APIConnectorBase
    {
        public override string Name { get => "Garvovex YouTube Analytics Connector"; }
        public override string HelpUrl { get => ConvertHelpIdToURL("helpid:Youtube_analytics_connector"); }
        public override string APIVersion { get => "v1"; }

        /// <summary>
        /// Parameter objects are created in PopulateTableSet and read only inside the validation
        /// callback in onRequestTable, so PopulateTableSet must have run before any request.
        /// </summary>
        private ParameterSimple pR_StartDate;
        private ParameterSimple pR_EndDate;
        private ParameterSimple pR_IDs;
        private ParameterSimple pR_Metrics;
        private ParameterSimple pDimensions;
        private ParameterSimple pFilters;
        private ParameterSimple pSort;
        private ParameterSimple pMaxResults;

        /// <summary>
        /// Shared by the OAuth2 parameter, the refresh-token API helper, the CanAuthenticate check
        /// and the permission list; all are built from this one instance.
        /// </summary>
        GoogleOAuth2Implementation _oauth2Implementation;
        IOAuth2WithRefreshTokenAPIHelper _gapi;
        ParameterOAuth2Token pOAuth2;
        QuotaUser _quotaUser;

        /// <summary>
        /// Space-separated scope list sent during authorisation: basic identity, read-only
        /// analytics and monetary analytics, plus the wider YouTube scopes.
        /// </summary>
        private const string OAUTH_SCOPES = "email profile https://www.googleapis.com/auth/yt-analytics.readonly https://www.googleapis.com/auth/yt-analytics-monetary.readonly https://www.googleapis.com/auth/youtube https://www.googleapis.com/auth/youtube.force-ssl";

        protected override void PopulateTableSet(TableSet ts)
        {
            // Appended to every request URL via GetWithParam, built from the host user id through
            // the connector's encryptor.
            _quotaUser = new QuotaUser(this.Encryptor, "quotaUser", this.HostServices.Environment.UserID, 40);

            var conf = new ExternalConfigWrapper(this.HostServices.Environment.ExternalConfig);
            // Host-supplied OAuth2 client settings take priority and include a redirect URL; only
            // when any of them is missing does the connector fall back to its own credentials,
            // which are passed without a redirect URL.
            if (conf.AreAllOAuth2ValuesPresent())
            {
                _oauth2Implementation = new GoogleOAuth2Implementation(
                    HostServices.APICallTracker,
                    conf.CLIENT_ID,
                    conf.CLIENT_SECRET,
                    OAUTH_SCOPES,
                    conf.REDIRECT_URL
                );
            }
            else
            {
                // The fallback client id and secret are stored encrypted and only decrypted at
                // runtime through Encryptor.
                string apid = Encryptor.Decrypt("wNkeRbA9QvT+ppaoZDaU5w==:dZjbNuEFpDdSd3NCzLwAutYOXfycMJj6xxBhVo1CoRs/203XpcghCJRg1rK4W/lAydQR7thxZVzUcLTi1rtJ9pMfPgohPgQf1rslpP7XFa4=");
                string aysec = Encryptor.Decrypt("kBxg2SsfB9JNj1n8ydxZow==:B0g2CUf97C+BfR3J+Cb0kVq23nmRbZcZ0U0UYav+RRw=");

                _oauth2Implementation = new GoogleOAuth2Implementation(
                    HostServices.APICallTracker,
                    apid,
                    aysec,
                    OAUTH_SCOPES
                );
            }

            _gapi = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2Implementation);

            pOAuth2 = new ParameterOAuth2Token(_oauth2Implementation);
            // Optional in the UI, but Report lists it as required, so it must be present for that
            // table.
            pR_IDs = new ParameterSimple("ids") { Label = "ids", Notes = "This should be either channel==USER_ID (channel==MINE is also valid) or contentOwner==OWNER_NAME", Type = eInputParameterType.OptionalSingleValue, UiType = eParameterExUIType.TextBox};
            pR_IDs.AddValidationRule(new CustomValidationRule((string str) => {
                // The pattern is unanchored, so any substring of the form letters==token passes;
                // "channel==MINE" matches, while "channel=MINE" fails and throws naming the
                // parameter key.
                Match m = Regex.Match(str, @"[a-zA-Z]+==[a-zA-Z0-9_+-]+");
                if (!m.Success)
                    throw new APIConnectorInvalidParameterException(string.Format("The following ids are not valid: {0}", str), pR_IDs.Key, this);
            }));
            pR_StartDate = new ParameterSimple("startDate")
            {
                Label = "Start Date",
                Type = eInputParameterType.RequiredSingleValue,
                UiType = eParameterExUIType.TextBox
            };
            pR_EndDate = new ParameterSimple("endDate")
            {
                Label = "End Date",
                Type = eInputParameterType.RequiredSingleValue,
                UiType = eParameterExUIType.TextBox
            };
            pR_Metrics = new ParameterSimple("metrics") { Label = "Metrics", Type = eInputParameterType.OptionalSingleValue, UiType = eParameterExUIType.TextBox, Notes ="A comma-separated list of metrics, such as views or likes,dislikes." };
            pDimensions = new ParameterSimple("dimensions") { Label = "Dimensions", Type = eInputParameterType.OptionalSingleValue, UiType = eParameterExUIType.TextBox, Notes = "A comma-separated list of dimensions, such as channel or channel, day." };
            pFilters = new ParameterSimple("filters") { Label = "Filters", Type = eInputParameterType.OptionalSingleValue, UiType = eParameterExUIType.TextBox, Notes = @"Filters that should be applied when retrieving data (e.g. video==pd1FJh59zxQ,Zhawgd0REhA;country==IT)." };
            pSort = new ParameterSimple("sort") { Label = "Sort", Type = eInputParameterType.OptionalSingleValue, UiType = eParameterExUIType.TextBox };
            // Bounded 1 to 10000; left empty it falls back to the parameter's default because the
            // type is OptionalValueWithDefault.
            pMaxResults = new ParameterSimple("maxResults") { Label = "Max Results", Type = eInputParameterType.OptionalValueWithDefault, UiType = eParameterExUIType.TextBox, Minimum = 1, Maximum = 10000, Notes ="Max number of results 1-10000."};

            //--- Create Tables

            ts.AddTableDefinition("CanAuthenticate").SetIsConnectionCheckTable(GoogleOAuth2Implementation.CheckAuthTable).SetSchema(GoogleOAuth2Implementation.CanAuthTableSchema)
                .AsRequired(pOAuth2).SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            //--- My Channel
            ts.AddTableDefinition("MyChannel")
                .AsRequired(pOAuth2);

            // The notes are HTML, with links built by buildLink and paragraphs separated by br
            // tags; dimensions, filters, sort and maxResults are optional, the rest required.
            ts.AddTableDefinition("Report")
                .SetNotes(@"The ids input should be either channel==CHANNEL_ID (you can also use channel==MINE, " + buildLink("https://developers.google.com/youtube/analytics/v1/channel_reports#retrieving-a-report", "see here") + ") or contentOwner==OWNER_NAME (" + buildLink("https://developers.google.com/youtube/analytics/v1/content_owner_reports#Reports", "see here") + ")" +
                "<br /><br />For notes on valid inputs for content owner reports (only accessible to YouTube content partners who participate in the YouTube Partner Program) see " + buildLink("https://developers.google.com/youtube/analytics/v1/content_owner_reports#Reports", "this page") + " and " + buildLink("https://developers.google.com/youtube/analytics/v1/channel_reports#Reports", "this page") + " for channel reports." +
                "<br /><br />The " + buildLink("https://developers.google.com/youtube/analytics/revision_history", "revision history") + " is also a good place to see updates to available metrics and other report information.")
                .AsRequired(pOAuth2, pR_IDs, pR_StartDate, pR_EndDate, pR_Metrics)
                .AsOptional(pDimensions, pFilters, pSort, pMaxResults);
        }

        /// <summary>
        /// Per-request snapshot of parameter values, filled inside the validation callback so the
        /// rest of onRequestTable works on this copy rather than on the shared parameter objects.
        /// </summary>
        private class Inputs
        {
            internal string refresh_token;
            internal string startDate;
            internal string endDate;
            internal string ids;
            internal string metrics;
            internal string dimensions;
            internal string filters;
            internal string sort;
            internal int? maxResults;
        }
        public override void onRequestTable(RequestPackage r)
        {
            Inputs inputs = new Inputs();
            // The plural name is accepted as an alias and rewritten before validation, so
            // parameter checks and the switch below both see MyChannel.
            if (r.TableName == "MyChannels")
            {
                r.TableName = "MyChannel";
            }

            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.ids = pR_IDs.CurrentValue;
                inputs.metrics = pR_Metrics.CurrentValue;
                inputs.dimensions = pDimensions.CurrentValue;
                inputs.filters = pFilters.CurrentValue;
                inputs.sort = pSort.CurrentValue;

                // Null when no value is set; the base helper may then replace the parsed number
                // depending on the request environment.
                inputs.maxResults = pMaxResults.CurrentValueAsInt();
                inputs.maxResults = GetMinIfRunningInSensePreview(r.Environment, inputs.maxResults);
                inputs.refresh_token = pOAuth2.refresh_token;

                // Dates are only filled when the value parses as a date; otherwise the Inputs
                // field stays null.
                if (pR_StartDate.CurrentValueAsDate().HasValue)
                {
                    inputs.startDate = YouTubeAnalyticsConnector.ToGoogleDate(pR_StartDate.CurrentValueAsDate().Value);
                }
                if (pR_EndDate.CurrentValueAsDate().HasValue)
                {
                    inputs.endDate = YouTubeAnalyticsConnector.ToGoogleDate(pR_EndDate.CurrentValueAsDate().Value);
                }
            });

            // A missing token only matters for tables that take the OAuth2 parameter; the user
            // gets a balloon either way, but CanAuthenticate is still allowed to run so it can
            // report the unauthenticated state, while every other such table throws.
            if (String.IsNullOrEmpty(inputs.refresh_token) && tableSet.ContainsTableAndParameter(r.TableName, pOAuth2))
            {
                HostServices.AttemptToShowUserBalloon($"{Name} not authenticated.");
                if (!r.TableName.EXT_AreSameLetters("CanAuthenticate", true))
                    throw new APIConnectorException(string.Format("No refresh_token found for {0}", Name), this);
            }

            switch (r.TableName)
            {
                case "CanAuthenticate":
                    // The check table is disposed by the using block once it has been written to
                    // the request.
                    using (var dt_CanAuthenticate = this._oauth2Implementation.GetAuthCheckTable(inputs.refresh_token, this.DataHelper, this.Logger))
                        r.WriteSingle(dt_CanAuthenticate);
                    break;

                case "Report":
                    {
                        // The quota-user parameter opens the query string, which is why every
                        // later parameter starts with an ampersand.
                        string url = ($"https://www.googleapis.com/youtube/analytics/v1/reports?{_quotaUser.GetWithParam()}");
                        url += $"&ids={Web.UrlEncode(inputs.ids)}";
                        url += $"&start-date={Web.UrlEncode(inputs.startDate)}";
                        url += $"&end-date={Web.UrlEncode(inputs.endDate)}";
                        // Whitespace is stripped before encoding, so "likes, dislikes" is sent as
                        // "likes,dislikes"; dimensions, filters and sort get the same treatment
                        // below.
                        url += $"&metrics={Web.UrlEncode(inputs.metrics.RemoveAllWhiteSpaceString())}";

                        if (string.IsNullOrEmpty(inputs.dimensions) == false) url += $"&dimensions={Web.UrlEncode(inputs.dimensions.RemoveAllWhiteSpaceString())}";
                        if (string.IsNullOrEmpty(inputs.filters) == false) url += $"&filters={Web.UrlEncode(inputs.filters.RemoveAllWhiteSpaceString())}";
                        if (string.IsNullOrEmpty(inputs.sort) == false) url += $"&sort={Web.UrlEncode(inputs.sort.RemoveAllWhiteSpaceString())}";
                        // max-results is added only when a value survived parsing and the
                        // environment adjustment above.
                        if (inputs.maxResults.HasValue) url += $"&max-results={inputs.maxResults}";

                        var trackingInfo = APIConnectorInterfaces.Interfaces.Connector_Services.TrackingInfo.Table(r.TableName);
                        // The refresh-token helper obtains an access token as needed and tags the
                        // call with the table name for tracking.
                        var content = _gapi.GetWithRefreshToken(url, inputs.refresh_token, trackingInfo).ReadString();
                        var doc = DataHelper.ConvertJsonToXml(content);

                        var dt = getDataTable(doc);

                        r.WriteSingle(dt);
                    }
                    break;

                // Any request for this name always fails with an explanatory exception.
                case "MyId":
                    {
                        //--- No longer applicable
                        throw new APIConnectorException("This table has been removed as it relied on the now deprecated YouTube API V2.", this);
                    }

                case "MyChannel":
                    {
                        // Asks only for the authorised user's own channels, with the listed parts;
                        // the selectors below keep only id, kind, etag and snippet title.
                        string url = "https://www.googleapis.com/youtube/v3/channels?mine=true&part=id,snippet,brandingSettings,contentDetails,invideoPromotion,statistics,topicDetails&" + _quotaUser.GetWithParam();
                        var trackingInfo = APIConnectorInterfaces.Interfaces.Connector_Services.TrackingInfo.Table(r.TableName);
                        var content = _gapi.GetWithRefreshToken(url, inputs.refresh_token, trackingInfo).ReadString();
                        var doc = DataHelper.ConvertJsonToXml(content);

                        using (var dt = DataHelper.ConvertToDataTable(doc.SelectNodes("DATA/items"), SELS.CHANNELS))
                            r.WriteSingle(dt);
                    }
                    break;
            }
        }

        /// <summary>
        /// Formats with the invariant culture and zero-padded fields, so the fourth day of the
        /// second month gives "-02-04" after the four-digit year.
        /// </summary>
        internal static string ToGoogleDate(DateTime d)
        {
            return d.EXT_ToStringInvariant("yyyy-MM-dd");
        }

        /// <summary>
        /// Builds columns from columnHeaders, then fills rows positionally from each rows node's
        /// children, with all cells stored as text. For headers day (DIMENSION) and views (METRIC)
        /// the columns are dim_day and metric_views, and a row with children holding a date string
        /// and 42 becomes those two strings in that order.
        /// </summary>
        private DataTable getDataTable(System.Xml.XmlDocument doc)
        {
            var dt = new DataTable();
            var cols = dt.Columns;

            foreach (System.Xml.XmlNode item in doc.SelectNodes("DATA/columnHeaders"))
            {
                string type = item["columnType"].InnerText;
                string name = item["name"].InnerText;

                if (type == "DIMENSION")
                {
                    // Dimension columns are prefixed so they cannot clash with metric columns of
                    // the same name.
                    var dc = cols.Add("dim_" + name);

                    // Only the day dimension is tagged as a date with the same yyyy-MM-dd format
                    // used for request dates.
                    if (name == "day")
                        dc.EXT_SetDataColumnTag(eDataType.DATE, "yyyy-MM-dd");
                }
                else
                {
                    // A "ga:" prefix is removed, so "ga:views" becomes metric_views.
                    cols.Add("metric_" + name.Replace("ga:", ""));
                }
            }

            System.Xml.XmlNodeList list = doc.SelectNodes("DATA/rows");
            var rows = dt.Rows;

            foreach (System.Xml.XmlNode item in list)
            {
                // Values are matched to columns by order alone; a row with more children than
                // there are columns makes Rows.Add throw.
                object[] oArr = new object[item.ChildNodes.Count];
                int i = 0;
                foreach (System.Xml.XmlNode node2 in item.ChildNodes)
                {
                    oArr[i++] = node2.InnerText;
                }

                rows.Add(oArr);
            }

            return dt;
        }

        /// <summary>
        /// Starts from the OAuth2 endpoint URLs and adds the three data endpoints, skipping any
        /// already listed.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions() => new SimpleRequiredPermissionsList(_oauth2Implementation.GetOAuthUrls().ToArray())
            .AddIfNotPresent("https://www.googleapis.com/youtube/analytics/v1/reports", "https://gdata.youtube.com/feeds/api/users/default", "https://www.googleapis.com/youtube/v3/channels");

        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("YouTube Analytics API Docs", "https://developers.google.com/youtube/analytics/v1/");
        }

        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return UsefulLink.Single("YouTube Analytics API Revision History", "https://developers.google.com/youtube/analytics/revision_history");
        }

        /// <summary>
        /// Also used in the CanAuthenticate table notes, built in PopulateTableSet.
        /// </summary>
        public override string GetRevokeAccessURL() => GoogleOAuth2Implementation.OAUTH_REVOKE_URL;


        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return new List<UsefulLink>()
            {
                new UsefulLink("Terms of Service", "https://developers.google.com/youtube/terms", "")
            };
        }

        public override ePriceBand GetPriceBand() => ePriceBand.ReportingAndSocialMedia;

        public override string LefAttributeName => "YOUTUBEANALYTICS";
    }



    /// <summary>
    /// Holds selector lists that map XML nodes to output column names.
    /// </summary>
    class SELS
    {
        /// <summary>
        /// Used by MyChannel on each DATA/items node; each XPath is relative to that node.
        /// </summary>
        internal static List<Selector> CHANNELS = new List<Selector>()
        {
            new SelectorXPath(){ Name = "id", XPath = "id"},
            new SelectorXPath(){ Name = "kind", XPath = "kind"},
            new SelectorXPath(){ Name = "etag", XPath = "etag"},
            new SelectorXPath(){ Name = "snippet_title", XPath = "snippet/title"},
        };

        /// <summary>
        /// Captures the trailing run of letters, digits, underscores and hyphens, so an id ending
        /// ".../abc_D-1" yields "abc_D-1".
        /// </summary>
        const string USERID_REGEX = @"([A-Za-z0-9_-]*)$";

        /// <summary>
        /// id and userId read the same node; userId keeps only the part matched by USERID_REGEX.
        /// </summary>
        internal static List<Selector> USER = new List<Selector>
        {
            new SelectorXPath() { XPath = "x:id", Name = "id" },
            new SelectorXPath() { XPath = "x:id", Name = "userId", RegEx = USERID_REGEX },
            new SelectorXPath() { XPath = "x:published", Name = "published" },
            new SelectorXPath() { XPath = "x:updated", Name = "updated" },
            new SelectorXPath() { XPath = "x:title", Name = "title" }
        };
    }
}
