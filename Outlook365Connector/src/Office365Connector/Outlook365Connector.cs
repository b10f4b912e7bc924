/*
 * Exposes Microsoft Graph data (signed-in profile, mail, mail folders, attachments, calendar
 * events, contacts and users) as named tables for a host connector framework. PopulateTableSet
 * builds the OAuth2 handler and HTTP helper from host configuration, creates the input parameters
 * and registers each table with its required and optional parameters. It must run before
 * onRequestTable, which reads those parameter fields and the helper. onRequestTable copies the
 * current parameter values into an Inputs snapshot, stops unauthenticated requests except the auth
 * check, and WriteTable builds a URL per table name. Most tables then go through WritePagedTable,
 * which follows next-page links and trims rows to a cap; MyProfile uses the single request in
 * WriteSimpleTable.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using Outlook365Connector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

// Please see API spec at https://graph.microsoft.com/v1.0/$metadata

namespace Office365Connector
{
    /// <summary>
    /// Overrides the framework base for metadata, table setup, request handling, extra date fields,
    /// permissions and reference links.
    /// </summary>
    public class Outlook365Connector : APIConnectorInterfaces.APIConnectorBase
    {
        /// <summary>
        /// Only the default of the Max Results parameter, not the page size. The $top=100 literals
        /// in WriteTable set the page size separately.
        /// </summary>
        private readonly int DEFAULT_MAX_RESULTS = 100; // Max results to initially show.. If more than this, leave it to user to input more
        /// <summary>
        /// Prefix of every request URL built in WriteTable, and also added to the permission list
        /// in GetRequiredPermissions.
        /// </summary>
        private static readonly string API_URL_ROOT = "https://graph.microsoft.com/v1.0";

        #region APIVersion, NeedCache, Name, HelpURL
        public override string APIVersion { get { return "v1.0"; } }
        public override bool NeedCache { get { return false; } }
        public override string Name { get { return "Garvovex Outlook 365 Connector"; } }
        public override string HelpUrl { get { return ""; } }
        #endregion

        #region Input Parameters

        /// <summary>
        /// These parameter fields are assigned only in PopulateTableSet and read in onRequestTable,
        /// so they are null until table setup has run.
        /// </summary>
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pMaxResults;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pMessageId;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pSearch;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pFolderID;

        /// <summary>
        /// Built from _oauth2 in PopulateTableSet, so the token it stores belongs to the same
        /// handler that _httpAPI uses.
        /// </summary>
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterOAuth2Token pOauthToken;


        #endregion

        #region Define Tables

        /// <summary>
        /// OtherData is registered with notes only. WriteTable has no case for it, so requesting it
        /// reaches the default branch and throws an unsupported-table exception.
        /// </summary>
        private static readonly System.Collections.Generic.IEnumerable<string> notImplementedTableNames = new List<string> { "OtherData" };

        /// <summary>
        /// GetAdditionalFields matches column names against this list exactly and case-sensitively,
        /// so entries must equal the column names the selectors produce.
        /// </summary>
        static readonly IList<string> DATE_COLS = new List<string>()
            { "start_dateTime", "end_dateTime", "createdDateTime", "receivedDateTime", "sentDateTime", "lastModifiedDateTime", "birthday"};


        /// <summary>
        /// Both are set in PopulateTableSet. GetRequiredPermissions and the request paths
        /// dereference them, so they need table setup to have run first.
        /// </summary>
        private APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.IOAuth2ImplementationRefreshToken _oauth2;
        private APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.IOAuth2WithRefreshTokenAPIHelper _httpAPI;

        protected override void PopulateTableSet(TableSet ts)
        {
            #region oauth2 Handler shenanigans
            // Credentials come from the ClientID and ClientSecret elements of the external config
            // when it exists. The ?. leaves a value null, instead of throwing, when an element is
            // missing. Without external config, the built-in encrypted values are decrypted
            // through the host Encryptor.
            string oauth_secret = "";
            string oauth_client = "";
            if (this.HostServices.Environment.ExternalConfig != null)
            {
                oauth_client = this.HostServices.Environment.ExternalConfig["ClientID"]?.InnerText;
                oauth_secret = this.HostServices.Environment.ExternalConfig["ClientSecret"]?.InnerText;
            }
            else
            {
                oauth_client = HostServices.Encryptor.Decrypt("ENCRYPTED_CLIENT_ID_PLACEHOLDER");
                oauth_secret = HostServices.Encryptor.Decrypt("ENCRYPTED_CLIENT_SECRET_PLACEHOLDER");
            }

            // The scope string includes offline_access so that a refresh token is issued, plus
            // read scopes for calendars, contacts, files, mail and users. GetRequiredPermissions
            // also reads this handler's OAuth URLs.
            _oauth2 = new APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations.MSGraphOAuth2Implementation(Logger, HostServices.APICallTracker, oauth_client, oauth_secret,
                    APIConnectorInterfaces.CONSTS.GARVOVEX_REDIRECT_URL_v2, "offline_access calendars.read calendars.read.shared contacts.read contacts.read.shared files.read files.read.all mail.read mail.read.shared user.read user.readbasic.all");

            // Every Graph request goes through this helper, which turns the stored refresh token
            // into an access token for each call.
            _httpAPI = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2);
            pOauthToken = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterOAuth2Token((APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.IOAuth2Implementation)(_oauth2));
            #endregion


            #region input parameters
            // Minimum 1 with a default of 100. CurrentValueAsInt yields an int? that ends up in
            // Inputs.maxResults.
            pMaxResults = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("maxResults")
            {
                Label = "Max Results",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Integer,
                Minimum = 1,
                DefaultValue = DEFAULT_MAX_RESULTS.ToString(),
            };

            // Declared optional, but the Attachments table registers it with AsRequired. The value
            // is placed directly into the attachments URL path.
            pMessageId = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("messageID")
            {
                Label = "Message ID",
                Notes = "Email ID from Mail table",
                ParameterMode = eInputParameterMode.Optional, // to enable dependent tables for select from
                Type = eInputParameterType.String,
            };

            // Only the Mail table takes this. WriteTable URL-encodes it into a $search query
            // option.
            pSearch = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("query")
            {
                Label = "Search Query",
                Notes = "Use the search query parameter to restrict the results of a request to match a search criterion. If you do a search on messages and specify only a value, the search is carried out on the default search properties of from, subject, and body. A search request returns up to 250 results.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String
            };

            // Mail uses it to read one folder's messages; MailFolders uses it to list that
            // folder's child folders instead of the top-level folders.
            pFolderID = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("folderID")
            {
                Label = "Folder ID",
                Notes = "You can use a folderId value from the MailFolders table or one of the well known values: Inbox, Drafts, SentItems, or DeletedItems.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String
            };

            #endregion

            // The framework checks the "authenticated" column for "true" and reads
            // "error_message". These names must match the columns WriteAuthCheckTable writes.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .AsRequired(pOauthToken)
                .SetNotes(APIConnectorInterfaces.CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            ts.AddTableDefinition("MyProfile")
                .AsRequired(pOauthToken)
                .SetNotes("Retrieve profile of the signed-in user.");

            ts.AddTableDefinition("MailFolders")
                .AsRequired(pOauthToken)
                .AsOptional(pFolderID)
                .SetNotes("Retrieve a list of folders in a user's mailbox, such as Inbox, Drafts, and Sent Items.");

            ts.AddTableDefinition("Mail")
                .AsRequired(pOauthToken)
                .AsOptional(pFolderID, pMaxResults, pSearch)
                .SetNotes("Retrieve a list of messages from Outlook mail.");

            ts.AddTableDefinition("Attachments")
               .AsRequired(pOauthToken)
               .AsRequired(pMessageId)
               .SetNotes("Read the properties and relationships of an attachment, attached to an event or message.");

            ts.AddTableDefinition("Calendar")
                .AsRequired(pOauthToken)
                .AsOptional(pMaxResults)
                .SetNotes("Retrieve a list of events in a calendar. The list contains single instance meetings and series masters.");

            ts.AddTableDefinition("Contacts")
                .AsRequired(pOauthToken)
                .AsOptional(pMaxResults)
                .SetNotes("Retrieve a list of contacts.");

            ts.AddTableDefinition("Users")
                .AsRequired(pOauthToken)
                .AsOptional(pMaxResults)
                .SetNotes("Retrieve a list of users.");

            // No token parameter here, so the authentication guard in onRequestTable skips this
            // table and the request reaches WriteTable's default branch.
            ts.AddTableDefinition("OtherData")
                .SetNotes("Please contact us if you have specific requirements.");
        }
        #endregion

        /// <summary>
        /// Per-request snapshot of parameter values. After the validation callback, the rest of the
        /// request works from this copy rather than from the shared parameter fields.
        /// </summary>
        class Inputs
        {
            internal string refresh_token;
            internal int? maxResults;
            internal string messageId;
            internal string searchQuery;
            internal string folderId;
        }

        #region GetDataTable
        public override void onRequestTable(RequestPackage rp)
        {
            Inputs inputs = new Inputs();


            // Values are copied inside the callback passed to the thread-safe validation. This
            // keeps the snapshot consistent with the validation it just ran.
            this.tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(rp, () =>
            {
                inputs.refresh_token = pOauthToken.refresh_token;
                inputs.maxResults = pMaxResults.CurrentValueAsInt();
                inputs.messageId = pMessageId.CurrentValue;
                inputs.folderId = pFolderID.CurrentValue;
                inputs.searchQuery = pSearch.CurrentValue;
            }
            );


            // Applies only to tables registered with the token parameter. CanAuthenticate still
            // continues to WriteTable, so it reports a "false" row instead of an exception.
            if ((string.IsNullOrEmpty(inputs.refresh_token)) && (this.tableSet.ContainsTableAndParameter(rp.TableName, pOauthToken)))
            {
                HostServices.AttemptToShowUserBalloon(string.Format("{0} not authenticated.", this.Name));
                // Allow authentication table to run... all else fail
                if (!rp.TableName.EXT_AreSameLetters("CanAuthenticate", true))
                    throw new APIConnectorInterfaces.Exceptions.APIConnectorException(string.Format("No refresh_token found for {0}", this.Name));
            }


            WriteTable(rp, rp.TableName, inputs);
        }
        #endregion

        private void WriteTable(RequestPackage rp, string tableName, Inputs i)
        {
            // Case-sensitive string switch, so table names must match the names given to
            // AddTableDefinition exactly.
            switch (tableName.ToString())
            {
                case "CanAuthenticate":
                    WriteAuthCheckTable(rp, i);
                    break;

                case "Mail":
                    string url;
                    // A blank folderId reads messages across the mailbox. Otherwise the value is
                    // placed in the path, so a folder id or a well-known name such as Inbox both
                    // work.
                    if (string.IsNullOrWhiteSpace(i.folderId))
                        url = $"{API_URL_ROOT}/me/messages";
                    else
                        url = $"{API_URL_ROOT}/me/mailFolders/{i.folderId}/messages";

                    // The search option is added before $top, so sep then returns "&". With query
                    // abc the result is /me/messages?$search=abc&$top=100, and WritePagedTable
                    // appends &$count=true.
                    if (!string.IsNullOrEmpty(i.searchQuery))
                        url += $"?$search={APIConnectorInterfaces.Helpers.Web.UrlEncode(i.searchQuery)}";

                    // $top sets only the page size. The Max Results cap is enforced by the
                    // trimming in WritePagedTable.
                    url += sep(url) + "$top=100";
                    WritePagedTable(url, rp, i.refresh_token, i.maxResults, SELS.Message, "value");
                    break;

                case "MailFolders":
                    string url2;
                    if (string.IsNullOrEmpty(i.folderId))
                        url2 = $"{API_URL_ROOT}/me/mailFolders";
                    else
                        url2 = $"{API_URL_ROOT}/me/mailFolders/{i.folderId}/childFolders";

                    // Passes no cap, so every folder on every page is read.
                    WritePagedTable(url2, rp, i.refresh_token, null, SELS.MailFolder, "value");
                    break;

                case "Attachments":
                    // No cap is passed, so all attachments of the message are read.
                    String url_att = $"{API_URL_ROOT}/me/messages/{i.messageId}/attachments/";
                    WritePagedTable(url_att, rp, i.refresh_token, null, SELS.Attachment, "value");
                    break;

                case "MyProfile":
                    string url_profile = $"{API_URL_ROOT}/me/";
                    // nodeXPath is null, so the XPath is just DATA and the whole response root
                    // becomes one row.
                    WriteSimpleTable(url_profile, rp, i, SELS.UserProfile, null);
                    break;

                case "Calendar":
                    string urlCalendar = $"{API_URL_ROOT}/me/calendar/events";
                    urlCalendar += sep(urlCalendar) + "$top=100";
                    WritePagedTable(urlCalendar, rp, i.refresh_token, i.maxResults, SELS.Event, "value");
                    break;

                case "Contacts":
                    string urlContacts = $"{API_URL_ROOT}/me/contacts";
                    urlContacts += sep(urlContacts) + "$top=100";
                    WritePagedTable(urlContacts, rp, i.refresh_token, i.maxResults, SELS.Contact, "value");
                    break;

                case "Users":
                    string urlContacts2 = $"{API_URL_ROOT}/users";
                    urlContacts2 += sep(urlContacts2) + "$top=100";
                    WritePagedTable(urlContacts2, rp, i.refresh_token, i.maxResults, SELS.User, "value");
                    break;

                default:
#pragma warning disable CS0612, CS0618
                    throw new APIConnectorInterfaces.Exceptions.APIConnectorUnsupportedTableException((APIConnectorInterfaces.Interfaces.Connector_Interfaces.IAPIConnector)this, tableName.ToString());
#pragma warning restore CS0612, CS0618
            }
        }



        /// <summary>
        /// Always writes exactly one row. Token failures are caught and reported as "false" with
        /// the exception message rather than thrown.
        /// </summary>
        private void WriteAuthCheckTable(APIConnectorInterfaces.RequestPackage r, Inputs inputs)
        {
            using (DataTable dt = new DataTable())
            {
                dt.Columns.Add("authenticated");
                dt.Columns.Add("error_message");

                if (string.IsNullOrEmpty(inputs.refresh_token))
                {
                    dt.Rows.Add("false", "No refresh_token found.");
                }
                else
                {
                    DateTime startAt = DateTime.Now;
                    try
                    {
                        // An empty access token from the helper counts as failure, just like an
                        // exception does.
                        string access_token = this._httpAPI.GetCurrentToken(inputs.refresh_token, true).AccessToken;
                        TrackAPICall(startAt, APIConnectorInterfaces.Interfaces.Connector_Services.TrackingInfo.Table(r.TableName));
                        if (!string.IsNullOrEmpty(access_token))
                        {
                            dt.Rows.Add("true", "NA");
                        }
                        else
                        {
                            dt.Rows.Add("false", "Can't retrieve token for refresh_token");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The call is tracked in the failure path too, so failed attempts are
                        // counted as well.
                        HostServices.APICallTracker.TrackAPICall(startAt, APIConnectorInterfaces.Interfaces.Connector_Services.TrackingInfo.Table(r.TableName));
                        dt.Rows.Add("false", ex.Message);
                    }
                }

                r.WriteSingle(dt);
            }
        }


        /// <summary>
        /// For a listed column holding an ISO-style value, characters 1 to 10 are the date,
        /// position 11 is the T, and 12 to 19 are the time. That is why left(...,10) and
        /// mid(...,12,8) are used, with 1-based positions. Other columns return null, meaning no
        /// extra fields.
        /// </summary>
        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {
            if (DATE_COLS.Contains(columnName))
                return new string[] {
                            APIConnectorInterfaces.GetAdditionalFieldsHelper.Timestamp($"left({columnName}, 10) & ' ' & mid({columnName}, 12, 8)", "YYYY-MM-DD hh:mm:ss", qualifier, columnName),
                            APIConnectorInterfaces.GetAdditionalFieldsHelper.Date($"left({columnName}, 10)", "YYYY-MM-DD", qualifier, columnName),
                            APIConnectorInterfaces.GetAdditionalFieldsHelper.Time($"mid({columnName}, 12, 8)", "hh:mm:ss", qualifier, columnName)
                        };

            return null;
        }



        /// <summary>
        /// Joins the non-null parts with slashes. ("DATA", "value") gives DATA/value, and ("DATA",
        /// null) gives DATA.
        /// </summary>
        private string buildXPath(string baseDATA, string nodeXPath, string subNodeXpath = null)
        {
            return baseDATA + (nodeXPath == null ? "" : ("/" + nodeXPath)) + (subNodeXpath == null ? "" : ("/" + subNodeXpath));
        }

        /// <summary>
        /// Returns "?" for the first query option and "&amp;" afterwards, judged only by whether a
        /// "?" is already in the URL.
        /// </summary>
        static string sep(string url)
        {
            if (!url.Contains("?")) return "?";
            return "&";
        }

        /// <summary>
        /// Makes one GET and converts the JSON into XML rooted at DATA. The nodes at the XPath are
        /// mapped by the selectors into a single DataTable, written with WriteSingle.
        /// </summary>
        private void WriteSimpleTable(string url, APIConnectorInterfaces.RequestPackage r, Inputs inputs,
                                            List<APIConnectorInterfaces.Tables_and_Data.Sels.Selector> selectors,
                                            string nodeXPath,
                                            string subNodeXpath = null)
        {
            string XPath = buildXPath("DATA", nodeXPath, subNodeXpath);
            string jsonResponse = this._httpAPI.GetWithRefreshToken(url, inputs.refresh_token, APIConnectorInterfaces.Interfaces.Connector_Services.TrackingInfo.Table(r.TableName)).ReadString();
            XmlDocument x = DataHelper.ConvertJsonToXml(jsonResponse);
            XmlNodeList nodes = x.SelectNodes(XPath);
            if (nodes == null)
            {
                throw new APIConnectorException($"Null nodes collection returned for table {r.TableName}.");
            }
            using (DataTable dt = DataHelper.ConvertToDataTable(nodes, selectors))
            {
                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Write out a paged table
        /// </summary>
        private void WritePagedTable(string startUrl, RequestPackage rp, string refresh_token, int? maxResults, List<Selector> selectors, string nodeXPath, string subNodeXpath = null)
        {
            // $count=true asks the service for a total, which is read only on page 1 from the
            // odata.count attribute of DATA.
            startUrl += sep(startUrl) + $"$count=true";
            string XPath = buildXPath("DATA", nodeXPath, subNodeXpath);
            int numpage = 0;
            int rowsread = 0;
            string url = startUrl;
            // XCount is the row cap and progress total; 0 means no cap. Count 250 with maxResults
            // 100 gives 100. A missing count (TryParse leaves 0) with maxResults 100 gives 100.
            // Count 250 with no maxResults gives 250.
            int XCount = 0;
            while (true)
            {
                numpage++;
                var trackingInfo = APIConnectorInterfaces.Interfaces.Connector_Services.TrackingInfo.TableAndPage(rp.TableName, numpage);
                string jsonResponse = this._httpAPI.GetWithRefreshToken(url, refresh_token, trackingInfo).ReadString();
                // Checked after the request returns, so a page fetched during cancellation is
                // dropped without being written.
                if (rp.Progress.Cancelled) break; // bail out if task cancelled

                XmlDocument doc = DataHelper.ConvertJsonToXml(jsonResponse);
                if (numpage == 1)
                {
                    int.TryParse(doc.SelectSingleNode("DATA")?.Attributes["odata.count"]?.Value, out XCount);
                    if (XCount > 0 && maxResults != null)
                        XCount = (new int[] { XCount, maxResults.Value }).Min();
                    else if (maxResults != null)
                        XCount = maxResults.Value;
                }
                var nodes = doc.SelectNodes(XPath).Cast<XmlNode>();
                if (nodes == null)
                {
                    throw new APIConnectorException($"Null nodes collection returned for table {rp.TableName} on page {numpage}.");
                }

                // Trims the last page to the cap. With XCount 150 and pages of 100 rows, page 2
                // has 100 + 100 > 150, so only 150 − 100 = 50 rows are kept.
                if (XCount > 0 && (nodes.Count() + rowsread) > XCount)
                {
                    int remaining = XCount - rowsread;
                    nodes = nodes.Take(remaining);
                }

                rowsread += nodes.Count();

                using (DataTable dt = DataHelper.ConvertToDataTable(nodes, selectors))
                {
                    // Write, not WriteSingle, so each page is appended to the same output table.
                    rp.Write(dt);
                }

                if (XCount > 0)
                {
                    // With a known total, progress shows rows read against XCount. Otherwise zeros
                    // are passed and only the running count is reported.
                    rp.Progress.Set(XCount, rowsread, $"Retrieved {rowsread} of {XCount} results.");
                }
                else
                {
                    rp.Progress.Set(0, 0, $"Retrieved {rowsread} results.");
                }

                // if finished or cancelled return
                var nextLink = doc.SelectSingleNode("DATA/@odata.nextLink");
                // Stops when there is no next link, on cancellation, or once maxResults rows are
                // read. The next link is a full URL with its own query options, so it replaces url
                // instead of being extended with sep.
                if (nextLink == null || rp.Progress.Cancelled || ((maxResults != null) && (rowsread >= maxResults)))
                {
                    break;
                }
                else
                {
                    url = nextLink.InnerText;
                }
            }
        }

        /// <summary>
        /// Allows the distinct OAuth URLs of the handler plus the API root. _oauth2 must already
        /// exist, so this needs PopulateTableSet to have run.
        /// </summary>
        public override APIConnectorInterfaces.Interfaces.Connector_Interfaces.IRequiredPermissions GetRequiredPermissions()
        {
            return new APIConnectorInterfaces.Interfaces.Connector_Interfaces.SimpleRequiredPermissionsList(_oauth2.GetOAuthUrls().Distinct().ToArray())
                .AddIfNotPresent(API_URL_ROOT);
        }

        public override APIConnectorInterfaces.Interfaces.Connector_Interfaces.ePriceBand GetPriceBand() { return APIConnectorInterfaces.Interfaces.Connector_Interfaces.ePriceBand.Premium; }


        public override IEnumerable<UsefulLink> GetAPIStatusPage() { return UsefulLink.Single("Office 365 Service health", "https://portal.office.com/servicestatus"); }
        /// <summary>
        /// Fixed reference links shown by the host: mail, calendar, contact, and people and users
        /// documentation.
        /// </summary>
        public override IEnumerable<UsefulLink> GetAPIDocs() { return new List<UsefulLink>() { new UsefulLink("Mail API docs", "https://developer.microsoft.com/en-us/graph/docs/api-reference/v1.0/resources/mail_api_overview"), new UsefulLink("Calendar API docs", "https://developer.microsoft.com/en-us/graph/docs/api-reference/v1.0/resources/calendar"), new UsefulLink("Contact API docs", "https://developer.microsoft.com/en-us/graph/docs/api-reference/v1.0/resources/contact"), new UsefulLink("People and Users API docs", "https://developer.microsoft.com/en-us/graph/docs/api-reference/v1.0/resources/social_overview") }; }
        public override IEnumerable<UsefulLink> GetAPIChangeLog() { return UsefulLink.Single("Changelog", "https://developer.microsoft.com/en-us/graph/docs/concepts/changelog"); }
        public override IEnumerable<UsefulLink> GetAPITermsOfUse() { return UsefulLink.Single("Microsoft Developer Services Agreement", "https://msdn.microsoft.com/en-US/cc300389"); }

    }
}
