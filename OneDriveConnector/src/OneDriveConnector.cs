/*
 * Exposes read access to OneDrive as a set of named tables that the host can request.
 * PopulateTableSet chooses the client credentials, builds the OAuth2 implementation, the HTTP
 * helper wrapped around it and the token parameter, then registers each table with the parameters
 * it takes. onRequestTable copies the current parameter values into an Inputs snapshot, stops
 * early when no refresh token is present, and dispatches on the table name. Each table becomes an
 * API URL under the v1.0 root, fetched with the refresh token through the helper and written as a
 * DataTable, raw text, raw bytes or a one-row status. PopulateTableSet must run before any request
 * or metadata call, since the fields those calls use are assigned there.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;

// ReSharper disable InconsistentNaming

namespace OneDriveConnector
{
    internal class OneDriveConnector : APIConnectorBase
    {
        #region init
        private static readonly IEnumerable<string> notImplementedTableNames = new List<string>() { "OtherData" };

        public override string Name => "Garvovex OneDrive Connector";
        public override string APIVersion => "v1.0";
        public override string HelpUrl => ConvertHelpIdToURL("helpid:OneDrive_connector");
        public override string Description => $"{base.Description} NOTE - We would recommend you start testing with the 'Garvovex OneDrive Connector (v2)' which will eventually replace this.";
        
        #region Setup tables

        private ParameterSimple pDriveId;
        private ParameterSimple pFolderId;
        private ParameterSimple pFileId;
        private ParameterSimple pLocalPath;

        /// <summary>
        /// Holds the stored refresh token. Every table registered below requires it.
        /// </summary>
        private ParameterOAuth2Token _pOauthToken;

        /// <summary>
        /// Both fields are null until PopulateTableSet assigns them. The helper wraps the
        /// implementation, so it performs the refresh-token exchange before each API call.
        /// </summary>
        private IOAuth2ImplementationRefreshToken _oauth2Implementation;
        private IOAuth2WithRefreshTokenAPIHelper _httpAPI;

        /// <summary>
        /// Per-request snapshot of the parameter values. It is filled inside the thread-safe
        /// validation callback, so the rest of the request never reads the shared parameter
        /// objects, whose CurrentValue can change with the next request.
        /// </summary>
        private class Inputs
        {
            internal string driveId;
            internal string folderId;
            internal string fileId;
            internal string refresh_token;
            internal string localPath;
        }

        /// <summary>
        /// Every request URL starts from this root, and GetRequiredPermissions adds it to the
        /// permission list.
        /// </summary>
        private const string _rootUrl = "https://api.onedrive.com/v1.0";
        private const string _apiDocs = "https://dev.onedrive.com/README.htm#root-resources";

        protected override void PopulateTableSet(TableSet ts)
        {
            var clientSecret = "";
            var clientId = "";

            // An external config node takes precedence. If the node exists but lacks ClientID or
            // ClientSecret, the null-conditional access yields null for that value rather than
            // falling back to the encrypted constants.
            var configNode = HostServices.Environment.ExternalConfig;
            if (configNode != null)
            {
                clientId = configNode["ClientID"]?.InnerText;
                clientSecret = configNode["ClientSecret"]?.InnerText;
            }
            else
            {
                clientId = HostServices.Encryptor.Decrypt(OAuth.CLIENT_ID_ENCRYPTED);
                clientSecret = HostServices.Encryptor.Decrypt(OAuth.CLIENT_SECRET_ENCRYPTED);
            }
            
            // Order matters here: the helper and the token parameter both wrap this implementation
            // instance, so it has to be created first.
            _oauth2Implementation = new OneDriveOAuth2(HostServices.APICallTracker, clientId, clientSecret);
            _httpAPI = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2Implementation);

            _pOauthToken = new ParameterOAuth2Token(_oauth2Implementation);

            pDriveId = new ParameterSimple("driveId")
            {
                Label = "Drive ID",
                ParameterMode = eInputParameterMode.optional,
                Notes = "The drive ID. Default value is user's default drive."
            };

            pFolderId = new ParameterSimple("folderId")
            {
                Label = "Folder ID",
                ParameterMode = eInputParameterMode.optional,
                Notes = "The folder ID. Default value is root folder."
            };

            pFileId = new ParameterSimple("fileId")
            {
                Label = "File ID",
                ParameterMode = eInputParameterMode.optional,
                Notes = "The file ID."
            };

            // Marked as a session parameter. DownloadFile writes the response bytes to this path
            // as given.
            pLocalPath = new ParameterSimple("localPath")
            {
                Label = "Local download path",
                Notes = "The local path to download to (including filename and extension).",
                ParameterMode = eInputParameterMode.optional,
                Type = eInputParameterType.session
            };

            // Registers the connection-check table. A row whose "authenticated" column is "true"
            // counts as success, and "error_message" carries the reason otherwise.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .AsRequired(_pOauthToken)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            ts.AddTableDefinition("Drives")
                .AsRequired(_pOauthToken)
                .SetNotes("Lists all available drives for the authenticated user.");

            // Both parameters are optional. onRequestTable falls back to the default drive and the
            // root folder when either is empty.
            ts.AddTableDefinition("Items")
                .AsRequired(_pOauthToken)
                .AsOptional(pDriveId, pFolderId)
                .SetNotes("Items in the specified drive and folder. Includes sub-folders and files.");

            ts.AddTableDefinition("GetRawFileAsText")
                .AsRequired(_pOauthToken, pFileId)
                .SetIsRaw(TableDefinition.eRawDataType.text)
                .SetNotes("Returns the raw contents of a file as text.");

            ts.AddTableDefinition("GetRawFileAsBinary")
                .AsRequired(_pOauthToken, pFileId)
                .SetIsRaw(TableDefinition.eRawDataType.binary)
                .SetNotes("Returns the raw contents of a file.");

            // No schema is required because the output is a status row rather than API data.
            tableSet.AddTableDefinition("DownloadFile")
                .AsRequired(_pOauthToken, pFileId, pLocalPath)
                .AddSpecialTableRequirements(eSpecialTableRequirement.doesNotRequireSchema)
                .SetNotes("Download a file from OneDrive. Note this will overwrite any local file in the same location.");
        }
        #endregion
        #endregion

        #region onRequestTable

        public override void onRequestTable(RequestPackage r)
        {
            var inputs = new Inputs();
            
            // The lambda runs inside the table set's thread-safe validation, so all values are
            // copied together from one consistent set of parameter values.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.driveId = pDriveId.CurrentValue;
                inputs.folderId = pFolderId.CurrentValue;
                inputs.fileId = pFileId.CurrentValue;
                inputs.refresh_token = _pOauthToken.refresh_token;
                inputs.localPath = pLocalPath.CurrentValue;
            });

            // A missing token only matters for a table that takes the token parameter. The balloon
            // is shown in every such case, but CanAuthenticate carries on so it can write a
            // "false" row instead of throwing.
            if (string.IsNullOrEmpty(inputs.refresh_token) && tableSet.ContainsTableAndParameter(r.TableName, _pOauthToken))
            {
                HostServices.AttemptToShowUserBalloon($"{Name} not authenticated.");
                if (!r.TableName.EXT_AreSameLetters("CanAuthenticate", true)) throw new APIConnectorException($"No refresh_token found for {Name}", this);
            }

            string rootUrl;

            switch (r.TableName)
            {
                case "CanAuthenticate":
                    WriteAuthCheckTable(r, inputs.refresh_token);
                    break;
                case "Drives":
                    rootUrl = $"{_rootUrl}/drives";
                    WriteTable(rootUrl, r, inputs, "/DATA/value", SELS.OneDrive_drives);
                    break;
                case "Items":
                    // Example: driveId "D1" with no folderId gives ".../drives/D1/root/children".
                    // With no driveId and folderId "F9" it gives ".../drive/items/F9/children".
                    var driveResource = string.IsNullOrEmpty(inputs.driveId) ? "/drive" : $"/drives/{inputs.driveId}";
                    var resource = string.IsNullOrEmpty(inputs.folderId) ? "/root" : $"/items/{inputs.folderId}";
                    var url = $"{_rootUrl}{driveResource}{resource}/children";
                    WriteTable(url, r, inputs, "/DATA/value", SELS.OneDrive_items);
                    break;
                case "GetRawFileAsText":
                    // The file tables always address the default drive ("/drive"). pDriveId is not
                    // applied to them.
                    var textUrl = _rootUrl + $"/drive/items/{inputs.fileId}/content";
                    WriteRawTableAsText(textUrl, r, inputs);
                    break;
                case "GetRawFileAsBinary":
                    var binUrl = _rootUrl + $"/drive/items/{inputs.fileId}/content";
                    WriteRawTableAsBinary(binUrl, r, inputs);
                    break;
                case "DownloadFile":
                    var fileUrl = _rootUrl + $"/drive/items/{inputs.fileId}/content";
                    DownloadFile(fileUrl, r, inputs, inputs.localPath);
                    break;
                default:
                    // Any name not matched above ends up here, including "OtherData".
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }

        /// <summary>
        /// Writes exactly one row. An empty token, an empty access token, or an exception from the
        /// helper each produce a "false" row with a reason, so this check reports failures rather
        /// than throwing them.
        /// </summary>
        private void WriteAuthCheckTable(RequestPackage r, string refresh_token)
        {
            using (var dt = new DataTable())
            {
                dt.Columns.Add("authenticated");
                dt.Columns.Add("error_message");
                
                if (string.IsNullOrEmpty(refresh_token))
                {
                    dt.Rows.Add("false", "No refresh_token found.");
                }
                else
                {
                    try
                    {
                        var token = _httpAPI.GetCurrentToken(refresh_token, true);
                        if (!string.IsNullOrEmpty(token.AccessToken)) dt.Rows.Add("true", "NA");
                        else dt.Rows.Add("false", "Can't retrieve token for refresh_token");
                    }
                    catch (Exception e)
                    {
                        dt.Rows.Add("false", e.Message);
                    }
                }
                r.WriteSingle(dt);
            }
        }

        // ReSharper disable once InconsistentNaming
        private void WriteTable(string startUrl, RequestPackage r, Inputs inputs, string nodesXPath, IEnumerable<Selector> sels)
        {
            // Makes one GET request. The JSON response is converted to XML, the nodes are selected
            // by XPath ("/DATA/value" selects each entry of the response's value array), and each
            // node is mapped to a row through the selectors.
            var url = startUrl; 
            var responseString = _httpAPI.GetWithRefreshToken(url, inputs.refresh_token, TrackingInfo.Table(r.TableName)).ReadString();
            var xmlResults = DataHelper.ConvertJsonToXml(responseString);
            var nodes = xmlResults.SelectNodes(nodesXPath);
            using (var results = DataHelper.ConvertToDataTable(nodes.Cast<XmlNode>(), sels))
            {
                r.WriteSingle(results);
            }
        }
        
        private void WriteRawTableAsText(string url, RequestPackage r, Inputs inputs)
        {
            // The body is read as a string and passed on unchanged as text/plain.
            var responseString = _httpAPI.GetWithRefreshToken(url, inputs.refresh_token, TrackingInfo.Table(r.TableName)).ReadString();
            r.WriteRAW(responseString, "text/plain", false);
        }
        
        private void WriteRawTableAsBinary(string url, RequestPackage r, Inputs inputs)
        {
            // The body is read as bytes and written as application/octet-stream, so non-text files
            // keep their content.
            var responseBytes = _httpAPI.GetWithRefreshToken(url, inputs.refresh_token, TrackingInfo.Table(r.TableName)).ReadBytes();
            r.WriteRAW(responseBytes, "application/octet-stream", false);
        }
        
        /// <summary>
        /// The path permission check runs before the fetch, so a disallowed path fails without a
        /// network call. Any failure, whether the permission check, the HTTP call or the write,
        /// becomes an "error" row instead of an exception. File.WriteAllBytes replaces an existing
        /// file at the same path.
        /// </summary>
        private void DownloadFile(string url, RequestPackage r, Inputs inputs, string localPath)
        {
            using (var dt = new DataTable())
            {
                dt.Columns.Add("status");
                dt.Columns.Add("error_message");

                try
                {
                    HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(localPath);
                    var responseBytes = _httpAPI.GetWithRefreshToken(url, inputs.refresh_token, TrackingInfo.Table(r.TableName)).ReadBytes();
                    File.WriteAllBytes(localPath, responseBytes);
                    dt.Rows.Add("OK", string.Empty);
                }
                catch (Exception e)
                {
                    dt.Rows.Add("error", e.Message);
                }
                r.WriteSingle(dt);
            }
        }

        #endregion

        #region Metadata
       
        /// <summary>
        /// Combines the OAuth URLs with duplicates removed, then adds the API root if it is not
        /// already listed. It depends on _oauth2Implementation, so it fails if PopulateTableSet has
        /// not run yet.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            return new SimpleRequiredPermissionsList(_oauth2Implementation.GetOAuthUrls().Distinct().ToArray()).AddIfNotPresent(_rootUrl);
        }

        /// <summary>
        /// The link methods below return fixed metadata for the host and make no API calls.
        /// </summary>
        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return new List<UsefulLink>
            {
                new UsefulLink("OneDrive API Terms and Conditions", "https://dev.onedrive.com/terms-of-use.htm")
            };
        }

        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return UsefulLink.Single("OneDrive Blog", "https://blog.onedrive.com/");
        }

        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("OneDrive API docs", _apiDocs);
        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single("OneDrive status", "https://portal.office.com/servicestatus");
        }

        /// <summary>
        /// This URL is also embedded in the CanAuthenticate table notes.
        /// </summary>
        public override string GetRevokeAccessURL()
        {
            return "https://account.live.com/consent/Manage";
        }

        public override string GetRSSFeedForAPI()
        {
            return "https://blog.onedrive.com/feed/";
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.basic;
        }
        #endregion
    }
}
