/*
 * Exposes a set of text-analysis tables backed by the Alchemy text API, each fetched as XML over
 * HTTP with the configured API key and returned as a DataTable or as raw XML. PopulateTableSet
 * defines the tables and the two shared parameters. onRequestTable relies on it having run, since
 * it reads those parameters' current values before dispatching by table name, mostly to one of
 * three fetch helpers. Each helper checks a cache keyed by a SHA-1 hash of the text, posts to the
 * service on a miss and records the call with the host's tracker. It caches the XML only when
 * /results/status is OK, so failed responses are requested again next time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using APIConnectorInterfaces.HTTP_and_Authorisation;

namespace TextAnalyser_AlchemyConnector
{
    public class TextAnalyser_AlchemyConnector : APIConnectorBase
    {
        private ParameterSimple pApiKey;
        private ParameterSimple pText;

        /// <summary>
        /// Columns of the sentiment table, also reused as the shape of the error table that both
        /// parsing helpers return when a fetch throws. Error rows fill only the first column with
        /// "Error:" plus the message and a blank second column, leaving the rest unset.
        /// </summary>
        static readonly string[] SENTIMENT_COLS = new string[] { "status", "score", "language", "status_info" };

        public override string Name { get { return "Garvovex Alchemy Connector"; } }

        public override string HelpUrl { get { return ConvertHelpIdToURL("helpid:Text_analyser_connector"); } }

        public override bool NeedCache { get { return true; } }

        protected override void PopulateTableSet(TableSet ts)
        {
            // The key is a required, password-style connection parameter. The text parameter
            // carries no required mode itself but becomes required through each table's AsRequired
            // list.
            pApiKey = new ParameterSimple("Alchemy_APIKey") { Label = "API Key", Type = eInputParameterType.String, UiType = eParameterExUIType.Password, ParameterMode = eInputParameterMode.Required, IsConnectionParam = true };
            pText = new ParameterSimple("text") { Label = "Message", Type = eInputParameterType.String, UiType = eParameterExUIType.MultilineString }; 

            // Connection check table: authentication counts as successful when the authenticated
            // column holds "true", and error_message carries the reason otherwise.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .AsRequired(pApiKey)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            ts.AddTableDefinition("Sentiment")
                 .AsRequired(pApiKey, pText);
           
            ts.AddTableDefinition("RankedConcepts")
               .AsRequired(pApiKey, pText);
            
            ts.AddTableDefinition("Categories")
               .AsRequired(pApiKey, pText);
             

            ts.AddTableDefinition("Keywords")
                .AsRequired(pApiKey, pText);
            
            ts.AddTableDefinition("KeywordsWithSentiment")
                .AsRequired(pApiKey, pText);
           
            ts.AddTableDefinition("Language")
                .AsRequired(pApiKey, pText);
           
            ts.AddTableDefinition("Usage")
                .AsRequired(pApiKey, pText);


            // Relations and RankedNamedEntities are declared as raw XML, matching the WriteRAW
            // calls for them in onRequestTable.
            ts.AddTableDefinition("Relations")
                .SetIsRaw(TableDefinition.eRawDataType.Xml)
                .AsRequired(pApiKey, pText);
                
            ts.AddTableDefinition("RankedNamedEntities")
                .SetIsRaw(TableDefinition.eRawDataType.Xml)
                .AsRequired(pApiKey, pText);

            ts.AddTableDefinition("EmotionAnalysis")
                .AsRequired(pApiKey, pText);
        }

        public override void onRequestTable(RequestPackage r)
        {
            string tableName = r.TableName;
            string text = string.Empty, apiKey = string.Empty;

            // Parameter values are copied inside the callback given to the validation call, so
            // text and apiKey hold the values validated for this request.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                text = pText.CurrentValue;
                apiKey = pApiKey.CurrentValue;
            });

            // The table is exposed as Categories, but the branch below is keyed on Category, and
            // this renamed value is also what gets recorded in call tracking.
            if (tableName == "Categories")
            {
                tableName = tableName.Replace("Categories", "Category");
            }

            // The auth check needs only the key, so it returns here before any text-based branch.
            if (tableName == "CanAuthenticate")
            {
                WriteAuthCheckTable(r, apiKey);
                return;
            }

            if (tableName == "Sentiment")
            {
                // Sentiment has its own helper because its columns are fixed, with an extra mixed
                // column, rather than being driven by a selector list.
                using (DataTable t = getAlchemySentimentTable(tableName, text, apiKey, r.AdditionalRequestInfo))
                {
                    r.WriteSingle(t);
                }
            }
            else if (tableName == "Usage")
            {
                DateTime t1 = DateTime.Now;
                // Usage reads key information with a GET and skips the cache. Nothing here catches
                // failures, so HTTP or XML errors go to the caller, and the whole response
                // document is flattened into the table.
                string xmlString = getHttpHelper().Get("https://access.alchemyapi.com/calls/info/GetAPIKeyInfo?apikey=" + apiKey);

                HostServices.APICallTracker.TrackAPICall(t1, TrackingInfo.Table(tableName));

                var xml = Xml.CreateSafeXmlDocument();
                xml.LoadXml(xmlString);             

                using (DataTable t = DataHelper.ConvertXmlDocToDataTable(xml))
                {
                    r.WriteSingle(t);
                }
            }           
          
            else if (tableName == "RankedConcepts")
            {
                // One row is produced for each concept node that matches the path.
                using (DataTable t = getAlchemyTable(tableName, text, apiKey, "TextGetRankedConcepts", "//concepts/concept", "", SELS.Alchemy_Concepts, r.AdditionalRequestInfo))
                {
                    r.WriteSingle(t);
                }
            }

            //category
            else if (tableName == "Category")
            {
                // The path "results" is relative to the document, so it selects the root element
                // and gives one row; Language and EmotionAnalysis below do the same.
                using (DataTable t = getAlchemyTable(tableName, text, apiKey, "TextGetCategory", "results", "", SELS.Alchemy_Category, r.AdditionalRequestInfo))
                {
                    r.WriteSingle(t);
                }
            }
            else if (tableName == "Keywords")
            {
                // The sentiment flag here and below is also part of the cache key, so Keywords and
                // KeywordsWithSentiment are cached separately for the same text.
                using (DataTable t = getAlchemyTable(tableName, text, apiKey, "TextGetRankedKeywords", "//keywords/keyword", "&sentiment=0", SELS.Alchemy_Keywords, r.AdditionalRequestInfo))
                {
                    r.WriteSingle(t);
                }
            }

            else if (tableName == "KeywordsWithSentiment")
            {
                using (DataTable t = getAlchemyTable(tableName, text, apiKey, "TextGetRankedKeywords", "//keywords/keyword", "&sentiment=1", SELS.Alchemy_SentimentWithKeywords, r.AdditionalRequestInfo))
                {
                    r.WriteSingle(t);
                }
            }

            else if (tableName == "Language")
            {
                using (DataTable t = getAlchemyTable(tableName, text, apiKey, "TextGetLanguage", "results", "", SELS.Alchemy_Language, r.AdditionalRequestInfo))
                {
                    r.WriteSingle(t);
                }
            }

            else if (tableName == "EmotionAnalysis")
            {
                using (DataTable t = getAlchemyTable(tableName, text, apiKey, "TextGetEmotion", "results", "", SELS.Alchemy_EMOTION, r.AdditionalRequestInfo))
                {
                    r.WriteSingle(t);
                }
            }

            else if (tableName == "Relations")
            {
                // Relations and RankedNamedEntities return the service XML unchanged, and their
                // fetch errors are not caught.
                string xmlString = getAlchemyTableRaw(tableName, text, apiKey, "TextGetRelations",r.AdditionalRequestInfo);
                r.WriteRAW(xmlString);
            }
            else if (tableName == "RankedNamedEntities")
            {
                string xmlString = getAlchemyTableRaw(tableName, text, apiKey, "TextGetRankedNamedEntities", r.AdditionalRequestInfo);
                r.WriteRAW(xmlString);
            }

            else
            {
                // Any name not handled above, including ones misspelled in the table set, ends
                // here.
                throw new APIConnectorUnsupportedTableException(this, tableName);
            }
        }

        /// <summary>
        /// Always writes exactly one row of authenticated and error_message, with "true" and "NA"
        /// only when the service reports status OK.
        /// </summary>
        private void WriteAuthCheckTable(RequestPackage r, string apiKey)
        {
            using (DataTable t = new DataTable())
            {
                t.Columns.Add("authenticated");
                t.Columns.Add("error_message");

                if (string.IsNullOrEmpty(apiKey))
                {
                    t.Rows.Add("false", "No API key found.");
                }
                else
                {
                    try
                    {
                        DateTime t1 = DateTime.Now;
                        // Validates the key by calling the key-info endpoint. Any HTTP or parse
                        // exception is caught below and becomes a "false" row carrying the
                        // exception message.
                        string xmlString = getHttpHelper().Get("https://access.alchemyapi.com/calls/info/GetAPIKeyInfo?apikey=" + apiKey);

                        HostServices.APICallTracker.TrackAPICall(t1, TrackingInfo.Table(r.TableName));

                        var xml = Xml.CreateSafeXmlDocument();
                        xml.LoadXml(xmlString);

                        // The status element is searched anywhere in the document, not only under
                        // /results.
                        var node = xml.SelectSingleNode("//status");
                        if (node != null)
                        {
                            if (node.InnerText == "OK")
                            {
                                t.Rows.Add("true", "NA");
                            }
                            else
                            {
                                // For example, status "ERROR" with statusInfo "x" gives "ERROR:x".
                                // A missing statusInfo gives "ERROR:".
                                string errorMessage = xml.EXT_GetNodeValueEx("//status", "") + ":" + xml.EXT_GetNodeValueEx("//statusInfo", "");
                                t.Rows.Add("false", errorMessage);
                            }
                        }
                        else
                        {
                            t.Rows.Add("false", "Could not get status");
                        }
                    }
                    catch (Exception ex)
                    {
                        t.Rows.Add("false", ex.Message);
                    }
                }
                r.WriteSingle(t);
            }
        }


        /// <summary>
        /// Gets a fresh helper from the host on every call and sets a single retry wait entry of
        /// 700 on it each time.
        /// </summary>
        private IHttpHelper getHttpHelper()
        {
            IHttpHelper httpHelper = HostServices.GetHttpHelper();
            httpHelper.RequestRetryWaits = new int[] { 700 };
            return httpHelper;
        }

       

        /// <summary>
        /// Generic selector-driven fetch. tag is both the endpoint name and the cache-key prefix,
        /// and xpath picks the nodes that become rows. For example, tag TextGetRankedKeywords, text
        /// "hi" and additionalArgs "&amp;sentiment=1" give the key "TextGetRankedKeywords_" plus
        /// SHA-1 of "hi&amp;sentiment=1".
        /// </summary>
        private DataTable getAlchemyTable(string tableName, string text, string apiKey, string tag, string xpath,string additionalArgs, List<Selector> sels, AdditionalRequestInfo info)
        {
            var key = tag + "_" + Util.Sha1HashNotSecure(text +additionalArgs);
           
            DataTable t = null;
            string batch = Cache.GetFromCache(key);

            XmlDocument xDoc = null;
            // On a cache hit the HTTP call is skipped, and xDoc stays null until the parse below.
            if (string.IsNullOrEmpty(batch))
            {
                try
                {
                    DateTime t1 = DateTime.Now;
                    // The body is form-encoded. Only the text is URL-encoded, and additionalArgs
                    // must already start with "&".
                    batch = getHttpHelper().Post("https://access.alchemyapi.com/calls/text/" + tag,
                    "apikey=" + apiKey + "&text=" + Web.UrlEncode(text) + "&outputMode=xml"+additionalArgs);

                    HostServices.APICallTracker.TrackAPICall(t1, TrackingInfo.Table(tableName));


                    xDoc = Xml.CreateSafeXmlDocument();
                    xDoc.LoadXml(batch);

                    // If the response has no /results/status, InnerText on null throws, and the
                    // catch below turns that into the error table.
                    string status = xDoc.SelectSingleNode("/results/status").InnerText;

                    if (status == "OK")
                    {
                        Cache.SaveToCache(key, batch);
                    }
                    else
                    {
                        // On a non-OK status with a status selector present, the result is a table
                        // built from the selectors whose first row holds status and, when present,
                        // statusInfo. Otherwise control falls through and the error document is
                        // parsed with xpath like a normal response.
                        if (sels != null)
                        {
                            if (sels.Any(a => a.Name == "status"))
                            {
                               t = DataHelper.CreateDataTable(sels, true);
                                t.Rows[0]["status"] = status;
                               if (sels.Any(a => a.Name == "statusInfo"))
                                {
                                    XmlNode node = xDoc.SelectSingleNode("/results/statusInfo");
                                    if (node != null)
                                    {
                                        t.Rows[0]["statusInfo"] = node.InnerText;
                                    }
                                }
                                return t;
                            }   
                        }                       
                    }                    
                }
                catch (Exception ex)
                {
                    Logger.Error(this, ex, "Error getting getting " + tag + ". Will be returned as blank", new AdditionalInfo { { "text", text } });
                    // The error table uses the sentiment columns whatever table was requested, so
                    // callers get a different shape on failure.
                    t = DataHelper.CreateEmptyDataTable(SENTIMENT_COLS);
                    t.Rows.Add("Error:" + ex.Message, "");
                    return t;
                }
            }
            
            // xDoc is null here only when batch came from the cache.
            if (xDoc == null)
            {
                xDoc = Xml.CreateSafeXmlDocument();
                xDoc.LoadXml(batch);
            }

            // With no selectors, the converter chooses the columns itself. Every shown caller
            // passes a selector list.
            if (sels == null)
            {
             t =DataHelper.ConvertToDataTable(xDoc.SelectNodes(xpath));
            }
            else
            {     
                t = DataHelper.ConvertToDataTable(xDoc.SelectNodes(xpath),sels);
            }

            return t;
        }

        /// <summary>
        /// Special table, expect only 1 dim value because we want to get the API version (langauge) as well.
        /// </summary>
        private DataTable getAlchemySentimentTable(string tableName, string text, string apiKey, AdditionalRequestInfo info)
        {
            // The key is the bare text hash with no tag prefix. IgnoreCache forces a new request,
            // but an OK result is still written back to the cache.
            var key = Util.Sha1HashNotSecure(text);
            DataTable t = null;
            string batch = Cache.GetFromCache(key);

            if (info.IgnoreCache)
            {
                batch = null;
            }

            XmlDocument xDoc = null;
            if (string.IsNullOrEmpty(batch))
            {
                try
                {
                    DateTime t1 = DateTime.Now;
                    batch = getHttpHelper().Post("https://access.alchemyapi.com/calls/text/TextGetTextSentiment",
                     "apikey=" + apiKey + "&text=" + Web.UrlEncode(text) + "&outputMode=xml");

                    HostServices.APICallTracker.TrackAPICall(t1, TrackingInfo.Table(tableName));

                    xDoc = Xml.CreateSafeXmlDocument();
                    xDoc.LoadXml(batch);

                    if (xDoc.SelectSingleNode("/results/status").InnerText == "OK")
                    {
                        Cache.SaveToCache(key, batch);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(this, ex, "Error getting getting sentiment. Sentiment will be returned as blank", new AdditionalInfo { { "text", text } });
                    t = DataHelper.CreateEmptyDataTable(SENTIMENT_COLS);
                    t.Rows.Add("Error:" + ex.Message, "");
                    return t;
                }
            }

            if (xDoc == null)
            {
                xDoc = Xml.CreateSafeXmlDocument();
                xDoc.LoadXml(batch);
            }

            // The table ends with five columns: status, score, language, status_info and mixed.
            t = DataHelper.CreateEmptyDataTable(SENTIMENT_COLS);

            t.Columns.Add("mixed");

            // A cached batch always has status OK, because only OK responses are saved. A fresh
            // non-OK response takes the else branch.
            if (xDoc.SelectSingleNode("/results/status").InnerText == "OK")
            {
                // status_info is left blank on success. A missing score becomes "0" and a missing
                // mixed value becomes empty.
                t.Rows.Add(

                     xDoc.EXT_GetNodeValueEx("/results/status"),
                     xDoc.EXT_GetNodeValueEx("/results/docSentiment/score", "0"),
                     xDoc.EXT_GetNodeValueEx("/results/language"),
                     "",
                     xDoc.EXT_GetNodeValueEx("/results/docSentiment/mixed")                 
                    );
            }
            else
            {
                // On failure, status and statusInfo are joined into the status column, for example
                // "ERROR:x". Score is blank, and status_info and mixed stay unset.
                t.Rows.Add(
                     xDoc.EXT_GetNodeValueEx("/results/status") + ":" + xDoc.EXT_GetNodeValueEx("/results/statusInfo"),
                     "",
                     xDoc.EXT_GetNodeValueEx("/results/language")
                    );

            }


            return t;
        }



        /// <summary>
        /// Returns the response XML string itself, from the cache or the service, keyed by tag plus
        /// the text hash. There is no try block, so HTTP errors, parse errors and a missing status
        /// element all propagate to onRequestTable.
        /// </summary>
        private string getAlchemyTableRaw(string tableName, string text, string apiKey, string tag, AdditionalRequestInfo info)
        {
            var key = tag + "_" + Util.Sha1HashNotSecure(text);
            string xmlString = Cache.GetFromCache(key);
            if (string.IsNullOrEmpty(xmlString))
            {
                DateTime t1 = DateTime.Now;
                xmlString = getHttpHelper().Post("https://access.alchemyapi.com/calls/text/" + tag,
                  "apikey=" + apiKey + "&text=" + Web.UrlEncode(text) + "&outputMode=xml");

                HostServices.APICallTracker.TrackAPICall(t1, TrackingInfo.Table(tableName));

                var xml = Xml.CreateSafeXmlDocument();
                xml.LoadXml(xmlString);

                if (xml.SelectSingleNode("/results/status").InnerText == "OK")
                {
                    Cache.SaveToCache(key, xmlString);
                }
            }
            return xmlString;
        }
        /// <summary>
        /// Declares the service host as the only address this connector needs access to.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            return new SimpleRequiredPermissionsList("https://access.alchemyapi.com");
        }

        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return UsefulLink.Single("Terms of Use", "http://www.alchemyapi.com/company/terms.html");
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.CantSayItIsAFuckingMinefield;
        }

        public override string LefAttributeName { get { return "TEXTANALYSER"; } }

        public override IEnumerable<string> Tags { get { return new string[] { "Deprecated" }; } }
    }
}
