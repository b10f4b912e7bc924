/*
 * Exposes the AYLIEN text API as four tables: a credentials check, sentiment analysis, and
 * summaries of either supplied text or a web page. PopulateTableSet declares the parameters and
 * tables and hooks the HTTP helper's request event, so it has to run before any request is served.
 * Each request copies the current parameter values into a per-request Inputs object, then
 * WriteTable picks the endpoint and query by table name. Both writers wait on a call throttler
 * keyed by the credentials and send a GET whose headers are filled from a State object. Each then
 * writes one DataTable back to the request.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace AYLIEN_SentimentConnector
{
    public class AYLIEN_SentimentConnector : APIConnectorBase
    {
        /// <summary>
        /// Lowest value the calls-per-minute parameter accepts; it equals the default, so a user
        /// can only raise the rate, never lower it.
        /// </summary>
        const int MIN_MAX_SENTIMENT_CALLS_PER_MINUTE = 60;
        /// <summary>
        /// Used both as the parameter's displayed default and as the fallback in onRequestTable
        /// when no value is supplied.
        /// </summary>
        const int DEFAULT_MAX_SENTIMENT_CALLS_PER_MINUTE = 60;
        /// <summary>
        /// The parameter objects are shared instance fields built once in PopulateTableSet and
        /// reused by several tables, so one definition here changes every table that lists it.
        /// </summary>
        private ParameterSimple pSentimentAppId;
        private ParameterSimple pSentimentAppKey;
        private ParameterSimple pSentimentAPICallsPerMinute;
        private ParameterSimple pSentimentText;
        private ParameterSimple pSentimentUrl;
        private ParameterSimple pSentimentMode;
        private ParameterSimple pSentimentLanguage;
        private ParameterSimple pSummarizeLanguage;
        private ParameterSimple pSentimentTitle;
        private ParameterSimple pSentimentSentencesNumber;
        private ParameterSimple pSentimentSentencesPercentage;
        /// <summary>
        /// Assigned in PopulateTableSet; every request method dereferences it, so it is null until
        /// the table set has been populated.
        /// </summary>
        IHttpHelper _httpHelper;
        public override string APIVersion
        {
            get
            {
                return "v1";
            }
        }

        public override string HelpUrl
        {
            get
            {
                return "";
            }
        }

        public override string Name
        {
            get { return "Garvovex AYLIEN Sentiment Connector"; }
        }


        /// <summary>
        /// Per-request snapshot of parameter values, filled inside the validation callback so later
        /// steps read these copies instead of the shared parameter objects.
        /// </summary>
        private class Inputs
        {
            /// <summary>
            /// Builds a fresh State from the credential fields on every read; this is what each
            /// HTTP call passes as its request state.
            /// </summary>
            public State Sentiment { get { return new State(sentimentAppId, sentimentAppKey); } }
            internal string sentimentAppId;
            internal string sentimentAppKey;
            internal string sentimentText;
            internal string sentimentUrl;
            internal string sentimentMode;
            internal string sentimentLanguage;
            internal string summarizeLanguage;
            internal string sentimentTitle;
            /// <summary>
            /// Nullable because either summary-length parameter may be left unset while the other
            /// one is given.
            /// </summary>
            internal int? sentimentSentencesNumber;
            internal int? sentimentSentencesPercentage;
            /// <summary>
            /// Never null; onRequestTable falls back to the default of 60 when the parameter is
            /// empty.
            /// </summary>
            internal int sentimentAPICallsPerMinute;
        }
        protected override void PopulateTableSet(TableSet ts)
        {
            // Subscribing here means the credential headers are added to every request this helper
            // sends. Populating the table set a second time on the same instance would add a
            // second handler.
            _httpHelper = HostServices.GetHttpHelper();
            _httpHelper.ConfigureRequest += onConfigureRequest;

            pSentimentAppId = new ParameterSimple("appId")
            {
                Label = "API app id",
                ParameterMode = eInputParameterMode.MANDATORY_HIDDEN,
                Encrypted = true,
                Type = eInputParameterType.STRING,
                Notes = "Please enter your AYLIEN Sentiment API app id.",
                IsConnectionParam = true
            };

            pSentimentAppKey = new ParameterSimple("appKey")
            {
                Label = "API app key",
                ParameterMode = eInputParameterMode.MANDATORY_HIDDEN,
                Encrypted = true,
                Type = eInputParameterType.STRING,
                UiType = eParameterExUIType.Password,
                Notes = "Please enter your AYLIEN Sentiment API app key.",
                IsConnectionParam = true
            };

            // Shared by the three data tables as an optional input; the value sets the rate of the
            // throttler returned by GetCallThrottler.
            pSentimentAPICallsPerMinute = new ParameterSimple("apiCallsPerMinute")
            {
                Label = "Max API Calls Per Minute",
                ParameterMode = eInputParameterMode.MANDATORY_HIDDEN,
                Type = eInputParameterType.INTEGER,
                DefaultValue = DEFAULT_MAX_SENTIMENT_CALLS_PER_MINUTE.ToString(),
                Minimum = MIN_MAX_SENTIMENT_CALLS_PER_MINUTE,
                Notes = string.Format("Defaults to {0}. Refer to your plan for this value.", DEFAULT_MAX_SENTIMENT_CALLS_PER_MINUTE)
            };

            pSentimentText = new ParameterSimple("text")
            {
                Label = "Text",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.STRING,
                UiType = eParameterExUIType.MultiLineString,
                Notes = "Text to analyse"
            };

            pSentimentUrl = new ParameterSimple("url")
            {
                Label = "Url",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.STRING,
                Notes = "Article or webpage to analyse"
            };

            pSentimentMode = new ParameterSimple("mode")
            {
                Label = "Mode",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.STRING,
                UiType = eParameterExUIType.ComboBox,
                Notes = "'tweet' (for short text) or 'document' (for long text and reviews)"
            };
            // Possible values must be set before the next line, which reads the first of them; on
            // an empty list First() would throw. The resulting default is "tweet".
            pSentimentMode.SetPossibleValues("tweet", "document");
            pSentimentMode.DefaultValue = pSentimentMode.PossibleValues.First().Value;

            // No default is set, so the language is left empty unless the user picks one.
            pSentimentLanguage = new ParameterSimple("language")
            {
                Label = "Language",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.STRING,
                UiType = eParameterExUIType.ComboBox,
            }.SetPossibleValues("auto", "en", "de", "es");

            // A separate parameter from pSentimentLanguage because summarization accepts a wider
            // language list. Both show the same label.
            pSummarizeLanguage = new ParameterSimple("summarizeLanguage")
            {
                Label = "Language",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.STRING,
                UiType = eParameterExUIType.ComboBox,
            }.SetPossibleValues("auto", "en", "de", "fr", "it", "es", "pt");

            pSentimentTitle = new ParameterSimple("title")
            {
                Label = "Title",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.STRING,
                Notes = "Title of the text to summarize"
            };

            pSentimentSentencesNumber = new ParameterSimple("sentencesNumber")
            {
                Label = "Number of sentences",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.INTEGER,
                Minimum = 1,
                Maximum = 100,
                Notes = "Summary length as number of sentences"
            };

            pSentimentSentencesPercentage = new ParameterSimple("sentencesPercentage")
            {
                Label = "Summary length %",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.INTEGER,
                Minimum = 1,
                Maximum = 100,
                Notes = "Summary length as percentage of original document"
            };

            // The check table reports success when the "authenticated" column holds "true" and
            // takes its message from "error_message". These names must match the columns
            // WriteAuthCheckTable creates.
            ts.AddTableDefinition("CanAuthenticate")
              .SetIsConnectionCheckTable("authenticated", "true", "error_message")
              .AsRequired(pSentimentAppId,
                          pSentimentAppKey)
              .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            // The table definition already demands text or url, and WriteTable checks again before
            // calling the API.
            ts.AddTableDefinition("Sentiment")
              .AsRequired(pSentimentAppId,
                          pSentimentAppKey)
              .AsOptional(pSentimentAPICallsPerMinute)
              .AtLeastOneOf(pSentimentText,
                          pSentimentUrl)
              .AsOptional(pSentimentMode,
                          pSentimentLanguage)
              .SetNotes("Extracts sentiment from a piece of text such as a tweet, a review or an article." +
                    string.Format("<br /><strong>Note: you must specify {0} or {1}. If you specify both, {2} will take precedence.</strong>", pSentimentText.Label, pSentimentUrl.Label, pSentimentText.Label));

            // Title and text are both required here. The length may be given as a sentence count,
            // a percentage, or both.
            ts.AddTableDefinition("SummarizeText")
              .AsRequired(pSentimentAppId,
                          pSentimentAppKey)
              .AsOptional(pSentimentAPICallsPerMinute)
              .AsRequired(pSentimentTitle,
                          pSentimentText)
              .AtLeastOneOf(pSentimentSentencesNumber,
                          pSentimentSentencesPercentage)
              .AsOptional(pSummarizeLanguage)
              .SetNotes("Provides an easy way of summarizing a document such as a news article or blog post into a few key sentences." +
              string.Format("<br /><strong>Note: you must specify {0} or {1}. If you specify both, {2} will take precedence.</strong>", pSentimentSentencesNumber.Label, pSentimentSentencesPercentage.Label, pSentimentSentencesPercentage.Label));

            // Same length options as SummarizeText, but the source is a URL and no title is taken.
            ts.AddTableDefinition("SummarizeUrl")
              .AsRequired(pSentimentAppId,
                          pSentimentAppKey)
              .AsOptional(pSentimentAPICallsPerMinute)
              .AsRequired(pSentimentUrl)
              .AtLeastOneOf(pSentimentSentencesNumber,
                          pSentimentSentencesPercentage)
              .AsOptional(pSummarizeLanguage)
              .SetNotes("Provides an easy way of summarizing a document such as a news article or blog post into a few key sentences." +
              string.Format("<br /><strong>Note: you must specify {0} or {1}. If you specify both, {2} will take precedence.</strong>", pSentimentSentencesNumber.Label, pSentimentSentencesPercentage.Label, pSentimentSentencesPercentage.Label));
        }

        /// <summary>
        /// Reads the credentials back out of the State passed to MakeRequest or Get and sends them
        /// as the two AYLIEN headers.
        /// </summary>
        void onConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            // Every call in this class passes i.Sentiment, so the cast succeeds; a request sent
            // through this helper with any other state would leave state null and fail on the next
            // line.
            var state = e.State as State;

            e.WebRequest.Headers.Add("X-AYLIEN-TextAPI-Application-ID", state.AppId);
            e.WebRequest.Headers.Add("X-AYLIEN-TextAPI-Application-Key", state.AppKey);
            // apparently "application/xml" doesn't work, "text/xml" works though 
            e.WebRequest.Accept = "text/xml";
        }

        /// <summary>
        /// Values are read only inside the callback given to the validation step. The copies are
        /// then handed to WriteTable, which never reads the parameter objects.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            var i = new Inputs();

            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                i.sentimentAppId = pSentimentAppId.CurrentValue;
                i.sentimentAppKey = pSentimentAppKey.CurrentValue;
                i.sentimentText = pSentimentText.CurrentValue;
                i.sentimentUrl = pSentimentUrl.CurrentValue;
                i.sentimentMode = pSentimentMode.CurrentValue;
                i.sentimentLanguage = pSentimentLanguage.CurrentValue;
                i.summarizeLanguage = pSummarizeLanguage.CurrentValue;
                i.sentimentTitle = pSentimentTitle.CurrentValue;
                // Unset integer parameters come back as null here, unlike the calls-per-minute
                // value below, which gets a default.
                i.sentimentSentencesNumber = pSentimentSentencesNumber.CurrentValueAsInt();
                i.sentimentSentencesPercentage = pSentimentSentencesPercentage.CurrentValueAsInt();
                i.sentimentAPICallsPerMinute = pSentimentAPICallsPerMinute.CurrentValueAsInt(DEFAULT_MAX_SENTIMENT_CALLS_PER_MINUTE);
            });

            WriteTable(r, i);
        }

        /// <summary>
        /// Dispatches on the table name. Each branch builds the full request URL and chooses the
        /// XPath that yields the rows plus the column selectors. Unknown names throw an
        /// unsupported-table exception.
        /// </summary>
        private void WriteTable(RequestPackage r, Inputs i)
        {
            switch (r.TableName)
            {
                case "CanAuthenticate":
                    // Credentials are tested by running a real sentiment analysis on fixed text,
                    // so the check counts against the same throttle and rate limit as normal
                    // calls.
                    var url = "https://api.aylien.com/api/v1/sentiment?text=" + Helpers.Web.UrlEncode("test authentication");

                    WriteAuthCheckTable(url, i.Sentiment, i, r);
                    break;

                case "Sentiment":
                    var startUrl = "https://api.aylien.com/api/v1/sentiment";

                    // Needed even though the table definition requires one of the two, because an
                    // empty string passes as a value. With both empty the API call is never made.
                    if (string.IsNullOrEmpty(i.sentimentText) && string.IsNullOrEmpty(i.sentimentUrl))
                    {
                        throw new APIConnectorException("You need to set either Text or Url.", this);
                    }

                    // The query string from Param.Get is appended directly after the endpoint
                    // path; no separator is added here. Text and url are both passed when both are
                    // set.
                    var parameters = Param.Get(new Param("text", i.sentimentText),
                                               new Param("url", i.sentimentUrl),
                                               new Param("mode", i.sentimentMode),
                                               new Param("language", i.sentimentLanguage));

                    // The XPath "//result" selects the result element, so each result element
                    // becomes one row through the sentiment selectors.
                    WriteTableInternal(startUrl + parameters, i.Sentiment, i, r, "//result", SELS.Sentiment);

                    break;

                case "SummarizeText":
                    var startUrlST = "https://api.aylien.com/api/v1/summarize";
                    var parametersST = Param.Get(new Param("title", i.sentimentTitle),
                                                 new Param("text", i.sentimentText),
                                                 new Param("sentences_number", i.sentimentSentencesNumber.ToString()),
                                                 new Param("sentences_percentage", i.sentimentSentencesPercentage.ToString()),
                                                 new Param("language", i.summarizeLanguage));

                    // One row per sentence element under result/sentences in the summary response.
                    WriteTableInternal(startUrlST + parametersST, i.Sentiment, i, r, "//result/sentences/sentence", SELS.Summarization);

                    break;
                case "SummarizeUrl":
                    var startUrlSU = "https://api.aylien.com/api/v1/summarize";
                    var parametersSU = Param.Get(new Param("url", i.sentimentUrl),
                                                 new Param("sentences_number", i.sentimentSentencesNumber.ToString()),
                                                 new Param("sentences_percentage", i.sentimentSentencesPercentage.ToString()),
                                                 new Param("language", i.summarizeLanguage));

                    // Same XPath and selectors as SummarizeText, so both summary tables share one
                    // column layout.
                    WriteTableInternal(startUrlSU + parametersSU, i.Sentiment, i, r, "//result/sentences/sentence", SELS.Summarization);
                    break;
                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }

        /// <summary>
        /// The store key joins app id and key, so every request using the same credentials shares
        /// one throttler. For example, id "a" and key "b" give "Throttler-a-b".
        /// </summary>
        private ICallThrottler GetCallThrottler(Inputs i)
        {
            CallThrottler throttler = null;
            var storeKey = string.Format("Throttler-{0}-{1}", i.sentimentAppId, i.sentimentAppKey);

            // When integrated, the throttler keeps its "LastRequest" state through the
            // connector-scoped serialisation service under that key, so a new instance is built on
            // each call. Otherwise one in-memory instance per key is reused.
            if (HostServices.Environment.IsRunningIntegratedInSense)
            {
                var serialisationService = HostServices.GetConnectorScopedSerializationServiceCreator(storeKey);

                throttler = new CallThrottler(i.sentimentAPICallsPerMinute,
                                              serialisationService,
                                              "LastRequest");
            }
            else
            {
                // The factory runs only when no throttler exists yet for the key; later calls get
                // the cached instance.
                throttler = ConnectorScopedInMemoryStore.Get<CallThrottler>(storeKey, () =>
                {
                    return CallThrottler.CreateFromMaxCallsPerMinute(i.sentimentAPICallsPerMinute);
                });
            }

            // Applied on every call so that a changed calls-per-minute value takes effect on a
            // cached throttler too.
            throttler.SetMaxCallsPerMinute(i.sentimentAPICallsPerMinute);
            return throttler;
        }

        /// <summary>
        /// Any exception from the HTTP call is turned into a "false" row carrying its message,
        /// instead of failing the request. Exceptions from the throttler occur before the try and
        /// still propagate.
        /// </summary>
        private void WriteAuthCheckTable(string url, State state, Inputs i, RequestPackage r)
        {
            var throttler = GetCallThrottler(i);

            // The wait happens before the timer starts, so time spent throttled is not counted in
            // the tracked call duration.
            throttler.Wait();

            using (var dt = new DataTable())
            {
                dt.Columns.Add("authenticated");
                dt.Columns.Add("error_message");

                try
                {
                    var requestStart = DateTime.Now;

                    _httpHelper.MakeRequest(
                        eHTTPMethod.GET,
                        url,
                        null /* body */,
                        state);

                    // Reached only when MakeRequest returns without throwing, so failed checks are
                    // not tracked.
                    TrackAPICall(requestStart, TrackingInfo.Table(r.TableName));

                    // "NA" fills error_message on success so the row always has both columns.
                    dt.Rows.Add("true", "NA");
                }
                catch (Exception ex)
                {
                    dt.Rows.Add("false", ex.Message);
                }

                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Unlike the auth check, errors from the HTTP call or from XML parsing propagate to the
        /// caller, and no table is written.
        /// </summary>
        void WriteTableInternal(string startUrl, State state, Inputs i, RequestPackage r, string nodeSelector, List<Selector> selectors)
        {
            var throttler = GetCallThrottler(i);

            throttler.Wait();

            var requestStart = DateTime.Now;
            // The response is parsed as XML below because onConfigureRequest asks for text/xml.
            var resultStr = _httpHelper.Get(startUrl, state);

            TrackAPICall(requestStart, TrackingInfo.Table(r.TableName));

            XmlDocument xmlDocument = Helpers.Xml.CreateSafeXmlDocument();
            xmlDocument.LoadXml(resultStr);

            var nodes = xmlDocument.SelectNodes(nodeSelector);
            // Each node matched by nodeSelector becomes one row, with its columns taken from the
            // selector list.
            using (var dt = DataHelper.ConvertToDataTable(nodes, selectors))
            {
                r.WriteSingle(dt);
            }
        }

        public override string[] GetAdditionalFields(
            string tableName,
            string columnName,
            string qualifier)
        {
            // Matches any column whose name contains "publishedAt". For a value shaped
            // YYYY-MM-DDThh:mm:ss, left(…,10) takes YYYY-MM-DD and mid(…,12,8) skips the separator
            // at position 11 to take hh:mm:ss. These parts feed a timestamp, a date and a time
            // field.
            if (columnName.Contains("publishedAt"))
            {
                return new string[] {
                    GetAdditionalFieldsHelper.Timestamp($"left({columnName}, 10) & ' ' & mid({columnName}, 12, 8)", "YYYY-MM-DD hh:mm:ss", qualifier, columnName),
                    GetAdditionalFieldsHelper.Date($"left({columnName}, 10)", "YYYY-MM-DD", qualifier, columnName),
                    GetAdditionalFieldsHelper.Time($"mid({columnName}, 12, 8)", "hh:mm:ss", qualifier, columnName)
                };
            }
            // Any other column gets no derived fields.
            return null;
        }

        public override IRequiredPermissions GetRequiredPermissions()
        {
            // The single wildcard pattern covers all three endpoints this class calls, since they
            // share one path prefix.
            return new SimpleRequiredPermissionsList(new[] { "https://api.aylien.com/api/v1/*" });
        }

        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return base.GetAPIChangeLog();
        }

        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("API Documentation", "http://docs.aylien.com/docs");
        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single("API Status", "https://status.aylien.com/");
        }

        public override string GetRSSFeedForAPI()
        {
            return "http://blog.aylien.com/feed/";
        }

        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return UsefulLink.Single("TERMS AND CONDITIONS - AYLIEN Text Analysis API", "http://aylien.com/text-api-tos");
        }

        public override APIConnectorInterfaces.Interfaces.Connector_Interfaces.ePriceBand GetPriceBand()
        {
            return ePriceBand.FREE_OR_PAID;
        }

        /// <summary>
        /// Immutable credential pair that travels with each HTTP call as its request state and is
        /// read back in onConfigureRequest.
        /// </summary>
        private class State
        {
            public string AppId { get { return _appId; } }
            private readonly string _appId;
            public string AppKey { get { return _appKey; } }
            private readonly string _appKey;

            public State(string appId, string appKey)
            {
                _appId = appId;
                _appKey = appKey;
            }
        }
    }
}
