/*
 * Exposes Google's DFA reporting API as named tables that the host queries with OAuth2
 * credentials. PopulateTableSet must run first: it builds the OAuth2 implementation and helper,
 * creates the shared parameter objects and declares which tables require or accept which
 * parameters. onRequestTable then copies the current parameter values into a per-request Inputs
 * object and checks for a refresh token. It fills URL templates from those values and dispatches
 * on the table name. List tables go through write, or writeLoopedTable for paged results.
 * Report-file tables first fetch the file's metadata and then download its content from the apiUrl
 * found there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace GoogleDFAConnector {
    internal class GoogleDFAConnector : APIConnectorBase {
        /// <summary>
        /// These parameter objects are created in PopulateTableSet, attached to table definitions
        /// there, and read again in onRequestTable, so they stay null until the table set has been
        /// populated.
        /// </summary>
        ParameterSimple pProfileId;
        ParameterSimple pReportId;
        ParameterSimple pFileId;
        ParameterSimple pTargetPath;
        ParameterSimple pReportScope;
        ParameterOAuth2Token pOAuth2;
        /// <summary>
        /// Both are assigned together in PopulateTableSet; every table request except
        /// CanAuthenticate goes through the helper, passing the user's refresh token.
        /// </summary>
        GoogleOAuth2Implementation _oauth2Implementation;
        IOAuth2WithRefreshTokenAPIHelper _oauth2APIHelper;
        /// <summary>
        /// Each constant is used both to declare its table and as a switch label, which keeps the
        /// two in step; StreamReportFileAsBinary_TABLE is exposed under the name
        /// StreamReportFileRaw.
        /// </summary>
        const string DownloadReportFile_TABLE = "DownloadReportFile";
        const string StreamCSVReportFile_TABLE = "StreamCSVReportFile";
        const string StreamReportFileAsBinary_TABLE = "StreamReportFileRaw";
        /// <summary>
        /// Read only by GetRequiredPermissions; the request URLs in onRequestTable spell out the
        /// same prefix in full.
        /// </summary>
        private const string URL_ROOT = "https://www.googleapis.com/dfareporting/v2.8/";

        /// <summary>
        /// These names become the dropdown choices for reportScope and are substituted verbatim
        /// into the scope query parameter.
        /// </summary>
        internal enum eReportScope {
            MINE, ALL
        }

        /// <summary>
        /// Per-request snapshot of parameter values, filled inside the thread-safe validation
        /// callback so later steps never read the shared parameter objects.
        /// </summary>
        class Inputs {
            internal string profileId, reportId, fileId, targetPath, refresh_token;
            internal eReportScope? reportScope;

            /// <summary>
            /// Plain string substitution with no URL encoding, e.g. profileId 123 and scope ALL
            /// turn userprofiles/{profileId}/reports?scope={scope} into
            /// userprofiles/123/reports?scope=ALL; a null reportScope becomes an empty string.
            /// </summary>
            internal string replaceTokens(string template) {
                return template
                    .Replace("{profileId}", this.profileId)
                    .Replace("{reportId}", this.reportId)
                    .Replace("{fileId}", this.fileId)
                    .Replace("{scope}", this.reportScope.ToString())
                    .Replace("{targetPath}", this.targetPath);
            }
        }
        public override string Name => "Garvovex Google DoubleClick For Advertisers Connector";

        public override string HelpUrl => "";

        public override string APIVersion => "v2.8";

        /// <summary>
        /// The OAuth2 setup and all parameters are built before any table is declared, because each
        /// table definition takes the parameter objects it requires or accepts.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts) {
            var sels = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);
            // When the external configuration supplies every OAuth2 value, those credentials and
            // the configured redirect URL are used; otherwise a built-in client ID and secret are
            // decrypted and no redirect URL is passed.
            if (sels.AreAllOAuth2ValuesPresent()) {
                _oauth2Implementation = new GoogleOAuth2Implementation(HostServices.APICallTracker, sels.CLIENT_ID, sels.CLIENT_SECRET, "email profile https://www.googleapis.com/auth/dfareporting https://www.googleapis.com/auth/dfatrafficking", sels.REDIRECT_URL);
            } else {
                // Built-in key
                string key = Encryptor.Decrypt("ENCRYPTED_CLIENT_ID_PLACEHOLDER");
                string secret = Encryptor.Decrypt("ENCRYPTED_CLIENT_SECRET_PLACEHOLDER");
                _oauth2Implementation = new GoogleOAuth2Implementation(HostServices.APICallTracker, key, secret, "email profile https://www.googleapis.com/auth/dfareporting https://www.googleapis.com/auth/dfatrafficking");
            }

            // The helper wraps the implementation so later requests authenticate with a refresh
            // token, which onRequestTable reads from pOAuth2.
            _oauth2APIHelper = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2Implementation);
            pOAuth2 = new ParameterOAuth2Token(_oauth2Implementation);

            pProfileId = new ParameterSimple("profileId") {
                Label = "Profile ID",
                ParameterMode = eInputParameterMode.REQUIRED,
                Type = eInputParameterType.Text
            };

            // A dropdown limited to the eReportScope names and defaulting to ALL; only the Reports
            // table accepts it, where it fills the scope query parameter.
            pReportScope = new ParameterSimple("reportScope") {
                Label = "Report Scope",
                ParameterMode = eInputParameterMode.REQUIRED,
                Type = eInputParameterType.Text,
                UiType = eParameterExUIType.Dropdown,
                DefaultValue = eReportScope.ALL.ToString(),
                AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.APPEND_IF_IN_URL
            }.SetPossibleValues(
                    Enum.GetNames(typeof(eReportScope)));

            pReportId = new ParameterSimple("reportId") {
                Label = "Report ID",
                ParameterMode = eInputParameterMode.REQUIRED,
                Type = eInputParameterType.Text
            };

            pFileId = new ParameterSimple("fileId") {
                Label = "Report File ID",
                ParameterMode = eInputParameterMode.REQUIRED,
                Type = eInputParameterType.Text
            };

            // Only DownloadReportFile writes to this path, and only after a permission check on
            // it.
            pTargetPath = new ParameterSimple("targetPath") {
                Label = "Target Path",
                Notes = $"(e.g. c:\\{CONSTS.ProductName}\\Temp\\TempReport.xlsx.",
                ParameterMode = eInputParameterMode.REQUIRED,
                Type = eInputParameterType.Text
            };

            // Marked as the connection check table; its notes embed the revoke-access URL.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable(GoogleOAuth2Implementation.CheckAuthTable)
                .SetSchema(GoogleOAuth2Implementation.CanAuthTableSchema)
                .AsRequired(pOAuth2)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));
            ts.AddTableDefinition("UserProfiles")
                .AsRequired(pOAuth2)
                .SetNotes("Retrieves a list of user profiles for the authenticated user.");
            // Reports is the only table fetched page by page.
            ts.AddTableDefinition("Reports")
                .AsRequired(pOAuth2, pProfileId)
                .AsOptional(pReportScope)
                .SetNotes("Retrieves a list of reports for the authenticated user.");
            // Sent as a POST with synchronous=true.
            ts.AddTableDefinition("RunReport")
                .AsRequired(pOAuth2, pProfileId, pReportId)
                .SetNotes("Runs a reports and attempts to do so synchronously. If the report run does not finish in time (synchronously), a report "
                    + "file will still be returned and the report is processed asynchronously.");
            ts.AddTableDefinition("ReportFiles")
                .AsRequired(pOAuth2, pProfileId, pReportId)
                .SetNotes("Retrieves a list of files for the specified report.");
            // Declares the need for local write access, which matches the path-permission check
            // made before the file is written.
            ts.AddTableDefinition(DownloadReportFile_TABLE)
                .AsRequired(pOAuth2, pProfileId, pReportId, pFileId, pTargetPath)
                .AddSpecialTableRequirements(eSpecialTableRequirement.LocalPathWriteRequired)
                .SetNotes("Downloads a specific instance of a report file."
                    + "<br /><br />Note that " + CONSTS.ProductName + " must have write access to this location.");
            ts.AddTableDefinition(StreamCSVReportFile_TABLE)
                .AsRequired(pOAuth2, pProfileId, pReportId, pFileId)
                .SetNotes("Streams a specific instance of a CSV report file."
                    + "<br /><br />PLEASE NOTE: This table might have trailing total or other aggregation rows which you may "
                    + "need or want to remove in your application.");
            // Shares its request path with StreamCSVReportFile in onRequestTable but is flagged as
            // raw octet-stream output.
            ts.AddTableDefinition(StreamReportFileAsBinary_TABLE)
                .AsRequired(pOAuth2, pProfileId, pReportId, pFileId)
                .SetIsRaw(TableDefinition.eRawDataType.OCTET_STREAM)
                .SetNotes("Streams a specific instance of a report file as raw bytes.");
        }

        /// <summary>
        /// Values are captured inside the thread-safe validation callback and then used with no
        /// further locking.
        /// </summary>
        public override void onRequestTable(RequestPackage r) {
            var input = new Inputs();
            this.tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () => {
                input.refresh_token = pOAuth2.refresh_token;
                input.profileId = pProfileId.CurrentValue;
                input.reportId = pReportId.CurrentValue;
                input.fileId = pFileId.CurrentValue;
                input.targetPath = pTargetPath.CurrentValue;
                input.reportScope = pReportScope.CurrentValueAsEnum<eReportScope>();
            });
            // A missing refresh token matters only for tables that take the OAuth2 parameter. The
            // user is notified in either case, but CanAuthenticate is let through so it can report
            // the unauthenticated state instead of failing.
            if (String.IsNullOrEmpty(input.refresh_token)
                    && this.tableSet.ContainsTableAndParameter(r.TableName, pOAuth2)) {
                HostServices.AttemptToShowUserBalloon(Name + " not authenticated.");
                if (!r.TableName.EXT_AreSameLetters("CanAuthenticate")) {
                    throw new APIConnectorException($"No refresh_token found for {Name}", this);
                }
            }

            switch (r.TableName) {
                case "CanAuthenticate":
                    // Passes the refresh token, possibly empty, to the implementation's own
                    // authentication check.
                    r.WriteSingle(this._oauth2Implementation.GetAuthCheckTable(input.refresh_token, DataHelper, Logger));
                    break;
                case "UserProfiles":
                    // Needs no parameter values; each item node under DATA/items becomes a row.
                    write("https://www.googleapis.com/dfareporting/v2.8/userprofiles", input, r, xPath: "DATA/items");
                    break;
                case "Reports":
                    // The fixed REPORTS selectors are used so that every page yields the same
                    // columns.
                    var query = new APIQuery(input.replaceTokens("https://www.googleapis.com/dfareporting/v2.8/userprofiles/{profileId}/reports?scope={scope}"));
                    writeLoopedTable(r, input, query, SELS.REPORTS, xpath: "DATA/items");
                    break;
                case "RunReport":
                    // The whole response object at DATA is converted to the table.
                    write(input.replaceTokens("https://www.googleapis.com/dfareporting/v2.8/userprofiles/{profileId}/reports/{reportId}/run?synchronous=true"), input, r, xPath: "DATA", post: true);
                    break;
                case "ReportFiles":
                    write(input.replaceTokens("https://www.googleapis.com/dfareporting/v2.8/userprofiles/{profileId}/reports/{reportId}/files"), input, r, xPath: "DATA/items");
                    break;
                case DownloadReportFile_TABLE:
                    // Nothing is thrown from this branch: any exception's message becomes the
                    // single Status value, and OK is added only after the file has been saved.
                    using (var dt = DataHelper.CreateEmptyDataTable(new[] { "Status" })) {
                        try {
                            // The file resource is fetched only to read its apiUrl, which is where
                            // the content is downloaded from.
                            var reportInfo = input.replaceTokens("https://www.googleapis.com/dfareporting/v2.8/userprofiles/{profileId}/reports/{reportId}/files/{fileId}");
                            var reportInfoEntity = _oauth2APIHelper.GetWithRefreshToken(reportInfo, input.refresh_token, TrackingInfo.Table(r.TableName, "apiUrl Request")).ReadString();
                            var fileLocation = DataHelper.ConvertJsonToXml(reportInfoEntity).SelectSingleNode("//apiUrl").InnerText;
                            // The check comes after the metadata call but before the content
                            // download, so a denied path costs one request and the file is never
                            // written.
                            HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(input.targetPath);
                            var fileData = _oauth2APIHelper.GetWithRefreshToken(fileLocation, input.refresh_token, TrackingInfo.Table(r.TableName, "Content Request")).ReadBytes();
                            // WriteAllBytes creates or overwrites the file at targetPath.
                            File.WriteAllBytes(input.targetPath, fileData);
                            dt.Rows.Add("OK");
                        } catch (Exception ex) {
                            dt.Rows.Add(ex.Message);
                        }
                        r.WriteSingle(dt);
                    }

                    break;
                case StreamReportFileAsBinary_TABLE:
                case StreamCSVReportFile_TABLE:
                    // This is the same metadata lookup as in DownloadReportFile: the file's apiUrl
                    // gives the location of its content.
                    var path = input.replaceTokens("https://www.googleapis.com/dfareporting/v2.8/userprofiles/{profileId}/reports/{reportId}/files/{fileId}");
                    var entity = _oauth2APIHelper.GetWithRefreshToken(path, input.refresh_token, TrackingInfo.Table(r.TableName, "apiUrl Request")).ReadString();
                    var xml = DataHelper.ConvertJsonToXml(entity);
                    var url = xml.SelectSingleNode("//apiUrl").InnerText;
                    // The response is left unread here so the CSV branch can inspect its content
                    // type and then stream the body.
                    var resp = _oauth2APIHelper.MakeRequestWithRefreshToken(
                            eHTTPMethod.GET,
                            url,
                            input.refresh_token,
                            trackingInfo: TrackingInfo.Table(r.TableName, "Content Request"));

                    if (r.TableName.EXT_AreSameLetters(StreamCSVReportFile_TABLE)) {
                        // The content type must equal text/csv exactly; any other value, including
                        // one with a parameter suffix, throws.
                        if (resp.Response.ContentType != "text/csv") {
                            throw new APIConnectorException("It appears you are trying to download a non CSV format report via this table which is not supported.", this);
                        }

                        // Lines are read and discarded up to and including the first one that
                        // starts with Report Fields once trimmed. Everything after it is parsed as
                        // comma-delimited text with a header row.
                        using (var sr = new StreamReader(resp.Response.GetResponseStream())) {
                            // Search until we get to the report content
                            while (!sr.ReadLine().Trim().StartsWith("Report Fields"));
                            using (var dt = DataHelper.ConvertDelimitedFileToDataTable(sr.ReadToEnd(), ",", true, false)) {
                                r.WriteSingle(dt);
                                // This break leaves the switch, so a CSV request never reaches the
                                // raw write below; only StreamReportFileRaw gets there.
                                break;
                            }
                        }
                    }
                    // Reads the whole body and writes it as one raw octet-stream block.
                    r.WriteRAW(resp.ReadBytes(), "application/octet-stream", false);
                    break;
                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }

        /// <summary>
        /// Requests pages until the response has no nextPageToken, a page has no items, or the user
        /// cancels. Each page is written as its own chunk with r.Write, and q is reused so only
        /// pageToken changes between requests.
        /// </summary>
        private void writeLoopedTable(RequestPackage r, Inputs i, APIQuery q, IList<Selector> sels, string xpath) {
            var url = q.GetUrl();
            int itemsWrote = 0;
            while (url != null) {
                var entity = _oauth2APIHelper.GetWithRefreshToken(url, i.refresh_token, TrackingInfo.Table(r.TableName, null)).ReadString();
                var xml = DataHelper.ConvertJsonToXml(entity);
                // totalItems may be absent, in which case progress shows only a running count.
                var totalItems = xml.SelectSingleNode("DATA/totalItems").EXT_ParseInnerTextAsInt();

                // Get items
                var items = xml.SelectNodes(xpath);
                if (items.Count == 0) {
                    // No point in going further if we haven't got any items
                    break;
                }
                // Example: with totalItems 250 and pages of 100, 100 and 50 items, progress reads
                // 100, 200 and then 250 of 250.
                itemsWrote += items.Count;
                if (totalItems != null) {
                    r.Progress.Set((int)totalItems, itemsWrote, $"Retrieved {itemsWrote} of {totalItems} items.");
                } else {
                    r.Progress.Set(0, 0, $"Retrieved {itemsWrote} items.");
                }
                
                using (var dt = DataHelper.ConvertToDataTable(items, sels)) {
                    r.Write(dt);
                }
                // Cancellation is checked only after a page has been written, so the page already
                // fetched is always delivered.
                if (r.Progress.Cancelled) {
                    break;
                }

                var nextPageTokenNode = xml.SelectSingleNode("DATA/nextPageToken");
                if (nextPageTokenNode != null) {
                    // Sets the token on the same query object and rebuilds the URL for the next
                    // request.
                    url = q.SetQueryParam("pageToken", nextPageTokenNode.InnerText).GetUrl();
                } else {
                    url = null;
                }
            }
        }

        /// <summary>
        /// Issues a single request, GET by default or POST when post is set. It then turns every
        /// node matched by xPath into rows, without a selector list.
        /// </summary>
        private void write(string url, Inputs i, RequestPackage r, string xPath, bool post = false) {
            var entity = "";
            if (!post) {
                entity = _oauth2APIHelper.GetWithRefreshToken(url, i.refresh_token, TrackingInfo.Table(r.TableName)).ReadString();
            } else {
                // The POST carries a body of a single space and no additional headers.
                entity = _oauth2APIHelper.MakeRequestWithRefreshToken(eHTTPMethod.POST, url, i.refresh_token, entityBody: " ", additionalHeaders: null, trackingInfo: TrackingInfo.Table(r.TableName)).ReadString();
            }
            var xml = DataHelper.ConvertJsonToXml(entity);
            var items = xml.SelectNodes(xPath);
            using (var dt = DataHelper.ConvertToDataTable(items)) {
                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Combines the implementation's OAuth URLs with the API root, adding the root only if it
        /// is not already listed.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions() {
            return new SimpleRequiredPermissionsList(this._oauth2Implementation
                .GetOAuthUrls()
                .ToArray())
                .AddIfNotPresent(URL_ROOT);
        }

        /// <summary>
        /// Also embedded in the CanAuthenticate table notes.
        /// </summary>
        public override string GetRevokeAccessURL() {
            return GoogleOAuth2Implementation.OAUTH_REVOKE_URL;
        }

        public override IEnumerable<UsefulLink> GetAPIChangeLog() {
            return UsefulLink.Single("DCM/DFA Reporting and Trafficking API - Release Notes", "https://developers.google.com/doubleclick-advertisers/reporting/rel_notes");
        }

        public override IEnumerable<UsefulLink> GetAPIDocs() {
            return UsefulLink.Single("DCM/DFA Reporting and Trafficking API", "https://developers.google.com/doubleclick-advertisers/reporting/");
        }

        /// <summary>
        /// Returns two links, each with an empty third argument.
        /// </summary>
        public override IEnumerable<UsefulLink> GetAPITermsOfUse() {
            return new List<UsefulLink>() {
                new UsefulLink("DCM/DFA Reporting and Trafficking API", "https://developers.google.com/doubleclick-advertisers/reporting/dfaTermsOfService", ""),
                new UsefulLink("Google APIs Terms of Service", "https://developers.google.com/terms/", "")
            };
        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage() {
            return UsefulLink.Single("Ads Status Dashboard", "https://ads.google.com/status");
        }

        public override string GetRSSFeedForAPI() {
            return "http://feeds.feedburner.com/blogspot/JnFNG";
        }

        public override ePriceBand GetPriceBand() {
            return ePriceBand.PREMIUM;
        }
    }
}
