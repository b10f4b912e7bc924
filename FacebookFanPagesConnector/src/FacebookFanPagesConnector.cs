/*
 * Exposes Facebook Graph API users, pages, feeds, likes and comments as tables. PopulateTableSet
 * sets up the OAuth2 client, the request helper, every parameter and every table definition. It
 * must run before onRequestTable, MakeRequest or GetRequiredPermissions, because those read the
 * fields it sets. onRequestTable copies validated parameter values into an Inputs object, checks
 * that an access token is present, builds a URL for the requested table and hands it to one of two
 * writers. writeSingleTable handles single objects and can cache the raw JSON; WriteLoopedTable
 * follows paging links. Both send every HTTP call through MakeRequest, which holds a static
 * throttler that all instances share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using APIConnectorInterfaces.SynchronisationAndThrottling;

/// <summary>
/// Turns each table request into one or more Graph API GETs and writes the JSON responses,
/// converted to XML, as data tables.
/// </summary>
public class FacebookFanPagesConnector : APIConnectorBase
{
    /// <summary>
    /// Holds one request's parameter values. onRequestTable fills it inside the validation
    /// callback, so the rest of the request reads these fields instead of the shared parameter
    /// objects.
    /// </summary>
    class Inputs
    {
        internal string accessToken;
        internal string userId;
        internal string pageOrGroupId;
        internal string eventId;
        internal string groupId;
        internal string objectId;
		internal string postId;
        internal DateTime? startDate;
        internal int? maxResults;
        internal int? maxFeedResults;
        internal int? maxAPICallsPerSecond;
        internal eObjectType? objectType;
    }
    
    /// <summary>
    /// Auto tells UserOrPage to read the type from cache or to guess it. The member names are also
    /// the list values for pObjectType and the strings saved in and parsed back from the cache.
    /// </summary>
    enum eObjectType
    {
        Auto,
        User,
        Page
    }
    
    public static readonly string API_VERSION = "v2.8";
    /// <summary>
    /// The root ends in a slash, so each URL builder just appends an object ID and an optional
    /// path. For example, ID "123" with "/likes" gives the root followed by "123/likes".
    /// </summary>
    static readonly string API_ROOT = "https://graph.facebook.com/" + API_VERSION + "/";

    /// <summary>
    /// Cache entries older than this are deleted just before they are read, both in
    /// writeSingleTable and in the UserOrPage type lookup.
    /// </summary>
    static readonly TimeSpan MAX_CACHE_AGE = TimeSpan.FromHours(12);

    /// <summary>
    /// Appended to the Type and UserInfo cache keys. Changing it means entries saved under the old
    /// keys are no longer found.
    /// </summary>
    const string CACHE_VERSION_POSTFIX = "_C2";

    public override string Name { get { return "Garvovex Facebook Fan Pages & Groups Connector"; } }
    public override string HelpUrl { get { return ConvertHelpIdToURL("helpid:Facebook_fan_pages_connector"); } }
    public override string APIVersion { get { return "2.8"; } }

    public override DateTime? SunsetDate {  get { return new DateTime(2019, 4, 18); } }

    public override bool NeedCache { get { return true; } }

    /// <summary>
    /// The same array defines the CanAuthenticate columns and builds its table in
    /// WriteAuthCheckTable, so every row added there must give exactly these two values in this
    /// order.
    /// </summary>
    static readonly string[] AUTH_COLUMNS = { "authenticated", "error_message" };

    const int DEFAULT_MAX_ITEMS_PER_REQUEST = 100;
    /// <summary>
    /// Every parameter is created with this mode; whether a table requires a parameter comes from
    /// AsRequired or AsOptional on that table.
    /// </summary>
    const eInputParameterMode DEFAULT_PARAMETER_MODE = eInputParameterMode.Optional;

    /// <summary>
    /// Static, so all connector instances share it. It is built with a count of 5, and MakeRequest
    /// waits on it before every call and releases it afterwards.
    /// </summary>
    static readonly ISynchronisationPrimitive maxConcurrentCallThrottler = new SemaphoreSynchronisationPrimitive(5, "FacebookFanPagesConnector");

    /// <summary>
    /// Assigned in PopulateTableSet; MakeRequest and GetRequiredPermissions dereference these
    /// fields, so that method must have run first.
    /// </summary>
    IOAuth2Implementation _oauth2;
    IOAuth2APIHelper _oauth2APIHelper;

    ParameterOAuth2Token pOAuth2;
    ParameterSimple pUserId;
    ParameterSimple pPageOrGroupId;
    ParameterSimple pEventId;
    ParameterSimple pGroupId;
    ParameterSimple pObjectId;
	ParameterSimple pStartDate;
    ParameterSimple pMaxResults;
    ParameterSimple pMaxFeedResults;
    ParameterSimple pMaxAPICallsPerSecond;
    ParameterSimple pObjectType;
    ParameterSimple pPostId;

    /// <summary>
    /// Builds the OAuth2 client, the request helper, the parameters and the tables. It sets the
    /// instance fields that every later request depends on.
    /// </summary>
    protected override void PopulateTableSet(TableSet ts)
    {
        string[] scopes = { "public_profile" };

        // Stays null unless the external config has a Parameters node with a maxFeedResults entry.
        // The null-conditional cuts the chain short when that entry is missing.
        int? xmlMaxFeedResults = null;
        var ext = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);
        if (ext.Config != null)
        {
        	var parameters = ext.Config["Parameters"];
        	xmlMaxFeedResults = parameters == null ? null : parameters["maxFeedResults"]?["Maximum"].EXT_ParseInnerTextAsInt();
        }
        
        /////////////////////////////// PARAMETERS ///////////////////////////////////////
        if (ext.AreAllOAuth2ValuesPresent())
        {
            // When the external config gives a client ID, secret and redirect URL, those
            // credentials are used and API usage goes to a dummy tracker.
            _oauth2 = new FacebookOAuth2Implementation(new DummyAPIUsageTracker(), ext.CLIENT_ID, ext.CLIENT_SECRET, scopes, ext.REDIRECT_URL);
        }
        else
		{
            // Otherwise the app credentials come from this decrypted embedded value, and calls are
            // counted by the host's API call tracker.
            string key = Encryptor.Decrypt("ENCRYPTED_APP_CREDENTIALS_PLACEHOLDER");
			_oauth2 = new FacebookOAuth2Implementation(HostServices.APICallTracker, key, scopes);
		}
        
        // The token parameter wraps the OAuth2 client, and onRequestTable reads access_token from
        // it.
        pOAuth2 = new ParameterOAuth2Token(_oauth2);

        _oauth2APIHelper = HostServices.GetOAuth2APIHelperNoRefreshToken();

        // The access token is added to each request as the access_token query parameter rather
        // than sent in a header.
        _oauth2APIHelper.SetAccessTokenMode(eOAuth2AccessTokenPlacement.QueryParameter, "access_token");
        // The lambda builds a new FacebookRetryStrategy every time the helper asks for one.
        _oauth2APIHelper.UnderlyingHttpHelper.SetRetryStrategy(() => new FacebookRetryStrategy());

        pUserId = new ParameterSimple("userId") { Label = "User ID", Notes = "ID of the User", ParameterMode = DEFAULT_PARAMETER_MODE, Type = eInputParameterType.SingleLineText };
        pPageOrGroupId = new ParameterSimple("id", "pageId") { Label = "Page ID", Notes = "ID of the page", ParameterMode = DEFAULT_PARAMETER_MODE, Type = eInputParameterType.SingleLineText };
        pEventId = new ParameterSimple("eventId") { Label = "Event ID", Notes = "ID of the Event", ParameterMode = DEFAULT_PARAMETER_MODE, Type = eInputParameterType.SingleLineText };
        pGroupId = new ParameterSimple("groupId") { Label = "Group ID", Notes = "ID of the Group", ParameterMode = DEFAULT_PARAMETER_MODE, Type = eInputParameterType.SingleLineText };
        pObjectId = new ParameterSimple("objectId") { Label = "Object ID", Notes = "ID of the object", ParameterMode = DEFAULT_PARAMETER_MODE, Type = eInputParameterType.SingleLineText };
        pPostId = new ParameterSimple("postId") { Label = "Post ID", Notes = "ID of a post", ParameterMode = DEFAULT_PARAMETER_MODE, Type = eInputParameterType.SingleLineText };

        // Offered as a fixed list whose values are the eObjectType member names; the default Auto
        // makes UserOrPage guess the type.
        pObjectType = new ParameterSimple("objectType") { Label = "Object Type", Notes = "Currently supports User or Page", ParameterMode = DEFAULT_PARAMETER_MODE, Type = eInputParameterType.SingleLineText, UiType = eParameterExUIType.List, DefaultValue = nameof(eObjectType.Auto), AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.EncodedValue };
        pObjectType.SetPossibleValues(new [] { nameof(eObjectType.Auto), nameof(eObjectType.User), nameof(eObjectType.Page) } );

        pStartDate = new ParameterSimple("startDate") { Label = "Start Date", Notes = "This will take into account both the created and updated dates.", ParameterMode = DEFAULT_PARAMETER_MODE, Type = eInputParameterType.SingleLineDate };

        pMaxResults = new ParameterSimple("maxResults") { Label = "Max results", Notes = "Max number of results to return (total).", ParameterMode = DEFAULT_PARAMETER_MODE, Type = eInputParameterType.SingleLineInt, Minimum = 1 };

        // Unlike most tables, the Feed table can pull back TONS of records.  We use a different default to a lot of the connectors for this table, in that the connector limits to the first 1000 records
        pMaxFeedResults = new ParameterSimple("maxResults", "maxFeedResults") { Label = "Max results", Notes = "Max number of results to return (total).", ParameterMode = DEFAULT_PARAMETER_MODE, Type = eInputParameterType.SingleLineInt, DefaultValue = "1000", Minimum = 1 };
        
        // The configured Maximum is applied only in the integrated host environment, and only when
        // the config supplied a number.
        if (HostServices.Environment.IsRunningIntegratedInSense && xmlMaxFeedResults != null)
		{
			pMaxFeedResults.Maximum = xmlMaxFeedResults.Value;
		}

        // Read into Inputs but not attached to any table definition below.
        pMaxAPICallsPerSecond = new ParameterSimple("maxAPICallsPerSecond") { Label = "Max API Calls/Second", Notes = "TODO", ParameterMode = DEFAULT_PARAMETER_MODE, Type = eInputParameterType.SingleLineInt, Minimum = 0 };

        /////////////////////////////// TABLES ///////////////////////////////////////

        tableSet.AddTableDefinition("CanAuthenticate").SetIsConnectionCheckTable("authenticated", "true", "error_message").AsRequired(pOAuth2).SetColumns(AUTH_COLUMNS, eSchemaErrorMode.ThrowErrorResult).SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));
        // Hidden from the UI list. It asks the Graph API for the object's metadata type, and its
        // result is cached per object ID.
        tableSet.AddTableDefinition("Type").AsRequired(pOAuth2, pObjectId).SetColumns(SELS_V3.TYPE, eSchemaErrorMode.ThrowErrorResult).SetDontShowInUIList().SetNotes($"Returns the type of an object. This uses the /{{object-id}}?metadata=1 endpoint of the Facebook Graph API ({API_VERSION}).");      
        tableSet.AddTableDefinition("UserInfo").AsRequired(pOAuth2, pUserId).SetColumns(SELS_V3.USER_INFO, eSchemaErrorMode.ThrowErrorResult).SetNotes($"Returns a single user. This uses the /'{{user-id}}' endpoint of the Facebook Graph API ({API_VERSION}).");
        tableSet.AddTableDefinition("Page").AsRequired(pOAuth2, pPageOrGroupId).SetColumns(SELS_V3.PAGE, eSchemaErrorMode.ThrowErrorResult).SetNotes($"Returns a single page. This uses the /{{page-id}} endpoint of the Facebook Graph API ({API_VERSION}).");
        // Schemaless, with an optional object type. The User/Page fallback logic lives in
        // onRequestTable.
        tableSet.AddTableDefinition("UserOrPage").AsRequired(pOAuth2, pObjectId).SetSchemaless().AsOptional(pObjectType).SetNotes("Attempts to look up details for the object ID passed. If no type is specified it will first assume it is a user and fall back on a page.");
        // Only Feed uses pMaxFeedResults, so it gets the default cap of 1000. The other paged
        // tables use pMaxResults, which has no default, so they page until the API stops.
        tableSet.AddTableDefinition("Feed").SetColumns(SELS_V3.FEED, eSchemaErrorMode.WarnNormally).AsRequired(pOAuth2, pPageOrGroupId).AsOptional(pStartDate, pMaxFeedResults).SetNotes($"Returns the feed of posts (including status updates) and links published by this page, or by others on this page. This uses the /{{page-id}}/feed endpoint of the Facebook Graph API ({API_VERSION}).");
        tableSet.AddTableDefinition("LikesForItem").AsRequired(pOAuth2, pObjectId).SetColumns(SELS_V3.LIKESFORITEM, eSchemaErrorMode.WarnNormally).AsOptional(pMaxResults).SetNotes($"Returns the user objects representing each of the people who liked the object. This uses the {{objectId}}/likes endpoint of the Facebook Graph API ({API_VERSION}).");
        tableSet.AddTableDefinition("CommentsForItem").AsRequired(pOAuth2, pPostId).SetColumns(SELS_V3.COMMENTSFORITEM, eSchemaErrorMode.WarnNormally).AsOptional(pMaxResults).SetNotes($"Returns the comment objects for the object. This uses the {{objectId}}/comments endpoint of the Facebook Graph API ({API_VERSION}).");
        tableSet.AddTableDefinition("CommentsAndRepliesForItem").AsRequired(pOAuth2, pPostId).SetColumns(SELS_V3.COMMENTS_AND_REPLIES_FOR_ITEM, eSchemaErrorMode.WarnNormally).AsOptional(pMaxResults).SetNotes($"Returns the comment objects for the object including comment replies. This uses the {{objectId}}/comments endpoint of the Facebook Graph API ({API_VERSION}).");

        // Async requests are turned off for every table and linked table defined above.
        foreach (var td in tableSet.TablesAndLinkedTables)
            td.SupportAsyncRequests = false;
    }

    /// <summary>
    /// Validates parameters, enforces the token check and then dispatches on the table name. Any
    /// name not handled below throws an unsupported-table exception.
    /// </summary>
    public override void onRequestTable(RequestPackage r)
    {
        var i = new Inputs();

        // The legacy name is rewritten before validation, so the UserInfo parameter rules apply to
        // it.
        if (r.TableName == "User")              // Backwards compatibility with version 2.1
            r.TableName = "UserInfo";

        // The copy happens inside the thread-safe callback, so one request's values are not mixed
        // with another's.
        tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
        {
            i.accessToken = pOAuth2.access_token;
            i.userId = pUserId.CurrentValue;
            i.pageOrGroupId = pPageOrGroupId.CurrentValue;
            i.eventId = pEventId.CurrentValue;
            i.groupId = pGroupId.CurrentValue;
            i.objectId = pObjectId.CurrentValue;
			i.startDate = pStartDate.CurrentValueAsDate();
            i.maxResults = pMaxResults.CurrentValueAsInt();
            i.maxFeedResults = pMaxFeedResults.CurrentValueAsInt();
            i.maxAPICallsPerSecond = pMaxAPICallsPerSecond.CurrentValueAsInt();
			i.objectType = pObjectType.CurrentValueAsEnum<eObjectType>();
            i.postId = pPostId.CurrentValue;
        });

        // With no token, the user sees a balloon. Every table that takes pOAuth2 then throws,
        // except CanAuthenticate, which goes on to write a "false" row.
        if (string.IsNullOrEmpty(i.accessToken))
        {
            if (tableSet.ContainsTableAndParameter(r.TableName, pOAuth2))
            {
                HostServices.AttemptToShowUserBalloon(Name + " not authenticated.");

                if (!r.TableName.EXT_AreSameLetters("CanAuthenticate", true))  // allow trying to authenticate
                {
                    throw new APIConnectorException("No access_token found for " + Name, this);
                }
            }
        }

        switch (r.TableName)
        {
            case "CanAuthenticate":
                WriteAuthCheckTable(r, i.accessToken);
                break;

            case "Type":
                {
                    // metadata=1 with metadata.fields(type) asks only for the object's type. The
                    // cache key becomes "Type_" + ID + "_C2".
                    string url = API_ROOT + i.objectId + "?metadata=1&fields=metadata.fields(type)";
                    WriteSingleTableWithCache(true, eHTTPMethod.GET, url, i, r, "//DATA", SELS_V3.TYPE, "Type_" + i.objectId + CACHE_VERSION_POSTFIX);
                }
                break;

            case "UserInfo":
                {
                    string url = API_ROOT + i.userId;

                    // The field list is fixed here; the UserInfo cache key holds only the user ID,
                    // so a changed list would be served stale data until entries expire.
                    url = AddParam(url, "fields", "id,age_range,currency,first_name,gender,install_type,installed,is_verified,last_name,link,locale,middle_name,name,name_format,third_party_id,timezone,updated_time,verified,cover,picture");

                    WriteSingleTableWithCache(true, eHTTPMethod.GET, url, i, r, "//DATA", SELS_V3.USER_INFO, "User_" + i.userId + CACHE_VERSION_POSTFIX);
                }
                break;

            case "Page":
                {
                    string url = API_ROOT + i.pageOrGroupId + "?fields=id,about,category,company_overview,description,founded,general_info,link,mission,name,products,username,website,fan_count,picture,talking_about_count";

                    // Unlike Type and UserInfo, Page is fetched fresh every time without a cache
                    // key.
                    WriteSingleTable(true, eHTTPMethod.GET, url, i, r, "//DATA", SELS_V3.PAGE);
                }
                break;

			case "UserOrPage":
			{
                // An explicit type is used as given; a missing value starts as User.
                var type = i.objectType ?? eObjectType.User;

                string cacheKey = "ObjectType_" + i.objectId;

                bool cachedResult = false;
				// Only Auto consults the cache. A miss makes the first guess User.
				if (type == eObjectType.Auto)		// Only read a type from the cache when the user asks for one
				{
                    Cache.DeleteCacheItemIfOlderThan(cacheKey, MAX_CACHE_AGE);
                    string cachedType = Cache.GetFromCache(cacheKey);
					if (!string.IsNullOrWhiteSpace(cachedType) )
                    {
                        // The cached string is a type name saved further down by this case, and it
                        // is parsed ignoring case.
                        type = (eObjectType)Enum.Parse(typeof(eObjectType), cachedType, true);

                        cachedResult = true;
					}
                    else
                    {
                        type = eObjectType.User;
                    }
				}
                
                // The lambda captures the variable type, not its current value. If the catch block
                // swaps the type, the retry's rows get the new type name in their type column.
                Action<DataTable> dtProcessor = dt => DataHelper.SetAllRowValues(dt, "type", type.ToString());        // Forces type to be set BEFORE it's written to the table


                // The two field lists differ: email and gender for User, founded for Page. Asking
                // for the wrong list is what triggers the fallback below.
                Func<eObjectType, string> getUrl = t => 
                    t == eObjectType.User 
                        ? AddParam(API_ROOT + i.objectId, "fields", "id,about,email,gender,link,name,picture") 
                        : AddParam(API_ROOT + i.objectId, "fields", "id,about,founded,link,name,picture");
                
                try 
                { 
                    string url = getUrl(type);
                    // handleError is false, so a failure throws into the catch below instead of
                    // writing an error row.
                    WriteSingleTable(false, eHTTPMethod.GET, url, i, r, "//DATA", SELS_V3.USER_OR_PAGE, dtProcessor);             // Check both - as there's no way to look up based on knowing an ID is a page or user

                    // The guessed or explicit type is saved only when it did not just come from
                    // the cache, so a cache hit does not refresh its age.
                    if (!cachedResult)
                        Cache.SaveToCache(cacheKey, type.ToString());
                }
                catch (Exception e) // Regardless of the specific error, just try with the alternative (if we're guessing the type)
                {
                    WebExceptionDetails details = WebExceptionDetails.FindAndParseWebException(e);

                    // Only a "nonexisting field" error in the parsed web exception summary swaps
                    // the type. For example, a first try as User retries as Page, and a first try
                    // as Page retries as User.
                    if (details != null && details.GetAsSummaryString(", ").Contains("nonexisting field"))
                    {
                        if (type == eObjectType.Page)
                            type = eObjectType.User;
                        else
                            type = eObjectType.Page;

                        var url = getUrl(type);
                        
                        // handleError is true on the retry, so a second failure writes an error
                        // row instead of throwing.
                        var success = WriteSingleTable(true, eHTTPMethod.GET, url, i, r, "//DATA", SELS_V3.USER_OR_PAGE, dtProcessor);      // Always write it - it's a last ditched effort

                        if (!cachedResult && !success)
                            Cache.SaveToCache(cacheKey, type.ToString());
                    }
                    else
                    {
                        // Any other error writes one row built from the USER_OR_PAGE selectors.
                        // Its status is the exception message plus the response body in
                        // parentheses when one was parsed.
                        using (var table = DataHelper.CreateDataTable(SELS_V3.USER_OR_PAGE, true))
                        {
                            string statusToWrite = e.Message;
                            if (details != null)
                            {
                                statusToWrite += string.Format(" ({0})", details.ResponseBody);
                            }

                            DataHelper.SetAllRowValues(table, "status", statusToWrite);

                            r.WriteSingle(table);
                        }
                    }
                }
            }
            break;

            case "Feed":
                {
                    // likes, comments and reactions each use summary(true).limit(0), so each post
                    // carries summary counts without the lists of individual items.
                    string url = string.Format("{0}{1}/feed?fields=caption,created_time,description,from,link,message,name,object_id,picture,shares,status_type,to,type,updated_time,likes.summary(true).limit(0),comments.summary(true).limit(0),reactions.summary(true).limit(0)", API_ROOT, i.pageOrGroupId);

                    if (i.startDate != null)
                        url = AddParam(url, "since", UnixTime.ConvertToUnixTime(i.startDate.Value).ToString());

                    // Paged. Items are taken from "//DATA/data", and the count is capped by
                    // maxFeedResults, which defaults to 1000.
                    WriteLoopedTable(eHTTPMethod.GET, url, i, i.maxFeedResults, r, "//DATA/data", SELS_V3.FEED);
                }
                break;

            case "LikesForItem":
                {
                    string url = API_ROOT + i.objectId + "/likes?fields=link,name,profile_type,username,picture{url}";

                    WriteLoopedTable(eHTTPMethod.GET, url, i, i.maxResults, r, "//DATA/data", SELS_V3.LIKESFORITEM);
                }
                break;

            case "CommentsForItem":
                {
                    // filter=toplevel returns only top-level comments.
                    string url = API_ROOT + i.postId + "/comments?filter=toplevel&fields=created_time,from,message,comment_count,like_count";

                    WriteLoopedTable(eHTTPMethod.GET, url, i, i.maxResults, r, "//DATA/data", SELS_V3.COMMENTSFORITEM);
                }
                break;

            case "CommentsAndRepliesForItem":
                {
                    // filter=stream also returns replies; the parent field lets replies be linked
                    // back to their comments.
                    string url = API_ROOT + i.postId + "/comments?filter=stream&fields=created_time,from,message,parent,comment_count,like_count";

                    WriteLoopedTable(eHTTPMethod.GET, url, i, i.maxResults, r, "//DATA/data", SELS_V3.COMMENTS_AND_REPLIES_FOR_ITEM);
                }
                break;


            default:
                throw new APIConnectorUnsupportedTableException(this, r.TableName);
        }
    }

    /// <summary>
    /// Writes one row: "true"/"NA" when a request to "me" returns an id, and otherwise "false" with
    /// a reason.
    /// </summary>
    private void WriteAuthCheckTable(RequestPackage r, string access_token)
    {
        using (var dt = DataHelper.CreateEmptyDataTable(AUTH_COLUMNS))
        {
            try
            {
				if (string.IsNullOrEmpty(access_token))
				{
					dt.Rows.Add("false", "No access token found.");
				}
				else
				{
					// Okay, some way to test the access token
					string json = MakeRequest(eHTTPMethod.GET, API_ROOT + "me", access_token, r.TableName).ReadString(null);
					// The JSON conversion wraps the response under a DATA root, which is why this
					// path and the selectors elsewhere start with DATA.
					var xml = DataHelper.ConvertJsonToXml(json);
					var idNode = xml.SelectSingleNode("DATA/id");

					if (idNode == null)
					{
						dt.Rows.Add(new object[]{ "false", "Could not find authenticated user's id in response (" + json + ")." });
					}
					else
					{
						dt.Rows.Add(new object[]{ "true", "NA" });
					}
				}
            }
            catch (Exception e)
            {
                // Only the Facebook response body is wanted. The exception message is the fallback
                // when no body can be parsed.
                var tempDiags = WebExceptionDetails.FindAndParseWebException(e);
                // Try to grab this exception's details, if possible to extract - we don't want the standard exception stuff really, we just want the Facebook error message retrieved
                if (tempDiags != null && !string.IsNullOrEmpty(tempDiags.ResponseBody))
                {
                    dt.Rows.Add("false", tempDiags.ResponseBody);                    
                }
                else // If we didn't have any details, then write the exception's message
                {
                    dt.Rows.Add("false", e.Message);                    
                }
            }

            // Written whether the check passed or failed, so the caller always gets exactly one
            // row.
            r.WriteSingle(dt);
        }
    }

    /// <summary>
    /// The three overloads differ only in which of cacheKey and dtProcessor they pass as null.
    /// </summary>
    bool WriteSingleTable(bool handleError, eHTTPMethod method, string url, Inputs i, RequestPackage r, string nodeSelector, IList<Selector> sels) => 
        writeSingleTable(handleError, method, url, i, r, nodeSelector, sels, null, null);

    bool WriteSingleTable(bool handleError, eHTTPMethod method, string url, Inputs i, RequestPackage r, string nodeSelector, IList<Selector> sels, Action<DataTable> dtProcessor) =>
        writeSingleTable(handleError, method, url, i, r, nodeSelector, sels, null, dtProcessor);

    bool WriteSingleTableWithCache(bool handleError, eHTTPMethod method, string url, Inputs i, RequestPackage r, string nodeSelector, IList<Selector> sels, string cacheKey) =>
        writeSingleTable(handleError, method, url, i, r, nodeSelector, sels, cacheKey, null);

    /// <summary>
    /// Returns true if there was an error
    /// </summary>
    bool writeSingleTable(bool handleError, eHTTPMethod method, string url, Inputs i, RequestPackage r, string nodeSelector, IList<Selector> sels, string cacheKey, Action<DataTable> dtProcessor = null)
    {
        // Tries the cache, then the API. It converts the JSON to XML, selects nodes into a table,
        // applies the processor, sets status to OK and writes the table. It caches the JSON only
        // after all of that has worked.
        try
        {
            string result = "";
            bool cachedValue = false;
            // With no cache key the cache is skipped entirely; with one, stale entries are deleted
            // before the read.
            if (!string.IsNullOrWhiteSpace(cacheKey) )
            {
                Cache.DeleteCacheItemIfOlderThan(cacheKey, MAX_CACHE_AGE);
                result = Cache.GetFromCache(cacheKey);
            }

            // An empty or whitespace cached value counts as a miss and triggers a live request.
            if (string.IsNullOrWhiteSpace(result))
            {
                result = MakeRequest(method, url, i.accessToken, r.TableName).ReadString(null);
            }
            else
            {
                cachedValue = true;
            }
            var xml = DataHelper.ConvertJsonToXml(result);
            var xmlTagsToRetrieve = xml.SelectNodes(nodeSelector);
            
            using (DataTable dt = DataHelper.ConvertToDataTable(xmlTagsToRetrieve, sels))
            {
                // The processor runs before status is set and before the write, so it can fill
                // columns the selectors left empty.
                if (dtProcessor != null)
                    dtProcessor(dt);

                // Every row's status is overwritten with "OK" on success.
                DataHelper.SetAllRowValues(dt, "status", "OK");

                r.WriteSingle(dt);
            }

            // Only freshly fetched JSON is saved, and only after the table was written. A response
            // that fails conversion is never cached.
            if (!cachedValue && !string.IsNullOrWhiteSpace(cacheKey))
            {
                Cache.SaveToCache(cacheKey, result);
            }

            return false;
        }
        catch (Exception e)
        {
            // When the caller handles errors itself (handleError false), the original exception is
            // rethrown with its stack trace intact.
            if (!handleError)
                throw;

            // The error table's status column gets the message plus the response body in
            // parentheses when one is available.
            using (DataTable table = DataHelper.CreateDataTable(sels, true))
            {
                string statusToWrite = e.Message;
                WebExceptionDetails tempDiags = WebExceptionDetails.FindAndParseWebException(e);
                if (tempDiags != null && !string.IsNullOrEmpty(tempDiags.ResponseBody))
                {
                    statusToWrite += " (" + tempDiags.ResponseBody + ")";
                }

                DataHelper.SetAllRowValues(table, "status", statusToWrite);

                r.WriteSingle(table);
            }

            return true;
        }
    }

    /// <summary>
    /// Requests pages until there is no next link, the cap is reached, the request is cancelled or
    /// a page yields no new rows. For example, with maxResults 250 and pages of 100, it writes 100,
    /// then 100, then the first 50 of the third page, and stops with resultsWritten at 250.
    /// </summary>
    void WriteLoopedTable(eHTTPMethod method, string url, Inputs i, int? maxResults, RequestPackage r, string nodeSelector, IList<Selector> sels)
    {
        int resultsWritten = 0;

        int nextPageNum = 1;
        string nextPageUrl = url;

        // One tracker serves the whole loop, so GetUniques sees every page's nodes, not just the
        // current page.
        var duplictesFinder = new DuplicateXmlNodeTracker();

        while (nextPageUrl != null && (maxResults == null || resultsWritten < maxResults.Value))
        {
            string result = MakeRequest(method, nextPageUrl, i.accessToken, r.TableName, nextPageNum).ReadString(null);
            
            // Cancellation is checked right after each request, before the response is parsed.
            if (r.Progress.Cancelled)
                break;

            // Load result
            XmlDocument xml = DataHelper.ConvertJsonToXml(result);

            XmlNodeList tagsForRequest = xml.SelectNodes(nodeSelector);

            // Sometimes return a page with some duplicate results
            var nodesForRequest = duplictesFinder.GetUniques(tagsForRequest.Cast<XmlNode>());
            var numResultsThisRequest = nodesForRequest.Count;

            // Trims the last page so the total never goes past maxResults.
            if (maxResults != null)
                numResultsThisRequest = Math.Min(numResultsThisRequest, maxResults.Value - resultsWritten);

            var nodesToProcess = new List<XmlNode>();

            for (int nodeNum = 0; nodeNum < numResultsThisRequest; nodeNum++)
                nodesToProcess.Add(nodesForRequest[nodeNum]);

            resultsWritten += nodesToProcess.Count;
            // nextPageNum is incremented inside the format arguments, once per page, and is also
            // passed to MakeRequest for tracking. A total of 0 is passed when no cap is known.
            if (maxResults != null)
                r.Progress.Set(maxResults.Value, resultsWritten, string.Format("Retrieving page {0} of results ({1} of {2})", nextPageNum++, resultsWritten, maxResults.Value));
            else
                r.Progress.Set(0, resultsWritten, string.Format("Retrieving page {0} of results ({1})", nextPageNum++, resultsWritten));

            if (r.Progress.Cancelled)
                break;

            using (var dt = DataHelper.ConvertToDataTable(nodesToProcess, sels))
            {
                r.Write(dt);
            }

            // A page with no new rows ends the loop, even if it still has a next link, for example
            // when all its items were duplicates.
            if (r.Progress.Cancelled || nodesToProcess.Count == 0)
                break;

            nextPageUrl = null;

            // The next page URL comes whole from paging/next in the response; a missing or empty
            // value ends the loop.
            var nextPagingNode = xml.SelectSingleNode("//paging/next");
            if (nextPagingNode != null && !string.IsNullOrEmpty(nextPagingNode.InnerText))
                nextPageUrl = nextPagingNode.InnerText;
        }
    }
    
    /// <summary>
    /// Adds a parameter without URL-encoding it, using "?" for the first one and "&amp;" after
    /// that. For example, "x/1" becomes "x/1?fields=id", and a second call appends
    /// "&amp;since=...".
    /// </summary>
    string AddParam(string url, string paramName, string paramValue)
    {
            if (url.Contains("?"))
                return url + "&" + paramName + "=" + paramValue;
            else
                return url + "?" + paramName + "=" + paramValue;
    }

    /// <summary>
    /// Every API call goes through here, and there are never more in flight at once than the shared
    /// throttler allows.
    /// </summary>
    IHttpHelperBasicResponse MakeRequest(eHTTPMethod method, string url, string access_token, string tableName, int? currentPage = null)
    {
        try         // try to retrieve the Facebook exception - otherwise we can't tell WHY the error occurred (useful to send back this response in the data message)
        {
            try
            {
                maxConcurrentCallThrottler.Wait();

                // Non-paged calls are tracked with page -1.
                int pageToUse = currentPage ?? -1;
                return _oauth2APIHelper.RequestWithAccessToken(method, url, access_token, TrackingInfo.TableAndPage(tableName, pageToUse));
            }
            finally
            {
                // Release runs in finally, so the slot is freed whether the request returns or
                // throws.
                maxConcurrentCallThrottler.Release();
            }
        }
		catch (Exception e)
		{
		    WebExceptionDetails tempDiags = WebExceptionDetails.FindAndParseWebException(e);
            throw;
        }
    }

    /// <summary>
    /// For any Text column of a known table, returns three derived field expressions; otherwise it
    /// returns null. SingleOrDefault expects at most one Text selector with that name.
    /// </summary>
    public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
    {
        if (SELS_V3.TableToSelector.ContainsKey(tableName))
        {
            var columnDefinition = SELS_V3.TableToSelector[tableName].SingleOrDefault(x => x.Name == columnName && x.Type == eDataType.Text);

            if (columnDefinition != null)
            {
                // For "2011-02-14T13:01:55+0000", mid(…,1,10) gives "2011-02-14" and mid(…,12,8)
                // gives "13:01:55". Joined, they match the "YYYY-MM-DDhh:mm:ss" pattern, and the
                // date and time fields split on "T".
                return new[] 
                { 
                    GetAdditionalFieldsHelper.Timestamp($"mid({columnName}, 1, 10) & mid({columnName}, 12, 8)", "YYYY-MM-DDhh:mm:ss", qualifier, columnName),
                    GetAdditionalFieldsHelper.Date($"subfield({columnName}, 'T', 1)", "YYYY-MM-DD", qualifier, columnName),         // 2011-02-14T13:01:55+0000
                    GetAdditionalFieldsHelper.Time($"subfield({columnName}, 'T', 2)", "hh:mm:ss+0000", qualifier, columnName)
                };
            }
        }

        return null;
    }

    public override IRequiredPermissions GetRequiredPermissions()
    {
        // The OAuth URLs are deduplicated, then the API root is added if it is not already there,
        // so both login and data calls are covered.
        var requiredInternetAccess = new SimpleRequiredPermissionsList(_oauth2.GetOAuthUrls().Distinct().ToArray());
        requiredInternetAccess.AddIfNotPresent(API_ROOT);       // The API endpoint - need to add this as required permissions

        return requiredInternetAccess;
    }

    /// <summary>
    /// These link methods each return a one-entry list built with UsefulLink.Single.
    /// </summary>
    public override IEnumerable<UsefulLink> GetAPIChangeLog()
    {
        return UsefulLink.Single("Change Log",  "https://developers.facebook.com/docs/apps/changelog");
    }

    public override IEnumerable<UsefulLink> GetAPIDocs()
    {
        return UsefulLink.Single("API Docs",  "https://developers.facebook.com/docs/graph-api/using-graph-api/");
    }

    public override IEnumerable<UsefulLink> GetAPIStatusPage()
    {
        return UsefulLink.Single("Status dashboard",  "https://developers.facebook.com/status/dashboard/");
    }

    public override string GetRevokeAccessURL()
    {
        return "https://www.facebook.com/settings?tab=applications";
    }

    public override string GetRSSFeedForAPI()
    {
        return null;            // Couldn't find one
    }

    public override IEnumerable<UsefulLink> GetAPITermsOfUse()
    {
        return UsefulLink.Single("Facebook Platform Policy",  "https://developers.facebook.com/policy/");
    }
    
    /// <summary>
    /// A fixed band that does not depend on the tables used.
    /// </summary>
    public override ePriceBand GetPriceBand()
    {
        return ePriceBand.Standard;
    }

    /// <summary>
    /// A fixed attribute name returned as-is.
    /// </summary>
    public override string LefAttributeName { get { return "FACEBOOKFANPAGES"; } }
}
