/*
 * Exposes Twitter REST API v1.1 data as tables for the host connector framework. PopulateTableSet
 * sets up OAuth1 access and creates the parameters and table definitions. onRequestTable copies
 * the current parameter values into an Inputs object and dispatches on the table name to a write
 * method. Each write method calls the API, wraps and converts the JSON reply to XML, and turns the
 * XML nodes into DataTable rows through selector lists that the static constructor builds once.
 * Paged tables follow cursors, next_results strings or falling max_id values until the data runs
 * out, a page limit is reached, the user cancels or a rate limit is hit. Some tables save
 * rate-limit and cursor state under a request stamp in a shared store, so that a linked
 * Post_*_Info table can report it in a later request.
 */
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;
using System.Threading;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth1;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using Connector_Services = APIConnectorInterfaces.Interfaces.Connector_Services;
using Connector_Interfaces = APIConnectorInterfaces.Interfaces.Connector_Interfaces;

/// <summary>
/// The instance state (parameters, the HTTP helper and the post-response store) is created in
/// PopulateTableSet. Every request method relies on _httpAPI and on those parameter objects, so
/// PopulateTableSet must run before onRequestTable or any write method.
/// </summary>
public class TwitterConnector : APIConnectorBase
{

    /// <summary>
    /// Holds the parameter values for one request. onRequestTable fills it inside the validation
    /// callback, so the write methods read plain fields rather than the shared parameter objects. A
    /// new instance is made for each request, and some methods change it, for example customRequest
    /// rewrites urlPartAfterRootUrl.
    /// </summary>
    internal class Inputs
    {
        /// <summary>
        /// Kept as a string. processTimeLine later parses it as an unsigned 64-bit number, and the
        /// parameter's validation rules limit it to at most 50 numeric characters.
        /// </summary>
        public string since_id;
        public string max_id;
        /// <summary>
        /// Request stamp. When it is not empty, FollowerIds, FriendIds, UserLookup and
        /// UserLookupById save a post-info row under it, and the linked Post_*_Info tables read
        /// that row back.
        /// </summary>
        public string stamp;
        /// <summary>
        /// An empty token or secret counts as not authenticated. onRequestTable checks both before
        /// dispatching.
        /// </summary>
        public string token = "";
        public string tokenSecret = "";
        /// <summary>
        /// Sent unchanged as the q parameter by the tweet search and the user search. Its parameter
        /// allows up to 500 characters.
        /// </summary>
        public string searchTerm = "";
        public string userName = "";
        /// <summary>
        /// A comma-separated list of tweet IDs, sent as one string. writeTweetLookupTable counts
        /// the distinct IDs in it before calling the API.
        /// </summary>
        public string tweetId = "";
        /// <summary>
        /// Comma-separated screen names for UserLookup, split and trimmed in writeUserLookupTable.
        /// </summary>
        public string userNames = "";
        public string userIds = "";
        public string userId = "";
        public string message;
        /// <summary>
        /// The part of the path after ROOT_URL for CustomRequest. customRequest also accepts a full
        /// URL here and strips the root from it.
        /// </summary>
        public string urlPartAfterRootUrl = "";
        public string woeid;
        /// <summary>
        /// Cache policy for user lookups, see writeUserLookupTable. -1 keeps cached entries with no
        /// age check, 0 turns the cache off completely, and a positive value first deletes entries
        /// older than that many hours.
        /// </summary>
        public int maxCacheAgeInHours = -1;
        /// <summary>
        /// The inclusive upper bound of the search page loop. With the -1 default the loop would
        /// run zero times, but onRequestTable always overwrites it from the parameter, whose
        /// default is 15.
        /// </summary>
        public int maxNumSearchPages = -1;
        /// <summary>
        /// Caps the number of API calls in writeUserTimelineTable. 16 pages of 200 tweets gives the
        /// 3200 tweets stated in the UserTimeline notes.
        /// </summary>
        public int maxNumUserTimelinePages = 16;
        public string geocode = "";
        public string lang = "";
        /// <summary>
        /// Starting cursor for FollowerIds and FriendIds. When it is empty, the first request
        /// carries no cursor.
        /// </summary>
        public string cursor = string.Empty;
        /// <summary>
        /// Null when the parameter is missing. The TrendsNearLocation branch checks HasValue on
        /// both coordinates before writeTrendsNearLocation reads Value.
        /// </summary>
        public double? lon;
        public double? lat;
        /// <summary>
        /// When true, rate-limit errors in most tables end the data early instead of failing the
        /// request. Followers, Following and the ids tables stop on a rate limit whatever this flag
        /// says.
        /// </summary>
        public bool ignoreRateLimitErrors;
    }

    /// <summary>
    /// Column selectors for the Favorites table, filled by initFavsTimelineLookup during static
    /// construction.
    /// </summary>
    private static readonly List<Selector> SELS_Favs = new List<Selector>();

    /// <summary>
    /// Runs once, before the type is first used, and fills every static selector list.
    /// PopulateTableSet passes several of these lists to SetColumns, so they must already be
    /// complete. Each init method only appends, so calling one a second time would duplicate its
    /// columns.
    /// </summary>
    static TwitterConnector()
    {
        initTwitterSearch();
        initTweetLookup();
        initUserLookup();
        initHomeTimelineLookup();
        initFavsTimelineLookup();
        initDMs();
        initMentionsLookup();
        initUserSearch();
        initUserTimelineLookup();
        initFollowers();
        initFollowersIds();
        initRetweetsOfMeLookup();

    }

    /// <summary>
    /// Builds the columns for a favourited tweet. It adds the top-level tweet columns, then the
    /// author under 'user', then place, geo and coordinates. It then repeats the same groups for
    /// the embedded original tweet under 'retweeted_status'.
    /// </summary>
    private static void initFavsTimelineLookup()
    {
        SELS_Favs.AddRange(getTweetObjectSelectors(""));
        SELS_Favs.AddRange(getUserSelectors("user"));
        SELS_Favs.AddRange(getPlaceSelectors(""));
        SELS_Favs.AddRange(getGeoSelectorsSelectors(""));
        SELS_Favs.AddRange(getCoordSelectorsSelectors(""));

        SELS_Favs.AddRange(getTweetObjectSelectors("retweeted_status"));
        // With the path 'retweeted_status/user', the user XPaths read under
        // 'retweeted_status/user/' and the column names start with 'retweeted_status_user_', for
        // example 'retweeted_status_user_screen_name'.
        SELS_Favs.AddRange(getUserSelectors("retweeted_status/user"));
        SELS_Favs.AddRange(getPlaceSelectors("retweeted_status"));
        SELS_Favs.AddRange(getGeoSelectorsSelectors("retweeted_status"));
        SELS_Favs.AddRange(getCoordSelectorsSelectors("retweeted_status"));

    }

    /// <summary>
    /// Filled by initFollowersIds with a single selector that maps the 'ids' element to a column
    /// named 'id'.
    /// </summary>
    private static readonly List<Selector> SELS_FollowersFollowingIds = new List<Selector>();

    /// <summary>
    /// These names are used by the table definitions, by the onRequestTable switch and, for the
    /// Post_* tables, as keys in _postResponseTables. The same string must be used in all three
    /// places or stored rows cannot be found.
    /// </summary>
    private const string TABLE_Post_FollowerIds_Info = "Post_FollowerIds_Info";
    private const string TABLE_Post_FriendIds_Info = "Post_FriendIds_Info";
    private const string TABLE_FollowerIds = "FollowerIds";
    private const string TABLE_FriendIds = "FriendIds";

    private static void initFollowersIds()
    {
        SELS_FollowersFollowingIds.Add(new SelectorXPath { Name = "id", XPath = "ids" });
    }

    /// <summary>
    /// Writes the numeric IDs of a user's followers (isFollowers true) or of the accounts the user
    /// follows. It pages with the API cursor at up to 5000 IDs per call and collects every page
    /// into one DataTable, which it writes once at the end. A rate limit ends paging quietly and
    /// keeps the IDs gathered so far. When a stamp is set, the cursor to resume from and the reset
    /// timing are saved for the linked Post_*_Info table.
    /// </summary>
    private void writeFriendsFollowerFriendIds(
         RequestPackage r,
         Inputs inputs,
        bool isFollowers)
    {
        string url = isFollowers ? "https://api.twitter.com/1.1/followers/ids.json" : "https://api.twitter.com/1.1/friends/ids.json";
        var getParams = new Dictionary<string, string>();
        // A screen name wins when both identifiers are given. For this table
        // TweakQueryStringParameters also removes userId from the query in that case.
        if (!string.IsNullOrEmpty(inputs.userName))
        {
            getParams.Add("screen_name", inputs.userName);
        }
        else if (!string.IsNullOrWhiteSpace(inputs.userId))
        {
            getParams.Add("user_id", inputs.userId);
        }
        else
            throw new APIConnectorException("No screen_name or user_id parameter passed.", this);

        // The page size sent as 'count'. The cursor parameter's notes describe pages of no more
        // than 5000 IDs.
        const int maxNumPerCall = 5000;
        getParams["count"] = maxNumPerCall.ToString();

        // A cursor supplied by the caller resumes from where an earlier stamped run stopped, using
        // the next_cursor value reported by Post_FollowerIds_Info or Post_FriendIds_Info.
        if (!string.IsNullOrWhiteSpace(inputs.cursor))
        {
            getParams["cursor"] = inputs.cursor;
        }

        int noPagesRetrieved = 0;

        var dtIds = new DataTable();
        dtIds.Columns.Add("id");
        // Stays empty unless a rate limit stops the loop. In that case it holds the cursor of the
        // request that failed, so running again with it fetches that same page. After normal
        // completion or cancellation it stays empty.
        var nextCursor = "";
        RateLimitError rateLimitException = null;

        while (true)
        {
            noPagesRetrieved++;

            string json = "";
            try
            {
                json = _httpAPI.EXT_GET(url, getParams, inputs, Connector_Services.TrackingInfo.Table(r.TableName));
            }
            catch (Exception ex)
            {
                // Only rate-limit errors are absorbed here, whether or not ignoreRateLimitErrors
                // is set. Any other failure propagates and nothing is written, even if earlier
                // pages succeeded.
                if (!RateLimitError.IsRateLimitEx(ex))
                    throw;
                else
                {
                    rateLimitException = RateLimitError.FromException(ex);
                    string currentCursor;
                    // If the very first request is rate limited and no cursor was supplied, there
                    // is no 'cursor' key yet. nextCursor then stays empty, which means start from
                    // the beginning.
                    if (getParams.TryGetValue("cursor", out currentCursor))
                        nextCursor = currentCursor;
                    this.Logger.Warn(this, r.TableName + " rate limited");
                    break;
                }
            }

            // The reply is wrapped as {DATA:...} before conversion, so the top-level JSON object
            // is found at DATA/DATA. Every 'ids' node matched there adds one row holding its text.
            var doc = DataHelper.ConvertJsonToXml("{DATA:" + json + "}");
            foreach (XmlNode node in doc.SelectNodes("DATA/DATA/ids"))
            {
                dtIds.Rows.Add(node.InnerText);
            }

            // Both counts are passed as 0 because the number of pages is not known in advance.
            // Only the message carries the page number.
            r.Progress.Set(0, 0, string.Format("Downloading page {0} of data", noPagesRetrieved));
            // Cancellation is checked after this page's IDs were added, so they are still written
            // with the earlier pages.
            if (r.Progress.Cancelled)
                break;

            var nextCursorNode = doc.SelectSingleNode("DATA/DATA/next_cursor");
            // The API marks the last page with next_cursor 0, and a missing node is handled the
            // same way. Either one ends the loop normally, leaving nextCursor empty.
            if ((nextCursorNode == null) || (nextCursorNode.InnerText == "0"))
                break;

            getParams["cursor"] = nextCursorNode.InnerText;
        }

        // Post info is saved only for stamped requests. Without a stamp, the rate-limit and
        // resume-cursor state of this call is discarded.
        if (!string.IsNullOrEmpty(inputs.stamp))
        {
            var dtPostInfo = new DataTable();
            dtPostInfo.Columns.Add("next_cursor");
            dtPostInfo.Columns.Add("was_rate_limited");
            dtPostInfo.Columns.Add("utc_reset");
            dtPostInfo.Columns.Add("seconds_to_reset");

            // On success only next_cursor and was_rate_limited are filled, so utc_reset and
            // seconds_to_reset stay empty in the row.
            if (rateLimitException == null)
                dtPostInfo.Rows.Add(nextCursor, "false");
            else
                dtPostInfo.Rows.Add(
                    nextCursor,
                    "true",
                    rateLimitException.UTCReset.EXT_ToStringInvariant(
                    CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING),
                    rateLimitException.ResetInSeconds);
            string tableId = isFollowers ? TABLE_Post_FollowerIds_Info : TABLE_Post_FriendIds_Info;
            // The row is stored under the pair (table id, stamp). A later Post_*_Info request with
            // the same stamp writes it through WriteTable. The callback rewrites seconds_to_reset
            // from the captured rate-limit error each time the store invokes it.
            _postResponseTables.Set(
                tableId,
                inputs.stamp,
                dtPostInfo,
                () =>
                {
                    if (rateLimitException != null)
                        dtPostInfo.Rows[0]["seconds_to_reset"] = rateLimitException.ResetInSeconds;
                });
        }
        // Written after a rate limit or cancellation as well, so the table holds every page
        // fetched before the loop stopped.
        r.Write(dtIds);
    }

    /// <summary>
    /// Makes one GET with lat and long formatted by Parsing.FormatToPointDecimal and writes every
    /// node under DATA/DATA as rows. The caller must ensure both coordinates have values, which
    /// onRequestTable checks. API errors, including rate limits, propagate.
    /// </summary>
    private void writeTrendsNearLocation(RequestPackage r, Inputs i)
    {
        var url = "https://api.twitter.com/1.1/trends/closest.json";
        var getParams = new Dictionary<string, string>();
        getParams.Add("lat", Parsing.FormatToPointDecimal(i.lat.Value));
        getParams.Add("long", Parsing.FormatToPointDecimal(i.lon.Value));

        var json = _httpAPI.EXT_GET(url, getParams, i, Connector_Services.TrackingInfo.Table(r.TableName));

        var doc = DataHelper.ConvertJsonToXml("{DATA:" + json + "}");

        using (var dt = DataHelper.ConvertToDataTable(doc.SelectNodes("DATA/DATA")))
            r.WriteSingle(dt);

    }

    /// <summary>
    /// Fetches the trends for one WOEID and writes one row per 'trends' node, after removing the
    /// 'query' column. The WOEID is sent as given, and errors propagate.
    /// </summary>
    private void writeTrendsForPlace(RequestPackage r, Inputs i)
    {
        var url = "https://api.twitter.com/1.1/trends/place.json";
        var getParams = new Dictionary<string, string>();
        getParams.Add("id", i.woeid);

        var json = _httpAPI.EXT_GET(url, getParams, i, Connector_Services.TrackingInfo.Table(r.TableName));

        var doc = DataHelper.ConvertJsonToXml("{DATA:" + json + "}");

        using (DataTable dt = DataHelper.ConvertToDataTable(doc.SelectNodes("DATA/DATA/trends")))
        {
            DataHelper.RemoveColumns(dt, new[] { "query" });
            r.WriteSingle(dt);
        }
    }

    /// <summary>
    /// Takes no query parameters, so null is passed instead of a dictionary. Every location under
    /// DATA/DATA becomes a row in a single write.
    /// </summary>
    private void writeLocationsWithTrends(RequestPackage r, Inputs i)
    {
        var url = "https://api.twitter.com/1.1/trends/available.json";
        var json = _httpAPI.EXT_GET(url, null, i, Connector_Services.TrackingInfo.Table(r.TableName));

        var doc = DataHelper.ConvertJsonToXml("{DATA:" + json + "}");

        using (var dt = DataHelper.ConvertToDataTable(doc.SelectNodes("DATA/DATA")))
            r.WriteSingle(dt);
    }


    /// <summary>
    /// Column selectors for TweetLookup. PopulateTableSet does not pass this list to SetColumns,
    /// but it is used here to build the output and the empty table.
    /// </summary>
    private static readonly List<Selector> SELS_TweetLookup = new List<Selector>();

    /// <summary>
    /// Like the timeline lists, but it also adds the search metadata columns for both the tweet and
    /// its retweeted_status. The retweet's metadata columns are both tagged Advanced, while the
    /// top-level iso_language_code column is not.
    /// </summary>
    private static void initTweetLookup()
    {
        SELS_TweetLookup.AddRange(getTweetObjectSelectors(""));
        SELS_TweetLookup.AddRange(new Selector[]{
					 new SelectorXPath { XPath = "metadata/result_type",Name="metadata_result_type", Tag="Advanced"},
					  new SelectorXPath { XPath = "metadata/iso_language_code",Name="metadata_iso_language_code"}
				 }
        );

        SELS_TweetLookup.AddRange(getUserSelectors("user"));
        SELS_TweetLookup.AddRange(getPlaceSelectors(""));
        SELS_TweetLookup.AddRange(getGeoSelectorsSelectors(""));
        SELS_TweetLookup.AddRange(getCoordSelectorsSelectors(""));

        SELS_TweetLookup.AddRange(getTweetObjectSelectors("retweeted_status"));
        SELS_TweetLookup.AddRange(new Selector[]{
					new SelectorXPath {  XPath="retweeted_status/metadata/result_type",Name="retweeted_status_metadata_result_type",Tag="Advanced"},
					 new SelectorXPath { XPath="retweeted_status/metadata/iso_language_code",Name="retweeted_status_metadata_iso_language_code",Tag="Advanced"}
				 }
        );
        SELS_TweetLookup.AddRange(getUserSelectors("retweeted_status/user"));
        SELS_TweetLookup.AddRange(getPlaceSelectors("retweeted_status"));
        SELS_TweetLookup.AddRange(getGeoSelectorsSelectors("retweeted_status"));
        SELS_TweetLookup.AddRange(getCoordSelectorsSelectors("retweeted_status"));
    }


    /// <summary>
    /// Looks up at most 100 tweets in a single request. The limit counts distinct IDs after spaces
    /// are removed, so '1, 2,2' becomes '1,2,2' and counts as 2. The original string, with its
    /// spaces and duplicates, is still what is sent as 'id'. If ignoreRateLimitErrors is set, a
    /// rate limit writes an empty table with the lookup columns. Any other error rethrows.
    /// </summary>
    private void writeTweetLookupTable(RequestPackage r, Inputs i)
    {
        if (i.tweetId.Replace(" ", "").Split(new[] { ',' }).Distinct().Count() > 100)
            throw new APIConnectorException("You can specify a maximum of 100 Tweet IDs for this table.", this);
        string url = "https://api.twitter.com/1.1/statuses/lookup.json";
        var getParams = new Dictionary<string, string>() { { "id", i.tweetId } };

        try
        {
            var json = _httpAPI.EXT_GET(url, getParams, i, Connector_Services.TrackingInfo.Table(r.TableName));

            var doc = DataHelper.ConvertJsonToXml("{DATA:" + json + "}");
            // Each child element under the DATA wrapper is one tweet and becomes one row.
            using (var dt = DataHelper.ConvertToDataTable(doc["DATA"].ChildNodes, SELS_TweetLookup))
                r.WriteSingle(dt);
        }
        catch (Exception ex)
        {
            if (RateLimitError.IsRateLimitEx(ex))
            {
                if (i.ignoreRateLimitErrors)
                {
                    this.Logger.Warn(this, ex,
                        string.Format("{0} rate limited but {1} set to true so this will be silently ignored.", r.TableName, pIgnoreRateLimitErrors.Key));

                    // Writing an empty table with the lookup columns gives the host a valid, typed
                    // result instead of no table at all.
                    WriteZeroRows(r, SELS_TweetLookup);
                }
                else
                    throw;
            }
            else
                throw;
        }
    }

    /// <summary>
    /// Column selectors for the Followers and Following tables, filled by initFollowers.
    /// </summary>
    private static readonly List<Selector> SELS_FollowersFollowing = new List<Selector>();

    /// <summary>
    /// Each row is a user object. The empty prefix makes getUserSelectors name its columns
    /// 'user_...'. The user's latest tweet follows under 'status', with columns such as
    /// 'status_text' and 'status_place_name'.
    /// </summary>
    private static void initFollowers()
    {
        var cols = SELS_FollowersFollowing;

        cols.AddRange(getUserSelectors(""));
        cols.AddRange(getTweetObjectSelectors("status"));
        cols.AddRange(getPlaceSelectors("status"));
        cols.AddRange(getGeoSelectorsSelectors("status"));
        cols.AddRange(getCoordSelectorsSelectors("status"));
    }

    /// <summary>
    /// Pages through full user objects for followers (followers=true) or for the accounts followed,
    /// 200 per call, and writes each page as it arrives. Any rate limit ends paging quietly
    /// whatever ignoreRateLimitErrors says, and earlier pages are kept. No cursor or stamp state is
    /// saved. Tracking uses the fixed labels 'Followers' or 'Following' together with the page
    /// number.
    /// </summary>
    private void writeFollowersOrFollowing(RequestPackage r, Inputs inputs, bool followers)
    {
        var reqParams = new Dictionary<string, string>();
        string url = followers ?
            "https://api.twitter.com/1.1/followers/list.json" :
            "https://api.twitter.com/1.1/friends/list.json";

        if (!string.IsNullOrEmpty(inputs.userName))
            reqParams.Add("screen_name", inputs.userName);
        else if (!string.IsNullOrEmpty(inputs.userId))
            reqParams.Add("user_id", inputs.userId);
        else
            throw new APIConnectorException("No screen_name or user_id parameter passed.", this);

        // 200 users per request, the page size given in the table notes. There is no page cap, so
        // paging continues until the cursor ends, a rate limit stops it or the user cancels.
        reqParams.Add("count", "200");
        int noPagesRetrieved = 0;

        while (true)
        {
            noPagesRetrieved++;
            string json = "";
            try
            {
                json = _httpAPI.EXT_GET(url, reqParams, inputs, Connector_Services.TrackingInfo.TableAndPage(followers ? "Followers" : "Following", noPagesRetrieved));
            }
            catch (Exception ex)
            {
                // FromException returns null for errors that are not rate limits. Those errors are
                // rethrown.
                var rateException = RateLimitError.FromException(ex);
                if (rateException == null)
                    throw;
                else
                {
                    this.Logger.Warn(this, (followers ? "Followers" : "Following") + " rate limited");
                    break;
                }
            }

            var doc = DataHelper.ConvertJsonToXml("{DATA:" + json + "}");
            
            var nodes = doc.SelectNodes("DATA/DATA/users");

            // Checked before this page is converted, so a page fetched just before cancelling is
            // dropped. writeFriendsFollowerFriendIds keeps such a page instead.
            r.Progress.Set(0, 0, string.Format("Downloading page {0} of data", noPagesRetrieved));
            if (r.Progress.Cancelled)
                break;

            using (var dt = DataHelper.ConvertToDataTable(nodes, cols: SELS_FollowersFollowing))
                r.Write(dt);

            var nextNode = doc.SelectSingleNode("DATA/DATA/next_cursor");
            if ((nextNode == null) || (nextNode.InnerText == "0"))
                break;

            // The first request has no cursor key. Every later request carries the next_cursor
            // value from the previous reply.
            reqParams["cursor"] = nextNode.InnerText;
        }
    }

    /// <summary>
    /// Column selectors for UserSearch: user columns first, then the user's latest tweet under
    /// 'status'.
    /// </summary>
    private static readonly List<Selector> SELS_UserSearch = new List<Selector>();

    private static void initUserSearch()
    {
        SELS_UserSearch.AddRange(getUserSelectors(""));
        SELS_UserSearch.AddRange(getTweetObjectSelectors("status"));
    }

    /// <summary>
    /// Requests up to 50 pages of 20 users each, so at most 1000 rows. Only users whose screen_name
    /// has not already appeared in this request are written. Paging stops on cancellation, on a
    /// page that brings no new screen names, or on a rate limit that is being ignored. An empty
    /// first page writes an empty table instead.
    /// </summary>
    private void writeUserSearchTable(RequestPackage r, Inputs i)
    {
        var knownUsers = new List<string>();
        var getParams = new Dictionary<string, string>();

        getParams.Add("q", i.searchTerm);
        getParams.Add("count", "20");
        getParams.Add("include_entities", "true");
        for (int page = 1; page <= 50; page++)
        {
            // The progress total stays at 50 pages even when paging ends earlier.
            r.Progress.Set(50, page, String.Format("Requesting page {0} of {1}", page, 50));
            if (r.Progress.Cancelled)
                break;

            string json = null;
            // Page-based paging: the same parameters are sent again with only 'page' changing,
            // from 1 to 50.
            getParams["page"] = page.ToString();
            try
            {
                json = _httpAPI.EXT_GET("https://api.twitter.com/1.1/users/search.json", getParams, i, Connector_Services.TrackingInfo.TableAndPage(r.TableName, page));
            }
            catch (Exception ex)
            {
                // When ignoreRateLimitErrors is set, an empty table is written and paging stops.
                // Pages written before that remain, so the result may be several writes followed
                // by the empty one. Without the flag, a rate limit fails the request.
                if (RateLimitError.IsRateLimitEx(ex) && i.ignoreRateLimitErrors)
                {
                    this.Logger.Warn(this,
                        string.Format("Rate limited but {0} set to true so this will be silently ignored.", pIgnoreRateLimitErrors.Key));

                    WriteZeroRows(r, SELS_UserSearch);
                    break;
                }
                else
                    throw;
            }
            // Doubled braces in the format string produce literal braces, so the result is '{DATA:
            // <json>}' and the users are found at DATA/DATA.
            var doc = DataHelper.ConvertJsonToXml(String.Format("{{DATA: {0}}}", json));
            var users = doc.SelectNodes("DATA/DATA");
            // A first page with no users writes one empty table with the columns and returns at
            // once.
            if (page == 1 && users.Count == 0)
            {
                WriteZeroRows(r, SELS_UserSearch);
                return;
            }

            var nodes = new List<XmlNode>();
            bool noUsersFoundInBlock = true;

            foreach (XmlNode user in users)
            {
                // Deduplication uses the screen_name, checked against a List with a linear scan.
                // That list holds at most 1000 names over 50 pages of 20.
                var screenName = user["screen_name"].InnerText;
                if (!knownUsers.Contains(screenName))
                {
                    knownUsers.Add(screenName);
                    nodes.Add(user);
                    noUsersFoundInBlock = false;
                }
            }
            // A page made up only of users already seen ends the loop before anything is written.
            // A later empty page ends it in the same way.
            if (noUsersFoundInBlock)
                break;

            using (var dt = DataHelper.ConvertToDataTable(nodes, cols: SELS_UserSearch))
                r.Write(dt);
        }
    }

    /// <summary>
    /// Direct-message rows: the message columns, then the sender and recipient user columns,
    /// prefixed 'sender_' and 'recipient_'.
    /// </summary>
    private static readonly List<Selector> SELS_DMs = new List<Selector>();

    private static void initDMs()
    {
        SELS_DMs.AddRange(getDMTweetSelectors(""));

        SELS_DMs.AddRange(getUserSelectors("sender"));
        SELS_DMs.AddRange(getUserSelectors("recipient"));
    }

    /// <summary>
    /// Column selectors for HomeTimeline, built with the same groups and order as the Favorites and
    /// UserTimeline lists.
    /// </summary>
    private static readonly List<Selector> SELS_HomeTimeline = new List<Selector>();

    private static void initHomeTimelineLookup()
    {
        SELS_HomeTimeline.AddRange(getTweetObjectSelectors(""));
        SELS_HomeTimeline.AddRange(getUserSelectors("user"));
        SELS_HomeTimeline.AddRange(getPlaceSelectors(""));
        SELS_HomeTimeline.AddRange(getGeoSelectorsSelectors(""));
        SELS_HomeTimeline.AddRange(getCoordSelectorsSelectors(""));

        SELS_HomeTimeline.AddRange(getTweetObjectSelectors("retweeted_status"));
        SELS_HomeTimeline.AddRange(getUserSelectors("retweeted_status/user"));
        SELS_HomeTimeline.AddRange(getPlaceSelectors("retweeted_status"));
        SELS_HomeTimeline.AddRange(getGeoSelectorsSelectors("retweeted_status"));
        SELS_HomeTimeline.AddRange(getCoordSelectorsSelectors("retweeted_status"));
    }

    /// <summary>
    /// The layout of created_at values. The selectors use it as the datetime format, and
    /// GetAdditionalFields relies on the same fixed character positions.
    /// </summary>
    private const string DATE_FORMAT_FOR_ODATA_PARSE = "ddd MMM dd HH:mm:ss +0000 yyyy";

    #region Common columns
    /// <summary>
    /// Returns a selector function that counts the nodes matching xPath relative to the row node.
    /// The namespace manager argument is ignored. No match gives 0, so count columns always hold a
    /// number.
    /// </summary>
    private static Func<XmlNode, XmlNamespaceManager, object> buildSubElementCountSelector(string xPath)
    {
        return (n, _) =>
        {
            var subNodes = n.SelectNodes(xPath);
            return subNodes.Count;
        };
    }

    /// <summary>
    /// Returns the text of the innerElementName child of the first node matching xPath, or null
    /// when nothing matches. For example, hashtags 'a' then 'b' give 'a'.
    /// </summary>
    private static Func<XmlNode, XmlNamespaceManager, object> buildFirstValueSelector(string xPath, string innerElementName)
    {
        return (n, _) =>
        {
            var subNodes = n.SelectNodes(xPath);
            if (subNodes.Count > 0)
                return subNodes[0][innerElementName].InnerText;
            else
                return null;
        };
    }

    /// <summary>
    /// Joins the innerElementName text of every matching node in document order with commas, so
    /// hashtags 'a' and 'b' give 'a,b'. Returns null, not an empty string, when nothing matches.
    /// Commas inside values are not escaped.
    /// </summary>
    private static Func<XmlNode, XmlNamespaceManager, object> buildCommaSeparatedCombinerSelector(string xPath, string innerElementName)
    {
        return (n, _) =>
        {
            var subNodes = n.SelectNodes(xPath);
            if (subNodes.Count == 0)
                return null;

            var vals = new string[subNodes.Count];
            int i = 0;
            foreach (XmlNode sn in subNodes)
            {
                vals[i++] = sn[innerElementName].InnerText;
            }
            return string.Join(",", vals);

        };
    }

    /// <summary>
    /// The column set for direct-message objects. It is a reduced tweet set with no first_* columns
    /// and no retweet or favourite fields. A non-empty prefix 'a/b' reads under 'a/b/' and names
    /// columns 'a_b_...'. SELS_DMs only calls it with ''.
    /// </summary>
    private static Selector[] getDMTweetSelectors(string xPathRootAndColPrefix = "")
    {
        string xPathRoot = "";
        string colPrefix = "";
        if (!string.IsNullOrEmpty(xPathRootAndColPrefix))
        {
            xPathRoot = xPathRootAndColPrefix + "/";
            colPrefix = xPathRootAndColPrefix.Replace("/", "_") + "_";
        }
        return new Selector[]{
					 new SelectorXPath { XPath = xPathRoot+"id",Name=colPrefix+"id"},
					 new SelectorXPath { XPath = xPathRoot+"created_at",Name=colPrefix+"created_at",Type = eDataType.Datetime ,  FormatString =DATE_FORMAT_FOR_ODATA_PARSE},
					 new SelectorXPath { XPath = xPathRoot+"text",Name=colPrefix+"text"},
					 new SelectorXPath { XPath = xPathRoot+"lang",Name=colPrefix+"lang"},
					 new SelectorFunction {
                         Name =colPrefix+"hashtag_count",
                         GetValue=buildSubElementCountSelector(xPathRoot+"entities/hashtags"),
                         Type=eDataType.Int
                     },
					 new SelectorFunction { 
                         Name=colPrefix+"hash_tags",
                         GetValue=buildCommaSeparatedCombinerSelector(xPathRoot+"entities/hashtags","text")
                     },
					 new SelectorFunction { 
                         Name=colPrefix+"url_count",
                         GetValue=buildSubElementCountSelector(xPathRoot+"entities/urls"),
                         Type=eDataType.Int
                     },
					 new SelectorFunction {
                         Name=colPrefix+"expanded_urls",
                         GetValue=buildCommaSeparatedCombinerSelector(xPathRoot+"entities/urls","expanded_url") 
                     },
					 new SelectorFunction {
                         Name=colPrefix+ "user_mentions_count",
                         GetValue=buildSubElementCountSelector(xPathRoot+"entities/user_mentions"),
                         Type=eDataType.Int
                     },
					 new SelectorFunction { 
                         Name=colPrefix+"user_mentions",
                         GetValue=buildCommaSeparatedCombinerSelector(xPathRoot+"entities/user_mentions","screen_name")
                     },
					 new SelectorFunction { 
                         Name=colPrefix+"media_count",
                         GetValue=buildSubElementCountSelector(xPathRoot+"entities/media"),
                         Type=eDataType.Int
                     },
					 new SelectorFunction { 
                         Name=colPrefix+"media_expanded_urls",
                         GetValue=buildCommaSeparatedCombinerSelector(xPathRoot+"entities/media","expanded_url")
                     },
					 new SelectorFunction { Name=colPrefix+ "media_photo_count",GetValue=((n,_)=>{
                         // Counts the media items whose 'type' child is 'photo'. Items with no
                         // 'type' child are not counted.
                         var mediaItems = n.SelectNodes("entities/media");
                         int ctr=0;
                         foreach (XmlNode mediaItem in mediaItems)
                         {
                             if (mediaItem["type"]!=null && mediaItem["type"].InnerText=="photo")
                                ctr++;
                         }
                         return ctr;
                     }),
                     Type=eDataType.Int},
					 new SelectorFunction { 
                         Name=colPrefix+"media_photo_urls",GetValue=((n,_)=>{
                         var mediaItems = n.SelectNodes("entities/media");
                         var items = new string[mediaItems.Count];
                         int ctr=0;
                         foreach (XmlNode mediaItem in mediaItems)
                         {
                             if (mediaItem["type"]!=null && mediaItem["type"].InnerText=="photo")
                                items[ctr++] = mediaItem["media_url"].InnerText;
                         }
                         return string.Join(",",items);
                     })
                     },
					 new SelectorFunction {
                         Name=colPrefix+ "symbols_count",
                         GetValue=buildSubElementCountSelector(xPathRoot+"entities/symbols"),
                         Type=eDataType.Int
                     },
					 new SelectorFunction { 
                         Name=colPrefix+"symbols",
                         GetValue=buildCommaSeparatedCombinerSelector(xPathRoot+"entities/symbols","text")
                     }
				 };
    }

    /// <summary>
    /// Builds the tweet column set under an optional path prefix. With 'retweeted_status', every
    /// XPath starts with 'retweeted_status/' and every name with 'retweeted_status_', as in
    /// 'retweeted_status_text'. Each entity group (hashtags, urls, user mentions, media, symbols)
    /// gets a count, a comma-joined list and, for most, its first value. The lambdas capture
    /// xPathRoot, so the selectors from each call keep their own prefix.
    /// </summary>
    private static Selector[] getTweetObjectSelectors(string xPathRootAndColPrefix = "")
    {
        string xPathRoot = "";
        string colPrefix = "";
        if (!string.IsNullOrEmpty(xPathRootAndColPrefix))
        {
            xPathRoot = xPathRootAndColPrefix + "/";
            colPrefix = xPathRootAndColPrefix.Replace("/", "_") + "_";
        }
        return new Selector[]{
					 new SelectorXPath { XPath = xPathRoot+"id",Name=colPrefix+"id"},
					 new SelectorXPath { XPath = xPathRoot+"created_at",Name=colPrefix+"created_at",Type = eDataType.Datetime ,  FormatString =DATE_FORMAT_FOR_ODATA_PARSE},
					 
					 new SelectorXPath { XPath = xPathRoot+"text",Name=colPrefix+"text"},
					 new SelectorXPath(SelectorXPath.ePostProcessing.MakeURLSafeXMLEncode) { XPath = xPathRoot+"text",Name=colPrefix+"text_urlEncoded"},
					 new SelectorXPath { XPath = xPathRoot+"lang",Name=colPrefix+"lang"},
					 new SelectorXPath { XPath = xPathRoot+"source",Name=colPrefix+"source"},
					 
					 new SelectorXPath { XPath = xPathRoot+"truncated",Name=colPrefix+"truncated",Type = eDataType.Bool ,Tag="Advanced"},
					 
					 new SelectorXPath { XPath = xPathRoot+"in_reply_to_screen_name",Name=colPrefix+"in_reply_to_screen_name"},
					 new SelectorXPath { XPath = xPathRoot+"in_reply_to_status_id",Name=colPrefix+"in_reply_to_status_id"},
					 new SelectorXPath { XPath = xPathRoot+"in_reply_to_user_id",Name=colPrefix+"in_reply_to_user_id"},
					 
					 new SelectorXPath { XPath = xPathRoot+"retweet_count",Name=colPrefix+"retweet_count",Type=eDataType.Int},
					 new SelectorXPath { XPath = xPathRoot+"favorite_count",Name=colPrefix+"favorite_count",Type=eDataType.Int},
					 
					 new SelectorXPath { XPath = xPathRoot+"retweeted",Name=colPrefix+"retweeted" ,Type = eDataType.Bool},
					 new SelectorXPath { XPath = xPathRoot+"favorited",Name=colPrefix+"favorited" ,Type = eDataType.Bool},
					 new SelectorXPath { XPath = xPathRoot+"possibly_sensitive",Name=colPrefix+"possibly_sensitive" ,Type = eDataType.Bool},
					 
					 new SelectorFunction { 
                         Name=colPrefix+"hashtag_count",
                         GetValue=buildSubElementCountSelector(xPathRoot+"entities/hashtags"),
                         Type=eDataType.Int
                     },
					 new SelectorFunction { 
                         Name=colPrefix+"hash_tags",
                         GetValue=buildCommaSeparatedCombinerSelector(xPathRoot+"entities/hashtags","text")
                     },
					 new SelectorFunction { 
                         Name=colPrefix+"first_hash_tag",
                         GetValue=buildFirstValueSelector(xPathRoot+"entities/hashtags","text")
                     },
					 
					 new SelectorFunction { 
                         Name=colPrefix+ "url_count",
                         GetValue=buildSubElementCountSelector(xPathRoot+"entities/urls"),
                         Type=eDataType.Int
                     },
					 new SelectorFunction {
                         Name=colPrefix+"expanded_urls",
                         GetValue=buildCommaSeparatedCombinerSelector(xPathRoot+"entities/urls","expanded_url") 
                     },
					 new SelectorFunction {
                         Name =colPrefix+ "first_expanded_url",
                         Renderer=APIConnectorInterfaces.Tables_and_Data.Rendering.LinkColumnRenderer.Global,
						 GetValue= buildFirstValueSelector(xPathRoot+"entities/urls","expanded_url")
                     },
					 
					 new SelectorFunction {
                         Name=colPrefix+ "user_mentions_count",
                         GetValue=buildSubElementCountSelector(xPathRoot+"entities/user_mentions"),
                         Type=eDataType.Int
                     },
					 new SelectorFunction { 
                         Name=colPrefix+"user_mentions",
                         GetValue=buildCommaSeparatedCombinerSelector(xPathRoot+"entities/user_mentions","screen_name")
                     },
					 new SelectorFunction { 
                         Name=colPrefix+"first_user_mention",
                         GetValue=buildFirstValueSelector(xPathRoot+"entities/user_mentions","screen_name")
                     },
					 
					 new SelectorFunction { 
                         Name=colPrefix+"media_count",
                         GetValue=buildSubElementCountSelector(xPathRoot+"entities/media"),
                         Type=eDataType.Int
                     },
					 new SelectorFunction { 
                         Name=colPrefix+"media_expanded_urls",
                         GetValue=buildCommaSeparatedCombinerSelector(xPathRoot+"entities/media","expanded_url")
                     },
					 new SelectorFunction { 
                         Name =colPrefix+ "first_media_expanded_url",
                         Renderer=APIConnectorInterfaces.Tables_and_Data.Rendering.LinkColumnRenderer.Global,
						 GetValue= buildFirstValueSelector(xPathRoot+"entities/media","expanded_url")
                     },
					 
					 new SelectorFunction { Name=colPrefix+ "symbols_count",GetValue=buildSubElementCountSelector(xPathRoot+"entities/symbols"),Type=eDataType.Int},
					 new SelectorFunction { 
                         Name=colPrefix+"symbols",
                         GetValue=buildCommaSeparatedCombinerSelector(xPathRoot+"entities/symbols","text") 
                     },
					 new SelectorFunction { 
                         Name=colPrefix+ "first_symbol",
                         GetValue=buildFirstValueSelector(xPathRoot+"entities/symbols","text")
                     },
					 
					 new SelectorFunction { Name=colPrefix+ "media_photo_count",GetValue=((n,ns)=>{
                         // Counts only the photo media items. Items of other types, or with no
                         // 'type' child, are skipped.
                         var mediaItems = n.SelectNodes(xPathRoot+"entities/media");
                         int ctr=0;
                         foreach (XmlNode mediaItem in mediaItems)
                         {
                             if (mediaItem["type"]!=null && mediaItem["type"].InnerText=="photo")
                                ctr++;
                         }
                         return ctr;
                     }),
                     Type=eDataType.Int},
					 new SelectorFunction { 
                         Name=colPrefix+"media_photo_urls",GetValue=((n,ns)=>{
                         // Unlike media_photo_count, this lists every media item whatever its
                         // type, using media_url_https when present and media_url otherwise. With
                         // no media items, string.Join on an empty array gives an empty string
                         // rather than null.
                         var mediaItems = n.SelectNodes(xPathRoot+"entities/media");
                         var items = new string[mediaItems.Count];
                         int ctr=0;
                         foreach (XmlNode mediaItem in mediaItems)
                         {
                            if (mediaItem["media_url_https"]!=null)
                                items[ctr++] = mediaItem["media_url_https"].InnerText;
                            else
                                items[ctr++] = mediaItem["media_url"].InnerText;
                         }
                         return string.Join(",",items);
                     })
                     },
					 
					 new SelectorFunction { Name=colPrefix+ "first_media_photo_url",
                         Renderer=APIConnectorInterfaces.Tables_and_Data.Rendering.ImageColumnRenderer.Global,
						 GetValue=((n,_)=>{
                         // Returns the first media item's URL, with https preferred, whatever the
                         // item's type, or null when there are none. ImageColumnRenderer displays
                         // it as an image.
                         var mediaItems = n.SelectNodes(xPathRoot+"entities/media");
                         if (mediaItems.Count > 0)
                         {
                             var mediaItem=mediaItems[0];
                            if (mediaItem["media_url_https"]!=null)
                                return mediaItem["media_url_https"].InnerText;
                            else
                                return mediaItem["media_url"].InnerText;
                         }
                         return null;
                   })}
				 };
    }

    /// <summary>
    /// Unlike the other builders, an empty prefix here gives the column prefix 'user_' with XPaths
    /// at the row root. This is used when the row itself is a user (followers, lookup, user
    /// search). The prefix 'user' gives the same 'user_' names but reads under 'user/', so tweet
    /// tables and user tables share column names. The API field profile_image_url_https is exposed
    /// as the column 'profile_image_url'.
    /// </summary>
    private static Selector[] getUserSelectors(string xPathRootAndColPrefix)
    {
        string xPathRoot = "";
        string colPrefix = "";
        if (!string.IsNullOrEmpty(xPathRootAndColPrefix))
        {
            xPathRoot = xPathRootAndColPrefix + "/";
            colPrefix = xPathRootAndColPrefix.Replace("/", "_") + "_";
        }
        else
        {
            xPathRoot = "";
            colPrefix = "user_";
        }
        return new Selector[]{
                     new SelectorXPath { XPath = xPathRoot+"id",Name=colPrefix+"id"},
					 new SelectorXPath { XPath = xPathRoot+"name",Name=colPrefix+"name"},
					 new SelectorXPath { XPath = xPathRoot+"screen_name",Name=colPrefix+"screen_name"},
					 new SelectorXPath { XPath = xPathRoot+"location",Name=colPrefix+"location"},
					 new SelectorXPath { XPath = xPathRoot+"profile_image_url_https",Renderer=APIConnectorInterfaces.Tables_and_Data.Rendering.ImageColumnRenderer.Global ,Name=colPrefix+"profile_image_url"},
					 new SelectorXPath { XPath = xPathRoot+"description",Name=colPrefix+"description",Tag="Advanced"},
					 new SelectorXPath { XPath = xPathRoot+"url",Name=colPrefix+"url",Renderer=APIConnectorInterfaces.Tables_and_Data.Rendering.LinkColumnRenderer.Global ,Tag="Advanced"},
					 new SelectorXPath { XPath = xPathRoot+"geo_enabled",Name=colPrefix+"geo_enabled",Type=eDataType.Bool},
					 new SelectorXPath { XPath = xPathRoot+"protected",Name=colPrefix+"protected",Type=eDataType.Bool},
					 new SelectorXPath { XPath = xPathRoot+"followers_count",Name=colPrefix+"followers_count",Type=eDataType.Int},
					 new SelectorXPath { XPath = xPathRoot+"friends_count",Name=colPrefix+"friends_count",Type=eDataType.Int},
					 new SelectorXPath { XPath = xPathRoot+"listed_count",Name=colPrefix+"listed_count",Type=eDataType.Int},
					 new SelectorXPath { XPath = xPathRoot+"favourites_count",Name=colPrefix+"favourites_count",Type=eDataType.Int},
					 new SelectorXPath { XPath = xPathRoot+"statuses_count",Name=colPrefix+"statuses_count",Type=eDataType.Int},
					 new SelectorXPath { XPath = xPathRoot+"created_at",Name=colPrefix+"created_at",Type = eDataType.Datetime,  FormatString =DATE_FORMAT_FOR_ODATA_PARSE},
					 new SelectorXPath { XPath = xPathRoot+"utc_offset",Name=colPrefix+"utc_offset"},
					 new SelectorXPath { XPath = xPathRoot+"time_zone",Name=colPrefix+"time_zone"},
					 new SelectorXPath { XPath = xPathRoot+"verified",Name=colPrefix+"verified" ,Type=eDataType.Bool},
					 new SelectorXPath { XPath = xPathRoot+"lang",Name=colPrefix+"lang"},
					 new SelectorXPath { XPath = xPathRoot+"follow_request_sent",Name=colPrefix+"follow_request_sent"  ,Tag="Advanced", Type=eDataType.Bool},
					 new SelectorXPath { XPath = xPathRoot+"is_translator",Name=colPrefix+"is_translator" ,Tag="Advanced",Type=eDataType.Bool},
					 new SelectorXPath { XPath = xPathRoot+"following",Name=colPrefix+"following"  ,Tag="Advanced",Type=eDataType.Bool},
					 new SelectorXPath { XPath = xPathRoot+"notifications",Name=colPrefix+"notifications" ,Tag="Advanced"},
				 };

    }

    /// <summary>
    /// Every XPath starts with 'place/' after the prefix, and every name starts with 'place_' after
    /// the column prefix. For example, the prefix 'status/retweeted_status' gives
    /// 'status_retweeted_status_place_name'. All place columns are tagged Advanced.
    /// </summary>
    private static Selector[] getPlaceSelectors(string xPathRootAndColPrefix = "")
    {
        string xPathRoot = "";
        string colPrefix = "";
        if (!string.IsNullOrEmpty(xPathRootAndColPrefix))
        {
            xPathRoot = xPathRootAndColPrefix + "/";
            colPrefix = xPathRootAndColPrefix.Replace("/", "_") + "_";
        }
        return new Selector[]{
					 new SelectorXPath { XPath = xPathRoot+"place/id",Name=colPrefix+"place_id" ,Tag="Advanced"},
					 new SelectorXPath { XPath = xPathRoot+"place/url",Name=colPrefix+"place_url",Renderer=APIConnectorInterfaces.Tables_and_Data.Rendering.LinkColumnRenderer.Global  ,Tag="Advanced"},
					 new SelectorXPath { XPath = xPathRoot+"place/place_type",Name=colPrefix+"place_place_type" ,Tag="Advanced"},
					 new SelectorXPath { XPath = xPathRoot+"place/name",Name=colPrefix+"place_name" ,Tag="Advanced"},
					 new SelectorXPath { XPath = xPathRoot+"place/full_name",Name=colPrefix+"place_full_name",Tag="Advanced" },
					 new SelectorXPath { XPath = xPathRoot+"place/country_code",Name=colPrefix+"place_country_code",Tag="Advanced" },
					 new SelectorXPath { XPath = xPathRoot+"place/country",Name=colPrefix+"place_country",Tag="Advanced" },
					 new SelectorXPath { XPath = xPathRoot+"place/bounding_box/type",Name=colPrefix+"place_bounding_box_type",Tag="Advanced",},
					 new SelectorXPath { XPath = xPathRoot+"place/attributes",Name=colPrefix+"place_attributes" ,Tag="Advanced"}
				 };

    }

    /// <summary>
    /// geo_latitude takes the second 'coordinates' element and geo_longitude the first, since XPath
    /// positions count from 1. All three columns are tagged Advanced.
    /// </summary>
    private static Selector[] getGeoSelectorsSelectors(string xPathRootAndColPrefix = "")
    {
        string xPathRoot = "";
        string colPrefix = "";
        if (!string.IsNullOrEmpty(xPathRootAndColPrefix))
        {
            xPathRoot = xPathRootAndColPrefix + "/";
            colPrefix = xPathRootAndColPrefix.Replace("/", "_") + "_";
        }
        return new Selector[]{
					 new SelectorXPath { XPath = xPathRoot+"geo/type",Name=colPrefix+"geo_type" ,Tag="Advanced"},
					 new SelectorXPath { XPath = xPathRoot+"geo/coordinates[2]",Name=colPrefix+"geo_latitude" ,Tag="Advanced"},
					 new SelectorXPath { XPath = xPathRoot+"geo/coordinates[1]",Name=colPrefix+"geo_longitude" ,Tag="Advanced"}
				 };
    }

    /// <summary>
    /// Same positional mapping for the 'coordinates' object: element [2] gives the latitude column
    /// and element [1] the longitude column.
    /// </summary>
    private static Selector[] getCoordSelectorsSelectors(string xPathRootAndColPrefix = "")
    {
        string xPathRoot = "";
        string colPrefix = "";
        if (!string.IsNullOrEmpty(xPathRootAndColPrefix))
        {
            xPathRoot = xPathRootAndColPrefix + "/";
            colPrefix = xPathRootAndColPrefix.Replace("/", "_") + "_";
        }
        return new Selector[]{
					 new SelectorXPath { XPath = xPathRoot+"coordinates/type",Name=colPrefix+"coordinates_type" ,Tag="Advanced"},
					 new SelectorXPath { XPath = xPathRoot+"coordinates/coordinates[2]",Name=colPrefix+"coordinates_latitude" ,Tag="Advanced"},
					 new SelectorXPath { XPath = xPathRoot+"coordinates/coordinates[1]",Name=colPrefix+"coordinates_longitude",Tag="Advanced" }
				 };
    }
    #endregion

    /// <summary>
    /// The same groups as the home timeline without the retweeted_status columns, and with the user
    /// columns placed before the tweet columns.
    /// </summary>
    private static readonly List<Selector> SELS_RetweetsOfMe = new List<Selector>();
    private static void initRetweetsOfMeLookup()
    {
        SELS_RetweetsOfMe.AddRange(getUserSelectors("user"));
        SELS_RetweetsOfMe.AddRange(getTweetObjectSelectors(""));
        SELS_RetweetsOfMe.AddRange(getPlaceSelectors(""));
        SELS_RetweetsOfMe.AddRange(getGeoSelectorsSelectors(""));
        SELS_RetweetsOfMe.AddRange(getCoordSelectorsSelectors(""));
    }

    /// <summary>
    /// Column selectors for UserTimeline. It includes the retweeted_status groups because
    /// writeUserTimelineTable asks for retweets.
    /// </summary>
    private static readonly List<Selector> SELS_UserTimeline = new List<Selector>();

    private static void initUserTimelineLookup()
    {
        SELS_UserTimeline.AddRange(getTweetObjectSelectors(""));
        SELS_UserTimeline.AddRange(getUserSelectors("user"));
        SELS_UserTimeline.AddRange(getPlaceSelectors(""));
        SELS_UserTimeline.AddRange(getGeoSelectorsSelectors(""));
        SELS_UserTimeline.AddRange(getCoordSelectorsSelectors(""));

        SELS_UserTimeline.AddRange(getTweetObjectSelectors("retweeted_status"));
        SELS_UserTimeline.AddRange(getUserSelectors("retweeted_status/user"));
        SELS_UserTimeline.AddRange(getPlaceSelectors("retweeted_status"));
        SELS_UserTimeline.AddRange(getGeoSelectorsSelectors("retweeted_status"));
        SELS_UserTimeline.AddRange(getCoordSelectorsSelectors("retweeted_status"));
    }


    /// <summary>
    /// Pages a user's timeline with retweets included, pageSize tweets per call and at most
    /// maxNumUserTimelinePages calls. The progress maximum is pages times pageSize, for example 16
    /// × 200 = 3200 with the defaults. A failed call may get one extra attempt through the strategy
    /// below.
    /// </summary>
    private void writeUserTimelineTable(RequestPackage r, Inputs i, int pageSize)
    {
        var url = "https://api.twitter.com/1.1/statuses/user_timeline.json";
        var getParams = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(i.userName))
            getParams.Add("screen_name", i.userName);
        else if (!string.IsNullOrEmpty(i.userId))
            getParams.Add("user_id", i.userId);
        else
            throw new APIConnectorException("No screen_name or user_id parameter passed.", this);
        getParams.Add("include_rts", "true");
        getParams.Add("count", pageSize.ToString());

        // The predicate for a single extra attempt. Any error whose message does not contain '404'
        // waits 2000 ms on the calling thread and then retries, while a 404 is not retried.
        // processTimeLine handles rate-limit errors before it consults this strategy.
        var retrier = new SimpleRetryWebRequestStrategy((ex) =>
            {
                if (!ex.Message.Contains("404"))
                {
                    Thread.Sleep(2000);
                    return true;
                }
                else
                {
                    return false;
                }
            });

        // maxNumUserTimelinePages is passed twice: multiplied by pageSize as the progress maximum,
        // and alone as the cap on API calls.
        processTimeLine(r, "UserTimeline", url, getParams, i.maxNumUserTimelinePages * pageSize, i, SELS_UserTimeline, i.maxNumUserTimelinePages, retrier);
    }

    /// <summary>
    /// Column selectors for Mentions, the same groups as HomeTimeline but without the
    /// retweeted_status columns.
    /// </summary>
    private static readonly List<Selector> SELS_Mentions = new List<Selector>();

    private static void initMentionsLookup()
    {
        SELS_Mentions.AddRange(getTweetObjectSelectors(""));
        SELS_Mentions.AddRange(getUserSelectors("user"));
        SELS_Mentions.AddRange(getPlaceSelectors(""));
        SELS_Mentions.AddRange(getGeoSelectorsSelectors(""));
        SELS_Mentions.AddRange(getCoordSelectorsSelectors(""));
    }

    /// <summary>
    /// Table names for user lookup by screen name or by ID, and for their linked post-info tables.
    /// They are matched exactly in the onRequestTable switch.
    /// </summary>
    private const string TABLE_UserLookup = "UserLookup";
    private const string TABLE_UserLookupById = "UserLookupById";
    private const string TABLE_Post_UserLookup_Info = "Post_UserLookup_Info";
    private const string TABLE_Post_UserLookupById_Info = "Post_UserLookupById_Info";

    private static readonly List<Selector> SELS_UserLookup = new List<Selector>();


    /// <summary>
    /// Each row is a user, with their latest tweet under 'status' and, if that tweet is a retweet,
    /// the original under 'status/retweeted_status'. Columns are named like
    /// 'status_retweeted_status_text'. No columns are added for the original tweet's author.
    /// </summary>
    private static void initUserLookup()
    {
        SELS_UserLookup.AddRange(getUserSelectors(""));
        SELS_UserLookup.AddRange(getTweetObjectSelectors("status"));
        SELS_UserLookup.AddRange(getPlaceSelectors("status"));
        SELS_UserLookup.AddRange(getGeoSelectorsSelectors("status"));
        SELS_UserLookup.AddRange(getCoordSelectorsSelectors("status"));
        SELS_UserLookup.AddRange(getTweetObjectSelectors("status/retweeted_status"));
        SELS_UserLookup.AddRange(getPlaceSelectors("status/retweeted_status"));
        SELS_UserLookup.AddRange(getGeoSelectorsSelectors("status/retweeted_status"));
        SELS_UserLookup.AddRange(getCoordSelectorsSelectors("status/retweeted_status"));
    }

    /// <summary>
    /// Looks up users by screen name, or by ID when usersAreIds is true. It serves what it can from
    /// the cache, fetches the rest in blocks, and then writes one DataTable per user. Each user's
    /// raw XML is collected in foundValues, cached entries first, so the output lists cached users
    /// before fetched ones rather than following the input order.
    /// </summary>
    private void writeUserLookupTable(RequestPackage r, Inputs i, string userNamesOrIds, bool usersAreIds)
    {
        List<string> missingValues = new List<string>();
        List<string> foundValues = new List<string>();
        RateLimitError rateLimitException = null;

        // Splits the input on commas and trims each entry. Duplicates are kept, and each one is
        // checked and requested.
        List<string> specifiedNamesOrIds = userNamesOrIds
            .Split(new[] { char.Parse(",") })
            .Select(a => a.Trim())
            .ToList();

        string getParameterName = usersAreIds ? "user_id" : "screen_name";
        string responseParameterName = usersAreIds ? "id" : "screen_name";
        // cacheIdentifier keeps the name and ID caches apart. The key for screen name abc is
        // 'UserInfo__screen_name_abc', and for ID 123 it is 'UserInfo__user_id_123'.
        string cacheIdentifier = string.Format("_{0}_", getParameterName);

        // A value of 0 turns the cache off completely: nothing is read here and nothing is saved
        // after fetching.
        if (i.maxCacheAgeInHours != 0)
        {
            // Also built for -1, where the span would be negative, but it is only used when the
            // value is not -1.
            var maxCacheAge = new TimeSpan(i.maxCacheAgeInHours /* hours */, 0 /* minutes */, 0 /* seconds */);
            foreach (string nameOrId in specifiedNamesOrIds)
            {
                string cacheKey = "UserInfo_" + cacheIdentifier + nameOrId;
                // A positive age deletes stale entries first, so the read below misses them and
                // they are fetched again. -1 skips the deletion, so entries are kept indefinitely.
                if (i.maxCacheAgeInHours != -1)
                    this.Cache.DeleteCacheItemIfOlderThan(cacheKey, maxCacheAge);

                string cachedValue = "";
                // IgnoreCache skips reading, but fresh results are still saved to the cache below.
                if (!r.AdditionalRequestInfo.IgnoreCache)
                    cachedValue = Cache.GetFromCache(cacheKey);

                if (!string.IsNullOrEmpty(cachedValue))
                    foundValues.Add(cachedValue);
                else
                    missingValues.Add(nameOrId);
            }
        }
        else
        {
            foreach (string nameOrId in specifiedNamesOrIds)
            {
                missingValues.Add(nameOrId.Trim());
            }
        }

        // Uncached values are grouped with a size of 100, the per-request user limit stated in the
        // table notes. Each sub-list becomes one request and one progress step, 'block n of
        // count'.
        var getsList = Util.GetSubLists(missingValues, 100);
        int currentGetGrouping = 0;
        foreach (List<string> getSubList in getsList)
        {
            currentGetGrouping += 1;
            r.Progress.Set(0, getsList.Count, string.Format("Getting data for block {0} of {1}", currentGetGrouping, getsList.Count));
            if (r.Progress.Cancelled)
                break;

            var itemsToGet = string.Join(",", getSubList);

            var url = "https://api.twitter.com/1.1/users/lookup.json";
            var getParams = new Dictionary<string, string>() { { getParameterName, itemsToGet } };
            try
            {
                var json = _httpAPI.EXT_GET(url, getParams, i, Connector_Services.TrackingInfo.Table(r.TableName));

                var doc = DataHelper.ConvertJsonToXml("{DATA:" + json + "}");

                var nodes = doc.SelectNodes("DATA/DATA");

                foreach (XmlNode node in nodes)
                {
                    if (i.maxCacheAgeInHours != 0)
                    {
                        // The key is built from the reply's own screen_name or id, while reads use
                        // the trimmed input. A later cache hit therefore needs the input to match
                        // the returned text exactly.
                        var name = node[responseParameterName].InnerText;
                        var key = "UserInfo_" + cacheIdentifier + name;

                        // The user's whole XML fragment is cached. This is the same form that
                        // foundValues holds and that is parsed again at the end.
                        Cache.SaveToCache(key, node.OuterXml);
                    }

                    foundValues.Add(node.OuterXml);
                }
            }
            catch (Exception ex)
            {
                // A rate limit rethrows unless ignoreRateLimitErrors is set. In that case it
                // records the error, skips the remaining blocks, and still writes every user found
                // so far.
                RateLimitError rateLimitError = RateLimitError.FromException(ex);
                if (rateLimitError != null)
                {
                    if (!i.ignoreRateLimitErrors)
                        throw;

                    rateLimitException = rateLimitError;
                    Logger.Warn(this, "Rate limit exceeded when looking up users. Users found so far will be returned.");
                    break;
                }
                else
                {
                    // A '404' anywhere in the exception text skips this whole block of up to 100
                    // users, logs an error and moves to the next block. Other errors rethrow.
                    if (ex.ToString().Contains("404"))
                    {
                        Logger.Error(this, ex, "UserLookup failed for one of these users - please ensure they are a valid Twitter user " + itemsToGet);
                        continue;
                    }
                    else
                        throw;
                }
            }
        }

        // Stamped requests save was_rate_limited and the reset timing for Post_UserLookup_Info or
        // Post_UserLookupById_Info. Unlike the ids tables, there is no cursor column here.
        if (!string.IsNullOrEmpty(i.stamp))
        {
            var dtPostInfo = new DataTable();
            dtPostInfo.Columns.Add("was_rate_limited");
            dtPostInfo.Columns.Add("utc_reset");
            dtPostInfo.Columns.Add("seconds_to_reset");

            if (rateLimitException == null)
                dtPostInfo.Rows.Add("false");
            else
                dtPostInfo.Rows.Add("true", rateLimitException.UTCReset.EXT_ToStringInvariant(CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING), rateLimitException.ResetInSeconds);

            string tableId = usersAreIds ?
                TABLE_Post_UserLookupById_Info : TABLE_Post_UserLookup_Info;
            _postResponseTables.Set(
                tableId,
                i.stamp,
                dtPostInfo,
                () =>
                {
                    if (rateLimitException != null)
                        dtPostInfo.Rows[0]["seconds_to_reset"] = rateLimitException.ResetInSeconds;
                });
        }

        // docTmp is reused: LoadXml replaces its content for each user, and each user becomes its
        // own Write call.
        XmlDocument docTmp = Xml.CreateSafeXmlDocument();
        if (foundValues.Any())
        {
            foundValues.ForEach((xml) =>
            {
                docTmp.LoadXml(xml);
                using (DataTable dt = DataHelper.ConvertToDataTable(docTmp.ChildNodes, cols: SELS_UserLookup))
                    r.Write(dt);
            });
        }
        else
        {
            // With no users found, the document's empty node list is converted with the lookup
            // columns and written once through WriteSingle, so a table is still produced.
            using (DataTable dt = DataHelper.ConvertToDataTable(docTmp.ChildNodes, cols: SELS_UserLookup))
                r.WriteSingle(dt);
        }
    }

    /// <summary>
    /// Column sets for the two search tables, filled by initTwitterSearch.
    /// </summary>
    private static readonly List<Selector> SELS_Search_Advanced = new List<Selector>();
    private static readonly List<Selector> SELS_Search_Simple = new List<Selector>();

    /// <summary>
    /// Store for Post_*_Info rows, taken in PopulateTableSet from the connector- and user-scoped
    /// in-memory store. Rows saved during one request can then be read by a later request with the
    /// same stamp.
    /// </summary>
    private PostReponseTables _postResponseTables;
    /// <summary>
    /// Parameter objects created in PopulateTableSet and shared by every request. onRequestTable
    /// reads their CurrentValue only inside the validation callback.
    /// </summary>
    private ParameterSimple pTweetIds;
    private ParameterSimple pSearchTerm;
    private ParameterSimple pMaxNumberOfSearchPages;
    private ParameterSimple pMaxNumUserTimelinePages;
    private ParameterSimple pUserScreenName;
    private ParameterSimple pUserScreenNames;
    private ParameterSimple pUserId;
    private ParameterSimple pUserIds;
    private ParameterSimple pSinceId;
    private ParameterSimple pMaxId;
    private ParameterSimple pCustomRequest;
    private ParameterSimple pMaxCacheAgeInHours;
    private ParameterSimple pLang;
    private ParameterSimple pGeoCode;
    private ParameterSimple pCursor;
    private ParameterSimple pRequestStamp;
    private ParameterSimple pLat;
    private ParameterSimple pLong;
    private ParameterSimple pWOEID;
    private ParameterSimple pIgnoreRateLimitErrors;
    private ParameterOAuth1Token pOauthToken;
    /// <summary>
    /// OAuth1 HTTP helper built in PopulateTableSet around _oauth1Implementation. Every API call in
    /// this class goes through it.
    /// </summary>
    private IOAuth1APIHelper _httpAPI;
    private IOAuth1Implementation _oauth1Implementation;

    /// <summary>
    /// Builds both search column sets. Advanced mirrors the tweet lookup list: tweet, metadata,
    /// user, place, geo and coordinates, and all of these again for retweeted_status. Simple has
    /// only the tweet, metadata and user columns.
    /// </summary>
    private static void initTwitterSearch()
    {

        SELS_Search_Advanced.AddRange(getTweetObjectSelectors(""));
        SELS_Search_Advanced.AddRange(new Selector[]{
					 new SelectorXPath { XPath = "metadata/result_type",Name="metadata_result_type" ,Tag="Advanced"},
					  new SelectorXPath { XPath = "metadata/iso_language_code",Name="metadata_iso_language_code"}
				 }
        );
        SELS_Search_Advanced.AddRange(getUserSelectors("user"));
        SELS_Search_Advanced.AddRange(getPlaceSelectors(""));
        SELS_Search_Advanced.AddRange(getGeoSelectorsSelectors(""));
        SELS_Search_Advanced.AddRange(getCoordSelectorsSelectors(""));
        SELS_Search_Advanced.AddRange(getTweetObjectSelectors("retweeted_status"));
        SELS_Search_Advanced.AddRange(new Selector[]{
					 new SelectorXPath { XPath="retweeted_status/metadata/result_type",Name="retweeted_status_metadata_result_type" ,Tag="Advanced"},
					 new SelectorXPath { XPath="retweeted_status/metadata/iso_language_code",Name="retweeted_status_metadata_iso_language_code" ,Tag="Advanced"}
				 }
        );

        SELS_Search_Advanced.AddRange(getUserSelectors("retweeted_status/user"));
        SELS_Search_Advanced.AddRange(getPlaceSelectors("retweeted_status"));
        SELS_Search_Advanced.AddRange(getGeoSelectorsSelectors("retweeted_status"));
        SELS_Search_Advanced.AddRange(getCoordSelectorsSelectors("retweeted_status"));

        SELS_Search_Simple.AddRange(getTweetObjectSelectors(""));
        SELS_Search_Simple.AddRange(new Selector[]{
					 new SelectorXPath { XPath = "metadata/result_type",Name="metadata_result_type",Tag="Advanced" },
					  new SelectorXPath { XPath = "metadata/iso_language_code",Name="metadata_iso_language_code"}
				 }
        );
        SELS_Search_Simple.AddRange(getUserSelectors("user"));

    }

    /// <summary>
    /// Runs the tweet search with result_type 'mixed' for up to maxNumSearchPages pages of pageSize
    /// tweets. Page 1 sends getParams. Later pages append the previous reply's next_results query
    /// string to the bare endpoint, so they carry only what that string contains. Tweets already
    /// written on an earlier page, matched by 'id', are dropped.
    /// </summary>
    private void writeSearchTable(RequestPackage r, Inputs i, List<Selector> sels, int pageSize)
    {
        var getParams = new Dictionary<string, string>();

        getParams.Add("q", i.searchTerm);
        getParams.Add("count", pageSize.ToString());
        getParams.Add("include_entities", "true");

        if (!string.IsNullOrWhiteSpace(i.since_id))
            getParams.Add("since_id", i.since_id);
        if (!string.IsNullOrEmpty(i.lang))
            getParams.Add("lang", i.lang);
        if (!string.IsNullOrEmpty(i.geocode))
            getParams.Add("geocode", i.geocode);

        // Fixed for every search. The caller cannot change the result type.
        getParams.Add("result_type", "mixed");

        string maxPageString = null;
        // Becomes true once any page has been written, even an empty one. An ignored rate limit
        // therefore adds an empty table only when nothing has been written yet.
        bool foundSomething = false;

        int maxPages = i.maxNumSearchPages;

        // A single tracker covers all pages of this request, keyed on the 'id' element of each
        // status.
        APIConnectorInterfaces.Interfaces.IDuplicateXmlNodeTracker duplicateXmlNodeTracker = new DuplicateXmlNodeTracker("id");

		// Inclusive bound, so a maxNoPages of 15 allows pages 1 to 15.
		for (int page = 1; page <= maxPages; page++)
		{
            r.Progress.Set(maxPages, page, string.Format("Requesting page {0} of {1}", page, maxPages));
            Logger.Trace(this, string.Format("Requesting page {0} of {1}", page, maxPages));
            if (r.Progress.Cancelled)
            {
                Logger.Trace(this, "Cancellation requested, exiting loop.");
                break;
            }

            string json = null;

            try
            {
                if (page == 1)
                    json = _httpAPI.EXT_GET("https://api.twitter.com/1.1/search/tweets.json", getParams, i,
                        Connector_Services.TrackingInfo.TableAndPage(r.TableName, page));
                else
                    json = _httpAPI.EXT_GET("https://api.twitter.com/1.1/search/tweets.json" + maxPageString, i,
                        Connector_Services.TrackingInfo.TableAndPage(r.TableName, page));
            }
            catch (Exception ex)
            {
                // With ignoreRateLimitErrors, a rate limit ends paging and keeps the pages already
                // written. Without it, the rate limit is logged with its page number and rethrown,
                // like any other error.
                var isRateLimited = RateLimitError.IsRateLimitEx(ex);
                if (isRateLimited && i.ignoreRateLimitErrors)
                {
                    this.Logger.Warn(this, ex,
                        string.Format("{0} rate limited but {1} set to true so this will be silently ignored.", r.TableName, pIgnoreRateLimitErrors.Key));
                    if (!foundSomething)
                        WriteZeroRows(r, sels);

                    break;
                }
                else
                {
                    if (isRateLimited)
                        Logger.Error(this, ex, string.Format("{0} rate limited on page {1}.", r.TableName, page));

                    throw;
                }
            }
         
            // Converted without the {DATA:...} wrapper used elsewhere. A null document is logged
            // with the first 300 characters of the JSON and fails the request.
            XmlDocument xmldoc = DataHelper.ConvertJsonToXml(json);
            if (xmldoc == null)
            {
                Logger.Error(this, null, String.Format("null XmlDocument found processing {0} of {1} - JSON was {2} (capped at 300 characters).", page, maxPages, json.EXT_CapLength(300, "...")));
                throw new APIConnectorException(String.Format("null XmlDocument found processing {0} of {1}", page, maxPages), this);
            }

            // '//statuses' matches at any depth, giving one node per tweet in the reply.
            var xmlNodes = xmldoc.SelectNodes("//statuses").Cast<XmlNode>();

            var uniqueXmlNodes = duplicateXmlNodeTracker.GetUniques(xmlNodes);

            using (var dt = DataHelper.ConvertToDataTable(uniqueXmlNodes, cols: sels))
            {
                r.Write(dt);
                foundSomething = true;
                Logger.Trace(this, String.Format("Written {0} rows for page {1} of {2}. DuplicateCount={3}", dt.Rows.Count, page, maxPages, duplicateXmlNodeTracker.DuplicateCount));
            }
			// next_results holds the query string for the next page. When it is missing or empty,
			// this was the last page.
			var n = xmldoc.SelectSingleNode("DATA/search_metadata/next_results");
            maxPageString = n != null ? n.InnerText : null;

            // if doesn't exist then exit out of the loop because there are no more results
            if (String.IsNullOrEmpty(maxPageString))
            {
                Logger.Trace(this, "No next page, exiting loop.");
                break;
            }
        }
        Logger.Trace(this, "Finished paging.");
    }

    /// <summary>
    /// Adds unixTime seconds to the Unix epoch in UTC and converts the result to the machine's
    /// local time zone. For example, 3600 is one hour after the epoch, shown in local time.
    /// </summary>
    private DateTime fromUnixTimeToLocal(Int64 unixTime)
    {
        DateTime utcDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        return utcDate.AddSeconds(unixTime).ToLocalTime();
    }

    /// <summary>
    /// Key patcher for the rate-limit reply, applied after Json.DEFAULT_JSON_PATCHER. Any remaining
    /// colon becomes '_colon_', so a key part ':id' becomes '_colon_id', because a colon in an XML
    /// element name would be read as a namespace prefix.
    /// </summary>
    private string patchJSONKey(string name)
    {
        name = Json.DEFAULT_JSON_PATCHER(name);
        if (name.Contains(":"))
            name = name.Replace(":", "_colon_");
        return name;
    }

    /// <summary>
    /// Writes one row per API endpoint from the rate limit status reply. Each child of 'resources'
    /// is a group, and each of that group's children is an endpoint with limit, remaining and
    /// reset. 'reset' is the raw Unix time, and 'expires' is the same moment in local time,
    /// formatted 'dd-MM-yyyy HH:mm:ss'.
    /// </summary>
    private void writeRateLimit(RequestPackage r, Inputs i)
    {
        string url = "https://api.twitter.com/1.1/application/rate_limit_status.json";
        var getParams = new Dictionary<string, string>();
        var json = _httpAPI.EXT_GET(url, getParams, i, Connector_Services.TrackingInfo.Table(r.TableName));

        var doc = DataHelper.ConvertJsonToXml(json, patchJSONKey);

        using (var dt = DataHelper.CreateEmptyDataTable(new[] { "resource", "limit", "remaining", "reset", "expires" }))
        {
            foreach (XmlNode node in doc.SelectSingleNode("//resources").ChildNodes)
            {
                foreach (XmlNode n in node.ChildNodes)
                {
                    // Json.RemoveAnyXmlSpecificNaming is applied to the element name, and any
                    // leading '/' is then trimmed to form the resource column.
                    string name = Json.RemoveAnyXmlSpecificNaming(n.Name);
                    name = name.TrimStart(new char[] { char.Parse("/") });
                    // Int32.Parse throws on a missing or non-numeric reset, which fails the whole
                    // table.
                    var reset = Int32.Parse(n["reset"].InnerText);
                    dt.Rows.Add(new object[]{
						name ,
						n["limit"].InnerText,
						n["remaining"].InnerText,
						reset,
						fromUnixTimeToLocal(reset).EXT_ToStringInvariant("dd-MM-yyyy HH:mm:ss")
					});
                }
            }

            r.WriteSingle(dt);
        }
    }

    public override string Name => "Garvovex Twitter Connector";
    public override string HelpUrl => APIConnectorBase.ConvertHelpIdToURL("helpid:Twitter_connector");
    public override string APIVersion => "v1.1";
    /// <summary>
    /// True because writeUserLookupTable reads and writes this.Cache.
    /// </summary>
    public override bool NeedCache => true;
    public override string LefAttributeName => "TWITTER";
    /// <summary>
    /// Filled in PopulateTableSet with Followers, FriendIds, FollowerIds and Following.
    /// TweakQueryStringParameters reads it.
    /// </summary>
    private readonly IList<string> tablesWhichRemoveUserIdIfUserNameSpecified = new List<string>();
    private readonly string rootDocLink = "https://developer.twitter.com/en/docs";
    private readonly string ROOT_URL = "https://api.twitter.com/1.1";
    /// <summary>
    /// Strict three-column schema. The CanAuthenticate rows must follow its order: authenticated,
    /// error_message, response_time_ms.
    /// </summary>
    private readonly TableSchema schemaCanAuthenticate = new TableSchema(
        new TableColumn[]
        {
            new TableColumn("authenticated", eDataType.Bool),
            new TableColumn("error_message", eDataType.String),
            new TableColumn("response_time_ms", eDataType.Int)
        },
        eSchemaErrorMode.ThrowError,
        eSchemaColumnMode.StrictColumns);

    /// <summary>
    /// For tables in tablesWhichRemoveUserIdIfUserNameSpecified, a non-empty userName removes
    /// userId from the query, so the ExactlyOneOf parameter set is met. Table names are compared
    /// without regard to case, and other tables are left untouched.
    /// </summary>
    protected override void TweakQueryStringParameters(string tableName, NameValueCollection queryParams)
    {
        var critTable = tableName.ToLower();
        if (tablesWhichRemoveUserIdIfUserNameSpecified.Select(a => a.ToLower()).Contains(critTable.ToLower()))
        {
            if (!string.IsNullOrEmpty(queryParams["userName"]))
                queryParams.Remove("userId");
        }
    }

    /// <summary>
    /// For any column whose name contains 'created_at', returns timestamp, date and time
    /// expressions built from fixed character positions of the 'ddd MMM dd HH:mm:ss +0000 yyyy'
    /// layout. mid(col,9,2) is the day, mid(col,5,3) the month name, mid(col,27,4) the year and
    /// mid(col,12,8) the time, which combine into 'dd-MMM-yyyy hh:mm:ss'. Other columns get null.
    /// </summary>
    public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
    {
        if (columnName.Contains("created_at"))
            return new[]
            {
				GetAdditionalFieldsHelper.Timestamp(
                    string.Format("mid({0}, 9, 2) & '-' & mid({1}, 5, 3) & '-' & mid({2}, 27, 4) & ' ' & mid({3}, 12, 8)", columnName, columnName, columnName, columnName), 
					"DD-MMM-YYYY hh:mm:ss",
					qualifier, columnName),
				GetAdditionalFieldsHelper.Date(
                        String.Format("mid({0}, 9, 2) & '-' & mid({1}, 5, 3) & '-' & mid({2}, 27, 4)", columnName,  columnName, columnName),
					"DD-MMM-YYYY", qualifier, columnName),
				GetAdditionalFieldsHelper.Time(
				    string.Format("mid({0}, 12, 8)", columnName), 
					"hh:mm:ss",qualifier,columnName)
			};
        else
            return null;
    }

    /// <summary>
    /// Passes exactly two ASCII letters: 'en' and 'EN' pass, while 'eng' and 'e1' fail. It checks
    /// only the shape, not whether the code exists.
    /// </summary>
    public static Boolean IsValid_ISO_639_1(string strValue)
    {
        return Regex.Match(strValue, @"^[a-zA-Z]{2}$").Success;
    }

    /// <summary>
    /// Sets up OAuth1 access from consumer credentials, creates every parameter with its validation
    /// rules, and registers the tables with their parameter sets, notes and links. It also fills
    /// _postResponseTables and tablesWhichRemoveUserIdIfUserNameSpecified, which later requests
    /// depend on.
    /// </summary>
    protected override void PopulateTableSet(TableSet tables)
    {
        // The lambda supplies a new store only when none is held under that key. All instances for
        // the same connector and user then share the same post-info rows.
        _postResponseTables = base.ConnectorAndUserScopedInMemoryStore.Get("PostReponseTable_TwitterConnector", () => new PostReponseTables("TwitterConnector"));
        string consumerSecret = "";
        string consumerKey = "";

        // Credentials come from the external config when it exists, and from the built-in
        // encrypted values otherwise. In either case, an empty key or secret stops setup with an
        // exception.
        var ec = this.HostServices.Environment.ExternalConfig;
        if (ec != null)
        {
            consumerKey = ec["ConsumerKey"]?.InnerText;
            consumerSecret = ec["ConsumerSecret"]?.InnerText;
        }
        else
        {
            consumerKey = this.HostServices.Encryptor.Decrypt("ENCRYPTED_CONSUMER_KEY_PLACEHOLDER");
            consumerSecret = this.HostServices.Encryptor.Decrypt("ENCRYPTED_CONSUMER_SECRET_PLACEHOLDER");
        }

        if (string.IsNullOrEmpty(consumerSecret) || string.IsNullOrEmpty(consumerKey))
            throw new APIConnectorException(string.Format("ConsumerKey and/or ConsumerSecret are empty for {0}",this.GetType()),this);
        // The implementation also receives the API call tracker. _httpAPI wraps it, and
        // pOauthToken uses it to hold the user's token.
        _oauth1Implementation = new TwitterOAuth1Implementation(this.HostServices.APICallTracker,consumerKey, consumerSecret);
        _httpAPI = this.HostServices.GetOAuth1APIHelper(_oauth1Implementation);

        pOauthToken = new ParameterOAuth1Token( this._oauth1Implementation);

        // Hidden when IsRunningIntegratedInSense is true. Tables that use it are FollowerIds,
        // FriendIds, the user lookups and their Post_*_Info tables.
        pRequestStamp = new ParameterSimple(CONSTS.ReservedParameterNames.requestStamp)
        {
            Label = "Request Stamp",
            Notes = "Use in conjunction with the parent table.",
            Hidden=HostServices.Environment.IsRunningIntegratedInSense
        };

        // Default of 1 hour. The notes describe -1 and 0 as the values for keeping indefinitely
        // and for bypassing the cache, matching writeUserLookupTable.
        pMaxCacheAgeInHours = new ParameterSimple("maxCacheAgeInHours")
        {
            Label = "Maximum Cache Age (Hours)",
            Notes = "If a cached value is found it will within this time period it will be used instead of re-requesting from the Twitter API. Set to -1 to cache indefinitely or 0 to ignore the cache.",
            DefaultValue = "1",
            Type = eInputParameterType.IntType,
            Hidden = HostServices.Environment.IsRunningIntegratedInSense
        };
        pLang = new ParameterSimple("lang")
        {
            Label = "Language (ISO 639-1 code - e.g. en)",
            Notes = "Restricts tweets to the given language, given by an ISO 639-1 code. Language detection is best-effort."
        };
        // Rejects any value that is not exactly two letters, throwing an invalid-parameter
        // exception with the same text for both messages.
        pLang.AddValidationRule(new APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules.CustomValidationRule((strValue) =>
        {
            if (!IsValid_ISO_639_1(strValue))
                throw new APIConnectorInvalidParameterException(
                    "Please enter a valid 2 letter ISO 639-1 code.",
                    "Please enter a valid 2 letter ISO 639-1 code.",
                    this.pLang.Key,
                    this);
        }));

        pCursor = new ParameterSimple("cursor")
        {
            Label = "Cursor",
            Notes = "Causes the list of connections to be broken into pages of no more than 5000 IDs at a time. The number of IDs returned is not guaranteed to be 5000 as suspended users are filtered out after connections are queried.",
            Type = eInputParameterType.StringType
        };

        // The cursor must be at most 50 characters and pass the numeric rule. The resume value
        // saved in Post_*_Info is meant to be fed back here.
        pCursor.AddValidationRule(new LengthValidationRule(50));
        pCursor.AddValidationRule(new NumericValidationRule());

        pGeoCode = new ParameterSimple("geocode")
        {
            Label = "Geocode (e.g. 37.781157,-122.398720,1mi)",
            Notes = @"Returns tweets by users located within a given radius of the given latitude/longitude. The location is preferentially taking from the Geotagging API, but will fall back to their Twitter profile. The parameter value is specified by ""latitude,longitude,radius"", where radius units must be specified as either ""mi"" (miles) or ""km"" (kilometers)."
        };
        pLat = new ParameterSimple("lat")
        {
            Label = "Latitude (e.g. 37.781157)",
            Notes = "The latitude to search around.",
            Type = eInputParameterType.DecimalType
        };

        pLong = new ParameterSimple("long")
        {
            Label = "Longitude (e.g. -122.398720)",
            Notes = "The longitude to search around.",
            Type = eInputParameterType.DecimalType
        };

        pWOEID = new ParameterSimple("WOEID")
        {
            Label = "WOEID",
            Notes = "The Yahoo! Where On Earth ID of the location to return trending information for.",
            Type = eInputParameterType.StringType
        };
        pCustomRequest = new ParameterSimple("customRequest")
        {
            Label = "Custome REST Request",
            Notes = string.Format("This will make a HTTP GET request - you should only enter the part after {0}", this.ROOT_URL)
        };

        pSearchTerm = new ParameterSimple("searchTerm")
        {
            Label = "Search Query",
            Notes = "Queries may additionally be limited by complexity."
        };

        pSearchTerm.AddValidationRule(new LengthValidationRule(500));


        // Defaults to true, so rate limits shorten the data by default rather than failing the
        // tables that honour this flag.
        pIgnoreRateLimitErrors = new ParameterSimple("ignoreRateLimitErrors")
        {
            Label = "Ignore Rate Limit Errors",
            Notes = @"If while processing this table an API rate limit error is received, if this is true the table will not error but rather return the data it has so far gathered.",
            DefaultValue = true.ToString(),
            Type = eInputParameterType.BooleanType
        };

        // Range 1 to 1000000, default 15. onRequestTable reads it into maxNumSearchPages.
        pMaxNumberOfSearchPages = new ParameterSimple("maxNoPages")
        {
            Label = "Max Number of Search Pages",
            DefaultValue = "15",
            Type = eInputParameterType.IntType,
            Notes = @"Each search page will return up to 100 results and use up one of the 180 API calls allowed per 15 minute window.",
            Minimum = 1,
            Maximum = 1000000
        };

        // Default 16 matches the Inputs default and, at 200 tweets per page, the 3200-tweet limit
        // in the UserTimeline notes.
        pMaxNumUserTimelinePages = new ParameterSimple("maxNoPages", "maxNumUserTimelinePages")
        {
            Label = "Max Number of User Timeline Pages",
            DefaultValue = "16",
            Type = eInputParameterType.IntType,
            Notes = @"Each page of results will contain up to 200 results and use up one of the 180 API calls allowed per 15 minute window.",
            Minimum = 1,
            Maximum = 1000000
        };

        pUserScreenName = new ParameterSimple("userName")
        {
            Label = "User Screen Name",
            Notes = "The screen name of the user for whom to return results for. "
        };
        pUserId = new ParameterSimple("userId")
        {
            Label = "User Id",
            Notes = "The ID of the user for whom to return results for.",
            Type = eInputParameterType.StringType
        };
        pUserId.AddValidationRule(new LengthValidationRule(50));
        pUserId.AddValidationRule(new NumericValidationRule());

        // Up to 10000 characters, and every comma-separated entry must parse as an unsigned 64-bit
        // integer. The 100-ID limit is checked later in writeTweetLookupTable.
        pTweetIds = new ParameterSimple("tweetId")
        {
            Type = eInputParameterType.StringType,
            Label = "Tweet Id(s)",
            Notes = "You can enter a comma separated list of up to 100 Tweet IDs."
        };
        pTweetIds.AddValidationRule(new LengthValidationRule(10000));
        // GetNonIntegerValues finds the failing entries, and all of them are listed in one
        // message.
        pTweetIds.AddValidationRule(new CustomValidationRule((str) =>
        {
            List<string> nonIntergerValues = GetNonIntegerValues(str);
            if (nonIntergerValues.Any())
            {
                throw new APIConnectorInvalidParameterException(
                    string.Format("The following IDs are not valid: {0}",
                        string.Join(",", nonIntergerValues)),
                        pTweetIds.Key, this);
            }
        }));

        pUserScreenNames = new ParameterSimple("userNames")
        {
            Label = "Twitter User Screen Name(s)",
            Notes = "You can enter a comma separated list."
        };
        pUserIds = new ParameterSimple("userIds")
        {
            Type = eInputParameterType.StringType,
            Label = "User Id(s)",
            Notes = "You can enter a comma separated list."
        };
        pUserIds.AddValidationRule(new LengthValidationRule(10000));
        // Same rule as for tweet IDs: every comma-separated user ID must be an unsigned 64-bit
        // integer.
        pUserIds.AddValidationRule(new CustomValidationRule((str) =>
        {
            List<string> nonIntergerValues = GetNonIntegerValues(str);
            if (nonIntergerValues.Any())
            {
                throw new APIConnectorInvalidParameterException(
                    string.Format("The following IDs are not valid: {0}",
                        string.Join(",", nonIntergerValues)),
                        pUserIds.Key, this);
            }
        }));

        pSinceId = new ParameterSimple("since_id")
        {
            Type = eInputParameterType.StringType,
            Label = "Since ID",
            Notes = @"It is recommended that you use this whenever possible to minimise calls to the Twitter API. Returns results with an ID greater than (that is, more recent than) the specified ID. There are limits to the number of Tweets which can be accessed through the API. If the limit of Tweets has occured since the since_id, the since_id will be forced to the oldest ID available."
        };
        // At most 50 characters and numeric, since processTimeLine parses since_id with
        // ulong.Parse.
        pSinceId.AddValidationRule(new LengthValidationRule(50));
        pSinceId.AddValidationRule(new NumericValidationRule());
        pMaxId = new ParameterSimple("max_id")
        {
            Type = eInputParameterType.StringType,
            Label = "Max ID",
            Notes = @"Returns results with an ID less than (that is, older than) or equal to the specified ID."
        };

        pMaxId.AddValidationRule(new LengthValidationRule(50));
        pMaxId.AddValidationRule(new NumericValidationRule());


        // Links for the table notes, built relative to rootDocLink.
        var refToUserInfoParameter = string.Format("Uses {0}", this.buildLink(string.Format("{0}/tweets/post-and-engage/api-reference/get-statuses-lookup", this.rootDocLink), "this"));
        var refToUserSearchParameter = string.Format("Uses {0}", this.buildLink(string.Format("{0}/tweets/search/api-reference/get-search-tweets", this.rootDocLink), "this"));
        var LINK_TO_SEARCH_INFO = string.Format("{0}", this.buildLink(string.Format("{0}/tweets/search/overview/basic-search.html", this.rootDocLink), "docs"));

        // The connection-check table. The framework reads 'authenticated' as the result and
        // 'error_message' for the reason.
        tables
            .AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", true, "error_message")
                .AsRequired(pOauthToken)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(this.GetRevokeAccessURL()))
                .SetTags(new[] { "Common Tables" })
                .SetSchema(this.schemaCanAuthenticate);

        // Only the simple search is marked typed. Both search tables share the same parameters and
        // differ only in their columns.
        tables
            .AddTableDefinition("Search", "Search (Simple)")
                .AsRequired(pOauthToken, pSearchTerm)
                .AsOptional(pMaxNumberOfSearchPages, pSinceId, pLang, pGeoCode, this.pIgnoreRateLimitErrors)
                .SetNotes(String.Format(@"{0} to search for matching Tweets. You may perform 180 queries per 15 minute window, each page of (up to) 100 search results will use up one query. Note that as per the {1}, at present the search index includes between 6-9 days of Tweets.<br /><br />This table contains a minimal set of columns likely to be useful in most circumstances.", refToUserSearchParameter, LINK_TO_SEARCH_INFO))
                .SetTags(new[] { "Common Tables" })
                .SetColumns(SELS_Search_Simple)
                .SetAsTyped();

        tables
            .AddTableDefinition("SearchAdvanced", "Search (All Columns)")
                .AsRequired(pOauthToken, pSearchTerm)
                .AsOptional(pMaxNumberOfSearchPages, pSinceId, pLang, pGeoCode, this.pIgnoreRateLimitErrors)
                .SetNotes(String.Format(@"{0} to search for matching Tweets. You may perform 180 queries per 15 minute window, each page of (up to) 100 search results will use up one query. Note that as per the {1}, at present the search index includes between 6-9 days of Tweets.<br /><br />This table contains almost all the data returned by the Twitter API.", refToUserSearchParameter, LINK_TO_SEARCH_INFO))
                .SetColumns(SELS_Search_Advanced)
                .SetTags(new[] { "Advanced Tables" });

        tables
            .AddTableDefinition("UserSearch")
                .AsRequired(pOauthToken, pSearchTerm)
                .AsOptional(this.pIgnoreRateLimitErrors)
                .SetNotes(String.Format(@"Uses {0} to provide a simple, relevance-based search interface to public user accounts on Twitter which will return ", this.buildLink(string.Format("{0}/accounts-and-users/follow-search-get-users/api-reference/get-users-search", this.rootDocLink), "this")) +
                        @"up to 1000 matching results.<br /><br />Try querying by topical interest, full name, company name, location, or other criteria. Exact match searches are not supported.<br /><br />The API supports 900 of these requests per rate limit window (15 minutes), each returning up to 20 results and the connector will try to make as many requests as are needed to get all the matches.")
                .SetColumns(SELS_UserSearch)
                .SetTags(new[] { "Advanced Tables" });


        tables
            .AddTableDefinition("RateLimit")
                .AsRequired(pOauthToken)
                .SetNotes(@"Returns the current rate limits for the different API end points.<br /><br />You can see the API rate limits " + this.buildLink(string.Format("{0}/basics/rate-limiting", this.rootDocLink), "here") +
                        " but please note that depending on how the table is designed it may use one or more API calls in the background to fill a table request.");

        tables
            .AddTableDefinition("TweetLookup")
                .AsRequired(pOauthToken, pTweetIds)
                .AsOptional(pMaxCacheAgeInHours)
                .AsOptional(this.pIgnoreRateLimitErrors)
                .SetNotes(String.Format(@"{0} to get the data for up to 100 comma separated list of Tweet IDs. You can make 900 of these requests per rate limit window (15 minutes).", refToUserInfoParameter))
                .SetTags(new[] { "Common Tables" });

        // Each Post_*_Info table needs only the request stamp and is linked to its parent table.
        // It writes what the parent saved under the same stamp.
        var postTableLinkUserLookup = tables.AddTableDefinition(TABLE_UserLookup)
                .AsRequired(pOauthToken, pUserScreenNames)
                .AsOptional(pMaxCacheAgeInHours, pRequestStamp, pIgnoreRateLimitErrors)
                .SetNotes(String.Format(@"Uses {0} to look up information about the user. The Twitter API supports 900 of these requests per rate limit window (15 minutes) and each can look up ", this.buildLink(string.Format("{0}/accounts-and-users/follow-search-get-users/api-reference/get-users-lookup", this.rootDocLink), "this")) +
                        String.Format(@"up to 100 users.<br /><br />The connector will make as many API requests as it can in the background to retrieve as many of the comma separated list of usernames specified.<br /><br />" +
                            @"This might result in a rate limit being reached which you can check using the {0} table. Note that these 900 calls per 15 minutes are also shared with the {1} table.", TABLE_Post_UserLookup_Info, TABLE_UserLookupById))
                        .SetTags(new[] { "Common Tables" });
        var postTableUserLookup = new TableDefinition(TABLE_Post_UserLookup_Info, "Post_UserLookup_Info (Beta)")
                .AsRequired(pRequestStamp)
                .SetNotes(@"Returns info about the call made to UserLookup with the " + pRequestStamp.Key +
                        " parameter, for example whether the call was rate limited and the cursor to retrieve the next set of results.<br /><br />" +
                        @"This should be called after the UserLookup table with the same request stamp parameter.")
                .SetTags(new[] { "Common Tables" });
        postTableLinkUserLookup.AddLinkedTable(postTableUserLookup);

        var postTableIdUserLookup = tables.AddTableDefinition(TABLE_UserLookupById)
                .AsRequired(pOauthToken, pUserIds)
                .AsOptional(pMaxCacheAgeInHours, pRequestStamp, pIgnoreRateLimitErrors)
                .SetNotes(String.Format(@"{0} to look up information about the user. The Twitter API supports 900 of these requests per rate limit window (15 minutes) and each can look up ", refToUserInfoParameter) +
                        String.Format(
                            @"up to 100 users.<br /><br />The connector will make as many API requests as it can in the background to retrieve as many of the comma separated list of usernames specified.<br /><br />" +
                            @"This might result in a rate limit being reached which you can check using the {0} table. Note that these 900 calls per 15 minutes are also shared with the {1} table.", TABLE_Post_UserLookupById_Info, TABLE_UserLookup))
                        .SetTags(new[] { "Common Tables" });
        var postTableUserLookupById = new TableDefinition(TABLE_Post_UserLookupById_Info, "Post_UserLookupById_Info (Beta)")
                .AsRequired(pRequestStamp)
                .SetNotes(@"Returns info about the call made to UserLookupById with the " + pRequestStamp.Key +
                        " parameter, for example whether the call was rate limited and the cursor to retrieve the next set of results.<br /><br />" +
                        @"This should be called after the UserLookupById table with the same request stamp parameter.")
                .SetTags(new[] { "Common Tables" });
        postTableIdUserLookup.AddLinkedTable(postTableUserLookupById);


        tables
            .AddTableDefinition("Mentions")
                .AsRequired(pOauthToken)
                .AsOptional(pSinceId, pMaxId, this.pIgnoreRateLimitErrors)
                .SetNotes(String.Format(@"Uses {0} to return up to the 800 most recent mentions (tweets containing a user's @screen_name) for the authenticating user. ", this.buildLink(string.Format("{0}/tweets/timelines/api-reference/get-statuses-mentions_timeline", this.rootDocLink), "this")) +
                        @"Each request to the API can return up to 200 results and 75 of these requests per rate limit window (15 minutes).")
                .SetTags(new[] { "Common Tables" })
                .SetColumns(SELS_Mentions);

        tables
            .AddTableDefinition("RetweetsOfMe")
                .AsRequired(pOauthToken)
                .AsOptional(pSinceId, this.pIgnoreRateLimitErrors)
                .SetNotes(String.Format(@"Uses {0} to return the most recent tweets authored by the authenticating user that have recently been retweeted by others. ", this.buildLink(string.Format("{0}/tweets/post-and-engage/api-reference/get-statuses-retweets_of_me", this.rootDocLink), "this")) +
                        @"You can make 75 of these requests per rate limit window (15 minutes).")
                .SetTags(new[] { "Common Tables" });

        // Exactly one of screen name or user ID. TweakQueryStringParameters drops userId when both
        // arrive.
        tables
            .AddTableDefinition("Followers")
                .AddParameterSets(
                    ParameterSetCreator.Required(pOauthToken),
                    ParameterSetCreator.ExactlyOneOf(pUserScreenName, pUserId))
                .SetTags(new[] { "Common Tables" })
                .SetNotes(String.Format(@"Uses {0} to return a collection of users following the specified user.<br /><br />", this.buildLink(string.Format("{0}/accounts-and-users/follow-search-get-users/api-reference/get-followers-list", this.rootDocLink), "this")) +
                        @"In the background, the connector can make up to 15 API calls per 15 minute window, each of which can return up to 200 users.");
        // Registers the table so that TweakQueryStringParameters applies to it.
        this.tablesWhichRemoveUserIdIfUserNameSpecified.Add("Followers");

        var tableFriendIds = new TableDefinition(TABLE_FriendIds)
            .AddParameterSets(
                ParameterSetCreator.Required(pOauthToken),
                ParameterSetCreator.ExactlyOneOf(pUserScreenName, pUserId),
                ParameterSetCreator.Optional(pCursor, pRequestStamp))
            .SetNotes(String.Format(@"Uses {0} to return a collection of user IDs for every user the specified user is following. 15 APIs calls can be made for this resource per 15 minute window and each response can contain up to 5000 IDs.<br /><br />You can use the ", this.buildLink(string.Format("{0}/accounts-and-users/follow-search-get-users/api-reference/get-friends-ids", this.rootDocLink), "this")) +
                    @"Post_FriendIds_Info table after calling this with a requestStamp to establish if this call was rate limited and what cursor value to pick up with on the next reload.")
            .SetTags(new[] { "Common Tables" });
        this.tablesWhichRemoveUserIdIfUserNameSpecified.Add(TABLE_FriendIds);

        var tableFollowerIds = new TableDefinition(TABLE_FollowerIds)
            .AddParameterSets(
                ParameterSetCreator.Required(pOauthToken),
                ParameterSetCreator.ExactlyOneOf(pUserScreenName, pUserId),
                ParameterSetCreator.Optional(pCursor, pRequestStamp)
            )
            .SetNotes(String.Format(@"Uses {0} to return a collection of user IDs for every user following the specified user. 15 APIs calls can be made for this resource per 15 minute window and each response can contain up to 5000 IDs.<br /><br />You can use the ", this.buildLink(string.Format("{0}/accounts-and-users/follow-search-get-users/api-reference/get-followers-ids", this.rootDocLink), "this")) +
                    @"Post_FollowerIds_Info table after calling this with a requestStamp to establish if this call was rate limited and what cursor value to pick up with on the next reload.")
            .SetTags(new[] { "Common Tables" });
        this.tablesWhichRemoveUserIdIfUserNameSpecified.Add(TABLE_FollowerIds);


        var tbl_Post_FriendIds_Info = new TableDefinition(TABLE_Post_FriendIds_Info, "Post_FriendIds_Info (Beta)")
                .AsRequired(pRequestStamp)
                .SetNotes(@"Returns info about the call made to FriendIds with the " + pRequestStamp.Key +
                        " parameter, for example whether the call was rate limited and the cursor to retrieve the next set of results.<br /><br />" +
                        @"This should be called after the FriendIds table with the same request stamp parameter.")
                .SetTags(new[] { "Common Tables" });

        var tbl_Post_FollowerIds_Info = new TableDefinition(TABLE_Post_FollowerIds_Info, "Post_FollowerIds_Info (Beta)")
                .AsRequired(pRequestStamp)
                .SetNotes(@"Returns info about the call made to FollowerIds with the " + pRequestStamp.Key +
                        " parameter, for example whether the call was rate limited and the cursor to retrieve the next set of results.<br /><br />" +
                        @"This should be called after the FollowerIds table with the same request stamp parameter.")
                .SetTags(new[] { "Common Tables" });

        // Extra requirements tie each Post_*_Info table to the stamp parameter and tie the ids
        // tables to their own parameter sets.
        tbl_Post_FollowerIds_Info.SpecialTableRequirements.Add(eSpecialTableRequirement.MustHaveParameterInAllParameterSets);
        tbl_Post_FriendIds_Info.SpecialTableRequirements.Add(eSpecialTableRequirement.MustHaveParameterInAllParameterSets);

        tableFriendIds.AddLinkedTable(tbl_Post_FriendIds_Info);
        tableFollowerIds.AddLinkedTable(tbl_Post_FollowerIds_Info);
        tableFriendIds.SpecialTableRequirements.Add(eSpecialTableRequirement.MustHaveSameParameterSetsAsSelf);
        tableFollowerIds.SpecialTableRequirements.Add(eSpecialTableRequirement.MustHaveSameParameterSetsAsSelf);

        // The ids tables are added to the set only after their links and requirements are
        // configured.
        tables.AddTableDefinition(tableFollowerIds);
        tables.AddTableDefinition(tableFriendIds);

        tables
            .AddTableDefinition("Following")
                .AddParameterSets(
                    ParameterSetCreator.Required(pOauthToken),
                    ParameterSetCreator.ExactlyOneOf(pUserScreenName, pUserId))
                .SetTags(new[] { "Common Tables" })
                .SetNotes(String.Format(@"Uses {0} to return a collection of users the specified user is following (otherwise known as their ""friends"").<br /><br />", this.buildLink(string.Format("{0}/accounts-and-users/follow-search-get-users/api-reference/get-friends-list", this.rootDocLink), "this")) +
                        @"In the background the connector can make up to 15 API calls per 15 minute window, each of which can return up to 200 users.");
        this.tablesWhichRemoveUserIdIfUserNameSpecified.Add("Following");


        tables
            .AddTableDefinition("UserTimeline")
                .AsRequired(pOauthToken)
                .AsExactlyOneOf(pUserScreenName, pUserId)
                .AsOptional(pSinceId, pMaxId, this.pMaxNumUserTimelinePages, this.pIgnoreRateLimitErrors)
                .SetNotes(String.Format(@"Uses {0} to return up to the 3200 most recent Tweets posted by the user indicated by the username parameter. ", this.buildLink(string.Format("{0}/tweets/timelines/api-reference/get-statuses-user_timeline", this.rootDocLink), "this")) +
                        @"Each request to the API can return up to 200 results and 900 of these requests per rate limit window (15 minutes).")
                .SetTags(new[] { "Common Tables" });


        tables
            .AddTableDefinition("HomeTimeline")
                .AsRequired(pOauthToken)
                .AsOptional(pSinceId, pMaxId)
                .SetNotes(String.Format(@"Uses {0} to return up to the 800 most recent Tweets posted by the authenticated user. ", this.buildLink(string.Format("{0}/tweets/timelines/api-reference/get-statuses-home_timeline", this.rootDocLink), "this")) +
                        @"Each request to the API can return up to 200 results and 15 of these requests per rate limit window (15 minutes).")
                .SetTags(new[] { "Common Tables" });


        tables
            .AddTableDefinition("DirectMessagesSent")
                .AsRequired(pOauthToken)
                .AsOptional(pSinceId, pMaxId, this.pIgnoreRateLimitErrors)
                .SetNotes(String.Format(@"Uses {0} to return the 20 most recent direct messages sent by the authenticating user. ", this.buildLink(string.Format("{0}/direct-messages/sending-and-receiving/api-reference/get-messages", this.rootDocLink), "this")) +
                        @"Includes detailed information about the sender and recipient user. You can make 15 of these requests per rate limit window (15 minutes).")
                .SetTags(new[] { "Advanced Tables" });
        tables
            .AddTableDefinition("DirectMessagesReceived")
                .AsRequired(pOauthToken)
                .AsOptional(pSinceId, pMaxId, this.pIgnoreRateLimitErrors)
                .SetNotes(String.Format(@"Uses {0} to return the 20 most recent direct messages sent to the authenticating user. ", this.buildLink(string.Format("{0}/direct-messages/sending-and-receiving/api-reference/get-messages", this.rootDocLink), "this")) + 
                            @"Includes detailed information about the sender and recipient user. You can make 15 of these requests per rate limit window (15 minutes).")
                .SetTags(new[] { "Advanced Tables" });

        tables
            .AddTableDefinition("Favorites")
                .AsRequired(pOauthToken)
                .AsOptional(pUserScreenName, pSinceId, pMaxId, this.pIgnoreRateLimitErrors)
                .SetNotes(String.Format(@"Uses {0} to return a collection of the Tweets favourited (liked) by the authenticated or other user (if specified). ", this.buildLink(string.Format("{0}/tweets/post-and-engage/api-reference/get-favorites-list", this.rootDocLink), "this")) +
                            @"Returns up to 200 Tweets. You can make 75 of these requests are permitted per rate limit window (15 minutes).")
                .SetTags(new[] { "Common Tables" });


        // The trend tables take only the token plus their own location inputs, and each makes a
        // single request.
        tables
            .AddTableDefinition("LocationsWithTrends")
                .AddParameterSets(
                    ParameterSetCreator.Required(pOauthToken))
                .SetNotes(String.Format(@"Uses {0} to return the locations that Twitter has trending topic information for. The response is a collection of locations that encode the location's ", this.buildLink(string.Format("{0}/trends/locations-with-trending-topics/api-reference/get-trends-available", this.rootDocLink), "this")) +
                        String.Format(@"{0} and some other human-readable information such as a canonical name ", this.buildLink("https://developer.yahoo.com/geo/geoplanet/", "WOEID")) +
                        @"and country the location belongs in.<br /><br />You can make 75 of these requests per rate limit window (15 minutes).")
                .SetTags(new[] { "GEO" });

        tables
            .AddTableDefinition("TrendsNearLocation")
                .AddParameterSets(
                    ParameterSetCreator.Required(pOauthToken, pLat, pLong))
                .SetNotes(String.Format(@"Uses {0} to return the locations that Twitter has trending topic information for, closest to a specified location. The response is a ", this.buildLink(string.Format("{0}/trends/locations-with-trending-topics/api-reference/get-trends-closest", this.rootDocLink), "this")) +
                        @"collection of locations that encode the location's WOEID and some other human-readable information such as a canonical name and country the " +
                            String.Format("location belongs in.<br /><br />A WOEID is a {0}.<br /><br />", this.buildLink("https://developer.yahoo.com/geo/geoplanet/", "Yahoo! Where On Earth ID"))  +
                            @"You can make 75 of these requests per rate limit window (15 minutes).")
                .SetTags(new[] { "GEO" });

        tables
            .AddTableDefinition("TrendsForPlace")
                .AddParameterSets(
                    ParameterSetCreator.Required(pOauthToken, pWOEID))
                .SetNotes(
                String.Format(@"Uses {0} to return the top 10 trending topics for a specific {1}, ", this.buildLink(string.Format("{0}/trends/trends-for-location/api-reference/get-trends-place", this.rootDocLink), "this"), this.buildLink("https://developer.yahoo.com/geo/geoplanet/", "WOEID")) +
                        @"if trending information is available for it.<br /><br/>You can make 75 of these requests per rate limit window (15 minutes). This information is cached for 5 minutes, requesting more frequently than that will not return any more data, and will count against your rate limit usage.")
                .SetTags(new[] { "GEO" });

        // Raw table. customRequest writes the XML form of the reply instead of rows.
        tables
            .AddTableDefinition("CustomRequest")
                .AddParameterSets(
                ParameterSetCreator.Required(pOauthToken, pCustomRequest))
            .SetNotes(String.Format(@"Make any custom request to the Twitter REST API Version 1.1. See the {0} for more information.", this.buildLink(string.Format("{0}", this.rootDocLink), "this")))
            .SetIsRaw(TableDefinition.eRawDataType.XMLOutput).SetTags(new[] { "Advanced Tables" });
    }

    /// <summary>
    /// Entry point for each table request. It copies the parameters into Inputs, checks the OAuth
    /// token, picks a page size and calls the writer for r.TableName. Table names are matched
    /// exactly, and an unknown name throws APIConnectorUnsupportedTableException.
    /// </summary>
    public override void onRequestTable(RequestPackage r)
    {
        var i = new Inputs();
        // The parameter objects are instance fields shared across requests. Reading them inside
        // this callback ties the copied values to the validation done for this request r.
        tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
        {
            i.token = this.pOauthToken.Token;
            i.tokenSecret = this.pOauthToken.TokenSecret;

            i.userName = this.pUserScreenName.CurrentValue;
            i.userNames = this.pUserScreenNames.CurrentValue;
            i.userIds = this.pUserIds.CurrentValue;
            i.userId = this.pUserId.CurrentValue;

            i.tweetId = this.pTweetIds.CurrentValue;
            i.maxCacheAgeInHours = this.pMaxCacheAgeInHours.CurrentValueAsInt().Value;
            i.searchTerm = this.pSearchTerm.CurrentValue;

            i.since_id = this.pSinceId.CurrentValue;
            i.max_id = this.pMaxId.CurrentValue;

            i.urlPartAfterRootUrl = this.pCustomRequest.CurrentValue;

            i.maxNumSearchPages = this.pMaxNumberOfSearchPages.CurrentValueAsInt().Value;
            i.maxNumUserTimelinePages = this.pMaxNumUserTimelinePages.CurrentValueAsInt().Value;

            i.lang = this.pLang.CurrentValue;
            i.geocode = this.pGeoCode.CurrentValue;
            i.cursor = this.pCursor.CurrentValue;
            i.stamp = this.pRequestStamp.CurrentValue;

            i.lon = this.pLong.CurrentValueAsDouble();
            i.lat = this.pLat.CurrentValueAsDouble();
            i.woeid = this.pWOEID.CurrentValue;

            i.ignoreRateLimitErrors = pIgnoreRateLimitErrors.CurrentValueAsBool();
        });

        // A missing token or secret fails any table that takes the OAuth parameter, except
        // CanAuthenticate, which writes a false row instead. Tables without that parameter are not
        // checked here.
        var validToken = !string.IsNullOrEmpty(i.token) && !string.IsNullOrEmpty(i.tokenSecret);
        if (!validToken)
        {
            if (tableSet.ContainsTableAndParameter(r.TableName, pOauthToken))
            {
                this.HostServices.AttemptToShowUserBalloon(Name + " not authenticated.");
                if (!r.TableName.EXT_AreSameLetters("CanAuthenticate", true))
                {
                    throw new APIConnectorException("No token or tokenSecret found for " + this.Name, this);
                }
            }
        }

        // In preview while IsRunningIntegratedInSense is true, it returns
        // CONSTS.SENSE_PREVIEW_ROW_LIMIT in place of the default page size. Otherwise it returns
        // the default, for example 200 or 100. Only the page size changes; paging still runs.
        Func<int, int> UseSenseLimitIfNeeded = (defaultValue) =>
        {
            if (this.HostServices.Environment.IsRunningIntegratedInSense 
            && r.Environment == eEnvironment.Preview)
                return CONSTS.SENSE_PREVIEW_ROW_LIMIT;
            else
                return defaultValue;
        };

        // Shared query for HomeTimeline, RetweetsOfMe and both direct-message tables.
        // processTimeLine adds since_id and max_id to this dictionary.
        var getParams = new Dictionary<string, string>() { { "count", UseSenseLimitIfNeeded(200).ToString() } };

        switch (r.TableName)
        {
            case "CanAuthenticate":
                // Times a verify_credentials call. Any failure becomes a false row carrying the
                // parsed web error summary, or the exception message, instead of throwing.
                using (DataTable dt = this.schemaCanAuthenticate.CreateDataTable())
                {
                    if (!validToken)
                    {
                        dt.Rows.Add(false, "No token or tokenSecret found.",0);
                    }
                    else
                    {
                        var sw = Stopwatch.StartNew();
                        try
                        {
                            var res = this._httpAPI.EXT_GET(string.Format("{0}/account/verify_credentials.json", this.ROOT_URL), i
                                , Connector_Services.TrackingInfo.Table(r.TableName));
                            sw.Stop();
                            dt.Rows.Add(true, "NA", sw.ElapsedMilliseconds);
                        }
                        catch (Exception ex)
                        {
                            sw.Stop();
                            var wd = WebExceptionDetails.FindAndParseWebException(ex);
                            if (wd == null)
                                dt.Rows.Add(false, ex.Message, sw.ElapsedMilliseconds);
                            else
                                dt.Rows.Add(false, wd.GetAsSummaryString(", ", excludeHelpUrl: false), sw.ElapsedMilliseconds);
                        }
                    }
                    r.WriteSingle(dt);
                }
                break;
            case "Search":
                {
                    writeSearchTable(r, i, SELS_Search_Simple, UseSenseLimitIfNeeded(100));
                    break;
                }
            case "SearchAdvanced":
                {
                    writeSearchTable(r, i, SELS_Search_Advanced, UseSenseLimitIfNeeded(100));
                    break;
                }
            case "UserSearch":
                {
                    writeUserSearchTable(r, i);
                    break;
                }

            case "RateLimit":
                {
                    writeRateLimit(r, i);
                    break;
                }

            case "Favorites":
                {
                    // The screen name is optional; without it the authenticated user's favourites
                    // are read. 800 only sets the progress maximum, and no call cap is passed.
                    string url = ROOT_URL + "/favorites/list.json";

                    var reqParams = new Dictionary<string, string>();
                    if (!string.IsNullOrWhiteSpace(i.userName))
                        reqParams.Add("screen_name", i.userName);
                    reqParams.Add("count",UseSenseLimitIfNeeded(200).ToString());

                    processTimeLine(r, r.TableName, url, reqParams, 800, i, SELS_Favs);

                    break;
                }
            case "TweetLookup":
                {
                    writeTweetLookupTable(r, i); break;
                }
            case "Followers":
                {
                    writeFollowersOrFollowing(r, i,true); break;
                }
            case "Following":
                {
                    writeFollowersOrFollowing(r, i, false); break;
                }
            // FollowerIds and FriendIds share one writer, with the flag choosing the endpoint and
            // the post-info table.
            case TABLE_FollowerIds:
                {
                    writeFriendsFollowerFriendIds(r, i, true);
                    break;
                }
            case TABLE_FriendIds:
                {
                    writeFriendsFollowerFriendIds(r, i, false);
                    break;
                }
            // Writes the row stored under this stamp by an earlier FollowerIds request.
            case TABLE_Post_FollowerIds_Info:
                {
                    _postResponseTables.WriteTable(r, i.stamp, TABLE_Post_FollowerIds_Info);
                    break;
                }
            case TABLE_Post_FriendIds_Info:
                {
                    _postResponseTables.WriteTable(r, i.stamp, TABLE_Post_FriendIds_Info);
                    break;
                }
            case TABLE_UserLookup:
                {
                    writeUserLookupTable(r, i, i.userNames, false);
                    break;
                }
            case TABLE_UserLookupById:
                {
                    writeUserLookupTable(r, i, i.userIds, true);
                    break;
                }
            // Both user lookup post-info tables are stored under their own table name, so
            // r.TableName works as the key.
            case TABLE_Post_UserLookup_Info:
            case TABLE_Post_UserLookupById_Info:
                {
                    _postResponseTables.WriteTable(r, i.stamp, r.TableName);
                    break;
                }
            case "Mentions":
                {
                    // Its own dictionary, because Mentions also sends include_entities.
                    var getParams2 = new Dictionary<string, string>();
                    getParams2.Add("include_entities", "true");
                    getParams2.Add("count", UseSenseLimitIfNeeded(200).ToString());
                    processTimeLine(r, r.TableName, ROOT_URL + "/statuses/mentions_timeline.json", getParams2, 800, i,SELS_Mentions);
                    break;
                }
            case "UserTimeline":
                {
                    writeUserTimelineTable(r, i, UseSenseLimitIfNeeded(200));
                    break;
                }
            case "HomeTimeline":
                {
                    processTimeLine(r, r.TableName, ROOT_URL + "/statuses/home_timeline.json", getParams, 800, i, SELS_HomeTimeline);
                    break;
                }
            case "RetweetsOfMe":
                {
                    // Passing null as the maximum makes the progress message show only the running
                    // tweet count.
                    processTimeLine(r, r.TableName, ROOT_URL + "/statuses/retweets_of_me.json", getParams, null, i,SELS_RetweetsOfMe);
                    break;
                }
            case "DirectMessagesReceived":
                {
                    processTimeLine(r, r.TableName, ROOT_URL + "/direct_messages.json", getParams, 800, i,SELS_DMs);
                    break;
                }
            case "DirectMessagesSent":
                {
                    processTimeLine(r, r.TableName, ROOT_URL + "/direct_messages/sent.json", getParams, 800, i,SELS_DMs);
                    break;
                }
            case "TrendsNearLocation":
                {
                    // Both coordinates are checked here because writeTrendsNearLocation reads
                    // Value without checking.
                    if (!i.lat.HasValue)
                        throw new APIConnectorException("No lat value supplied.", this);
                    if (!i.lon.HasValue)
                        throw new APIConnectorException("No lon value supplied.", this);

                    writeTrendsNearLocation(r, i);
                    break;
                }
            case "TrendsForPlace":
                {
                    writeTrendsForPlace(r, i);
                    break;
                }
            case "LocationsWithTrends":
                {
                    writeLocationsWithTrends(r, i);
                    break;
                }
            case "CustomRequest":
                {
                    customRequest(r, i);
                    break;
                }
            default: throw new APIConnectorUnsupportedTableException(this,r.TableName);
        }
    }

    /// <summary>
    /// Returns each trimmed comma-separated entry that does not parse as a ulong. For example, '12,
    /// x,34' gives ['x']. '-5' is returned too, and so is an empty entry from a trailing comma or
    /// empty input.
    /// </summary>
    public static List<string> GetNonIntegerValues(string input)
    {
        return input.Split(new[] { ',' }).Select(a => a.Trim()).Where(a =>
            {
                ulong res;
                return !ulong.TryParse(a, out res);
            }).ToList();
    }

    /// <summary>
    /// Normalises the path so that both a full URL under ROOT_URL and a bare path work. ROOT_URL
    /// followed by '/account/settings.json' and plain 'account/settings.json' both become
    /// '/account/settings.json'. A query parameter verb=post, in any case, sends a POST with an
    /// empty parameter dictionary; otherwise a GET is sent. The reply is wrapped under RawResponse
    /// and written raw as XML.
    /// </summary>
    private void customRequest(RequestPackage r, Inputs i)
    {
        string json = "";
        var reqParams = new Dictionary<string, string>();

        if (i.urlPartAfterRootUrl.StartsWith(ROOT_URL, StringComparison.CurrentCultureIgnoreCase))
            i.urlPartAfterRootUrl = i.urlPartAfterRootUrl.Substring(ROOT_URL.Length, i.urlPartAfterRootUrl.Length - ROOT_URL.Length);
        if (!i.urlPartAfterRootUrl.StartsWith("/"))
            i.urlPartAfterRootUrl = string.Format("/{0}", i.urlPartAfterRootUrl);

        if ((r.QueryParams!=null) && (r.QueryParams["verb"].EXT_AreSameLetters("post", ignoreCase: true)))
            json = _httpAPI.EXT_POST(ROOT_URL + i.urlPartAfterRootUrl, reqParams, i, Connector_Services.TrackingInfo.Table(r.TableName));
        else
            json = _httpAPI.EXT_GET(ROOT_URL + i.urlPartAfterRootUrl, i,Connector_Services.TrackingInfo.Table(r.TableName));

        var doc = DataHelper.ConvertJsonToXml("{RawResponse:" + json + "}");
        r.WriteRAW(doc.OuterXml, RequestPackage.eCommonRawForm.XMLorJSON);
    }

    /// <summary>
    /// Creates a table from the selector list and writes it, so the host gets the expected columns
    /// even when there is no data.
    /// </summary>
    public void WriteZeroRows(RequestPackage r, List<Selector> sels)
    {
        using (var dt = DataHelper.CreateDataTable(sels, false))
        {
            r.Write(dt);
        }
    }

    /// <summary>
    /// Generic max_id paging for the timeline endpoints. It fetches a page and writes the tweets
    /// not seen before, matched by id_str. It then asks for tweets older than the lowest ID
    /// received by setting max_id to that ID minus 1. It stops on an empty page, cancellation,
    /// reaching maxNumAPICalls, or a page whose lowest ID is at or below since_id. queryParams is
    /// changed in place.
    /// </summary>
    private void processTimeLine(
         RequestPackage r,
         string tblName,
         string rootUrl, 
         IDictionary<string, string> queryParams,
         int? maxNumResultsForProgress,
         Inputs i,
         List<Selector> sels,
         int? maxNumAPICalls = null,
         IRetryWebRequestStrategy retry=null)

    {
        string url = rootUrl;

        // Add is used rather than the indexer, so queryParams must not already contain since_id or
        // max_id, or Add throws. The callers shown pass dictionaries without them.
        if (!string.IsNullOrWhiteSpace(i.since_id))
            queryParams.Add("since_id", i.since_id);

        if (!string.IsNullOrWhiteSpace(i.max_id))
            queryParams.Add("max_id", i.max_id);

        int noApiCalls = 0;
        int tweetsFound = 0;
        int pageNo = 1;

        // Makes one request, or at most two when a retry strategy is given, and returns the
        // elements under DATA/DATA, one per tweet. An ignored rate limit returns an empty list,
        // which the caller treats as the end of the data.
        Func<int, string, List<XmlNode>> getNodes = (currentPage, currentUrl) =>
        {
            var startTime = Stopwatch.StartNew();
            string json = "";
            try
            {
                // The stopwatch started for this page is passed to ShouldRetry as the elapsed time
                // since the first attempt began.
                json = _httpAPI.EXT_GET(currentUrl, queryParams, i, Connector_Services.TrackingInfo.TablePageAndAttempt(tblName, currentPage, "Attempt 1"));
            }
            catch (Exception ex)
            {
                var isRateLimited = RateLimitError.IsRateLimitEx(ex);
                if (isRateLimited && i.ignoreRateLimitErrors)
                {
                    this.Logger.Warn(this,
                        string.Format("Rate limited but {0} set to true so this will be silently ignored. Returning empty node set.", pIgnoreRateLimitErrors.Key));

                    return Enumerable.Empty<XmlNode>().ToList();
                }
                else if (isRateLimited)
                {
                    Logger.Error(this, ex, string.Format("{0} rate limited on page {1}.", r.TableName, currentPage));
                    throw;
                }
                else if (retry != null)
                {
                    if (retry.ShouldRetry(startTime.Elapsed, ex))
                    {
                        try
                        {
                            json = _httpAPI.EXT_GET(currentUrl, queryParams, i, Connector_Services.TrackingInfo.TablePageAndAttempt(tblName, currentPage, "Attempt 2"));
                        }
                        catch (Exception ex2)
                        {
                            if (RateLimitError.IsRateLimitEx(ex2) && i.ignoreRateLimitErrors)
                            {
                                this.Logger.Warn(
                                    this,
                                    string.Format("Rate limited but {0} set to true so this will be silently ignored. Returning empty node set.",
                                    pIgnoreRateLimitErrors.Key));
                                return Enumerable.Empty<XmlNode>().ToList();
                            }
                            else
                            {
                                throw;
                            }
                        }
                        finally
                        {
                            // Counts the second attempt, while the outer finally counts the first.
                            // A retried page therefore adds 2 to noApiCalls toward maxNumAPICalls.
                            noApiCalls++;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                noApiCalls++;
            }
            // The doubled braces produce '{DATA: <json> }', so the reply's tweet array is found at
            // DATA/DATA.
            var nodes = Enumerable.Cast<XmlNode>(DataHelper.ConvertJsonToXml(string.Format("{{DATA: {0} }}", json)).SelectNodes("DATA/DATA")).ToList();
            Logger.Trace(this, string.Format("{0} nodes returned.", nodes.Count));
            return nodes;
        };

        // One tracker lives across all pages, so a tweet returned on two pages is written once.
        APIConnectorInterfaces.Interfaces.IDuplicateXmlNodeTracker duplicateXmlNodeTracker = new DuplicateXmlNodeTracker("id_str");

        List<XmlNode> nodes = getNodes(pageNo, url);
        // An empty first page writes an empty table with the columns, and the loop below then does
        // not run.
        if (!nodes.Any())
            WriteZeroRows(r, sels);

        while (nodes.Count > 0)
        {
            IList<XmlNode> uniqueNodes = duplicateXmlNodeTracker.GetUniques(nodes);
            tweetsFound += uniqueNodes.Count;

            // Computed over all nodes of the page, duplicates included, so paging moves on even
            // when every tweet was already seen. ulong is used because tweet IDs exceed the int
            // range and id_str holds the full value.
            ulong lowestIdentReceivedOnBlock =
                nodes
                .Select((n) => n["id_str"].InnerText)
                .Select((s) => ulong.Parse(s))
                .ToList()
                .Min();
            ulong lowestIdentCritForLoop = 0;
            if (!string.IsNullOrWhiteSpace(i.since_id))
                lowestIdentCritForLoop = ulong.Parse(i.since_id.Trim());

            // Without since_id the bound is 0, so this triggers only for ID 0. With since_id 500
            // and a page whose lowest ID is 480, the loop stops here before that page is written.
            if (lowestIdentReceivedOnBlock <= lowestIdentCritForLoop)
            {
                Logger.Trace(this, @"All results retrieved on first page.");
                break;
            }

            using (var dt = DataHelper.ConvertToDataTable(uniqueNodes, cols: sels))
                r.Write(dt);

            string progressMessage =
                maxNumResultsForProgress != null ?
                    String.Format("Retrieved {0} Tweets of maximum {1}", tweetsFound, maxNumResultsForProgress) :
                    String.Format("Retrieved {0} Tweets", tweetsFound);

            r.Progress.Set(maxNumResultsForProgress!=null ? maxNumResultsForProgress.Value :  0 , tweetsFound, progressMessage);

            if (r.Progress.Cancelled)
                break;

            // Checked after the page is written. With maxNumAPICalls 16, paging stops after the
            // call that brings the count to 16, and a retried call counts as two.
            if (maxNumAPICalls != null && noApiCalls >= maxNumAPICalls)
                break;

            pageNo++;

            // A lowest ID of 1000 on this page gives max_id 999 for the next request. The next
            // page then holds only older tweets and does not repeat the boundary tweet.
            queryParams["max_id"] = (lowestIdentReceivedOnBlock - 1).ToString();
            if (!string.IsNullOrWhiteSpace(i.since_id))
                queryParams["since_id"] = i.since_id;

            if (r.Progress.Cancelled)
                // Have to make this check here or there is a chance it could go around the loop again - value of tweets found unchanged
                // so just returns the same data again
                break;

            // Fetches with rootUrl, which holds the same value as url here.
            nodes = getNodes(pageNo, rootUrl);
            if (!nodes.Any())
                break;
        }
    }

    public override IEnumerable<UsefulLink> GetAPIStatusPage()
    {
        return Enumerable.Empty<UsefulLink>();
    }

    public override IEnumerable<UsefulLink> GetAPIDocs()
    {
        // A single docs link pointing at rootDocLink.
        return UsefulLink.Single("API Docs", string.Format("{0}", this.rootDocLink));
    }

    public override IEnumerable<UsefulLink> GetAPITermsOfUse()
    {
        return new List<UsefulLink>()
        {
            new UsefulLink("Terms of Use","https://developer.twitter.com/en/developer-terms",""),
            new UsefulLink("Developer Agreement & Policy, Twitter Developer Agreement","https://developer.twitter.com/en/developer-terms/agreement-and-policy",""),
            new UsefulLink("Developer Agreement","https://developer.twitter.com/en/developer-terms/agreement",""),
            new UsefulLink("Developer Policy","https://developer.twitter.com/en/developer-terms/policy","")
        };
    }

    public override string GetRevokeAccessURL()
    {
        return "https://twitter.com/settings/applications";
    }

    /// <summary>
    /// Combines the HTTP endpoints that the OAuth1 implementation needs with a wildcard for every
    /// path under ROOT_URL. It needs _oauth1Implementation, so PopulateTableSet must have run
    /// first.
    /// </summary>
    public override Connector_Interfaces.IRequiredPermissions GetRequiredPermissions()
    {
		return new Connector_Interfaces.SimpleRequiredPermissionsList(_oauth1Implementation.GetRequiredHTTPEndpoints().ToArray()).AddIfNotPresent(
            new[]{string.Format("{0}/*",ROOT_URL) });
    }

    public override Connector_Interfaces.ePriceBand GetPriceBand()
    {
        return Connector_Interfaces.ePriceBand.AAA;
    }
}
