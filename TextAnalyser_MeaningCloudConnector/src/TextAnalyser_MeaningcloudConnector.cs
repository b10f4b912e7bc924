/*
 * Exposes the MeaningCloud sentiment API as connector tables: PopulateTableSet declares the
 * parameters and the CanAuthenticate, Sentiment and OtherData tables, and onRequestTable
 * dispatches each request by table name. A sentiment request checks the text, then
 * getFromCacheOrReal returns a cached XML response or posts the text as a form and caches the
 * reply only when its status is OK. Both the sentiment call and the authentication check wait on a
 * throttler from getCallThrottler before posting, which spaces requests per API key and rate. An
 * APIConnectorException raised during a sentiment request becomes a row with status Error instead
 * of propagating.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using APIConnectorInterfaces.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Xml;
using APIConnectorInterfaces.Exceptions.ConnectionExceptions;

namespace TextAnalyser_MeaningCloudConnector
{
    public class TextAnalyser_MeaningCloudConnector : APIConnectorBase {

        private const string BASE_URL = "https://api.meaningcloud.com";
        /// <summary>
        /// Both the authentication check and the sentiment table post to this endpoint; it is also
        /// part of every cache key.
        /// </summary>
        private const string SENTIMENT_URL = BASE_URL + "/sentiment-2.1";

        private ParameterSimple pApiKey;
        private ParameterSimple pText;
        private ParameterSimple pRequestsPerSecond;
        private ParameterSimple pRequestsPerSecond2;


        public override string Name => "Garvovex MeaningCloud Connector";
        public override string HelpUrl => ConvertHelpIdToURL("helpid:Text_analyser_connector");
        public override bool NeedCache => true;

        protected override void PopulateTableSet(TableSet ts)
        {
            pApiKey = new ParameterSimple("APIKey") {
                OldKeys = new[] { "MeaningCloud_APIKey" },
                Label = "API Key",
                Notes = "You should register for and enter your own API key here.",
                Type = eInputParameterType.Authentication,
                UiType = eParameterExUIType.Credentials,
                ParameterMode = eInputParameterMode.Tile,
                IsConnectionParam = true
            };

            pText = new ParameterSimple("text") {
                Label = "Message",
                Type = eInputParameterType.Authentication,
                UiType = eParameterExUIType.Auto
            };
            
            // Caps the text length at 10000000 during parameter validation; the separate
            // 50000-word limit is checked later in onRequestTable.
            pText.AddValidationRule(new LengthValidationRule(10000000));

            // This rate feeds getCallThrottler, which divides 1000 by it, so the declared Minimum
            // of 1 matters.
            pRequestsPerSecond = new ParameterSimple("requestsPerSecond") {
                Label = "Requests / Second",
                Type = eInputParameterType.Integer,
                Minimum = 1, 
                DefaultValue = "2",
                ParameterMode = eInputParameterMode.Tile,
                IsConnectionParam = true
            };

            pRequestsPerSecond2 = new ParameterSimple("requestsPerSecond2") {
                Label = "Requests / Second (Currently just a test)",
                Type = eInputParameterType.Integer,
                Minimum = 1,
                DefaultValue = "2",
                ParameterMode = eInputParameterMode.Tile,
                IsConnectionParam = true
            };

            // When HostServices reports IsRunningIntegratedInSense, the pricing note keeps the
            // address as plain text; otherwise buildLink renders it as a link.
            if ( HostServices.Environment.IsRunningIntegratedInSense) {
                pRequestsPerSecond.Notes = pRequestsPerSecond2.Notes = "This will depend on the package you have signed up for (https://www.meaningcloud.com/products/pricing)";
            } else {
                pRequestsPerSecond.Notes = pRequestsPerSecond2.Notes = $"This will depend on the {buildLink("https://www.meaningcloud.com/products/pricing", "package you have signed up for")}";
            }

            // Labels each allowed rate with a plan tier, e.g. the value 5 is shown as Start-Up.
            pRequestsPerSecond2.SetPossibleValues(new [] {
                new PossibleParameterValue("2", "Free"),
                new PossibleParameterValue("5", "Start-Up"),
                new PossibleParameterValue("10", "Professional"),
                new PossibleParameterValue("15", "Business"),
                new PossibleParameterValue("60", "Enterprise")
            });

            pRequestsPerSecond2.Hidden = true;

            // The connection check reads the authenticated column, treats "true" as success and
            // shows error_message otherwise; WriteAuthCheckTable writes exactly those two columns.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
            .AsRequired(pApiKey)
            .AsOptional(pRequestsPerSecond, pRequestsPerSecond2)
            .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            // Text is optional at this level, but onRequestTable answers an empty value with an
            // error row instead of calling the API.
            ts.AddTableDefinition("Sentiment")

            .AsRequired(pApiKey)
            .AsOptional(pRequestsPerSecond, pRequestsPerSecond2)

            .AsOptional(pText)
            .SetNotes($"You will need to sign up for a free or commercial API key from {buildLink("https://www.meaningcloud.com/products/pricing/", "MeaningCloud")} You can find out more about the return values {buildLink("https://www.meaningcloud.com/developer/sentiment-analysis/doc/2.1/response", "here")}.");
            
            if (!HostServices.Environment.IsRunningIntegratedInSense) {
                pRequestsPerSecond2.Hidden = true;
            }

            // Declared with no parameters; a request for it throws the contact-us message in
            // onRequestTable.
            ts.AddTableDefinition("OtherData")
                .SetNotes("Please contact us if there us data in the " + buildLink("https://www.meaningcloud.com/developer/apis","MeaningCloud API") + " you would like us to connect to.");

        }


        /// <summary>
        /// Builds a table from the same selectors as a successful response, so callers get the
        /// usual columns, then puts "Error" in status and the message in status_info on every row
        /// before passing it to the writer.
        /// </summary>
        public void writeSentimentError(Action<DataTable> writer, string err) {
            using (var dt = DataHelper.CreateDataTable(SELS.Sentiment, true)) {
                DataHelper.SetAllRowValues(dt, "status", "Error");
                DataHelper.SetAllRowValues(dt, "status_info", err);
                writer(dt);
            }
        }

        /// <summary>
        /// Holds a copy of the parameter values taken for one request, so the later work reads
        /// these fields instead of the shared parameter objects.
        /// </summary>
        class Inputs {
            internal string text;
            internal string apiKey;
            internal int requestsPerSecond;
        }

        /// <summary>
        /// Counts only space-separated tokens and ignores repeated spaces, so "a  b c" gives 3,
        /// while "a\nb" gives 1 because tabs and newlines do not split words.
        /// </summary>
        internal static int CountWords(string txt) {
            return string.IsNullOrEmpty(txt) ? 0 : txt.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        public override void onRequestTable(RequestPackage r) {
            var tableName = r.TableName;

            var i = new Inputs();

            // The values are copied inside the thread-safe callback, right after validation for
            // this request.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () => {
                i.text = pText.CurrentValue;
                i.apiKey = this.pApiKey.CurrentValue;
                i.requestsPerSecond = this.pRequestsPerSecond.CurrentValueAsInt().Value;
            });

            switch (r.TableName) {
                case "CanAuthenticate": WriteAuthCheckTable(r, i); break;

                case "Sentiment":
                    try {
                        // Empty text gives an error row and no API call, and so no throttle wait.
                        if (string.IsNullOrEmpty(i.text)) {
                            writeSentimentError(r.WriteSingle, "Empty text passed.");
                            break;
                        }
                        // Over 50000 words, e.g. a text of 50001 space-separated tokens, is
                        // rejected before the request is sent.
                        if (CountWords(i.text) > 50000) {
                            writeSentimentError(r.WriteSingle, "Text should be 50000 words or less.");
                            break;
                        }
                        // The table name is part of the cache key, so the same text cached for
                        // another table is not reused here.
                        var resp = getFromCacheOrReal(SENTIMENT_URL, i.text, i.apiKey, i.requestsPerSecond, r.TableName);
                        // Each "response" node becomes a row, with each selector evaluated against
                        // it; status and status_info are then overwritten because only OK
                        // responses reach this point.
                        using (var dt = DataHelper.ConvertToDataTable(resp.SelectNodes("response"), SELS.Sentiment)) {
                            DataHelper.SetAllRowValues(dt, "status", "OK");
                            DataHelper.SetAllRowValues(dt, "status_info", "");
                            // The length column holds the character count of the submitted text,
                            // not the word count.
                            DataHelper.SetAllRowValues(dt, "length", i.text.Length);
                            r.WriteSingle(dt);
                        }
                    } catch (APIConnectorException ex) {
                        writeSentimentError(r.WriteSingle, ex.Message);
                    }
                    break;

                case "OtherData":
                    // OtherData has no data of its own, so any request for it fails with the
                    // contact-us message.
                    throw new APIConnectorException(GetContactUsMessage(), this);

                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }

        /// <summary>
        /// Returns a throttler that the callers Wait on just before posting, so calls for one key
        /// and rate keep at least the computed gap between them.
        /// </summary>
        private ICallThrottler getCallThrottler(string apiKey, int maxReqPerSec) {
            ICallThrottler ct = null;

            // Integer division: 2 per second gives 500 ms, 3 gives 333 ms and 60 gives 16 ms.
            var msBetweenReqs = 1000 / maxReqPerSec;
            // Hashing the key together with the rate gives each key and rate pair its own
            // throttling state.
            var key = Security.Hash($"{apiKey}{maxReqPerSec}");
            
            // In this mode a new throttler is built on each call, but the last request time is
            // stored through the connector-scoped serialization service under "{key}_LastRequest",
            // so the spacing carries across calls.
            if ( HostServices.Environment.IsRunningIntegratedInSense) {
                var serialiser = HostServices.GetConnectorScopedSerializationServiceCreator("MeaningCloudAPIThrottling");
                ct = new CallThrottler(msBetweenReqs, serialiser, $"{key}_LastRequest");
            } else {
                // Otherwise one throttler per hash is created once and reused from the in-memory
                // store.
                ct = ConnectorScopedInMemoryStore.Get(key, () => {
                    var throttler = new CallThrottler(msBetweenReqs);
                    throttler.SetMinimumMilliSecondsBetweenRequests(msBetweenReqs);
                    return throttler;
                });
            }

            return ct;
        }

        /// <summary>
        /// Writes a single row to the connection check table; every outcome, including an
        /// exception, becomes authenticated "false" with a reason, and only a status of OK gives
        /// "true".
        /// </summary>
        void WriteAuthCheckTable(RequestPackage r, Inputs i) {
            using (var d = new DataTable()) {
                d.Columns.Add("authenticated");
                d.Columns.Add("error_message");

                // A missing key is reported without contacting the API or waiting on the
                // throttler.
                if (string.IsNullOrEmpty(i.apiKey))
                {
                    d.Rows.Add(new object[] { "false", "No API key found." });
                } else
                {
                    try
                    {
                        var url = SENTIMENT_URL;
                        var http = HostServices.GetHttpHelper();

                        // Validates the key by sending a real sentiment request with fixed text,
                        // so the check counts against the key's rate and goes through the same
                        // throttler.
                        var txt = "Some dummy text to check the API key";

                        var postData = APIConnectorInterfaces.Helpers.Web.GetHttpPostString("key", i.apiKey, "txt", txt, "of", "xml", "model", "general", "lang", "auto");
                        // The post body is a form-encoded string, so the content type is set to
                        // match.
                        http.ConfigureRequest += (o, s) => {
                            s.WebRequest.ContentType = "application/x-www-form-urlencoded";
                        };
                        getCallThrottler(i.apiKey, i.requestsPerSecond).Wait();
                        var text = TrackAPICall<string>(() => http.Post(url, postData), TrackingInfo.Table(r.TableName));
                        if (text != null)
                        {

                            // A reply starting with "{" is treated as failure even though XML
                            // output was requested.
                            if (text.Trim().StartsWith("{"))
                            {
                                d.Rows.Add(new object[] { "false", "Unexpected JSON response returned from API" });
                            }
                            else
                            {
                                var res = Xml.CreateSafeXmlDocument();
                                res.LoadXml(text);
                                var statusNode = res.SelectSingleNode("response/status");

                                if (statusNode != null)
                                {
                                    // Any status other than OK is shown in the error message, e.g.
                                    // "Status: ..." with the node text.
                                    if (statusNode.InnerText == "OK")
                                    {
                                        d.Rows.Add(new object[] { "true", "NA" });
                                    }
                                    else
                                    {
                                        d.Rows.Add(new object[] { "false", $"Status: {statusNode.InnerText}" });
                                    }
                                } else
                                {
                                    d.Rows.Add(new object[] { "false", "Could not get status" });
                                }
                            }
                        }
                        else
                        {
                            d.Rows.Add(new object[] { "false", "Could not get response" });
                        }
                    }
                    catch (Exception e)
                    {
                        d.Rows.Add(new object[] { "false", e.Message });
                    }
                }
                r.WriteSingle(d);
            }
        }

        /// <summary>
        /// Returns the parsed XML for the text, from cache when possible; on a miss it waits on the
        /// throttler, posts, checks the reply, and caches the raw string only if the status is OK,
        /// so failed calls are retried next time.
        /// </summary>
        private XmlDocument getFromCacheOrReal(string url, string text, string apiKey, int maxReqPerSec, string tableName) {
            var key = $"{url}{apiKey}{Web.UrlEncode(text)}";
            // The key combines the endpoint, the API key and the URL-encoded text, is hashed with
            // SHA-1 and prefixed by the table name, so a change to any part misses the cache.
            var hkey = $"{tableName}_{Util.Sha1HashNotSecure(key)}";

            var resp = Cache.GetFromCache(hkey);

            var toReturn = Xml.CreateSafeXmlDocument();
            // A cache hit skips both the throttle wait and the HTTP call.
            if (string.IsNullOrEmpty(resp)) {
                getCallThrottler(apiKey, maxReqPerSec).Wait();
                var http = HostServices.GetHttpHelper();
                http.ConfigureRequest += (o, s) => {
                    s.WebRequest.ContentType = "application/x-www-form-urlencoded";
                };

                var postData = APIConnectorInterfaces.Helpers.Web.GetHttpPostString("key", apiKey, "txt", text, "of", "xml", "model", "general", "lang", "auto");

                var r = TrackAPICall<string>(() => http.Post(url, postData), TrackingInfo.Table(tableName));

                // JSON replies are rejected with the raw body in the message, because the parser
                // below expects XML.
                if (r != null && r.Trim().StartsWith("{")) {
                    throw new APIConnectorException($"Unexpected JSON response returned from API - {r}.", this);
                }

                toReturn.LoadXml(r);
                var statusNode = toReturn.SelectSingleNode("response/status");
                if (statusNode == null) {
                    throw new APIConnectorException($"No status node found in response.", this);
                }
                var k = statusNode?.InnerText;
                if (k != "OK") {
                    // The code attribute of the status node is added to the message when it is
                    // present.
                    var code = statusNode?.Attributes["code"]?.Value;
                    throw new APIConnectorException($"Error in response: {k} (code={code})", this);
                }

                // The unparsed string is stored and parsed again on each hit.
                Cache.SaveToCache(hkey, r);
                return toReturn;
            }

            toReturn.LoadXml(resp);
            return toReturn;
        }

        public override IRequiredPermissions GetRequiredPermissions() {
            // Permits requests to any path under the API host, which covers both the check and
            // sentiment calls.
            return new SimpleRequiredPermissionsList("https://api.meaningcloud.com/*");
        }

        public override IEnumerable<UsefulLink> GetAPITermsOfUse() {
            return UsefulLink.Single("Terms and conditions", "http://www.meaningcloud.com/terms-and-conditions");
        }

        public override ePriceBand GetPriceBand() {
            return ePriceBand.VeryExpensive;
        }

        public override string LefAttributeName => "TEXTANALYSER";
    }
}
