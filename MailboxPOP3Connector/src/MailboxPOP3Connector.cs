/*
 * Exposes a POP3 mailbox as four tables: a connection check, a list of messages, the attachments
 * of one message, and a download of one attachment to a file. PopulateTableSet builds the shared
 * parameter objects and table definitions. onRequestTable then copies their current values into an
 * Inputs snapshot and dispatches on the table name. Every table path opens its own logged-in Pop3
 * session through Connect and disposes it when done. Messages turns each mail into an Email
 * object, caches it under a hash of its UID and writes rows in batches, while the attachment
 * tables fetch the chosen message again and read its attachment collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using Rebex.Mail;
using Rebex.Mime.Headers;
using Rebex.Net;
using Rebex.Security.Certificates;
using Rebex;

namespace MailboxPOP3Connector
{
    public class MailboxPOP3Connector : APIConnectorBase, IUseNonStandardHTTPCalls, IAmAnInterfaceWhichCanBeAppliedToAConnector
    {
        /// <summary>
        /// Holds the parameter values for one request. It is filled inside the validation callback,
        /// so the rest of the request reads these copies rather than the ParameterSimple fields,
        /// which belong to the connector instance and are shared across requests.
        /// </summary>
        internal class Inputs
        {
            internal string user;
            internal string pwd;
            internal string server;
            internal string targetPath;
            internal string attachmentFileName;
            internal string messageId;
            internal int port;
            /// <summary>
            /// Null when the optional MaxNoEmails parameter is left blank, which Messages treats as
            /// no cap of the user's own.
            /// </summary>
            internal int? maxEmails;
            internal bool ssl;
            internal bool ignoreClientCertificateErrors;
        };


        #region Member Variables

        /// <summary>
        /// Prefix used in the ExtraInfo label of every tracked API call, paired with the call name
        /// such as Connect or GetMessageList.
        /// </summary>
        private const string TrackKey = "POP3";
        /// <summary>
        /// Messages flushes dt through r.Write once it holds this many rows, so 120 messages are
        /// written as 50, 50 and finally 20 rows.
        /// </summary>
        private const int MessagesInFolderBatchSize = 50;
        /// <summary>
        /// Ceiling in integrated mode, applied both as the MaxNoEmails parameter maximum and as a
        /// stop condition in the Messages loop.
        /// </summary>
        private const int MaxEmailsIntegrated = 100000;  // Max number of emails for Sense or Catalog preview

        /// <summary>
        /// Created in PopulateTableSet and read in onRequestTable, which relies on PopulateTableSet
        /// having run first; before that these fields are null.
        /// </summary>
        private ParameterSimple pUser, pPwd, pPort, pServer, pSSL, pMaxEmails, pMessageId, pTargetPath,
            pAttachmentFileName, pIgnoreClientCertificateErrors;

        /// <summary>
        /// Column names of the Messages table, also passed to SetColumns. CreateRow fills each
        /// column by name, so a name added here needs a matching assignment there.
        /// </summary>
        public static readonly string[] Cols = new[]
        {
            "id", "inReplyTo", "to", "cc", "bcc", "from", "subject",
            "sentLocalTime", "sentOriginalTime", "sentUniversalTime",
            "text", "html", "attachments",
            "Status"
        };

        private static readonly string DateFormatString = CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING;

        private static readonly DataTypeInfo DateDataTypeInfo = new DataTypeInfo
        {
            // DateTime isn't supported by QDS, we're presenting as a string and tell QDS how to interpret the string
            DataType = eDataType.Timestamp,
            DateFormat = DateFormatString
        };

        /// <summary>
        /// Only the three sent-time columns get a type override. GetAdditionalFields also uses this
        /// map to decide which columns get derived date and time fields.
        /// </summary>
        private static readonly Dictionary<string, DataTypeInfo> ColToDataTypeInfo = new Dictionary<string, DataTypeInfo>
        {
            ["sentLocalTime"] = DateDataTypeInfo,
            ["sentOriginalTime"] = DateDataTypeInfo,
            ["sentUniversalTime"] = DateDataTypeInfo
        };

        private static readonly int defaultPort = 110;
        private static readonly int defaultPortIntegrated = 995;

        /// <summary>
        /// Well-known POP3 ports: 995 for implicit-TLS POP3 in integrated mode, 110 for plain POP3
        /// otherwise. It is also the Port parameter default and the fallback passed to
        /// CurrentValueAsInt.
        /// </summary>
        private int DefaultPort => HostServices.Environment.IsRunningIntegratedInSense ? defaultPortIntegrated : defaultPort;
        #endregion

        #region Properties

        public override string Name => "Garvovex Mailbox POP3 Connector";
        /// <summary>
        /// Messages uses Cache to store parsed emails keyed by UID.
        /// </summary>
        public override bool NeedCache => true;

        public override string HelpUrl => APIConnectorBase.ConvertHelpIdToURL("helpid:MailboxPOP3_connector");

        #endregion


        /// <summary>
        /// Builds all parameters and the four table definitions. Integrated mode changes several
        /// things at once: the server label shows the port, localhost names are blocked, SSL
        /// defaults to true, the port defaults to 995, the email cap gets a maximum, and the port,
        /// SSL and certificate options are left out of the parameter sets.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            var externalConfig = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);

            pServer = new ParameterSimple("Server", label: HostServices.Environment.IsRunningIntegratedInSense ? $"Server (port={DefaultPort})" : "Server")
            {
                ParameterMode = eInputParameterMode.RequiredAlways,
                Type = eInputParameterType.Text,
                IsConnectionParam = true
            };

            // Localhost server names are refused in integrated mode. Outside it they are refused
            // unless the external configuration allows local host access.
            if ((HostServices.Environment.IsRunningIntegratedInSense) || !(externalConfig.AllowLocalHostAccess))
            {
                pServer.AddValidationRule(new BlockLocalhostNameValidationRule());
            }


            pSSL = new ParameterSimple("SSL", label: "Use SSL")
            {
                ParameterMode = eInputParameterMode.RequiredAlways,
                Type = eInputParameterType.YesOrNo,
                DefaultValue = HostServices.Environment.IsRunningIntegratedInSense.ToString(),
                IsConnectionParam = true
            };

            pPort = new ParameterSimple("Port", label: "Port")
            {
                ParameterMode = eInputParameterMode.RequiredAlways,
                Type = eInputParameterType.PositiveInteger,
                DefaultValue = DefaultPort.ToString(),
                AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Unnecessary,
                IsConnectionParam = true
            };

            pUser = new ParameterSimple("Username",
                label: "Username",
                notes: "Email account user name. Note for Gmail, use this form to retrieve recent emails: recent:&lt;your-account&gt;@gmail.com (In POP recent mode, Gmail will present all messages from All Mail (Spam and Trash are excluded) from the last 30 days.)"
             )
                {
                    ParameterMode = eInputParameterMode.RequiredAlways,
                    Type = eInputParameterType.Text,
                    IsConnectionParam = true
                };

            pPwd = new ParameterSimple("Password", label: "Password")
            {
                ParameterMode = eInputParameterMode.RequiredAlways,
                Type = eInputParameterType.Text,
                UiType = eParameterExUIType.Password,
                IsConnectionParam = true,
                Encrypted = true
            };

            // When true, Connect attaches ValidateCertificateIgnoreSelfSigned, which accepts
            // certificates from unknown authorities but still validates the chain against the
            // server name.
            pIgnoreClientCertificateErrors = new ParameterSimple("ignoreClientCertificateErrors",
                 label: "Allow Self Signed Client Certificate",
                defaultValue: false.ToString(),
                parameterMode: eInputParameterMode.RequiredAlways,
                type: eInputParameterType.YesOrNo,
                notes: "You might wish to check this if you are receiving an 'The remote certificate is invalid according to the validation procedure' error or other certificate related error as long as you are sure you are connecting with the correct server."
            )
            { IsConnectionParam = true };

            // minimum 1 means a given value is at least one. A blank value leaves inputs.maxEmails
            // null.
            pMaxEmails = new ParameterSimple("MaxNoEmails",
                label: "Max Number Of Emails",
                notes: "Leave blank to return all emails.",
                parameterMode: eInputParameterMode.OptionalAlways,
                type: eInputParameterType.PositiveInteger,
                minimum: 1)
                {
                    AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Unnecessary
                };

            if (HostServices.Environment.IsRunningIntegratedInSense)
            {  // Set a ceiling, which is && with max emails if specified
                pMaxEmails.Notes = $"Leave blank to return up to {MaxEmailsIntegrated} emails.";
                pMaxEmails.Maximum = MaxEmailsIntegrated;
            }

            pMessageId = new ParameterSimple("MessageID",
                label: "Message ID",
                notes: @"This should be the value from the id column.",
                parameterMode: eInputParameterMode.OptionalAlways,
                type: eInputParameterType.Text)
            {
            };


            pTargetPath = new ParameterSimple("TargetPath",
                label: @"Target Path (including filename)",
                notes: "Include the full path and file name. Note that " + CONSTS.ProductName + " should have write file permissions to this location.",
                parameterMode: eInputParameterMode.OptionalAlways,
                type: eInputParameterType.Text)
            {
            };

            pAttachmentFileName = new ParameterSimple("AttachmentFileName",
                label: @"Attachment FileName",
                parameterMode: eInputParameterMode.OptionalAlways,
                type: eInputParameterType.Text);

            // One array of parameter sets is reused by all four tables, so they share the same
            // connection parameters. In integrated mode only user, password and server are
            // offered.
            var requireStandardBasicAuthAndServer = HostServices.Environment.IsRunningIntegratedInSense
                ? new[] { ParameterSetCreator.Required(pUser, pPwd, pServer) }
                : new[]
                {
                    ParameterSetCreator.Required(pUser, pPwd, pServer),
                    ParameterSetCreator.Optional(pPort, pSSL, pIgnoreClientCertificateErrors)
                };

            // The connection check itself is a Connect whose session is disposed at once;
            // onRequestTable runs it.
            ts.AddTableDefinition("CanAuthenticate")
                .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                .AddParameterSets(requireStandardBasicAuthAndServer)
                .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

            // MaxNoEmails applies only to this table.
            ts.AddTableDefinition("Messages")
                .AddParameterSets(requireStandardBasicAuthAndServer)
                .AsOptional(pMaxEmails)
                .SetColumns(Cols, eSchemaErrorMode.CreateFirstColumnIfNeeded, eSchemaColumnMode.AdditiveOnly)
                .SetNotes(HostServices.Environment.IsRunningIntegratedInSense ? $"This will return a maximum of {MaxEmailsIntegrated} results." : "");

            ts.AddTableDefinition("MessageAttachments")
                .AddParameterSets(requireStandardBasicAuthAndServer)
                .AsRequired(pMessageId);

            // Carries the Sync special requirement and needs the message id, attachment file name
            // and target path together.
            ts.AddTableDefinition("MessageDownloadAttachment")
                .AddParameterSets(requireStandardBasicAuthAndServer)
                .AsRequired(pMessageId, pAttachmentFileName, pTargetPath)
                .AddSpecialTableRequirements(eSpecialTableRequirement.Sync);
        }

        /// <summary>
        /// Reads and validates the parameters, then dispatches on the table name. An unknown name
        /// throws APIConnectorUnsupportedTableException.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            #region Get and check inputs
           
            var inputs = new Inputs();
            // All parameter reads happen inside this callback, so the copied values are the ones
            // validated for this request.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                inputs.user = pUser.CurrentValue;
                inputs.pwd = pPwd.CurrentValue;
                inputs.server = pServer.CurrentValue;
                inputs.ssl = pSSL.CurrentValueAsBool();
                inputs.user = pUser.CurrentValue;
                inputs.port = pPort.CurrentValueAsInt(DefaultPort);
                inputs.maxEmails = pMaxEmails.CurrentValueAsInt();
                inputs.messageId = pMessageId.CurrentValue;
                inputs.attachmentFileName = pAttachmentFileName.CurrentValue;
                inputs.targetPath = pTargetPath.CurrentValue;
                inputs.ignoreClientCertificateErrors = pIgnoreClientCertificateErrors.CurrentValueAsBool();
            });

            // A non-empty PasswordUnencrypted query parameter replaces the stored password. This
            // happens only outside integrated mode and only for LocalQDC requests.
            if (!HostServices.Environment.IsRunningIntegratedInSense && r.Environment == eEnvironment.LocalQDC && !String.IsNullOrEmpty(r.QueryParams["PasswordUnencrypted"]))
            {
                inputs.pwd = r.QueryParams["PasswordUnencrypted"];
            }
            #endregion

            switch (r.TableName)
            {
                case "CanAuthenticate":
                    // The authentication check only opens a session and disposes it. A connection
                    // or login failure surfaces as the APIConnectorException thrown by Connect.
                    WriteStandardAuthTable(r, () => { using (Connect(inputs, r)) { } return null; });
                    break;
                case "Messages":
                    Messages(inputs, r);
                    break;
                case "MessageAttachments":
                    // Both attachment tables first download the chosen message through
                    // GetMessageAttachments, which opens and closes its own session.
                    WriteAttachmentsTable(GetMessageAttachments(inputs, r), r);
                    break;
                case "MessageDownloadAttachment":
                    MessageDownloadAttachment(inputs, r, GetMessageAttachments(inputs, r));
                    break;
                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }


        /// <summary>
        /// Returns a connected, logged-in session that the caller must dispose. The proxy,
        /// certificate handler and UTF-8 encoding are set before Connect because they govern how
        /// the connection is made. Any failure, including a rejected login, is rethrown as
        /// APIConnectorException carrying the inner message.
        /// </summary>
        private Pop3 Connect(Inputs i, RequestPackage r)
        {

            try
            {
                var pop3 = new Pop3();
                if (HostServices.Environment.IsProxyEnabled)
                {
                    SetProxy(pop3.Proxy, HostServices.Environment.ProxyConfig);
                }

                if (i.ignoreClientCertificateErrors)
                {
                    pop3.ValidatingCertificate += ValidateCertificateIgnoreSelfSigned;
                }

                pop3.Encoding = Encoding.UTF8;

                // Only two modes are used: no TLS, or implicit TLS, where the handshake starts as
                // soon as the socket opens (the usual setup for port 995).
                SslMode ssl = SslMode.None;
                if (i.ssl == true)
                    ssl = SslMode.Implicit;
                
                // Connect and Login are tracked under separate labels, so a server that cannot be
                // reached and a rejected login are recorded apart.
                TrackAPICall(() => pop3.Connect(i.server, i.port, ssl),
                    TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "Connect")));
                TrackAPICall(() => pop3.Login(i.user, i.pwd), 
                    TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "Login")));
                return pop3;
            }
            catch (Exception e)
            {
                throw new APIConnectorException(String.Format("Error connecting to POP3 server ({0})", e.Message), this);
            }
        }

        /// <summary>
        /// Streams the Messages table. It lists the mailbox, works out an expected total for
        /// progress, then fetches each message in list order. Each message becomes a row, built
        /// from the cache when possible, and rows are written in batches of
        /// MessagesInFolderBatchSize. Any exception after connecting is rethrown as
        /// APIConnectorException with the inner message.
        /// </summary>
        private void Messages(Inputs inputs, RequestPackage r)
        {
            using (var dt = DataHelper.CreateEmptyDataTable(Cols))
            {
                DataHelper.SetKnownColumnTypes(dt, ColToDataTypeInfo);

                using (var pop3 = Connect(inputs, r))
                {
                    try
                    {

                        var messages = TrackAPICall(() => pop3.GetMessageList(), 
                            TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "GetMessageList")));
                        // msgCount is only the total shown in progress messages; the loop is
                        // stopped by the maxEmails and MaxEmailsIntegrated checks further down.
                        // For example, 500 listed messages with maxEmails 200 give msgCount 200.
                        int msgCount = messages.Count;

                        // Cloud integration mode limits
                        if (r.Environment == eEnvironment.DCS && HostServices.Environment.IsRunningIntegratedInSense)
                        {
                            // For DCS requests in integrated mode, maxEmails becomes the smaller
                            // of SENSE_PREVIEW_ROW_LIMIT and the user's value, or the limit itself
                            // when the user left the value blank.
                            inputs.maxEmails = Math.Min(CONSTS.SENSE_PREVIEW_ROW_LIMIT, inputs.maxEmails ?? CONSTS.SENSE_PREVIEW_ROW_LIMIT);
                        }

                        if (inputs.maxEmails != null)
                        {
                            msgCount = Math.Min(msgCount, inputs.maxEmails.Value);
                        }

                        if (HostServices.Environment.IsRunningIntegratedInSense)
                        {
                            msgCount = Math.Min(msgCount, MaxEmailsIntegrated);
                        }

                        // msgNum counts every listed message, including those skipped for lacking
                        // a UID, so the progress and cap checks compare against list position
                        // rather than rows written.
                        int msgNum = 0;
                        int msgFromCache = 0;
                        foreach (var message in messages)
                        {
                            msgNum++;

                            var mime = TrackAPICall(() => pop3.GetMailMessage(message.SequenceNumber),
                                TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "GetMailMessage")));

                            string uniqueId = message.UniqueId;
                            // A message without a UID produces no row and is not cached, since the
                            // UID is both the id column value and part of the cache key.
                            if (String.IsNullOrEmpty(uniqueId))
                            {
                                Logger.Warn(this, String.Format("No UID found for {0}", message.SequenceNumber));
                            }
                            else
                            {

                                Logger.Trace(this, String.Format("About to process email {0}, uid = {1}", msgNum, uniqueId));
                                Email email = null;
                                bool hasError = false;
                                try
                                {
                                    // The key is a hash of the UID, so a later request that meets
                                    // the same UID reads the stored Email instead of rebuilding
                                    // it.
                                    var cacheKey = GetCacheKey("UID", uniqueId);                                  
                                    var cacheVal = Cache.GetFromCache(cacheKey);
                                    if (!String.IsNullOrEmpty(cacheVal))
                                    {
                                        email = Email.Get(cacheVal);
                                        msgFromCache++;
                                    }
                                    else
                                    {
                                        email = new Email();
                                        PopulateEmail(email, mime, uniqueId);
                                        // The newly built Email is stored in serialised form;
                                        // Email.Get on a later cache hit reads that form back.
                                        Cache.SaveToCache(cacheKey, email.Serialise());
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.Error(this, e,
                                        String.Format("Error processing message number {0} (uid = {1})", msgNum, uniqueId));
                                    // A failure while building or caching marks this message's row
                                    // with ERROR in the Status column instead of aborting the
                                    // whole table.
                                    hasError = true;
                                }

                                // Progress is reported on every tenth message, at 10, 20, 30 and
                                // so on out of msgCount.
                                if (msgNum % 10 == 0)
                                {
                                    r.Progress.Set(msgCount, msgNum,
                                        String.Format("Downloaded {0} of {1} emails ({2} retrieved from cache)", msgNum, msgCount, msgFromCache));
                                }

                                // Cancellation is checked before the current row is added. The
                                // break still reaches the final r.Write below, so rows already
                                // collected are written.
                                if (r.Progress.Cancelled)
                                    break;

                                DataRow email_row = CreateRow(dt, email, hasError);
                                dt.Rows.Add(email_row);

                                // Flushing and clearing keeps at most MessagesInFolderBatchSize
                                // rows in memory at a time.
                                if (dt.Rows.Count >= MessagesInFolderBatchSize)
                                {
                                    r.Write(dt);
                                    dt.Rows.Clear();
                                }

                                // Stops after the list position reaches maxEmails; with maxEmails
                                // 200 the loop ends after the 200th message.
                                if (inputs.maxEmails != null && msgNum >= inputs.maxEmails)
                                    break;
                                
                                // Stop processing if Sense Preview and we have max a number of rows
                                if (HostServices.Environment.IsRunningIntegratedInSense && msgNum >= MaxEmailsIntegrated)
                                {
                                    Logger.Warn(this, $"Limited to {msgNum} results.");
                                    break;
                                }
                            }
                        }
                        // Writes whatever remains after the last full batch, which may be an empty
                        // table.
                        r.Write(dt);
                    }
                    catch (Exception e)
                    {
                        throw new APIConnectorException(String.Format("Error getting messages ({0})", e.Message), this);
                    }
                }
            }

        }

        /// <summary>
        /// Copies the parsed message into email. From first takes the whole From collection as
        /// text, then is replaced by the bare address of the first sender when there is one. Body
        /// and Html stay unset when the message lacks that part, and the sent times are copied only
        /// when a Date header object exists.
        /// </summary>
        private static void PopulateEmail(Email email, MailMessage mail, string uid)
        {
            email.Id = uid;
            if (mail.From != null)
            {
                email.From = mail.From.ToString();
                if (mail.From.Count > 0)
                {
                    email.From = mail.From[0].Address;
                }
            }
            email.InReplyTo = mail.InReplyTo.ToString();
            email.To = GetRecipients(mail.To);
            email.Cc = GetRecipients(mail.CC);
            email.Bcc = GetRecipients(mail.Bcc);
            email.Subject = mail.Subject;
            if (mail.HasBodyText)
            {
                email.Body = mail.BodyText;
            }
            if (mail.HasBodyHtml)
            {
                email.Html = mail.BodyHtml;
            }
            // NoAttachments is left unset when the collection is null.
            if (mail.Attachments != null) email.NoAttachments = mail.Attachments.Count;

            if (mail.Date != null)
            {
                email.SentLocalTime = mail.Date.LocalTime;
                email.SentOriginalTime = mail.Date.OriginalTime;
                email.SentUniversalTime = mail.Date.UniversalTime;
            }
        }

        /// <summary>
        /// Builds one Messages row. Times are written as invariant strings in DateFormatString
        /// because the columns are declared Timestamp with that format, and Status is ERROR or OK
        /// from hasError.
        /// </summary>
        private DataRow CreateRow(DataTable dt, Email email, bool hasError)
        {
            DataRow row = dt.NewRow();
            row["id"] = email.Id;
            row["to"] = email.To;
            row["cc"] = email.Cc;
            row["bcc"] = email.Bcc;
            row["from"] = email.From;
            row["subject"] = email.Subject;
            row["sentLocalTime"] = email.SentLocalTime.EXT_ToStringInvariant(DateFormatString);
            row["sentOriginalTime"] = email.SentOriginalTime.EXT_ToStringInvariant(DateFormatString);
            row["sentUniversalTime"] = email.SentUniversalTime.EXT_ToStringInvariant(DateFormatString);
            row["text"] = email.Body;
            row["inReplyTo"] = email.InReplyTo;
            row["html"] = email.Html;
            row["attachments"] = email.NoAttachments;            
            row["Status"] = hasError ? "ERROR" : "OK";
            return row;
        }


        /// <summary>
        /// Opens a new session and finds the list entry matching messageId, the value from the id
        /// column. It downloads that message and returns its attachment collection. An unknown id
        /// throws APIConnectorException.
        /// </summary>
        private AttachmentCollection GetMessageAttachments(Inputs i, RequestPackage r)
        {
            using (var pop3 = Connect(i, r))
            {
                var messages = TrackAPICall(() => pop3.GetMessageList(), 
                    TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "GetMessageList")));
                var message = messages.Find(i.messageId);
                if (message == null)
                {
                    throw new APIConnectorException(String.Format("Could not find message with ID='{0}'.", i.messageId), this);
                }
                var mime = TrackAPICall(() => pop3.GetMailMessage(message.SequenceNumber),
                    TrackingInfo.Table(r.TableName, ExtraInfo.Create(TrackKey, "GetMailMessage")));

                return mime.Attachments;
            }
        }


        /// <summary>
        /// For the three Timestamp columns, returns a combined timestamp, a date and a time field
        /// built by slicing the stored string. The left 10 characters are read as DD-MM-YYYY and
        /// the 8 characters from position 12 as hh:mm:ss, skipping the separator at position 11.
        /// Other columns get null.
        /// </summary>
        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {

            if (ColToDataTypeInfo.ContainsKey(columnName) 
             && ColToDataTypeInfo[columnName].DataType == eDataType.Timestamp)
            {
                return new[]
                {
                    GetAdditionalFieldsHelper.Timestamp($"left({columnName}, 10) & ' ' & mid({columnName}, 12, 8)",
                        "DD-MM-YYYY hh:mm:ss", qualifier, columnName),
                    GetAdditionalFieldsHelper.Date($"left({columnName}, 10)",
                        "DD-MM-YYYY", qualifier, columnName),
                    GetAdditionalFieldsHelper.Time($"mid({columnName}, 12, 8)",
                        "hh:mm:ss", qualifier, columnName)
                };
            }

            return null;
         
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are compiled only in DEBUG builds.
        /// It writes an Info-level session log named MailboxPOP3Connector.log, or logFileName.log,
        /// beside the executing assembly.
        /// </summary>
        [Conditional("DEBUG")]
        static void SetLogger(Pop3 pop3, string logFileName = "")
        {
            if (string.IsNullOrEmpty(logFileName))
            {
                logFileName = "MailboxPOP3Connector";
            }
            string exePath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);

            // create new file writer and set the detail level recorded
            pop3.LogWriter = new FileLogWriter(Path.Combine(exePath, String.Format("{0}.log", logFileName)), LogLevel.Info);
        }

        /// <summary>
        /// Routes the session through an HTTP CONNECT proxy, using host, port, domain and
        /// credentials from ProxyConfigHelper. Connect calls it only when the host reports a proxy
        /// enabled.
        /// </summary>
        static void SetProxy(Proxy proxy, APIConnectorInterfaces.Interfaces.IProxyConfig proxyConfig)
        {
            ProxyConfigHelper proxyHelper = new ProxyConfigHelper(proxyConfig);
            proxy.ProxyType = Rebex.Net.ProxyType.HttpConnect;
            proxy.Host = proxyHelper.Host;
            proxy.Port = proxyHelper.Port;
            proxy.Domain = proxyHelper.Domain;
            proxy.UserName = proxyHelper.Username;
            proxy.Password = proxyHelper.Password;
        }


        /// <summary>
        /// Writes one row per attachment with its file name and media type; an empty collection
        /// yields an empty table.
        /// </summary>
        private void WriteAttachmentsTable(AttachmentCollection atts, RequestPackage r)
        {
            using (var dt = DataHelper.CreateEmptyDataTable("FileName", "MimeType"))
            {
                foreach (Rebex.Mail.Attachment att in atts)
                {
                    dt.Rows.Add(att.FileName, att.ContentType.MediaType);
                }

                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Saves the first attachment whose FileName equals attachmentFileName exactly
        /// (case-sensitive) to targetPath and reports a single Status row: OK, Not Found, or the
        /// exception message. The path permission check runs before Save, so a refused path ends
        /// with its exception message and no file is written.
        /// </summary>
        private void MessageDownloadAttachment(Inputs i, RequestPackage r, AttachmentCollection atts)
        {
            using (var dt = DataHelper.CreateEmptyDataTable("Status"))
            {
                try
                {
                    var match = atts.FirstOrDefault(a => a.FileName == i.attachmentFileName);
                    if (match != null)
                    {
                        HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(i.targetPath);

                        match.Save(i.targetPath);
                        dt.Rows.Add("OK");
                    }
                    else
                    {
                        dt.Rows.Add("Not Found");
                    }
                }
                catch (Exception e)
                {
                    dt.Rows.Add(e.Message);
                }

                r.WriteSingle(dt);
            }
        }

        /// <summary>
        /// Joins each address's text with commas and no spaces. A null or empty collection gives an
        /// empty string.
        /// </summary>
        private static string GetRecipients(MailAddressCollection ads)
        {
            List<string> sts = new List<string>();
            if (ads != null && ads.Count > 0)
            {
                foreach (var ad in ads)
                {
                    sts.Add(ad.ToString());
                }
            }

            return String.Join(",", sts.ToArray());
        }


        /// <summary>
        /// Accept self-signed or unknown-CA certificates while still checking host name, validity period and usage
        /// </summary>
        private static void ValidateCertificateIgnoreSelfSigned(object sender, SslCertificateValidationEventArgs e)
        {
            // AllowUnknownCa lifts only the trusted-root requirement. A missing chain, or any
            // other validation failure, rejects the connection.
            ValidationResult result = e.CertificateChain != null
                ? e.CertificateChain.Validate(e.ServerName, ValidationOptions.AllowUnknownCa)
                : null;

            if (result != null && result.Valid)
            {
                e.Accept();
            }
            else
            {
                e.Reject();
            }
        }

        /// <summary>
        /// Hashes prefix and input joined with no separator, so prefix "UID" and input "abc" hash
        /// the string "UIDabc".
        /// </summary>
        private static string GetCacheKey(string prefix, string hashInput)
        {
            return Util.Sha1HashNotSecure(prefix + hashInput);
        }

        /// <summary>
        /// Returns the same band for every table and input.
        /// </summary>
        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.USDTIER4;
        }
    }
}
