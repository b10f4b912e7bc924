/*
 * Connects the host's table framework to a JSON-RPC text-analysis API. PopulateTableSet declares
 * the tables and their parameter sets. onRequestTable reads the validated parameter values, gets
 * an access token and dispatches on the table name to one saplo_ method per table. Each method
 * builds a JSON command by string concatenation, sends it through saplo_post, checks the reply
 * with saplo_checkForErrors, and converts the JSON through XML into a DataTable written to
 * r.TableWriter. The token, the keys it was issued for and its last-use time are instance fields
 * shared by saplo_getAccessToken, saplo_post and saplo_checkForErrors. Single-text lookups cache
 * reply JSON under a hash of the command, and the two collection tables page by text id until a
 * page comes back empty.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Xml;

namespace TextAnalyser_SaploConnector
{
    /// <summary>
    /// The overrides of APIConnectorBase describe the connector to the host; the private saplo_
    /// helpers are reached through onRequestTable.
    /// </summary>
    public class TextAnalyser_SaploConnector : APIConnectorBase
    {
        public override string Name => "Garvovex Saplo Connector";

        public override string HelpUrl => ConvertHelpIdToURL("helpid:Text_analyser_connector");

        /// <summary>
        /// Cache is read and written by the TextGet, TextRelatedGroups, TextPredict and EntityTags
        /// paths.
        /// </summary>
        public override bool NeedCache => true;

        /// <summary>
        /// These parameter objects are created in PopulateTableSet and shared by all tables.
        /// onRequestTable reads their CurrentValue, so PopulateTableSet must have run before any
        /// request arrives.
        /// </summary>
        private ParameterSimple pText;
        private ParameterSimple pCollectionId;
        private ParameterSimple pGroupId;
        private ParameterSimple pTextId;
        private ParameterSimple pExtTextId;
        private ParameterSimple pName;
        private ParameterSimple pTargetWord;
        private ParameterSimple pLanguage;
        private ParameterSimple pModelId;
        private ParameterSimple pAPIKey;
        private ParameterSimple pAPISecret;
        private ParameterSimple pMinTextId;

        /// <summary>
        /// lang.ToString() supplies the language string in group.create and collection.create, so
        /// renaming a member changes what is sent.
        /// </summary>
        enum eSaploLang
        {
            en,
            sv
        }

        /// <summary>
        /// Builds each parameter once, then registers every table with the shared key-and-secret
        /// set plus its own sets. AtLeastOneOf lets a caller name a text by internal or external
        /// id; the request methods use the external id when both are given.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            // Its name "text" is also the key read from each batched row in onRequestTable, so the
            // two must stay in step.
            pText = new ParameterSimple("text")
            {
                Label = "Message",
                Type = eInputParameterType.txt,
                UiType = eParameterExUIType.Alias
            };
            // Key and secret are marked optional on the parameter itself, but both go into the
            // required set parSetReq that every table receives.
            pAPIKey = new ParameterSimple("Saplo_APIKey")
            {
                Label = "API Key",
                Type = eInputParameterType.txt,
                ParameterMode = eInputParameterMode.Optional
            };
            // The secret is stored encrypted and shown as a password field. onRequestTable passes
            // it only to saplo_getAccessToken, which sends it in the auth.accessToken request.
            pAPISecret = new ParameterSimple("Saplo_SecretKeyEncrypted")
            {
                Label = "Secret Key",
                Type = eInputParameterType.txt,
                UiType = eParameterExUIType.AliasAndPassword,
                Encrypted = true,
                ParameterMode = eInputParameterMode.Optional
            };
            // Numeric ids like this one are concatenated unquoted into the JSON commands, so their
            // text goes into the request body as it stands.
            pCollectionId = new ParameterSimple("Saplo_collection_id")
            {
                Label = "Collection ID",
                Type = eInputParameterType.num,
            };
            pGroupId = new ParameterSimple("Saplo_group_id")
            {
                Label = "Group ID",
                Type = eInputParameterType.num
            };
            pTextId = new ParameterSimple("Saplo_text_id")
            {
                Label = "Text ID",
                Type = eInputParameterType.num,
            };
            // Its DefaultValue "1" is what int.Parse receives in the collection paging methods
            // when no minimum is given, so the first page starts at text id 1.
            pMinTextId = new ParameterSimple("Saplo_text_id")
            {
                Label = "Minimum Text ID",
                Type = eInputParameterType.num,
                DefaultValue = "1",
            };
            // The external id is a text value. Every command that sends it JSON-escapes and quotes
            // it.
            pExtTextId = new ParameterSimple("Saplo_ext_text_id")
            {
                Label = "External Text ID",
                Type = eInputParameterType.txt,
            };
            pName = new ParameterSimple("Saplo_Name")
            {
                Label = "Name",
                Type = eInputParameterType.txt
            };
            pTargetWord = new ParameterSimple("Saplo_target_word")
            {
                Label = "Target Word",
                Type = eInputParameterType.txt,
            };
            // The dropdown offers only the two values set below. onRequestTable still compares
            // whatever arrives against "sv".
            pLanguage = new ParameterSimple("Saplo_language")
            {
                Label = "Language",
                UiType = eParameterExUIType.Dropdown,
            };
            pLanguage.SetPossibleValues(new PossibleParameterValue("en", "English"), new PossibleParameterValue("sv", "Swedish"));
            pModelId = new ParameterSimple("Saplo_model_id")
            {
                Label = "Model ID",
                Type = eInputParameterType.num
            };

            // A single required set holding the API key and secret. Every table definition reuses
            // it, so each request can obtain an access token.
            var parSetReq = ParameterSetCreator.Required(pAPIKey, pAPISecret);

            ts.AddTableDefinition("Account").AddParameterSets(parSetReq);
            ts.AddTableDefinition("ListCollections").AddParameterSets(parSetReq);
            ts.AddTableDefinition("CreateCollection").AddParameterSets(parSetReq,
                ParameterSetCreator.Required(pName, pLanguage));
            ts.AddTableDefinition("EmptyCollection").AddParameterSets(parSetReq,
                ParameterSetCreator.Required(pCollectionId));
            ts.AddTableDefinition("DeleteCollection").AddParameterSets(parSetReq,
                ParameterSetCreator.Required(pCollectionId));
            // AddText is the only table marked for batch requests. onRequestTable checks the
            // request type to choose between a single text.create and saplo_addTextBatch.
            ts.AddTableDefinition("AddText").AddParameterSets(parSetReq,
                ParameterSetCreator.Required(pText, pCollectionId)).SetSupportBatchRequests();
            ts.AddTableDefinition("EntityTags").AddParameterSets(parSetReq,
                ParameterSetCreator.Required(pCollectionId),
                ParameterSetCreator.AtLeastOneOf(pTextId, pExtTextId));
            ts.AddTableDefinition("TextPredict").AddParameterSets(parSetReq,
                ParameterSetCreator.Required(pModelId, pCollectionId),
                ParameterSetCreator.AtLeastOneOf(pTextId, pExtTextId),
                ParameterSetCreator.Optional(pTargetWord));
            ts.AddTableDefinition("CollectionPredict").AddParameterSets(parSetReq,
                ParameterSetCreator.Required(pModelId, pCollectionId),
                ParameterSetCreator.Optional(pMinTextId),
                ParameterSetCreator.Optional(pTargetWord));
            ts.AddTableDefinition("TextGet").AddParameterSets(parSetReq,
                ParameterSetCreator.Required(pCollectionId),
                ParameterSetCreator.AtLeastOneOf(pTextId, pExtTextId));
            ts.AddTableDefinition("ListGroups").AddParameterSets(parSetReq);
            ts.AddTableDefinition("CreateGroup").AddParameterSets(parSetReq,
                ParameterSetCreator.Required(pLanguage, pName));
            ts.AddTableDefinition("DeleteGroup").AddParameterSets(parSetReq,
                ParameterSetCreator.Required(pGroupId));
            ts.AddTableDefinition("AddTextToGroup").AddParameterSets(parSetReq,
                ParameterSetCreator.Required(pGroupId, pCollectionId),
                ParameterSetCreator.AtLeastOneOf(pTextId, pExtTextId));
            ts.AddTableDefinition("CollectionRelatedGroups").AddParameterSets(parSetReq,
                ParameterSetCreator.Required(pCollectionId),
                ParameterSetCreator.AtLeastOneOf(pTextId, pExtTextId));
            ts.AddTableDefinition("TextRelatedGroups").AddParameterSets(parSetReq, 
                ParameterSetCreator.Required(pCollectionId, pTextId));
        }

        /// <summary>
        /// Runs once per table request: it copies the parameter values, gets a token for them and
        /// dispatches on the table name. An unknown name raises
        /// APIConnectorUnsupportedTableException carrying the name as it was received.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            string tableName = r.TableName;
            if (tableName == "Predict") // legacy name we apparantly still need to support
                tableName = "TextPredict";

            string collectionId = string.Empty;
            string groupId = string.Empty;
            string textId = string.Empty;
            string extTextId = string.Empty;
            string name = string.Empty;
            string targetWord = string.Empty;
            string language = string.Empty;
            string modelId = string.Empty;
            string apiKey = string.Empty;
            string apiSecret = string.Empty;
            string textOriginal = string.Empty;
            string minTextId = string.Empty;

            // The values are copied to locals inside the validation callback. The ParameterSimple
            // fields are shared by all requests on this instance, so the code below uses only
            // these locals.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () => 
            {
                apiKey = pAPIKey.CurrentValue;
                apiSecret = pAPISecret.CurrentValue;
                collectionId = pCollectionId.CurrentValue;
                groupId = pGroupId.CurrentValue;
                textId = pTextId.CurrentValue;
                extTextId = pExtTextId.CurrentValue;
                name = pName.CurrentValue;
                targetWord = pTargetWord.CurrentValue;
                language = pLanguage.CurrentValue;
                modelId = pModelId.CurrentValue;
                textOriginal = pText.CurrentValue;
                minTextId = pMinTextId.CurrentValue;
            });

            // A token is obtained before dispatch for every table, Account included. It may come
            // from the instance cache checked in saplo_getAccessToken.
            string access_token = saplo_getAccessToken(apiKey, apiSecret);

            // Any language other than a case-insensitive "sv", including an empty value, gives en.
            // For example, "SV" gives sv and "de" gives en.
            eSaploLang lang = eSaploLang.en;
            if (string.Compare(language, "sv", true) == 0)
            {
                lang = eSaploLang.sv;
            }

            // Table names are compared exactly and case-sensitively, after the legacy rename
            // above.
            if (tableName == "Account")
            {
                saplo_account(access_token, r);
            }
            else if (tableName == "ListGroups")
            {
                saplo_listGroups(access_token, name, r);
            }
            else if (tableName == "AddTextToGroup")
            {
                saplo_addTextToGroup(access_token, groupId, collectionId, textId, r);
            }
            else if (tableName == "CreateGroup")
            {
                saplo_createGroup(access_token, name, lang, r);
            }
            else if (tableName == "DeleteGroup")
            {
                saplo_deleteGroup(access_token, groupId, r.Environment, r);
            }
            else if (tableName == "CreateCollection")
            {
                saplo_createCollection(access_token, name, lang, r);
            }
            else if (tableName == "ListCollections")
            {
                saplo_listCollection(access_token, r.Progress, r.Environment, r.QueryParams, r);
            }
            else if (tableName == "AddText")
            {
                // A non-batched request sends one text.create for the current parameters. The text
                // is JSON-escaped here because saplo_addText inserts it without escaping.
                if (r.AdditionalRequestInfo.RequestType != eRequestType.BatchedStreamingRT)
                {
                    string encodedText = DataHelper.EncodeJsString(textOriginal);
                    saplo_addText(access_token, encodedText, extTextId, collectionId, r.Progress, r.Environment, r);
                }
                else
                {
                    // Each batched row becomes a SaploAddText read by parameter name. Its row key
                    // is kept so saplo_addTextBatch can match the replies back to their rows.
                    List<SaploAddText> args = r.AdditionalRequestInfo.ConvertBatchedArgsToList(a =>
                            new SaploAddText()
                            {
                                text = a["text"],
                                collectionId = a[pCollectionId.Name],
                                rowKey = a[CONSTS.ReservedParameterNames.rowKey],
                                extTextId = a[pExtTextId.Name]
                            });
                    saplo_addTextBatch(access_token, args, r.Progress, r.Environment, r);
                }
            }
            else if (tableName == "TextPredict")
            {
                saplo_predict(access_token, targetWord, textId, extTextId, collectionId, modelId, r.Progress, r.Environment, r.QueryParams, r);
            }
            else if (tableName == "CollectionPredict")
            {
                saplo_collection_predict(access_token, minTextId, collectionId, modelId, targetWord, r.Progress, r);
            }
            else if (tableName == "CollectionRelatedGroups")
            {
                // minTextId is parsed with int.Parse inside saplo_collection_related_groups, so it
                // must hold an integer.
                saplo_collection_related_groups(access_token, minTextId, collectionId, r.Progress, r.Environment, r.QueryParams, r);
            }
            else if (tableName == "TextGet")
            {
                saplo_text_get(access_token, textId, extTextId, collectionId, r.Progress, r.Environment, r.QueryParams, r);
            }
            else if (tableName == "TextRelatedGroups")
            {
                saplo_text_relatedGroups(access_token, textId, extTextId, collectionId, r.Progress, r.Environment, r.QueryParams, r);
            }
            else if (tableName == "EmptyCollection")
            {
                saplo_emptyCollection(access_token, collectionId, r.Environment, r);
            }
            else if (tableName == "DeleteCollection")
            {
                saplo_deleteCollection(access_token, collectionId, r.Environment, r);
            }
            else if (tableName == "EntityTags")
            {
                saplo_getEntityTags(access_token, textId, extTextId, collectionId, r.Progress, r.Environment, r.QueryParams, r);
            }
            else
                throw new APIConnectorUnsupportedTableException(this, r.TableName);
        }

        /// <summary>
        /// Sends a command to the RPC endpoint with the token in the query string, records the send
        /// time as the token's last use, and reports the call to the API tracker under the table
        /// name. The reply is returned unchecked; callers run saplo_checkForErrors on it.
        /// </summary>
        private string saplo_post(string command, string access_token, RequestPackage r)
        {
            var http = HostServices.GetHttpHelper();
            http.RequestRetryWaits = new[] { 1000 }; // hard code this 1 second delay between API tries for now
            // Every call restarts the 9 minute reuse window tested in saplo_getAccessToken.
            _saplo_accessTokenLastAccessed = DateTime.Now;
            var res = http.Post(@"https://api.saplo.com/rpc/json?access_token=" + access_token, command);

            HostServices.APICallTracker.TrackAPICall(_saplo_accessTokenLastAccessed.Value,
                TrackingInfo.Table(r.TableName, ExtraInfo.Create("Saplo")));

            return res;
        }
        
        /// <summary>
        /// Token cache shared by all requests on this instance. It holds the last-use time (null
        /// forces a new token), the token itself, and the key and secret, joined by a newline, that
        /// the token was issued for.
        /// </summary>
        private DateTime? _saplo_accessTokenLastAccessed = null;
        private string _saplo_currentAccessToken = null;
        private string _saplo_currentAccessTokenKeys = null;

        /// <summary>
        /// Returns the access token cached for the same key and secret or requests a new one. Any error
        /// node in the reply is thrown as an APIConnectorException with its raw inner XML. This
        /// method does not set the last-accessed time; only saplo_post does, so a fresh token
        /// starts its 9 minute window at the first real call.
        /// </summary>
        private string saplo_getAccessToken(string Saplo_APIKey, string Saplo_APISecret)
        {
            // Reuse needs all three conditions: a call within the last 9 minutes, a non-empty
            // token and the same key and secret. For example, a last use 8.5 minutes ago with
            // unchanged keys returns the cached token, while 9.5 minutes forces a new
            // auth.accessToken call.
            if (_saplo_accessTokenLastAccessed.HasValue)
            {
                if (((DateTime.Now - _saplo_accessTokenLastAccessed).Value.TotalMinutes <= 9.0) && !string.IsNullOrEmpty(_saplo_currentAccessToken) && _saplo_currentAccessTokenKeys == Saplo_APIKey + "\n" + Saplo_APISecret)
                {
                    return _saplo_currentAccessToken;
                }
            }

            // Key and secret are JSON-escaped. This request is sent without a token and is tracked
            // as an operation rather than as a table call.
            var command = @"{""method"":""auth.accessToken"",""params"":{""api_key"":""" + DataHelper.EncodeJsString(Saplo_APIKey) + @""",""secret_key"":""" + DataHelper.EncodeJsString(Saplo_APISecret) + @"""}}";
            var http = HostServices.GetHttpHelper();
            var before = DateTime.Now;
            var json = http.Post("https://api.saplo.com/rpc/json", command);
            HostServices.APICallTracker.TrackAPICall(before, TrackingInfo.Operation("auth.accessToken"));
            var doc = DataHelper.ConvertJsonToXml(json);
            var errorNode = doc.SelectSingleNode("DATA/error");
            if (errorNode != null)
                throw new APIConnectorException("Error returned when establishing access token: " + errorNode.InnerXml, this);

            var access_token = doc.SelectSingleNode("DATA/result/access_token").InnerText;
            _saplo_currentAccessToken = access_token;
            // Storing the keys with the token means a request with different credentials fails the
            // check above and gets its own token.
            _saplo_currentAccessTokenKeys = Saplo_APIKey + "\n" + Saplo_APISecret;
            return _saplo_currentAccessToken;
        }

        /// <summary>
        /// Adds a rowKey column at position 0 if it is missing, then fills each row by looking up
        /// that row's lookUpColName value in rowKeyLookUp. A row whose value is absent from the
        /// dictionary gets "Error:" plus the exception message instead of failing the whole table.
        /// </summary>
        private void assignRowKeys(DataTable dt, Dictionary<string,string> rowKeyLookUp, string lookUpColName)
        {
            if (!dt.Columns.Contains(CONSTS.ReservedParameterNames.rowKey))
            {
                dt.Columns.Add(CONSTS.ReservedParameterNames.rowKey).SetOrdinal(0);
            }
            foreach (DataRow row in dt.Rows)
            {
                try
                {
                    string lookUpId = row[lookUpColName].ToString();
                    string rowKey = rowKeyLookUp[lookUpId];
                    row[CONSTS.ReservedParameterNames.rowKey] = rowKey;
                }
                catch (Exception ex)
                {
                    row[CONSTS.ReservedParameterNames.rowKey] = "Error:" + ex.Message;
                }
            }
        }

        /// <summary>
        /// Splits the batched rows with Util.GetSubLists(args, 500) and sends each group as one
        /// JSON-RPC batch array of text.create calls, writing one table per group. idx and
        /// rowKeyLookUp are shared across groups, so request ids keep rising and stay unique within
        /// the whole batch. For example, if the first group holds 500 rows, the first row of the
        /// second group gets id 500.
        /// </summary>
        private void saplo_addTextBatch(string access_token, List<SaploAddText> args, IProgress progress, eEnvironment environment, RequestPackage r)
        {
            List<string> command = new System.Collections.Generic.List<string>();
            int idx = 0;
            var rowKeyLookUp = new Dictionary<string, string>();
            var lists = Util.GetSubLists(args, 500);
            Logger.Trace(this, "About to send " + lists.Count + " batches of commands to Saplo AddText.");
            lists.ForEach(list => 
            {
                // command is reused across groups and must be cleared so rows from the previous
                // group are not sent again.
                command.Clear();
                foreach (var pair in list)
                {
                    string encodedText = DataHelper.EncodeJsString(pair.text);
                    // ext_text_id is added only when it is non-empty. collectionId comes from the
                    // row and is inserted unquoted.
                    if (!string.IsNullOrEmpty(pair.extTextId))
                    {
                        command.Add(@"{""jsonrpc"": ""2.0"", ""method"":""text.create"", ""params"":{""body"":""" + encodedText + @""",""collection_id"":" + pair.collectionId + @", ""ext_text_id"":""" + DataHelper.EncodeJsString(pair.extTextId) + @"""}, ""id"":" + idx + "}");
                    }
                    else
                    {
                        command.Add(@"{""jsonrpc"": ""2.0"", ""method"":""text.create"", ""params"":{""body"":""" + encodedText + @""",""collection_id"":" + pair.collectionId + @"}, ""id"":" + idx + "}");
                    }
                    // The request id is the lookup key that maps each reply element back to the
                    // row key of its source row.
                    rowKeyLookUp[idx.ToString()] = pair.rowKey;
                    idx++;
                }
                Logger.Trace(this, "About to send " + command.Count + " commands to Saplo AddText.");
                // The commands are joined into a JSON array and the whole group goes out as one
                // HTTP call. The reply is not passed to saplo_checkForErrors; each element is
                // converted as it stands.
                var resArr = saplo_post("[" + string.Join("," + Environment.NewLine, command) + "]", access_token, r);
                // Wrapping the reply array under oneResult gives the JSON-to-XML conversion a root
                // object. Its DATA/oneResult nodes are then converted with the SELS.ADDTEXT
                // selection.
                var docC = DataHelper.ConvertJsonToXml(@"{oneResult:" + resArr + "}");

                using(var dtC = DataHelper.ConvertToDataTable(docC.SelectNodes("DATA/oneResult"), SELS.ADDTEXT))
                {
                    // Matches each result's id back to the row key recorded above.
                    assignRowKeys(dtC, rowKeyLookUp, "id");
                    r.TableWriter.WriteTable(dtC);
                }

            });
        }



        /// <summary>
        /// Sends a single text.create with id 0. text must already be JSON-escaped by the caller;
        /// textId here is the external text id and is escaped in this method. On success the result
        /// row gets status OK. On an APIConnectorException a table with fixed text columns is
        /// written, with one row whose status holds the error message.
        /// </summary>
        private void saplo_addText(string access_token, string text, string textId, string collectionId, IProgress progress, eEnvironment environment, RequestPackage r)
        {
            var command = @"{""method"":""text.create"", ""params"":{""body"":""" + text + @""",""collection_id"":" + collectionId + @"}, ""id"":0}";
            if (!string.IsNullOrEmpty(textId))
            {
                command = @"{""method"":""text.create"", ""params"":{""body"":""" + text + @""",""collection_id"":" + collectionId + @", ""ext_text_id"":""" + DataHelper.EncodeJsString(textId) + @"""}, ""id"":0}";
            }
            // The post sits outside the try, so only an APIConnectorException raised by the check
            // or the conversion becomes an error row.
            var json = saplo_post(command, access_token, r);
            try
            {
                saplo_checkForErrors(json, command);
                using (var dt = DataHelper.ConvertJsonToDataTable(json, "DATA/result"))
                {
                    // Row 0 receives the status, so DATA/result must convert to at least one row.
                    dt.Columns.Add("status").SetOrdinal(0);
                    dt.Rows[0]["status"] = "OK";
                    r.TableWriter.WriteTable(dt);
                }
            }
            catch (APIConnectorException ex)
            {
                // The error row is written with these fixed columns, and only status is filled.
                string[] cols = new[] { "status", "headline", "ext_text_id", "collection_id", "publish_date", "text_id", "url" };
                using (var dt = DataHelper.CreateEmptyDataTable(cols))
                {
                    dt.Rows.Add(ex.Message);
                    r.TableWriter.WriteTable(dt);
                }

                return;
            }
        }

        /// <summary>
        /// Lists all collections in one call. An API error is thrown by saplo_checkForErrors;
        /// otherwise each DATA/result/collections node becomes a row.
        /// </summary>
        private void saplo_listCollection(string access_token, IProgress progress, eEnvironment environment, NameValueCollection queryParams, RequestPackage r)
        {
            var command = @"{""method"":""collection.list"",""params"": {}}";
            var json = saplo_post(command, access_token, r);
            saplo_checkForErrors(json, command);
            var doc = DataHelper.ConvertJsonToXml(json);
            var nList = doc.SelectNodes("DATA/result/collections");
            using (var dt = DataHelper.ConvertToDataTable(nList))
            {
                r.TableWriter.WriteTable(dt);
            }
        }

        /// <summary>
        /// Looks up related groups for one text, by external id when one is given and by text_id
        /// otherwise. Reply JSON is cached under a hash of the exact command, so identical
        /// parameters reuse it, and only error-free replies are stored. Error code 1204 writes an
        /// empty table; any other API error is rethrown.
        /// </summary>
        private void saplo_text_relatedGroups(string access_token, string text_id, string ext_text_id, string collection_id, IProgress progress, eEnvironment environment, NameValueCollection queryParams, RequestPackage r)
        {
            string command = "";
            if (!string.IsNullOrEmpty(ext_text_id))
            {
                command = @"{""method"":""text.relatedGroups"",""params"":{""collection_id"":" + collection_id + @",""ext_text_id"":""" + DataHelper.EncodeJsString(ext_text_id) + @""", wait:60},""id"":0}";
            }
            else
            {
                command = @"{""method"":""text.relatedGroups"",""params"":{""collection_id"":" + collection_id + @",""text_id"":""" + DataHelper.EncodeJsString(text_id) + @""", wait: 60},""id"":0}";
            }

            // The cache key is Sha1HashNotSecure of the whole command, so any change in ids or in
            // wait gives a different key.
            string key = "Saplo_TextRelatedGroups_" + Util.Sha1HashNotSecure(command);

            // A missing cache entry and an empty one are both treated as a miss.
            var json = Cache.GetFromCache(key);
            if (string.IsNullOrEmpty(json))
            {
                json = saplo_post(command, access_token, r);
                try
                {
                    saplo_checkForErrors(json, command);
                    Cache.SaveToCache(key, json);
                }
                catch (APIConnectorException ex)
                {
                    if (ex.APIErrorCode == "1204")
                    {
                        // The empty table written here uses the text columns, not related-group
                        // columns.
                        string[] cols = new[] { "status", "headline", "ext_text_id", "collection_id", "publish_date", "text_id", "url" };
                        using (var dt = DataHelper.CreateEmptyDataTable(cols))
                        {
                            r.TableWriter.WriteTable(dt);
                        }

                        return;
                    }
                    throw;
                }
            }
            else
                saplo_checkForErrors(json, command);
            var doc = DataHelper.ConvertJsonToXml(json);
            var nList = doc.SelectNodes("DATA/result/related_groups");
            using (var dt = DataHelper.ConvertToDataTable(nList))
            {
                r.TableWriter.WriteTable(dt);
            }
        }


        /// <summary>
        /// Fetches one text by external id, or by text_id sent as a quoted string. It uses the same
        /// caching and 1204 handling as saplo_text_relatedGroups.
        /// </summary>
        private void saplo_text_get(string access_token, string text_id, string ext_text_id, string collection_id, IProgress progress, eEnvironment environment, NameValueCollection queryParams, RequestPackage r)
        {
            string command = "";
            if (!string.IsNullOrEmpty(ext_text_id))
            {
                command = @"{""method"":""text.get"",""params"":{""collection_id"":"+ collection_id + @",""ext_text_id"":""" + DataHelper.EncodeJsString(ext_text_id) + @"""},""id"":0}";
            }
            else
            {
                command = @"{""method"":""text.get"",""params"":{""collection_id"":" + collection_id + @",""text_id"":""" + DataHelper.EncodeJsString(text_id) + @"""},""id"":0}";
            }

            string key = "Saplo_TextGet_" + Util.Sha1HashNotSecure(command);

            var json = Cache.GetFromCache(key);
            if (string.IsNullOrEmpty(json)) 
            {
                json = saplo_post(command, access_token, r);
                try
                {
                    saplo_checkForErrors(json, command);
                    Cache.SaveToCache(key, json);
                }
                catch (APIConnectorException ex)
                {
                    if (ex.APIErrorCode == "1204")
                    {
                        string[] cols = new[] { "status", "headline", "ext_text_id", "collection_id", "publish_date", "text_id", "url" };
                        using (var dt = DataHelper.CreateEmptyDataTable(cols))
                        {
                            r.TableWriter.WriteTable(dt);
                        }

                        return;
                    }
                    throw;
                }
            }
            else
                saplo_checkForErrors(json, command);
            var doc = DataHelper.ConvertJsonToXml(json);
            var nList = doc.SelectNodes("DATA/result");
            using (var dt = DataHelper.ConvertToDataTable(nList))
            {
                // status OK is added only when the result converts to exactly one row. Tables with
                // any other row count are written without a status column.
                if (dt.Rows.Count == 1)
                {
                    dt.Columns.Add("status").SetOrdinal(0);
                    dt.Rows[0]["status"] = "OK";
                }
                r.TableWriter.WriteTable(dt);
            }
        }

        /// <summary>
        /// Pages through collection.relatedGroups 100 at a time, starting at min_text_id. Each next
        /// page starts one past the text_id of the last node in the page. The loop stops on cancel
        /// or on an empty page. min_text_id must parse as an int or int.Parse throws. An error
        /// reply is thrown by saplo_checkForErrors.
        /// </summary>
        private void saplo_collection_related_groups(string access_token, string min_text_id, string collection_id, IProgress progress, eEnvironment environment, NameValueCollection queryParams, RequestPackage r)
        {
            int totalResultsSoFar = 0;
            int min_text = int.Parse(min_text_id);
            while (true)
            {
                Logger.Trace(this, "About to run collection.relatedGroups from id = " + min_text);
                // Each page asks for up to 100 items and passes wait 60. collection_id is
                // concatenated unquoted, and min_text is the only part that changes between pages.
                string command = @"{""method"":""collection.relatedGroups"",""params"":{""limit"":" + 100 + @", ""collection_id"":" + collection_id + @",""min_text_id"":" + min_text + @", ""wait"":60},""id"":0}";
                var json = saplo_post(command, access_token, r);
                saplo_checkForErrors(json, command);
                // //related_groups matches nodes at any depth. The ../text_id step below relies on
                // each match's parent holding a text_id.
                var nList = DataHelper.ConvertJsonToXml(json).SelectNodes("//related_groups");
                Logger.Trace(this, nList.Count + " results returned from collection.relatedGroups");
                totalResultsSoFar += nList.Count;
                // Progress gets a running count with zero position and total, so only the message
                // changes. For example, pages of 100 and then 37 items show Extracted 100, then
                // Extracted 137.
                progress.Set(0, 0, "Extracted " + totalResultsSoFar);
                // Cancel is checked after a page is fetched but before it is written, so the page
                // fetched when cancel is seen is not written.
                if (progress.Cancelled || nList.Count == 0)
                    break;

                using(var dt = DataHelper.ConvertToDataTable(nList, SELS.COLLECTION_RELATEDGROUPS))
                    r.TableWriter.WriteTable(dt);
                // ../text_id reads the text_id beside the last related_groups node, e.g. text_id
                // 41 gives a next min_text_id of 42.
                min_text = int.Parse(nList[nList.Count - 1].SelectSingleNode("../text_id").InnerText) + 1;
            }
        }

        /// <summary>
        /// Pages through collection.predict 1000 at a time and tags every row with status OK. The
        /// loop ends on cancel or an empty page; an error reply is thrown by saplo_checkForErrors.
        /// The first page starts at min_text_id.
        /// </summary>
        private void saplo_collection_predict(string access_token, string min_text_id, string collection_id, string model_id, string target_word, IProgress progress, RequestPackage r)
        {
            // Each collection.predict page asks for up to 1000 predictions.
            int limit = 1000;
            int totalResultsSoFar = 0;
            int min_text = int.Parse(min_text_id);
            while (true)
            {
                Logger.Trace(this, "About to run collection.predict from id = " + min_text);
                // model_id and collection_id go in unquoted, and target_word is JSON-escaped and
                // quoted.
                string command = @"{""method"":""collection.predict"",""params"":{""limit"":" + limit + @", ""collection_id"":" + collection_id + @",""min_text_id"":" + min_text + @",""model_id"":" + model_id + @", ""target_word"":""" + DataHelper.EncodeJsString(target_word) + @""", ""wait"":60},""id"":0}";
                var json = saplo_post(command, access_token, r);
                saplo_checkForErrors(json, command);
                var nList = DataHelper.ConvertJsonToXml(json).SelectNodes("DATA/result/predictions");
                Logger.Trace(this, nList.Count + " results returned from collection.predict");
                totalResultsSoFar += nList.Count;
                progress.Set(0, 0, "Extracted " + totalResultsSoFar);
                if (progress.Cancelled || nList.Count == 0)
                    break;
                using (var dt = DataHelper.ConvertToDataTable(nList, SELS.PREDICT))
                {
                    dt.Columns.Add("status").SetOrdinal(0);
                    // Every row of the page gets status OK, because an error reply would already
                    // have thrown in saplo_checkForErrors.
                    DataHelper.SetAllRowValues(dt, "status", "OK");
                    r.TableWriter.WriteTable(dt);
                }
                // The next page starts one past the text_id of the last prediction in this page,
                // e.g. 17 gives 18.
                min_text = int.Parse(nList[nList.Count - 1]["text_id"].InnerText) + 1;
            }
        }

        /// <summary>
        /// Predicts for one text in one call, by external id when one is given and by text_id
        /// otherwise. The reply is cached like the other single-text lookups, but any API error,
        /// 1204 included, is thrown to the caller. Nodes under DATA/result/prediction are converted
        /// with SELS.PREDICT.
        /// </summary>
        private void saplo_predict(string access_token, string target_word, string text_id, string ext_text_id, string collection_id, string model_id, IProgress progress, eEnvironment environment, NameValueCollection queryParams, RequestPackage r)
        {
            string command = "";
            if (!string.IsNullOrEmpty(ext_text_id))
            {
                command = @"{""method"":""text.predict"",""params"":{""collection_id"":" + collection_id + @",""ext_text_id"":""" + DataHelper.EncodeJsString(ext_text_id) + @""",""model_id"":" + model_id + @",""target_word"":""" + DataHelper.EncodeJsString(target_word) + @""", ""wait"":60},""id"":0}";
            }
            else
            {
                command = @"{""method"":""text.predict"",""params"":{""collection_id"":" + collection_id + @",""text_id"":""" + DataHelper.EncodeJsString(text_id) + @""",""model_id"":" + model_id + @",""target_word"":""" + DataHelper.EncodeJsString(target_word) + @""", ""wait"":60},""id"":0}";
            }

            string key = "Saplo_Predict_" + Util.Sha1HashNotSecure(command);

            var json = Cache.GetFromCache(key);
            if (string.IsNullOrEmpty(json))
            {
                json = saplo_post(command, access_token, r);
                // The reply is checked before it is cached, so an error reply is never stored.
                saplo_checkForErrors(json, command);
                Cache.SaveToCache(key, json);
            }
            else
                saplo_checkForErrors(json, command);
            var doc = DataHelper.ConvertJsonToXml(json);
            var nList = doc.SelectNodes("DATA/result/prediction");
            using (var dt = DataHelper.ConvertToDataTable(nList, SELS.PREDICT))
            {
                r.TableWriter.WriteTable(dt);
            }
        }


        /// <summary>
        /// Reads the tags for one text. The text_id branch inserts text_id unquoted, unlike
        /// saplo_text_get and saplo_predict, so it must be numeric text for the command to be valid
        /// JSON. Error 1204 writes one row whose status is the error message and whose tag columns
        /// are empty; any other error is rethrown.
        /// </summary>
        private void saplo_getEntityTags(string access_token, string text_id, string ext_text_id, string collection_id, IProgress progress, eEnvironment environment, NameValueCollection queryParams, RequestPackage r)
        {
            string command = "";
            if (!string.IsNullOrEmpty(ext_text_id))
            {
                command = @"{""method"":""text.tags"",""params"":{""collection_id"":" + collection_id + @",""ext_text_id"":""" + DataHelper.EncodeJsString(ext_text_id) + @""",""wait"":60},""id"":0}";
            }
            else
            {
                command = @"{""method"":""text.tags"",""params"":{""collection_id"":" + collection_id + @",""text_id"":" + text_id + @",""wait"":60},""id"":0}";
            }

            string key = "Saplo_EntityTags_" + Util.Sha1HashNotSecure(command);

            var json = Cache.GetFromCache(key);
            if (string.IsNullOrEmpty(json))
            {
                try
                {
                    json = saplo_post(command, access_token, r);
                    saplo_checkForErrors(json, command);
                    Cache.SaveToCache(key, json);
                }
                catch (APIConnectorException ex)
                {
                    if (ex.APIErrorCode == "1204")
                    {
                        string[] cols = new[] { "status", "category", "tag", "relevance" };
                        using (var dt = DataHelper.CreateEmptyDataTable(cols))
                        {
                            dt.Rows.Add(ex.Message, "", "", "");
                            r.TableWriter.WriteTable(dt);
                        }
                        return;
                    }
                    throw;
                }
            }
            // A cached reply is used without a fresh saplo_checkForErrors call; only checked
            // replies are ever saved.
            var doc = DataHelper.ConvertJsonToXml(json);
            var nList = doc.SelectNodes("DATA/result/tags");
            using (var dt = DataHelper.ConvertToDataTable(nList))
            {
                // The status column is added, filled with OK on every row, and then moved to
                // position 0.
                dt.Columns.Add("status");
                DataHelper.SetAllRowValues(dt, "status", "OK");
                dt.Columns["status"].SetOrdinal(0);
                r.TableWriter.WriteTable(dt);
            }
        }

        /// <summary>
        /// Detects an error by the substring error": in the raw JSON and only then parses it. An
        /// APIConnectorException carrying the code, message, command and JSON is thrown only when
        /// both the DATA/error/code and DATA/error/msg nodes exist. Otherwise the method returns
        /// and the caller carries on with the reply.
        /// </summary>
        private void saplo_checkForErrors(string json, string command)
        {
            // The substring test skips XML conversion for ordinary replies. A reply that merely
            // contains the text error": elsewhere is parsed, but it throws only when both error
            // nodes are present.
            if (json.Contains(@"error"":"))
            {
                XmlDocument doc = DataHelper.ConvertJsonToXml(json);
                XmlNode code = doc.SelectSingleNode("DATA/error/code");
                XmlNode msg = doc.SelectSingleNode("DATA/error/msg");

                // session can have been closed down (595)
                // force the creation of another one by resetting the date time of the current one to null
                if (code != null && code.InnerText == "595")
                    _saplo_accessTokenLastAccessed = null;

                if (code != null && msg != null)
                {
                    string errmsg = "Error returned from Saplo API - " + code.InnerText + " : " + msg.InnerText;
                    var e = new APIConnectorException(errmsg, this, new AdditionalInfo() { { "CodeInnerText", code.InnerText}, { "MsgInnerText", msg.InnerText}, { "command", command }, { "json", json } });
                    // APIErrorCode is the value that callers compare with "1204" to choose their
                    // empty-table path.
                    e.APIErrorCode = code.InnerText;
                    Logger.Trace(this, "Error returned from Saplo " + code.InnerText);
                    throw (e);
                }
            }
        }

        /// <summary>
        /// Writes the account.get result from DATA/result through saplo_runCommand.
        /// </summary>
        private void saplo_account(string access_token, RequestPackage r)
        {
            string command = @"{""method"": ""account.get"", ""params"": {}, ""id"": 0}";
            saplo_runCommand(access_token, command, r);
        }

        private void saplo_listGroups(string access_token, string name, RequestPackage r)
        {
            // group.list is sent with empty params, and the groups are read from
            // DATA/result/groups.
            string command = @"{""method"": ""group.list"", ""params"": { }, ""id"": 0}";
            saplo_runCommand(access_token, command, r, "DATA/result/groups");
        }

        private void saplo_deleteGroup(string access_token, string id, eEnvironment environment, RequestPackage r)
        {
            var mode = r.Environment;
            // group_id is concatenated unquoted into the command.
            string command = @"{""method"": ""group.delete"", ""params"": { ""group_id"": " + id + @"}, ""id"": 0}";
            saplo_runCommand(access_token, command, r);
        }

        private void saplo_addTextToGroup(string access_token, string groupId, string collectionId, string textId, RequestPackage r)
        {
            // All three ids go in unquoted, and the text is identified by its internal text_id
            // only.
            string command = @"{""method"": ""group.addText"", ""params"": { ""group_id"": " + groupId + @", ""collection_id"": " + collectionId + @", ""text_id"": " + textId + @"}, ""id"": 0}";
            saplo_runCommand(access_token, command, r);
        }

        private void saplo_createGroup(string access_token, string name, eSaploLang lang, RequestPackage r)
        {
            // The name is JSON-escaped, and lang is written as "en" or "sv" through the enum
            // member's name.
            string command = @"{""method"": ""group.create"", ""params"": { ""name"": """ + DataHelper.EncodeJsString(name) + @""", ""language"": """ + lang + @"""}, ""id"": 0}";
            saplo_runCommand(access_token, command, r);
        }

        private void saplo_createCollection(string access_token, string name, eSaploLang lang, RequestPackage r)
        {
            string encodedName = DataHelper.EncodeJsString(name);
            // The escaped name is used twice, as the name and inside the description. For example,
            // the name Reviews gives the description "Collection for Reviews".
            string command = @"{""method"": ""collection.create"", ""params"": { ""name"": """ + encodedName + @""", ""description"": ""Collection for " + encodedName + @""", ""language"": """ + lang + @"""}, ""id"": 0}";
            saplo_runCommand(access_token, command, r);
        }

        private void saplo_emptyCollection(string access_token, string collectionId, eEnvironment environment, RequestPackage r)
        {
            var mode = r.Environment;
            // collection.reset is sent for the given collection id, and its result is written from
            // DATA/result.
            string command = @"{""method"":""collection.reset"", ""params"":{""collection_id"":" + collectionId + @"}, ""id"":0}";
            saplo_runCommand(access_token, command, r);
        }

        private void saplo_deleteCollection(string access_token, string collectionId, eEnvironment environment, RequestPackage r)
        {
            var mode = r.Environment;
            string command = @"{""method"":""collection.delete"", ""params"":{""collection_id"":" + collectionId + @"}, ""id"":0}";
            saplo_runCommand(access_token, command, r);
        }

        /// <summary>
        /// Overload that reads the result from DATA/result.
        /// </summary>
        private void saplo_runCommand(string access_token, string command, RequestPackage r)
        {
            saplo_runCommand(access_token, command, r, "DATA/result");
        }

        /// <summary>
        /// Shared path for single-call commands: post the command, throw on an API error, then
        /// convert the node set at xPath into one table and write it.
        /// </summary>
        private void saplo_runCommand(string access_token, string command, RequestPackage r, string xPath)
        {
            var json = saplo_post(command, access_token, r);
            saplo_checkForErrors(json, command);
            using (var dt = DataHelper.ConvertJsonToDataTable(json, xPath))
            {
                r.TableWriter.WriteTable(dt);
            }
        }

        /// <summary>
        /// One batched AddText row. rowKey ties the API reply back to its source row through the
        /// request id.
        /// </summary>
        struct SaploAddText
        {
            public string text;
            public string extTextId;
            public string rowKey;
            public string collectionId;
        }




        /// <summary>
        /// Declares the single RPC endpoint, the one that saplo_post and saplo_getAccessToken call,
        /// as the permission the connector needs.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            return new SimpleRequiredPermissionsList("https://api.saplo.com/rpc/json");
        }

        /// <summary>
        /// Adds no terms-of-use links of its own and returns whatever the base class provides.
        /// </summary>
        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return base.GetAPITermsOfUse();
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.Band5;
        }

        public override string LefAttributeName => "TEXTANALYSER";

        /// <summary>
        /// Puts Deprecated in the connector's tag list.
        /// </summary>
        public override IEnumerable<string> Tags => new[] { "Deprecated" };
    }
}
