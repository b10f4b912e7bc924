/*
 * Exposes the Google Prediction API (v1.6) as a set of named tables, each answered by one
 * OAuth2-signed HTTP call, or one call per CSV row for predictions. PopulateTableSet wires the
 * OAuth2 implementation, request helper, retry rule and parameters, and must run before
 * onRequestTable. onRequestTable copies parameter values into a local Inputs object, stores the
 * client ID and secret in settings, and then dispatches on the table name. The two prediction
 * tables fan the CSV rows out to parallel tasks that share a cache and a lock. JSON responses are
 * converted to XML and then to DataTables, using the selector lists in SELS for some tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using APIConnectorInterfaces.Helpers;

namespace GooglePredictionConnector
{
    /// <summary>
    /// Requires PopulateTableSet to have run first, because every request path uses the OAuth2
    /// helper, implementation and parameter fields it assigns.
    /// </summary>
    internal class GooglePredictionConnector: APIConnectorBase
    {
        #region Properties and Constructors

        #region Keystores

        /// <summary>
        /// Each of these strings is both a parameter name and the settings key under which the
        /// encrypted value is stored, so the two stay tied together.
        /// </summary>
        private const string KEY_clientID = "clientID";
        private const string KEY_clientSecret = "clientSecret";

        #endregion

        #region TableSet

        /// <summary>
        /// Assigned in PopulateTableSet; onRequestTable reads their CurrentValue only inside the
        /// validation callback.
        /// </summary>
        private ParameterSimple pClientID;
        private ParameterSimple pClientSecret;
        private ParameterSimple pProject;
        private ParameterSimple pModelId;
        private ParameterSimple pStorageDataLocation;
        private ParameterSimple pCSVFile;

        #endregion

        #region Internal

        /// <summary>
        /// Built from _oauth2Implementation, so it sends requests with whatever client ID and
        /// secret SetClientIdAndSecret last pushed into that implementation.
        /// </summary>
        private IOAuth2WithRefreshTokenAPIHelper _oauth2APIHelper;
        private ParameterOAuth2Token pOAuth2;
        private GoogleOAuth2Implementation _oauth2Implementation;
        #endregion

        #region Caching

        /// <summary>
        /// Part of every prediction cache key, so changing it makes all previously cached
        /// prediction responses unreachable.
        /// </summary>
        private const int CACHE_VERSION = 1;

        #endregion

        public override IEnumerable<string> Tags => new[] { "Deprecated" };

        /// <summary>
        /// Predictions read and write the connector Cache, keyed by model, project, CACHE_VERSION
        /// and a hash of the request body.
        /// </summary>
        public override bool NeedCache => true;

        #region Connector base overrides

        public override string Name => "Garvovex Google Prediction Connector";

        /// <summary>
        /// Kept in step with the v1.6 segment hard-coded into every request URL below.
        /// </summary>
        public override string APIVersion => "v1.6";

        public override string HelpUrl => "";

        #endregion


        #region OAuth2

        /// <summary>
        /// Reads the encrypted settings and decrypts each one only when it is non-empty. Before the
        /// user has run a table with credentials, both values go to the implementation as empty
        /// strings.
        /// </summary>
        private void SetClientIdAndSecret()
        {
            var cId = "";
            var cIdE = Settings.GetSetting(KEY_clientID, "").ToString();
            if (!string.IsNullOrEmpty(cIdE))
            {
                cId = Encryptor.Decrypt(cIdE);
            }

            var cSecret = "";
            var cSecretE = Settings.GetSetting(KEY_clientSecret, "").ToString();
            if (!string.IsNullOrEmpty(cSecretE))
            {
                cSecret = Encryptor.Decrypt(cSecretE);
            }

            // Called at setup, after each OAuth flow finishes, and after a request saves new
            // credentials, so the implementation always holds the latest stored pair.
            _oauth2Implementation.ResetClientIdAndSecret(cId, cSecret);
        }

        #endregion

        #endregion

        /// <summary>
        /// The order matters: the implementation must exist before SetClientIdAndSecret, the API
        /// helper and pOAuth2 use it. The parameters must exist before the table definitions
        /// reference them.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            // The scope list is joined with single spaces into one scope string; the first entry
            // already holds two scopes.
            _oauth2Implementation = new GoogleOAuth2Implementation(HostServices.APICallTracker, "", "", string.Join(" ", new[]{"email profile",  "https://www.googleapis.com/auth/prediction",  "https://www.googleapis.com/auth/devstorage.read_only"}));
            this.SetClientIdAndSecret();
            // After the user finishes signing in, the stored credentials are loaded again so the
            // implementation matches what was saved.
            _oauth2Implementation.SetOnOAuthFlowFinishedHandler(() =>
            {
                this.SetClientIdAndSecret();
            });  

            _oauth2APIHelper = this.HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2Implementation);

            // Every request goes out with a JSON content type, which matches the hand-built JSON
            // bodies below.
            _oauth2APIHelper.ConfigureRequest += HttpHelper_ConfigureRequest;

            // Each strategy the factory builds has its own attempt counter. Trace: first failure
            // sets attempt to 2, and if it was HTTP 500 the strategy sleeps 1 second and retries.
            // The second failure sets attempt to 3, so it stops. That gives at most one retry, and
            // only for status 500.
            _oauth2APIHelper.UnderlyingHttpHelper.SetRetryStrategy(() =>
            {
                var attempt = 1;
                return new SimpleRetryWebRequestStrategy(
                    (ex) =>
                    {
                        attempt++;
                        var wex = WebExceptionDetails.FindAndParseWebException(ex);
                        var shouldRetry = (wex?.StatusCode == 500);
                        if (shouldRetry && attempt <= 2)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(1));
                            return true;
                        }
                        return false;
                    }
                );
            });

            pOAuth2 = new ParameterOAuth2Token(_oauth2Implementation);

            pClientID = new ParameterSimple(KEY_clientID) { Label = "Client ID", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.Text, Encrypted = true, UiType = eParameterExUIType.TextboxWithEye, IsConnectionParam = true };
            pClientSecret = new ParameterSimple(KEY_clientSecret) { Label = "Client Secret", ParameterMode = eInputParameterMode.Required, Type = eInputParameterType.Text, Notes = "", Encrypted = true, UiType = eParameterExUIType.TextboxWithEye, IsConnectionParam = true };

            pProject = new ParameterSimple("projectNumber") { Label = "Project Number", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Text, Notes = "The Project Number associated with your project. You can find it in Google APIs Console listed in the Overview tab." };
            pStorageDataLocation = new ParameterSimple("storageDataLocation") { Label = "Storage Data Location", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Text, Notes = "Enter the Google Cloud Storage path to the training file you uploaded. For example: mybucket/language_id.txt." };
            pModelId = new ParameterSimple("modelId") { Label = "Model ID", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Text, Notes = "The ID must be from 1 to 255 characters long, any mix of lowercase letters (a-z), digits (0-9), and dashes and underscores (_-). For example: sentiment_engine_1." };
            pCSVFile = new ParameterSimple("csvFile") { Label = "Path To CSV File", ParameterMode = eInputParameterMode.Optional, Type = eInputParameterType.Text, Notes = @"This file should have the same structure as your training data set EXCLUDING the first (classification) column but with an additional first rowKey column." };

            // Declaring the client ID and secret as dependents of the token parameter ties
            // authentication to those two values.
            pOAuth2.DependentParameters.Add(this.pClientID);
            pOAuth2.DependentParameters.Add(this.pClientSecret);
            pCSVFile.Notes += "You can create this in GarvovexView / Garvovex Sense using the store ... (txt) command.";

            ts.AddTableDefinition("CanAuthenticate").SetIsConnectionCheckTable(GoogleOAuth2Implementation.CheckAuthTable).SetSchema(GoogleOAuth2Implementation.CanAuthTableSchema).AsRequired(pClientID, pClientSecret, pOAuth2).SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(this.GetRevokeAccessURL()));

            ts.AddTableDefinition("CreateModel").AsRequired(pClientID, pClientSecret, pOAuth2, pProject, pStorageDataLocation, pModelId).SetNotes("Allows you to create a prediction model. Note you will first need to set up a number of components (e.g. a Google Predict API Application with billing and a training data set in Google Cloud Storage).<br /><br />Please see the docs for more info.");
            ts.AddTableDefinition("ListModels").AsRequired(pClientID, pClientSecret, pOAuth2, pProject).SetNotes("Allows you to list the models you have created.");
            ts.AddTableDefinition("CheckModelStatus").AsRequired(pClientID, pClientSecret, pOAuth2, pProject, pModelId).SetNotes("Allows you to check the status of a model created using CreateModel.<br /><br />Note that models can take a while to build (less than a few minutes up to a couple of hours).<br /><br />You should not use any of the tables below until this shows the model is ready.");
            ts.AddTableDefinition("AnalyseModel").AsRequired(pClientID, pClientSecret, pOAuth2, pProject, pModelId).SetIsRaw(TableDefinition.eRawDataType.XML).SetNotes("Allows you to check the technical details behind the model.<br /><br />Note that this is currently a 'raw table' which returns XML and is best viewed by copying the request URL into your browser address bar.");
            ts.AddTableDefinition("DeleteModel").AddParameterSets(ParameterSetCreator.Required(pClientID, pClientSecret, pOAuth2, pProject, pModelId)).SetNotes("Allows you to delete a model you have created.");
            ts.AddTableDefinition("Predict").AsRequired(pClientID, pClientSecret, pOAuth2, pProject, pModelId, pCSVFile).SetNotes("Allows you to run a prediction against new data.<br /><br />You should specify the columns in the same order as your training data set (excluding the first column which is the classification you are trying to predict.<br /><br/>This table returns the most likely match and is the most performant prediction table. The score column shows the probability/confidence in the result. You can also use the PredictEx table to get a more detailed breakdown.");
            ts.AddTableDefinition("PredictEx").AsRequired(pClientID, pClientSecret, pOAuth2, pProject, pModelId, pCSVFile).SetNotes("Allows you to run a prediction against new data.<br /><br />You should specify the columns in the same order as your training data set (excluding the first column which is the classification you are trying to predict.<br /><br/>This table returns the probabilities of the data matching each of your classifications.");

            // Appends the same credential reminder to every table and linked table. Sign-in needs
            // the values that a first table run saves into settings.
            foreach (var x in ts.TablesAndLinkedTables)
            {
                x.SetNotes(x.Notes + "<br /><br /><strong>Please note</strong>, you will need to first enter your client ID and secret and try running the table once in order to store these settings before you can authenticate with the connector.");
            }
        }

        /// <summary>
        /// Dispatches on the exact table name; a name matching none of the cases writes nothing.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            Inputs i = new Inputs();
            // Values are copied into the local Inputs object inside the callback, so the code
            // after it works only from that copy.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                i.refresh_token = pOAuth2.refresh_token;
                i.projectNumber = pProject.CurrentValue;
                i.storageLocation = pStorageDataLocation.CurrentValue;
                i.modelId = pModelId.CurrentValue;
                i.csvfile = pCSVFile.CurrentValue;
                // The request's client ID and secret are stored, so that sign-in and later requests use them.
                if (!string.IsNullOrEmpty(pClientID.CurrentValue) && !string.IsNullOrEmpty(pClientSecret.CurrentValue))
                {
                    Settings.SaveSetting(KEY_clientID, Encryptor.Encrypt(pClientID.CurrentValue));
                    Settings.SaveSetting(KEY_clientSecret, Encryptor.Encrypt(pClientSecret.CurrentValue));
                    this.SetClientIdAndSecret();
                }
            });
            // Applies only to tables that take the token parameter. CanAuthenticate still runs
            // without a token so it can report the unauthenticated state; every other such table
            // throws.
            if (string.IsNullOrEmpty(i.refresh_token) && tableSet.ContainsTableAndParameter(r.TableName, pOAuth2))
            {
                this.HostServices.AttemptToShowUserBalloon(Name + " not authenticated.");

                if (!r.TableName.EXT_AreSameLetters("CanAuthenticate"))
                {
                    throw new APIConnectorException($"No refresh_token found for {this.Name}");
                }
            }

            switch (r.TableName)
            {
                case "CanAuthenticate":
                    r.WriteSingle(this._oauth2Implementation.GetAuthCheckTable(i.refresh_token, DataHelper, Logger));
                    break;

                case "CreateModel":
                    {
                        // storageDataLocation and id go into the body as the training data path
                        // and the new model's name.
                        var body = "{\"storageDataLocation\": \"" + i.storageLocation + "\",\"id\": \"" + i.modelId +
                                   "\"}";

                        var url = "https://www.googleapis.com/prediction/v1.6/projects/" + i.projectNumber +
                                  "/trainedmodels";

                        var response = this._oauth2APIHelper.MakeRequestWithRefreshToken(eHTTPMethod.POST, url,
                            i.refresh_token, body, null, TrackingInfo.Table(r.TableName));
                        var resp = response.ReadString();
                        var doc = DataHelper.ConvertJsonToXml(resp);
                        // The CreateTrainingModel selectors reduce the response to id and
                        // storageDataLocation columns.
                        using (var dt = DataHelper.ConvertToDataTable(doc.ChildNodes, SELS.CreateTrainingModel))
                        {
                            r.WriteSingle(dt);
                        }
                    }
                    break;

                case "CheckModelStatus":
                    {
                        var url = "https://www.googleapis.com/prediction/v1.6/projects/" + i.projectNumber +
                                  "/trainedmodels/" + i.modelId;

                        var response = this._oauth2APIHelper.GetWithRefreshToken(url, i.refresh_token, TrackingInfo.Table(r.TableName));

                        var resp = response.ReadString();
                        var doc = DataHelper.ConvertJsonToXml(resp);
                        // The selectors flatten the nested modelInfo fields into columns prefixed
                        // with modelInfo_.
                        using (var dt = DataHelper.ConvertToDataTable(doc.ChildNodes, SELS.CheckTrainingModelStatus))
                        {
                            r.WriteSingle(dt);
                        }
                    }
                    break;

                case "AnalyseModel":
                    {
                        var url = "https://www.googleapis.com/prediction/v1.6/projects/" + i.projectNumber +
                                  "/trainedmodels/" + i.modelId + "/analyze";

                        var response = this._oauth2APIHelper.GetWithRefreshToken(url, i.refresh_token, TrackingInfo.Table(r.TableName));

                        var resp = response.ReadString();
                        var doc = DataHelper.ConvertJsonToXml(resp);
                        // Written as raw XML rather than a table, matching the table's
                        // SetIsRaw(XML) definition.
                        r.WriteRAW(doc.OuterXml);
                    }
                    break;

                case "ListModels":
                    {
                        var url = "https://www.googleapis.com/prediction/v1.6/projects/" + i.projectNumber +
                                  "/trainedmodels/list";

                        var response = this._oauth2APIHelper.GetWithRefreshToken(url, i.refresh_token, TrackingInfo.Table(r.TableName));

                        var resp = response.ReadString();
                        var doc = DataHelper.ConvertJsonToXml(resp);
                        // Every items node anywhere in the response becomes one row; the kind
                        // column is then dropped.
                        using (var dt = DataHelper.ConvertToDataTable(doc.SelectNodes("//items")))
                        {
                            DataHelper.RemoveColumns(dt, "kind");
                            r.WriteSingle(dt);
                        }
                    }
                    break;

                case "DeleteModel":
                    {
                        var url = "https://www.googleapis.com/prediction/v1.6/projects/" + i.projectNumber +
                                  "/trainedmodels/" + i.modelId;

                        var response = this._oauth2APIHelper.MakeRequestWithRefreshToken(eHTTPMethod.DELETE, url,
                            i.refresh_token, null, null, TrackingInfo.Table(r.TableName));
                        // Only HTTP 204 No Content counts as success; any other status that
                        // reaches this line is reported as Failed.
                        var success = ((HttpWebResponse)response.Response).StatusCode == HttpStatusCode.NoContent;
                        using (var dt = DataHelper.CreateEmptyDataTable("status"))
                        {
                            dt.Rows.Add(success ? "OK" : "Failed");
                            r.WriteSingle(dt);
                        }
                    }
                    break;

                case "PredictEx":
                    predict(i, r, true);
                    break;

                case "Predict":
                    predict(i, r, false);
                    break;
            }
        }

        /// <summary>
        /// Loads the whole CSV up front, then starts one task per row and blocks until all of them
        /// finish. Each row yields one or more output rows, written under a shared lock.
        /// </summary>
        private void predict(Inputs i, RequestPackage r, bool isEx)
        {
            var data = DelimitedFileHelpers.ConvertCSVLocalOrWebFileToEnumerableNVCs(i.csvfile, ",").ToList();

            var tasks = new List<Task>();
            // count is completed rows and total is started tasks; both are only read or changed
            // under lockObject or on this thread.
            var count = 0;
            var total = 0;
            var lockObject = new object();
            foreach (var nvc in data)
            {
                string rowKey = null;
                try
                {
                    // The rowKey column is taken out before serialising, so only the model's input
                    // columns are sent. Example: headers rowKey,a,b with row 7,x,y give rowKey 7
                    // and a csvInstance array built from x and y in key order.
                    rowKey = nvc["rowKey"];
                    nvc.Remove("rowKey");
                    var a = new List<string>();
                    foreach (string key in nvc.Keys)
                    {
                        a.Add(nvc[key]);
                    }
                    var vals = Json.ToJson(a.ToArray(), false);

                    var body = "{\"input\": {\"csvInstance\": " + vals + "}}";
                    // The body and row key are passed as the task's state array, body first, so
                    // each task works on its own row's values.
                    var t = new Task(threadStartInfo =>
                    {
                        // A task that starts after cancellation writes nothing for its row.
                        if (r.Progress.Cancelled)
                        {
                            return;
                        }

                        var ss = (string[])threadStartInfo;
                        var file = ss[0];
                        var rk = ss[1];
                        try
                        {
                            // Identical inputs for the same model and project reuse a cached
                            // response. Example: model m1, project 123 and version 1 give
                            // m1_123_1_ followed by the SHA-1 of the body.
                            var id = i.modelId + "_" + i.projectNumber + "_" + CACHE_VERSION + "_" + file.Sha1HashNotSecure();
                            var resp = Cache.GetFromCache(id);
                            // An empty cached value is treated as a miss, so the API is called and
                            // the cache entry is overwritten.
                            if (string.IsNullOrEmpty(resp))
                            {
                                var url = "https://www.googleapis.com/prediction/v1.6/projects/" + i.projectNumber + "/trainedmodels/" + i.modelId + "/predict";

                                var response = _oauth2APIHelper.MakeRequestWithRefreshToken(eHTTPMethod.POST, url, i.refresh_token, file, null, TrackingInfo.Table(r.TableName));
                                resp = response.ReadString();
                                Cache.SaveToCache(id, resp);
                            }
                            var doc = DataHelper.ConvertJsonToXml(resp);
                            // Progress and writes to the request package are serialised, because
                            // several tasks can finish at once.
                            lock (lockObject)
                            {
                                count++;
                                r.Progress.Set(total, count, $"Predicted {count} or {total} items");
                                using (var dt = convertToTable(doc, rk, isEx))
                                {
                                    r.Write(dt);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            var wex = WebExceptionDetails.FindAndParseWebException(ex);
                            Logger.Error(this, ex, $"Error processing row. rk={rk}");
                            lock (lockObject)
                            {
                                // Failed rows keep the same four columns as Predict. The message
                                // goes in status, and label and score stay empty.
                                using (var dt = DataHelper.CreateEmptyDataTable("rowKey", "status", "label", "score"))
                                {
                                    if (wex != null)
                                    {
                                        dt.Rows.Add(rk, ex.Message + "(" + wex.GetAsSummaryString() + ")");
                                    }
                                    else
                                    {
                                        dt.Rows.Add(rk, ex.Message);
                                    }

                                    r.Write(dt);
                                }
                            }
                        }
                    }, new[] { body, rowKey});
                    tasks.Add(t);
                    t.Start();
                    total++;
                }
                catch (Exception ex)
                {
                    Logger.Error(this, ex, $"Error processing rowKey={rowKey}.");
                }
            }

            // Returns only after every started task has finished, so all rows are written before
            // onRequestTable returns.
            Task.WaitAll(tasks.ToArray());
        }

        /// <summary>
        /// PredictEx returns one row per outputMulti entry, all tagged with the same rowKey and OK.
        /// Predict returns a single row with the top label and its score.
        /// </summary>
        private DataTable convertToTable(XmlDocument doc, string rowKey, bool isEx)
        {
            DataTable dt;
            if (isEx) //PredictEx
            {
                dt = DataHelper.ConvertToDataTable(doc.SelectNodes("//outputMulti"));
                // SetOrdinal puts rowKey first and status second, ahead of the converted label and
                // score columns.
                dt.Columns.Add("rowKey").SetOrdinal(0);
                dt.Columns.Add("status").SetOrdinal(1);
                DataHelper.SetAllRowValues(dt, "rowKey", rowKey);
                DataHelper.SetAllRowValues(dt, "status", "OK");
            }
            else //Predict
            {
                dt = DataHelper.CreateEmptyDataTable("rowKey", "status", "label", "score");
                var label = doc.SelectSingleNode("//outputLabel").InnerText;
                // The score is found by matching the top label among the outputMulti entries under
                // the DATA root. For example, outputLabel positive selects the score of the entry
                // whose label is positive.
                var score = doc.SelectSingleNode("/DATA/outputMulti[label='" + label + "']/score").InnerText;
                dt.Rows.Add(rowKey, "OK", label, score);
            }
            return dt;
        }

        private void HttpHelper_ConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            e.WebRequest.ContentType = "application/json";
        }

        /// <summary>
        /// The OAuth endpoints plus the prediction API base; AddIfNotPresent keeps the base from
        /// appearing twice.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            return new SimpleRequiredPermissionsList(
                    _oauth2Implementation.GetOAuthUrls().ToArray()).AddIfNotPresent(
            "https://www.googleapis.com/prediction");
        }

        public override string GetRevokeAccessURL()
        {
            return GoogleOAuth2Implementation.OAUTH_REVOKE_URL;
        }

        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return new List<UsefulLink>()
            {
                new UsefulLink("Pricing and Terms of Service","https://cloud.google.com/prediction/pricing"),
                new UsefulLink("Google Cloud Platform Terms of Service","https://cloud.google.com/terms/"),
            };
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.ChargeToUse_Token_OneOff;
        }

        /// <summary>
        /// Per-request snapshot of parameter values, filled inside the validation callback and then
        /// passed to predict.
        /// </summary>
        private class Inputs
        {
            internal string projectNumber;
            internal string modelId;
            internal string storageLocation;
            internal string refresh_token;
            internal string csvfile;
        }
    }

    /// <summary>
    /// Selector lists used by CreateModel and CheckModelStatus. Single-argument entries name a
    /// field, and two-argument entries pair a column name with an explicit path under the DATA
    /// root.
    /// </summary>
    internal class SELS
    {
        internal static List<Selector> CreateTrainingModel = new List<Selector>
        {
            new SelectorXPath("id"),
            new SelectorXPath("storageDataLocation"),
        };

        internal static List<Selector> CheckTrainingModelStatus = new List<Selector>
        {
            new SelectorXPath("kind"),
            new SelectorXPath("id"),
            new SelectorXPath("created"),
            new SelectorXPath("trainingStatus"),
            new SelectorXPath("trainingComplete"),
            new SelectorXPath("modelInfo_numberInstances", "/DATA/modelInfo/numberInstances"),
            new SelectorXPath("modelInfo_modelType", "/DATA/modelInfo/modelType"),
            new SelectorXPath("modelInfo_numberLabels", "/DATA/modelInfo/numberLabels"),
            new SelectorXPath("modelInfo_classificationAccuracy", "/DATA/modelInfo/classificationAccuracy"),
        };
    }
}
