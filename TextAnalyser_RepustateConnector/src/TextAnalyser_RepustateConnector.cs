/*
 * Exposes the Repustate text-analysis web API as a set of tables. PopulateTableSet must run first:
 * it creates the shared HTTP helper and the parameter objects that every request reads.
 * onRequestTable copies the validated parameter values into a per-request Inputs object,
 * normalises the server URL and language, and dispatches on the table name. Most tables go through
 * CreateDataTable, which POSTs form data, caches successful responses as XML keyed by a hash of
 * the text, and projects the XML nodes into a DataTable through selector lists. Batched Sentiment
 * requests instead go through WriteBatchedSentiment, which posts numbered texts to the bulk
 * endpoint and reattaches each row's keys to its result.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Helpers = APIConnectorInterfaces.Helpers;

namespace TextAnalyser_RepustateConnector
{
    /// <summary>
    /// Handles one table per request, with no per-request state kept in fields; everything
    /// request-specific lives in an Inputs instance.
    /// </summary>
    public class TextAnalyser_RepustateConnector : APIConnectorBase
    {
        /// <summary>
        /// English is the default language, and onRequestTable blanks it so that no lang argument
        /// is sent and the cache key has no language prefix. WriteBatchedSentiment restores it
        /// because it picks its batch size from this value.
        /// </summary>
        private const string LANG_EN = "en";

        /// <summary>
        /// Columns of the one-row table returned when a score.json call fails; the error message
        /// goes into the first column, "status".
        /// </summary>
        private static readonly string[] SENTIMENT_COLS = new[] { "status", "score", "language", "status_info" };
        /// <summary>
        /// Usage fills these in this order: status, calls used, calls allowed, calls remaining.
        /// </summary>
        private static readonly string[] USAGE_COLS = new[] { "status", "calls_used", "max_calls_allowed", "calls_remaining" };
        /// <summary>
        /// Maps the tag strings in pos.json results to readable descriptions.
        /// GetPartOfSpeechDataTable writes "unknown" for any tag missing from this map, so new tags
        /// show up without failing.
        /// </summary>
        private static readonly Dictionary<string, string> POS = new Dictionary<string, string>
        {
            {"NN", "noun"},  
            {"ADJ", "adjective"},  
            {"VB", "verb"},  
            {"ADV", "adverb"},  
            {"CONJ", "conjunction"},  
            {"PREP", "preposition"},  
            {"ART", "article"},  
            {"PP", "pronoun"},  
            {"POSS", "possessive noun"},  
            {"PUNC", "punctuation"} 
        };

        /// <summary>
        /// These parameter objects are created in PopulateTableSet and shared by all requests on
        /// this instance; their CurrentValue is only read inside the validation callback in
        /// onRequestTable.
        /// </summary>
        private ParameterSimple pText;
        private ParameterSimple pApiKey;
        private ParameterSimple pLang;
        private ParameterSimple pNiche;
        private ParameterSimple pLocalServer;
        private ParameterSimple pTopics;

        /// <summary>
        /// Assigned in PopulateTableSet and used for every GET and POST, including auth and usage
        /// checks.
        /// </summary>
        private IHttpHelper _http;

        public override string Name { get { return "Garvovex Repustate Connector"; } }
        public override string HelpUrl { get { return ConvertHelpIdToURL("helpid:Text_analyser_connector"); } }

        /// <summary>
        /// Returning true lets CreateDataTable store responses through Cache and read them back.
        /// </summary>
        public override bool NeedCache { get { return true; } }

        /// <summary>
        /// Counts UTF-8 bytes rather than characters, so multi-byte text reaches the limit sooner:
        /// "é" costs two bytes. The batch path calls this directly on each row's text, and any
        /// failing row aborts the whole request.
        /// </summary>
        private void CheckStringLessThan1MB(string str)
        {
            if (System.Text.Encoding.UTF8.GetBytes(str).Length > 1000000)
                throw new APIConnectorInvalidParameterException($"Message must be less than {1000000} bytes", pText.Key, this);
        }

        protected override void PopulateTableSet(TableSet ts)
        {
            // Used here only for AllowLocalHostAccess when deciding whether a local server URL may
            // point at localhost.
            var eConfig = new APIConnectorInterfaces.ExternalConfigWrapper(HostServices.Environment.ExternalConfig);

			this._http = HostServices.GetHttpHelper();
            // Registered once, so the handler runs for every request made through this helper and
            // sets the form-encoded content type that CreatePostData and the bulk post rely on.
            _http.ConfigureRequest += (o, e) =>
            {
                e.WebRequest.ContentType = "application/x-www-form-urlencoded";
            };

            this.pText = new ParameterSimple("text") { Label = "Message", Type = eInputParameterType.String, UiType = eParameterExUIType.TextArea };
            // Text is checked twice: once against the byte limit above and once against a length
            // rule of 50000.
            pText.AddValidationRule(new CustomValidationRule(CheckStringLessThan1MB));
            pText.AddValidationRule(new LengthValidationRule(50000));
            this.pLocalServer = new ParameterSimple("Server") { OldKeys = new[] { "Repustate_Server" }, Label = "Local Server", Notes = "If you have a local Repustate Server - e.g. 'http://[IP_ADDRESS]/v3/'", Type = eInputParameterType.String, ParameterMode = eInputParameterMode.Optional, IsConnectionParam = true };
            pLocalServer.AddValidationRule(new HttpHttpsValidationRule(HostServices.Environment.IsRunningIntegratedInSense));
            // Localhost URLs are blocked when running integrated, or when the external config does
            // not allow localhost access.
            pLocalServer.AddValidationRule(new BlockLocalhostUrlValidationRule(HostServices.Environment.IsRunningIntegratedInSense || !eConfig.AllowLocalHostAccess));
            this.pApiKey = new ParameterSimple("APIKey") { OldKeys = new[] { "Repustate_APIKey" }, Label = "API Key", Notes = "You should register for and enter your own API key here.", Type = eInputParameterType.String, UiType = eParameterExUIType.Password1, ParameterMode = eInputParameterMode.Optional, IsConnectionParam = true };
            // Only the four listed niches pass validation, because values are checked against the
            // possible values.
            this.pNiche = new ParameterSimple("Niche") { OldKeys = new[] { "Repustate_Niche" }, Label = "Niche", Type = eInputParameterType.String, ParameterMode = eInputParameterMode.Required, UiType = eParameterExUIType.DropDown }
                .SetPossibleValues("hotel", "airline", "telecom", "restaurant").SetValidateAgainstPossibleVals();
            this.pTopics = new ParameterSimple("Topics") { OldKeys = new[] { "Repustate_Topics" }, Label = "Topics (comma separated list)", Type = eInputParameterType.String, ParameterMode = eInputParameterMode.Required };
            this.pLang = new ParameterSimple("Language") { OldKeys = new[] { "Repustate_Language" }, Label = "Language", Type = eInputParameterType.String, ParameterMode = eInputParameterMode.Required, DefaultValue = LANG_EN, UiType = eParameterExUIType.DropDown, AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.UseCurrentValueIfRequired }
                .SetPossibleValues(new PossibleParameterValue("ar", "Arabic"),
                                    new PossibleParameterValue("zh", "Chinese"),
                                    new PossibleParameterValue("nl", "Dutch"),
                                    new PossibleParameterValue(LANG_EN, "English"),
                                    new PossibleParameterValue("fr", "French"),
                                    new PossibleParameterValue("de", "German"),
                                    new PossibleParameterValue("he", "Hebrew"),
                                    new PossibleParameterValue("pl", "Polish"),
                                    new PossibleParameterValue("it", "Italian"),
                                    new PossibleParameterValue("pt", "Portuguese"),
                                    new PossibleParameterValue("ru", "Russian"),
                                    new PossibleParameterValue("es", "Spanish"),
                                    new PossibleParameterValue("tr", "Turkish"),
                                    new PossibleParameterValue("th", "Thai"),
                                    new PossibleParameterValue("vi", "Vietnamese")).SetValidateAgainstPossibleVals();

            ParameterSet[] parameterSet;

            // When running integrated, only the API key set is offered, so the local-server option
            // is not available and requests fall back to the public server URL.
            if (HostServices.Environment.IsRunningIntegratedInSense)
            {
                parameterSet = new[] { ParameterSetCreator.Required(pApiKey) };
            }
            else
            {
                parameterSet = new[]
                {
                    ParameterSetCreator.Required(pApiKey),
                    ParameterSetCreator.Optional(pLocalServer)
                };
            }

            // The connection check reads the "authenticated" column, where "true" means success,
            // and shows "error_message" otherwise; WriteAuthCheckTable produces exactly these two
            // columns.
            ts.AddTableDefinition("CanAuthenticate").SetIsConnectionCheckTable("authenticated", "true", "error_message").AddParameterSets(parameterSet).SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            ts.AddTableDefinition("Usage").AddParameterSets(parameterSet);
            // Only this table is marked as supporting batch requests, which matches the guard in
            // onRequestTable that rejects batches for every other table.
            ts.AddTableDefinition("Sentiment")
                .SetSupportBatchRequests()
                .AddParameterSets(parameterSet)
                .AsRequired(pText)
                .AsOptional(pLang)
                .SetNotes("Repustate's sentiment analysis allows you to determine the sentiment (how people \"feel\" about a particular topic) from any data source you have access to.");
            ts.AddTableDefinition("SentimentByTopic")
                .AddParameterSets(parameterSet)
                .AsRequired(pTopics, pText)
                .AsOptional(pLang)
                .SetNotes("Longer text can sometimes contain multiple topics or ideas. If you want the sentiment as it relates to a particular topic within a block of text, then this API call will scope the sentiment to one (or more) topics.");
            ts.AddTableDefinition("SentimentChunked")
                .AddParameterSets(parameterSet)
                .AsRequired(pText)
                .AsOptional(pLang)
                .SetNotes("Often you might be interested in the individual portions of a document's sentiment, rather than the overall sentiment. Chunking is the process of breaking up a document into its more interesting parts and evaluating the sentiment on it. This API call chunks and returns the sentiment for each chunk.");
            ts.AddTableDefinition("Categorise")
                .AddParameterSets(parameterSet)
                .AsRequired(pText, pNiche);

            ts.AddTableDefinition("PartsOfSpeech")
                .AddParameterSets(parameterSet)
                .AsRequired(pText)
                .AsOptional(pLang)
                .SetNotes("Get access to Repustate's all purpose part-of-speech tagger in the language of your choice. This API call returns the entire text block tagged with the part of speech for each word.");
            ts.AddTableDefinition("DetectLanguage")
                .AddParameterSets(parameterSet)
                .AsRequired(pText)
                .SetNotes("Given a piece of text, this API call will determine the language of the text in question. The response will contain a two letter code representing the language identified.");
            ts.AddTableDefinition("Themes")
                .AddParameterSets(parameterSet)
                .AsRequired(pText)
                .SetNotes("When using the Semantic API, Repustate will classify text as belonging to zero, one or more of the themes listed <a href='https://www.repustate.com/docs/#toc-api-29' target='_blank'>here</a>.");
            ts.AddTableDefinition("Entities")
                .AddParameterSets(parameterSet)
                .AsRequired(pText)
                .SetNotes("Repustate will classify people, places, brands, company's, ideas and more into one of over 500 entity classifications. Which entity classification is used for a given term is based on the context surrounding the term and the overall theme of the text. The complete list of possible classifications for a given term is available <a href='https://www.repustate.com/docs/#toc-api-29' target='_blank'>here</a>.");
        }

        /// <summary>
        /// One row of a batched Sentiment request: the text to score plus the three row keys that
        /// are copied back onto its result so the caller can match rows.
        /// </summary>
        private class RepustateReq
        {
            internal string text;
            internal string rowKey;
            internal string rowKey2;
            internal string rowKey3;
        }

        /// <summary>
        /// A per-request snapshot of the parameter values. Later steps read only this object, never
        /// the shared parameter fields, and even mutate it (server, lang).
        /// </summary>
        private class Inputs
        {
            internal string text = string.Empty;
            internal string lang = string.Empty;
            internal string apiKey = string.Empty;
            internal string niche = string.Empty;
            internal string server = string.Empty;
            internal string topics = string.Empty;
        }

        public override void onRequestTable(RequestPackage r)
        {
            var table = r.TableName;
            Inputs i = new Inputs();

            // The values are copied inside this callback so that one request's values stay
            // together while other requests use the same parameter objects.
            this.tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                i.text = this.pText.CurrentValue;
                i.lang = this.pLang.CurrentValue;
                i.apiKey = this.pApiKey.CurrentValue;
                i.niche = this.pNiche.CurrentValue;
                i.server = this.pLocalServer.CurrentValue;
                i.topics = this.pTopics.CurrentValue;

            });

            if (string.IsNullOrEmpty(i.server))
            {
                i.server = "https://api.repustate.com/v3/";
            }
            else if (!i.server.EndsWith("/"))
            {
                i.server = i.server + "/";
            }

            // Blanking English means CreatePostData omits lang and GetCacheKey omits the language
            // prefix, so English results share the same cache entries with or without an explicit
            // language.
            if (i.lang == LANG_EN)
            {
                i.lang = "";
            }

            System.Data.DataTable dt = null;

            if (r.AdditionalRequestInfo.RequestType == eRequestType.Batch)
            {
                if (table == "Sentiment")
                {
                    // Each batched row becomes a RepustateReq holding its text and the reserved
                    // row-key arguments; the byte check runs per row because these texts do not
                    // pass through parameter validation here.
                    var args = r.AdditionalRequestInfo.ConvertBatchedArgsToList(a =>
                    {
                        var txt = a[this.pText.Key];
                        CheckStringLessThan1MB(txt);

                        return new RepustateReq { text = txt, rowKey = a[CONSTS.ReservedParameterNames.rowKey], rowKey2 = a[CONSTS.ReservedParameterNames.rowKey2], rowKey3 = a[CONSTS.ReservedParameterNames.rowKey3] };
                    });

                    // Batches are written one DataTable at a time through r.Write rather than
                    // through the WriteSingle call at the end, so the method returns straight
                    // after.
                    WriteBatchedSentiment(r, i, args, r.Write);
                    return;
                }
                else
                {
                    throw new APIConnectorException("Batching only supported for Sentiment table, not " + table, this);
                }
            }

            switch (table)
            {
                case "CanAuthenticate": dt = WriteAuthCheckTable(r, i); break;

                // Each case supplies the endpoint, the XPath that selects result nodes in the
                // converted XML, and the selector list that maps those nodes to columns.
                case "Sentiment": dt = CreateDataTable(r, "score.json", i, "//DATA", SELS.SENTIMENT); break;
                case "SentimentChunked": dt = CreateDataTable(r, "chunk.json", i, "//DATA/results", SELS.SENTIMENTCHUNKED); break;
                case "SentimentByTopic": dt = CreateDataTable(r, "topic.json", i, "//DATA/results", SELS.SENTIMENTBYTOPIC); break;
                case "PartsOfSpeech": dt = GetPartOfSpeechDataTable(r, i); break;

                // Requests for these removed table names fail with a message that points to
                // PartsOfSpeech.
                case "Adjectives":
                case "Verbs":
                case "Nouns":
                    throw new APIConnectorUnsupportedTableException(this, table, "Adjectives, Nouns and Verbs tables have been removed. Please use the new PartsOfSpeech table.");

                case "Categorise": dt = CreateDataTable(r, "categorize.json", i, "//DATA/*", SELS.CATEGORIES); break;

                // Themes and Entities call the same endpoint, but the table name is part of the
                // cache key, so each caches its own copy of the response.
                case "Themes": dt = CreateDataTable(r, "entities.json", i, "//DATA/themes", SELS.THEMES); break;
                case "Entities": dt = CreateDataTable(r, "entities.json", i, "//DATA/entities/*", SELS.ENTITIES); break;
                case "DetectLanguage": dt = CreateDataTable(r, "detect-language.json", i, "//DATA", SELS.LANGUAGE); break;
                case "Usage": dt = Usage(r, i); break;

                default: throw new APIConnectorUnsupportedTableException(this, table);
            }

            // Every case either assigns dt or throws, and the table is disposed once written.
            r.WriteSingle(dt);
            dt?.Dispose();
        }

        /// <summary>
        /// Builds alternating name/value pairs for GetHttpPostString. For example, Categorise with
        /// text "Great room", niche "hotel" and lang "fr" gives [text, Great room, niche, hotel,
        /// lang, fr]. Every other table sends only text plus the optional lang.
        /// </summary>
        private string CreatePostData(Inputs i, RequestPackage r)
        {
            var args = new List<string>();

            switch (r.TableName)
            {
                case "Categorise":
                    args.Add("text");
                    args.Add(i.text);
                    args.Add("niche");
                    args.Add(i.niche);
                    break;

                case "SentimentByTopic":
                    args.Add("text");
                    args.Add(i.text);
                    args.Add("topics");
                    args.Add(i.topics);
                    break;

                default:
                    args.Add("text");
                    args.Add(i.text);
                    break;
            }

            // lang is empty for English after onRequestTable, so it is sent only for other
            // languages.
            if (!string.IsNullOrEmpty(i.lang))
            {
                args.Add("lang");
                args.Add(i.lang);
            }

            return Helpers.Web.GetHttpPostString(args.ToArray());
        }

        /// <summary>
        /// Result of reading DATA/status from a converted response.
        /// </summary>
        private class Status
        {
            internal bool IsOK;
            internal string Value;
        }

        private class ErrorSummary
        {
            internal bool IsQuotaExceeded;
            internal string Message;

            /// <summary>
            /// Prefers the HTTP response body over the exception text, because the body usually
            /// carries the service's own error. A 429 status sets IsQuotaExceeded and appends a
            /// note. Non-web exceptions keep their own message.
            /// </summary>
            internal static ErrorSummary FromEx(Exception ex)
            {
                var webEx = WebExceptionDetails.FindAndParseWebException(ex);

                var ret = new ErrorSummary();
                if (webEx == null)
                {
                    ret.Message = ex.Message;
                }
                else
                {
                    if (!string.IsNullOrEmpty(webEx.ResponseBody))
                        ret.Message = webEx.ResponseBody;
                    else
                        ret.Message = ex.Message;

                    ret.IsQuotaExceeded = webEx.StatusCode == 429;

                    if (ret.IsQuotaExceeded)
                        ret.Message += " (Note - the response code 429 suggestes that the monthly API quota for this account has been exceeded)";
                }

                return ret;
            }
        }


        /// <summary>
        /// JSON responses are converted to XML under a DATA root. IsOK is true only when
        /// DATA/status exists and equals "OK" exactly; Value is null when the node is missing.
        /// </summary>
        private static Status checkStatus(XmlDocument doc)
        {
            var statusNode = doc.SelectSingleNode("DATA/status");

            return new Status { IsOK = statusNode != null && statusNode.InnerText == "OK", Value = statusNode != null ? statusNode.InnerText : null };
        }

        /// <summary>
        /// Never throws: a missing key, a missing or non-OK status, and any exception each become a
        /// "false" row with a message. A call is made only when a key is present.
        /// </summary>
        private System.Data.DataTable WriteAuthCheckTable(RequestPackage r, Inputs i)
        {
            var ret = new System.Data.DataTable();
            ret.Columns.Add("authenticated");
            ret.Columns.Add("error_message");

            if (string.IsNullOrEmpty(i.apiKey))
            {
                ret.Rows.Add("false", "No API key found.");
                return ret;
            }

            try
            {
                // The start time is taken before the call so the tracker can time it.
                var reqStart = DateTime.Now;
                var result = _http.Get(
                    $"{i.server}{i.apiKey}/usage.json");

                HostServices.APICallTracker.TrackAPICall(reqStart, TrackingInfo.Table(r.TableName));

                var doc = DataHelper.ConvertJsonToXml(result);

                var statusNode = doc.SelectSingleNode("DATA/status");

                if (statusNode != null)
                {
                    var statusValue = statusNode.InnerText;

                    if (statusValue == "OK")
                        ret.Rows.Add("true", "NA");
                    else
                        ret.Rows.Add("false", $"Status: {statusValue}");
                }
                else
                {
                    ret.Rows.Add("false", "Could not get status");
                }
            }
            catch (Exception ex)
            {
                ret.Rows.Add("false", ErrorSummary.FromEx(ex).Message);
            }

            return ret;
        }

        /// <summary>
        /// Splits rows into batches, posts each batch to bulk-score.json, and writes each batch's
        /// results as soon as they arrive. A failed post or a non-OK status throws, so the whole
        /// request ends partway, but batches already written stay written.
        /// </summary>
        private void WriteBatchedSentiment(RequestPackage rp, Inputs i, List<RepustateReq> args, Action<System.Data.DataTable> tblWriter)
        {
            if (string.IsNullOrEmpty(i.lang))
                i.lang = LANG_EN;

            // English batches hold 500 texts and others 100. For example, 1,250 English rows
            // become batches of 500, 500 and 250, which means three posts with pg 1 to 3.
            var batchSize = i.lang == LANG_EN ? 500 : 100;

            var argBatches = Helpers.Util.GetSubLists(args, batchSize);
            var pg = 0;

            // index is not reset between batches, so ids are unique across the whole request: the
            // second English batch starts at 501. valMap still only holds the current batch.
            var index = 1;
            foreach (var batch in argBatches)
            {
                var nodeList = new List<XmlNode>();
                pg++;
                // Cancellation is checked before each post, so batches already written remain
                // output.
                if (rp.Progress.Cancelled)
                    return;

                Dictionary<string, RepustateReq> valMap = new Dictionary<string, RepustateReq>();
                batch.ForEach(x => { valMap.Add(index.ToString(), x); index++; });

                // Produces pairs such as "text1=<encoded>&text2=<encoded>", plus
                // "lang1=fr&lang2=fr" for a non-English language. Only the text is URL-encoded;
                // the language comes from the validated list.
                var txt = from x in valMap select $"text{x.Key}={Helpers.Web.UrlEncode(x.Value.text)}";
                var lang = i.lang == LANG_EN
                    ? Enumerable.Empty<string>()
                    : from x in valMap select $"lang{x.Key}={i.lang}";
                var post = string.Join("&", txt.Concat(lang));
                var resp = "";
                try
                {
                    var reqStart = DateTime.Now;
                    resp = _http.Post(
                        $"{i.server}{i.apiKey}/bulk-score.json", post);

                    HostServices.APICallTracker.TrackAPICall(reqStart, TrackingInfo.TableAndPage(rp.TableName, pg, ExtraInfo.Create(i.lang, false.ToString().ToLower(), "Batch")));
                }
                catch (Exception ex)
                {
                    throw new APIConnectorException($"Error processing batch {pg}: {ErrorSummary.FromEx(ex).Message}", this);
                }

                var doc = DataHelper.ConvertJsonToXml(resp);
                var respStatus = checkStatus(doc);
                if (!respStatus.IsOK)
                    throw new APIConnectorException($"Error processing batch - {respStatus.Value} status returned.", this);

                foreach (XmlNode node in doc.SelectNodes("DATA/results"))
                {
                    // Each result's id looks like "text3"; stripping "text" gives the valMap key.
                    // An id not in this batch makes the dictionary lookup throw.
                    var origIndexText = node["id"].InnerText;
                    var origVals = valMap[origIndexText.Replace("text", "")];
                    // The row keys are added as child elements so the SentimentWithRowKeys
                    // selectors can read them alongside the score fields.
                    var rowKeyEl = doc.CreateElement(CONSTS.ReservedParameterNames.rowKey);
                    rowKeyEl.InnerText = origVals.rowKey;
                    node.AppendChild(rowKeyEl);

                    var rowKey2El = doc.CreateElement(CONSTS.ReservedParameterNames.rowKey2);
                    rowKey2El.InnerText = origVals.rowKey2;
                    node.AppendChild(rowKey2El);

                    var rowKey3El = doc.CreateElement(CONSTS.ReservedParameterNames.rowKey3);
                    rowKey3El.InnerText = origVals.rowKey3;
                    node.AppendChild(rowKey3El);

                    nodeList.Add(node);
                }

                using (var dt = DataHelper.ConvertToDataTable(nodeList, SELS.SentimentWithRowKeys))
                    tblWriter(dt);
            }
        }

        /// <summary>
        /// Reports usage as one row. Remaining calls are allowed minus used, clamped at zero: with
        /// 1000 allowed and 1020 used, remaining is 0. On any error, the message fills only the
        /// first column.
        /// </summary>
        private System.Data.DataTable Usage(RequestPackage rp, Inputs i)
        {
            var ret = DataHelper.CreateEmptyDataTable(USAGE_COLS);
            try
            {
                var reqStart = DateTime.Now;
                var result = _http.Get(
                    $"{i.server}{i.apiKey}/usage.json");

                HostServices.APICallTracker.TrackAPICall(reqStart, TrackingInfo.Table(rp.TableName));

                var doc = DataHelper.ConvertJsonToXml(result);

                int remain = -1;
                int spent = -1;
                int allowed = -1;

                spent = int.Parse(doc.SelectSingleNode("DATA/calls_used").InnerText);
                allowed = int.Parse(doc.SelectSingleNode("DATA/max_calls_allowed").InnerText);

                remain = allowed - spent;

                if (remain < 0) remain = 0;

                ret.Rows.Add(checkStatus(doc).Value, spent, allowed, remain);
            }
            catch (Exception ex)
            {
                ret.Rows.Add(ErrorSummary.FromEx(ex).Message);
            }

            return ret;
        }

        /// <summary>
        /// The key is built as hash of the text (with topics appended), then "_2_", the language
        /// prefix, the niche prefix for Categorise only, and the table name. For example, French
        /// text sent to Categorise with niche "hotel" gives "&lt;sha1&gt;_2_fr_hotel_Categorise".
        /// </summary>
        private string GetCacheKey(Inputs i, string identifier)
        {
            var lang = string.IsNullOrEmpty(i.lang) ? "" : $"{i.lang}_";

            // Categorise results also depend on the niche, so it is part of that table's key.
            var niche = identifier == "Categorise" && !string.IsNullOrEmpty(i.niche) ? $"{i.niche}_" : "";

            var cacheText = string.IsNullOrEmpty(i.topics) ? i.text : $"{i.text}{i.topics}";

            return $"{Helpers.Util.Sha1HashNotSecure(cacheText)}_2_{lang}{niche}{identifier}";
        }

        /// <summary>
        /// Only documents whose status is OK are cached. Anything else throws, and
        /// CreateDataTable's catch handles it, so failures are never served from the cache.
        /// </summary>
        private void CacheResultOrError(XmlDocument docToCheckAndCache, string cacheKey)
        {
            var docStatus = checkStatus(docToCheckAndCache);
            if (checkStatus(docToCheckAndCache).IsOK)
                Cache.SaveToCache(cacheKey, docToCheckAndCache.OuterXml);
            else
                throw new APIConnectorException($"Unexpected status {docStatus.Value} returned.", this);
        }

        /// <summary>
        /// Runs the shared pos.json path, then adds a Description column filled from POS. Because
        /// the column is added after conversion, cached and fresh results are treated the same.
        /// </summary>
        private System.Data.DataTable GetPartOfSpeechDataTable(RequestPackage rp, Inputs i)
        {
            var posTable = CreateDataTable(rp, "pos.json", i, "//DATA/tags", SELS.PARTOFSPEECH);

            posTable.Columns.Add("Description");

            foreach (System.Data.DataRow r in posTable.Rows)
            {
                var tag = r["tag"].ToString();
                if (POS.ContainsKey(tag))
                {
                    r["Description"] = POS[tag];
                }
                else
                {
                    r["Description"] = "unknown";
                }
            }
            return posTable;
        }

        /// <summary>
        /// Looks up the cache first. IgnoreCache discards any hit, so the service is called and the
        /// cache entry is overwritten on success. On failure, score.json returns the one-row error
        /// table instead of throwing. Other endpoints rethrow when nothing was parsed; if the
        /// response parsed but its status was not OK, the exception is dropped and the uncached
        /// document is still projected.
        /// </summary>
        private System.Data.DataTable CreateDataTable(RequestPackage rp, string method, Inputs i, string xpath, IList<Selector> SELS)
        {
            var cacheKey = this.GetCacheKey(i, rp.TableName);
            var cachedVal = this.Cache.GetFromCache(cacheKey);

            if (rp.AdditionalRequestInfo.IgnoreCache)
                cachedVal = null;

            XmlDocument xDoc = null;

            if (string.IsNullOrEmpty(cachedVal)) // Not in cache
            {
                try
                {
                    var post = CreatePostData(i, rp);
                    var url = $"{i.server}{i.apiKey}/{method}";

                    var reqStart = DateTime.Now;
                    var result = _http.Post(url, post);

                    HostServices.APICallTracker.TrackAPICall(reqStart, TrackingInfo.Table(rp.TableName, ExtraInfo.Create(i.lang, method)));

                    xDoc = DataHelper.ConvertJsonToXml(result);

                    // Check status will throw if status != 'OK'
                    CacheResultOrError(xDoc, cacheKey);
                }
                catch (Exception ex)
                {
                    // Don't chuck a wobbly: the sentiment field will contain an error message if there is one.
                    if (method == "score.json")
                    {
                        var blankDT = DataHelper.CreateEmptyDataTable(SENTIMENT_COLS);

                        blankDT.Rows.Add(ErrorSummary.FromEx(ex).Message);
                        return blankDT;
                    }

                    if (xDoc == null)
                        throw;
                }
            }
            else
            {
                // The cached string is the OuterXml saved by CacheResultOrError, so it loads back
                // into the same structure as a fresh response.
                xDoc = Helpers.Xml.CreateSafeXmlDocument();
                xDoc.LoadXml(cachedVal);
            }

            var xNodes = xDoc.SelectNodes(xpath);

            if (rp.TableName == "Categorise")
            {
                var childNodes = from XmlElement e in xNodes where (from c in e.ChildNodes.OfType<XmlElement>() select c.Name).Contains("chunk") && (from c in e.ChildNodes.OfType<XmlElement>() select c.Name).Contains("score") select e;
                return DataHelper.ConvertToDataTable(childNodes, SELS);
            }

            return DataHelper.ConvertToDataTable(xNodes, SELS);
        }

        /// <summary>
        /// Declares the public API host as the only permission needed, even though a local server
        /// can be configured.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            return new SimpleRequiredPermissionsList("https://api.repustate.com/v3");
        }

        public override IEnumerable<APIConnectorInterfaces.UsefulLink> GetAPITermsOfUse()
        {
            return UsefulLink.Single("Terms And Conditions", "https://www.repustate.com/terms-and-conditions/");
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.PriceMid;
        }

        public override string LefAttributeName
        {
            get { return "TEXTANALYSER"; }
        }
    }
}
