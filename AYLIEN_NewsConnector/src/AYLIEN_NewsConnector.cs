/*
 * Connects a host data platform to the AYLIEN News API and exposes six tables: an authentication
 * check, story search, a single story, related stories, coverages, time series and trends.
 * PopulateTableSet declares the parameters and tables and hooks a header handler onto the shared
 * HTTP helper. onRequestTable takes a snapshot of the parameter values into an Inputs object, and
 * WriteTable picks an endpoint and query for the table. Every call waits on a throttler keyed by
 * the credentials first. JSON responses are turned into XML, and the selectors map them to rows.
 * Search pages through results with a cursor until the row limit is reached or the cursor runs
 * out.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using APIConnectorInterfaces;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;

namespace AYLIEN_NewsConnector
{
    /// <summary>
    /// Connector for the news API. Credentials travel with each request as a State object and reach
    /// the HTTP headers through onConfigureRequest, so none of the request methods build auth
    /// headers themselves.
    /// </summary>
    public class AYLIEN_NewsConnector : APIConnectorInterfaces.APIConnectorBase
    {
        #region Members/ Constants
        /// <summary>
        /// The minimum and the default are both 60, so the calls-per-minute setting can be raised
        /// above 60 but never lowered below it.
        /// </summary>
        private const int MIN_MAX_NEWS_CALLS_PER_MINUTE = 60;
        private const int DEFAULT_MAX_NEWS_CALLS_PER_MINUTE = 60;
        /// <summary>
        /// Date pattern for the published_at range filters; the T and Z are written out literally
        /// between the date and time parts.
        /// </summary>
        private const string ISO8601Format = @"yyyy-MM-ddTHH:mm:ssZ";
        /// <summary>
        /// Page size for the paged endpoints. It is also the lower bound for maxResults, so a
        /// Search always asks for at least one full page.
        /// </summary>
        private const int NewsPageSize = 100;

        /// <summary>
        /// The parameter objects are instance fields shared by every table request; onRequestTable
        /// copies their current values into an Inputs object per request.
        /// </summary>
        private ParameterSimple pNewsAppId;
        private ParameterSimple pNewsAppKey;
        private ParameterSimple pNewsAPICallsPerMinute;
        private ParameterSimple pNewsText;
        private ParameterSimple pNewsPublishedAfter;
        private ParameterSimple pNewsPublishedBefore;
        private ParameterSimple pNewsLanguage;
        private ParameterSimple pNewsAuthorName;
        private ParameterSimple pNewsStoryId;
        private ParameterSimple pNewsTimeBack;
        private ParameterSimple pNewsTimeBackUnits;
        private ParameterSimple pNewsField;
        private ParameterSimple pNewsMaxResults;
        #endregion

        #region Properties
        public override string APIVersion => "v1";

        public override string HelpUrl => "";

        public override string Name => "Garvovex AYLIEN News Connector";
        #endregion

        #region Setup
        /// <summary>
        /// Shared HTTP helper. It is obtained once in PopulateTableSet, and every request made
        /// through it gets the credential headers from onConfigureRequest.
        /// </summary>
        private IHttpHelper _httpHelper;

        /// <summary>
        /// Declares every parameter and table definition. It also subscribes onConfigureRequest to
        /// the helper, so this must run before any table is requested or no credential headers
        /// would be sent.
        /// </summary>
        protected override void PopulateTableSet(APIConnectorInterfaces.Tables_and_Data.Parameters.TableSet ts)
        {
            _httpHelper = base.HostServices.GetHttpHelper();
            _httpHelper.ConfigureRequest += onConfigureRequest;

            #region Setup common settings
            // The app id and key are encrypted connection parameters, required by every table
            // below.
            pNewsAppId = new ParameterSimple("appId")
            {
                Label = "API app id",
                ParameterMode = eInputParameterMode.Required,
                Encrypted = true,
                Type = eInputParameterType.String,
                Notes = "Please enter your AYLIEN News API app id.",
                IsConnectionParam = true
            };

            pNewsAppKey = new ParameterSimple("appKey")
            {
                Label = "API app key",
                ParameterMode = eInputParameterMode.Required,
                Encrypted = true,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.DynamicText,
                Notes = "Please enter your AYLIEN News API app key.",
                IsConnectionParam = true
            };

            // Read later with DEFAULT_MAX_NEWS_CALLS_PER_MINUTE as the fallback, so a blank value
            // gives 60 calls per minute.
            pNewsAPICallsPerMinute = new ParameterSimple("apiCallsPerMinute")
            {
                Label = "Max API Calls Per Minute",
                ParameterMode = eInputParameterMode.Required,
                Type = eInputParameterType.Numeric,
                DefaultValue = DEFAULT_MAX_NEWS_CALLS_PER_MINUTE.ToString(),
                Minimum = MIN_MAX_NEWS_CALLS_PER_MINUTE,
                Notes = $"Defaults to {DEFAULT_MAX_NEWS_CALLS_PER_MINUTE}."
            };

            pNewsText = new ParameterSimple("text")
            {
                Label = "Text keyword",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String,
                Notes = "Find stories whose title or body contains a specific keyword. Note this supports boolean operators."
            };

            pNewsPublishedAfter = new ParameterSimple("publishedAfter")
            {
                Label = "Published after",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Date,
                Notes = "Find stories whose 'published at' is greater than the specified value"
            };

            pNewsPublishedBefore = new ParameterSimple("publishedBefore")
            {
                Label = "Published before",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Date,
                Notes = "Find stories whose 'published at' is less than the specified value"
            };

            pNewsLanguage = new ParameterSimple("language")
            {
                Label = "Language",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.DynamicList,
                Notes = "Find stories whose language is the specified value"
            };
            // The leading empty entry lets the user choose no language. An empty language[] value
            // is then passed in the query.
            pNewsLanguage.SetPossibleValues(new string[]
            {
                "",
                "en",
                "de",
                "fr",
                "it",
                "es",
                "pt"
            });

            pNewsAuthorName = new ParameterSimple("authorName")
            {
                Label = "Author Name",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String,
                Notes = "Find stories whose author full name contains the specified value"
            };

            pNewsStoryId = new ParameterSimple("storyId")
            {
                Label = "Story Id",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String,
                Notes = "Single news story id"
            };
            // Story ids must be numeric and no longer than 50 characters before any request is
            // built with them.
            pNewsStoryId.AddValidationRule(new APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules.LengthValidationRule(50));
            pNewsStoryId.AddValidationRule(new APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules.NumericValidationRule());

            // Used only by TimeSeries, together with timeBackUnits, to build relative date-math
            // ranges. The allowed range is 1 to 1440 units.
            pNewsTimeBack = new ParameterSimple("timeBack")
            {
                Label = "Time to go back",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Numeric,
                DefaultValue = "7",
                Minimum = 1,
                Maximum = 1440,
                Notes = "How far back in time to go e.g. 7 DAYS."
            };

            pNewsTimeBackUnits = new ParameterSimple("timeBackUnits")
            {
                Label = "Units for time to go back",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.DynamicList,
                Notes = "Units for time to go back e.g. HOUR, DAY etc."
            };
            pNewsTimeBackUnits.SetPossibleValues(new string[]
            {
                "HOUR",
                "DAY"
            });

            // Index 1 of the HOUR, DAY list, so the default unit is DAY. Reordering the list above
            // changes this default.
            pNewsTimeBackUnits.DefaultValue = pNewsTimeBackUnits.PossibleValues.ElementAt(1).Value;

            // Trends requires one of these field names. It is sent unchanged as the field query
            // value.
            pNewsField = new ParameterSimple("field")
            {
                Label = "Field",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.DynamicList,
                Notes = "Specify the trend field"
            };
            pNewsField.SetPossibleValues(new string[]
            {
                "author.name",
                "source.name",
                "source.domain",
                "keywords",
                "entities.title.text",
                "entities.title.type",
                "entities.title.links.dbpedia",
                "entities.body.text",
                "entities.body.type",
                "entities.body.links.dbpedia",
                "hashtags",
                "categories.id",
                "sentiment.title.polarity",
                "sentiment.body.polarity"
            });

            // The 500 default here matches the GetValueOrDefault(500) fallback used by Search in
            // WriteTable; keep the two in step.
            pNewsMaxResults = new ParameterSimple("maxResults")
            {
                Label = "Max results",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Numeric,
                DefaultValue = "500",
                Minimum = NewsPageSize,
                Maximum = 10000,
                Notes = $"Value should be between {NewsPageSize} and {10000}. If left blank defaults to {"500"}."
            };

            #endregion

            #region Table definitions
            // Connection check table. A row whose authenticated column holds "true" counts as
            // success, and error_message carries the failure text written by WriteAuthCheckTable.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .AsRequired(pNewsAppId, pNewsAppKey)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            // The only paged table; WriteTable routes it through WriteLoopedTableInternal. All
            // other tables make a single request.
            ts.AddTableDefinition("Search")
                .AsRequired(pNewsAppId, pNewsAppKey)
                .AsOptional(pNewsAPICallsPerMinute)
                .AsOptional(pNewsText, pNewsPublishedAfter, pNewsPublishedBefore, pNewsLanguage, pNewsAuthorName, pNewsMaxResults)
                .SetNotes("Allows you to search for news stories. Some parameters support boolean operators - see <a href='https://newsapi.aylien.com/docs/boolean-operators' target='_blank'>here</a>.");
                
            ts.AddTableDefinition("Story")
                .AsRequired(pNewsAppId, pNewsAppKey)
                .AsOptional(pNewsAPICallsPerMinute)
                .AsRequired(pNewsStoryId)
                .SetNotes("Retrieves a specific story by ID.");
            
            ts.AddTableDefinition("RelatedSearch")
                .AsRequired(pNewsAppId, pNewsAppKey)
                .AsOptional(pNewsAPICallsPerMinute)
                .AsRequired(pNewsStoryId)
                .AsOptional(pNewsPublishedAfter, pNewsPublishedBefore, pNewsLanguage, pNewsAuthorName)
                .SetNotes("Retrieves stories related to a specific story ID.");
            
            ts.AddTableDefinition("Coverage")
                .AsRequired(pNewsAppId, pNewsAppKey)
                .AsOptional(pNewsAPICallsPerMinute)
                .AsRequired(pNewsStoryId)
                .SetNotes("Retrieves coverages for a story.");
            
            // Takes a relative window (timeBack plus units) instead of the published after and
            // before dates that Search and RelatedSearch use.
            ts.AddTableDefinition("TimeSeries")
                .AsRequired(pNewsAppId, pNewsAppKey)
                .AsOptional(pNewsAPICallsPerMinute, pNewsText)
                .AsOptional(pNewsTimeBack, pNewsTimeBackUnits, pNewsLanguage, pNewsAuthorName)
                .SetNotes("Retrieves time series. Some parameters support boolean operators - see <a href='https://newsapi.aylien.com/docs/boolean-operators' target='_blank'>here</a>.");
            
            ts.AddTableDefinition("Trends")
                .AsRequired(pNewsAppId, pNewsAppKey)
                .AsOptional(pNewsAPICallsPerMinute)
                .AsRequired(pNewsField)
                .AsOptional(pNewsLanguage, pNewsAuthorName)
                .SetNotes("Used for finding trends.");
            #endregion
        }
        #endregion

        #region HTTP
        /// <summary>
        /// Runs before every request made through _httpHelper. It relies on the request state being
        /// a State object, which each call in this class supplies as i.News, and adds the app id
        /// and key headers and a JSON Accept header.
        /// </summary>
        void onConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            var s = e.State as State;
            e.WebRequest.Headers.Add("X-AYLIEN-NewsAPI-Application-ID", s.AppId);
            e.WebRequest.Headers.Add("X-AYLIEN-NewsAPI-Application-Key", s.AppKey);
            e.WebRequest.Accept = "application/json";
        }
        #endregion

        #region Get Data
        /// <summary>
        /// Entry point for a table request. The parameter values are read inside the validation
        /// callback and copied into a local Inputs, so the rest of the request works from its own
        /// snapshot instead of the shared parameter fields.
        /// </summary>
        public override void onRequestTable(APIConnectorInterfaces.RequestPackage r)
        {
            var i = new Inputs();
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                i.newsAppId = pNewsAppId.CurrentValue;
                i.newsAppKey = pNewsAppKey.CurrentValue;
                i.newsText = pNewsText.CurrentValue;
                i.newsPublishedAfter = pNewsPublishedAfter.CurrentValueAsDate();
                i.newsPublishedBefore = pNewsPublishedBefore.CurrentValueAsDate();
                i.newsLanguage = pNewsLanguage.CurrentValue;
                i.newsAuthorName = pNewsAuthorName.CurrentValue;
                i.newsStoryId = pNewsStoryId.CurrentValue;
                i.newsTimeBack = pNewsTimeBack.CurrentValueAsInt();
                i.newsTimeBackUnits = pNewsTimeBackUnits.CurrentValue;
                i.newsField = pNewsField.CurrentValue;
                // The 60 fallback keeps the throttler from being built with a blank rate.
                i.newsAPICallsPerMinute = pNewsAPICallsPerMinute.CurrentValueAsInt(DEFAULT_MAX_NEWS_CALLS_PER_MINUTE);
                i.newsMaxResults = pNewsMaxResults.CurrentValueAsInt();
            });
            // Dispatch happens after validation, so WriteTable can assume required parameters such
            // as storyId or field are present.
            WriteTable(r, i);
        }

        /// <summary>
        /// Maps the table name to an endpoint, a query, the XPath of the result array inside the
        /// converted XML, and a selector list. An unknown name throws an unsupported-table
        /// exception.
        /// </summary>
        private void WriteTable(APIConnectorInterfaces.RequestPackage r, Inputs i)
        {
            var tableName = r.TableName;

            switch (tableName)
            {
                case "CanAuthenticate":
                    {
                        // A cheap probe: a search for a fixed phrase with per_page=1. Any response
                        // that does not throw counts as authenticated.
                        var url = $"https://api.newsapi.aylien.com/api/v1/stories?text={APIConnectorInterfaces.Helpers.Web.UrlEncode("test authentication")}&per_page=1";
                        WriteAuthCheckTable(url, i.News, i, r);
                        break;
                    }

                case "Search":
                    {
                        var url = $"https://api.newsapi.aylien.com/api/v1/stories";
                        var isPreview = false;
                        var maxResults = NewsPageSize;
                        // Preview in integrated script mode: the page size becomes the preview row
                        // limit. isPreview also stops the loop after the first page, because
                        // WriteLoopedTableInternal ignores the next cursor in preview.
                        if (r.Environment == eEnvironment.Script && HostServices.Environment.IsRunningIntegratedInSense)
                        {
                            isPreview = true;
                            maxResults = CONSTS.SENSE_PREVIEW_ROW_LIMIT;
                        }

                        // A List rather than Param.Get output, because WriteLoopedTableInternal
                        // must add and replace the cursor parameter before building each page URL.
                        var parameters = new List<Param>()
                        {
                            new Param("text", i.newsText, true),
                            new Param("published_at.start", i.newsPublishedAfter.HasValue ? i.newsPublishedAfter.Value.EXT_ToStringInvariant(ISO8601Format) : "", true),
                            new Param("published_at.end", i.newsPublishedBefore.HasValue ? i.newsPublishedBefore.Value.EXT_ToStringInvariant(ISO8601Format) : "", true),
                            new Param("language[]", i.newsLanguage, true),
                            new Param("author.name", i.newsAuthorName, true),
                            new Param("per_page", maxResults),
                            new Param("return[]", "id", true),
                            new Param("return[]", "title", true),
                            new Param("return[]", "source", true),
                            new Param("return[]", "author", true),
                            new Param("return[]", "keywords", true),
                            new Param("return[]", "hashtags", true),
                            new Param("return[]", "characters_count", true),
                            new Param("return[]", "words_count", true),
                            new Param("return[]", "sentences_count", true),
                            new Param("return[]", "paragraphs_count", true),
                            new Param("return[]", "sentiment", true),
                            new Param("return[]", "language", true),
                            new Param("return[]", "published_at", true),
                            new Param("return[]", "links", true)
                    };
                        // A blank maxResults falls back to the documented default of 500 through
                        // GetValueOrDefault.
                        WriteLoopedTableInternal(url, parameters, i.News, i, r, "//DATA/stories", SELS.News, i.newsMaxResults.GetValueOrDefault(500), isPreview);
                        // The number of rows written is bounded by the maxResults argument, not by
                        // per_page.
                        break;
                    }

                case "Story":
                    {
                        var url = $"https://api.newsapi.aylien.com/api/v1/stories";
                        // Param.Get output is appended directly after the endpoint URL, so it
                        // supplies the whole query part.
                        var parameters = Param.Get(
                            new Param("id[]", i.newsStoryId, true),
                            new Param("return[]", "id", true),
                            new Param("return[]", "title", true),
                            new Param("return[]", "body", true),
                            new Param("return[]", "author", true),
                            new Param("return[]", "language", true),
                            new Param("return[]", "published_at", true),
                            new Param("return[]", "links", true));
                        // Single request. The story is filtered by id[], so the stories array
                        // holds at most the matching story, and it is mapped with the story
                        // selectors that include body.
                        WriteTableInternal($"{url}{parameters}", i.News, i, r, "//DATA/stories", SELS.NewsStory);
                        break;
                    }

                case "RelatedSearch":
                    {
                        var url = $"https://api.newsapi.aylien.com/api/v1/related_stories";
                        var parameters = Param.Get(
                            new Param("story_id", i.newsStoryId, true),
                            new Param("published_at.start", i.newsPublishedAfter.HasValue ? i.newsPublishedAfter.Value.EXT_ToStringInvariant(ISO8601Format) : "", true),
                            new Param("published_at.end", i.newsPublishedBefore.HasValue ? i.newsPublishedBefore.Value.EXT_ToStringInvariant(ISO8601Format) : "", true),
                            new Param("language[]", i.newsLanguage, true),
                            new Param("author.name", i.newsAuthorName, true),
                            new Param("per_page", NewsPageSize),
                            new Param("return[]", "id", true),
                            new Param("return[]", "title", true),
                            new Param("return[]", "source", true),
                            new Param("return[]", "author", true),
                            new Param("return[]", "keywords", true),
                            new Param("return[]", "hashtags", true),
                            new Param("return[]", "characters_count", true),
                            new Param("return[]", "words_count", true),
                            new Param("return[]", "sentences_count", true),
                            new Param("return[]", "paragraphs_count", true),
                            new Param("return[]", "sentiment", true),
                            new Param("return[]", "language", true),
                            new Param("return[]", "published_at", true),
                            new Param("return[]", "links", true));
                        // Single request of up to NewsPageSize related stories. There is no cursor
                        // paging here, unlike Search.
                        WriteTableInternal($"{url}{parameters}", i.News, i, r, "//DATA/related_stories", SELS.News);
                        break;
                    }

                case "Coverage":
                    {
                        var url = $"https://api.newsapi.aylien.com/api/v1/coverages";
                        var parameters = Param.Get(
                            new Param("story_id", i.newsStoryId, true),
                            new Param("per_page", NewsPageSize),
                            new Param("return[]", "id", true),
                            new Param("return[]", "title", true),
                            new Param("return[]", "source", true),
                            new Param("return[]", "author", true),
                            new Param("return[]", "keywords", true),
                            new Param("return[]", "hashtags", true),
                            new Param("return[]", "characters_count", true),
                            new Param("return[]", "words_count", true),
                            new Param("return[]", "sentences_count", true),
                            new Param("return[]", "paragraphs_count", true),
                            new Param("return[]", "sentiment", true),
                            new Param("return[]", "language", true),
                            new Param("return[]", "published_at", true),
                            new Param("return[]", "links", true));
                        // Single request for coverages of the story. Rows come from the coverages
                        // array with the same selectors as Search.
                        WriteTableInternal($"{url}{parameters}", i.News, i, r, "//DATA/coverages", SELS.News);
                        break;
                    }

                case "TimeSeries":
                    {
                        var url = $"https://api.newsapi.aylien.com/api/v1/time_series";
                        // Builds date-math strings from timeBack and the unit. For example, 7 and
                        // DAY give published_at.start NOW-7DAYS/DAY, published_at.end NOW/DAY and
                        // period +1DAY, which is one bucket per day over the last seven days.
                        var parameters = Param.Get(
                            new Param("text", i.newsText, true),
                            new Param("published_at.start", $"NOW-{i.newsTimeBack}{i.newsTimeBackUnits}S/{i.newsTimeBackUnits}", true),
                            new Param("published_at.end", $"NOW/{i.newsTimeBackUnits}", true),
                            new Param("period", $"+1{i.newsTimeBackUnits}", true),
                            new Param("language[]", i.newsLanguage, true),
                            new Param("author.name", i.newsAuthorName, true)
                            );
                        WriteTableInternal($"{url}{parameters}", i.News, i, r, "//DATA/time_series", SELS.NewsTimeSeries);
                        break;
                    }

                case "Trends":
                    {
                        var url = $"https://api.newsapi.aylien.com/api/v1/trends";
                        var parameters = Param.Get(
                            new Param("field", i.newsField, true),
                            new Param("language[]", i.newsLanguage, true),
                            new Param("author.name", i.newsAuthorName, true)
                            );
                        // Trend rows come from the trends array. No paging or per_page is sent.
                        WriteTableInternal($"{url}{parameters}", i.News, i, r, "//DATA/trends", SELS.NewsTrends);
                        break;
                    }

                default:
                    {
                        throw new APIConnectorUnsupportedTableException(this, r.TableName);
                    }
            }
        }

        #region Throttling
        /// <summary>
        /// Returns the throttler shared by every request made with the same app id and key.
        /// Integrated in Sense, its last-request time is kept through a connector-scoped
        /// serialization service. Otherwise one instance is cached in memory per key.
        /// </summary>
        ICallThrottler GetCallThrottler(Inputs i)
        {
            CallThrottler throttler = null;

            // Credentials are part of the key, so different accounts are throttled separately
            // while repeated requests for one account share a limit.
            var key = $"Throttler-{i.newsAppId}-{i.newsAppKey}";
            if (HostServices.Environment.IsRunningIntegratedInSense)
            {
                var s = HostServices.GetConnectorScopedSerializationServiceCreator(key); 
                throttler = new CallThrottler(i.newsAPICallsPerMinute, s, "LastRequest");
            }
            else
            {
                throttler = ConnectorScopedInMemoryStore.Get(key, () => CallThrottler.CreateFromMaxCallsPerMinute(i.newsAPICallsPerMinute));
            }

            // Applied even to a cached throttler, so a changed calls-per-minute setting takes
            // effect on the next request.
            throttler.SetMaxCallsPerMinute(i.newsAPICallsPerMinute);
            return throttler;
        }
        #endregion

        #region Write Auth Check Table
        /// <summary>
        /// Writes a single row: "true" and "NA" on success, or "false" and the exception message on
        /// failure. A failed credential check becomes data rather than an error.
        /// </summary>
        void WriteAuthCheckTable(string url, State state, Inputs i, RequestPackage r)
        {
            // Waits before the probe too, so the check counts against the same per-minute budget
            // as data requests.
            GetCallThrottler(i).Wait();

            using (var t = new DataTable())
            {
                t.Columns.Add("authenticated");
                t.Columns.Add("error_message");

                try
                {
                    var start = DateTime.Now;
                    _httpHelper.MakeRequest(eHTTPMethod.GET, url, null, state);
                    // Recorded only when the request returns; a throwing request skips tracking
                    // and goes straight to the catch.
                    TrackAPICall(start, TrackingInfo.Table(r.TableName));
                    t.Rows.Add("true", "NA");
                }
                catch (Exception e)
                {
                    t.Rows.Add("false", e.Message);
                }

                r.WriteSingle(t);
            }
        }
        #endregion
        #region Write Table Internal
        /// <summary>
        /// Shared path for the non-paged tables: throttle, one GET, tracking, JSON to XML, select
        /// the result nodes, convert them with the selectors, and make one WriteSingle call.
        /// </summary>
        void WriteTableInternal(string startUrl, State state, Inputs i, RequestPackage r, string nodeSelector, List<Selector> selectors)
        {
            GetCallThrottler(i).Wait();

            var startApiCall = DateTime.Now;
            string resultJson = _httpHelper.Get(startUrl, state);
            TrackAPICall(startApiCall, TrackingInfo.Table(r.TableName));

            #region Convert to xml (xml needed for intellisense selectors)
            var y = base.DataHelper.ConvertJsonToXml(resultJson);
            // The node selector points at the repeated array inside the converted document, for
            // example the related stories array, so each selected node becomes one row.
            var results = y.SelectNodes(nodeSelector);
            #endregion

            #region Convert to datatable, write and save state    
            using (var t = base.DataHelper.ConvertToDataTable(results, selectors))
            {
                r.WriteSingle(t);
            }
            #endregion
        }
        #endregion
        #region Write Looped Table Internal
        /// <summary>
        /// Cursor paging for Search. It adds a cursor parameter to the caller's list, then
        /// requests, trims and writes page by page. It stops at maxResults, on cancellation, when
        /// the cursor is missing, empty or unchanged, or after one page in preview.
        /// </summary>
        void WriteLoopedTableInternal(string url, List<Param> parameters, State state, Inputs i, RequestPackage r, string nodeSelector, List<Selector> selectors, int maxResults, bool isPreview)
        {
            // An asterisk requests the first page; later pages use the next_page_cursor value from
            // the previous response.
            string cursor = "*";
            Param pCursor = new Param("cursor", cursor, true);
            parameters.Add(pCursor);

            string startUrl = $"{url}{Param.Get(parameters.ToArray())}";

            int numResults = 0;
            int currentPage = 1;
            // Both conditions are checked before each request. For example, with 100 rows per page
            // and maxResults 500, the fifth page brings numResults to 500 and no sixth request is
            // made.
            while (startUrl != null && numResults < maxResults)
            {
                GetCallThrottler(i).Wait();

                var startApiCall = DateTime.Now;
                string resultJson = _httpHelper.Get(startUrl, state);
                TrackAPICall(startApiCall, TrackingInfo.TableAndPage(r.TableName, currentPage));

                // Checked straight after the request, so a cancelled run stops before converting
                // or writing that page.
                if (r.Progress.Cancelled)
                    break; // nothing to write

                #region Convert to xml (Xml needed for intellisense selectors)
                var y = base.DataHelper.ConvertJsonToXml(resultJson);
                var results = y.SelectNodes(nodeSelector);
                // Trims the last page to the remaining quota. With maxResults 250 and full pages
                // of 100, the third page has min(100, 50) = 50 rows kept.
                int calcCount = Math.Min(results.Count, maxResults - numResults);

                #region Get node results - slightly more complex as looping round
                var validNodes = new List<XmlNode>();
                for (int j = 0; j < calcCount; j++)
                {
                    validNodes.Add(results.Item(j));
                }
                #endregion

                numResults += validNodes.Count;
                #endregion

                // Progress uses maxResults as the total even if the API runs out of stories first.
                r.Progress.Set(maxResults, numResults, $"Retrieving page {currentPage} of results ({numResults} of {maxResults})");

                #region Check to see if we should break before we start writing
                if (r.Progress.Cancelled)
                {
                    break;
                }
                #endregion

                #region Convert to datatable and write
                using (var t = base.DataHelper.ConvertToDataTable(validNodes, selectors))
                {
                    // Write is called once per page, whereas the single-request tables call
                    // WriteSingle once.
                    r.Write(t);
                }
                #endregion

                #region Get changed cursor
                var newCursorNode = y.SelectSingleNode("//DATA/next_page_cursor");
                // In preview the next cursor is ignored, so only the first page is fetched. A
                // missing or empty cursor node also ends the loop.
                if (!isPreview && newCursorNode != null && !string.IsNullOrEmpty(newCursorNode.InnerText))
                {
                    string newCursor = newCursorNode.InnerText;
                    // A repeated cursor would request the same page again and loop until
                    // maxResults was reached, so the loop stops instead.
                    if (newCursor == cursor)
                    {
                        startUrl = null; //Stop if page is unchanged
                    }
                    else
                    {
                        cursor = newCursor;
                        // Removes the previous cursor Param by reference before adding the new
                        // one, so the query carries exactly one cursor value.
                        parameters.Remove(pCursor);
                        pCursor = new Param("cursor", cursor, true);
                        parameters.Add(pCursor);

                        startUrl = $"{url}{Param.Get(parameters.ToArray())}";
                    }
                }
                else
                {
                    startUrl = null;
                }
                #endregion

                currentPage++;
            }
        }

        #endregion
        #endregion

        #region Get Additional Fields

        /// <summary>
        /// Adds derived timestamp, date and time fields for any column whose name contains
        /// publishedAt. For an ISO 8601 value, the first 10 characters are the date and the 8
        /// characters from position 12 are the time, skipping the T at position 11. Other columns
        /// get null, meaning no extra fields.
        /// </summary>
        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {
            if (columnName.Contains("publishedAt"))
            {
                return new[] {GetAdditionalFieldsHelper.Timestamp($"left({columnName}, 10) & ' ' & mid({columnName}, 12, 8)", "YYYY-MM-DD hh:mm:ss", qualifier, columnName),
                                GetAdditionalFieldsHelper.Date($"left({columnName}, 10)", "YYYY-MM-DD", qualifier, columnName),
                                GetAdditionalFieldsHelper.Time($"mid({columnName}, 12, 8)", "hh:mm:ss", qualifier, columnName)};
            }

            return null;
        }

        #endregion

        #region Required Permissions
        public override IRequiredPermissions GetRequiredPermissions()
        {
            // The wildcard covers every endpoint this connector calls, including the auth probe.
            return new SimpleRequiredPermissionsList("https://api.newsapi.aylien.com/api/v1/*");
        }
        #endregion

        #region Useful links (help)
        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return base.GetAPIChangeLog();
        }

        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("API Documentation", "https://newsapi.aylien.com/docs/introduction");
        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single("API Status", "https://status.aylien.com/");
        }

        public override string GetRSSFeedForAPI()
        {
            return @"http://blog.aylien.com/feed/";
        }

        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return UsefulLink.Single("TERMS AND CONDITIONS - AYLIEN News API", "https://newsapi.aylien.com/tos");
        }
        #endregion

        #region Price band
        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.CommercialPaid;
        }
        #endregion

        #region Connector input/output structures
        /// <summary>
        /// Per-request snapshot of the parameter values filled in onRequestTable. Nullable fields
        /// come from optional parameters that may be blank.
        /// </summary>
        private class Inputs
        {
            internal string newsAppId;
            internal string newsAppKey;
            internal int? newsTimeBack;
            internal int? newsMaxResults;
            internal int newsAPICallsPerMinute;
            internal string newsText;
            internal string newsLanguage;
            internal string newsAuthorName;
            internal string newsStoryId;
            internal string newsTimeBackUnits;
            internal string newsField;
            internal DateTime? newsPublishedAfter;
            internal DateTime? newsPublishedBefore;

            /// <summary>
            /// Builds a new State from the snapshot's credentials on each access. This is the
            /// object onConfigureRequest reads the headers from.
            /// </summary>
            public State News => new State(
                newsAppId,
                newsAppKey);
        }

        /// <summary>
        /// Immutable app id and key pair passed as request state through the HTTP helper to
        /// onConfigureRequest.
        /// </summary>
        private class State
        {
            readonly string _appId;
            readonly string _appKey;

            public string AppId => _appId;
            public string AppKey => _appKey;

            public State(string appId, string appKey)
            {
                _appId = appId;
                _appKey = appKey;
            }
        }
        #endregion
    }
}
