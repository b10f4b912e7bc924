/*
 * Exposes Dropbox's v2 HTTP API as a set of named tables. PopulateTableSet reads client
 * credentials, builds the OAuth2 helper, creates the shared parameter objects and registers each
 * table with its required parameters, optional parameters and columns. At request time
 * onRequestTable copies the current parameter values into an Inputs snapshot and checks for an
 * access token. It then switches on the table name to call one endpoint and write a DataTable, raw
 * XML, raw text or a deferred binary stream into the request package. A State object carries each
 * call's content type and extra header through the HTTP helper into OnConfigureRequest.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.IO;
using System.Linq;

namespace DropboxConnector
{
    /// <summary>
    /// Parameter definitions and the HTTP helper are instance fields that every request on this
    /// object reuses. Values for a single request live only in the local Inputs and State objects
    /// built inside onRequestTable.
    /// </summary>
    class DropboxConnector : APIConnectorBase
    {
        /// <summary>
        /// Per-call options that OnConfigureRequest reads back from the event's State. SendJson
        /// wins over SendOctetStream when both are set. Header must be one complete "Name: value"
        /// line, because it is added to the request as a single string.
        /// </summary>
        class State
        {
            public bool SendJson { get; set; }
            public bool SendOctetStream { get; set; }
            public string Header { get; set; }
        }

        /// <summary>
        /// Snapshot of one request's parameter values. It is filled inside the validation callback
        /// in onRequestTable, so the table branches read this copy and not the shared
        /// ParameterSimple objects, whose CurrentValue moves with each validated request.
        /// </summary>
        class Inputs
        {
            internal string access_token;
            internal string dropboxPath;
            internal string uploadPath;
            internal string dir;
            internal string localPath;
            internal string localDownloadPath;
            internal string mode;
            internal string filePath;
            internal string searchFolderPath;
            internal string searchQuery;
            internal string searchMode;
            internal bool recursive;
            internal bool includeMediaInfo;
            internal bool includeDeleted;
            internal bool autoRename;
            internal bool mute;
            internal int? limit;
        }

        /// <summary>
        /// Created once in PopulateTableSet and reused by several tables. pDropboxPath, for
        /// example, serves Metadata, both raw-file tables and DownloadFile, so changing its
        /// definition changes all of them.
        /// </summary>
        ParameterSimple pDropboxPath;
        ParameterSimple pUploadPath;
        ParameterSimple pDir;
        ParameterSimple pRecursive;
        ParameterSimple pIncludeMediaInfo;
        ParameterSimple pIncludeDeleted;
        ParameterSimple pLocalPath;
        ParameterSimple pLocalDownloadPath;
        ParameterSimple pMode;
        ParameterSimple pAutoRename;
        ParameterSimple pMute;
        ParameterSimple pFilePath;
        ParameterSimple pLimit;
        ParameterSimple pSearchFolderPath;
        ParameterSimple pSearchQuery;
        ParameterSimple pSearchMode;
        /// <summary>
        /// Supplies access_token for the Inputs snapshot. The same _oauth2Implementation also
        /// provides the OAuth URLs listed by GetRequiredPermissions.
        /// </summary>
        ParameterOAuth2Token pOAuth2;
        IOAuth2Implementation _oauth2Implementation;
        /// <summary>
        /// The single helper used for every HTTP call. Its ConfigureRequest event is wired to
        /// OnConfigureRequest in PopulateTableSet.
        /// </summary>
        IOAuth2APIHelper _httpAPI;

        /// <summary>
        /// Static initializers run in textual order, so this field must stay above
        /// _maxFileUploadSizeInBytes. If it moved below, the byte limit would be computed from 0.
        /// </summary>
        static readonly int _maxFileUploadSizeInMB = 150;
        /// <summary>
        /// 150 * 1024 * 1024 = 157,286,400 bytes. UploadFile compares the local file length against
        /// this before reading the file.
        /// </summary>
        static readonly int _maxFileUploadSizeInBytes = _maxFileUploadSizeInMB * 1024 * 1024;

        #region IAPIConnector Required Members
        public override string Name { get { return "Garvovex Dropbox Connector"; } }
        public override string HelpUrl { get { return ConvertHelpIdToURL("helpid:Dropbox_connector"); } }
        public override string APIVersion { get { return "v2"; } }

        protected override void PopulateTableSet(TableSet ts)
        {
            // These empty strings are always replaced by one of the two branches below.
            string decryptedClientSecret = "";
            string decryptedClientID = "";
            // External configuration, when present, takes precedence. A missing ClientID or
            // ClientSecret element yields null through the ?. operator instead of throwing.
            XmlElement ev = this.HostServices.Environment.ExternalConfig;
            if (ev != null) {
                decryptedClientID = ev["ClientID"]?.InnerText;
                decryptedClientSecret = ev["ClientSecret"]?.InnerText;
            } else {
                // Without external configuration, the credentials come from encrypted values that
                // the host encryptor decrypts.
                decryptedClientID = HostServices.Encryptor.Decrypt(@"toARf7jZf2QT8HI4hRJAyg==:L6wOM+3GJIoZ1aCnXJspZg==");
                decryptedClientSecret = HostServices.Encryptor.Decrypt(@"xtyeYDQqj0M/8T2xlDGFPw==:y39lgXMJ6eMXMfHxhCCK8A==");
            }
            // The OAuth2 implementation must exist before pOAuth2 is created, because the token
            // parameter is built from it.
            _oauth2Implementation = new DropboxOAuth2(HostServices.APICallTracker, decryptedClientID, decryptedClientSecret, CONSTS.GARVOVEX_REDIRECT_URL_v2);
            // The helper is obtained without refresh-token support. Subscribing here means every
            // request it sends passes through OnConfigureRequest before going out.
            _httpAPI = HostServices.GetOAuth2APIHelperNoRefreshToken();
            _httpAPI.ConfigureRequest += OnConfigureRequest;

            pOAuth2 = new ParameterOAuth2Token(_oauth2Implementation);

            // Used as the path in Metadata's JSON body and in the Dropbox-API-Arg header of
            // GetRawFileAsBinary, GetRawFileAsText and DownloadFile.
            pDropboxPath = new ParameterSimple("dropboxPath")
            {
                Label = "Dropbox path",
                Notes = "The relative path of the file in your Dropbox folder (including filename and extension)." + Environment.NewLine + Environment.NewLine + "You may use an id or revision for the Dropbox path parameter e.g. id:a4ayc_80_OEAAAAAAAAAYa OR rev:a1c10ce0dd78.", 
                ParameterMode = eInputParameterMode.Simple, 
                Type = eInputParameterType.Text
            };

            // Read only by UploadFile, where it becomes the escaped "path" value in the
            // Dropbox-API-Arg header.
            pUploadPath = new ParameterSimple("uploadPath")
            {
                Label = "Dropbox upload path",
                Notes = "The relative upload path of the file in your Dropbox folder (including filename and extension).",
                ParameterMode = eInputParameterMode.Simple,
                Type = eInputParameterType.Text
            };

            // An empty value means the root folder. onRequestTable rejects a non-empty value that
            // lacks a leading slash, so "Homework" fails and "/Homework" passes.
            pDir = new ParameterSimple("dir") { Label = "Directory", Notes = "The relative path of the directory in your Dropbox folder e.g. '/Homework/math'. Leave empty for root folder.", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Text };
            // The four Bool parameters below all default to "False". They reach the JSON bodies
            // through lower-cased ToString calls.
            pRecursive = new ParameterSimple("recursive") { Label = "Recursive", Notes = "If true, the operation will be applied recursively to all subfolders and the response will contain contents of all subfolders.", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Bool, DefaultValue = false.ToString() };
            pIncludeMediaInfo = new ParameterSimple("includeMediaInfo") { Label = "Include media info", Notes = " If true, the response will contain media info for photo and video.", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Bool, DefaultValue = false.ToString() };
            pIncludeDeleted = new ParameterSimple("includeDeleted") { Label = "Include deleted", Notes = "If true, the response will include entries for files and folders that used to exist but were deleted.", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Bool, DefaultValue = false.ToString() };
            pLocalPath = new ParameterSimple("localPath") { Label = "Local path", Notes = "The local path of the file you would like to upload to your Dropbox folder (including filename and extension).", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Text };
            pLocalDownloadPath = new ParameterSimple("localDownloadPath") { Label = "Local download path", Notes = "The local path to download to (including filename and extension).", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Text };
            // Defaults to overwrite. The chosen value goes escaped into the upload header's "mode"
            // field.
            pMode = new ParameterSimple("mode") { Label = "Mode", Notes = "Selects what to do if the file already exists. In the event of a conflict, using 'overwrite' will always overwrite the file. Using 'add' will either cause an error, or if you have set auto rename to true a number will be appended to the file name.", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Text, UiType = eParameterExUIType.drop_down, DefaultValue = "overwrite" };
            pMode.SetPossibleValues("add", "overwrite");
            pAutoRename = new ParameterSimple("autoRename") { Label = "Auto rename", Notes = "In the event of a conflict, try to autorename the file. The default is false.", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Bool, DefaultValue = false.ToString() };
            pMute = new ParameterSimple("mute") { Label = "Mute", Notes = "Normally, users are made aware of any file modifications in their Dropbox account via notifications in the client software. If true, this tells the clients that this modification shouldn't result in a user notification. The default is false.", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Bool, DefaultValue = false.ToString() };
            pFilePath = new ParameterSimple("filePath") { Label = "File path", Notes = "The path to the file you want to see the revisions of.", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Text };
            // Used only by Revisions. It defaults to 10, and the Minimum and Maximum here bound it
            // to the range 1 to 100.
            pLimit = new ParameterSimple("limit") { Label = "Limit", Notes = string.Format("The maximum number of revision entries returned. The default is {0}, max is {1}.", 10, 100), ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Integer, DefaultValue = 10.ToString(), Minimum = 1, Maximum = 100 };
            pSearchFolderPath = new ParameterSimple("searchFolderPath") { Label = "Search folder path", Notes = "The path in Dropbox to search.", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Text };
            pSearchQuery = new ParameterSimple("searchQuery") { Label = "Search query", Notes = "The string to search for. The search string is split on spaces into multiple tokens. For file name searching, the last token is used for prefix matching (i.e. \"bat c\" matches \"bat cave\" but not \"batman car\").", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Text };
            // The drop-down values below are passed unchanged as the "mode" field of the search
            // body.
            pSearchMode = new ParameterSimple("searchMode") { Label = "Search mode", Notes = "The search mode (filename, filename_and_content, or deleted_filename). Note that searching file content is only available for Dropbox Business accounts. The default is filename.", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Text, UiType = eParameterExUIType.drop_down, DefaultValue = "filename" };
            pSearchMode.SetPossibleValues("filename", "filename_and_content", "deleted_filename");

            // A row with "true" in the authenticated column marks a good connection, and
            // error_message carries the reason otherwise. The columns must match exactly and in
            // order, which WriteAuthCheckTable produces.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .AsRequired(pOAuth2)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()))
                .SetColumns(new List<string> {
                    "authenticated", "error_message"
                }, eSchemaErrorMode.ThrowExceptions, eSchemaColumnMode.SubsetExactOrder);

            // AllowMissingSelectedColumns lets this table, like the other column-defined tables
            // below, accept responses that lack some of its SELS columns.
            tableSet.AddTableDefinition("AccountInfo")
                .AsRequired(pOAuth2)
                .SetNotes("Returns the currently authenticated user's information.")
                .SetColumns(SELS.AccountInfo, eSchemaErrorMode.AllowMissingSelectedColumns);

            // A raw table with no column set. It returns the converted XML document whole.
            tableSet.AddTableDefinition("AccountInfoRawXML")
                .SetIsRaw()
                .AsRequired(pOAuth2)
                .SetNotes("Returns the currently authenticated user's information as XML.");

            tableSet.AddTableDefinition("Usage")
                .AsRequired(pOAuth2)
                .SetNotes("Returns the usage information for the currently authenticated user.")
                .SetColumns(SELS.Usage, eSchemaErrorMode.AllowMissingSelectedColumns);

            // The path is optional here, yet onRequestTable throws when it is empty, which matches
            // the root-folder note.
            tableSet.AddTableDefinition("Metadata")
                .AsRequired(pOAuth2)
                .AsOptional(pDropboxPath, pIncludeMediaInfo)
                .SetNotes("Returns the metadata for a file or folder.<br /><br /><strong>Note: Metadata for the root folder is unsupported.</strong>")
                .SetColumns(SELS.Metadata, eSchemaErrorMode.AllowMissingSelectedColumns);

            // Preview requests put a row limit into the first call and stop paging once that many
            // rows have been written.
            tableSet.AddTableDefinition("List")
                .AsRequired(pOAuth2)
                .AsOptional(pDir, pRecursive, pIncludeMediaInfo, pIncludeDeleted)
                .SetNotes("Lists the contents (files and subfolders) of a folder in your Dropbox account. Note this will bring back a maximum of 2000 rows.")
                .SetColumns(SELS.List, eSchemaErrorMode.AllowMissingSelectedColumns);

            // Both the token and filePath are required. limit is optional and falls back to its
            // default of 10.
            tableSet.AddTableDefinition("Revisions")
                .AsRequired(pOAuth2, pFilePath)
                .AsOptional(pLimit)
                .SetNotes("Return revisions of a file.")
                .SetColumns(SELS.Revisions, eSchemaErrorMode.AllowMissingSelectedColumns);

            // The result size comes from max_results in onRequestTable: 50 in preview mode and
            // 1000 otherwise.
            tableSet.AddTableDefinition("Search")
                .AsRequired(pOAuth2, pSearchQuery)
                .AsOptional(pSearchFolderPath, pSearchMode)
                .SetNotes("Searches for files and folders. Note this will bring back a maximum of 1000 rows.")
                .SetColumns(SELS.Search, eSchemaErrorMode.AllowMissingSelectedColumns);

            string RAW_FILE_CONTENTS_NOTES = @"Returns the raw contents of a file.<br /><br />Could be used, for example, to load a QVD file into GarvovexView or Garvovex Sense.";

            // CustomBinary tables are answered with a stream-writing callback instead of a string.
            tableSet.AddTableDefinition("GetRawFileAsBinary")
                .SetIsRaw(TableDefinition.eRawDataType.CustomBinary)
                .AsRequired(pOAuth2, pDropboxPath)
                .SetNotes(RAW_FILE_CONTENTS_NOTES);

            string RAW_FILE_CONTENTS_NOTES_AS_TEXT = @"Returns the raw contents of a file as text.<br /><br />Could be used, for example, to load CSV or XML file into GarvovexView or Garvovex Sense.";

            // PreLoad_and_LoadText tables receive the whole file content read into one string.
            tableSet.AddTableDefinition("GetRawFileAsText")
                .SetIsRaw(TableDefinition.eRawDataType.PreLoad_and_LoadText)
                .AsRequired(pOAuth2, pDropboxPath)
                .SetNotes(RAW_FILE_CONTENTS_NOTES_AS_TEXT);

            // These two tables read and write the local file system. They are defined only when
            // the host does not report running integrated.
            if (!HostServices.Environment.IsRunningIntegratedInSense)
            {
                // Both the local source path and the Dropbox target path are required. Mode, auto
                // rename and mute are optional.
                tableSet.AddTableDefinition("UploadFile")
                    .AsRequired(pOAuth2, pLocalPath, pUploadPath)
                    .AsOptional(pMode, pAutoRename, pMute)
                    .AddSpecialTableRequirements(eSpecialTableRequirement.NoInput)
                    .SetNotes("Uploads a file to your Dropbox account. Note - this may overwrite any file already in the same location, depending on the mode used.")
                    .SetColumns(SELS.Upload, eSchemaErrorMode.AllowMissingSelectedColumns);

                // Writing to the local path replaces any existing file there, because
                // File.WriteAllBytes is used.
                tableSet.AddTableDefinition("DownloadFile")
                    .AsRequired(pOAuth2, pLocalDownloadPath, pDropboxPath)
                    .AddSpecialTableRequirements(default(eSpecialTableRequirement))
                    .SetNotes("Download a file from Dropbox. Note this will overwrite any local file in the same location.")
                    .SetColumns(SELS.Download, eSchemaErrorMode.AllowMissingSelectedColumns);
            }
        }

        /// <summary>
        /// Runs for every request the helper sends. Calls made with a null state or a state of
        /// another type pass through without change.
        /// </summary>
        void OnConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            State state = e.State as State;
            if (state != null)
            {
                // JSON is checked first, so a State with both flags set still sends
                // application/json.
                if (state.SendJson)
                    e.WebRequest.ContentType = "application/json";
                else if (state.SendOctetStream)
                    e.WebRequest.ContentType = "application/octet-stream";

                // Headers.Add with a single string expects the "Name: value" form. That is the
                // form every Header built in onRequestTable takes.
                if (!string.IsNullOrEmpty(state.Header))
                    e.WebRequest.Headers.Add(state.Header);
            }
        }

        public override void onRequestTable(RequestPackage r)
        {
            // Starts empty. Nothing outside the callback below writes to it.
            Inputs inputs = new Inputs();
            // Values are copied inside this callback so that everything after it works only from
            // the local snapshot.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.access_token = pOAuth2.access_token;
                inputs.dropboxPath = pDropboxPath.CurrentValue;
                inputs.uploadPath = pUploadPath.CurrentValue;
                inputs.dir = pDir.CurrentValue;
                inputs.recursive = pRecursive.CurrentValueAsBool();
                inputs.includeMediaInfo = pIncludeMediaInfo.CurrentValueAsBool();
                inputs.includeDeleted = pIncludeDeleted.CurrentValueAsBool();
                inputs.localPath = pLocalPath.CurrentValue;
                inputs.localDownloadPath = pLocalDownloadPath.CurrentValue;
                inputs.mode = pMode.CurrentValue;
                inputs.autoRename = pAutoRename.CurrentValueAsBool();
                inputs.mute = pMute.CurrentValueAsBool();
                inputs.filePath = pFilePath.CurrentValue;
                inputs.limit = pLimit.CurrentValueAsInt();
                inputs.searchFolderPath = pSearchFolderPath.CurrentValue;
                inputs.searchQuery = pSearchQuery.CurrentValue;
                inputs.searchMode = pSearchMode.CurrentValue;
            });

            // Only tables that list pOAuth2 are checked. CanAuthenticate gets the balloon but no
            // exception, so it can still write a "false" row reporting the missing token.
            if (string.IsNullOrEmpty(inputs.access_token) && tableSet.ContainsTableAndParameter(r.TableName, pOAuth2))
            {
                HostServices.AttemptToShowUserBalloon(Name + " not authenticated.");
                if (!r.TableName.EXT_AreSameLetters("CanAuthenticate", true))
                    throw new APIConnectorException(string.Format("No access_token found for {0}", Name), this);
            }

            // Preview mode needs both a preview request and an integrated host. It shortens the
            // List and Search responses.
            bool previewMode = r.Environment == eEnvironment.Preview_if_POSSIBLE && HostServices.Environment.IsRunningIntegratedInSense;

            // An exact string match on the table name. Any name not listed here reaches the
            // default branch.
            switch (r.TableName)
            {
                case "CanAuthenticate":
                    WriteAuthCheckTable(r, inputs.access_token);
                    break;
                case "AccountInfo":
                    {
                        // This endpoint needs no body, so the entity and the state are both null
                        // and OnConfigureRequest leaves the request untouched.
                        string response = RequestJson("https://api.dropboxapi.com/2/users/get_current_account", inputs.access_token, null, null, r.TableName);
                        // "//DATA" selects the converted root object, giving a single row for
                        // WriteSingle.
                        XmlNodeList nodes = DataHelper.ConvertJsonToXml(response).SelectNodes("//DATA");
                        using (DataTable dt = DataHelper.ConvertToDataTable(nodes, SELS.AccountInfo))
                        {
                            r.WriteSingle(dt);
                        }
                        break;
                    }
                case "AccountInfoRawXML":
                    {
                        string response = RequestJson("https://api.dropboxapi.com/2/users/get_current_account", inputs.access_token, null, null, r.TableName);
                        XmlDocument data = DataHelper.ConvertJsonToXml(response);

                        // The whole converted document is written as XML, with the ".tag" keys
                        // already renamed by RequestJson.
                        r.WriteRAW(data.OuterXml, RequestPackage.eCommonRawForm.Xml, false);
                        break;
                    }
                case "Usage":
                    {
                        string response = RequestJson("https://api.dropboxapi.com/2/users/get_space_usage", inputs.access_token, null, null, r.TableName);
                        XmlNodeList data = DataHelper.ConvertJsonToXml(response).SelectNodes("//DATA");
                        using (DataTable dt = DataHelper.ConvertToDataTable(data, SELS.Usage))
                        {
                            r.WriteSingle(dt);
                        }
                        break;
                    }
                case "Metadata":
                    {
                        // Checked before any HTTP call, so an empty path never reaches the
                        // endpoint.
                        if (string.IsNullOrEmpty(inputs.dropboxPath))
                        {
                            throw new APIConnectorException("Metadata for the root folder is unsupported.", this);
                        }
                        // bool.ToString gives "True" or "False", which JSON does not accept as
                        // literals. Hence the ToLowerInvariant, here and in the other bodies.
                        var arg = @"{""path"": """ + inputs.dropboxPath + @""",""include_media_info"": " + inputs.includeMediaInfo.ToString().ToLowerInvariant() + ",\"include_has_explicit_shared_members\": true}";
                        string response = RequestJson("https://api.dropboxapi.com/2/files/get_metadata", inputs.access_token, arg, new State { SendJson = true }, r.TableName);
                        XmlNodeList nodes = DataHelper.ConvertJsonToXml(response).SelectNodes("//DATA");
                        using (DataTable dt = DataHelper.ConvertToDataTable(nodes, SELS.Metadata))
                        {
                            r.WriteSingle(dt);
                        }
                        break;
                    }
                case "List":
                    {
                        // Guards the same rule stated in the Directory notes before any request is
                        // made.
                        if (!String.IsNullOrEmpty(inputs.dir) && !inputs.dir.StartsWith("/"))
                        {
                            throw new APIConnectorException("The Directory must be empty or start with a '/'.", this);
                        }

                        // In preview mode this fragment sits between "recursive" and
                        // "include_media_info". Otherwise it is empty and the key is left out.
                        var limit = !previewMode ? "" : string.Format("\"limit\": {0}, ", CONSTS.SENSE_PREVIEW_ROW_LIMIT);

                        int rowCount = 0;
                        // Outside preview mode, int.MaxValue makes the row cap unreachable in
                        // practice, so paging runs until has_more is false or the user cancels.
                        int maxRows = previewMode ? CONSTS.SENSE_PREVIEW_ROW_LIMIT : int.MaxValue;

                        // The path goes in as typed. An empty dir gives "path": "", which the
                        // Directory notes describe as the root folder.
                        var arg = @"{""path"": """ + inputs.dir + @""",""recursive"": " + inputs.recursive.ToString().ToLowerInvariant() + "," + limit + @"""include_media_info"": " + inputs.includeMediaInfo.ToString().ToLowerInvariant() + @",""include_has_explicit_shared_members"": true,""include_deleted"": " + inputs.includeDeleted.ToString().ToLowerInvariant() + "}";

                        int pageNumber = 1;
                        r.Progress.Set(0, 0, $"Downloading page {pageNumber}");
                        string response = RequestJson("https://api.dropboxapi.com/2/files/list_folder", inputs.access_token, arg, new State { SendJson = true }, r.TableName);
                        XmlDocument doc = DataHelper.ConvertJsonToXml(response);
                        // "DATA/has_more" is read relative to the document. A missing node gives
                        // null, which compares unequal to "true" and ends paging.
                        var hasMore = doc.SelectSingleNode("DATA/has_more")?.InnerText?.ToLower() == "true";
                        XmlNodeList nodes = doc.SelectNodes("//entries");
                        using (DataTable dt = DataHelper.ConvertToDataTable(nodes, SELS.List))
                        {
                            if (hasMore)
                                // First write with continuation
                                r.Write(dt);
                            else
                                // If no more pages there's no need to use continuation
                                r.WriteSingle(dt);

                            // Counted after the first write so the loop below can compare it to
                            // maxRows. With a cap of 100 and a first page of 100 rows, no continue
                            // call is made.
                            rowCount += dt.Rows.Count;
                        }

                        // Check if we've exceeded the row count allowed
                        while (hasMore && !r.Progress.Cancelled && rowCount < maxRows)
                        {
                            pageNumber++;
                            r.Progress.Set(0, 0, $"Downloading page {pageNumber}");
                            // The cursor comes from the latest response, because doc is replaced
                            // on each pass. Each continue call therefore resumes where the
                            // previous page ended.
                            arg = Json.ToJson(new { cursor = doc.SelectSingleNode("//cursor")?.InnerText }, false);
                            response = RequestJson("https://api.dropboxapi.com/2/files/list_folder/continue", inputs.access_token, arg, new State { SendJson = true }, r.TableName);
                            doc = DataHelper.ConvertJsonToXml(response);

                            nodes = doc.SelectNodes("//entries");

                            using (DataTable dt = DataHelper.ConvertToDataTable(nodes, SELS.List))
                            {
                                // Later pages always use Write, since the first page already
                                // opened a continued write.
                                r.Write(dt);
                                rowCount += dt.Rows.Count;
                            }

                            // Re-read after each page. This, cancellation or reaching maxRows ends
                            // the loop.
                            hasMore = doc.SelectSingleNode("DATA/has_more")?.InnerText?.ToLower() == "true";
                        }

                        break;
                    }
                case "Revisions":
                    {
                        // inputs.limit is appended as a number without quotes, so a value of 10
                        // gives "limit": 10.
                        var arg = "{\"path\": \"" + inputs.filePath + "\",\"limit\": " + inputs.limit + "}";
                        string response = RequestJson("https://api.dropboxapi.com/2/files/list_revisions", inputs.access_token, arg, new State { SendJson = true }, r.TableName);
                        XmlNodeList nodes = DataHelper.ConvertJsonToXml(response).SelectNodes("//entries");
                        using (DataTable dt = DataHelper.ConvertToDataTable(nodes, SELS.Revisions))
                        {
                            r.WriteSingle(dt);
                        }
                        break;
                    }
                case "Search":
                    {
                        // "start" is fixed at 0, so only one page of up to 50 or 1000 matches is
                        // requested.
                        var arg = "{\"path\": \"" + inputs.searchFolderPath + "\",\"query\": \"" + inputs.searchQuery + "\",\"start\": " + 0 + ",\"max_results\": " + (previewMode ? 50 : 1000) + ",\"mode\": \"" + inputs.searchMode + "\"}";
                        string response = RequestJson("https://api.dropboxapi.com/2/files/search", inputs.access_token, arg, new State { SendJson = true }, r.TableName);
                        // Each "matches" element becomes a row.
                        XmlNodeList nodes = DataHelper.ConvertJsonToXml(response).SelectNodes("//matches");
                        using (DataTable dt = DataHelper.ConvertToDataTable(nodes, SELS.Search))
                        {
                            r.WriteSingle(dt);
                        }
                        break;
                    }
                case "GetRawFileAsBinary":
                    {
                        // Read the stream
                        var resp = _httpAPI.RequestWithAccessToken(eHTTPMethod.POST, "https://content.dropboxapi.com/2/files/download", inputs.access_token, state: new State { Header = @"Dropbox-API-Arg: {""path"": " + Json.EscapeJsonValue(inputs.dropboxPath) + "}" }, trackingInfo: TrackingInfo.Table(r.TableName));
                        // This check looks only at the request environment, unlike previewMode,
                        // which also requires an integrated host.
                        if (r.Environment == eEnvironment.Preview_if_POSSIBLE)
                        {
                            var strm = resp.Response.GetResponseStream();
                            // Stream has to be read according to the protocol but in the case of preview we don't want to carry
                            // on to the end, so we read the first few bytes to get us going.

                            for (int i = 0; i < 5; i++)
                                if (strm.ReadByte() < 0)
                                    break;

                            // In preview the response is released here, so nothing later can read
                            // from it.
                            resp.Dispose();
                            // The preview callback throws if the package ever invokes it. In
                            // preview only the MIME type and the raw flag are passed on.
                            r.WriteRAW((Stream str) => { throw new DalnebexException("Not expecting to write raw stream in preview"); }, "application/octet-stream", false);
                        }
                        else
                        {
                            // Pass a function to the package for a deferred write
                            r.WriteRAW((Stream str) =>
                            {
                                // The response stays open until the package runs this callback.
                                // The callback then copies the body and releases the response, so
                                // it owns the response's lifetime.
                                resp.Response.GetResponseStream().CopyTo(str);
                                resp.Dispose();
                            }, "application/octet-stream", false);
                        }
                        break;
                    }
                // Same download call as the binary table, but ReadString loads the whole body into
                // memory before it is written as text.
                case "GetRawFileAsText":
                    {
                        // Read the stream as a string
                        var sr = _httpAPI.RequestWithAccessToken(eHTTPMethod.POST, "https://content.dropboxapi.com/2/files/download", inputs.access_token, state: new State { Header = @"Dropbox-API-Arg: {""path"": " + Json.EscapeJsonValue(inputs.dropboxPath) + "}" }, trackingInfo: TrackingInfo.Table(r.TableName)).ReadString();

                        // Write it out raw as text
                        r.WriteRAW(sr, "text/plain", false);
                        break;
                    }
                case "UploadFile":
                    {
                        // Permission is checked before any file access, so a disallowed path fails
                        // before the existence and size checks.
                        HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(inputs.localPath);

                        if (!File.Exists(inputs.localPath))
                        {
                            throw new APIConnectorException(string.Format("File '{0}' does not exist - please check the Local Path parameter.", inputs.localPath), this);
                        }

                        FileInfo localFileInfo = new FileInfo(inputs.localPath);
                        // A file of exactly 157,286,400 bytes passes. Only larger files are
                        // rejected.
                        if (localFileInfo.Length > _maxFileUploadSizeInBytes)
                        {
                            throw new APIConnectorException(string.Format("File size is greater than {0} MB ({1} bytes). This is currently unsupported. Please contact us at http://www.garvovex.com/services/support if you would like us to add support for uploading large files.", _maxFileUploadSizeInMB, localFileInfo.Length), this);
                        }

                        // The whole file is held in memory and sent as a byte array body.
                        byte[] fileBody = File.ReadAllBytes(inputs.localPath);

                        // SendOctetStream sets the binary content type. The upload options travel
                        // in the Dropbox-API-Arg header rather than in the body, and
                        // Json.EscapeJsonValue is relied on to supply the quotes around path and
                        // mode.
                        string response = RequestJson("https://content.dropboxapi.com/2/files/upload", inputs.access_token, fileBody, new State { SendOctetStream = true, Header = "Dropbox-API-Arg: {\"path\": " + Json.EscapeJsonValue(inputs.uploadPath) + ",\"mode\": " + Json.EscapeJsonValue(inputs.mode) + ",\"autorename\": " + inputs.autoRename.ToString().ToLowerInvariant() + ",\"mute\": " + inputs.mute.ToString().ToLowerInvariant() + "}" }, r.TableName);
                        XmlNodeList data = DataHelper.ConvertJsonToXml(response).SelectNodes("//DATA");
                        using (DataTable dt = DataHelper.ConvertToDataTable(data, SELS.Upload))
                        {
                            r.WriteSingle(dt);
                        }
                        break;
                    }
                case "DownloadFile":
                    {
                        // The destination path is checked before the download starts.
                        HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(inputs.localDownloadPath);

                        var resp = _httpAPI.RequestWithAccessToken(eHTTPMethod.POST, "https://content.dropboxapi.com/2/files/download", inputs.access_token, state: new State { Header = @"Dropbox-API-Arg: {""path"": " + Json.EscapeJsonValue(inputs.dropboxPath) + "}" }, trackingInfo: TrackingInfo.Table(r.TableName));
                        // The full file is read into memory before anything is written locally.
                        byte[] file = resp.ReadBytes();

                        // The file is written before the metadata header is parsed, so a later
                        // parse failure still leaves the downloaded file on disk.
                        File.WriteAllBytes(inputs.localDownloadPath, file);

                        // File metadata arrives as JSON in this response header, because the body
                        // carries the file itself.
                        string metadata = resp.ResponseHeader("dropbox-api-result");

                        XmlNodeList data = DataHelper.ConvertJsonToXml(metadata).SelectNodes("//DATA");
                        using (DataTable dt = DataHelper.ConvertToDataTable(data, SELS.Download))
                        {
                            r.WriteSingle(dt);
                        }
                        break;
                    }
                default:
                    // Reached for any table name not handled above.
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }

        /// <summary>
        /// Always writes exactly one row with the two columns that the CanAuthenticate definition
        /// requires in order.
        /// </summary>
        void WriteAuthCheckTable(RequestPackage r, string access_token)
        {
            using (DataTable dt = new DataTable())
            {
                dt.Columns.Add("authenticated");
                dt.Columns.Add("error_message");

                if (string.IsNullOrEmpty(access_token))
                {
                    // No HTTP call is made when the token is empty.
                    dt.Rows.Add("false", "No access_token found.");
                }
                else
                {
                    try
                    {
                        // Any exception from the call is caught below and becomes a "false" row
                        // instead of failing the table.
                        string response = RequestJson("https://api.dropboxapi.com/2/users/get_current_account", access_token, null, null, r.TableName);
                        // Success needs a non-empty account_id anywhere in the converted response.
                        // A response without one counts as not authenticated.
                        if (Json.JsonToXml(response, "root").SelectSingleNode("//account_id") is XmlNode node && !string.IsNullOrEmpty(node.InnerText))
                        {
                            dt.Rows.Add("true", "NA");
                        }
                        else
                        {
                            dt.Rows.Add("false", "Can't retrieve account info");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any web error details found are appended, e.g. "message, status, body
                        // summary", to give the row more context than the exception text alone.
                        string message = ex.Message;
                        WebExceptionDetails webex = WebExceptionDetails.FindAndParseWebException(ex);
                        // The cast to object makes this a plain reference check, bypassing any ==
                        // operator the type may define.
                        if ((object)webex != null)
                            message += ", " + webex.GetAsSummaryString(", ", false);

                        dt.Rows.Add("false", message);
                    }
                }
                // Written once, after exactly one of the three row outcomes has been added.
                r.WriteSingle(dt);
            }
        }

        string RequestJson(string url, string access_token, object enclosedEntity, object state, string tableName)
        {
            // Always a POST. Every ".tag" in the text, in keys and values alike, becomes "tag"
            // before the caller converts the JSON to XML, since XML element names cannot begin
            // with a period.
            return _httpAPI.RequestWithAccessToken(eHTTPMethod.POST, url, access_token, enclosedEntity, state, TrackingInfo.Table(tableName)).ReadString().Replace(".tag", "tag"); // 200 or fails with exception
        }

		/// <summary>
		/// Combines the distinct OAuth URLs with the two API hosts this class calls.
		/// AddIfNotPresent avoids duplicates when the OAuth list already contains either host.
		/// </summary>
		public override IRequiredPermissions GetRequiredPermissions()
		{
			return new SimpleRequiredPermissionsList(_oauth2Implementation.GetOAuthUrls().Distinct().ToArray())
				.AddIfNotPresent("https://api.dropboxapi.com")
				.AddIfNotPresent("https://content.dropboxapi.com");
		}

		/// <summary>
		/// Also feeds the CanAuthenticate table notes through CONSTS.BUILD_CAN_AUTH_DESCRIPTION.
		/// </summary>
		public override string GetRevokeAccessURL() { return "https://www.dropbox.com/account#security"; }

		/// <summary>
		/// A new single-entry list is built on each call.
		/// </summary>
		public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return new List<UsefulLink> {
                new UsefulLink("Core API", "https://www.dropbox.com/developers/documentation/http/documentation", "")
            };
        }

        /// <summary>
        /// A new single-entry list is built on each call, like GetAPIDocs.
        /// </summary>
        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return new List<UsefulLink> {
                new UsefulLink("Dropbox Developer Terms and Conditions", "https://www.dropbox.com/developers/reference/tos", "")
            };
        }

        /// <summary>
        /// Uses UsefulLink.Single for one entry, with null as the third argument where the other
        /// link methods pass an empty string.
        /// </summary>
        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return UsefulLink.Single("Developer Blog", "https://blogs.dropbox.com/developers/", null);
        }

        /// <summary>
        /// A fixed feed address returned as a plain string.
        /// </summary>
        public override string GetRSSFeedForAPI()
        {
            return "https://blogs.dropbox.com/developers/feed/";
        }

        /// <summary>
        /// A fixed price band, independent of which tables are defined.
        /// </summary>
        public override ePriceBand GetPriceBand() => ePriceBand.Standard;
        #endregion    
    }
}
