/*
 * Exposes SharePoint REST data as tables, reading it with an OAuth2 refresh token.
 * PopulateTableSet must run first: it builds the OAuth implementation, the HTTP helper and every
 * parameter object, then declares each table with its required and optional parameters.
 * onRequestTable copies the current parameter values into a per-request Inputs object and checks
 * for a refresh token. It then builds a URL from the base URL, the sub-site and a table-specific
 * API path. Most tables go through WriteTable, which follows OData next links page by page, while
 * GetFile writes raw content and CanAuthenticate writes one status row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;

using Office365Connector;

namespace Office365Connector
{
    public class Office365Connector : APIConnectorBase
    {
        // Inputs and Parameters
        private class Inputs
        {
            /// <summary>
            /// Per-request copy of the parameter values, filled inside the table set's thread-safe
            /// update so the rest of the request reads only this object and not the shared
            /// parameter fields.
            /// </summary>
            internal string refresh_token;
            internal string dataFeed;
            internal string folder;
            internal string baseUrl;
            internal string subSite;
            internal string listID;
            internal string fileID;
            /// <summary>
            /// Null means no row limit: WriteTable's loop then stops only when there is no next
            /// link or the request is cancelled.
            /// </summary>
            internal int? maxResults;
        }

        #region Parameters
        /// <summary>
        /// Assigned only in PopulateTableSet; onRequestTable and the OAuth client-details lambda
        /// read them, so they are null until that method has run.
        /// </summary>
        ParameterSimple pBaseUrl;
        ParameterSimple pMaxResults;
        ParameterSimple pSubSite;
        ParameterSimple pListID;
        ParameterSimple pDataFeed;
        ParameterSimple pFolder;
        ParameterSimple pFileID;

        //parameters for connector
        ParameterOAuth2Token _pOauthToken;
        #endregion Parameters

        /// <summary>
        /// Created in PopulateTableSet; GetRequiredPermissions also reads its OAuth URLs, and
        /// _httpAPI wraps it for every GET and token check.
        /// </summary>
        private IOAuth2ImplementationRefreshToken _oauth2Implementation;
        private IOAuth2WithRefreshTokenAPIHelper _httpAPI;

        #region Properties
        public override string Name { get { return "Garvovex Office 365 Sharepoint Connector"; } }
        public override string HelpUrl { get { return ""; } }
        protected override void PopulateTableSet(TableSet ts)
        {
            #region Handle OAuth implementation
            // pBaseUrl is assigned further down, but the lambda below reads it only when invoked,
            // so declaration order here is fine as long as nothing calls it before this method
            // finishes.
            string redirectUrl = CONSTS.GARVOVEX_REDIRECT_URL_v2;
            string clientSecret = "";
            string clientId = "";
            // External config takes precedence: a missing ClientID or ClientSecret node leaves the
            // value null through the ?. operator rather than throwing.
            var externalConfig = HostServices.Environment.ExternalConfig;
            if (externalConfig != null)
            {
                clientId = externalConfig["ClientID"]?.InnerText;
                clientSecret = externalConfig["ClientSecret"]?.InnerText;
            }
            else
            {
                // Without external config the client id comes from a stored encrypted value and
                // the secret is left empty.
                clientId = HostServices.Encryptor.Decrypt("NgU5zJdja4ChhjdcRc1Qdg==:wcKiktwZPZbjajhhXniEaXVeJs5msAuhMpnj3xCXWz0WdJNe1tlOEbAFL/UMJt2D");
                clientSecret = "";
            }
            // The client details are built lazily from the saved baseUrl, else the request's, so the OAuth
            // flow always uses the current site and fails with a clear message when none is set.
            _oauth2Implementation = new Office365OAuth2(HostServices.APICallTracker, clientId, clientSecret, redirectUrl, () =>
            {
                // The saved setting wins over the request's value; `as string` also turns a
                // non-string setting into null, so the parameter's current value is used instead.
                var sharePointURL = ((ISettingsReader)Settings).GetSetting("baseUrl") as string ?? pBaseUrl.CurrentValue;
                if (string.IsNullOrWhiteSpace(sharePointURL))
                    throw new APIConnectorException($"No {pBaseUrl.Label} set", this);
                return new Office365OAuth2.ClientDetails(clientId, sharePointURL);
            }, Logger);
            // Every table request and the CanAuthenticate token check go through this helper, so
            // it has to exist before any request is handled.
            _httpAPI = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2Implementation);
            //dependent parameters for connector
            _pOauthToken = new ParameterOAuth2Token(_oauth2Implementation);
            #endregion OAuth implementation

            pBaseUrl = new ParameterSimple("baseUrl")
            {
                Label = "Base URL",
                ParameterMode = eInputParameterMode.REQUIRED,
                Type = eInputParameterType.ANY_VALUE,
                Notes = "e.g. https://YOUR_SITE.sharepoint.com",
                IsConnectionParam = true
            };
            // pBaseUrl must already be constructed here, or a null would be added to the token
            // parameter's dependents.
            _pOauthToken.DependentParameters.Add(pBaseUrl);

            pDataFeed = new ParameterSimple("dataFeed")
            {
                Label = "Feed",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.ANY_VALUE,
                Notes = "e.g. an XXXXX_Feed, XXXXX_Entry or XXXXX_Items entry from another table (e.g. ListItemsFromID, ListFolders, ListFiles)." + Environment.NewLine + Environment.NewLine + "Note, we would recommend you append ?$top=1000 to the end of the feed to download the data in larger chunks."
            };

            pSubSite = new ParameterSimple("subSite")
            {
                Label = "Sub Site Path",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.ANY_VALUE,
                Notes = "e.g. /subSiteName"
            };

            pFolder = new ParameterSimple("folder")
            {
                Label = "Folder",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.ANY_VALUE,
                Notes = "This is the ServerRelativeUrl value from the ListFolders table."
            };

            pFileID = new ParameterSimple("fileId")
            {
                Label = "UniqueId For File",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.ANY_VALUE,
                Notes = "This should look something like '9aee9951-ea6b-4c37-8b8d-4e2d3fb1745e'. You can retrieve this from the UniqueId column in the ListFiles table."
            };

            pListID = new ParameterSimple("listId")
            {
                Label = "ID For List",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.ANY_VALUE,
                Notes = "This should look something like '9aee9951-ea6b-4c37-8b8d-4e2d3fb1745e'. You can retrieve this from the id column for a list discovered using the List table."
            };

            pMaxResults = new ParameterSimple("maxResults")
            {
                Label = "Max Results",
                ParameterMode = eInputParameterMode.OPTIONAL,
                Type = eInputParameterType.ANY_INTEGER,
                Minimum = 1,
                Notes = $"Value should be greater than {1}."
            };

            // The connection-check arguments name the status column, its success value and the
            // message column, matching AUTH_TABLE_COLS and the rows WriteAuthCheckTable adds. The
            // schema must match those columns exactly or it throws.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .AsRequired(pBaseUrl, this._pOauthToken)
                .SetColumns(AUTH_TABLE_COLS, eSchemaErrorMode.THROW,
                    eSchemaColumnMode.EXACTLY)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            // Schemaless tables take their columns from whatever the feed returns; WriteTable may
            // then move a few known columns to the front.
            ts.AddTableDefinition("SubSites")
                .SetSchemaless()
                .AsRequired(pBaseUrl, this._pOauthToken)
                .AsOptional(this.pSubSite, this.pMaxResults)
                .SetNotes("This is used to get available sub sites.");

            ts.AddTableDefinition("Lists")
                .SetSchemaless()
                .AsRequired(pBaseUrl, this._pOauthToken)
                .AsOptional(this.pSubSite, this.pMaxResults)
                .SetNotes("This is used to get available lists.");

            // listId is required because it is spliced into the lists('...') path in
            // onRequestTable.
            ts.AddTableDefinition("ListItemsFromID")
                .SetSchemaless()
                .AsRequired(pBaseUrl, this._pOauthToken)
                .AsOptional(this.pSubSite)
                .AsRequired(this.pListID)
                .AsOptional(this.pMaxResults)
                .SetNotes("Enter the value from the ID column from a list discovered using the Lists table.");

            ts.AddTableDefinition("GetDataFeed")
                .SetSchemaless()
                .AsRequired(pBaseUrl, this._pOauthToken)
                .AsOptional(this.pSubSite)
                .AsRequired(this.pDataFeed)
                .AsOptional(this.pMaxResults)
                .SetNotes("Enter the value from the 'id' column from a list discovered using the Lists table.");

            // Folder is optional here; when it is unset, the request URL carries an empty quoted
            // path in GetFolderByServerRelativeUrl.
            ts.AddTableDefinition("ListFolders")
                .SetSchemaless()
                .AsRequired(pBaseUrl, this._pOauthToken)
                .AsOptional(this.pSubSite, this.pFolder, this.pMaxResults);


            ts.AddTableDefinition("ListFiles")
                .SetSchemaless()
                .AsRequired(pBaseUrl, this._pOauthToken)
                .AsOptional(this.pSubSite, this.pFolder, this.pMaxResults);

            // GetFile is a single raw request with no paging, so maxResults is not offered.
            ts.AddTableDefinition("GetFile")
                .SetIsRaw(TableDefinition.eRawDataType.BINARY)
                .SetNotes("This will attempt to render the file as text in the user interface but will stream it as binary over an actual HTTP data request.")
                .AsRequired(pBaseUrl, this._pOauthToken)
                .AsOptional(this.pSubSite)
                .AsRequired(this.pFileID);
        }

        /// <summary>
        /// Returns baseUrl unchanged when it has any non-whitespace text, otherwise null; for
        /// example, "  " gives null.
        /// </summary>
        private string checkUrl(string baseUrl)
        {
            try
            {
                if(!string.IsNullOrWhiteSpace(baseUrl))
                {
                    return baseUrl;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        #endregion Properties

        #region Connector/Request Engine code
        /// <summary>
        /// Fills Inputs, rejects unauthenticated requests for token-based tables, then dispatches
        /// on the table name to build the API URL.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            //data inputs
            var inputs = new Inputs();

            //update values
            this.tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                //get the current values for the tables input
                inputs.refresh_token = _pOauthToken.refresh_token;
                inputs.baseUrl = pBaseUrl.CurrentValue;
                inputs.subSite = pSubSite.CurrentValue;
                inputs.dataFeed = pDataFeed.CurrentValue;
                // A leading slash is added so the sub-site can be appended directly to the base
                // URL; for example, "team" becomes "/team" before ConcatenateUrls adds the API
                // path.
                if (!string.IsNullOrEmpty(inputs.subSite) && !inputs.subSite.StartsWith("/"))
                    inputs.subSite = "/" + inputs.subSite;
                inputs.maxResults = pMaxResults.CurrentValueAsInt();
                inputs.listID = pListID.CurrentValue;
                inputs.fileID = pFileID.CurrentValue;
                inputs.folder = pFolder.CurrentValue;
            });

            // A missing token matters only for tables that take the token parameter.
            // CanAuthenticate carries on past the balloon so it can report "false" in a row
            // instead of failing the request.
            if (string.IsNullOrEmpty(inputs.refresh_token)
                && (this.tableSet.ContainsTableAndParameter(r.TableName, this._pOauthToken)))
            {
                this.HostServices.AttemptToShowUserBalloon($"{Name} not authenticated.");
                if (!r.TableName.EXT_AreSameLetters("CanAuthenticate", true))
                    throw new APIConnectorException($"No refresh_token found for {Name}", this);
            }

            switch (r.TableName)
            {
                case "CanAuthenticate":
                    {
                        WriteAuthCheckTable(r, inputs.refresh_token);
                        break;
                    }
                case "SubSites":
                    {
                        // title, ServerRelativeUrl and id are moved to the front of each page so
                        // the values other tables need come first.
                        string url = ConnectorHelpers.ConcatenateUrls(inputs.baseUrl + inputs.subSite, $"/_api/web/webinfos/");
                        WriteTable(url, r, inputs, new[] { "title", "ServerRelativeUrl", "id" });
                        break;
                    }
                case "Lists":
                    {
                        string url = ConnectorHelpers.ConcatenateUrls(inputs.baseUrl + inputs.subSite, $"/_api/web/lists/");
                        WriteTable(url, r, inputs);
                        break;
                    }
                case "ListItemsFromID":
                    {
                        // The page size is fixed at 1000 in the URL; WriteTable then follows next
                        // links and applies maxResults across pages.
                        string url = ConnectorHelpers.ConcatenateUrls(inputs.baseUrl + inputs.subSite, $"/_api/web/lists('{inputs.listID}')/items?$top=1000");
                        WriteTable(url, r, inputs);
                        break;
                    }
                case "GetDataFeed":
                    {
                        // A leading slash is added so the feed joins onto /_api; for example,
                        // "web/lists" becomes "/_api/web/lists".
                        var dataFeed = inputs.dataFeed.StartsWith("/") ? inputs.dataFeed : "/" + inputs.dataFeed;
                        string url = ConnectorHelpers.ConcatenateUrls(inputs.baseUrl + inputs.subSite, $"/_api{dataFeed}");
                        WriteTable(url, r, inputs);
                        break;
                    }
                case "ListFolders":
                    {
                        string url = ConnectorHelpers.ConcatenateUrls(inputs.baseUrl + inputs.subSite, $"/_api/web/GetFolderByServerRelativeUrl('{inputs.folder}')/Folders");
                        WriteTable(url, r, inputs, new[] { "Name", "ServerRelativeUrl", "UniqueId" });
                        break;
                    }
                case "ListFiles":
                    {
                        string url = ConnectorHelpers.ConcatenateUrls(inputs.baseUrl + inputs.subSite, $"/_api/web/GetFolderByServerRelativeUrl('{inputs.folder}')/Files");
                        WriteTable(url, r, inputs, new[] { "UniqueId", "Name", "title" });
                        break;
                    }
                case "GetFile":
                    {
                        string url = ConnectorHelpers.ConcatenateUrls(inputs.baseUrl + inputs.subSite, $"/_api/web/GetFileById('{inputs.fileID}')/$value");
                        // A single GET for the file content; no OData paging applies.
                        var response = _httpAPI.GetWithRefreshToken(url, inputs.refresh_token, TrackingInfo.Table(r.TableName));
                        // Outside PROD the content is written as text so the UI can show it; in
                        // PROD the raw bytes are streamed.
                        if (r.Environment != eEnvironment.PROD)
                            r.WriteRAW(response.ReadString(), "text/plain");
                        else
                            r.WriteRAW(response.ReadBytes(), "application/octet-stream");
                        break;
                    }
                // OtherData is not declared in PopulateTableSet; requesting it throws with the
                // contact message rather than the unsupported-table error.
                case "OtherData":
                    {
                        throw new APIConnectorException(GetContactUsMessage(), this);
                    }
                default:
                    {
                        throw new APIConnectorUnsupportedTableException(this, r.TableName);
                    }
            }
        }

        /// <summary>
        /// Places the listed columns at ordinals 0, 1, … in the given order and skips any that are
        /// absent. For example, with Name missing, ServerRelativeUrl goes to 0 and UniqueId to 1;
        /// SetOrdinal shifts the other columns along, keeping their relative order.
        /// </summary>
        void moveColumnsToFront(System.Data.DataTable dt, params string[] cols)
        {
            int pos = 0;
            foreach (var col in cols)
            {
                if (dt.Columns.Contains(col))
                {
                    dt.Columns[col].SetOrdinal(pos);
                    pos++;
                }
            }
        }

        /// <summary>
        /// Always writes exactly one row whose two values follow AUTH_TABLE_COLS order. Failures
        /// become a "false" row instead of an exception, so the check table can report them.
        /// </summary>
        void WriteAuthCheckTable(RequestPackage r, string refresh_token)
        {
            using (var dt = DataHelper.CreateEmptyDataTable(AUTH_TABLE_COLS))
            {
                if (string.IsNullOrEmpty(refresh_token))
                {
                    dt.Rows.Add("false", "No refresh_token found.");
                }
                else
                {
                    try
                    {
                        // A token response with a non-empty access token counts as authenticated;
                        // an empty one is reported as a failure without throwing.
                        var accessToken = _httpAPI.GetCurrentToken(refresh_token, true);
                        if (!string.IsNullOrEmpty(accessToken.AccessToken))
                        {
                            dt.Rows.Add("true", "NA");
                        }
                        else
                        {
                            dt.Rows.Add("false", "Can't retrieve token for refresh_token");
                        }
                    }
                    catch (Exception e)
                    {
                        // The HTTP response body is preferred over the exception message, since it
                        // usually carries the server's own explanation.
                        var details = WebExceptionDetails.FindAndParseWebException(e);
                        if(details != null && !string.IsNullOrEmpty(details.ResponseBody))
                        {
                            dt.Rows.Add("false", details.ResponseBody);
                        }
                        else
                        {
                            dt.Rows.Add("false", e.Message);
                        }
                    }
                }
                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Downloads each page as XML, writes its entries through ODataHelper and follows the next
        /// link until the data, the row limit or the request runs out.
        /// </summary>
        private void WriteTable(string url, RequestPackage r, Inputs inputs, string[] colsToMoveToFront = null)
        {
            string nextUrl = url;
            int numWritten = 0;
            // Stays null when no columns are given, so ODataHelper.Write gets no post-adjustment
            // step.
            Action<DataTable> postAdjuster = null;
            if (colsToMoveToFront != null)
                postAdjuster = (dt) =>
                {
                    moveColumnsToFront(dt, colsToMoveToFront);
                };
            int pageNum = 0;
            // Example: with maxResults 50, the first page writes 50 rows and the loop ends even
            // when the page still has a next link.
            while (null != nextUrl && (!inputs.maxResults.HasValue || numWritten < inputs.maxResults.Value))
            {
                pageNum++;
                // pageNum feeds the API call tracker so each page is tracked separately.
                var feed = _httpAPI.GetWithRefreshToken(nextUrl, inputs.refresh_token, TrackingInfo.TableAndPage(r.TableName, pageNum)).ReadString();
                var nDoc = APIConnectorInterfaces.Helpers.Xml.CreateSafeXmlDocumentEx(Logger);
                // The page URL is passed as additional info alongside the feed text while loading
                // it.
                nDoc.SanitiseAndLoad(feed, new AdditionalInfo { { "url", nextUrl } });

                // Checked after the download but before writing, so a page fetched after
                // cancellation is never written.
                if (r.Progress.Cancelled)
                    break;

                XmlNamespaceManager xnm = ODataHelper.GetNameSpaceManager(nDoc.NameTable);
                // Write returning true, or a cancellation during the write, ends the loop before
                // the progress update and the next-link lookup.
                if (ODataHelper.Write(r, inputs.maxResults, nDoc, xnm, ref numWritten, postAdjuster) || r.Progress.Cancelled)
                    break;
                ODataHelper.UpdateProgress(r.Progress, nDoc, xnm, inputs.maxResults, numWritten);

                // Becomes null when the feed has no next link, which ends the loop.
                nextUrl = ODataHelper.GetNextUrl(nDoc, xnm);
            }
        }

        public override IRequiredPermissions GetRequiredPermissions()
        {
            var url = ((ISettingsReader)Settings).GetSetting("baseUrl", "YOUR-BASE-URL").ToString();

            if (!url.EndsWith("/")) url += "/";
            url += "*";

            return new SimpleRequiredPermissionsList(_oauth2Implementation.GetOAuthUrls().Distinct().ToArray())
                .AddIfNotPresent(url);
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.Tier3;

        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single("Office 365 service health status", "http://status.office365.com/");
        }

        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return Enumerable.Empty<UsefulLink>();
        }

        /// <summary>
        /// Also passed into the CanAuthenticate table notes in PopulateTableSet.
        /// </summary>
        public override string GetRevokeAccessURL()
        {
            return "http://myapps.microsoft.com";
        }
        #endregion Connector/Request Engine code

        /// <summary>
        /// The order matters: WriteAuthCheckTable adds row values positionally as (authenticated,
        /// error_message).
        /// </summary>
        private static readonly string[] AUTH_TABLE_COLS = new []
        {
            "authenticated",
            "error_message"
        };
        private static readonly IEnumerable<string> notImplementedTableNames = new List<string>(){"OtherData"};
    }
}
