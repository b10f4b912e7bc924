/*
 * Exposes an IMAP mailbox as a set of read-only tables: folders, messages in a folder, one
 * message's headers and attachments, and single attachments saved to a file or streamed as text or
 * bytes. PopulateTableSet declares the parameters and tables once, and onRequestTable copies the
 * current parameter values into a per-request Inputs object and dispatches on the table name. Each
 * handler opens its own Rebex Imap connection through Connect, selects a folder through
 * SelectFolder and disposes the connection when done. MessagesInFolder streams messages through
 * GetMessages into ProcessMessage, which reuses cached rows keyed by server, user, folder and UID,
 * or builds them with PopulateEmail and CreateRow, and writes them in batches. For Gmail a second
 * connection on the same folder fetches Gmail ids with raw FETCH commands.
 */
namespace MailboxIMAPConnector
{
    using APIConnectorInterfaces;
    using APIConnectorInterfaces.Exceptions;
    using APIConnectorInterfaces.Helpers;
    using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
    using APIConnectorInterfaces.Tables_and_Data.Parameters;
    using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
    using Rebex;
    using Rebex.Mail;
    using Rebex.Mime;
    using Rebex.Mime.Headers;
    using Rebex.Net;
    using Rebex.Security.Certificates;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using APIConnectorInterfaces.Interfaces.Connector_Services;
    using APIConnectorInterfaces.Tables_and_Data;
    using Mail = Rebex.Mail;

    /// <summary>
    /// Connector over IMAP. The parameter fields are shared by all requests, so onRequestTable
    /// reads them only inside the table set's thread-safe validation callback and works from the
    /// Inputs copy afterwards.
    /// </summary>
    public class MailboxIMAPConnector : APIConnectorBase, IUseNonStandardHTTPCalls, IAmAnInterfaceWhichCanBeAppliedToAConnector
    {
        /// <summary>
        /// The column names must match the keys CreateRow writes. The Gmail list is the plain list
        /// with gmailMessageId, gmailThreadId and gmailLabels inserted before Status. GetColumns
        /// picks one of the two lists, and both the table definition and the DataTable are built
        /// from that choice.
        /// </summary>
        public static readonly string[] ColsWithGmailIds = { "id", "UID", "inReplyTo", "folder", "to", "cc", "bcc", "from", "subject", "sentLocalTime", "sentOriginalTime", "sentUniversalTime", "text", "html", "size", "flags", "seen", "attachments", "gmailMessageId", "gmailThreadId", "gmailLabels", "Status" };
        public static readonly string[] Cols = { "id", "UID", "inReplyTo", "folder", "to", "cc", "bcc", "from", "subject", "sentLocalTime", "sentOriginalTime", "sentUniversalTime", "text", "html", "size", "flags", "seen", "attachments", "Status" };
        /// <summary>
        /// Tag passed to ExtraInfo.Create with every tracked call, paired with the operation name
        /// such as Connect, Login or Search.
        /// </summary>
        private const string TrackKey = "IMAP";
        private const string Inbox = "Inbox";
        /// <summary>
        /// This value has two roles. It is written to the Status column of failed rows, and
        /// SafeGetGmailIds returns it in place of a Gmail value so that PopulateEmail can detect
        /// the failure by comparison.
        /// </summary>
        private const string Error = "ERROR";
        /// <summary>
        /// ProcessMessage writes and clears the DataTable each time it reaches this many rows.
        /// </summary>
        private const int MessagesInFolderBatchSize = 50;
        /// <summary>
        /// This cap is used in four places: as the MaxNoEmails maximum, in the table notes, in
        /// GetMessageCount and in ProcessMessage's stop check.
        /// </summary>
        private const int MaxEmailsIntegrated = 100000;
        private static readonly string DateFormatString = CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING;
        /// <summary>
        /// One shared type description for the three sent-time columns. CreateRow formats those
        /// columns with the same DateFormatString, so the declared format matches the strings
        /// written.
        /// </summary>
        private static readonly DataTypeInfo DateDataTypeInfo = new DataTypeInfo { DataType = eDataType.DateTimeString, DateFormat = DateFormatString };
        /// <summary>
        /// GetAdditionalFields also looks columns up here, so only these three columns get extra
        /// timestamp, date and time fields.
        /// </summary>
        private static readonly Dictionary<string, DataTypeInfo> ColToDataTypeInfo = new Dictionary<string, DataTypeInfo>()
                                                                                    {
                                                                                        { "sentLocalTime", DateDataTypeInfo },
                                                                                        { "sentOriginalTime", DateDataTypeInfo },
                                                                                        { "sentUniversalTime", DateDataTypeInfo },
                                                                                    };
        /// <summary>
        /// Standard IMAP ports, plain and implicit TLS; DefaultPort chooses between them.
        /// </summary>
        private static readonly int defaultPort = 143;
        private static readonly int defaultPortIntegrated = 993;
        /// <summary>
        /// A single static instance whose ParseSingleValue and ParseValues methods are passed to
        /// SafeGetGmailIds as parsers.
        /// </summary>
        private static readonly GmailImapExtensions _gmailImapExtensions = new GmailImapExtensions();

        /// <summary>
        /// Integrated use defaults to the TLS port because SSL defaults to on there.
        /// </summary>
        private int DefaultPort => this.HostServices.Environment.IsRunningIntegratedInSense ? defaultPortIntegrated : defaultPort;
        /// <summary>
        /// Created in PopulateTableSet and reused by every request; each CurrentValue is refreshed
        /// per request inside the validation callback in onRequestTable.
        /// </summary>
        private ParameterSimple pUser;
        private ParameterSimple pPwd;
        private ParameterSimple pPort;
        private ParameterSimple pServer;
        private ParameterSimple pSSL;
        private ParameterSimple pMaxEmails;
        private ParameterSimple pSince;
        private ParameterSimple pBefore;
        private ParameterSimple pSearch;
        private ParameterSimple pFolder;
        private ParameterSimple pMessageId;
        private ParameterSimple pTargetPath;
        private ParameterSimple pAttachmentFileName;
        private ParameterSimple pIgnoreClientCertificateErrors;

        public override string Name => "Garvovex Mailbox IMAP Connector";

        /// <summary>
        /// Returns true; ProcessMessage reads and writes this.Cache for per-message entries.
        /// </summary>
        public override bool NeedCache => true;

        public override string HelpUrl => ConvertHelpIdToURL("helpid:MailboxIMAP_connector");

        /// <summary>
        /// Builds every parameter first, then the table definitions that reference them. When
        /// integrated, only server, user and password form the connection set, so SSL, port and the
        /// certificate option are not offered. The port then falls back to DefaultPort through
        /// CurrentValueAsInt.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            // The wrapper is used here only for its AllowLocalHostAccess flag.
            var externalConfig = new ExternalConfigWrapper(this.HostServices.Environment.ExternalConfig);

            this.pServer = new ParameterSimple("Server")
                               {
                                   Label = this.HostServices.Environment.IsRunningIntegratedInSense ? $"Server (port={this.DefaultPort})" : "Server",
                                   ParameterMode = eInputParameterMode.Required,
                                   Type = eInputParameterType.String,
                                   IsConnectionParam = true
                               };
            // Localhost server names are rejected whenever integrated, and outside integration
            // unless the external config allows localhost access.
            if (this.HostServices.Environment.IsRunningIntegratedInSense || !externalConfig.AllowLocalHostAccess)
            {
                this.pServer.AddValidationRule(new BlockLocalhostNameValidationRule());
            }

            this.pSSL = new ParameterSimple("SSL")
                            {
                                Label = "Use SSL",
                                ParameterMode = eInputParameterMode.Required,
                                Type = eInputParameterType.Boolean,
                                DefaultValue = this.HostServices.Environment.IsRunningIntegratedInSense ? bool.TrueString : bool.FalseString,
                                IsConnectionParam = true
                            };
            this.pPort = new ParameterSimple("Port")
                             {
                                 Label = "Port",
                                 ParameterMode = eInputParameterMode.Required,
                                 Type = eInputParameterType.Integer,
                                 DefaultValue = this.DefaultPort.ToString(),
                                 AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Never,
                                 IsConnectionParam = true
                             };
            this.pUser = new ParameterSimple("Username")
                             {
                                 Label = "Username",
                                 ParameterMode = eInputParameterMode.Required,
                                 Type = eInputParameterType.String, 
                                 IsConnectionParam = true
                             };
            this.pPwd = new ParameterSimple("Password")
                            {
                                Label = "Password",
                                ParameterMode = eInputParameterMode.Required,
                                Type = eInputParameterType.String,
                                UiType = eParameterExUIType.SensitiveData,
                                Encrypted = true,
                                IsConnectionParam = true
                            };
            this.pIgnoreClientCertificateErrors = new ParameterSimple("ignoreClientCertificateErrors")
                                                      {
                                                          Label = "Allow Self Signed Client Certificate",
                                                          DefaultValue = bool.FalseString,
                                                          ParameterMode = eInputParameterMode.Required,
                                                          Type = eInputParameterType.Boolean,
                                                          Notes = "You might wish to check this if you are receiving an 'The remote certificate is invalid according to the validation procedure' error or other certificate related error as long as you are sure you are connecting with the correct server.",
                                                          IsConnectionParam = true
                                                      };
            // Blank gives null, which GetMessageCount and ProcessMessage treat as no user limit.
            // Minimum 1 rules out a zero limit.
            this.pMaxEmails = new ParameterSimple("MaxNoEmails")
            {
                Label = "Max Number Of Emails",
                Notes = "Leave blank to return all emails.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Integer,
                Minimum = 1,
                AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Never,
            };
            // When integrated a hard maximum is added and the note is changed, because
            // MaxEmailsIntegrated caps the results anyway.
            if (this.HostServices.Environment.IsRunningIntegratedInSense)
            {
                this.pMaxEmails.Notes = $"Leave blank to return up to {MaxEmailsIntegrated} emails.";
                this.pMaxEmails.Maximum = MaxEmailsIntegrated;
            }

            // Since and Before feed a single Sent date-range search in MessagesInFolder, with an
            // open end filled in when only one of them is given.
            this.pSince = new ParameterSimple("Since")
            {
                Label = "Since Date",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Date
            };
            this.pBefore = new ParameterSimple("Before")
            {
                Label = "Before Date",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.Date
            };
            // The query is matched against the subject only, through ImapSearchParameter.Subject.
            this.pSearch = new ParameterSimple("Search")
            {
                Label = "Search Query",
                Notes = "Search for emails with the specified query in the email subject.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String
            };
            // Defaults to Inbox; SelectFolder also falls back to Inbox when the value is empty.
            this.pFolder = new ParameterSimple("Folder")
            {
                Label = "Folder",
                Notes = "Get valid values from Folders table.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String,
                DefaultValue = Inbox
            };
            // Passed as a UID to GetMessageInfo and GetMailMessage, so it must come from the UID
            // column of the same folder.
            this.pMessageId = new ParameterSimple("MessageID")
            {
                Label = "Message UID",
                Notes = "This should be the value from the UID column.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String
            };
            // Checked by the host's path permission checker before the attachment is saved.
            this.pTargetPath = new ParameterSimple("TargetPath")
            {
                Label = "Target Path (including filename)",
                Notes = $"Include the full path and file name. Note that {CONSTS.ProductName} should have write file permissions to this location.",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String
            };
            // Attachments are matched against this by exact, case-sensitive comparison with their
            // FileName.
            this.pAttachmentFileName = new ParameterSimple("AttachmentFileName")
            {
                Label = "Attachment FileName",
                ParameterMode = eInputParameterMode.Optional,
                Type = eInputParameterType.String
            };


            // This one array is shared by every table, so every table needs the same connection
            // parameters.
            ParameterSet[] standardAndOptionalParamSets;

            if (this.HostServices.Environment.IsRunningIntegratedInSense)
            {
                standardAndOptionalParamSets = new[]
                                    {
                                        ParameterSetCreator.Required(this.pServer, this.pUser, this.pPwd)
                                    };
            }
            else
            {
                standardAndOptionalParamSets = new[]
                                                   {
                                                       ParameterSetCreator.Required(this.pServer),
                                                       ParameterSetCreator.Optional(this.pSSL, this.pPort),
                                                       ParameterSetCreator.Required(this.pUser, this.pPwd),
                                                       ParameterSetCreator.Optional(this.pIgnoreClientCertificateErrors)
                                                   };
            }



            // Connection-check table reporting authenticated and error_message; onRequestTable
            // fills it through WriteStandardAuthTable.
            ts.AddTableDefinition("CanAuthenticate")
              .AddParameterSets(standardAndOptionalParamSets)
              .SetIsConnectionCheckTable("authenticated", "true", "error_message")
              .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(this.GetRevokeAccessURL()));

            // Needs only the connection parameters; every selectable folder is listed with its
            // message count.
            ts.AddTableDefinition("Folders")
                .AddParameterSets(standardAndOptionalParamSets);

            // The table columns come from GetColumns, so the Gmail columns appear only when
            // IncludeGmailIds is true.
            ts.AddTableDefinition("MessagesInFolder")
              .AddParameterSets(standardAndOptionalParamSets)
              .AsOptional(this.pFolder, this.pMaxEmails, this.pSearch, this.pSince, this.pBefore)
              .SetColumns(this.GetColumns().Select(a => new TableColumn(a)))
              .SetNotes(this.HostServices.Environment.IsRunningIntegratedInSense ? $"This will return a maximum of {MaxEmailsIntegrated} results." : "");


            // The four attachment tables and the headers table require a UID and default the
            // folder to Inbox.
            ts.AddTableDefinition("MessageAttachments")
              .AddParameterSets(standardAndOptionalParamSets)
              .AsOptional(this.pFolder)
              .AsRequired(this.pMessageId);

            ts.AddTableDefinition("MessageHeaders")
              .AddParameterSets(standardAndOptionalParamSets)
              .AsOptional(this.pFolder)
              .AsRequired(this.pMessageId);

            // Writes a file on the host, hence the extra special requirement.
            ts.AddTableDefinition("MessageDownloadAttachment")
              .AddParameterSets(standardAndOptionalParamSets)
              .AsOptional(this.pFolder)
              .AsRequired(this.pMessageId, this.pAttachmentFileName, this.pTargetPath)
              .AddSpecialTableRequirements(eSpecialTableRequirement.AffectsSenseEnvironmentFilesWriteAccess);

            // Returns the attachment's content as raw text rather than rows.
            ts.AddTableDefinition("MessageGetAttachmentAsText")
              .AddParameterSets(standardAndOptionalParamSets)
              .AsOptional(this.pFolder)
              .AsRequired(this.pMessageId, this.pAttachmentFileName)
              .SetIsRaw(TableDefinition.eRawDataType.Txt);

            // Returns the attachment's bytes as a raw binary stream.
            ts.AddTableDefinition("MessageGetAttachmentAsBinary")
              .AddParameterSets(standardAndOptionalParamSets)
              .AsOptional(this.pFolder)
              .AsRequired(this.pMessageId, this.pAttachmentFileName)
              .SetIsRaw(TableDefinition.eRawDataType.Bin);
        }

        /// <summary>
        /// Per-request snapshot of parameter values. Handlers receive it instead of reading the
        /// shared parameter fields, which another request may change.
        /// </summary>
        private class Inputs
        {
            internal string user;
            internal string pwd;
            internal string server;
            internal string searchQuery;
            internal string folder;
            internal string targetPath;
            internal string attachmentFileName;
            internal string messageId;
            internal int port;
            internal DateTime? since;
            internal DateTime? before;
            internal int? maxEmails;
            internal bool ssl;
            internal bool ignoreClientCertificateErrors;

            /// <summary>
            /// Gmail detection matches this exact host name only, ignoring case.
            /// </summary>
            internal bool IsGmailServer => !string.IsNullOrEmpty(this.server) && this.server.ToLower() == "imap.gmail.com";
        }

        /// <summary>
        /// Gmail id columns are offered only when not integrated in Sense.
        /// </summary>
        private bool IncludeGmailIds => !this.HostServices.Environment.IsRunningIntegratedInSense;

        /// <summary>
        /// Both the table definition and MessagesInFolder call this, so the declared columns and
        /// the DataTable columns agree.
        /// </summary>
        private string[] GetColumns()
        {
            return this.IncludeGmailIds ? ColsWithGmailIds : Cols;
        }

        /// <summary>
        /// Validates the request and copies parameter values into Inputs, applies the
        /// plain-password override, then dispatches on r.TableName. Unknown names throw
        /// APIConnectorUnsupportedTableException.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            var inputs = new Inputs();

            // Values are copied inside the callback, so Inputs holds a consistent set for this
            // request.
            this.tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r
                                                                                , () =>
                                                                                      {
                                                                                          inputs.server = this.pServer.CurrentValue;
                                                                                          inputs.ssl = this.pSSL.CurrentValueAsBool();
                                                                                          // An empty port falls back to DefaultPort, so
                                                                                          // integrated requests without a Port parameter use
                                                                                          // 993.
                                                                                          inputs.port = this.pPort.CurrentValueAsInt(this.DefaultPort);
                                                                                          inputs.user = this.pUser.CurrentValue;
                                                                                          inputs.pwd = this.pPwd.CurrentValue;
                                                                                          inputs.ignoreClientCertificateErrors = this.pIgnoreClientCertificateErrors.CurrentValueAsBool();
                                                                                          inputs.folder = this.pFolder.CurrentValue;
                                                                                          inputs.since = this.pSince.CurrentValueAsDate();
                                                                                          inputs.before = this.pBefore.CurrentValueAsDate();
                                                                                          // A blank value gives null, meaning no user limit.
                                                                                          inputs.maxEmails = this.pMaxEmails.CurrentValueAsInt();
                                                                                          inputs.messageId = this.pMessageId.CurrentValue;
                                                                                          inputs.searchQuery = this.pSearch.CurrentValue;
                                                                                          inputs.attachmentFileName = this.pAttachmentFileName.CurrentValue;
                                                                                          inputs.targetPath = this.pTargetPath.CurrentValue;
                                                                                      });

            // Outside Sense in the standard environment a plain password in the query overrides
            // the stored encrypted one.
            if (!this.HostServices.Environment.IsRunningIntegratedInSense && r.Environment == eEnvironment.Standard && !string.IsNullOrEmpty(r.QueryParams["PasswordUnencrypted"]))
            {
                inputs.pwd = r.QueryParams["PasswordUnencrypted"];
            }

            // Every branch opens its own connection; attachment tables open one through
            // GetMessageAttachments before the handler runs.
            switch (r.TableName)
            {
                case "CanAuthenticate":
                    // Success means Connect finished both connect and login. The connection is
                    // disposed at once and no data is returned.
                    this.WriteStandardAuthTable(r, () =>
                                                       {
                                                           using (this.Connect(inputs, r))
                                                           {
                                                           }

                                                           return null;
                                                       });
                    break;
                case "Folders":
                    this.Folders(inputs, r);
                    break;
                case "MessagesInFolder":
                    this.MessagesInFolder(inputs, r);
                    break;
                case "MessageAttachments":
                    // GetMessageAttachments disposes its connection before the table is written,
                    // so the writer works only from the returned collection.
                    this.WriteAttachmentsTable(this.GetMessageAttachments(inputs, r), r);
                    break;
                case "MessageHeaders":
                    this.WriteHeadersTable(this.GetMessageHeaders(inputs, r), r);
                    break;
                case "MessageDownloadAttachment":
                    // A failed lookup of the message throws from GetMessageAttachments before this
                    // handler runs, so it is not turned into a Status row.
                    this.MessageDownloadAttachment(inputs, r, this.GetMessageAttachments(inputs, r));
                    break;
                case "MessageGetAttachmentAsText":
                    MessageDownloadAttachmentAsText(inputs, r, this.GetMessageAttachments(inputs, r));
                    break;
                case "MessageGetAttachmentAsBinary":
                    this.MessageDownloadAttachmentAsBinary(inputs, r, this.GetMessageAttachments(inputs, r));
                    break;
                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }

        /// <summary>
        /// The proxy, certificate handler and encoding are set before Connect so they apply to the
        /// handshake. Connect runs before Login. Any failure in these steps is rethrown as an
        /// APIConnectorException carrying the original message. The caller owns and disposes the
        /// returned connection.
        /// </summary>
        private Imap Connect(Inputs i, RequestPackage r)
        {
            try
            {
                // A new client per call, so no connection state is shared between requests or
                // tables.
                var imap = new Imap();

                if (this.HostServices.Environment.IsProxyEnabled)
                {
                    SetProxy(imap.Proxy, this.HostServices.Environment.ProxyConfig);
                }

                // Relaxed certificate checking is never used when integrated in Sense, whatever
                // the parameter says.
                if (!this.HostServices.Environment.IsRunningIntegratedInSense && i.ignoreClientCertificateErrors)
                {
                    imap.ValidatingCertificate += this.ValidateCertificateIgnoreSelfSigned;
                }

                // interpret all data as UTF-8
                imap.Encoding = Encoding.UTF8;

                // Defaults to no SSL; it becomes implicit only when the SSL parameter is true.
                var ssl = SslMode.None;

                // SSL means implicit TLS from the start of the connection, matching the 993
                // default used when integrated; otherwise the 143 default is plain.
                if (i.ssl)
                    ssl = SslMode.Implicit;

                // Connect and Login are tracked as separate calls so each shows in tracking under
                // its own name.
                this.TrackAPICall(() => imap.Connect(i.server, i.port, ssl), TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "Connect")));
                this.TrackAPICall(() => imap.Login(i.user, i.pwd), TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "Login")));

                // Peek fetches leave the server's seen flag unchanged when a message is read.
                imap.Settings.UsePeekForGetMessage = true;
                // 600000 ms is ten minutes, to allow long fetches of large folders.
                imap.Timeout = 600000;

                return imap;
            }
            catch (Exception ex)
            {
                // Every failure here, whether from the proxy, the connection or the login,
                // produces the same message prefix.
                throw new APIConnectorException($"Error connecting to IMAP server ({ex.Message})", this);
            }
        }

        /// <summary>
        /// Only a case-insensitive match of Inbox is upper-cased, because some servers reject other
        /// casings; other names are passed as given.
        /// </summary>
        private static string SafeFolderName(string folder)
        {
            if (!string.IsNullOrEmpty(folder) && folder.Equals(Inbox, StringComparison.InvariantCultureIgnoreCase))
            {
                folder = folder.ToUpperInvariant(); // imap.rambler.ru - inbox does not work, INBOX does
            }

            return folder;
        }

        /// <summary>
        /// Lists folders, then queries each selectable folder's info for its total message count.
        /// All rows are written in one call at the end, including after a cancel.
        /// </summary>
        private void Folders(Inputs i, RequestPackage r)
        {
            using (var dt = new DataTable())
            {
                dt.Columns.Add("Name");
                dt.Columns.Add("MessageCount");

                r.Progress.Set(0, 0, "Getting all folders");
                using (var imap = this.Connect(i, r))
                {
                    // Lists folders starting at the empty path in ImapFolderListMode.All.
                    var folders = this.TrackAPICall(() => imap.GetFolderList("", ImapFolderListMode.All, true), TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "GetFolderList")));

                    var cnt = 0;
                    foreach (var folder in folders)
                    {
                        // Folders that cannot be selected have no message count and are left out.
                        if (folder.IsSelectable)
                        {
                            // SafeFolderName is used only for the server call; the row keeps the
                            // name as listed.
                            var folderInfo = imap.GetFolderInfo(SafeFolderName(folder.Name));

                            dt.Rows.Add(folder.Name, folderInfo.TotalMessageCount);
                            cnt++;
                            // The total is all folders listed, selectable or not, so progress may
                            // not reach the total.
                            r.Progress.Set(folders.Count, cnt, $"Processed {cnt} of {folders.Count} folders.");

                            // Cancel stops the loop, but the rows gathered so far are still
                            // written below.
                            if (r.Progress.Cancelled)
                                break;
                        }
                    }
                }

                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Builds the message listing. It selects the folder, builds search criteria, works out the
        /// message count and message set, then streams messages into ProcessMessage. Rows are
        /// written in batches by ProcessMessage and once more here for the remainder.
        /// </summary>
        private void MessagesInFolder(Inputs inputs, RequestPackage r)
        {
            // The same DataTable is passed to ProcessMessage, which adds rows and flushes them in
            // batches.
            using (var dt = this.DataHelper.CreateEmptyDataTable(this.GetColumns()))
            {
                this.DataHelper.SetKnownColumnTypes(dt, ColToDataTypeInfo);
                // Connect runs before the try, so its errors keep Connect's own message instead of
                // becoming "Error getting messages".
                var imap = this.Connect(inputs, r);

                Imap gmailImap = null;
                if (this.IncludeGmailIds && inputs.IsGmailServer)
                {
                    // Gmail ids are fetched with raw FETCH commands, which cannot be sent on the
                    // connection that is busy streaming GetMessages, so a second connection is
                    // opened on the same folder. Both connections are disposed in the finally
                    // block.
                    gmailImap = this.Connect(inputs, r);
                    this.SelectFolder(gmailImap, inputs, r);
                }

                try
                {
                    this.SelectFolder(imap, inputs, r);

                    // Subject and date criteria are collected here and passed together to Search.
                    // With none, the whole folder is fetched.
                    var searchParameters = new List<ImapSearchParameter>();
                    if (!string.IsNullOrEmpty(inputs.searchQuery))
                    {
                        var searchParameter = ImapSearchParameter.Subject(inputs.searchQuery);
                        searchParameters.Add(searchParameter);
                    }

                    if (inputs.before != null && inputs.since != null)
                    {
                        // Both dates give a Sent range from since to before.
                        searchParameters.Add(ImapSearchParameter.Sent(inputs.since.Value, inputs.before.Value));
                    }
                    else if (inputs.since != null)
                    {
                        // A since-only filter uses tomorrow as the upper bound so messages sent
                        // today are included.
                        searchParameters.Add(ImapSearchParameter.Sent(inputs.since.Value, DateTime.Today.AddDays(1)));
                    }
                    else if (inputs.before != null)
                    {
                        // A before-only filter uses DateTime.MinValue as an open lower bound.
                        searchParameters.Add(ImapSearchParameter.Sent(DateTime.MinValue, inputs.before.Value));
                    }

                    if (r.Environment == eEnvironment.Preview && this.HostServices.Environment.IsRunningIntegratedInSense)
                    {
                        // In preview inside Sense the row limit always applies, taking the smaller
                        // of it and any MaxNoEmails given.
                        inputs.maxEmails = inputs.maxEmails == null ? CONSTS.SENSE_PREVIEW_ROW_LIMIT : Math.Min(CONSTS.SENSE_PREVIEW_ROW_LIMIT, inputs.maxEmails.Value);
                    }

                    int numMessages;
                    // Replaced by a UID set only when a search ran.
                    var messageSet = ImapMessageSet.All;

                    if (searchParameters.Count > 0)
                    {
                        r.Progress.Set(0, 0, $"Searching {inputs.folder}...");
                        var messages = this.TrackAPICall(() => imap.Search(searchParameters.ToArray()), TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "Search")));

                        // Search returns every match; the count is capped by MaxNoEmails and, when
                        // integrated, by MaxEmailsIntegrated. For example 250 matches with
                        // MaxNoEmails 100 gives 100.
                        numMessages = this.GetMessageCount(inputs.maxEmails, messages.Count);
                        // Only the first count matches are fetched, by UID, so the server sends no
                        // more than needed.
                        messageSet = GetMessageSet(messages, numMessages);
                    }
                    else
                    {
                        r.Progress.Set(0, 0, $"Checking {inputs.folder}...");
                        // TotalMessageCount comes from the folder selected above.
                        var folderMessages = imap.CurrentFolder.TotalMessageCount;
                        numMessages = this.GetMessageCount(inputs.maxEmails, folderMessages);
                        // Without a search the whole folder is requested; the count limit is then
                        // applied only by ProcessMessage stopping the stream.
                        messageSet = ImapMessageSet.All;
                    }

                    // The progress total is the capped count, not the folder size.
                    r.Progress.Set(numMessages, 0, $"Downloading {numMessages} emails from {inputs.folder}...");

                    // These locals are captured by the callback. fromCache is passed by ref so
                    // ProcessMessage can count cache hits across calls.
                    var messageIndex = 0;
                    var fromCache = 0;
                    var complete = false;
                    var forceDisconnect = false;

                    Action<ImapMessage> messageReceiver = message =>
                    {
                        if (!complete)
                        {
                            // The callback keeps being invoked after a stop until GetMessages
                            // returns, so the flag makes later messages a no-op; ProcessMessage
                            // returns false to mean stop, hence the negation. messageIndex is
                            // incremented before the call, so the first message is index 1.
                            complete = !this.ProcessMessage(inputs, r, message.Info, gmailImap, dt, numMessages, ++messageIndex, ref fromCache, dummy => message.ToMailMessage());
                            // Disconnecting while GetMessages is still streaming is the only way
                            // shown to end the fetch early once the limit or a cancel is reached;
                            // the ImapException this causes is swallowed below because
                            // forceDisconnect is set.
                            if (complete && imap.IsBusy)
                            {
                                forceDisconnect = true;
                                imap.Disconnect();
                            }
                        }
                    };

                    try
                    {
                        // Only the envelope and full headers are requested as list fields; each
                        // callback converts its message with ToMailMessage for the body and
                        // attachments.
                        this.TrackAPICall(() => imap.GetMessages(messageSet, ImapListFields.Envelope | ImapListFields.FullHeaders, messageReceiver), TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "GetMessages")));
                    }
                    catch (ImapException)
                    {
                        // Only the exception caused by the deliberate disconnect above is ignored;
                        // any other IMAP failure still propagates and is wrapped as an
                        // APIConnectorException.
                        if (!forceDisconnect)
                            throw;
                    }

                    // messageIndex may be below numMessages after a cancel, or after an early stop
                    // because the list changed.
                    this.Logger.Trace(this, $"Got {messageIndex} of {numMessages} messages ({fromCache} from cache).");
                }
                catch (Exception ex)
                {
                    // Every failure inside the try, including search or select errors, is
                    // rewrapped with this prefix; the connections are still disposed in finally.
                    throw new APIConnectorException($"Error getting messages ({ex.Message})", this);
                }
                finally
                {
                    imap.Dispose();
                    gmailImap?.Dispose();
                }

                // Writes whatever rows remain after the last batch flush. For example, 120
                // messages are written as batches of 50 and 50 inside ProcessMessage and 20 here.
                r.Write(dt);
            }
        }

        /// <summary>
        /// Returns the number of messages to report and fetch: the smaller of the available count,
        /// MaxNoEmails when set, and MaxEmailsIntegrated when integrated. A null maxEmails leaves
        /// only the other limits.
        /// </summary>
        private int GetMessageCount(int? maxEmails, int messageCount)
        {
            // Example: 250 available with MaxNoEmails 100 gives 100; null leaves 250.
            if (maxEmails != null && maxEmails.Value < messageCount)
                messageCount = maxEmails.Value;

            // Example when integrated: 250000 available and no MaxNoEmails gives 100000.
            if (this.HostServices.Environment.IsRunningIntegratedInSense && MaxEmailsIntegrated < messageCount)
                messageCount = MaxEmailsIntegrated;

            return messageCount;
        }

        /// <summary>
        /// Builds a UID set from the first count entries of the search result, keeping the server's
        /// order.
        /// </summary>
        private static ImapMessageSet GetMessageSet(ImapMessageCollection messages, int count)
        {
            // Copied to a list so Take can cut it to count while keeping the server's order.
            var msgInfoList = messages.ToList();

            if (count < msgInfoList.Count)
                msgInfoList = msgInfoList.Take(count).ToList();

            var uniqueIds = new List<string>();
            // Only UniqueId is kept, so the set addresses messages by UID rather than sequence
            // number.
            msgInfoList.ForEach(message => uniqueIds.Add(message.UniqueId));

            return new ImapMessageSet(uniqueIds.ToArray());
        }

        /// <summary>
        /// Adds one row for a message and returns true to keep receiving messages, or false when
        /// cancelled or a limit is reached. A message with no UID is skipped without a row and
        /// still returns true.
        /// </summary>
        private bool ProcessMessage(Inputs inputs, RequestPackage r, ImapMessageInfo messageInfo, Imap gmailImap, DataTable dt, int numMessages, int messageIndex
                                    , ref int fromCache
                                    , Func<int, MailMessage> getMessage)
        {
            // The UID is part of the cache key and of the UID column, so a message without one is
            // skipped.
            var uid = messageInfo.UniqueId;

            if (string.IsNullOrEmpty(uid))
            {
                this.Logger.Warn(this, $"No UID found for {messageInfo.SequenceNumber}");
                return true;
            }

            this.Logger.Trace(this, $"About to process email {messageIndex}, uid = {uid}");
            Email email = null;
            var hasError = false;

            try
            {
                // The key is a hash of server, user, folder and UID, as UIDs restart in every folder;
                // a cached entry is reused without refetching the body.
                var cacheKey = GetCacheKey("UID", $"{inputs.server}|{inputs.user}|{inputs.folder}|{uid}");
                // An empty result counts as a miss; a hit is turned back into an Email through
                // Email.Get.
                var cached = this.Cache.GetFromCache(cacheKey);
                if (!string.IsNullOrEmpty(cached))
                {
                    email = Email.Get(cached);
                    fromCache++;
                }
                else
                {
                    email = new Email();
                    // PopulateEmail returns true on failure, so hasError carries straight into the
                    // Status column.
                    hasError = this.PopulateEmail(email, inputs, r, messageInfo, gmailImap, messageIndex, getMessage, uid);

                    // Entries that had an error are not cached, so the next request tries the
                    // message again.
                    if (!hasError)
                    {
                        this.Cache.SaveToCache(cacheKey, email.Serialise());
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and the row is still added below, marked ERROR, with
                // whatever was filled in.
                this.Logger.Error(this, ex, $"Error processing message number {messageIndex} (id = {uid})");
                hasError = true;
            }

            // Progress is reported only every tenth message to limit update traffic.
            if (messageIndex % 10 == 0)
            {
                r.Progress.Set(numMessages, messageIndex, $"Downloaded {messageIndex} of {numMessages} emails from {inputs.folder} ({fromCache} retrieved from cache)");
            }

            // On cancel the current message is not added and the stream stops.
            if (r.Progress.Cancelled)
            {
                return false;
            }

            // The row is built after the cancel check, so a cancelled message adds no row.
            var row = this.CreateRow(inputs, messageInfo, dt, email, hasError);

            dt.Rows.Add(row);

            // Rows are flushed in batches of MessagesInFolderBatchSize and the table cleared,
            // keeping memory bounded; the remainder is written after GetMessages ends.
            if (dt.Rows.Count >= MessagesInFolderBatchSize)
            {
                r.Write(dt);
                dt.Rows.Clear();
            }

            // messageIndex counts messages seen, including any skipped for a missing UID, so the
            // limit compares against that count.
            if (inputs.maxEmails != null && messageIndex >= inputs.maxEmails)
            {
                return false;
            }

            // Stops at MaxEmailsIntegrated even when MaxNoEmails is larger or blank, and logs the
            // limit.
            if (this.HostServices.Environment.IsRunningIntegratedInSense && messageIndex >= MaxEmailsIntegrated)
            {
                this.Logger.Warn(this, $"Limited to {messageIndex} results.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills email from the envelope and message body and returns true if something failed.
        /// Body text or html alone failing is only logged; failing both, or failing the attachment
        /// count, marks the row as ERROR.
        /// </summary>
        private bool PopulateEmail(Email email, Inputs inputs, RequestPackage r, ImapMessageInfo messageInfo, Imap gmailImap, int messageIndex
                                   , Func<int, MailMessage> getMessage
                                   , string uid)
        {
            // Starts as no error; the Gmail, body and attachment steps can each set it.
            var hasError = false;

            email.InReplyTo = messageInfo.InReplyTo.ToString();

            // The Gmail ids are fetched on gmailImap by sequence number. That connection is
            // non-null whenever this condition holds, because MessagesInFolder opens it under the
            // same test.
            if (this.IncludeGmailIds && inputs.IsGmailServer)
            {
                email.GmailMessageId = this.SafeGetGmailIds(gmailImap, messageInfo.SequenceNumber, r.TableName, messageIndex, uid, _gmailImapExtensions.ParseSingleValue, "X-GM-MSGID");
                email.GmailThreadId = this.SafeGetGmailIds(gmailImap, messageInfo.SequenceNumber, r.TableName, messageIndex, uid, _gmailImapExtensions.ParseSingleValue, "X-GM-THRID");
                email.GmailLabels = this.SafeGetGmailIds(gmailImap, messageInfo.SequenceNumber, r.TableName, messageIndex, uid, _gmailImapExtensions.ParseValues, "X-GM-LABELS");

                // SafeGetGmailIds returns the Error string instead of throwing, so a failure is
                // detected by comparing with it.
                hasError = email.GmailMessageId == Error || email.GmailThreadId == Error || email.GmailLabels == Error;
            }

            email.Uid = uid;
            // MessageId can be null, which leaves the id column null.
            email.Id = messageInfo.MessageId?.ToString();
            email.Subject = messageInfo.Subject;
            // Without a date the three sent times keep their default values.
            if (messageInfo.Date != null)
            {
                email.SentLocalTime = messageInfo.Date.LocalTime;
                email.SentOriginalTime = messageInfo.Date.OriginalTime;
                email.SentUniversalTime = messageInfo.Date.UniversalTime;
            }
            email.To = GetRecipients(messageInfo.To);
            email.Cc = GetRecipients(messageInfo.CC);
            email.Bcc = GetRecipients(messageInfo.Bcc);
            // Size is set only for a positive length, so zero or negative lengths keep the
            // default.
            if (messageInfo.Length > 0)
            {
                email.Size = messageInfo.Length;
            }

            // Only the first From address is kept, as the bare address.
            if (messageInfo.From.Count > 0)
            {
                email.From = messageInfo.From[0].Address;
            }

            Exception bodyTextException = null;
            Exception bodyHtmlException = null;

            // getMessage ignores its argument and converts the message already received in the
            // stream.
            var mail = getMessage(messageInfo.SequenceNumber);
            // Text and html are read separately so one failing does not stop the other.
            if (mail.HasBodyText)
            {
                try
                {
                    var text = mail.BodyText;
                    email.Body = text;
                }
                catch (Exception ex)
                {
                    this.Logger.Warn(this, ex, $"Error running mail.BodyText for uid={uid}");
                    bodyTextException = ex;
                }
            }

            if (mail.HasBodyHtml)
            {
                try
                {
                    var html = mail.BodyHtml;
                    email.Html = html;
                }
                catch (Exception ex)
                {
                    this.Logger.Warn(this, ex, $"Error running mail.BodyHtml for uid={uid}");
                    bodyHtmlException = ex;
                }
            }

            // One of text or html is enough for a usable row, so only both failing counts as an
            // error.
            if (bodyTextException != null && bodyHtmlException != null)
            {
                this.Logger.Error(this, new AggregateException(bodyTextException, bodyHtmlException), $"Error retrieving plain text or html content for uid={uid}");
                hasError = true;
            }

            try
            {
                // Reading the attachment count can throw on a malformed message; that is logged
                // and marks the row as an error.
                email.NumberOfAttachments = mail.Attachments.Count;
            }
            catch (Exception ex)
            {
                this.Logger.Warn(this, ex, $"Error running mail.Attachments.Count for uid={uid}");
                hasError = true;
            }

            return hasError;
        }

        /// <summary>
        /// Copies the Email into a new row keyed by column name. The three date fields are
        /// formatted with DateFormatString to match their declared type. The Gmail columns are
        /// filled only when IncludeGmailIds is true, matching the columns from GetColumns.
        /// </summary>
        private DataRow CreateRow(Inputs inputs, ImapMessageInfo messageInfo, DataTable dt, Email email, bool hasError)
        {
            var row = dt.NewRow();

            row["UID"] = email.Uid;
            row["id"] = email.Id;
            row["to"] = email.To;
            row["cc"] = email.Cc;
            row["bcc"] = email.Bcc;
            row["folder"] = inputs.folder;
            row["from"] = email.From;
            row["subject"] = email.Subject;
            row["sentLocalTime"] = email.SentLocalTime.EXT_ToStringInvariant(DateFormatString);
            row["sentOriginalTime"] = email.SentOriginalTime.EXT_ToStringInvariant(DateFormatString);
            row["sentUniversalTime"] = email.SentUniversalTime.EXT_ToStringInvariant(DateFormatString);
            row["text"] = email.Body;
            // Flags and seen come from the fetched message info every time, not from the cache, so
            // they reflect the current server state.
            row["flags"] = messageInfo.Flags;
            row["seen"] = messageInfo.IsSeen;
            row["html"] = email.Html;
            row["size"] = email.Size;
            row["inReplyTo"] = email.InReplyTo;
            row["attachments"] = email.NumberOfAttachments;
            if (this.IncludeGmailIds)
            {
                row["gmailMessageId"] = email.GmailMessageId;
                row["gmailThreadId"] = email.GmailThreadId;
                row["gmailLabels"] = email.GmailLabels;
            }
            // Status is ERROR for any failure recorded by ProcessMessage or PopulateEmail,
            // otherwise OK.
            row["Status"] = hasError ? Error : "OK";

            return row;
        }

        /// <summary>
        /// Sends a raw FETCH for one Gmail attribute by sequence number and parses the single
        /// result line. Any failure, including a non-OK reply or a line count other than one, is
        /// logged and returned as the Error string, so one message cannot stop the whole listing.
        /// </summary>
        private string SafeGetGmailIds(Imap imap, int sequenceNumber, string tableName, int messageIndex, string uid, Func<string, string, string> parser, string tag)
        {
            try
            {
                // The sequence number is valid only because gmailImap has the same folder selected
                // as the main connection.
                this.TrackAPICall(() => imap.SendCommand("FETCH", sequenceNumber.ToString(), $"{tag}"), TrackingInfo.Table(tableName, ExtraInfo.Create(TrackKey, "SendCommand")));

                // The reply is read straight after the command on the same connection, so the two
                // calls must stay paired.
                var response = imap.ReadResponse();
                if (response.Code != ImapResponseCode.Ok)
                {
                    throw new APIConnectorException($"Error getting Gmail ID for message number {messageIndex} (id={uid}, response.Code={response.Code})", this);
                }

                var resultLines = response.GetLines();
                if (resultLines.Length != 1)
                {
                    throw new APIConnectorException($"Error getting Gmail ID for message number {messageIndex} (id={uid}, unexpected number of lines={resultLines.Length})", this);
                }
                // The parameters of the single untagged line are passed to the parser along with
                // the tag, so the parser can pick out that attribute's value.
                var result = resultLines[0].Parameters;

                return parser(tag, result);
            }
            catch (Exception ex)
            {
                this.Logger.Warn(this, ex, $"Error getting Gmail ID for message number {messageIndex} (id={uid}, tag={tag})");
                return Error;
            }
        }

        /// <summary>
        /// Writes one row per header with a 1-based Index that keeps the server's header order,
        /// including repeated header names.
        /// </summary>
        private void WriteHeadersTable(IList<KeyValuePair<string, string>> keyValuePairs, RequestPackage r)
        {
            using (var dt = this.DataHelper.CreateEmptyDataTable("Index", "HeaderName", "HeaderValue"))
            {
                var index = 1;
                foreach (var keyValuePair in keyValuePairs)
                {
                    dt.Rows.Add(index, keyValuePair.Key, keyValuePair.Value);
                    index++;
                }

                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Fetches one message's info by UID from the selected folder and returns every header as a
        /// name and raw value pair.
        /// </summary>
        private IList<KeyValuePair<string, string>> GetMessageHeaders(Inputs i, RequestPackage r)
        {
            using (var imap = this.Connect(i, r))
            {
                this.SelectFolder(imap, i, r);

                // GetMessageInfo is asked for the envelope, full headers and message structure in
                // one tracked call.
                var info = this.TrackAPICall(() => imap.GetMessageInfo(i.messageId, ImapListFields.Envelope | ImapListFields.FullHeaders | ImapListFields.MessageStructure), TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "GetMessageInfo")));

                var keyValuePairs = new List<KeyValuePair<string, string>>();
                foreach (var header in info.Headers)
                {
                    // Raw is stored as the value, so the HeaderValue column holds each header's
                    // unparsed value.
                    keyValuePairs.Add(new KeyValuePair<string, string>(header.Name, header.Raw));
                }

                return keyValuePairs;
            }
        }

        /// <summary>
        /// The connection is disposed before the attachments are used, so the callers rely on the
        /// returned collection being usable without it.
        /// </summary>
        private AttachmentCollection GetMessageAttachments(Inputs i, RequestPackage r)
        {
            using (var imap = this.Connect(i, r))
            {
                this.SelectFolder(imap, i, r);
                // Fetches the whole message by UID. A null result means no message has that UID in
                // the selected folder.
                var mail = this.TrackAPICall(() => imap.GetMailMessage(i.messageId), TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "GetMailMessage")));

                if (mail == null)
                {
                    throw new APIConnectorException($"Could not find message with ID='{i.messageId}'. Please ensure that your combination of folder and message ID are correct.", this);
                }

                return mail.Attachments;
            }
        }

        /// <summary>
        /// Selects the folder on the given connection. Both MessagesInFolder connections go through
        /// here, so they select the same folder.
        /// </summary>
        private void SelectFolder(Imap imap, Inputs inputs, RequestPackage r)
        {
            // An empty folder parameter falls back to Inbox.
            var folder = string.IsNullOrEmpty(inputs.folder) ? Inbox : inputs.folder;

            this.TrackAPICall(() => imap.SelectFolder(SafeFolderName(folder), true), TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "SelectFolder")));
        }

        /// <summary>
        /// Returns timestamp, date and time field definitions for the date columns in
        /// ColToDataTypeInfo, and null for every other column.
        /// </summary>
        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {
            // Date columns are strings in DateFormatString; the extra fields slice them by
            // position, so the date must be the first 10 characters and the time 8 characters
            // starting at position 12.
            if (ColToDataTypeInfo.ContainsKey(columnName) && ColToDataTypeInfo[columnName].DataType == eDataType.DateTimeString)
            {
                return new[] {
                                APIConnectorInterfaces.GetAdditionalFieldsHelper.Timestamp($"left({columnName}, 10) & ' ' & mid({columnName}, 12, 8)", "DD-MM-YYYY hh:mm:ss", qualifier, columnName),
                                APIConnectorInterfaces.GetAdditionalFieldsHelper.Date($"left({columnName}, 10)", "DD-MM-YYYY", qualifier, columnName),
                                APIConnectorInterfaces.GetAdditionalFieldsHelper.Time($"mid({columnName}, 12, 8)", "hh:mm:ss", qualifier, columnName)
                                };
            }

            return null;
        }

        /// <summary>
        /// Calls are removed from builds without DEBUG. When called, it writes a Rebex debug log
        /// beside the executing assembly.
        /// </summary>
        [Conditional("DEBUG")]
        private static void SetLogger(Imap imap, string logFileName = "")
        {
            if (string.IsNullOrEmpty(logFileName))
            {
                logFileName = "MailboxIMAPConnector";
            }

            // The assembly's CodeBase is turned into a local path so the log file can be placed in
            // the same directory.
            var path = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            imap.LogWriter = new FileLogWriter(Path.Combine(path, $"{logFileName}.log"), LogLevel.Debug);
        }

        /// <summary>
        /// Copies the host proxy settings onto the Rebex proxy as an HTTP CONNECT proxy; the Imap
        /// connection then goes through it.
        /// </summary>
        private static void SetProxy(Proxy proxy, APIConnectorInterfaces.Interfaces.IProxyConfig proxyConfig)
        {
            var helper = new ProxyConfigHelper(proxyConfig);

            proxy.ProxyType = ProxyType.HttpConnect;
            proxy.Host = helper.Host;
            proxy.Port = helper.Port;
            proxy.Domain = helper.Domain;
            proxy.UserName = helper.Username;
            proxy.Password = helper.Password;
        }

        /// <summary>
        /// Lists each attachment's file name and media type in collection order, including repeated
        /// names.
        /// </summary>
        private void WriteAttachmentsTable(AttachmentCollection atts, RequestPackage r)
        {
            using (var dt = this.DataHelper.CreateEmptyDataTable("FileName", "MimeType"))
            {
                foreach (var att in atts)
                {
                    dt.Rows.Add(att.FileName, att.ContentType.MediaType);
                }

                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Saves the named attachment to TargetPath and reports the outcome in one Status row: OK,
        /// Not Found or the exception message.
        /// </summary>
        private void MessageDownloadAttachment(Inputs i, RequestPackage r, AttachmentCollection atts)
        {
            using (var dt = this.DataHelper.CreateEmptyDataTable("Status"))
            {
                try
                {
                    // Attachments are matched by exact, case-sensitive file name, and the first
                    // match wins when names repeat.
                    var att = atts.FirstOrDefault(a => a.FileName == i.attachmentFileName);

                    if (att != null)
                    {
                        // The target path is checked against the host's file permissions before
                        // writing; a refusal ends up in the Status row like any other error.
                        this.HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(i.targetPath);
                        att.Save(i.targetPath);
                        dt.Rows.Add("OK");
                    }
                    else
                    {
                        dt.Rows.Add("Not Found");
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the permission check or from saving become the Status value
                    // instead of failing the request.
                    dt.Rows.Add(ex.Message);
                }

                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Saves the attachment into memory and returns it as text. StreamReader with no encoding
        /// argument reads UTF-8 and detects a byte order mark.
        /// </summary>
        private static void MessageDownloadAttachmentAsText(Inputs i, RequestPackage r, AttachmentCollection atts)
        {
            var att = atts.FirstOrDefault(a => a.FileName == i.attachmentFileName);
            if (att == null) throw new APIConnectorException("Attachment " + i.attachmentFileName + " Not Found");

            using (var ms = new MemoryStream())
            {
                att.Save(ms);

                // Save leaves the stream at its end, so the position is reset before reading.
                ms.Position = 0;
                using (var sr = new StreamReader(ms))
                {
                    var txt = sr.ReadToEnd();
                    r.WriteRAW(txt, "text/plain", false);
                }
            }
        }

        /// <summary>
        /// Finds the named attachment and streams its bytes; a missing name throws before anything
        /// is written.
        /// </summary>
        private void MessageDownloadAttachmentAsBinary(Inputs i, RequestPackage r, AttachmentCollection atts)
        {
            var att = atts.FirstOrDefault(a => a.FileName == i.attachmentFileName);
            if (att == null) throw new APIConnectorException("Attachment " + i.attachmentFileName + " Not Found", this);

            if (r.Environment == eEnvironment.Preview)
            {
                // Preview never streams attachment bytes; the writer throws if it is invoked.
                r.WriteRAW(str => { throw new APIConnectorException("Not expecting to write raw stream in preview", this); }, "application/octet-stream", false);
            }
            else
            {
                // WriteRAW supplies the output stream and the attachment is saved directly into
                // it.
                r.WriteRAW(str => att.Save(str), "application/octet-stream", false);
            }
        }

        /// <summary>
        /// Formats each address with ToString, so display names are kept where present.
        /// </summary>
        private static string GetRecipients(MailAddressCollection addresses)
        {
            var recipients = new List<string>();
            if (addresses != null && addresses.Count > 0)
            {
                foreach (var address in addresses)
                {
                    recipients.Add(address.ToString());
                }
            }

            // Recipients are joined with commas; null or empty gives an empty string.
            return string.Join(",", recipients.ToArray());
        }

        /// <summary>
        /// Handler on ValidatingCertificate, attached by Connect only when the option is set and
        /// the connector is not integrated.
        /// </summary>
        private void ValidateCertificateIgnoreSelfSigned(object sender, SslCertificateValidationEventArgs e)
        {
            // Validate the server certificate, tolerating only an untrusted (self-signed) root
            var result = e.CertificateChain.Validate(e.ServerName, 0);
            if (result.Valid)
            {
                e.Accept();
                return;
            }

            // Only root-trust failures are cleared; any other status bit, such as a name mismatch
            // or expiry, still rejects the certificate.
            var remaining = result.Status & ~(ValidationStatus.RootNotTrusted | ValidationStatus.UnknownCA);
            // For example, a status of exactly RootNotTrusted clears to 0 and is accepted, while
            // RootNotTrusted together with any other flag leaves that flag set and is rejected.
            if (remaining == 0)
            {
                e.Accept();
            }
            else
            {
                e.Reject();
            }
        }

        /// <summary>
        /// The prefix keeps these keys apart from other kinds of key hashed through the same cache.
        /// </summary>
        private static string GetCacheKey(string prefix, string hashInput)
        {
            // The prefix is put in front of the input before hashing; ProcessMessage passes "UID"
            // with server, user, folder and UID joined by vertical bars.
            return Util.Sha1HashNotSecure(prefix + hashInput);
        }

        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.Low;
        }
    }
}
