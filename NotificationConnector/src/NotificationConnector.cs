/*
 * Exposes SMTP email sending as a connector: PopulateTableSet defines the parameters and tables,
 * and onRequestTable serves them. Each request copies the validated parameter values into a fresh
 * Inputs object, which then drives ConnectSmtp and SendEmail. The outcome is written as a one-row
 * status table by writeSendEmailTable. When the host reports integrated mode, the table set
 * shrinks to an authentication check plus a SendEmail without attachments, the connection is
 * forced to implicit SSL on port 465, and the result table loses its attachment count column.
 * Otherwise local files can be attached, and sending can be deferred by up to 120 seconds on a
 * background task.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using Rebex.Mail;
using Rebex.Net;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NotificationConnector
{

    /// <summary>
    /// Also implements ITableWriter so the connector itself can serve as a writer that discards
    /// output, used when a delayed send finishes after the response has already been written.
    /// </summary>
    internal class NotificationConnector : APIConnectorBase, ITableWriter
    {
        /// <summary>
        /// Key passed to ExtraInfo.Create for every tracked SMTP call, paired with "Connect",
        /// "Login" or "Send" so the three steps can be told apart.
        /// </summary>
        private const string SMTP_TRACK_KEY = "SMTP";

        /// <summary>
        /// Result columns outside integrated mode; the order must match the order of values passed
        /// to dt.Rows.Add in writeSendEmailTable.
        /// </summary>
        private readonly string[] COLS = new[] { "status", "result", "filesattached" };
        /// <summary>
        /// Result columns in integrated mode, the same as COLS without the attachment count.
        /// </summary>
        private readonly string[] COLS_SENSE = new[] { "status", "result" };

        /// <summary>
        /// The parameters are held in fields because PopulateTableSet creates them and
        /// onRequestTable later reads their CurrentValue; they are shared across requests, which is
        /// why each request copies the values out.
        /// </summary>
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pFromName;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pFromEmail;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pTo;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pCC;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pSmtpServer;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pMessage;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pSubject;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pUsername;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pPassword;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pFileAttachment1;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pHtml;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pSSLMode;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pDelay;
        private APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple pPort;

        /// <summary>
        /// Limit in decimal megabytes: the size checks multiply by 1000 * 1000, so 10 means
        /// 10,000,000 bytes per file, and also in total on the non-cloud path.
        /// </summary>
        private const long MAX_ATTACHMENT_SIZE_MB = 10;
        /// <summary>
        /// Upper bound for the fileAttachment1..fileAttachmentN query keys read by GetFiles, and
        /// the count quoted in the SendEmail table notes.
        /// </summary>
        private const int MAX_NO_ATTACHMENTS = 5;

        /// <summary>
        /// Used as the Port default on integrated hosts, and again inside ConnectSmtp, where it
        /// replaces whatever port was entered.
        /// </summary>
        private const int DefaultPortIntegrated = 465;

        /// <summary>
        /// Per-request snapshot of parameter values; one instance is created in onRequestTable and
        /// passed through ConnectSmtp and SendEmail, which may overwrite Port and fromName on it.
        /// </summary>
        class Inputs
        {
            internal string fromName;
            internal string fromEmail;
            internal string to;
            internal string cc;
            internal string SMTPServer;
            internal string Message;
            internal string Subject;
            internal string Username;
            internal string Password;
            internal string SSLmode;
            internal string FileAttachment1;
            internal int? Port;
            internal bool html;
            /// <summary>
            /// This initializer is replaced by the parameter value in onRequestTable; a null from
            /// CurrentValueAsInt makes the "&gt; 0" test there false, so the email is sent at once.
            /// </summary>
            internal int? delayInSeconds = 0;
        }

        public override string Name { get { return "Garvovex Notification Connector"; } }

        public override string HelpUrl { get { return ConvertHelpIdToURL("helpid:Notification_connector"); } }

        /// <summary>
        /// Connection parameters (user, password, server, port, SSL mode) are flagged
        /// IsConnectionParam and use Simple mode, while message fields use Dynamic mode; which of
        /// them are required depends on the host mode chosen below.
        /// </summary>
        protected override void PopulateTableSet(TableSet ts)
        {
            var isRunningIntegratedInSense = HostServices.Environment.IsRunningIntegratedInSense;

            var limitationsConfig = new ExternalConfigWrapper(HostServices.Environment.ExternalConfig);

            pUsername = new ParameterSimple("UserName") { Label = "UserName", AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Allow, Type = eInputParameterType.String, ParameterMode = eInputParameterMode.Simple, IsConnectionParam = true };
            pPassword = new ParameterSimple("Password") { Label = "Password", AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.Allow, Type = eInputParameterType.String, UiType = eParameterExUIType.Password, Encrypted = true, ParameterMode = eInputParameterMode.Simple, IsConnectionParam = true };
            pSmtpServer = new ParameterSimple("SMTPServer") { Label = "SMTPServer", Type = eInputParameterType.String, ParameterMode = eInputParameterMode.Simple, IsConnectionParam = true };

            // The server name gets the localhost-blocking rule whenever running integrated, or
            // when the external configuration does not allow localhost access.
            if ((HostServices.Environment.IsRunningIntegratedInSense) || (!limitationsConfig.AllowLocalHostAccess))
            {
                pSmtpServer.AddValidationRule(new BlockLocalhostNameValidationRule());
            }

            pPort = new ParameterSimple("Port") { Label = "Port", ParameterMode = eInputParameterMode.Simple, Type = eInputParameterType.Integer, IsConnectionParam = true };

            // SetValidateAgainstPossibleVals restricts the value to the three SslMode names, which
            // is what ConnectSmtp relies on when it passes the string to Enum.Parse.
            pSSLMode = new ParameterSimple("SSLmode")
            {
                Label = "SSL Mode",
                ParameterMode = eInputParameterMode.Simple,
                Type = eInputParameterType.String,
                UiType = eParameterExUIType.DropDownListBox,
                Notes = "Set SSL mode.",
                IsConnectionParam = true
            }.SetPossibleValues(SslMode.None.ToString(), SslMode.Implicit.ToString(), SslMode.Explicit.ToString()).SetValidateAgainstPossibleVals();

            // Only defaults are set here; ConnectSmtp applies port 465 and implicit SSL on
            // integrated hosts regardless of the values supplied.
            if (HostServices.Environment.IsRunningIntegratedInSense)
            {
                pPort.DefaultValue = NotificationConnector.DefaultPortIntegrated.ToString();
                pSSLMode.DefaultValue = SslMode.Implicit.ToString();
            }

            pFromName = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("fromName") { Label = "From Name", Type = eInputParameterType.String, ParameterMode = eInputParameterMode.Dynamic };
            pFromEmail = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("fromEmail") { Label = "From Email", Type = eInputParameterType.String, ParameterMode = eInputParameterMode.Dynamic };
            pTo = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("to") { Label = "To", Notes = "Enter one or more ; separated email addresses.", Type = eInputParameterType.String, ParameterMode = eInputParameterMode.Dynamic };
            pCC = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("cc") { Label = "CC", Notes = "Enter one or more ; separated email addresses.", Type = eInputParameterType.String, ParameterMode = eInputParameterMode.Dynamic };
            pMessage = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("message") { Label = "Message", Type = eInputParameterType.String, UiType = eParameterExUIType.TextArea, ParameterMode = eInputParameterMode.Dynamic };
            // Messages longer than 70000 characters fail parameter validation before any
            // connection is made.
            pMessage.AddValidationRule(new LengthValidationRule(70000));
            pSubject = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("subject") { Label = "Subject", Type = eInputParameterType.String, ParameterMode = eInputParameterMode.Dynamic };
            pFileAttachment1 = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("fileAttachment1") { Label = "File Attachment 1", Notes = "See docs for how to attach multiple files. Each attachment must be " + MAX_ATTACHMENT_SIZE_MB + "MB or smaller.", Type = eInputParameterType.String, ParameterMode = eInputParameterMode.Dynamic };
            // Defaults to true, so the body goes into BodyHtml unless this is explicitly turned
            // off.
            pHtml = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("html") { Label = "HTML", Type = eInputParameterType.Boolean, DefaultValue = true.ToString(), AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.AllowWithDefaults, ParameterMode = eInputParameterMode.Dynamic };

            // Minimum and Maximum bound the delay to 0..120 seconds; onRequestTable applies it by
            // sleeping on a background task.
            pDelay = new APIConnectorInterfaces.Tables_and_Data.Parameters.ParameterSimple("delayInSeconds") { Label = "Delay (Seconds)", Notes = "Queues the email to be sent after this many seconds. This may be useful to give the application a chance to finish reloading before sending a copy of it as an attachment.", Type = eInputParameterType.Integer, Maximum = 120, Minimum = 0, DefaultValue = "0", AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.AllowWithDefaults, ParameterMode = eInputParameterMode.Dynamic };

            // Integrated mode registers a connection check table and a SendEmail in which From
            // Name is required and attachments and delay are not offered; the other branch makes
            // From Name optional and adds the attachment, delay and subset-column options.
            if (isRunningIntegratedInSense)
            {
                // The connection check reads the "authenticated" column, expecting "true", with
                // the error text in "error_message"; the row comes from WriteStandardAuthTable in
                // onRequestTable.
                ts.AddTableDefinition("CanAuthenticate")
                    .SetIsConnectionCheckTable("authenticated", "true", "error_message")
                    .AsRequired(this.pUsername)
                    .AsOptional(this.pPassword)
                    .AsRequired(this.pSmtpServer, this.pPort, this.pSSLMode)
                    .SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));
                ts.AddTableDefinition("SendEmail")
                    .AsRequired(this.pUsername)
                    .AsOptional(this.pPassword)
                    .AsRequired(this.pSmtpServer, this.pPort, this.pSSLMode)
                    .AsRequired(this.pTo, this.pSubject, this.pMessage)
                    .AsOptional(this.pHtml)
                    .AsRequired(this.pFromName)
                    .AsOptional(this.pFromEmail, this.pCC)
                    .SetColumns(COLS)
                    .SetNotes("Allows you to send an email.");

            }
            else
            {
                ts.AddTableDefinition("SendEmail")
                    .AsRequired(this.pUsername)
                    .AsOptional(this.pPassword)
                    .AsRequired(this.pSmtpServer, this.pPort, this.pSSLMode)
                    .AsRequired(this.pTo, this.pSubject, this.pMessage)
                    .AsOptional(this.pHtml, this.pFromName, this.pFromEmail, this.pCC, this.pFileAttachment1, this.pDelay)
                    .AddSpecialTableRequirements(eSpecialTableRequirement.CanHaveSubsetColumns)
                    .SetColumns(COLS)
                    .SetNotes("Allows you to send an email with up to " + MAX_NO_ATTACHMENTS + " attachments.");
            }
        }

        /// <summary>
        /// Dispatches on the requested table name after validation; any name other than the two
        /// tables throws APIConnectorUnsupportedTableException.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {
            var Inputs = new Inputs();
            // Values are read inside the callback of the thread-safe validation call and copied
            // into the local Inputs. Later work, including a delayed background send, then uses
            // this request's values rather than the shared parameter fields.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r,
                () =>
                {
                    Inputs.fromName = pFromName.CurrentValue;
                    Inputs.fromEmail = pFromEmail.CurrentValue;
                    Inputs.to = pTo.CurrentValue;
                    Inputs.cc = pCC.CurrentValue;
                    Inputs.SMTPServer = pSmtpServer.CurrentValue;
                    Inputs.Port = pPort.CurrentValueAsInt();
                    Inputs.Message = pMessage.CurrentValue;
                    Inputs.Subject = pSubject.CurrentValue;
                    Inputs.Username = pUsername.CurrentValue;
                    Inputs.Password = pPassword.CurrentValue;
                    Inputs.FileAttachment1 = pFileAttachment1.CurrentValue;
                    Inputs.html = pHtml.CurrentValueAsBool();
                    Inputs.SSLmode = pSSLMode.CurrentValue;
                    Inputs.delayInSeconds = pDelay.CurrentValueAsInt();
                });

            var TableName = r.TableName;

            switch (TableName)
            {
                case "CanAuthenticate":
                    // ConnectSmtp throws APIConnectorException on any connect or login failure. On
                    // success the using block disposes the client at once, because only the
                    // ability to connect and log in is being tested. The null return is what gets
                    // passed to WriteStandardAuthTable.
                    base.WriteStandardAuthTable(
                        r, 
                        () =>
                        {
                            using (ConnectSmtp(Inputs, r))
                            {
                            }

                            return null;
                        });
                    break;
                case "SendEmail":
                    // Example: a delay of 30 starts a task that sleeps 30,000 ms and then sends.
                    // The caller immediately gets the row "delayed/unknown", "Delay of 30 seconds
                    // was requested.", "Unknown.", so the real outcome is never reported back.
                    if (Inputs.delayInSeconds > 0)
                    {
                        // The background send passes this as the table writer, and its
                        // ITableWriter.WriteTable drops the table. Whether the delayed send
                        // succeeds or fails is therefore not returned to anyone, though SendEmail
                        // still logs failures.
                        Task.Factory.StartNew(() =>
                        {
                            System.Threading.Thread.Sleep((Inputs.delayInSeconds.Value) * 1000);
                            SendEmail(Inputs, r, this);
                        });
                        writeSendEmailTable(r.TableWriter, "delayed/unknown", "Delay of " + Inputs.delayInSeconds.Value + " seconds was requested.", "Unknown.");
                    }
                    else
                    {
                        // Immediate path: SendEmail writes an "ok" or "failure" row to the
                        // request's writer, and because it catches its own exceptions, errors
                        // arrive as a row rather than as a thrown exception.
                        SendEmail(Inputs, r, r.TableWriter);
                    }
                    
                    break;
                default:
                    throw new APIConnectorUnsupportedTableException(this, r.TableName);
            }
        }


        /// <summary>
        /// Accepts and drops every table and returns true; this is the writer handed to delayed
        /// sends.
        /// </summary>
        bool ITableWriter.WriteTable(DataTable dt, AdditionalWriteTableInfo x)
        {
            return true;
        }

        /// <summary>
        /// Collects the non-empty values of fileAttachment1 to fileAttachment5 from the raw query
        /// in numeric order. Gaps are skipped, so fileAttachment1 and fileAttachment3 give a
        /// two-item list, and keys above 5 are ignored.
        /// </summary>
        private static List<string> GetFiles(NameValueCollection query)
        {
            var files = new List<string>();

            for (int i = 1; i <= MAX_NO_ATTACHMENTS; i++)
            {
                string file = query[string.Format("fileAttachment{0}", i)];
                if (!string.IsNullOrEmpty(file))
                {
                    files.Add(file);
                }
            }
            return files;
        }

        /// <summary>
        /// Returns a connected client, logged in when a password is given, which the caller must
        /// dispose. Any exception inside, including Enum.Parse failing on a missing or unknown SSL
        /// mode, is wrapped in an APIConnectorException whose message carries the inner message.
        /// </summary>
        private Smtp ConnectSmtp(Inputs i, RequestPackage r)
        {
            try
            {
                var smtp = new Smtp();

                // The proxy is configured before Connect, so the connection itself goes through
                // it.
                if (base.HostServices.Environment.IsProxyEnabled)
                {
                    SetProxy(smtp.Proxy, base.HostServices.Environment.ProxyConfig);
                }

                // UTF-8 is set on the client before connecting, so it applies to everything sent
                // through this connection.
                smtp.Encoding = Encoding.UTF8;

                SslMode sslModeToUse = ((SslMode)Enum.Parse(typeof(SslMode), i.SSLmode));
                // All three valid modes share one branch. The default branch throws only for an
                // SslMode value outside them, and that exception is itself wrapped by the catch
                // below.
                switch (sslModeToUse)
                {
                    case SslMode.None:
                    case SslMode.Implicit:
                    case SslMode.Explicit:
                        // On integrated hosts both the parsed mode and the port are replaced with
                        // implicit SSL and 465; Port is changed on the shared Inputs object as
                        // well.
                        if (base.HostServices.Environment.IsRunningIntegratedInSense)
                        {
                            sslModeToUse = SslMode.Implicit;
                            i.Port = DefaultPortIntegrated;
                        }

                        // i.Port.Value throws when no port was supplied outside integrated mode,
                        // and the catch below reports that as a connection error.
                        base.TrackAPICall(() => smtp.Connect(i.SMTPServer, i.Port.Value, sslModeToUse), TrackingInfo.Table(r.TableName, ExtraInfo.Create(SMTP_TRACK_KEY, "Connect")));
                        // Login is skipped when the password is null or empty, so a username alone
                        // leads to an unauthenticated session.
                        if (!String.IsNullOrEmpty(i.Password))
                            base.TrackAPICall(() => smtp.Login(i.Username, i.Password), TrackingInfo.Table(r.TableName, ExtraInfo.Create(SMTP_TRACK_KEY, "Login")));

                        return smtp;

                    default: 
                        throw new APIConnectorException(string.Format("Unexpected SSLMode: {0}", sslModeToUse), this);
                }

            }
            catch (Exception ex)
            {
                throw new APIConnectorException(String.Format("Error connecting to Smtp server ({0})", ex.Message), ex);
            }
        }

        /// <summary>
        /// Copies host, port, domain and credentials from ProxyConfigHelper onto the client's
        /// proxy, always using the HTTP CONNECT proxy type.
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
        /// Builds and sends one message, then writes a status row. Any exception, including
        /// connection errors and missing or oversize cloud attachments, is caught at the end. It is
        /// logged with the recipients, subject and message, and becomes a "failure" row holding the
        /// exception text and an empty attachment count.
        /// </summary>
        private void SendEmail(Inputs i, RequestPackage r, ITableWriter tblWriterToUse)
        {
            try
            {
                using (var smtp = ConnectSmtp(i, r))
                {
                    // A default sender name is filled in only outside integrated mode; integrated
                    // SendEmail declares From Name as required.
                    if (string.IsNullOrEmpty(i.fromName) && HostServices.Environment.IsRunningIntegratedInSense == false)
                    {
                        i.fromName = string.Format("{0} Notification Connector ({1})", CONSTS.ProductName, Environment.MachineName);
                    }

                    // Falls back to Username only when fromEmail is null; an empty string is kept
                    // as is. Example: fromName "Ops", fromEmail null and Username "alerts" give
                    // the From text "Ops <alerts>".
                    string From = i.fromEmail != null ? i.fromEmail : i.Username;

                    var email = new MailMessage
                    {
                        From = string.Format("{0} <{1}>", i.fromName, From),
                        Subject = i.Subject
                    };

                    // Recipients are split on ';' and trimmed, so "a ; b" adds "a" and "b"; CC is
                    // processed the same way, but only when it is non-empty.
                    foreach (string to in i.to.Split(';'))
                        email.To.Add(to.Trim());

                    if (!string.IsNullOrEmpty(i.cc))
                        foreach (string to in i.cc.Split(';'))
                            email.CC.Add(to.Trim());

                    // The same message text is used either as the HTML body or as the plain-text
                    // body, never both.
                    if (i.html)
                        email.BodyHtml = i.Message;
                    else
                        email.BodyText = i.Message;

                    // Attachments are only handled outside integrated mode. In the cloud
                    // environment only the fileAttachment1 parameter is used, and a missing or
                    // oversize file fails the whole send. Other environments read up to five paths
                    // from the query and skip files that are too large or cannot be attached.
                    if (HostServices.Environment.IsRunningIntegratedInSense == false)
                    {
                        if (r.Environment == eEnvironment.CLOUD)
                        {
                            string file = i.FileAttachment1;
                            if (!String.IsNullOrEmpty(file))
                            {
                                // The permission check runs before the existence check, so a
                                // disallowed path fails with the checker's exception whether or
                                // not the file exists.
                                HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(file);
                                if (File.Exists(file))
                                {
                                    var fi = new FileInfo(file);

                                    // Single-file limit: a file of 10,000,001 bytes throws here,
                                    // ending the send with a failure row.
                                    if (fi.Length > (MAX_ATTACHMENT_SIZE_MB * 1000 * 1000))
                                        throw new APIConnectorException(string.Format("File {0} is greater than {1}MB. ", file, MAX_ATTACHMENT_SIZE_MB) + string.Format("You are permitted up to 5 attachments totalling no more than {0}MB is size. ", MAX_ATTACHMENT_SIZE_MB) + "If you feel you need more please contact us.", this);

                                    email.Attachments.Add(new Rebex.Mail.Attachment(file));
                                }
                                else
                                    throw new APIConnectorException(String.Format("Could not find file {0}", file), this);
                            }
                        }
                        else
                        {
                            // Running total of accepted bytes, because the limit also applies to
                            // the sum. Example: a 6,000,000-byte file is accepted (total
                            // 6,000,000), a following 5,000,000-byte one is skipped since
                            // 11,000,000 exceeds 10,000,000, and a third of 3,000,000 is still
                            // accepted.
                            long totalSize = 0;
                            foreach (string f in GetFiles(r.QueryParams))
                            {
                                HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(f);
                                if (File.Exists(f))
                                {

                                    var fi = new FileInfo(f);
                                    if (fi.Length > (MAX_ATTACHMENT_SIZE_MB * 1000 * 1000))
                                    {
                                        // skip files that are too large
                                        base.Logger.Trace(this, string.Format("Skipping file {0} because it is > {1}MB.", f, MAX_ATTACHMENT_SIZE_MB));
                                    }
                                    else if (fi.Length + totalSize > (MAX_ATTACHMENT_SIZE_MB * 1000 * 1000))
                                    {
                                        // skip files that cause cumulative size to go over limit
                                        base.Logger.Trace(this, string.Format("Skipping file {0} because it would cause total attachments to exceed {1}MB.", f, MAX_ATTACHMENT_SIZE_MB));
                                    }
                                    else
                                    {
                                        // totalSize grows only after the Attachment is created and
                                        // added, so a file that fails to attach does not use up
                                        // the size budget.
                                        try
                                        {
                                            email.Attachments.Add(new Rebex.Mail.Attachment(f));
                                            totalSize += fi.Length;
                                        }
                                        catch (Exception ex)
                                        {
                                            // skip files that cause any problem
                                            base.Logger.Error(this, ex, "Error attaching file " + f);
                                        }
                                    }
                                }
                                else
                                    throw new APIConnectorException(String.Format("Could not find file {0}", f), this);
                            }
                        }
                    }

                    // Send is tracked like connect and login. The count written afterwards is the
                    // number of attachments actually added, so skipped files are not counted.
                    base.TrackAPICall(() => smtp.Send(email), TrackingInfo.Table(r.TableName, ExtraInfo.Create(SMTP_TRACK_KEY, "Send")));

                    writeSendEmailTable(tblWriterToUse, "ok", "email sent", email.Attachments.Count.ToString());
                }
            }
            catch (Exception ex)
            {
                base.Logger.Error(this, ex, "Error sending email", new AdditionalInfo { { "to", i.to }, { "Subject", i.Subject }, { "Message", i.Message } });
                writeSendEmailTable(tblWriterToUse, "failure", ex.Message, "");
            }
        }

        /// <summary>
        /// Writes a single-row table through the given writer. Integrated mode writes only status
        /// and result and drops fileCount, matching the two-column set.
        /// </summary>
        private void writeSendEmailTable(ITableWriter tbl, string status, string result, string fileCount)
        {
            if (HostServices.Environment.IsRunningIntegratedInSense == false)
            {
                using (var dt = base.DataHelper.CreateEmptyDataTable(COLS))
                {
                    dt.Rows.Add(status, result, fileCount);
                    tbl.WriteTable(dt, AdditionalWriteTableInfo.SingleTable);
                }
            }
            else
            {
                using (var dt = base.DataHelper.CreateEmptyDataTable(COLS_SENSE))
                {
                    dt.Rows.Add(status, result);
                    tbl.WriteTable(dt, AdditionalWriteTableInfo.SingleTable);
                }
            }
        }

        /// <summary>
        /// Always reports the Team price band.
        /// </summary>
        public override ePriceBand GetPriceBand()
        {
            return ePriceBand.Team;
        }
    }
}
