/*
 * Exposes a user's OneDrive through Microsoft Graph as a set of named tables: drives, folder
 * items, search results, recent and shared files, raw file content, and a file download to local
 * disk. PopulateTableSet must run first: it builds the OAuth2 implementation, the HTTP helper and
 * the parameter objects, and registers each table with its parameters. onRequestTable copies the
 * validated parameter values into a per-request Inputs object, checks for a refresh token, and
 * routes by table name to a writer. The list tables convert JSON to XML and then to DataTables,
 * and the looped writer follows OData next links page by page. Throttled calls answered with
 * status 429 are retried after the server's Retry-After delay.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;

namespace OneDriveConnectorV2 {
    /// <summary>
    /// Connector that registers its tables in PopulateTableSet and answers requests in
    /// onRequestTable. The parameter fields and _httpApi are set in PopulateTableSet, so requests
    /// depend on that having run.
    /// </summary>
    public class OneDriveConnectorV2 : APIConnectorBase
    {
        #region Parameters

        /// <summary>
        /// Parameter objects shared by several table definitions; the same instance is attached to
        /// each table that accepts it, and its current value is read per request in onRequestTable.
        /// </summary>
        private ParameterSimple _pMaxResults;
        private ParameterSimple _pSearchItem;
        private ParameterSimple _pFileId;
        private ParameterSimple _pPath;
        private ParameterSimple _pFolderId;
        private ParameterSimple _pDriveId;

        private ParameterOAuth2Token _pOauthToken;

        #endregion

        /// <summary>
        /// Base for every request URL built in onRequestTable; route fragments that start with a
        /// slash are appended to it.
        /// </summary>
        static readonly string RootUrl = "https://graph.microsoft.com/v1.0";

        /// <summary>
        /// Column names whose values are ISO-style timestamp strings; GetAdditionalFields derives
        /// timestamp, date and time fields only for names in this list.
        /// </summary>
        static readonly IList<string> DateCols = new List<string> { 
            "createdDateTime",
            "lastModifiedDateTime",
            "fileSystemInfo_createdDateTime",
            "remoteItem_createdDateTime",
            "remoteItem_shared_sharedDateTime",
            "fileSystemInfo_createdDateTime",
            "fileSystemInfo_lastModifiedDateTime",
            "fileSystemInfo_lastAccessedDateTime",
            "remoteItem_fileSystemInfo_lastAccessedDateTime"
        };

        public override string APIVersion => "v1.0";


        public override bool NeedCache => false;

        public override string Name => "Garvovex OneDrive Connector (v2)";

        public override string HelpUrl => "";

        public override string Description => $"{base.Description} NOTE - This will replace the 'Garvovex OneDrive Connector' v1.";

        /// <summary>
        /// Holds the client id, secret, redirect URL and scopes; the token parameter and the HTTP
        /// helper are both built from this same instance.
        /// </summary>
        private IOAuth2ImplementationRefreshToken _oauth2;
        /// <summary>
        /// Makes the authenticated GET calls, exchanging the request's refresh token for an access
        /// token before each one.
        /// </summary>
        private IOAuth2WithRefreshTokenAPIHelper _httpApi;

        /// <summary>
        /// Builds the auth objects and parameters first, because the table definitions below attach
        /// those parameter instances by reference.
        /// </summary>
        protected override void PopulateTableSet( TableSet ts )
        {

            string oClientSecret = "";
            string oClientID = "";

           // External config, when present, supplies the client credentials as XML elements; a
           // missing element leaves the value null through the null-conditional access.
           var xmlExternalConfig = HostServices.Environment.ExternalConfig;
            if (xmlExternalConfig != null)
            {
                oClientID = xmlExternalConfig["ClientID"]?.InnerText;
                oClientSecret = xmlExternalConfig["ClientSecret"]?.InnerText;
            }
            else
            {
                // With no external config, the built-in encrypted credentials in OAuth are
                // decrypted by the host's encryptor.
                var oEncryptor = HostServices.Encryptor;
                oClientID = oEncryptor.Decrypt(OAuth.CLIENT_ID_ENCRYPTED);
                oClientSecret = oEncryptor.Decrypt(OAuth.CLIENT_SECRET_ENCRYPTED);
            }

            var oRedirectUrl = CONSTS.GARVOVEX_REDIRECT_URL_v2;
           
            // The scope string asks for offline access (needed to receive a refresh token), read
            // access to all files, and the user's profile.
            _oauth2 = new MSGraphOAuth2Implementation(Logger, HostServices.APICallTracker, oClientID, oClientSecret, oRedirectUrl, "offline_access Files.Read.All User.Read");

            _httpApi = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2);
            // The helper asks getOneDriveRetryStrategy for its strategy, so 429 responses are
            // retried by doRetryWebRequestUsing429ResponseCode.
            _httpApi.UnderlyingHttpHelper.SetRetryStrategy(getOneDriveRetryStrategy);

            // Oauth parameters
            _pOauthToken = new ParameterOAuth2Token(_oauth2);

            // Table Parameters
            _pMaxResults = new ParameterSimple("maxResults") {
                Label = "Max Results",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.INT,
                Minimum = 0 + 1,
                Notes = $"Value should be greater than {0 + 1}."
            };

            // Only the SearchFiles table requires this value; it is placed unescaped inside the
            // search(q='...') route.
            _pSearchItem = new ParameterSimple("searchItem") {
                Label = "Search Item",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.TEXT,
                Notes = "The query text used to search for items. Values may be matched across several fields including filename, metadata, and file content."
            };

            _pDriveId = new ParameterSimple("driveId") {
                Label = "Drive Id",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.TEXT
            };

            _pFileId = new ParameterSimple("fileId") {
                Label = "File Id",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.TEXT
            };

            _pFolderId = new ParameterSimple("folderId") {
                Label = "Folder Id",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Notes = "The folder ID. Default value is root folder."
            };

            _pPath = new ParameterSimple("localPath") {
                Label = "Path",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.TEXT,
                Notes = "The local path to download to (including filename and extension)."
            };
            #region CanAuthenticate
            // Connection-check table: reports "true" in the authenticated column on success and
            // puts the reason in error_message otherwise; see WriteAuthCheckTable.
            ts.AddTableDefinition( CONSTS.CAN_AUTH_TABLE_NAME )
                .SetIsConnectionCheckTable( "authenticated", "true", "error_message" )
                .AsRequired( _pOauthToken )
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));
            #endregion

            #region Drives
            ts.AddTableDefinition("Drives")
               .AsRequired(_pOauthToken)
               .AsOptional(_pMaxResults)
               .SetNotes("Retrieve the signed in user's drive.");
            #endregion

            #region Items
            ts.AddTableDefinition("Items")
                .AsRequired( _pOauthToken)
                .AsOptional(_pDriveId, _pFolderId, _pMaxResults)
                .SetNotes("Retrieve a file, folder, or other item stored in a drive.");
            #endregion

            #region Search
            ts.AddTableDefinition("SearchFiles")
               .AsRequired(_pOauthToken, _pSearchItem)
               .AsOptional(_pMaxResults)
               .SetNotes("Search for items matching a query. You can search drive or files shared with the current user.");
            #endregion

            #region RecentFiles
            ts.AddTableDefinition("RecentFiles")
               .AsRequired(_pOauthToken)
               .AsOptional(_pMaxResults)
               .SetNotes("List a set of items that have been recently used by the signed in user.");
            #endregion

            #region SharedFiles
            ts.AddTableDefinition("SharedFiles")
               .AsRequired(_pOauthToken)
               .AsOptional(_pMaxResults)
               .SetNotes("Retrieve a collection of drive items that have been shared with the owner of the drive.");
            #endregion

            #region GetRawFileAsText

            // Raw tables return the file body directly instead of rows; text and binary variants
            // share the same content route and differ only in how the response is read.
            ts.AddTableDefinition("GetRawFileAsText")
                .AsRequired( _pOauthToken, _pFileId)
                .SetIsRaw( TableDefinition.eRawDataType.TEXT )
                .SetNotes("Returns the raw contents of a file as text.");

            #endregion

            #region GetRawFileAsBinary

            ts.AddTableDefinition("GetRawFileAsBinary")
                .AsRequired( _pOauthToken, _pFileId)
                .SetIsRaw( TableDefinition.eRawDataType.BINARY )
                .SetNotes("Returns the raw contents of a file.");

            #endregion

            #region DownloadFile

            // Needs file system access from the host because DownloadFile writes the fetched bytes
            // to the localPath value.
            ts.AddTableDefinition("DownloadFile")               
                .AsRequired(_pOauthToken, _pFileId, _pPath)
                .AddSpecialTableRequirements( eSpecialTableRequirement.EnableFileSystemAccess )
                .SetNotes("Download a file from OneDrive. Note this will overwrite any local file in the same location.");
            #endregion

        }

        /// <summary>
        /// Entry point for every table request: collects inputs, guards against a missing refresh
        /// token, then dispatches on the table name.
        /// </summary>
        public override void onRequestTable( RequestPackage r )
        {
            // Per-request copy of the parameter values, so the writers below read from this object
            // rather than from the shared parameter fields.
            var i = new Inputs();

            // Values are captured inside the callback, after validation has updated the
            // parameters' current values for this request.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () => {
                i.RefreshToken = _pOauthToken.refresh_token;
                i.MaxResults = _pMaxResults.CurrentValueAsInt();
                i.SearchItem = _pSearchItem.CurrentValue;
                i.FileId = _pFileId.CurrentValue;
                i.Path = _pPath.CurrentValue;
                i.FolderId = _pFolderId.CurrentValue;
                i.DriveId = _pDriveId.CurrentValue;
            });

            // Applies only to tables that take the token parameter. The user is always notified,
            // but the check table is let through so it can report the missing token as a row
            // instead of an exception.
            if (String.IsNullOrEmpty( i.RefreshToken ) && tableSet.ContainsTableAndParameter( r.TableName, _pOauthToken )) {

                HostServices.AttemptToShowUserBalloon( Name + " not authenticated." );

                if (!r.TableName.EXT_AreSameLetters(CONSTS.CAN_AUTH_TABLE_NAME)) {
                    throw new APIConnectorException("No refresh_token found for " + Name, this);
                }

            }

            // Each case is a table name registered in PopulateTableSet; any other name raises the
            // unsupported-table exception.
            switch (r.TableName)
            {
                case CONSTS.CAN_AUTH_TABLE_NAME:
                    WriteAuthCheckTable(r, i);
                    break;

                case "Items":
                    // Default path: files and folders from the user's default drive. 
                    var folderUrl = string.Empty;

                    // Four routes arise from the two optional ids: drive and folder give that
                    // drive's folder children, drive only gives that drive's root, folder only
                    // gives the user's own drive folder, and neither gives the user's own root.
                    if(!String.IsNullOrEmpty( i.DriveId ) )
                    {
                        // Override to a more specific/non-default route.
                        // See https://dev.onedrive.com/odata/graph-overview.htm
                        folderUrl = String.IsNullOrEmpty(i.FolderId)
                            ? $"/drives/{i.DriveId}/root/children"
                            : $"/drives/{i.DriveId}/items/{i.FolderId}/children";
                    }
                    else
                    {
                        folderUrl = String.IsNullOrEmpty(i.FolderId)
                        ? $"/me/drive/root/children"
                        : $"/me/drive/items/{i.FolderId}/children";
                    }

                    // Items, SearchFiles, RecentFiles and SharedFiles are paged, so they go
                    // through WriteLoopedTable, which adds $top and follows next links.
                    WriteLoopedTable(RootUrl + folderUrl, r, i, SELS.Items);
                    break;

                case "Drives":
                    // Drives is read in a single request without paging or the maxResults limit,
                    // even though the table accepts maxResults.
                    WriteTable($"{RootUrl}/me/drives", r, i, SELS.Drives);
                    break;

                case "SearchFiles":
                    WriteLoopedTable($"{RootUrl}/me/drive/search(q='{i.SearchItem}')", r, i, SELS.SearchFiles);
                    break;

                case "RecentFiles":
                    WriteLoopedTable($"{RootUrl}/me/drive/recent", r, i, SELS.Files);
                    break;

                case "SharedFiles":
                    WriteLoopedTable($"{RootUrl}/me/drive/sharedWithMe", r, i, SELS.Files);
                    break;

                case "GetRawFileAsText":
                    // The same content route serves the text and binary tables; only the read of
                    // the response differs.
                    WriteRawTableAsText($"{RootUrl}/me/drive/items/{i.FileId}/content", r, i);
                    break;

                case "GetRawFileAsBinary":
                    WriteRawTableAsBinary($"{RootUrl}/me/drive/items/{i.FileId}/content", r, i);
                    break;

                case "DownloadFile":
                    // Only the base items route is passed; DownloadFile appends the file id and
                    // "/content" itself.
                    DownloadFile($"{RootUrl}/me/drive/items/", r, i);
                    break;

                default:
                    throw new APIConnectorUnsupportedTableException( this, r.TableName );
            }

        }

        #region onRequestTable Methods
        #region Special

        /// <summary>
        /// Produces a one-row table with authenticated and error_message columns; token failures
        /// are caught and reported in the row rather than thrown.
        /// </summary>
        void WriteAuthCheckTable(RequestPackage r, Inputs inputs)
        {
            using (DataTable outputTable = new DataTable())
            {
                outputTable.Columns.Add("authenticated");
                outputTable.Columns.Add("error_message");

                // Reached only for the check table, since onRequestTable throws for any other
                // table without a token.
                if (string.IsNullOrEmpty(inputs.RefreshToken))
                {
                    outputTable.Rows.Add("false", "No refresh_token found.");
                }
                else
                {
                    // Start time taken before the token call so the API call is tracked with its
                    // duration on both the success and the failure path.
                    DateTime preAPICall = DateTime.Now;
                    try
                    {
                        // Obtaining an access token from the refresh token is the whole test; no
                        // drive endpoint is called.
                        string accessToken = _httpApi.GetCurrentToken(inputs.RefreshToken).AccessToken;
                        TrackAPICall(preAPICall, TrackingInfo.Table(r.TableName));
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            outputTable.Rows.Add("true", "NA");
                        }
                        else
                        {
                            outputTable.Rows.Add("false", "Can't retrieve token for refresh_token");
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure the call is still recorded, and the exception message becomes
                        // the error_message value.
                        HostServices.APICallTracker.TrackAPICall(preAPICall, TrackingInfo.Table(r.TableName));
                        outputTable.Rows.Add("false", ex.Message);
                    }
                }

                r.WriteSingle(outputTable);
            }
        }

        /// <summary>
        /// Reads the whole response body as one string and writes it as text/plain.
        /// </summary>
        void WriteRawTableAsText(string url, RequestPackage r, Inputs inputs)
        {
            string resultString = _httpApi
                .GetWithRefreshToken(url, inputs.RefreshToken, TrackingInfo.Table(r.TableName))
                .ReadString();

            r.WriteRAW(resultString, "text/plain");
        }

        /// <summary>
        /// Reads the response body as bytes and writes it with a generic binary content type.
        /// </summary>
        void WriteRawTableAsBinary(string url, RequestPackage r, Inputs inputs)
        {
            byte[] resultBytes = _httpApi
                .GetWithRefreshToken(url, inputs.RefreshToken, TrackingInfo.Table(r.TableName))
                .ReadBytes();

            r.WriteRAW(resultBytes, @"application/octet-stream");
        }
        #endregion

        /// <summary>
        /// Single-request table writer: the JSON response is converted to XML and each value
        /// element becomes a row through the given selectors.
        /// </summary>
        void WriteTable( string startUrl, RequestPackage r, Inputs inputs, List<Selector> selectors )
        {
            string url = startUrl;

            var result = _httpApi
                .GetWithRefreshToken(url, inputs.RefreshToken, TrackingInfo.Table(r.TableName))
                .ReadString();

            // Array entries of the JSON "value" property appear as repeated value elements under
            // the DATA root of the converted XML.
            XmlNodeList resultXmlNodeList = DataHelper.ConvertJsonToXml(result).SelectNodes("//DATA/value");

            using (var outputTable = DataHelper.ConvertToDataTable(resultXmlNodeList, selectors))
            {
                r.Write(outputTable);
            }
        }

        /// <summary>
        /// Writes a one-row status table: "OK" with an empty message on success, or "error" with
        /// the exception message if any step throws.
        /// </summary>
        void DownloadFile(string url, RequestPackage r, Inputs inputs)
        {
            using (DataTable outputTable = new DataTable())
            {
                outputTable.Columns.Add("status");
                outputTable.Columns.Add("error_message");

                try
                {
                    // The host's permission check on the target path runs before any download, so
                    // a disallowed path fails without an API call.
                    HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(inputs.Path);

                    byte[] resultBytes = _httpApi
                                    .GetWithRefreshToken($"{url}{inputs.FileId}/content", inputs.RefreshToken, TrackingInfo.Table(r.TableName))
                                    .ReadBytes();

                    // File.WriteAllBytes creates the file or overwrites an existing one at that
                    // path.
                    File.WriteAllBytes(inputs.Path, resultBytes);

                    outputTable.Rows.Add(new object[] { "OK", String.Empty });
                }
                catch (Exception ex)
                {
                    outputTable.Rows.Add(new object[] { "error", ex.Message });
                }

                r.WriteSingle(outputTable);
            }

        }

        /// <summary>
        /// Paged writer. The page size is 999 unless a preview in the integrated host lowers it or
        /// MaxResults is at most the limit. For MaxResults 1500 the size stays 999: page one gives
        /// rowCount 999, rowsToTake 501, and the loop continues. Page two brings rowCount to 1998,
        /// so only 501 nodes are written, and rowsToTake becomes -498, which ends the loop.
        /// </summary>
        void WriteLoopedTable(string startUrl, RequestPackage r, Inputs inputs, List<Selector> selectors)
        {
            int pageCount = 0;
            int rowCount = 0;
            int rowLimit = 999;
            int rowsToTake = 0;
            // Previews inside the integrated host use the host's preview row limit as the page
            // size.
            if (r.Environment == eEnvironment.PREVIEW && HostServices.Environment.IsRunningIntegratedInSense)
            {
                rowLimit = CONSTS.SENSE_PREVIEW_ROW_LIMIT;
            }
            // A MaxResults no larger than the page limit becomes the page size, so a single page
            // can satisfy it; larger values keep the limit and rely on truncation later.
            if (inputs.MaxResults != null && inputs.MaxResults <= rowLimit)
            {
                rowLimit = (int)inputs.MaxResults;
            }

            // $top is joined with "&" when the start URL already has a query string and with "?"
            // otherwise.
            string url = $"{startUrl}{(startUrl.Contains("?") ? "&" : "?")}$top={rowLimit}";

            while (true)
            {
                pageCount++;

                var result = _httpApi
                    .MakeRequestWithRefreshToken(eHTTPMethod.GET, url, inputs.RefreshToken, null, null, 
                                                 TrackingInfo.TableAndPage(r.TableName, pageCount))
                    .ReadString();

                // Checked right after the request, so a cancellation stops the loop before that
                // page is written.
                if (r.Progress.Cancelled)
                {
                    break;
                }

                XmlDocument resultXmlDoc = DataHelper.ConvertJsonToXml(result);
                if (resultXmlDoc != null)
                {
                    IEnumerable<XmlNode> resultXmlNodes = resultXmlDoc.SelectNodes("//DATA/value").Cast<XmlNode>();
                    // Count of value nodes on this page is added to the running rowCount, which
                    // drives the progress text and the remaining-rows arithmetic.
                    int resultXmlNodeCount = resultXmlNodes.Count();
                    rowCount = rowCount + resultXmlNodeCount;
                    r.Progress.Set(0, rowCount, $"Retrieving page {pageCount} of results ({rowCount})");

                    if (inputs.MaxResults != null)
                    {
                        r.Progress.Set((int)inputs.MaxResults, rowCount, $"Retrieving page ({pageCount}) of results ({rowCount}) of ({inputs.MaxResults})");
                    }
                    else
                    {
                        r.Progress.Set(0, rowCount, $"Retrieving page ({pageCount}) of results ({rowCount})");
                    }

                    if (r.Progress.Cancelled)
                    {
                        break;
                    }

                    // truncate extra records in the last page or page when MaxResults <= rowLimit
                    if (rowsToTake != 0 && rowsToTake < rowCount)
                    {
                        // Keeps only the rows still owed to MaxResults on this page. rowsToTake is
                        // zero on the first page, so no truncation happens there.
                        resultXmlNodes = resultXmlNodes.Take(rowsToTake);
                    }

                    // Each page is written as its own DataTable, so output is streamed page by
                    // page.
                    using (var outputTable = DataHelper.ConvertToDataTable(resultXmlNodes, selectors))
                    {
                        r.Write(outputTable);
                    }

                    // The converted XML keeps the JSON odata.nextLink as a root attribute; its
                    // value is the full URL of the next page and already carries the paging query.
                    if (resultXmlDoc.DocumentElement?.Attributes["odata.nextLink"] != null)
                    {
                        // There are more pages
                        url = resultXmlDoc.DocumentElement.Attributes["odata.nextLink"].Value;
                        if (inputs.MaxResults != null)
                        {
                            // Split the record number to avoid the last page contains too many extra records to discard
                            rowsToTake = (int)inputs.MaxResults - rowCount;
                            // Zero or fewer rows remaining means MaxResults has been met, so
                            // control falls to the break below even though more pages exist.
                            if (rowsToTake > 0)
                            {
                                continue;                               
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // No next link: this was the last page.
                        break;
                    }
                    // MaxResults reached
                    break;
                }

                // No data, so write a table with only headers.
                using (var outputTable = DataHelper.CreateDataTable(selectors, false))
                {
                    // Reached only when the response could not be turned into an XML document; a
                    // header-only table keeps the column layout for the caller.
                    r.Write(outputTable);
                }
                break;
            }
        }
        #endregion

        /// <summary>
        /// Factory handed to the HTTP helper; the strategy it returns retries only when
        /// doRetryWebRequestUsing429ResponseCode says so.
        /// </summary>
        IRetryWebRequestStrategy getOneDriveRetryStrategy()
        {
            return new SimpleRetryWebRequestStrategy( doRetryWebRequestUsing429ResponseCode );
        }

        /// <summary>
        /// Returns true only for a web exception with status 429, after blocking the current thread
        /// for the number of seconds in the Retry-After header; any other exception is not retried.
        /// </summary>
        bool doRetryWebRequestUsing429ResponseCode(Exception ex)
        {
            var webExceptionDetails = WebExceptionDetails.FindAndParseWebException(ex);
            if (webExceptionDetails != null)
            {
                if (webExceptionDetails.StatusCode == 429)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(int.Parse(webExceptionDetails.ResponseHeader("Retry-After"))));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For a column in DateCols, adds timestamp, date and time fields cut from the text form;
        /// other columns get null.
        /// </summary>
        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {
            if (DateCols.Contains(columnName))
            {
                // With text shaped YYYY-MM-DDThh:mm:ss..., the first 19 characters give the
                // timestamp, the first 10 the date, and the 8 characters from position 12
                // (1-based, just past the T) the time.
                return new[] {
                    GetAdditionalFieldsHelper.Timestamp($"left({columnName}, 19)", "YYYY-MM-DDThh:mm:ss", qualifier, columnName),
                    GetAdditionalFieldsHelper.Date($"left({columnName}, 10)","YYYY-MM-DD", qualifier, columnName),
                    GetAdditionalFieldsHelper.Time($"mid({columnName}, 12, 8)", "hh:mm:ss", qualifier, columnName)
                };
            }

            return null;
        }

        /// <summary>
        /// Get a value to indicate this connector is Freemium, Standard or Premium.
        /// </summary>
        /// <returns>ePriceBand.FREEMIUM</returns>
        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.FREEMIUM;
        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return Enumerable.Empty<UsefulLink>();
        }


        public override IEnumerable<UsefulLink> GetAPIDocs()
        {            
            return UsefulLink.Single("API Docs", "https://developer.microsoft.com/en-us/graph/docs/api-reference/v1.0/resources/onedrive");
        }

        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return UsefulLink.Single("Changelog", "https://developer.microsoft.com/en-us/graph/docs/concepts/changelog");
        }

        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return UsefulLink.Single("MS Graph Terms of Service", "https://msdn.microsoft.com/en-us/cc300389");
        }

        /// <summary>
        /// Plain holder for one request's parameter values, filled inside the validation callback
        /// in onRequestTable.
        /// </summary>
        class Inputs
        {
            internal string RefreshToken;
            internal string SearchItem;
            internal string FileId;
            internal string Path;
            internal string FolderId;
            internal string DriveId;
            /// <summary>
            /// Null when maxResults was not supplied; WriteLoopedTable then neither limits rows nor
            /// shows a total in its progress text.
            /// </summary>
            internal int? MaxResults;
        }
    }


    /// <summary>
    /// Built-in encrypted client credentials, decrypted in PopulateTableSet only when no external
    /// config is available.
    /// </summary>
    internal class OAuth
    {
        internal const string CLIENT_ID_ENCRYPTED = "<ENCRYPTED_CLIENT_ID>";

        internal const string CLIENT_SECRET_ENCRYPTED = "<ENCRYPTED_CLIENT_SECRET>";
    }
}
