/*
 * Exposes a text-analysis web service as a set of queryable tables, one per analysis feature plus
 * a credential check. Setup registers connection and input parameters and the table definitions.
 * It also configures one shared HTTP helper with a retry rule and a hook that adds JSON and Basic
 * auth headers. For each request, onRequestTable snapshots the parameter values into an Inputs
 * object and dispatches on the table name. WriteTable then builds a JSON body with BuildJSON,
 * reuses a cached response when one exists, and maps the selected part of the response into rows.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace TextAnalyser_WatsonConnector
{
    /// <summary>
    /// Inherits the connector lifecycle from APIConnectorBase: PopulateTableSet must run before
    /// onRequestTable, because it creates the parameter objects and the _http helper that every
    /// request uses.
    /// </summary>
    public class TextAnalyser_WatsonConnector : APIConnectorBase
    {
        /// <summary>
        /// Every table posts to this single endpoint. The string is also the prefix of each cache
        /// key and the sole entry in GetRequiredPermissions.
        /// </summary>
        private static readonly string API_ROOT_URL = "https://gateway.watsonplatform.net/natural-language-understanding/api/v1/analyze?version=2017-02-27";

        /// <summary>
        /// Carries the credentials as request state through _http.Post, so that
        /// _http_ConfigureRequest can recognise this connector's requests and add the Authorization
        /// header.
        /// </summary>
        private class BasicAuth
        {
            private readonly string _username;
            private readonly string _password;

            public BasicAuth(string username, string password)
            {
                _username = username;
                _password = password;
            }

            /// <summary>
            /// Joins the username and password with a colon, UTF-8 encodes the result and base64
            /// encodes that. For example, username "u" and password "p" give "u:p", which becomes
            /// "Basic dTpw".
            /// </summary>
            public string GetAuthHeaderValue()
            {
                string xauth = string.Format("{0}:{1}", _username, _password);
                string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(xauth));
                return "Basic " + auth;
            }
        }

        /// <summary>
        /// A per-request copy of the parameter values, so that the rest of a request never reads
        /// the shared parameter objects outside the thread-safe callback. Each request gets its own
        /// instance, so WriteTable and WriteAuthCheckTable can change fields freely.
        /// </summary>
        private class Inputs
        {
            internal string username;
            internal string password;
            internal string text;
            internal string url;
            internal string htmlText;
            internal string target;
            internal bool html;
            /// <summary>
            /// The three limits are null when the user left them empty; BuildJSON then leaves limit
            /// out of the request.
            /// </summary>
            internal int? limitEntitiesAndKeywords;
            internal int? limitConcept;
            internal int? limitSemantic;
            public Inputs() { }
        }

        public override string Name
        {
            get { return "Garvovex Watson Natural Language Understanding Connector"; }
        }

        public override string HelpUrl
        {
            get { return ""; }
        }

        /// <summary>
        /// True because WriteTable stores each raw JSON response in Cache and looks it up before
        /// posting.
        /// </summary>
        public override bool NeedCache
        {
            get { return true; }
        }

        /// <summary>
        /// Applied as a length validation rule to Text, HtmlText and Target; URL has its own limit
        /// of 2500.
        /// </summary>
        public const int MaxLength = 2000000;

        ParameterSimple pUsername;
        ParameterSimple pPassword;
        ParameterSimple pText;
        ParameterSimple pUrl;
        ParameterSimple pHtml;
        ParameterSimple pHtmlText;
        ParameterSimple pLimitEntitiesAndKeywords;
        ParameterSimple pLimitConcept;
        ParameterSimple pLimitSemantic;
        ParameterSimple pTarget;
        /// <summary>
        /// Created once in PopulateTableSet and shared by all requests, together with its retry
        /// strategy and request hook.
        /// </summary>
        IHttpHelper _http;

        /// <summary>
        /// Builds the parameters and then the table definitions that use them. The HTTP setup comes
        /// first, so the hook and retry rule are in place before any table is requested.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            _http = HostServices.GetHttpHelper();
            _http.SetRetryStrategy(WatsonRetryStrategy);
            // Every request sent through _http raises this event; the handler only acts when the
            // request state is a BasicAuth.
            _http.ConfigureRequest += _http_ConfigureRequest;
            //Parameters
            pUsername = new ParameterSimple("Username") { Label = "Username", Type = eInputParameterType.String, ParameterMode = eInputParameterMode.Required, IsConnectionParam = true };
            pPassword = new ParameterSimple("Password") { Label = "Password", Type = eInputParameterType.String, UiType = eParameterExUIType.PasswordString, Encrypted = true, ParameterMode = eInputParameterMode.Required, IsConnectionParam = true };
            pText = new ParameterSimple("Text") { Label = "Text", Type = eInputParameterType.String, UiType = eParameterExUIType.LargeString };
            pText.AddValidationRule(new LengthValidationRule(MaxLength));
            pUrl = new ParameterSimple("Url") { Label = "URL", Type = eInputParameterType.String };
            pUrl.AddValidationRule(new LengthValidationRule(2500));
            pHtml = new ParameterSimple("Html") { Label = "HTML", Type = eInputParameterType.Boolean, DefaultValue = false.ToString(), Notes = "Select if the text is HTML formatted" };
            pHtmlText = new ParameterSimple("HtmlText") { Label = "HTML", Type = eInputParameterType.String, UiType = eParameterExUIType.LargeString };
            pHtmlText.AddValidationRule(new LengthValidationRule(MaxLength));
            // All three limit parameters share the display name "Limit" and differ only by the
            // second constructor argument. Each table therefore shows one "Limit" input that maps
            // to a different field.
            pLimitConcept = new ParameterSimple("Limit", "LimitConcept") { Label = "Limit", Type = eInputParameterType.Integer, Notes = "Default 8, maximum 50.", Minimum = 1, Maximum = 50 };
            pLimitEntitiesAndKeywords = new ParameterSimple("Limit", "EntitiesAndKeywords") { Label = "Limit", Type = eInputParameterType.Integer, Notes = "Default: 50, Maximum: 250", Minimum = 1, Maximum = 250 };
            // Unlike the other limits, this one has only a minimum and no maximum.
            pLimitSemantic = new ParameterSimple("Limit", "LimitSemanticRoles") { Label = "Limit", Type = eInputParameterType.Integer, Notes = "Maximum number of semantic role results to return. Default: 50", Minimum = 1 };
            pTarget = new ParameterSimple("Target") { Label = "Target", Type = eInputParameterType.String, Notes = "Enter comma-separated list of words found in the text. Leave empty to analyse the entire document." };
            pTarget.AddValidationRule(new LengthValidationRule(MaxLength));

            //Tables
            ts.AddTableDefinition("CanAuthenticate").SetIsConnectionCheckTable("authenticated", "true", "error_message").AsRequired(pUsername, pPassword).SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));
            // Except for Metadata, every analysis table takes exactly one of URL or Text, and only
            // Text can be flagged as HTML.
            ts.AddTableDefinition("Categories").AsRequired(pUsername, pPassword).AsExactlyOneOf(pUrl, pText).AsOptional(pHtml).SetNotes("Used to categorise your content. It will return the top three categories. <a href='https://console.bluemix.net/docs/services/natural-language-understanding/categories.html' target='_blank'>This page</a> shows the complete list of categories. Supported languages: English, Korean ");
            ts.AddTableDefinition("Concepts").AsRequired(pUsername, pPassword).AsExactlyOneOf(pUrl, pText).AsOptional(pHtml, pLimitConcept).SetNotes("Used to recognise concepts that are related to the text. Supported languages: English, Korean, Spanish");
            ts.AddTableDefinition("Emotions").AsRequired(pUsername, pPassword).AsExactlyOneOf(pUrl, pText).AsOptional(pHtml, pTarget).SetNotes("Used to find the emotions conveyed by the entire text or around the target phrases specified in the target input parameter. Supported language: English");
            ts.AddTableDefinition("Entities").AsRequired(pUsername, pPassword).AsExactlyOneOf(pUrl, pText).AsOptional(pHtml, pLimitEntitiesAndKeywords).SetNotes("Used to identified entities in the text. Will nclude sentiment and emotion analysis for the detected entities. Supported languages: English, French, German, Italian, Portugese, Russian, Spanish, Swedish");
            ts.AddTableDefinition("Keywords").AsRequired(pUsername, pPassword).AsExactlyOneOf(pUrl, pText).AsOptional(pHtml, pLimitEntitiesAndKeywords).SetNotes("Returns identified keywords. Include sentiment and emotion analysis for the detected keywords. Supported languages: English, French, German, Italian, Portuguese, Russian, Spanish, Swedish");
            // Metadata pairs URL with HtmlText instead of Text and offers no HTML flag. BuildJSON
            // therefore reaches its htmlText branch only for this table.
            ts.AddTableDefinition("Metadata").AsRequired(pUsername, pPassword).AsExactlyOneOf(pUrl, pHtmlText).SetNotes("Returns metadata for either the text or URL.");
            ts.AddTableDefinition("SemanticRoles").AsRequired(pUsername, pPassword).AsExactlyOneOf(pUrl, pText).AsOptional(pHtml, pLimitSemantic).SetNotes("Used to parse sentences into subject, action and object form. Supported languages: English, Spanish");
            ts.AddTableDefinition("Sentiment").AsRequired(pUsername, pPassword).AsExactlyOneOf(pUrl, pText).AsOptional(pHtml, pTarget).SetNotes("Analyse the sentiment of the content or towards a list of target phrases from the text. Supported languages: Arabic, English, French, German, Italian, Korean, Portuguese, Russian, Spanish");
        }
        /// <summary>
        /// Sets the body to JSON and adds the Basic auth header on requests that carry a BasicAuth
        /// as state. Requests with any other state are left unchanged.
        /// </summary>
        void _http_ConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            if (e.State is BasicAuth)
            {
                var userstate = e.State as BasicAuth;
                e.WebRequest.ContentType = "application/json";
                e.WebRequest.Headers.Add("Authorization", userstate.GetAuthHeaderValue());
            }
        }
        /// <summary>
        /// Retries only when the failure contains a web error with status 500; every other error is
        /// raised at once.
        /// </summary>
        IRetryWebRequestStrategy WatsonRetryStrategy()
        {
            return new SimpleRetryWebRequestStrategy(ex =>
            {
                var webex = WebExceptionDetails.FindAndParseWebException(ex);
                if (webex == null || webex.StatusCode != 500)
                    return false;
                // If the response carries a Retry-After header with a whole number, the thread
                // blocks for that many seconds before retrying. For example, "3" gives a 3-second
                // sleep. A missing or non-numeric value means no wait.
                var retryAfter = webex.ResponseHeader("Retry-After");
                int retrySeconds = 0;
                if (int.TryParse(retryAfter, out retrySeconds))
                    Thread.Sleep(TimeSpan.FromSeconds(retrySeconds));
                return true;
            });
        }
        /// <summary>
        /// Entry point for each table request. It validates the inputs, copies them into a fresh
        /// Inputs object, and routes by table name; unknown names throw
        /// APIConnectorUnsupportedTableException.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            var i = new Inputs();
            // The parameter objects are shared, so their current values are read only inside this
            // thread-safe callback, which both validates and updates them for this request.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                //Put any input parameter data that you want access to within onRequestTable into this container class
                i.username = pUsername.CurrentValue;
                i.password = pPassword.CurrentValue;
                i.text = pText.CurrentValue;
                i.url = pUrl.CurrentValue;
                i.html = pHtml.CurrentValueAsBool();
                i.htmlText = pHtmlText.CurrentValue;
                i.limitEntitiesAndKeywords = pLimitEntitiesAndKeywords.CurrentValueAsInt();
                i.limitConcept = pLimitConcept.CurrentValueAsInt();
                i.limitSemantic = pLimitSemantic.CurrentValueAsInt();
                i.target = pTarget.CurrentValue;
            });
            switch (r.TableName)
            {
                case "CanAuthenticate":
                    WriteAuthCheckTable(r, i);
                    break;
                case "Categories":
                    WriteTable(r, i, "Categories", "//DATA/categories", SELS.Categories);
                    break;
                case "Concepts":
                    WriteTable(r, i, "Concepts", "//DATA/concepts", SELS.Concepts);
                    break;
                case "Emotions":
                    // Emotions and Sentiment read from different response nodes depending on
                    // Target. With targets, BuildJSON asks for per-target results with document
                    // set to false, so the document node would not be present.
                    if (!string.IsNullOrEmpty(i.target))
                    {
                        WriteTable(r, i, "Emotions", "//DATA/emotion/targets", SELS.TargetEmotions);
                    }
                    else
                    {
                        WriteTable(r, i, "Emotions", "//DATA/emotion/document", SELS.Emotions);
                    }
                    break;
                case "Entities":
                    WriteTable(r, i, "Entities", "//DATA/entities", SELS.Entities);
                    break;
                case "Keywords":
                    WriteTable(r, i, "Keywords", "//DATA/keywords", SELS.Keywords);
                    break;
                case "Metadata":
                    WriteTable(r, i, "Metadata", "//DATA/metadata", SELS.Metadata);
                    break;
                case "SemanticRoles":
                    WriteTable(r, i, "SemanticRoles", "//DATA/semantic_roles", SELS.SemanticRoles);
                    break;
                case "Sentiment":
                    if (!string.IsNullOrEmpty(i.target))
                    {
                        WriteTable(r, i, "Sentiment", "//DATA/sentiment/targets", SELS.TargetSentiment);
                    }
                    else
                    {
                        WriteTable(r, i, "Sentiment", "//DATA/sentiment/document", SELS.Sentiment);
                    }
                    break;
                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }
        /// <summary>
        /// Checks the credentials by sending a small real Sentiment request. Any exception,
        /// including a failed login, becomes a "false" row with the exception message instead of
        /// being thrown. The call is tracked in both outcomes.
        /// </summary>
        void WriteAuthCheckTable(RequestPackage r, Inputs i)
        {
            var userstate = new BasicAuth(i.username, i.password);
            using (var dt = new DataTable())
            {
                dt.Columns.Add("authenticated");
                dt.Columns.Add("error_message");
                var startTime = DateTime.Now;
                try
                {
                    // Replaces whatever text the user gave with a fixed short phrase, so the check
                    // does not depend on the Text parameter. Because text is set, BuildJSON sends
                    // it as text, or as html if the Html flag is on.
                    i.text = "Test authentication";
                    // Unlike WriteTable, this call bypasses the cache, so each check contacts the
                    // service.
                    var response = _http.Post(API_ROOT_URL, BuildJSON(i, "Sentiment"), userstate);
                    HostServices.APICallTracker.TrackAPICall(startTime, TrackingInfo.Table(r.TableName));
                    dt.Rows.Add("true", "OK");
                }
                catch (Exception ex)
                {
                    HostServices.APICallTracker.TrackAPICall(startTime, TrackingInfo.Table(r.TableName));
                    dt.Rows.Add("false", ex.Message);
                }
                r.WriteSingle(dt);
            }
        }
        /// <summary>
        /// Sends the analysis request, or reuses a cached response, converts the JSON to XML, and
        /// turns the nodes at xPath into rows using the table's selectors. The tableName argument
        /// selects the feature block in BuildJSON.
        /// </summary>
        void WriteTable(RequestPackage r, Inputs i, string tableName, string xPath, IList<Selector> SELS)
        {
            // In preview mode under the flagged host environment, each limit that the user set is
            // raised to at least SENSE_PREVIEW_ROW_LIMIT. Limits that are unset stay null.
            if (r.Environment == eEnvironment.Preview && HostServices.Environment.IsRunningIntegratedInSense)
            {
                i.limitSemantic = i.limitSemantic.HasValue ? Math.Max(CONSTS.SENSE_PREVIEW_ROW_LIMIT, i.limitSemantic.Value) : i.limitSemantic;
                i.limitEntitiesAndKeywords = i.limitEntitiesAndKeywords.HasValue ? Math.Max(CONSTS.SENSE_PREVIEW_ROW_LIMIT, i.limitEntitiesAndKeywords.Value) : i.limitEntitiesAndKeywords;
                i.limitConcept = i.limitConcept.HasValue ? Math.Max(CONSTS.SENSE_PREVIEW_ROW_LIMIT, i.limitConcept.Value) : i.limitConcept;
            }
            var userstate = new BasicAuth(i.username, i.password);
            var postData = BuildJSON(i, tableName);
            // The key is a hash of the endpoint and the exact JSON body. Any change to the text,
            // URL, limits or targets produces a different key, while identical inputs reuse the
            // stored response.
            var basecachekey = Util.Sha1HashNotSecure(string.Format("{0} - {1}", API_ROOT_URL, postData));
            var cacheKey = basecachekey;
            var json = Cache.GetFromCache(cacheKey);
            // An empty cached value counts as a miss, so the request is posted again and the
            // response re-saved.
            if(string.IsNullOrEmpty(json))
            {
                json = _http.Post(string.Format("{0}", API_ROOT_URL), postData, userstate);
                var startTime = DateTime.Now;
                HostServices.APICallTracker.TrackAPICall(startTime, TrackingInfo.Table(r.TableName));
                Cache.SaveToCache(cacheKey, json);
            }
            // The XPath strings in onRequestTable all start at a DATA root, so they depend on the
            // root element that this conversion produces.
            var xml = DataHelper.ConvertJsonToXml(json);
            XmlNodeList data = xml.SelectNodes(xPath);
            using (var dt = DataHelper.ConvertToDataTable(data, SELS))
            {
                r.WriteSingle(dt);
            }
        }
        /// <summary>
        /// Builds a request body with at most one content field and exactly one feature block for
        /// the table. A table name that is not matched adds no features entry.
        /// </summary>
        string BuildJSON(Inputs i, string table)
        {
            var options = new Dictionary<string, object>();
            try
            {
                // Content precedence is text, then url, then htmlText. Non-empty text wins even if
                // a URL is also present, and the Html flag only changes the key that text is sent
                // under, from text to html.
                if (i.html && !string.IsNullOrEmpty(i.text))
                {

                    options["html"] = i.text;
                }
                else if (!string.IsNullOrEmpty(i.text))
                {
                    options["text"] = i.text;
                }
                else if (!string.IsNullOrEmpty(i.url))
                {
                    options["url"] = i.url;
                }
                else if (!string.IsNullOrEmpty(i.htmlText))
                {
                    options["html"] = i.htmlText;
                }
                switch (table)
                {
                    //Categories
                    case "Categories":
                        options["features"] = new { categories = new { } };
                        break;
                    //Concepts
                    case "Concepts":
                        // Calling ToString on a null int? returns an empty string, so this test
                        // means "no limit set". In that case the concepts block is sent empty. For
                        // example, a limit of 10 gives concepts with limit 10.
                        if(string.IsNullOrEmpty(i.limitConcept.ToString()))
                        {
                            options["features"] = new { concepts = new { } };
                        }
                        else
                        {
                            options["features"] = new { concepts = new { limit = i.limitConcept } };
                        }
                        break;
                    //Emotion
                    case "Emotions":
                        if (!string.IsNullOrEmpty(i.target))
                        {
                            // Target is split on commas with no trimming. For example,
                            // "price,service" gives ["price","service"], while "price, service"
                            // keeps the leading space on " service".
                            string[] words = i.target.Split(',');
                            options["features"] = new { emotion = new { targets = words, document = false } };
                        }
                        else
                        {
                            options["features"] = new { emotion = new { } };
                        }
                        break;
                    //Entities
                    case "Entities":
                        // Entities and Keywords share one limit, and both always request emotion
                        // and sentiment for each result.
                        if (string.IsNullOrEmpty(i.limitEntitiesAndKeywords.ToString()))
                        {
                            options["features"] = new { entities = new { emotion = true, sentiment = true } };
                        }
                        else
                        {
                            options["features"] = new { entities = new { emotion = true, sentiment = true, limit = i.limitEntitiesAndKeywords } };
                        }
                        break;
                    //Keywords
                    case "Keywords":
                        if (string.IsNullOrEmpty(i.limitEntitiesAndKeywords.ToString()))
                        {
                            options["features"] = new { keywords = new { emotion = true, sentiment = true } };
                        }
                        else
                        {
                            options["features"] = new { keywords = new { emotion = true, sentiment = true, limit = i.limitEntitiesAndKeywords } };
                        }
                        break;
                    //Metadata
                    case "Metadata":
                        options["features"] = new { metadata = new { } };
                        break;
                    //Semantic Roles
                    case "SemanticRoles":
                        // The test is the reverse of the Concepts one, but the effect is the same:
                        // a set limit is sent, and a null limit is left out.
                        if (!string.IsNullOrEmpty(i.limitSemantic.ToString()))
                        {
                            options["features"] = new
                            {
                                semantic_roles = new { entities = true, keywords = true, limit = i.limitSemantic }
                            };
                        }
                        else
                        {
                            options["features"] = new
                            {
                                semantic_roles = new { entities = true, keywords = true }
                            };
                        }

                        break;
                    //Sentiment
                    case "Sentiment":
                        if (!string.IsNullOrEmpty(i.target))
                        {
                            string[] words = i.target.Split(',');
                            options["features"] = new { sentiment = new { targets = words, document = false } };
                        }
                        else
                        {
                            options["features"] = new { sentiment = new { } };

                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new APIConnectorException(ex.InnerException.ToString(), this, null);
            }
            // The second argument to Json.ToJson is false. Anonymous objects become nested JSON
            // objects and the targets arrays become JSON arrays.
            return Json.ToJson(options, false);
        }
        /// <summary>
        /// Grants access only to the single analysis endpoint, which is the only address this
        /// connector posts to.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            return new SimpleRequiredPermissionsList(API_ROOT_URL);
        }
        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return UsefulLink.Single("Terms of Use", "https://www.ibm.com/legal/us/en/");
        }
        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single("API Status", "https://status.ng.bluemix.net/");
        }
        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("API Docs", "https://console.bluemix.net/docs/services/natural-language-understanding/getting-started.html#getting-started-tutorial");
        }
        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return UsefulLink.Single("Changelog", "https://console.bluemix.net/docs/services/natural-language-understanding/release-notes.html#release-notes");
        }
        /// <summary>
        /// Fixed band reported for this API, regardless of the table or the inputs.
        /// </summary>
        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.Medium;
        }
        public override string LefAttributeName { get { return "TEXTANALYSER"; } }
    }

}
