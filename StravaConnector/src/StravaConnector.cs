/*
 * Exposes a fixed set of tables backed by the Strava REST API to a host that requests tables by
 * name. PopulateTableSet must run first: it loads the OAuth client credentials, builds the token
 * and input parameters, and registers each table with the parameters it requires. onRequestTable
 * then copies current parameter values into an Inputs object, checks for an access token, and
 * switches on the table name to one of several writers. Each writer fetches JSON with the token,
 * converts it to XML, selects nodes by XPath and turns them through a selector list into a
 * DataTable written to the request. List tables page through results until a short page arrives.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;

namespace StravaConnector
{
    class StravaConnector : APIConnectorBase
    {
        /// <summary>
        /// Parameter objects are created in PopulateTableSet and shared by every request; their
        /// CurrentValue is read only inside the validation callback in onRequestTable.
        /// </summary>
        private ParameterSimple _pAthleteId;
        private ParameterSimple _pRouteId;
        private ParameterSimple _pGearId;
        private ParameterSimple _pSegmentId;
        private ParameterSimple _pGender;
        private ParameterSimple _pDateRangeType;

        /// <summary>
        /// Built from _oauth2; its access_token is the value every API call in this class sends.
        /// </summary>
        private ParameterOAuth2Token _pOauthToken;

        /// <summary>
        /// Holds the client credentials and supplies the OAuth URLs that GetRequiredPermissions
        /// lists, so it is null until PopulateTableSet has run.
        /// </summary>
        private IOAuth2Implementation _oauth2;
        /// <summary>
        /// Performs every authenticated GET in this class, both single requests and paged ones.
        /// </summary>
        private IOAuth2APIHelper _httpApi;

        public override string APIVersion
        {
            get
            {
                // Matches the version segment at the end of API_URL_ROOT.
                return "v3";
            }
        }

        public override string Name
        {
            get
            {
                return "Garvovex Strava Connector";
            }
        }

        public override string HelpUrl
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Registers every table this connector serves, with the parameters each one needs, and
        /// prepares the OAuth objects used by later requests.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {

            var secret = "";
            var key = "";
            // External config takes precedence when present; a missing ClientID or ClientSecret
            // element leaves that value null through the ?. operator rather than throwing.
            var xml = HostServices.Environment.ExternalConfig;

            if (xml != null)
            {
                key = xml["ClientID"]?.InnerText;
                secret = xml["ClientSecret"]?.InnerText;
            }
            else
            {
                // Without external config, the credentials come from encrypted values held here
                // and decrypted by the host.
                key = HostServices.Encryptor.Decrypt("<ENCRYPTED_CLIENT_ID>");
                secret = HostServices.Encryptor.Decrypt("<ENCRYPTED_CLIENT_SECRET>");
            }

            // The OAuth2 object must exist before the token parameter below, which is constructed
            // from it.
            _oauth2 = new StravaOAuth2(HostServices.APICallTracker, key, secret);
            _httpApi = HostServices.GetOAuth2APIHelperNoRefreshToken();

            _pOauthToken = new ParameterOAuth2Token(_oauth2);

            _pAthleteId = new ParameterSimple("athleteId")
            {
                Label = "Athlete ID",
                Type = eInputParameterType.Mandatory,
                Notes = "The athlete id is used to retrieve data about a specific athlete."
            };
            // Ids are capped at 50 characters and must be numeric; route and segment ids follow
            // the same two rules.
            _pAthleteId.AddValidationRule(new LengthValidationRule(50));
            _pAthleteId.AddValidationRule(new NumericValidationRule());

            _pGearId = new ParameterSimple("gearId")
            {
                Label = "Gear ID",
                Type = eInputParameterType.Mandatory,
                Notes = "The gear id is id of a specific item of gear."
                 + "The requesting athlete must own the gear."
                 + " At this time it is not possible to view just anyone’s gear type and usage."
                 + "Note: For bike gear id starts with 'b' and for shoes it starts with 'g'. Example, bike id is 'b1234567'."
                 + " Gear ids can be found in the Athlete table."
            };
            _pGearId.AddValidationRule(new LengthValidationRule(50));
            // Gear ids take an alphanumeric rule instead of a numeric one because, as the notes
            // say, they begin with a letter.
            _pGearId.AddValidationRule(new AlphaNumericValidationRule());

            _pRouteId = new ParameterSimple("routeId")
            {
                Label = "Route ID",
                Type = eInputParameterType.Mandatory,
                Notes = "The route id is used to retrieve data about a specific route."
            };
            _pRouteId.AddValidationRule(new LengthValidationRule(50));
            _pRouteId.AddValidationRule(new NumericValidationRule());

            _pSegmentId = new ParameterSimple("segmentId")
            {
                Label = "Segment ID",
                Type = eInputParameterType.Mandatory,
                Notes = "The segment id is used to retrieve data about a specific segment."
            };
            _pSegmentId.AddValidationRule(new LengthValidationRule(50));
            _pSegmentId.AddValidationRule(new NumericValidationRule());

            _pGender = new ParameterSimple("gender")
            {
                Label = "Gender",
                UiType = eParameterExUIType.Combo,
                Notes = "Gender is an optional parameter."
            };
            // SetPossibleValues returns the parameter, hence the reassignment; the values are the
            // GenderTypes names ALL, M and F, and any other input fails validation.
            _pGender = _pGender.SetPossibleValues(GetEnumNames(typeof(GenderTypes))).SetValidateAgainstPossibleVals();

            _pDateRangeType = new ParameterSimple("dateRangeType")
            {
                Label = "Date Range Type",
                Type = eInputParameterType.Mandatory,
                UiType = eParameterExUIType.Combo,
                Notes = "Specifies date range for returning multiple items."
            };
            // Possible values are the CustomDateRanges names, so only all_time, today, this_week,
            // this_month or this_year pass validation.
            _pDateRangeType = _pDateRangeType.SetPossibleValues(GetEnumNames(typeof(CustomDateRanges))).SetValidateAgainstPossibleVals();

            // The connection check reads the authenticated column against "true" and error_message
            // for the reason; WriteAuthCheckTable fills exactly these two columns.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .AsRequired(_pOauthToken)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            // Each name registered here is also a case label in onRequestTable, so renaming a
            // table means changing both places.
            ts.AddTableDefinition("Stats")
                .AsRequired(_pOauthToken)
                .SetNotes("Returns recent (last 4 weeks), year to date and all time stats for the authenticated athlete. Note distances and elevations are in m, speeds are in m/s.");

            ts.AddTableDefinition("Activities")
                .AsRequired(_pOauthToken)
                .SetNotes("Returns activities for the authenticated athlete. Note distances and elevations are in m, speeds are in m/s.");

            ts.AddTableDefinition("FriendsActivities")
                .AsRequired(_pOauthToken)
                .SetNotes("Returns activities for the authenticated athlete and friends. Results are limited to the last 200 total activities. Note distances and elevations are in m, speeds are in m/s.");

            // Athlete-scoped tables also require an athlete id, which onRequestTable places
            // directly in the URL path.
            ts.AddTableDefinition("Athlete")
                .AsRequired(_pOauthToken)
                .AsRequired(_pAthleteId)
                .SetNotes("Returns a summary for the specified athlete.");

            ts.AddTableDefinition("Friends")
                .AsRequired(_pOauthToken)
                .AsRequired(_pAthleteId)
                .SetNotes("Returns friends of the specified athlete (friends are users the specified athlete is following). Note: no results will be returned if the authenticated athelete has been blocked by the specified athlete.");

            ts.AddTableDefinition("Followers")
                .AsRequired(_pOauthToken)
                .AsRequired(_pAthleteId)
                .SetNotes("Returns followers of the specified athlete. Note: no results will be returned if the authenticated athelete has been blocked by the specified athlete.");

            ts.AddTableDefinition("KOMs")
                .AsRequired(_pOauthToken)
                .AsRequired(_pAthleteId)
                .SetNotes("Returns segment efforts representing overall KOMs/QOMs and course records held by the specified athlete. Yearly KOMs/QOMs are not included. Note distances and elevations are in m, speeds are in m/s.");

            ts.AddTableDefinition("Gear")
                .AsRequired(_pOauthToken)
                .AsRequired(_pGearId)
                .SetNotes("Returns details of the specified gear. The authenticated athlete must own the gear. Note distances and elevations are in m, speeds are in m/s.");

            ts.AddTableDefinition("ListRoutes")
                .AsRequired(_pOauthToken)
                .SetNotes("Returns routes created by the authenticated athlete. Note distances and elevations are in m, speeds are in m/s.");

            ts.AddTableDefinition("Route")
                .AsRequired(_pOauthToken)
               .AsRequired(_pRouteId)
                .SetNotes("Returns a detailed representation of the specified route. Note distances and elevations are in m, speeds are in m/s.");

            // Only this table takes optional parameters; they become query-string arguments in
            // GetSegmentLeaderboardsUrl.
            ts.AddTableDefinition("SegmentLeaderboards")
                .AsRequired(_pOauthToken)
                .AsRequired(_pSegmentId)
                .AsOptional(_pDateRangeType)
                .AsOptional(_pGender)
                .SetNotes("Returns a ranking of athletes for the specified segment.  Note distances and elevations are in m, speeds are in m/s.");

            // Outside the integrated host, an HTML attribution logo link is appended to the notes
            // of every table, linked tables included.
            if (!HostServices.Environment.IsRunningIntegratedInSense)
            {
                foreach (TableDefinition t in ts.TablesAndLinkedTables)
                {
                    t.SetNotes(t.Notes + "<br /><a href='https://www.strava.com' target='_blank'><img style='height:50px' src='../misc/strava/api_logo_pwrdBy_strava_stack_light.png' /></a>");
                }
            }
        }

        /// <summary>
        /// Serves one table request: snapshots parameters, enforces the token, builds the endpoint
        /// URL and hands it to the matching writer.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            var inputs = new Inputs();
            // The values are copied into a local Inputs inside the callback, so the rest of the
            // request works from this snapshot instead of the shared parameter objects.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.access_token = _pOauthToken.access_token;
                inputs.athleteId = _pAthleteId.CurrentValue;
                inputs.routeId = _pRouteId.CurrentValue;
                inputs.gearId = _pGearId.CurrentValue;
                inputs.segmentId = _pSegmentId.CurrentValue;
                inputs.gender = _pGender.CurrentValue;
                inputs.dateRangeType = _pDateRangeType.CurrentValue;
            });

            // A request fails early when its table takes the token parameter and no non-blank
            // token is present, unless the table is OtherData; for example a Stats request with an
            // empty token shows a balloon and throws before any HTTP call.
            if (tableSet.ContainsTableAndParameter(r.TableName, _pOauthToken) && string.IsNullOrWhiteSpace(inputs.access_token) && !r.TableNameIsOneOf("OtherData"))
            {
                HostServices.AttemptToShowUserBalloon(this.Name + " not authenticated.");
                throw new APIConnectorException("No access_token found", this);
            }

            switch (r.TableName)
            {
                case "CanAuthenticate": WriteAuthCheckTable(r, inputs); break;
                // Stats needs the authenticated athlete's id in its path, so it costs one extra
                // call to /athlete first; that id is also added as an id column on the output row.
                case "Stats":
                    var statsAthleteId = GetAthleteId(r, inputs.access_token);
                    var statsUrl = string.Format("{0}/athletes/{1}/stats", API_URL_ROOT, statsAthleteId);
                    WriteTableWithAdditionalColumn(statsUrl, r, inputs,
                        "DATA",
                        SELS.Stats,
                        "id", statsAthleteId);
                    break;
                // Activities and FriendsActivities share one selector list and array name and
                // differ only in endpoint.
                case "Activities":
                    var activitiesUrl = string.Format("{0}/athlete/activities", API_URL_ROOT);
                    WriteLoopedTable(activitiesUrl, r, inputs,
                        SELS.Activities,
                        "activities"
                        );
                    break;
                case "FriendsActivities":
                    var friendsActivitiesUrl = string.Format("{0}/activities/following", API_URL_ROOT);
                    WriteLoopedTable(friendsActivitiesUrl, r, inputs,
                        SELS.Activities,
                        "activities"
                        );
                    break;
                case "Athlete":
                    // Single-object tables go through WriteTable with the DATA node, so one
                    // response object yields one row.
                    var athleteUrl = string.Format("{0}/athletes/{1}", API_URL_ROOT, inputs.athleteId);
                    WriteTable(athleteUrl, r, inputs,
                        "DATA",
                        SELS.Athlete);
                    break;
                case "Friends":
                    var friendsUrl = string.Format("{0}/athletes/{1}/friends", API_URL_ROOT, inputs.athleteId);
                    // Lists are paged; the last argument names the JSON array to extract, so
                    // friends gives the XPath //DATA/friends.
                    WriteLoopedTable(friendsUrl, r, inputs,
                        SELS.FriendsAndFollowers,
                        "friends");
                    break;
                case "Followers":
                    var followersUrl = string.Format("{0}/athletes/{1}/followers", API_URL_ROOT, inputs.athleteId);
                    WriteLoopedTable(followersUrl, r, inputs,
                        SELS.FriendsAndFollowers,
                        "followers");
                    break;
                case "KOMs":
                    var komsUrl = string.Format("{0}/athletes/{1}/koms", API_URL_ROOT, inputs.athleteId);
                    WriteLoopedTable(komsUrl, r, inputs,
                        SELS.KOMs,
                        "kom");
                    break;
                case "Gear":
                    var gearUrl = string.Format("{0}/gear/{1}", API_URL_ROOT, inputs.gearId);
                    WriteTable(gearUrl, r, inputs,
                        "DATA",
                        SELS.Gear);
                    break;
                case "ListRoutes":
                    // Like Stats, the route list is keyed by the authenticated athlete, so the
                    // athlete id parameter is not used here.
                    var listRoutesAthleteId = GetAthleteId(r, inputs.access_token);
                    var listRoutesUrl = string.Format("{0}/athletes/{1}/routes", API_URL_ROOT, listRoutesAthleteId);
                    WriteLoopedTable(listRoutesUrl, r, inputs,
                        SELS.ListRoutes,
                        "routes");
                    break;
                case "Route":
                    var routeUrl = string.Format("{0}/routes/{1}", API_URL_ROOT, inputs.routeId);
                    WriteTable(routeUrl, r, inputs,
                        "DATA",
                        SELS.Route);
                    break;
                case "SegmentLeaderboards":
                    // Leaderboard items are selected as //DATA/entries/entries, which is why both
                    // array arguments are passed.
                    var segmentLeaderboardsUrl = GetSegmentLeaderboardsUrl(inputs);
                    WriteLoopedTable(segmentLeaderboardsUrl, r, inputs,
                        SELS.SegmentLeaderboards,
                        "entries", "entries");
                    break;
                // Any table name without a case here is rejected with an unsupported-table
                // exception.
                default: throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }

        //POCO helper class to simplify passing multiple params
        private class Inputs
        {
            /// <summary>
            /// access_token is the one field every writer passes on to the HTTP helper; the others
            /// are only placed into URLs.
            /// </summary>
            internal string access_token;
            internal string athleteId;
            internal string routeId;
            internal string gearId;
            internal string segmentId;
            internal string gender;
            internal string dateRangeType;
        }

        /// <summary>
        /// Writes exactly one row: true with NA when /athlete returns a non-empty id, otherwise
        /// false with a reason. Errors from the request are caught here and turned into that reason
        /// rather than thrown.
        /// </summary>
        private void WriteAuthCheckTable(RequestPackage r, Inputs inputs)
        {
            using (var dt = new DataTable())
            {
                dt.Columns.Add("authenticated");
                dt.Columns.Add("error_message");

                if (string.IsNullOrEmpty(inputs.access_token))
                {
                    dt.Rows.Add(new object[] { "false", "No access_token found." });
                }
                else
                {
                    try
                    {
                        var url = API_URL_ROOT + "/athlete";
                        var doc = RequestXml(url, r, inputs.access_token);
                        // Success is judged by a non-empty id under DATA; a missing node becomes
                        // an empty string through ?? and counts as failure.
                        var idNode = doc.SelectSingleNode("//DATA/id");
                        if (!string.IsNullOrEmpty(idNode?.InnerText ?? ""))
                        {
                            dt.Rows.Add(new object[] { "true", "NA" });
                        }
                        else
                        {
                            dt.Rows.Add(new object[] { "false", "No user id returned" });
                        }
                    }
                    catch (Exception e)
                    {
                        // When the exception wraps a web error with a body, that body becomes the
                        // reason, so the user sees the API's own error text instead of a generic
                        // message.
                        var wex = WebExceptionDetails.FindAndParseWebException(e);
                        if (wex != null && !string.IsNullOrEmpty(wex.ResponseBody))
                        {
                            dt.Rows.Add(new object[] { "false", wex.ResponseBody });
                        }
                        else
                        {
                            dt.Rows.Add(new object[] { "false", e.Message });
                        }
                    }
                }

                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Fetches one document and writes each node matched by nodeSelector as a row through the
        /// selector list; jsonProp, when given, narrows the JSON before conversion.
        /// </summary>
        private void WriteTable(string url, RequestPackage r, Inputs inputs, string nodeSelector, List<Selector> selectors, string jsonProp = null)
        {
            var doc = RequestXml(url, r, inputs.access_token, jsonProp);
            var nodeList = doc.SelectNodes(nodeSelector);
            using (var dt = DataHelper.ConvertToDataTable(nodeList, selectors))
            {
                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Works like WriteTable but first appends a child element named columnName holding
        /// columnValue to each matched node, so a selector can read a value the response lacks. For
        /// Stats, each DATA node gains an id element with the athlete id.
        /// </summary>
        private void WriteTableWithAdditionalColumn(string url, RequestPackage r, Inputs inputs, string nodeSelector, List<Selector> selectors, string columnName, string columnValue)
        {
            var doc = RequestXml(url, r, inputs.access_token);
            var nodeList = doc.SelectNodes(nodeSelector);
            foreach(XmlNode node in nodeList)
            {
                var columnNameElem = doc.CreateElement(columnName);
                columnNameElem.InnerText = columnValue;
                node.AppendChild(columnNameElem);
            }
            using (var dt = DataHelper.ConvertToDataTable(nodeList, selectors))
            {
                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// All single-request tables go through here: a GET with the token, tracked under the table
        /// name, after which the JSON is narrowed by ConvertToJsonObject using jsonProp and
        /// converted to XML.
        /// </summary>
        private XmlDocument RequestXml(string url, RequestPackage r, string accessToken, string jsonProp = null)
        {
            var resultString = _httpApi
                .GetWithAccessToken(url, accessToken, TrackingInfo.Table(r.TableName)).ReadString();
            resultString = DataHelper.ConvertToJsonObject(resultString, jsonProp);
            return DataHelper.ConvertJsonToXml(resultString);
        }

        //Handle (possibly) multiple pages of results
        int _pagesize = 200;
        /// <summary>
        /// Pages start at 1, and each page's rows are written as soon as they arrive, so the
        /// request receives several partial DataTables rather than one.
        /// </summary>
        private void WriteLoopedTable(string startUrl, RequestPackage r, Inputs inputs, List<Selector> selectors, string nodeXPath, string subNodeXpath = null)
        {
            int totalRowCount = 0;
            int pageNum = 1;
        
            // For example "activities" gives //DATA/activities, while "entries" with subNodeXpath
            // "entries" gives //DATA/entries/entries.
            string nodeSelector = "//DATA/" + nodeXPath + (subNodeXpath == null ? "" : "/" + subNodeXpath);

            // Outside preview there is no row cap, and the loop ends only on a short page or on
            // cancellation.
            int maxRows = Int32.MaxValue;
            if (r.Environment == eEnvironment.Preview &&
                HostServices.Environment.IsRunningIntegratedInSense)
            {
                //Sense preview only requests 100 rows so this stops us striding past these rows
                //Also it limits number of pages in connector
                _pagesize = CONSTS.SENSE_PREVIEW_ROW_LIMIT;
                // With the page size equal to the cap, a full first page already reaches maxRows
                // and a short one ends the loop, so preview makes at most one request.
                maxRows = CONSTS.SENSE_PREVIEW_ROW_LIMIT;
            }

            while (true)
            {
                // The separator follows any existing query string: a bare URL gets
                // ?page=1&per_page=200, while a leaderboard URL already holding
                // ?date_range=this_week gets &page=1&per_page=200.
                var loopingQuery = (startUrl.Contains("?") ? "&" : "?") + string.Format("page={0}&per_page={1}", pageNum, _pagesize);
                string resultString = _httpApi.GetWithAccessToken(startUrl + loopingQuery, inputs.access_token,
                    TrackingInfo.TableAndPage(r.TableName, pageNum)).ReadString();
                // Cancellation is checked after the network call and again after the progress
                // update, and both checks come before writing, so a cancelled request writes no
                // further page.
                if (r.Progress.Cancelled) { break; }

                // The JSON is narrowed to the property named by nodeXPath, and nodeSelector then
                // finds that array's items under DATA.
                resultString = DataHelper.ConvertToJsonObject(resultString, nodeXPath); //Look for start of array not top
                XmlDocument doc = DataHelper.ConvertJsonToXml(resultString);
                XmlNodeList nodes = doc.SelectNodes(nodeSelector);
                int pageRecordCount = nodes.Count;
                totalRowCount += pageRecordCount;
                // Progress reports a running row total with no known maximum, since the total
                // number of pages is not known in advance.
                r.Progress.Set(0, totalRowCount, string.Format("Retrieving page {0} of results ({1})",
                    pageNum,
                    totalRowCount));
                if (r.Progress.Cancelled) { break; }

                using (DataTable dt = DataHelper.ConvertToDataTable(nodes, selectors))
                {
                    r.Write(dt);
                }

                // A page shorter than the page size is taken as the last. With size 200, pages of
                // 200, 200 and 57 rows make three requests and 457 rows; a total that is an exact
                // multiple of 200 costs one more request that returns zero rows.
                if (totalRowCount >= maxRows || pageRecordCount < _pagesize) { break; }
                pageNum++;
            }
        }

        /// <summary>
        /// Builds the leaderboard URL, adding query arguments only for filters that narrow the
        /// result.
        /// </summary>
        private string GetSegmentLeaderboardsUrl(Inputs inputs)
        {
            var sb = new StringBuilder(string.Format("{0}/segments/{1}/leaderboard", API_URL_ROOT, inputs.segmentId));
            bool hasAddedAQueryParameter = false;

            // all_time is the unfiltered case and adds nothing; any other value is passed through
            // unchanged as date_range.
            if (!string.IsNullOrEmpty(inputs.dateRangeType))
            {
                // Parsing only decides whether the value is all_time; the original string, not the
                // parsed enum, goes into the URL.
                CustomDateRanges result = ParseEnum<CustomDateRanges>(inputs.dateRangeType);
                if (result != CustomDateRanges.all_time)
                {
                    sb.Append(string.Format("?date_range={0}", inputs.dateRangeType));
                    hasAddedAQueryParameter = true;
                }
            }

            if (!string.IsNullOrEmpty(inputs.gender))
            {
                GenderTypes result = ParseEnum<GenderTypes>(inputs.gender);
                if (result != GenderTypes.ALL)
                {
                    // The separator depends on whether date_range was added: segment 123 with
                    // this_week and F gives
                    // segments/123/leaderboard?date_range=this_week&gender=F, while all_time with
                    // F gives segments/123/leaderboard?gender=F.
                    sb.Append(hasAddedAQueryParameter ? "&" : "?");
                    hasAddedAQueryParameter = true;

                    string gender = inputs.gender;
                    sb.Append(string.Format("gender={0}", gender));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Looks up the authenticated athlete's id from /athlete and throws rather than return an
        /// empty value, so callers never build a URL with a blank id segment.
        /// </summary>
        private string GetAthleteId(RequestPackage r, string accessToken)
        {
            if (string.IsNullOrEmpty(accessToken)) { throw new APIConnectorException("Could not get athlete id (no access token)", this); }

            var url = string.Format("{0}/athlete", API_URL_ROOT);
            var resultString = _httpApi.GetWithAccessToken(url, accessToken,
                TrackingInfo.Table(r.TableName)).ReadString();

            // Unlike RequestXml, the JSON is converted without narrowing, and the id is read from
            // directly under DATA.
            XmlDocument doc = DataHelper.ConvertJsonToXml(resultString);
            var nodes = doc.SelectSingleNode("//DATA/id");
            var id = nodes?.InnerText ?? "";
            if (string.IsNullOrEmpty(id)) { throw new APIConnectorException("Could not get athlete id (null or empty)", this); }
            return id;
        }

        /// <summary>
        /// Root of every request URL; GetRequiredPermissions also adds it to the permission list.
        /// </summary>
        private static readonly string API_URL_ROOT = "https://www.strava.com/api/v3";

        /// <summary>
        /// Returns the member names in value order, which here is declaration order; they serve as
        /// combo-box possible values.
        /// </summary>
        private string[] GetEnumNames(Type t)
        {
            return Enum.GetNames(t).ToList().ToArray();
        }

        /// <summary>
        /// Enum.Parse with only a type and string is case-sensitive and throws ArgumentException
        /// for a name outside the enum.
        /// </summary>
        private T ParseEnum<T>(string s)
        {
            return (T)Enum.Parse(typeof(T), s);
        }

        enum AgeGroups
        {
            all,
            age_0_24,
            age_25_34,
            age_35_44,
            age_45_54,
            age_55_64,
            age_65_plus
        }
        /// <summary>
        /// Names are sent verbatim as date_range values, so their spelling must match what the API
        /// accepts.
        /// </summary>
        enum CustomDateRanges
        {
            all_time,
            today,
            this_week,
            this_month,
            this_year
        }
        /// <summary>
        /// ALL means no gender filter; M and F are sent as written.
        /// </summary>
        enum GenderTypes
        {
            ALL,
            M,
            F
        }
        enum WeightClasses
        {
            all,
            pounds_0_124,
            pounds_125_149,
            pounds_150_164,
            pounds_165_179,
            pounds_180_199,
            pounds_200_plus,
            kilograms_0_54,
            kilograms_55_64,
            kilograms_65_74,
            kilograms_75_84,
            kilograms_85_94,
            kilograms_95_plus
        }

        /// <summary>
        /// For a column whose selector in the table's list has type Timestamp, returns derived
        /// timestamp, date and time fields built by string slicing; other columns and unknown
        /// tables give null. left(col, 10) takes the YYYY-MM-DD part of a value shaped like
        /// YYYY-MM-DDThh:mm:ssZ, and mid(col, 12, 8) takes the eight characters after the T at
        /// position 11. SingleOrDefault throws if two Timestamp selectors share the column name.
        /// </summary>
        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {
            if (SELS.TableToSelector.ContainsKey(tableName))
            {
                var selector = SELS.TableToSelector[tableName].SingleOrDefault(x => x.Name == columnName && x.Type == eDataType.Timestamp);
                if (selector != null)
                {
                    return new[]
                    {
                    APIConnectorInterfaces.GetAdditionalFieldsHelper.Timestamp(
                        string.Format("left({0}, 10) & ' ' & mid({1}, 12, 8)", columnName, columnName), "YYYY-MM-DD hh:mm:ss", qualifier, columnName), // Assumes ISO-8601 format
                    APIConnectorInterfaces.GetAdditionalFieldsHelper.Date(string.Format("left({0}, 10)", columnName), "YYYY-MM-DD", qualifier, columnName), // Assumes ISO-8601 format
                    APIConnectorInterfaces.GetAdditionalFieldsHelper.Time(string.Format("mid({0}, 12, 8)", columnName), "hh:mm:ss", qualifier, columnName) // Assumes ISO-8601 format
                };
                }
            }

            return null;
        }

        /// <summary>
        /// Lists the OAuth URLs with duplicates removed, plus the API root unless it is already
        /// present; it needs _oauth2, so PopulateTableSet must have run.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            return new SimpleRequiredPermissionsList(_oauth2.GetOAuthUrls().Distinct().ToArray())
                .AddIfNotPresent(API_URL_ROOT);
        }

        //Full set at https://strava.github.io/api/
        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return UsefulLink.Single("Strava API Developer Terms", "https://www.strava.com/legal/api");
        }
        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return UsefulLink.Single("Changelog", "https://strava.github.io/api/v3/changelog/");
        }
        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("API Docs", "https://strava.github.io/api/");
        }
        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single("API Status", "http://status.strava.com/");
        }

        /// <summary>
        /// Also shown to users through the CanAuthenticate notes built in PopulateTableSet.
        /// </summary>
        public override string GetRevokeAccessURL()
        {
            return "https://www.strava.com/settings/apps";
        }
        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.PremiumConnectors;
        }

    }
}
