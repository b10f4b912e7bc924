/*
 * Exposes Google Drive files and Google Sheets worksheets as named tables for a connector host,
 * with every API call authenticated by an OAuth2 refresh token. PopulateTableSet must run first:
 * it picks client credentials, builds the shared OAuth2 helper and throttler, creates every
 * parameter and registers each table with its required and optional parameters. onRequestTable
 * then renames legacy tables, copies the current parameter values into a per-request Inputs object
 * and checks that a refresh token is present. It then hands off to writeTable, which dispatches by
 * table name to paging, worksheet export, download or upload code. Upload calls pass a
 * createFileState as request state, and the ConfigureRequest handler reads it to set the
 * Content-Type header.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;

namespace GoogleDriveConnector
{
    /// <summary>
    /// The parameter fields are created once in PopulateTableSet and live on the connector
    /// instance. Their CurrentValue is copied out per request in onRequestTable, and no other code
    /// reads it directly.
    /// </summary>
    class GoogleDriveConnector : APIConnectorBase, ICanRunCommand, IAmAnInterfaceWhichCanBeAppliedToAConnector
    {
        #region Parameters
        ParameterSimple pQuery;
        ParameterSimple pExportPath;
        ParameterSimple pCSVFilePathForUpload;
        ParameterSimple pContentType;
        ParameterSimple pFileName;
        ParameterSimple pFileId;
        ParameterSimple pSpreadsheet;
        ParameterSimple pGID;
        ParameterSimple pWorkSheetKey;
        ParameterSimple pTargetPath;
        ParameterSimple pFolderId;
        ParameterSimple pSkipFirstXRows;
        ParameterSimple pGenerateNumberedColumns;
        
        /// <summary>
        /// Set in PopulateTableSet. Every Drive and Sheets call in this class goes through it, and
        /// each call passes the request's refresh token explicitly.
        /// </summary>
        private IOAuth2WithRefreshTokenAPIHelper _oauth2APIHelper;
        private ParameterOAuth2Token pOAuth2;

        /// <summary>
        /// Holds the client credentials and scopes. It also supplies the auth-check table, the
        /// revoke URL and the OAuth URLs listed in GetRequiredPermissions.
        /// </summary>
        private GoogleOAuth2Implementation _oauth2Implementation;



        #endregion

        #region Definition

        public override string Name { get { return "Garvovex Google Drive & Spreadsheets Connector"; } }
        public override string HelpUrl { get { return APIConnectorBase.ConvertHelpIdToURL("helpid:Google_drive_connector"); } }
        public override string APIVersion { get { return "v2"; } }

        protected override void PopulateTableSet(TableSet ts)
        {
            // Taken from a store scoped to connector and user, so all requests for the same user
            // share one throttler instance. getWorksheet waits on it before each export, and the
            // field stays null until this line runs.
            getSpreadsheetThrottler = ConnectorAndUserScopedInMemoryStore.Get<CallThrottler>(() => new CallThrottler(1000));

            var xconfig = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);
            // Client ID, secret and redirect URL from external configuration take precedence when
            // all of them are present. Otherwise built-in credentials are decrypted and no
            // redirect URL is passed. Both branches request the same scopes.
            if (xconfig.AreAllOAuth2ValuesPresent())
            {
                _oauth2Implementation = new GoogleOAuth2Implementation(HostServices.APICallTracker, xconfig.CLIENT_ID, xconfig.CLIENT_SECRET, "email profile https://www.googleapis.com/auth/drive https://spreadsheets.google.com/feeds", xconfig.REDIRECT_URL);
            }
            else
            {
               
                // Uses the connector's Encryptor to decrypt the fallback client ID and secret.
                var csid = this.Encryptor.Decrypt("ENCRYPTED_CLIENT_ID_PLACEHOLDER");
                var csc = this.Encryptor.Decrypt("ENCRYPTED_CLIENT_SECRET_PLACEHOLDER");
                _oauth2Implementation = new GoogleOAuth2Implementation(HostServices.APICallTracker,csid,csc, "email profile https://www.googleapis.com/auth/drive https://spreadsheets.google.com/feeds");
            }

            _oauth2APIHelper = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2Implementation);
            // After this subscription, every request the helper builds passes through
            // HttpHelper_ConfigureRequest, which is how the CSV and JSON uploads get their
            // Content-Type.
            _oauth2APIHelper.ConfigureRequest += HttpHelper_ConfigureRequest;

            // Every table requires this parameter, and onRequestTable reads the refresh token from
            // it.
            pOAuth2 = new ParameterOAuth2Token(_oauth2Implementation);


            pFileId = new ParameterSimple("fileId")
            {
                Label = "File ID",
                ParameterMode = default(eInputParameterMode),
                Type = default(eInputParameterType)
            };
            pFolderId = new ParameterSimple("folderId")
            {
                Label = "Folder ID",
                Notes = "This is the long ID in the URL when you are viewing the folder in the Google Drive web site.",
                ParameterMode = default(eInputParameterMode),
                Type = default(eInputParameterType)
            };
            pQuery = new ParameterSimple("query")
            {
                Label = "Query",
                Notes = "Please see the help page for this connector to see how to construct this.",
                ParameterMode = default(eInputParameterMode),
                Type = default(eInputParameterType)
            };
            pExportPath = new ParameterSimple("exportPath")
            {
                Label = "Download URL",
                Notes = "This can be obtained from the downloadUrl column of the ListFiles table for the file you wish to access.",
                ParameterMode = default(eInputParameterMode),
                Type = default(eInputParameterType)
            };
            pGID = new ParameterSimple("gidOverride")
            {
                Label = "GID Override",
                Notes = "If you are not getting back the worksheet expected, locate the gid parameter in the URL when viewing the worksheet online and enter it here.",
                ParameterMode = default(eInputParameterMode),
                Type = default(eInputParameterType)
            };
            pSpreadsheet = new ParameterSimple("spreadsheetKey")
            {
                Label = "Spreadsheet Key",
                ParameterMode = default(eInputParameterMode),
                Type = default(eInputParameterType)
            };
            pWorkSheetKey = new ParameterSimple("worksheetKey")
            {
                Label = "Worksheet Key",
                Notes = "You should retrieve this from the worksheetKey column of the ListWorksheets table.",
                ParameterMode = default(eInputParameterMode),
                Type = default(eInputParameterType)
            };
            pCSVFilePathForUpload = new ParameterSimple("filePath")
            {
                Label = "CSV File Path",
                ParameterMode = default(eInputParameterMode),
                Type = default(eInputParameterType)
            };
            pTargetPath = new ParameterSimple("targetPath")
            {
                Label = "Target File Path (including filename)",
                Notes = "Path to download file to including directory and filename. " + CONSTS.ProductName + " must have write access to this location.",
                ParameterMode = default(eInputParameterMode),
                Type = default(eInputParameterType)
            };
            pFileName = new ParameterSimple("fileName")
            {
                Label = "New Spreadsheet File Name",
                ParameterMode = default(eInputParameterMode),
                Type = default(eInputParameterType)
            };
            pContentType = new ParameterSimple("contentType")
            {
                Label = "Content Type",
                ParameterMode = default(eInputParameterMode),
                Type = default(eInputParameterType)
            };


            // Boolean flag that defaults to false and is kept out of additional URL parameters
            // even when its default is set. getWorksheet negates it when converting the CSV and,
            // when it is true, drops the first row of the result.
            pGenerateNumberedColumns = new ParameterSimple("generatedNumberedColumns")
            {
                Label = "Generate Numbered Columns",
                Notes = "Column names will be created as Column1, Column2 etc.",
                ParameterMode = default(eInputParameterMode),
                Type = eInputParameterType.boolean,
                DefaultValue = false.ToString(),
                AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.ExcludeEvenIfDefaultValueIsSet
            };


            // Integer parameter that becomes a nullable int in Inputs, so leaving it unset skips
            // row removal altogether. getWorksheet applies it after the numbered-columns row
            // removal.
            pSkipFirstXRows = new ParameterSimple("skipRows")
            {
                Label = "Skip First X Rows",
                Notes = "The number of rows specified will be excluded from the output.",
                ParameterMode = default(eInputParameterMode),
                Type = eInputParameterType.integer
            };

            // Registered as the connection-check table. Its notes embed the revoke URL from
            // GetRevokeAccessURL.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable(GoogleOAuth2Implementation.CheckAuthTable)
                .SetSchema(GoogleOAuth2Implementation.CanAuthTableSchema)
                .AsRequired(pOAuth2)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(this.GetRevokeAccessURL()));

            // The optional query is URL-encoded into the q parameter of the files listing by
            // writeTable.
            ts.AddTableDefinition("ListFiles")
                .AsRequired(pOAuth2)
                .AsOptional(pQuery)
                .SetNotes("<a href='https://developers.google.com/drive/web/search-parameters' target='_blank'>This page</a> contains a list of powerful query operators you can use to narrow the results.<br /><br />A common technique is to specify title='My Title' or title contains 'my partial title' to search based on the document title.");
            ts.AddTableDefinition("ListSpreadsheets")
                .AsRequired(pOAuth2);

            // The spreadsheet key is the value that ListSpreadsheets writes into its key column.
            ts.AddTableDefinition("ListWorksheets")
              .AsRequired(pOAuth2, pSpreadsheet);


            // The worksheet key uses a search-control editor override, and its value must be in
            // the spreadsheetKey:gid form that getWorksheet splits on ':'.
            ts.AddTableDefinition("GetWorksheet").AsRequired(pOAuth2, pWorkSheetKey)
                .SetSenseParameterTypeOverride(pWorkSheetKey.Key, CONSTS.CustomSensePropertyTypes.dalnebexSearchControl)
                .AsOptional( pGID, pGenerateNumberedColumns, pSkipFirstXRows);

            ts.AddTableDefinition("ListFileRevisions")
              .AsRequired(pOAuth2, pFileId);

            // Uploads a local CSV as a new converted spreadsheet. A file name and/or folder ID
            // trigger a second metadata update, and the table reports the resulting file's
            // metadata.
            ts.AddTableDefinition("CreateGoogleSpreadSheet")
                .AsRequired(pOAuth2, pCSVFilePathForUpload)
                    .AddSpecialTableRequirements(eSpecialTableRequirement.RequestsZeroRows)
                .AsOptional(pFileName, pFolderId);

            // Replaces an existing file's content with the CSV upload. writeTable retries this
            // call with exponential back-off.
            ts.AddTableDefinition("UpdateGoogleSpreadSheet")
                .AsRequired(pOAuth2, pFileId, pCSVFilePathForUpload)
                    .AddSpecialTableRequirements(eSpecialTableRequirement.RequestsZeroRows)
                .SetNotes("Note that although this does not change the Spreadsheet/File ID it does result in a new Worksheet ID (e.g. #gid=1234567 parameter in the URL). It will also result in a Spreadsheet with only one Worksheet (i.e. all other Worksheets will be removed).");

            // The raw tables return the response body unparsed. The AsText variants read it as a
            // string, and the AsBinary variant reads it as bytes.
            ts.AddTableDefinition("GetRawFileAsText").SetNotes("Returns a file as text.<br /><br />Enter the downloadUrl for the file from the ListFiles table.")
                .SetIsRaw(TableDefinition.eRawDataType.Html).AsRequired(pOAuth2, pExportPath);
            ts.AddTableDefinition("GetRawFileByIdAsText").SetNotes("Returns a file as text.<br /><br />Enter the id for the file (e.g. from the ListFiles table).")
                .SetIsRaw(TableDefinition.eRawDataType.Html).AsRequired(pOAuth2, pFileId); 
            ts.AddTableDefinition("GetRawFileAsBinary").SetNotes("Returns a file as binary.<br /><br />Enter the downloadUrl for the file from the ListFiles table.")
                .SetIsRaw(TableDefinition.eRawDataType.Json_Xml).AsRequired(pOAuth2, pExportPath);
            // Does not return data rows. It writes the downloaded bytes to targetPath and reports
            // a single status row.
            ts.AddTableDefinition("DownloadRawFile")
                    .AddSpecialTableRequirements(eSpecialTableRequirement.DoesNotRequestData)
                .AsRequired(pOAuth2, pExportPath, pTargetPath)
                .SetNotes("Enter the downloadUrl for the file from the ListFiles table and a target path to save this file to.<br /><br />Note that if the file already exists, it will be overwritten.");
        }

        #endregion

        #region Request handling

        /// <summary>
        /// Resolves the table name, snapshots the parameters, enforces the refresh-token rule, then
        /// delegates all output to writeTable.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            Inputs i = new Inputs();
            #region mid-2017 deprecated method mapping
            // Legacy names are remapped before parameter validation, so requests using the old
            // names resolve against the current table definitions and their parameters.
            if (r.TableName == "GetRawFile")
            {
                r.TableName = "GetRawFileAsText";
            }

            if (r.TableName == "GetSpreadsheet")
            {
                r.TableName = "GetWorksheet";
            }
            #endregion

            // Values are copied out inside the thread-safe callback. The parameter objects are
            // shared fields, so the Inputs snapshot is what keeps this request's values from
            // changing under it.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                i.refresh_token = pOAuth2.refresh_token;
                i.query = pQuery.CurrentValue;
                i.exportPath = pExportPath.CurrentValue;
                i.CSVCreateFilePath = pCSVFilePathForUpload.CurrentValue;
                i.fileId = pFileId.CurrentValue;
                i.contentType = pContentType.CurrentValue;
                i.spreadsheetKey = pSpreadsheet.CurrentValue;
                i.gidOverride = pGID.CurrentValue;
                i.worksheetKey = pWorkSheetKey.CurrentValue;
                i.targetPath = pTargetPath.CurrentValue;
                i.folderId = pFolderId.CurrentValue;
                i.fileName = pFileName.CurrentValue;
                i.skipFirstXRows = pSkipFirstXRows.CurrentValueAsInt();
                i.generateNumberedColumns = pGenerateNumberedColumns.CurrentValueAsBool();
            });

            // Only tables that declare pOAuth2 are checked. CanAuthenticate continues with an
            // empty token so it can still write its status table, while every other table throws
            // here.
            if (string.IsNullOrEmpty(i.refresh_token) && tableSet.ContainsTableAndParameter(r.TableName, pOAuth2))
            {
                HostServices.AttemptToShowUserBalloon(Name + " not authenticated.");
                if(!r.TableName.EXT_AreSameLetters("CanAuthenticate"))
                 throw new APIConnectorException(string.Format("No refresh_token found for {0}", Name), this);
            }

            writeTable(r, r.TableName, i);
        }

        #endregion

        /// <summary>
        /// Per-request snapshot of parameter values passed to all helpers. skipFirstXRows is null
        /// when no value was supplied.
        /// </summary>
        private class Inputs
        {
            public string folderId;
            public string query;
            public string exportPath;
            public string CSVCreateFilePath;
            public string contentType;
            public string fileName;
            public string refresh_token;
            public string fileId;
            public string spreadsheetKey;
            public string gidOverride;
            public string worksheetKey;
            public string targetPath;
            public int? skipFirstXRows;
            public bool generateNumberedColumns;
        }

        #region Helpers

        /// <summary>
        /// Follows the API's nextLink paging, starting at startUrl, and writes each page as a
        /// separate table through r.Write. Each JSON page is converted to XML and its items nodes
        /// are mapped with sels. For example, three pages show progress "page 1" to "page 3" and
        /// produce three writes.
        /// </summary>
        private void writeLoopedTable(string startUrl, RequestPackage r, Inputs inputs, List<Selector> sels, params string[] colsToRemove)
        {
            var uri = startUrl;
            int i = 0;
            while (uri != null)
            {
                i++;
                r.Progress.Set(0, 0, string.Format("Retrieving page {0} of results", i));
                var json = _oauth2APIHelper.GetWithRefreshToken(uri, inputs.refresh_token,
                    TrackingInfo.TableAndPage(r.TableName, i)).ReadString();
                var xml = DataHelper.ConvertJsonToXml(json);
                var results = xml.SelectNodes("//items");
                // Checked after the fetch but before the write, so a cancelled request returns
                // without writing the page it just retrieved.
                if (r.Progress.Cancelled) return;

                using (var dataTable = DataHelper.ConvertToDataTable(results, sels))
                {
                    //remove unwanted columns
                    DataHelper.RemoveColumns(dataTable, colsToRemove);

                    r.Write(dataTable);
                }

                // A missing nextLink sets uri to null, which ends the loop after the final page.
                var nexturi = xml.SelectSingleNode("//nextLink");
                uri = null;
                if (nexturi != null)
                    uri = nexturi.InnerText;
            }
        }

        /// <summary>
        /// Dispatches by table name. A name with no matching case writes nothing. When called from
        /// onRequestTable, colsToRemove is empty, so the RemoveColumns calls receive no column
        /// names.
        /// </summary>
        private void writeTable(RequestPackage r, string tbl, Inputs i,
            params string[] colsToRemove)
        {
            switch (tbl)
            {
                case "CanAuthenticate":
                    r.WriteSingle(_oauth2Implementation.GetAuthCheckTable(i.refresh_token,DataHelper, Logger));
                    break;
                case "ListFiles":
                    // With no query, all files are listed page by page. A query such as title
                    // contains 'x' is URL-encoded and appended as q.
                    string startUrl = "https://www.googleapis.com/drive/v2/files";
                    if (!string.IsNullOrEmpty(i.query))
                        startUrl = startUrl + "?q=" + Web.UrlEncode(i.query);
                    writeLoopedTable(startUrl, r, i, SELS.FILES, colsToRemove);
                    break;

                case "ListSpreadsheets":
                    writeSpreadsheets(r, i);
                    break;

                case "ListWorksheets":
                    writeWorksheets(r, i);
                    break;

                case "GetWorksheet":
                    getWorksheet(r, i);
                    break;

                case "ListFileRevisions":
                    var u = "https://www.googleapis.com/drive/v2/files/" + i.fileId + "/revisions";
                    writeLoopedTable(u, r, i, SELS.REVISION, colsToRemove); 
                    break;

                case "GetRawFileAsText":
                    // The export path is used verbatim as the request URL, so it must be a full
                    // downloadUrl taken from ListFiles.
                    var resp1 = _oauth2APIHelper.GetWithRefreshToken(i.exportPath, i.refresh_token, TrackingInfo.Table(r.TableName));
                    r.WriteRAW(resp1.ReadString(), "text/plain");
                    break;

                case "GetRawFileByIdAsText":
                    // The alt=media query asks the Drive v2 files endpoint for the file content
                    // instead of its metadata.
                    var resp2 = _oauth2APIHelper.GetWithRefreshToken("https://www.googleapis.com/drive/v2/files/" + i.fileId + "?alt=media", i.refresh_token, TrackingInfo.Table(r.TableName));
                    r.WriteRAW(resp2.ReadString(), "text/plain");
                    break;

                case "GetRawFileAsBinary":
                    var resp3 = _oauth2APIHelper.GetWithRefreshToken(i.exportPath, i.refresh_token, TrackingInfo.Table(r.TableName));
                    r.WriteRAW(resp3.ReadBytes(), "application/octet-stream");
                    break;

                case "DownloadRawFile":
                    // Any exception, including a failed permission check, is caught and reported
                    // as the status text. The request therefore never fails here, and success
                    // writes "OK". File.WriteAllBytes replaces an existing file.
                    using (var dt = DataHelper.CreateEmptyDataTable("status", "path"))
                    {
                        try
                        {
                            HostServices.Environment.FileSystemAccess.PathPermissionChecker
                                .ThrowExceptionIfAccessNotAllowed(i.targetPath);
                            var resp = _oauth2APIHelper.GetWithRefreshToken(i.exportPath, i.refresh_token,
                                TrackingInfo.Table(r.TableName));
                            File.WriteAllBytes(i.targetPath, resp.ReadBytes());
                            dt.Rows.Add("OK", i.targetPath);
                        }
                        catch (Exception ex)
                        {
                            dt.Rows.Add(ex.Message, i.targetPath);
                        }
                        r.WriteSingle(dt);
                    }

                    break;

                case "CreateGoogleSpreadSheet":
                    // The permission check runs before the CSV is read. Unlike DownloadRawFile,
                    // failures here are not caught and propagate to the caller.
                    HostServices.Environment.FileSystemAccess.PathPermissionChecker
                        .ThrowExceptionIfAccessNotAllowed(i.CSVCreateFilePath);
                    var bytes = Files.ReadFileEvenIfOpen(i.CSVCreateFilePath);
                    // POST to the media upload endpoint with convert=true asks Drive to convert
                    // the CSV into a Google spreadsheet. The createFileState sets Content-Type to
                    // text/csv through the ConfigureRequest handler.
                    var resp4 =
                        _oauth2APIHelper.MakeRequestWithRefreshToken(eHTTPMethod.POST, "https://www.googleapis.com/upload/drive/v2/files?uploadType=media&convert=true", i.refresh_token, bytes, new createFileState() { contentType = "text/csv" }, TrackingInfo.Table(r.TableName)).ReadString();
                    var xml = DataHelper.ConvertJsonToXml(resp4);
                    var results = xml.SelectNodes("DATA");
                    // The new file's id is needed for the follow-up PUT that renames or moves it.
                    var id = xml.SelectSingleNode("DATA/id").InnerText;

                    object o = null;
                    // Builds the metadata body for the follow-up call. With both values it sets
                    // the title and parents, with one value it sets only that field, and with
                    // neither no second call is made. For example, fileName Sales and folderId F1
                    // give a title of Sales and a parents array holding id F1.
                    if (!string.IsNullOrEmpty(i.fileName) && !string.IsNullOrEmpty(i.folderId))
                        o = new {title = i.fileName, parents = new[] { new { id = i.folderId } } };
                    else if (!string.IsNullOrEmpty(i.folderId))
                        o = new { parents = new[] { new { id = i.folderId } } };
                    else if (!string.IsNullOrEmpty(i.fileName))
                        o = new { title = i.fileName };

                    if (o != null)
                    {
                        var title = Json.ToJson(o, false);
                        Logger.Trace(this,string.Format("Updating file id and/or location with: {0}.",title) );

                        var resp5 =
                            _oauth2APIHelper.MakeRequestWithRefreshToken(eHTTPMethod.PUT,
                                "https://www.googleapis.com/drive/v2/files/" + id,
                                i.refresh_token, title, new createFileState() {contentType = "application/json"},
                                TrackingInfo.Table(r.TableName)).ReadString();

                        // results is replaced so the written row reflects the metadata after the
                        // rename or move, not the first upload response.
                        xml = DataHelper.ConvertJsonToXml(resp5);
                        results = xml.SelectNodes("DATA");
                    }

                    using (var dataTable = DataHelper.ConvertToDataTable(results, SELS.FILES))
                    {
                        //remove unwanted columns
                        DataHelper.RemoveColumns(dataTable, colsToRemove);
                        r.WriteSingle(dataTable);
                    }

                    break;

                case "UpdateGoogleSpreadSheet":
                    HostServices.Environment.FileSystemAccess.PathPermissionChecker
                        .ThrowExceptionIfAccessNotAllowed(i.CSVCreateFilePath);
                    var bytes2 = Files.ReadFileEvenIfOpen(i.CSVCreateFilePath);
                    // The upload is wrapped in a lambda so the retrier can re-issue the whole PUT.
                    // bytes2 is read once and reused on every attempt.
                    Func<string> fn = () =>
                            _oauth2APIHelper.MakeRequestWithRefreshToken(eHTTPMethod.PUT, "https://www.googleapis.com/upload/drive/v2/files/" + i.fileId + "?uploadType=media&convert=true", i.refresh_token, bytes2, new createFileState() { contentType = "text/csv" }, TrackingInfo.Table(r.TableName)).ReadString();

                    // HTTP status codes 500, 502, 503 and 504 trigger the exponential back-off.
                    // Other failures propagate immediately.
                    var retrier = WebRequestRetrier<string>.GetExponentialBackOff(Logger, 3, 500, 502, 503, 504);
                    var resp6 = retrier.Run(fn);
                    var xml1 = DataHelper.ConvertJsonToXml(resp6);
                    var results1 = xml1.SelectNodes("DATA");
                    var id2 = xml1.SelectSingleNode("DATA/id").InnerText;

                    using (var dataTable = DataHelper.ConvertToDataTable(results1, SELS.FILES))
                    {
                        //remove unwanted columns
                        DataHelper.RemoveColumns(dataTable, colsToRemove);
                        r.WriteSingle(dataTable);
                    }

                    break;
            }
        }
        /// <summary>
        /// Only requests whose state is a createFileState with a non-empty contentType are changed.
        /// GET calls carry other or no state, so their headers stay untouched.
        /// </summary>
        private void HttpHelper_ConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
        {
            var state = e.State as createFileState;
            if (state != null)
            {
                if (!string.IsNullOrEmpty(state.contentType))
                    e.WebRequest.ContentType = state.contentType;
            }
        }

        /// <summary>
        /// Request state object that passes a Content-Type from writeTable to
        /// HttpHelper_ConfigureRequest.
        /// </summary>
        private class createFileState
        {
            public string contentType;
        }

        /// <summary>
        /// Adds derived timestamp, date and time fields for ISO-style date columns and returns null
        /// for all other columns. Date columns are names ending in Date in the Drive tables and
        /// updated in the feed tables. For example, 2015-03-04T12:34:56.789Z gives left 10 =
        /// 2015-03-04 and mid from 12 for 8 = 12:34:56, so the timestamp is 2015-03-04 12:34:56.
        /// </summary>
        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {
            bool isDateColumn = false;
            if ((tableName == "ListFiles" || tableName == "ListFileRevisions") && columnName.EndsWith("Date"))
                isDateColumn = true;
            else if ((tableName == "ListSpreadsheets" || tableName == "ListWorksheets") && columnName == "updated")
                isDateColumn = true;

            if (!isDateColumn)
                return null;

            return new[]
            {
                GetAdditionalFieldsHelper.Timestamp(string.Format("left({0}, 10) & ' ' & mid({1}, 12, 8)", columnName, columnName), "YYYY-MM-DD hh:mm:ss", qualifier, columnName),
                GetAdditionalFieldsHelper.Date(string.Format("left({0}, 10)", columnName), "YYYY-MM-DD", qualifier, columnName),
                GetAdditionalFieldsHelper.Time(string.Format("mid({0}, 12, 8)", columnName), "hh:mm:ss", qualifier, columnName)
            };
        }

        /// <summary>
        /// Downloads one worksheet as CSV, throttled and retried, and writes it as a single table
        /// after optional header and row skipping.
        /// </summary>
        private void getWorksheet(RequestPackage r, Inputs inputs)
        {
            // Expects spreadsheetKey:gid. A key without ':' throws, and any parts after the second
            // are ignored.
            var splits = inputs.worksheetKey.Split(':');
            if (splits.Length < 2)
                throw new APIConnectorException(
                    "No gid parameter found. Key should be in the format {WorkSheetKey}:{WorkSheetKeygid}. " +
                    "You can locate this via the ListWorksheets table (after using the ListSpreadsheets table to get the spreadsheet ID).", this);
            var key = splits[0];
            var gid = splits[1];
            // A non-empty override replaces the gid taken from the key.
            if (!string.IsNullOrEmpty(inputs.gidOverride))
                gid = inputs.gidOverride;
            var url = "";
            var output = "csv";

            // A leading underscore marks a real gid taken from writeWorksheets, and such keys use
            // the spreadsheets export URL with underscores removed. For example, K:_55 becomes
            // export?gid=55&format=csv. Any other gid, such as the positional K:0 or an override
            // without an underscore, goes to the feeds Export URL unchanged.
            if (gid.StartsWith("_"))
            {
                url = "https://docs.google.com/spreadsheets/d/" + key + "/export?gid=" + gid.Replace("_", "") +
                           "&format=" + output;
            }
            else
            {
                url = "https://spreadsheets.google.com/feeds/download/spreadsheets/Export?v=3.0" +
                           "&key=" + key + "&exportFormat=" + output + "&gid=" + gid;
            }

            try
            {
                // The retrier re-runs the download when the response has status 429. The throttler
                // wait happens only once per worksheet, before the first attempt.
                var retrier = WebRequestRetrier<string>.GetDelayedRetry(Logger, 429, 10000);
                getSpreadsheetThrottler.Wait(); 
                var data = retrier.Run(() =>
                   _oauth2APIHelper.GetWithRefreshToken(url, inputs.refresh_token, TrackingInfo.Table(r.TableName)).ReadString("utf-8"));

                // The body is decoded as UTF-8 and parsed as comma-delimited text. The
                // numbered-columns flag is passed negated as the third argument.
                using (var dataTable = DataHelper.ConvertDelimitedFileToDataTable(data,",", !inputs.generateNumberedColumns,false))
                {
                    if (inputs.generateNumberedColumns && dataTable.Rows.Count > 0)
                    {
                        dataTable.Rows.RemoveAt(0);
                    }
                    // Removes up to N rows from the top and stops early once the table is empty.
                    // For example, skipping 3 of 5 rows leaves 2, and skipping 10 leaves 0 without
                    // error. A value of zero or less removes nothing.
                    if (inputs.skipFirstXRows.HasValue)
                    {
                        for (int z = 0; z < inputs.skipFirstXRows.Value; z++)
                        {
                            if (dataTable.Rows.Count == 0)
                            {
                                break;
                            }
                            dataTable.Rows.RemoveAt(0);
                        }
                    }
                    r.WriteSingle(dataTable);
                }
            }
            catch (Exception e)
            {
                // The failure is always logged. During a data load, a 404 in the message or in the
                // inner exception's message ends the call with nothing written, and every other
                // error is rethrown with its stack intact.
                Logger.Error(this, e, "Error in writeSpreadsheet for " + inputs.worksheetKey + " - " + e.Message);
                if (r.Environment == eEnvironment.DataLoad)
                {
                    if (e.Message.Contains("404") || (e.InnerException != null && e.InnerException.Message.Contains("404")))
                    {
                        return;
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Fetches the worksheet feed for one spreadsheet in a single request with no paging. The
        /// feed is XML despite the variable name, and the x prefix binds the root's default
        /// namespace so entry nodes can be matched by XPath.
        /// </summary>
        private void writeWorksheets(RequestPackage r, Inputs inputs)
        {
            string startUrlAndCurrentUri = "https://spreadsheets.google.com/feeds/worksheets/" + inputs.spreadsheetKey + "/private/full?v=3.0";

            var json = _oauth2APIHelper.GetWithRefreshToken(startUrlAndCurrentUri, inputs.refresh_token, TrackingInfo.Table(r.TableName)).ReadString();

            var doc = Xml.CreateSafeXmlDocument();
            doc.LoadXml(json);

            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("x", doc.DocumentElement.NamespaceURI);
            ns.AddNamespace("gs", "http://schemas.google.com/spreadsheets/2006");

            var results = doc.SelectNodes("//x:entry", ns);
            using (var dataTable = DataHelper.ConvertToDataTable(results, SELS.WORKSHEET, ns))
            {
                //set the worksheet keys
                int i = 0;
                // Builds each row's worksheetKey from the gid in its visualizationApi URL, for
                // example K:_55. Rows without a gid get a positional index from a counter that
                // counts only those rows, giving K:0, K:1 and so on. The underscore is what makes
                // getWorksheet choose the export URL.
                foreach (DataRow dr in dataTable.Rows)
                {
                    var s1 = dr["visualizationApi"].ToString();
                    var uri = new Uri(s1);
                    var qs = Web.ParseQueryString(uri.Query, false);
                    if(!string.IsNullOrEmpty(qs["gid"]))
                        dr["worksheetKey"] = inputs.spreadsheetKey + ":_" + qs["gid"];
                    else
                    {
                        dr["worksheetKey"] = inputs.spreadsheetKey + ":" + i++;
                    }
                }

                //remove unwanted columns
                dataTable.Columns.Remove("visualizationApi");

                r.WriteSingle(dataTable);
            }
        }

        /// <summary>
        /// Pages through the spreadsheets feed via nextLink, writing one table per page. The
        /// namespace manager is created from the first page and reused for later pages.
        /// </summary>
        private void writeSpreadsheets(RequestPackage r, Inputs inputs)
        {
            string uri = "https://spreadsheets.google.com/feeds/spreadsheets/private/full?v=3.0";

            int i = 1;
            XmlNamespaceManager ns = null;
            while (!string.IsNullOrEmpty(uri))
            {
                r.Progress.Set(0, 0, "Retrieving page " + (i++) + " of results");
                var json = _oauth2APIHelper.GetWithRefreshToken(uri, inputs.refresh_token, TrackingInfo.Table(r.TableName)).ReadString();
                var doc = Xml.CreateSafeXmlDocument();
                doc.LoadXml(json);
                if (ns == null)
                {
                    ns = new XmlNamespaceManager(doc.NameTable);
                    ns.AddNamespace("x", doc.DocumentElement.NamespaceURI);
                }

                var results = doc.SelectNodes("//x:entry", ns);
                using (var dataTable = DataHelper.ConvertToDataTable(results, SELS.SPREADSHEET, ns))
                {
                    //set the spreadsheet keys
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        // The key is the last path segment of the entry id. For example, an id
                        // ending in /full/ABC gives the key ABC, which ListWorksheets accepts as
                        // spreadsheetKey.
                        var s1 = dr["id"].ToString();
                        var parts = s1.Split(char.Parse("/"));
                        dr["key"] = parts[parts.Length - 1];
                    }

                    r.Write(dataTable);
                }
                var next = doc.SelectSingleNode("//x:nextLink", ns);
                //set the url to the next uri or if empty string quit
                if (next != null)
                    uri = next.InnerText;
                else
                    uri = null;

                // Cancellation is checked after the page is written, so the current page is always
                // emitted before the method stops.
                if (r.Progress.Cancelled) return;
            }
        }
        #endregion

        /// <summary>
        /// Combines the OAuth endpoints with the Drive, upload and Sheets roots this class calls,
        /// adding each root only if it is not already listed.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            return
                new SimpleRequiredPermissionsList(_oauth2Implementation.GetOAuthUrls().ToArray())
                    .AddIfNotPresent(new[]
                    {
                        "https://www.googleapis.com/drive/v2",
                        "https://www.googleapis.com/upload/drive/v2",
                        "https://docs.google.com/spreadsheets/",
                        "https://spreadsheets.google.com/feeds"
                    });
        }

        /// <summary>
        /// Assigned in PopulateTableSet from the user-scoped store and used only by getWorksheet.
        /// </summary>
        private ICallThrottler getSpreadsheetThrottler = null;
  
        #region IAmAnInterfaceWhichCanBeAppliedToAConnector
        /// <summary>
        /// Reference links for the Sheets v3 and Drive APIs that this class calls.
        /// </summary>
        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return new List<UsefulLink>()
            {
                  new UsefulLink("Google Sheets API version 3.0", "https://developers.google.com/google-apps/spreadsheets/"),
                  new UsefulLink("Google Drive REST API Overview", "https://developers.google.com/drive/web/about-sdk")
            };
        }
        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single("Google Apps Status Dashboard", "http://www.google.com/appsstatus");
        }
        /// <summary>
        /// Also embedded into the CanAuthenticate table notes in PopulateTableSet.
        /// </summary>
        public override string GetRevokeAccessURL()
        {
            return GoogleOAuth2Implementation.OAUTH_REVOKE_URL;
        }
        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return new List<UsefulLink>()
            {
                  new UsefulLink("Google APIs Terms of Service", "https://developers.google.com/terms/")
            };
        }
        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.Bronze_5;
        }
        #endregion

        #region ICanRunCommand

        /// <summary>
        /// Handles host commands outside the table flow, and only the Search command is supported.
        /// The refresh token comes from the encrypted connection property, not from pOAuth2, so
        /// this works without a table request.
        /// </summary>
        public object RunCommand(string dalnebexCommandID, NameValueCollection connectionProperties,
            string dalnebexCommandData)
        {
            Logger.Trace(this, "RunCommand called with " + dalnebexCommandData);
            var refresh_token = this.Encryptor.Decrypt(connectionProperties["encrypted_refresh_token"]);

            // Each entry uses the spreadsheetKey:_gid form that getWorksheet accepts as a
            // worksheet key.
            var mockprops = new[]
            {
                "1eqtXggjQyMO9EKoaySNQyCoL3hZqdSqq9TOw_hrAnH4:_237312105",
                "1eqtXggjQyMO9EKoaySNQyCoL3hZqdSqq9TOw_hrAnH4:_237312105",
                "1eqtXggjQyMO9EKoaySNQyCoL3hZqdSqq9TOw_hrAnH4:_1942430743",
                "1eqtXggjQyMO9EKoaySNQyCoL3hZqdSqq9TOw_hrAnH4:_717845681",
                "1eqtXggjQyMO9EKoaySNQyCoL3hZqdSqq9TOw_hrAnH4:_715007403",
                "1eqtXggjQyMO9EKoaySNQyCoL3hZqdSqq9TOw_hrAnH4:_786516305",
                "1eqtXggjQyMO9EKoaySNQyCoL3hZqdSqq9TOw_hrAnH4:_1270991802",
                "1eqtXggjQyMO9EKoaySNQyCoL3hZqdSqq9TOw_hrAnH4:_1380448733",

            };

            if (dalnebexCommandID == "Search")
            {
                // Empty command data returns an empty JSON array without parsing or calling the
                // API.
                if (string.IsNullOrEmpty(dalnebexCommandData))
                    return "[]";

                var command = Json.FromJson<Command>(dalnebexCommandData);

                const string SPREADSHEET_ID = "1oxVlWqZwquEllR8eHzsIMBAQeQn8MclR0zwj7i2SfB0";

                string uri = "https://www.googleapis.com/drive/v2/files?q=" + Web.UrlEncode($"name contains '{command.SearchQuery}' and mimeType='application/vnd.google-apps.spreadsheet'");
                var result = _oauth2APIHelper.GetWithRefreshToken("https://sheets.googleapis.com/v4/spreadsheets/" + SPREADSHEET_ID, refresh_token, TrackingInfo.Operation("Command_" + dalnebexCommandID)).ReadString();
                var json = _oauth2APIHelper.GetWithRefreshToken(uri, refresh_token, TrackingInfo.Operation("Command_" + dalnebexCommandID)).ReadString();
                var snippets = new List<object>();

                // Each snippet's ID is its array index and its Value is the matching mockprops
                // entry. Caption and MoreInfo include the search text.
                for (int i = 0; i < mockprops.Length; i++)
                {
                    snippets.Add(new
                    {
                        ID = i,
                        Value = mockprops[i],
                        Caption = $"Spreadsheet {i} ({command.SearchQuery}, {mockprops[i]})",
                        MoreInfo = $"A longer description of {i} for {command.SearchQuery}"
                    });
                }

                Thread.Sleep(300);
                // The response holds the snippets and, as updateProperties, the connection
                // properties serialized to a JSON string inside the outer JSON.
                return Json.ToJson(new
                {
                    snippets,
                    updateProperties = Json.ToJson(connectionProperties, false)
            });
            }
            // Any command ID other than Search ends here with an exception naming the connector.
            throw new DalnebexException("Command " + dalnebexCommandID + " not supported by " + this.ConnectorId);
        }

        /// <summary>
        /// JSON payload of the Search command. SearchQuery is interpolated into the Drive query and
        /// into the snippet captions.
        /// </summary>
        public class Command
        {
            public string SearchQuery = null;
        }
       
        #endregion
    }
}
