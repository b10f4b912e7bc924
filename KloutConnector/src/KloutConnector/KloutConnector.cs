/*
 * Exposes the Klout v2 REST API as named tables: Klout ID lookups from Twitter, Instagram and
 * Google Plus identifiers, a reverse Twitter ID lookup, and a user's score, topics and influence.
 * PopulateTableSet must run first, because it creates the HTTP helper, its retry strategy and the
 * parameter objects that onRequestTable later reads. Each request copies parameter values into a
 * per-request Inputs object, branches on the table name, resolves a Klout ID where one is needed
 * and hands it to a write method. Every HTTP call goes through get, where a static semaphore
 * allows three concurrent calls across all instances. Results are cached per ID, with an age limit
 * taken from the cacheAgeInHours parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Data;
using System.Threading;
using System.Xml;

using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using CONSTS = APIConnectorInterfaces.CONSTS;

namespace KloutConnector
{
    /// <summary>
    /// The host calls PopulateTableSet to declare the tables and parameters, then calls
    /// onRequestTable once for each table request.
    /// </summary>
    internal class KloutConnector : APIConnectorBase
    {
        /// <summary>
        /// Serves as both the default and the upper limit for the cache age in hours; 120 hours is
        /// five days, as the parameter notes say.
        /// </summary>
        const int DEFAULT_cacheAgeInHours = 120;
        /// <summary>
        /// Prebuilt TimeSpan that onRequestTable reuses when the requested age equals the default.
        /// </summary>
        readonly TimeSpan DEFAULT_cacheAgeInHoursAsTimeSpan = new TimeSpan(DEFAULT_cacheAgeInHours, 0, 0);

        /// <summary>
        /// These parameter definitions are created in PopulateTableSet and shared by every request;
        /// their current values are read only inside the validation callback in onRequestTable.
        /// </summary>
        private ParameterSimple pKloutId;
        private ParameterSimple pTwitterId;
        private ParameterSimple pInstagramId;
        private ParameterSimple pFacebookThirdPartyId;
        private ParameterSimple pGooglePlusId;
        private ParameterSimple pDevelopmentMode;
        private ParameterSimple pcacheAgeInHours;
        /// <summary>
        /// Key appended to every request URL; onRequestTable copies this field into apiKeyToUse on
        /// each request.
        /// </summary>
        private string API_KEY_DEFAULT = "YOUR_KLOUT_API_KEY";

        public override string APIVersion { get { return "v2"; } }
        /// <summary>
        /// Assigned in PopulateTableSet, so get depends on that method having run first.
        /// </summary>
        IHttpHelper _http;

        #region Load Data From API

        /// <summary>
        /// Single generator for development-mode scores; randomDouble and randomNormal lock on it
        /// because System.Random is not safe for concurrent use.
        /// </summary>
        readonly Random _random = new Random();

        /// <summary>
        /// Performs one GET, records it through TrackAPICall with the operation name and args as
        /// extra info, and returns the raw response body for the caller to parse.
        /// </summary>
        private string get(string url, string operation, params string[] args)
        {
            // Blocks until one of the three permits of the static semaphore is free, so at most
            // three requests are in flight at once across all instances.
            _semaphoreSlim.Wait();
            try
            {
                // The clock starts after the permit is acquired, so the tracked duration covers
                // only the HTTP call and not the wait for a slot.
                var start = DateTime.Now;
                string data = _http.Get(url);
                // Runs only when Get returns normally; if Get throws, tracking is skipped and
                // control goes straight to finally.
                this.TrackAPICall(start, TrackingInfo.Operation(operation, APIConnectorInterfaces.Interfaces.Connector_Services.ExtraInfo.Create(args)));
                return data;
            }
            finally
            {
                // Releasing in finally frees the permit even when the request throws; without it,
                // three failed calls would block every later call.
                _semaphoreSlim.Release();
            }
        }

        public override string Name { get { return "Garvovex Klout Connector"; } }
        /// <summary>
        /// The help id is turned into a URL by the base class.
        /// </summary>
        public override string HelpUrl { get { return ConvertHelpIdToURL("helpid:Klout_connector"); } }

        #endregion

        /// <summary>
        /// Handles the helper's pre-failure event, using the attempt number and the exception
        /// message text. On attempt 1, a message containing 503, 504 or 404 cancels further
        /// retries. A 403 with an integer Retry-After header sleeps for that long and returns with
        /// retries left on. Any later attempt sets CancelFutureRetries to false.
        /// </summary>
        private void _http_BeforeLogAndThrowException(object sender, HttpHelperRequestExceptionArgs e)
        {
            var strEx = e.Exception.Message;

            //only do this on the first attempt. We need to cancel further retries or it will just take ages.
            if (e.Attempt == 1)
            {
                if (strEx.Contains("503") || strEx.Contains("504") || strEx.Contains("404"))//suppress further retries for 404 error from Klout
                {
                    e.CancelFutureRetries = true;
                    return;
                }

                if (strEx.Contains("403"))//Could be API limit
                {
                    // EXT_ConvertToInt gives a nullable int; when the header yields no integer,
                    // nothing is slept and the handler falls through.
                    var wait = e.WebResponse.Headers["Retry-After"].EXT_ConvertToInt();

                    if (wait.HasValue)//Wait and retry.
                    {
                        Logger.Trace(this, "Retry-After " + wait.Value + " requested. Will wait.");
                        // Retry-After is in seconds, so a value of 30 blocks the calling thread
                        // for 30000 ms before the retry.
                        System.Threading.Thread.Sleep(wait.Value * 1000);
                        return;// retry
                    }
                }
            }
            else
            {
                e.CancelFutureRetries = false;
            }
        }

        /// <summary>
        /// The lookups and writers below all read and write this.Cache.
        /// </summary>
        public override bool NeedCache { get { return true; } }

        /// <summary>
        /// Gets the HTTP helper and installs the retry strategy, then builds the parameter
        /// definitions. Each table gets one required identifier set and an optional set holding the
        /// cache age; the two score tables also get development mode.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            this._http = this.HostServices.GetHttpHelper();
            // The helper calls this factory to get a strategy, and each call creates its own
            // isFirst flag, so the one-wait rule applies per strategy instance rather than across
            // all requests.
            _http.SetRetryStrategy(() =>
            {
                bool isFirst = true;
                return new SimpleRetryWebRequestStrategy
                (
                    ex =>
                    {
                        var strEx = ex.Message;
                        var wex = WebExceptionDetails.FindAndParseWebException(ex);
                        // Failures that carry no web response details are never retried.
                        if (wex == null)
                        {
                            return false;
                        }
                        // These status codes are checked before isFirst, so they stop retrying on
                        // any attempt.
                        if (wex.StatusCode == 503 || wex.StatusCode == 504 || wex.StatusCode == 404)
                        {
                            return false;
                        }
                        //only do this on the first attempt. We need to cancel further retries or it will just take ages.
                        if (isFirst)
                        {
                            // The flag is cleared before the 403 test, so a first failure that is
                            // not a waitable 403 still uses up the single wait.
                            isFirst = false;

                            // Matches "403" in the message text rather than wex.StatusCode, the
                            // same way the event handler above does.
                            if (strEx.Contains("403"))//Could be API limit
                            {
                                var wait = wex.ResponseHeader("Retry-After").EXT_ConvertToInt();

                                if (wait.HasValue)//Wait and retry.
                                {
                                    Logger.Trace(this, "Retry-After " + wait.Value + " requested. Will wait.");
                                    System.Threading.Thread.Sleep(wait.Value * 1000);
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }

                        return false;
                    }
                );
            });

            // Each definition is marked Required, but a table decides whether it needs the
            // parameter by placing it in ParameterSetCreator.Required or
            // ParameterSetCreator.Optional.
            pFacebookThirdPartyId = new ParameterSimple("FacebookThirdPartyId") { Label = "Facebook Third Party ID", Type = eInputParameterType.Simple, ParameterMode = eInputParameterMode.Required };
            pGooglePlusId = new ParameterSimple("GooglePlusId") { Label = "Google Plus ID", Type = eInputParameterType.Simple, ParameterMode = eInputParameterMode.Required };
            pKloutId = new ParameterSimple("KloutId") { Label = "Klout ID", Type = eInputParameterType.Simple, ParameterMode = eInputParameterMode.Required };
            pTwitterId = new ParameterSimple("TwitterId") { Label = "Twitter Screen Name", Type = eInputParameterType.Simple, ParameterMode = eInputParameterMode.Required };
            // The toggle is stored as text; its default is false.ToString(), and onRequestTable
            // reads it back with CurrentValueAsBool.
            pDevelopmentMode = new ParameterSimple("DevelopmentMode") { Label = "Generate Random", Notes = "This will cause a random score to be generated which is much faster during application development.", Type = eInputParameterType.Toggle, DefaultValue = false.ToString(), AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Yes, ParameterMode = eInputParameterMode.Required };
            pInstagramId = new ParameterSimple("InstagramId") { Label = "Instagram ID", Type = eInputParameterType.Simple, AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Yes, ParameterMode = eInputParameterMode.Required };
            // The accepted range runs from 1 to DEFAULT_cacheAgeInHours, that is 1 to 120. The
            // field is hidden when the host environment reports integrated mode.
            pcacheAgeInHours = new ParameterSimple("cacheAgeInHours") { Label = "Cache Time (Hours)", DefaultValue = "120", Notes = "Defaults to maximum of 5 days (120 hours).", Type = eInputParameterType.Integer, ParameterMode = eInputParameterMode.Required, AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Yes, Minimum = 1, Maximum = DEFAULT_cacheAgeInHours, Hidden = this.HostServices.Environment.IsRunningIntegratedInSense };

            // The connection-check table exists only in integrated mode; WriteAuthCheckTable fills
            // it using the column names given here.
            if (HostServices.Environment.IsRunningIntegratedInSense)
            {
                ts.AddTableDefinition("CanAuthenticate").SetIsConnectionCheckTable("authenticated", "true", "error_message").SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));
            }

            // Every table follows one pattern: a single required identifier parameter, plus the
            // cache age as an optional set.
            ts.AddTableDefinition("TwitterIdFromKloutId").AddParameterSets(ParameterSetCreator.Required(pKloutId), ParameterSetCreator.Optional(pcacheAgeInHours));
            ts.AddTableDefinition("KloutIDFromGooglePlusId").AddParameterSets(ParameterSetCreator.Required(pGooglePlusId), ParameterSetCreator.Optional(pcacheAgeInHours));
            ts.AddTableDefinition("KloutIDFromInstagramId").AddParameterSets(ParameterSetCreator.Required(pInstagramId), ParameterSetCreator.Optional(pcacheAgeInHours));

            ts.AddTableDefinition("KloutIDFromTwitterScreenName").AddParameterSets(ParameterSetCreator.Required(pTwitterId), ParameterSetCreator.Optional(pcacheAgeInHours));
            // Only the two score tables accept DevelopmentMode; the other tables never see the
            // random path.
            ts.AddTableDefinition("UserScoreFromTwitterScreenName").AddParameterSets(ParameterSetCreator.Required(pTwitterId), ParameterSetCreator.Optional(pcacheAgeInHours, pDevelopmentMode));
            ts.AddTableDefinition("UserInfluenceFromTwitterScreenName").AddParameterSets(ParameterSetCreator.Required(pTwitterId), ParameterSetCreator.Optional(pcacheAgeInHours));
            ts.AddTableDefinition("UserTopicsFromTwitterScreenName").AddParameterSets(ParameterSetCreator.Required(pTwitterId), ParameterSetCreator.Optional(pcacheAgeInHours));

            ts.AddTableDefinition("UserScoreFromKloutId").AddParameterSets(ParameterSetCreator.Required(pKloutId), ParameterSetCreator.Optional(pcacheAgeInHours, pDevelopmentMode));
            ts.AddTableDefinition("UserTopicsFromKloutId").AddParameterSets(ParameterSetCreator.Required(pKloutId), ParameterSetCreator.Optional(pcacheAgeInHours));
            ts.AddTableDefinition("UserInfluenceFromKloutId").AddParameterSets(ParameterSetCreator.Required(pKloutId), ParameterSetCreator.Optional(pcacheAgeInHours));

            // Runs after all definitions are added, appending the same linked image to the notes
            // of every table, linked tables included.
            foreach (var t in ts.TablesAndLinkedTables)
            {
                t.SetNotes(t.Notes + "<a href='https://klout.com/home' target='_blank'><img border='0' src='http://developer.klout.com/files/klout-powered-color.png' /></a>");
            }
        }

        /// <summary>
        /// Per-request snapshot of the parameter values, filled inside the validation callback so
        /// that later steps never read the shared parameter objects.
        /// </summary>
        private class Inputs
        {
            internal string KloutId;
            internal string TwitterScreenName;
            internal string FacebookThirdPartyId;
            internal string GooglePlusId;
            internal string InstagramId;
            internal bool DevelopmentMode;
            /// <summary>
            /// Starts as null. After the callback in onRequestTable it always holds a value: the
            /// parameter's value, 120, or 0.
            /// </summary>
            internal int? cacheAgeInHours;
        }

        /// <summary>
        /// getKloutIdFrom uses the member name, via ToString, in its cache key. Renaming a member
        /// changes the keys, and existing cache entries no longer match.
        /// </summary>
        enum eKloutIdSource
        {
            TwitterSceenName,
            FB3rdPartyId,
            GooglePlusId,
            InstagramId,
        }


        /// <summary>
        /// Reads the inputs, derives the cache age as a TimeSpan, then dispatches on r.TableName.
        /// An unknown name throws APIConnectorUnsupportedTableException, and so does the Facebook
        /// table. Most lookup and fetch failures are written as a status row instead of being
        /// thrown.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            Inputs i = new Inputs();

            // All parameter reads happen inside this callback; the values are copied into i, and
            // only i is used after it returns.
            this.tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                i.TwitterScreenName = pTwitterId.CurrentValue;
                i.KloutId = pKloutId.CurrentValue;
                i.FacebookThirdPartyId = pFacebookThirdPartyId.CurrentValue;
                i.GooglePlusId = pGooglePlusId.CurrentValue;
                i.InstagramId = pInstagramId.CurrentValue;

                // Replace removes every "@", not only the leading one, so "@ab@c" becomes "abc".
                if (i.TwitterScreenName != null && i.TwitterScreenName.StartsWith("@"))
                {
                    i.TwitterScreenName = i.TwitterScreenName.Replace("@", "");
                }
                i.DevelopmentMode = pDevelopmentMode.CurrentValueAsBool();
                i.cacheAgeInHours = pcacheAgeInHours.CurrentValueAsInt();

                // A missing or non-integer value falls back to the 120-hour default.
                if (!i.cacheAgeInHours.HasValue)
                {
                    i.cacheAgeInHours = DEFAULT_cacheAgeInHours;
                }

                // IgnoreCache overrides any requested age with 0, which becomes a zero TimeSpan
                // for the cache-age checks in the score, topics and influence writers. The ID
                // lookups read their cache with no age check, so this flag does not affect them.
                if (r.AdditionalRequestInfo.IgnoreCache)
                {
                    i.cacheAgeInHours = 0;
                }

                // In the config app's preview, outside integrated mode, a scriptMode query value
                // of "development" (case-insensitive) also forces random scores.
                if (!this.HostServices.Environment.IsRunningIntegratedInSense && r.Environment == eEnvironment.PreviewInConfigApp && r.QueryParams != null && r.QueryParams[CONSTS.ReservedParameterNames.scriptMode] != null && String.Compare(r.QueryParams[CONSTS.ReservedParameterNames.scriptMode], "development", true) == 0)
                {
                    i.DevelopmentMode = true;
                }
            });

            TimeSpan ts = this.DEFAULT_cacheAgeInHoursAsTimeSpan;
            // For example, an age of 24 gives a one-day TimeSpan; the default of 120 reuses the
            // prebuilt field.
            if (i.cacheAgeInHours.Value != DEFAULT_cacheAgeInHours)
            {
                ts = new TimeSpan(i.cacheAgeInHours.Value, 0, 0);
            }

            // Every branch below uses this same key.
            string apiKeyToUse = API_KEY_DEFAULT;

            #region Table not found

            switch (r.TableName)
            {
                case "CanAuthenticate":
                    WriteAuthCheckTable(r);
                    break;
                #endregion

                #region Translate Ids
                // Each ID translation table writes one row: STATUS_OK plus the ID on success, or
                // the exception message with an empty ID on failure.
                case "TwitterIdFromKloutId":
                    using (DataTable d = this.DataHelper.CreateEmptyDataTable("status", "TwitterID"))
                    {
                        try
                        {
                            // getTwitterId checks the cache first and calls the API only on a
                            // miss.
                            string twitterId = this.getTwitterId(i.KloutId, apiKeyToUse);
                            d.Rows.Add(CONSTS.STATUS_OK, twitterId);
                        }
                        catch (Exception ex)
                        {
                            d.Rows.Add(ex.Message, "");
                        }

                        r.WriteSingle(d);
                    }
                    break;
                case "KloutIDFromGooglePlusId":
                    using (DataTable d = this.DataHelper.CreateEmptyDataTable("status", "KloutID"))
                    {
                        try
                        {
                            string outputId = this.getKloutIdFrom(eKloutIdSource.GooglePlusId, i.GooglePlusId, apiKeyToUse);
                            d.Rows.Add(CONSTS.STATUS_OK, outputId);
                        }
                        catch (Exception ex)
                        {
                            d.Rows.Add(ex.Message, "");
                        }

                        r.WriteSingle(d);
                    }
                    break;
                case "KloutIDFromInstagramId":
                    using (DataTable d = this.DataHelper.CreateEmptyDataTable("status", "KloutID"))
                    {
                        try
                        {
                            string outputId = this.getKloutIdFrom(eKloutIdSource.InstagramId, i.InstagramId, apiKeyToUse);
                            d.Rows.Add(CONSTS.STATUS_OK, outputId);
                        }
                        catch (Exception ex)
                        {
                            d.Rows.Add(ex.Message, "");
                        }

                        r.WriteSingle(d);
                    }
                    break;
                case "KloutIDFromFacebookThirdPartyId":
                    //Klout have removed FB 3rd party ID from API
                    throw new APIConnectorException("No longer supported, Klout have removed this feature from the API.", this);
                case "KloutIDFromTwitterScreenName":
                    using (DataTable d = this.DataHelper.CreateEmptyDataTable("status", "KloutID"))
                    {
                        try
                        {
                            string outputId = this.getKloutIdFrom(eKloutIdSource.TwitterSceenName, i.TwitterScreenName, apiKeyToUse);
                            d.Rows.Add(CONSTS.STATUS_OK, outputId);
                        }
                        catch (Exception ex)
                        {
                            d.Rows.Add(ex.Message, "");
                        }

                        r.WriteSingle(d);
                    }
                    break;
                #endregion

                #region Score
                case "UserScoreFromTwitterScreenName":
                    // The random path is taken only when development mode is off for this request;
                    // otherwise the lookup below is skipped.
                    if (!i.DevelopmentMode)
                    {
                        try
                        {
                            // The ID lookup is inside the try, so lookup failures become a status
                            // row. The influence case below does the same.
                            string outputId = this.getKloutIdFrom(eKloutIdSource.TwitterSceenName, i.TwitterScreenName, apiKeyToUse);
                            writeKloutScore(r, outputId, ts, apiKeyToUse, false);
                        }
                        catch (Exception ex)
                        {
                            using (var dt = this.DataHelper.CreateDataTable(SELS.SCORE, true))
                            {
                                dt.Rows[0]["status"] = ex.Message;
                                r.WriteSingle(dt);
                            }
                        }
                    }
                    else
                    {
                        // Development mode skips the screen-name lookup entirely, so an empty ID
                        // is passed and no network call is made.
                        this.writeKloutScore(r, "", ts, apiKeyToUse, true);
                    }
                    break;
                #endregion


                #region Influence
                case "UserInfluenceFromTwitterScreenName":
                    {
                        // The lookup is kept outside writeUserInfluence so that a failed lookup
                        // still writes an INFLUENCEXX-shaped status row.
                        string klId;
                        try
                        {
                            klId = getKloutIdFrom(eKloutIdSource.TwitterSceenName, i.TwitterScreenName, apiKeyToUse);
                        }
                        catch (Exception ex)
                        {
                            using (DataTable dt = this.DataHelper.CreateDataTable(SELS.INFLUENCEXX, true))
                            {
                                dt.Rows[0]["status"] = ex.Message;
                                r.WriteSingle(dt);
                            }
                            // This break leaves the switch, so writeUserInfluence is not called
                            // after a failed lookup.
                            break;
                        }
                        this.writeUserInfluence(r, klId, ts, apiKeyToUse);
                        break;
                    }
                #endregion

                #region Topics
                case "UserTopicsFromTwitterScreenName":
                    {
                        // The lookup is deferred into a getter so it runs inside writeUserTopics'
                        // try block, where a failure gets the same logging and status row as a
                        // failed topics fetch.
                        Func<string> getter = () => { return getKloutIdFrom(eKloutIdSource.TwitterSceenName, i.TwitterScreenName, apiKeyToUse); };
                        this.writeUserTopics(r, getter, ts, apiKeyToUse);
                    }
                    break;
                #endregion

                #region Stuff that's passed already
                case "UserScoreFromKloutId":
                    // The Klout-ID tables pass the ID straight through; development mode is still
                    // honoured for the score.
                    this.writeKloutScore(r, i.KloutId, ts, apiKeyToUse, i.DevelopmentMode);
                    break;
                case "UserTopicsFromKloutId":
                    // The ID is wrapped in a getter to fit writeUserTopics' signature; the getter
                    // performs no lookup.
                    writeUserTopics(r, () => { return i.KloutId; }, ts, apiKeyToUse);
                    break;
                case "UserInfluenceFromKloutId":
                    this.writeUserInfluence(r, i.KloutId, ts, apiKeyToUse);
                    break;
                #endregion

                #region Table not found
                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }

        #endregion

        /// <summary>
        /// Always reports success, with "NA" as the error message, in the columns named by
        /// SetIsConnectionCheckTable in PopulateTableSet.
        /// </summary>
        private void WriteAuthCheckTable(RequestPackage r)
        {
            using (DataTable t = new DataTable())
            {
                t.Columns.Add("authenticated");
                t.Columns.Add("error_message");
                t.Rows.Add("true", "NA");
                r.WriteSingle(t);
            }
        }

        /// <summary>
        /// Resolves a Twitter ID from a Klout ID, checking the cache first. On a miss it fetches
        /// the identity endpoint, converts the JSON to XML, requires exactly one DATA node with an
        /// id child, and caches only that id text. Zero nodes, several nodes or a missing id throw
        /// APIConnectorException, and nothing is cached.
        /// </summary>
        private string getTwitterId(string kloutId, string apiKey)
        {
            // The key is the prefix plus Util.Sha1HashNotSecure of the Klout ID. Entries are read
            // without any age limit.
            string key = "TwitterID_" + Util.Sha1HashNotSecure(kloutId);
            string twitterId = this.Cache.GetFromCache(key);
            // An empty cached value is treated the same as a miss.
            if (String.IsNullOrEmpty(twitterId))
            {
                string url = @"https://api.klout.com/v2/identity.json/klout/" + kloutId + "/tw?key=" + apiKey;
                // twitterId holds the raw JSON here; it is replaced by the parsed id only on
                // success.
                twitterId = this.get(url, "TwitterId", kloutId);
                XmlDocument doc = this.DataHelper.ConvertJsonToXml(twitterId);
                var nl = doc.SelectNodes("//DATA");

                if (nl.Count == 0)
                {
                    throw new APIConnectorException("No nodes found in response when requesting Twitter ID for " + kloutId, this);
                }

                // For example, one DATA node whose id is "123" caches and returns "123"; three
                // DATA nodes throw with "3 nodes found".
                if (nl.Count == 1)
                {
                    var node = doc.SelectSingleNode("//DATA/id");
                    if (node != null)
                    {
                        string s = node.InnerText;
                        this.Cache.SaveToCache(key, s);
                        twitterId = s;
                    }
                    else
                    {
                        throw new APIConnectorException("Cannot find id node in response when requesting Twitter ID for " + kloutId, this);
                    }
                }
                else
                {
                    throw new APIConnectorException(nl.Count + " nodes found in response when requesting Twitter ID for " + kloutId + ", there should be exactly 1.", this);
                }
            }
            return twitterId;
        }

        /// <summary>
        /// Resolves a Klout ID from another network's identifier, using the same cache-then-fetch
        /// and exactly-one-DATA-node rules as getTwitterId. The source selects the endpoint, and
        /// cached entries have no age limit.
        /// </summary>
        private string getKloutIdFrom(eKloutIdSource source, string idOrScreenName, string apiKey)
        {
            string key = "KloutIdFrom_" + source.ToString();
            string id = idOrScreenName;
            // The raw identifier goes into the key unhashed, so source TwitterSceenName with
            // "jack" gives "KloutIdFrom_TwitterSceenName_jack".
            string fullKey = key + "_" + id;
            string klId = this.Cache.GetFromCache(fullKey);

            if (String.IsNullOrEmpty(klId))
            {
                string url = "";

                // The Twitter branch sends the screen name as a query value; the other branches
                // put the identifier in the URL path.
                switch (source)
                {
                    case eKloutIdSource.TwitterSceenName:
                        url = "https://api.klout.com/v2/identity.json/twitter?screenName=" + idOrScreenName + "&key=" + apiKey;
                        break;
                    case eKloutIdSource.FB3rdPartyId:
                        url = "https://api.klout.com/v2/identity.json/fb/" + idOrScreenName + "?key=" + apiKey;
                        break;
                    case eKloutIdSource.InstagramId:
                        url = "https://api.klout.com/v2/identity.json/ig/" + idOrScreenName + "?key=" + apiKey;
                        break;
                    case eKloutIdSource.GooglePlusId:
                        url = "https://api.klout.com/v2/identity.json/gp/" + idOrScreenName + "?key=" + apiKey;
                        break;
                    default:
                        // Only reached if a value outside the four named members is cast to the
                        // enum.
                        throw new APIConnectorException("Unsupported source " + source, this);
                }

                // Tracking receives the key prefix and the raw identifier as extra info.
                klId = this.get(url, "KloutId", key, id);
                XmlDocument doc = this.DataHelper.ConvertJsonToXml(klId);
                var nl = doc.SelectNodes("//DATA");

                if (nl.Count == 0)
                {
                    throw new APIConnectorException("No nodes found in response when requesting Klout ID for " + source + @" (" + idOrScreenName + ")", this);
                }

                if (nl.Count == 1)
                {
                    var node = doc.SelectSingleNode("//DATA/id");
                    if (node != null)
                    {
                        string s = node.InnerText;
                        this.Cache.SaveToCache(fullKey, s);
                        klId = s;
                    }
                    else
                    {
                        throw new APIConnectorException("Cannot find id node in response when requesting Klout ID for " + source + @" (" + idOrScreenName + ")", this);
                    }
                }
                else
                {
                    throw new APIConnectorException(nl.Count + " nodes found in response when requesting Klout ID for " + source + @" (" + idOrScreenName + "), there should be exactly 1.", this);
                }
            }

            return klId;
        }

        /// <summary>
        /// Writes a user's topics as TOPICS rows. idGetter runs inside the try, so a failed lookup
        /// is handled like a failed fetch. An empty ID writes a single status row and makes no API
        /// call.
        /// </summary>
        private void writeUserTopics(RequestPackage rp, Func<string> idGetter, TimeSpan ts, string apiKey)
        {
            string id = null;

            try
            {

                id = idGetter();

                if (string.IsNullOrEmpty(id))
                {
                    using (DataTable dt = DataHelper.CreateDataTable(SELS.TOPICS, true))
                    {
                        dt.Rows[0]["status"] = "failure (empty id passed)";
                        rp.WriteSingle(dt);
                    }
                    return;
                }


                string cacheKey = "UserTopics_" + id;
                // An entry older than ts is deleted before the read, so any item that survives is
                // within the requested age.
                this.Cache.DeleteCacheItemIfOlderThan(cacheKey, ts);
                ICachedItem cachedItem = this.Cache.GetCachedItem(cacheKey);
                bool fromCache = true;

                XmlDocument doc = APIConnectorInterfaces.Helpers.Xml.CreateSafeXmlDocument();
                // A missing item, or one with empty data, triggers a fresh fetch.
                if (cachedItem == null || string.IsNullOrEmpty(cachedItem.Data))
                {
                    string url = @"https://api.klout.com/v2/user.json/" + id + "/topics?key=" + apiKey;
                    string json = this.get(url, "UserTopics", id);
                    fromCache = false;

                    //Klout don't wrap the topics array in an object like they do for the rest. So I do it.
                    string js = json.Replace(@"[", "{data:[").Replace(@"]", "]}");

                    // Every "[" and "]" in the text is rewritten, so [{"id":"1"}] becomes
                    // {data:[{"id":"1"}]}, which produces the DATA/data nodes selected below.
                    doc = this.DataHelper.ConvertJsonToXml(js);

                    // An empty "[]" result is not cached, so a user with no topics is fetched
                    // again on the next request. The wrapped text is what gets cached, so the
                    // cached branch converts it directly.
                    if (json != "[]")
                    {
                        this.Cache.SaveToCache(cacheKey, js);
                    }
                }
                else
                {
                    doc = this.DataHelper.ConvertJsonToXml(cachedItem.Data);
                }

                // One node per topic; ConvertToDataTable maps these nodes onto the TOPICS layout.
                XmlNodeList nl = doc.SelectNodes("//DATA/data");

                using (var toWrite = this.DataHelper.ConvertToDataTable(nl, SELS.TOPICS))
                {
                    // Every row is marked with its origin; cached rows carry cachedItem.CreatedAt
                    // in the invariant date-time format, and fetched rows carry "NA".
                    if (fromCache)
                    {
                        DataHelper.SetAllRowValues(toWrite, CONSTS.COL_NAME_DalnebexFromCache, "true");
                        DataHelper.SetAllRowValues(toWrite, CONSTS.COL_NAME_DalnebexCachedAt, cachedItem.CreatedAt.EXT_ToStringInvariant(CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING));
                    }
                    else
                    {
                        DataHelper.SetAllRowValues(toWrite, CONSTS.COL_NAME_DalnebexFromCache, "false");
                        DataHelper.SetAllRowValues(toWrite, CONSTS.COL_NAME_DalnebexCachedAt, "NA");
                    }

                    rp.WriteSingle(toWrite);
                }
            }
            catch (Exception ex)
            {
                // If idGetter itself threw, id is still null here, so the log message and extra
                // info show no ID.
                var wex = APIConnectorInterfaces.HTTP_and_Authorisation.WebExceptionDetails.FindAndParseWebException(ex);

                string strEx = WebExceptionDetails.GetBestErrorString(ex, ", ");

                //Don't bother with the log for 404s (no data). Some people don't have any Klout records just enough to make them users..nice. 
                if ((wex == null || wex.StatusCode != 404))
                {
                    // Logged for every failure except a parsed 404; in all cases a single status
                    // row follows.
                    Logger.Error(this, ex, "Error retrieving user topics for Klout ID " + id + ". An empty row will be returned with the status field set to " + strEx, new AdditionalInfo() { { "error", strEx }, { "id", id } });
                }
                using (DataTable dt = DataHelper.CreateDataTable(SELS.TOPICS, true))
                {
                    dt.Rows[0]["status"] = strEx;
                    rp.WriteSingle(dt);
                }
            }
        }

        /// <summary>
        /// Names of the two response arrays that writeUserInfluence reads, in the order their
        /// tables are written.
        /// </summary>
        static string[] INFLUNECE_TYPES = new string[] { @"myInfluencees", @"myInfluencers" };

        /// <summary>
        /// Writes a user's influence as two tables, influencees then influencers. Each table takes
        /// its rows from the //name/entity nodes and gets a type column and the cache-origin
        /// columns. An empty ID writes one INFLUENCEXX status row without calling the API; other
        /// failures are logged unless they are a 404 and become a status row.
        /// </summary>
        private void writeUserInfluence(RequestPackage rp, string id, TimeSpan ts, string apiKey)
        {
            if (string.IsNullOrEmpty(id))
            {
                using (DataTable dt = DataHelper.CreateDataTable(SELS.INFLUENCEXX, true))
                {
                    dt.Rows[0]["status"] = "failure (empty id passed)";
                    rp.WriteSingle(dt);
                }
            }
            else
            {
                try
                {
                    string cacheKey = "UserInfluence_" + id;
                    this.Cache.DeleteCacheItemIfOlderThan(cacheKey, ts);
                    ICachedItem cachedItem = this.Cache.GetCachedItem(cacheKey);
                    bool fromCache = true;

                    XmlDocument doc = APIConnectorInterfaces.Helpers.Xml.CreateSafeXmlDocument(); ;

                    string json = "";

                    if (cachedItem == null || string.IsNullOrEmpty(cachedItem.Data))
                    {
                        string url = @"https://api.klout.com/v2/user.json/" + id + "/influence?key=" + apiKey;
                        json = this.get(url, "UserInfluence", id);
                        fromCache = false;
                    }
                    else
                    {
                        json = cachedItem.Data;
                    }

                    // Fetched and cached JSON go through the same conversion; here the raw JSON is
                    // cached, unlike the wrapped text used for topics.
                    doc = this.DataHelper.ConvertJsonToXml(json);

                    if (!fromCache)
                    {
                        // The save happens only after conversion succeeds, so a response that
                        // fails to convert is never cached.
                        this.Cache.SaveToCache(cacheKey, json);
                    }

                    foreach (string t in INFLUNECE_TYPES)
                    {
                        // For example, "myInfluencers" selects //myInfluencers/entity, giving one
                        // row per entity.
                        XmlNodeList nl = doc.SelectNodes("//" + t + "/entity");

                        using (DataTable toWrite = this.DataHelper.ConvertToDataTable(nl, SELS.INFLUENCEXX))
                        {
                            if (fromCache)
                            {
                                DataHelper.SetAllRowValues(toWrite, CONSTS.COL_NAME_DalnebexFromCache, "true");
                                DataHelper.SetAllRowValues(toWrite, CONSTS.COL_NAME_DalnebexCachedAt, cachedItem.CreatedAt.EXT_ToStringInvariant(CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING));
                            }
                            else
                            {
                                DataHelper.SetAllRowValues(toWrite, CONSTS.COL_NAME_DalnebexFromCache, "false");
                                DataHelper.SetAllRowValues(toWrite, CONSTS.COL_NAME_DalnebexCachedAt, "NA");
                            }

                            //This table only has influencees or influencers so we add a column to that effect.
                            if (t == "myInfluencees")
                            {
                                DataHelper.SetAllRowValues(toWrite, "type", "influencee");
                            }
                            else
                            {
                                DataHelper.SetAllRowValues(toWrite, "type", "influencer");
                            }

                            // Write, rather than WriteSingle, is called once per type, so both
                            // tables are written for this one request.
                            rp.Write(toWrite);
                        }
                    }
                }
                catch (Exception ex)
                {
                    var wex = APIConnectorInterfaces.HTTP_and_Authorisation.WebExceptionDetails.FindAndParseWebException(ex);

                    string strEx = WebExceptionDetails.GetBestErrorString(ex, ", ");

                    //Don't bother with the log for 404s (no data). Some people don't have any Klout records just enough to make them users..nice. 
                    if ((wex == null || wex.StatusCode != 404))
                    {
                        Logger.Error(this, ex, "Error retrieving score for Klout ID " + id + ". An empty row will be returned with the status field set to " + strEx, new AdditionalInfo() { { "error", strEx }, { "id", id } });
                    }
                    using (DataTable dt = DataHelper.CreateDataTable(SELS.INFLUENCEXX, true))
                    {
                        dt.Rows[0]["status"] = strEx;
                        rp.WriteSingle(dt);
                    }

                }
            }
        }

        /// <summary>
        /// Writes one SCORE row. When random is set, it builds a made-up row with no network
        /// access. Otherwise an empty ID gives a status row, and any other ID goes through
        /// cache-then-fetch using the age ts. Failures are logged unless they are a 404, and become
        /// a status row.
        /// </summary>
        private void writeKloutScore(RequestPackage rp, string id, TimeSpan ts, string apiKey, bool random)
        {
            if (random)
            {
                // The columns follow the SCORE table order: status, score, its bucket of ten, then
                // three deltas. The score is roughly normal in [10, 100], and the deltas are uniform
                // in ±2, ±4 and ±6, rounded to two places with a point separator.
                using (var dt = DataHelper.CreateDataTable(SELS.SCORE, false))
                {
                    // randomNormal(10, 100) lands in [10, 100] and centres on 55; the result is
                    // rounded to two decimal places.
                    var score = Math.Round(randomNormal(10, 100), 2);
                    // The bucket comes from whole tens: 57.34 gives (int)5.734 = 5, so "50-59",
                    // and a score of exactly 100 gives "100-109".
                    dt.Rows.Add(
                        "random", 
                        score.EXT_ToPointSeparatedDecimal(),
                        $"{(int)(score / 10) * 10}-{(int)(score / 10) * 10 + 9}",
                        Math.Round(randomDouble(-2, 2), 2).EXT_ToPointSeparatedDecimal(),
                        Math.Round(randomDouble(-4, 4), 2).EXT_ToPointSeparatedDecimal(),
                        Math.Round(randomDouble(-6, 6), 2).EXT_ToPointSeparatedDecimal(), 
                        "NA",
                        "NA"
                    );
                    rp.WriteSingle(dt);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(id))
                {
                    // The true flag gives the table a row at index 0, which the status assignment
                    // below relies on.
                    using (DataTable dt = DataHelper.CreateDataTable(SELS.SCORE, true))
                    {
                        dt.Rows[0]["status"] = "failure (empty id passed)";
                        rp.WriteSingle(dt);
                    }
                }
                else
                {
                    try
                    {
                        string cacheKey = "KloutScore_" + id;
                        this.Cache.DeleteCacheItemIfOlderThan(cacheKey, ts);
                        ICachedItem cachedItem = this.Cache.GetCachedItem(cacheKey);

                        if (cachedItem == null || string.IsNullOrEmpty(cachedItem.Data))
                        {
                            string url = @"https://api.klout.com/v2/user.json/" + id + "/score?key=" + apiKey;
                            string json = this.get(url, "KloutScore", id);

                            // A literal "null" body writes a status row and returns without
                            // caching, so the next request fetches again.
                            if (json == "null")
                            {
                                using (DataTable dt = DataHelper.CreateDataTable(SELS.SCORE, true))
                                {
                                    dt.Rows[0]["status"] = "Error: null returned";
                                    rp.WriteSingle(dt);
                                }
                                return;
                            }

                            XmlDocument doc = APIConnectorInterfaces.Helpers.Xml.CreateSafeXmlDocument(); ;

                            doc = this.DataHelper.ConvertJsonToXml(json);
                            // "DATA" is selected relative to the document, not as //DATA, so only
                            // a top-level DATA element is read; the Rows[0] assignments below need
                            // it to produce a row.
                            using (DataTable toWrite = this.DataHelper.ConvertToDataTable(doc.SelectNodes("DATA"), SELS.SCORE))
                            {
                                // The cache is written only after ConvertToDataTable succeeds, so
                                // a response that fails to convert is never cached.
                                this.Cache.SaveToCache(cacheKey, json);
                                toWrite.Rows[0][CONSTS.COL_NAME_DalnebexFromCache] = "false";
                                toWrite.Rows[0][CONSTS.COL_NAME_DalnebexCachedAt] = "NA";
                                rp.WriteSingle(toWrite);
                            }
                        }
                        else
                        {
                            XmlDocument doc = APIConnectorInterfaces.Helpers.Xml.CreateSafeXmlDocument(); ;
                            // Cached JSON is parsed again on each request; only the origin columns
                            // differ from the fetched path.
                            doc = this.DataHelper.ConvertJsonToXml(cachedItem.Data);
                            using (DataTable toWrite = this.DataHelper.ConvertToDataTable(doc.SelectNodes("DATA"), SELS.SCORE))
                            {
                                toWrite.Rows[0][CONSTS.COL_NAME_DalnebexFromCache] = "true";
                                toWrite.Rows[0][CONSTS.COL_NAME_DalnebexCachedAt] = cachedItem.CreatedAt.EXT_ToStringInvariant(CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING);
                                rp.WriteSingle(toWrite);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Same handling as the other writers: a parsed 404 is not logged, and
                        // every failure yields one status row.
                        var wex = APIConnectorInterfaces.HTTP_and_Authorisation.WebExceptionDetails.FindAndParseWebException(ex);

                        string strEx = WebExceptionDetails.GetBestErrorString(ex, ", ");

                        //Don't bother with the log for 404s (no data). Some people don't have any Klout records just enough to make them users..nice.
                        if (wex == null || wex.StatusCode != 404)
                        {
                            Logger.Error(this, ex, "Error retrieving score for Klout ID " + id + ". An empty row will be returned with the status field set to " + strEx, new AdditionalInfo() { { "error", strEx }, { "id", id } });
                        }
                        using (DataTable dt = DataHelper.CreateDataTable(SELS.SCORE, true))
                        {
                            dt.Rows[0]["status"] = strEx;
                            rp.WriteSingle(dt);
                        }
                    }
                }
            }
        }


        #region properties

        /// <summary>
        /// Declares the API base as the only resource the connector needs.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            return new SimpleRequiredPermissionsList(
                "https://api.klout.com/v2/"
            );
        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            // Points users to the service's support account for status updates.
            return UsefulLink.Single("Klout Support (On Twitter)", "https://twitter.com/KloutSupport");
        }

        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            // Link to the API documentation.
            return UsefulLink.Single("API Docs", "http://developer.klout.com/io-docs");
        }

        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            // Link to the API terms of use.
            return UsefulLink.Single("API Terms of Use", "https://klout.com/s/developers/tos");
        }

        #endregion

        /// <summary>
        /// Uniform value in [min, max): for example, with min -2, max 2 and NextDouble 0.25, it
        /// gives 0.25 * 4 - 2 = -1.
        /// </summary>
        private double randomDouble(int min, int max)
        {
            double d;
            lock (_random)
            {
                d = _random.NextDouble();
            }
            d *= (max - min);
            d += min;
            return d;
        }

        /// <summary>
        /// Produces a standard normal value, clamps it to [-4, 4], then maps it linearly onto [min,
        /// max]. Dividing by 4 gives [-1, 1], and adding 1 then halving gives [0, 1]. For 10 to
        /// 100, a value of 0 becomes 0.5 and then 10 + 0.5 * 90 = 55, while a clamped 4 becomes
        /// 100.
        /// </summary>
        private double randomNormal(int min, int max)
        {
            double u1, u2;
            // Both draws are taken under one lock, so another thread cannot interleave with them.
            lock (_random)
            {
                u1 = _random.NextDouble();
                u2 = _random.NextDouble();
            }
            // Box-Muller transform of two uniform draws into one standard normal value.
            double randStdNormal = Math.Sqrt(-2 * Math.Log(u1)) * Math.Sin(2 * Math.PI * u2);
            if (randStdNormal > 4) { randStdNormal = 4; }
            if (randStdNormal < -4) { randStdNormal = -4; }
            randStdNormal = randStdNormal / 4.0;
            randStdNormal++;
            randStdNormal = randStdNormal / 2;
            randStdNormal *= (max - min);
            randStdNormal = randStdNormal + min;

            return randStdNormal;
        }

        /// <summary>
        /// Static, so the limit of three concurrent API calls is shared by every connector instance
        /// in the process.
        /// </summary>
        static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(3);
        /// <summary>
        /// Reports this connector in the premium price band.
        /// </summary>
        public override ePriceBand GetPriceBand() { return ePriceBand.Premium; }

    }
}
