/*
 * Connects the host to the Sentiment140 classification service through two tables: a connection
 * check, and a Sentiment table that scores text with an optional query and language.
 * PopulateTableSet must run before any request, because it obtains the HTTP helper, hooks the
 * per-attempt timeout handler and builds the parameters that onRequestTable reads. A Sentiment
 * request, single or batched, becomes a list of BatchArg items.
 * GetSentiment140SentimentTableBatched posts that list as JSON to the bulk classify endpoint and
 * writes each returned data element as a row through the selectors in SELS. A one-item request can
 * be answered from the cache instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System.Linq;
using IProgress = APIConnectorInterfaces.Interfaces.IProgress;

namespace TextAnalyser_Sentiment140Connector
{
    public class TextAnalyser_Sentiment140Connector : APIConnectorBase
    {
        private const string BASE_URL = @"https://api.sentiment140.com/api/";
        private const string APP_ID = "appid=YOUR_APP_ID";
        /// <summary>
        /// Upper limit for a text's length, enforced by its validator; it is also passed as the
        /// size argument to Util.GetSubLists when the arguments are split into batches.
        /// </summary>
        private const int MAX_TEXT_LENGTH = 1000;
        private const int MAX_QUERY_LENGTH = 200;

        public override bool NeedCache => true;

        private ParameterSimple pText;
        private ParameterSimple pQuery;
        private ParameterSimple pLang;
        private IHttpHelper _httpHelper;
        private Action<string> _textValidator;
        private Action<string> _queryValidator;

        public override bool AutomaticallyAddOtherDataTable() => false;

        /// <summary>
        /// Returns a check that lets null or empty strings through and throws an invalid-parameter
        /// error naming the parameter's key when the string is longer than maxLength. With
        /// maxLength 200, a 201-character query throws and a 200-character one passes.
        /// </summary>
        private Action<string> BuildMaxLengthValidator(ParameterSimple parameter, int maxLength)
        {
            return s =>
            {
                if (!string.IsNullOrEmpty(s) && s.Length > maxLength)
                    throw new APIConnectorInvalidParameterException($"Message must be less than {maxLength} characters", parameter.Key, this);
            };
        }

        protected override void PopulateTableSet(TableSet ts)
        {
            // The helper is obtained here, so _httpHelper stays null until PopulateTableSet has
            // run; the ConfigureRequest hook sets timeouts for each retry attempt.
            _httpHelper = HostServices.GetHttpHelper();
            _httpHelper.ConfigureRequest += _httpSentiment140_ConfigureRequest;
               
            pText = new ParameterSimple("text") 
            { 
                Label= "Message", 
                Type = eInputParameterType.REQUIRED, 
                UiType = eParameterExUIType.TextBox,
                Notes = $"The text you want to classify. Max {MAX_TEXT_LENGTH} characters."
            };    
            // The delegate is kept in a field so that batched rows, which do not pass through the
            // parameter, can be checked against the same limit.
            _textValidator = BuildMaxLengthValidator(pText, MAX_TEXT_LENGTH);
            pText.AddValidationRule(new CustomValidationRule(_textValidator));

            pQuery = new ParameterSimple("query")
            {
                Label = "Query",
                Notes = $"Phrase or term you would like the sentiment for. The query field can handle multiple terms if you use the OR operator. The syntax is term1 OR term2 (e.g., Bill Gates OR Steve Ballmer). Max {MAX_QUERY_LENGTH} characters."
            };
            _queryValidator = BuildMaxLengthValidator(pQuery, MAX_QUERY_LENGTH);
            pQuery.AddValidationRule(new CustomValidationRule(_queryValidator));

            // OldKeys lets values saved under the earlier key still bind, and validating against
            // possible values limits input to en, es or auto.
            pLang = new ParameterSimple("Language")
            {
                OldKeys = new[] { "Sentiment140_Language" },
                Label = "Language",
                Type = eInputParameterType.REQUIRED,
                ParameterMode = eInputParameterMode.SINGLE,
                DefaultValue = "en",
                UiType = eParameterExUIType.DropDown
            }.SetPossibleValues(new PossibleParameterValue("en", "English"),
                                new PossibleParameterValue("es", "Spanish"),
                                new PossibleParameterValue("auto", "Auto"))
            .SetValidateAgainstPossibleVals();

            // The connection check treats true in the authenticated column as success and takes
            // failure text from error_message; WriteAuthCheckTable fills both columns.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            // Text is required, while query and language are optional; batch support lets the host
            // send many rows in one request.
            ts.AddTableDefinition("Sentiment")
               .SetSupportBatchRequests()             
               .AddParameterSets(ParameterSetCreator.Required(pText),
                                 ParameterSetCreator.Optional(pQuery, pLang)
                                );
        }

        public override void onRequestTable(RequestPackage r)
        {
            var inputs = new Inputs();
            // The values are copied inside the callback so the snapshot holds the parameters as
            // validated for this request.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.text = pText.CurrentValue;
                inputs.query = pQuery.CurrentValue;
                inputs.lang = pLang.CurrentValue;
            });
            
            switch (r.TableName)
            {
                case "CanAuthenticate":
                    WriteAuthCheckTable(r);
                    break;
                case "Sentiment":
                    // In a batched request each row's text, query and row key come from the
                    // batched values, while the language is taken once from inputs.lang and
                    // applies to every row.
                    if (r.AdditionalRequestInfo.RequestType == eRequestType.BatchedRequest)
                    {
                        var argsList = r.AdditionalRequestInfo.ConvertBatchedArgsToList(vals =>
                        {
                            var text = vals[pText.Key];
                            var query = vals[pQuery.Key];
                            // Rows are held to the same length limits as the parameters; an
                            // over-long text or query in any row throws and stops the whole
                            // request.
                            _textValidator(text);
                            _queryValidator(query);

                            return new BatchArg
                            {
                                text = text,
                                query = query,
                                rowKey = vals[CONSTS.ReservedParameterNames.rowKey]
                            };
                        });

                        GetSentiment140SentimentTableBatched(argsList, r, r.Progress, SELS.SENTIMENTBATCH, r.AdditionalRequestInfo, inputs.lang);
                        return;
                    }
                    else
                    {
                        // A single request takes the same batched path with a one-item list and no
                        // row key, so no id field is posted.
                        var args = new List<BatchArg> { new BatchArg {query = inputs.query, text = inputs.text} };
                        GetSentiment140SentimentTableBatched(args, r, r.Progress, SELS.SENTIMENT, r.AdditionalRequestInfo, inputs.lang);
                    }

                   
                    break;
                
                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }

           
        }

        private void WriteAuthCheckTable(RequestPackage r)
        {
            using (var dt = new DataTable())
            {
                dt.Columns.Add("authenticated");
                dt.Columns.Add("error_message");
                
                try
                {
                    // Classifying a fixed text serves as the credential check: any exception from
                    // the call or the JSON parse records false with its message, and otherwise the
                    // row is true and NA.
                    var dummyText = "Some dummy text to check the appid";
                    var url = $"{BASE_URL}classify?" +
                              $"{APP_ID}&" +
                              $"text={Web.UrlEncode(dummyText)}";

                    var timeNow = DateTime.Now;
                    var json = _httpHelper.Get(url);

                    // The call is tracked only after a response arrives, stamped with the time
                    // captured before it started.
                    HostServices.APICallTracker.TrackAPICall(timeNow, TrackingInfo.Table(r.TableName));
                    var parse = DataHelper.ConvertJsonToXml(json).SelectSingleNode("//text");

                    dt.Rows.Add("true", "NA");
                }
                catch (Exception e)
                {
                    dt.Rows.Add("false", e.Message);
                }
                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Sets the timeout in milliseconds by attempt number: 10 seconds on the first attempt and
        /// 50 seconds on the third. Other attempts keep whatever timeout the request already has.
        /// </summary>
        private void _httpSentiment140_ConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            switch (e.AttemptNumber)
            {
                case 1:
                    e.WebRequest.Timeout = 10000;
                    break;
                case 3:
                    e.WebRequest.Timeout = 50000;
                    break;
            }
        }

        /// <summary>
        /// Posts the arguments to bulkClassifyJson and writes one table for each sub-list. Only a
        /// one-item list is cached, and only when the request does not ask to ignore the cache.
        /// </summary>
        private void GetSentiment140SentimentTableBatched(List<BatchArg> list, RequestPackage requestPackage, IProgress prog,
            IList<Selector> sels, AdditionalRequestInfo info, string lang)
        {
            var cacheKey = "";
            var usingCache = false;

            //only cache single requests (batch request cache implementation would be quite different)
            var firstRow = list.First();
            // The cache key hashes the language, the text and the query, so the same text in
            // another language is fetched separately.
            if (list.Count == 1 && !info.IgnoreCache)
            {
                //although we use lowercase table names etc for the keys, additional security is worthwhile as these may be large files and somebody may try and be clever
                var textHashMini = lang + "|" + firstRow.text;
                if (!string.IsNullOrEmpty(firstRow.query))
                    textHashMini += firstRow.query;

                // The hashed string is language, pipe, text, then any query appended directly; for
                // lang en, text good day and query sun, it is en|good daysun.
                cacheKey = Util.Sha1HashNotSecure(textHashMini);
                usingCache = true;
            }

            // currentBatch counts from 1 and is reported as the page number when each call is
            // tracked.
            var batchedList = Util.GetSubLists(list, MAX_TEXT_LENGTH);
            int currentBatch = 0;
            batchedList.ForEach(batchOfTextsToScore =>
            {
                currentBatch++;

                // Each argument becomes an object that carries id only when a row key exists and
                // query only when it is non-empty; text is always included.
                var collection = batchOfTextsToScore.Select(x =>
                {
                    var d = new Dictionary<string, object>();

                    if( !string.IsNullOrEmpty(x.rowKey))
                        d["id"] = x.rowKey;

                    if (!string.IsNullOrEmpty(x.query))
                        d["query"] = x.query;

                    d["text"] = x.text;

                    return d;
                });

                var jsonInput = new Dictionary<string, object>();

                // English is sent by leaving out the language field, while es and auto are sent as
                // given. For example, lang es with one row posts a language of es plus a data
                // array holding one object.
                if( lang== "es" || lang =="auto")
                    jsonInput["language"] = lang;

                jsonInput["data"] = collection.ToArray();

                string inputAsJSON = Json.ToJson(jsonInput, true);
                var json = "";

                //try and get from cache first
                if (usingCache)
                {
                    // A missing or empty cache entry falls through to a live call, whose response
                    // is then saved under the same key.
                    json = Cache.GetFromCache(cacheKey);
                }

                if (string.IsNullOrEmpty(json))
                {
                    var timeNow = DateTime.Now;

                    json = _httpHelper.Post($"{BASE_URL}bulkClassifyJson?{APP_ID}", inputAsJSON);

                    HostServices.APICallTracker.TrackAPICall(timeNow, TrackingInfo.TableAndPage(
                            requestPackage.TableName, currentBatch, ExtraInfo.Create($"CollectionSize={batchOfTextsToScore.Count}")));

                    //Save to cache
                    if (usingCache)
                    {
                        Cache.SaveToCache(cacheKey, json);
                    }
                }

                var parse = DataHelper.ConvertJsonToXml(json);

                using (var dt = DataHelper.ConvertToDataTable(parse.SelectNodes("//data"), sels))
                {
                    // When progress reports cancellation, this sub-list's table is disposed
                    // without being written.
                    if (prog.Cancelled) { return; }
                    requestPackage.TableWriter.WriteTable(dt);
                }

            });
        }

        /// <summary>
        /// Name of the connector
        /// </summary>
        public override string Name => "Garvovex Sentiment140 Connector";

        /// <summary>
        /// Help URL. This uses the helpbuilder embedded format to create a link to a section inside the HelpSite.
        /// It is recommended to make the HelpId the same as your connector’s ID for easier maintenance
        /// </summary>
        public override string HelpUrl => ConvertHelpIdToURL(@"helpid:Text_analyser_connector");

        /// <summary>
        /// Any useful links to the API documentation
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("API Docs", @"http://help.sentiment140.com/api");
        }

        /// <summary>
        /// List the permissions the connector requires. This lets the user know what the connector will be allowed to do before they use it.
        /// </summary>
        /// <returns></returns>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            // Declares the service's base URL as the permission the connector requires.
            return new SimpleRequiredPermissionsList(BASE_URL);
        }

        /// <summary>
        /// Provide links to the 3rd party API's Terms of Use if available. This helps the user to use the connector within the guidelines set down by the data provider
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return UsefulLink.Single("Developer Agreement & Policy, Sentiment140 Developer Agreement", @"http://help.sentiment140.com/api/terms");
        }

        /// <summary>
        /// Connector Price Band. Only applicable if this Connector is available on Garvovex Markeplace
        /// </summary>
        /// <returns></returns>
        public override ePriceBand GetPriceBand() => ePriceBand.FREE;
        public override string LefAttributeName => "TEXTANALYSER";

        /// <summary>
        /// Holds the parameter values copied for one request, so the later steps use that snapshot
        /// instead of the shared parameter objects.
        /// </summary>
        private class Inputs
        {
            internal string text;
            internal string query;
            internal string lang;
        }

        /// <summary>
        /// One text to score, with its optional query and, for batched requests, the row key that
        /// comes back as id in the response.
        /// </summary>
        private class BatchArg
        {
            internal string text;
            internal string query;
            internal string rowKey;
        }

    }
}
