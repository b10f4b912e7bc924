/*
 * Sends mail through NotificationConnector and reads it back with MailboxIMAPConnector and
 * MailboxPOP3Connector, then moves files through FileTransferConnector over FTP and SFTP. Host,
 * ports, account, home and Maildir come from MAILFTP_ environment variables. Each mail test sends
 * its own message with a GUID in the subject and finds it by that subject, so older mail in the
 * box does not disturb it. Load, Run, Column and Connectors come from WebServiceConnectorTests.
 * The shared collection keeps these tests from running in parallel with the others that also
 * replace the static Injected.GlobalSettingsMgr.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using APIConnectorEngine.Dalnebex;
using APIConnectorEngine.Dalnebex.WebServer;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorWeb.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    /// <summary>
    /// The mail and file-transfer connectors, on the servers run-tests.sh starts on this machine
    /// (dovecot, aiosmtpd delivering into the test user's Maildir, vsftpd, sshd), named by MAILFTP_*.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class MailAndFileTransferTests
    {
        /// <summary>
        /// An unset variable yields null, which becomes an empty string inside the interpolated
        /// queries.
        /// </summary>
        private static string Env(string name) => Environment.GetEnvironmentVariable("MAILFTP_" + name);
        private static readonly string Host = Env("HOST"), User = Env("USER"), Pwd = Env("PASSWORD"), Home = Env("HOME");
        /// <summary>
        /// Passed as external config to the mail connectors so that they accept a server on this
        /// machine. FileTransferConnector is loaded without it.
        /// </summary>
        private const string LocalServers = "<ExternalConfig><AllowLocalHostAccess>true</AllowLocalHostAccess></ExternalConfig>";
        /// <summary>
        /// This is a separate folder for each test instance. It holds the attachments to send and
        /// the downloaded files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mailftp-" + Guid.NewGuid().ToString("N"));

        public MailAndFileTransferTests()
        {
            // The servers are on this machine: no proxy.
            Injected.GlobalSettingsMgr = new FixedGlobalSettings();
            // The folder must exist before Send writes notes.txt into it.
            Directory.CreateDirectory(_dir);
        }

        /// <summary>
        /// Run returns JSON array text, and Single fails unless the table answered with exactly one
        /// row.
        /// </summary>
        private static JObject Row(IAPIConnector conn, string table, string query) => (JObject)JArray.Parse(Run(conn, table, query)).Single();

        /// <summary>
        /// Mails the test user a message with notes.txt (and what query attaches) through the Notification connector.
        /// </summary>
        private string Send(string subject, string query = "", string attached = "1")
        {
            var notes = Path.Combine(_dir, "notes.txt");
            File.WriteAllText(notes, "Reload finished at 06:00.");
            // No Password is given here, and the request with a password further down fails. The
            // two recipients are separated by "; ", and the header check expects them joined by ",
            // ". The caller's query is appended raw, so it must start with &.
            var row = Row(Load("NotificationConnector", LocalServers), "SendEmail", $"UserName=alerts@garvo.test&SMTPServer={Host}&Port={Env("SMTP")}&SSLmode=None" +
                $"&to={User}@garvo.test; ops@garvo.test&subject={subject}&message=<b>Reload</b> done&fromName=Garvo Alerts&fileAttachment1={notes}" + query);
            // The expected attachment count defaults to "1", for notes.txt alone.
            Assert.Equal(new[] { "ok", "email sent", attached }, new[] { (string)row["status"], (string)row["result"], (string)row["filesattached"] });
            return subject;
        }

        [Fact]
        public void NotificationSendsTheRequestsEmailToTheSmtpServer()
        {
            var totals = Path.Combine(_dir, "totals.csv");
            File.WriteAllText(totals, "rows,120");
            // An attachment in slot 3 with slot 2 empty is still counted, so 2 files are attached.
            var subject = Send("Nightly reload " + Guid.NewGuid().ToString("N"), "&cc=boss@garvo.test&fileAttachment3=" + totals, "2");
            // Every file under the Maildir is searched. Single requires that the unique subject
            // was delivered exactly once.
            var mail = Directory.GetFiles(Env("MAILDIR"), "*", SearchOption.AllDirectories).Select(File.ReadAllText).Single(m => m.Contains(subject));
            // fromName and UserName are combined into one From header.
            Assert.Contains("From: Garvo Alerts <alerts@garvo.test>", mail);
            Assert.Contains($"To: {User}@garvo.test, ops@garvo.test", mail);
            Assert.Contains("Cc: boss@garvo.test", mail);
            Assert.Contains("Content-Type: text/html", mail);
            Assert.Contains("filename=notes.txt", mail);
            Assert.Contains("filename=totals.csv", mail);

            // A send that fails is reported as a row with status failure, not as an exception.
            var refused = Row(Load("NotificationConnector", LocalServers), "SendEmail", $"UserName=alerts@garvo.test&Password=secret&SMTPServer={Host}&Port={Env("SMTP")}&SSLmode=None&to=a@garvo.test&subject=s&message=m");
            Assert.Equal("failure", (string)refused["status"]);
            Assert.StartsWith("Error connecting to Smtp server (", (string)refused["result"]);
        }

        [Fact]
        public void MailboxImapReadsFoldersMessagesAndAttachments()
        {
            var subject = Send("IMAP check " + Guid.NewGuid().ToString("N"));
            var imap = Load("MailboxIMAPConnector", LocalServers);
            // The query ends with & so that later parameters can be appended directly.
            var q = $"Server={Host}&Port={Env("IMAP")}&Username={User}&Password={Pwd}&";
            Assert.Equal(new[] { "true" }, Column(imap, "CanAuthenticate", q, "authenticated"));
            // Folder names are sorted before comparing, so the server's order does not matter.
            Assert.Equal(new[] { "Archive", "INBOX" }, Column(imap, "Folders", q, "Name").OrderBy(n => n));

            // The html column carries the message as sent, markup included, and the one attachment
            // is counted.
            var mail = Row(imap, "MessagesInFolder", q + "Search=" + subject);
            Assert.Equal(new[] { subject, "alerts@garvo.test", "1", "OK", "<b>Reload</b> done" }, new[] { "subject", "from", "attachments", "Status", "html" }.Select(c => (string)mail[c]));
            // The row's UID is used as the MessageID for the per-message tables.
            q += "MessageID=" + mail["UID"] + "&";
            Assert.Equal(new[] { "notes.txt", "text/plain" }, new[] { "FileName", "MimeType" }.Select(c => (string)Row(imap, "MessageAttachments", q)[c]));
            Assert.Contains(subject, Column(imap, "MessageHeaders", q, "HeaderValue"));
            // In Raw format, the text and binary tables both return the attachment content itself.
            Assert.Equal("Reload finished at 06:00.", Run(imap, "MessageGetAttachmentAsText", q + "AttachmentFileName=notes.txt", eResponseFormat.Raw));
            Assert.Equal("Reload finished at 06:00.", Run(imap, "MessageGetAttachmentAsBinary", q + "AttachmentFileName=notes.txt", eResponseFormat.Raw));
            foreach (var table in new[] { "MessageGetAttachmentAsText", "MessageGetAttachmentAsBinary" })
                Assert.Equal("Attachment other.txt Not Found", Assert.Throws<APIConnectorException>(() => Run(imap, table, q + "AttachmentFileName=other.txt", eResponseFormat.Raw)).Message);
            var saved = Path.Combine(_dir, "saved.txt");
            // The attachment is written to TargetPath, and the Status column reports OK.
            Assert.Equal(new[] { "OK" }, Column(imap, "MessageDownloadAttachment", q + "AttachmentFileName=notes.txt&TargetPath=" + saved, "Status"));
            Assert.Equal("Reload finished at 06:00.", File.ReadAllText(saved));

            // With a wrong password, the IMAP connector throws, unlike the SMTP failure row above.
            Assert.StartsWith("Error connecting to IMAP server (", Assert.Throws<APIConnectorException>(() => Run(imap, "Folders", q.Replace(Pwd, "wrong"))).Message);

            // UIDs restart in every folder: the Archive's first message has the UID of the inbox's
            // first, and the program's file cache keeps the two apart, read twice.
            File.WriteAllText(Path.Combine(Env("MAILDIR"), ".Archive", "new", "archived-" + subject), $"From: old@garvo.test\r\nSubject: Archived {subject}\r\n\r\nOld.\r\n");
            // This connector is built through DalnebexApp with services configured over _dir, so
            // its cache is kept in this test's folder.
            var cached = DalnebexApp.CreateNewAPIConnectorWrapper("MailboxIMAPConnector", Connectors,
                ConnectorServicesCfg.Create(_dir, "MailboxIMAPConnector", new XmlDocument { InnerXml = LocalServers }.DocumentElement)).Connector;
            // q is rebuilt because the earlier one still carries the MessageID.
            q = $"Server={Host}&Port={Env("IMAP")}&Username={User}&Password={Pwd}&";
            // The first pass fills the cache and the second reads through it. Because the inbox
            // and the Archive share UIDs, this shows that their cache entries stay apart.
            for (var pass = 0; pass < 2; pass++)
            {
                Assert.Contains(subject, Column(cached, "MessagesInFolder", q, "subject"));
                Assert.Equal(new[] { "Archived " + subject }, Column(cached, "MessagesInFolder", q + "Folder=Archive", "subject"));
            }
        }

        [Fact]
        public void MailboxPop3ListsMessagesAndSavesAnAttachment()
        {
            var subject = Send("POP3 check " + Guid.NewGuid().ToString("N"));
            var pop3 = Load("MailboxPOP3Connector", LocalServers);
            var q = $"Server={Host}&Port={Env("POP3")}&Username={User}&Password={Pwd}&";
            Assert.Equal(new[] { "true" }, Column(pop3, "CanAuthenticate", q, "authenticated"));

            // Messages lists the whole mailbox, and the sent message is picked out by its unique
            // subject.
            var mail = JArray.Parse(Run(pop3, "Messages", q)).Single(m => (string)m["subject"] == subject);
            // POP3 joins the recipients with a bare comma, while the sent header used ", ".
            Assert.Equal(new[] { "alerts@garvo.test", $"{User}@garvo.test,ops@garvo.test", "1", "OK" }, new[] { "from", "to", "attachments", "Status" }.Select(c => (string)mail[c]));
            var m = q + "MessageID=" + mail["id"] + "&";
            Assert.Equal(new[] { "notes.txt" }, Column(pop3, "MessageAttachments", m, "FileName"));
            var saved = Path.Combine(_dir, "saved.txt");
            Assert.Equal(new[] { "OK" }, Column(pop3, "MessageDownloadAttachment", m + "AttachmentFileName=notes.txt&TargetPath=" + saved, "Status"));
            Assert.Equal("Reload finished at 06:00.", File.ReadAllText(saved));

            // An unknown message ID throws instead of returning an empty table.
            Assert.Equal("Could not find message with ID='nope'.", Assert.Throws<APIConnectorException>(() => Run(pop3, "MessageAttachments", q + "MessageID=nope")).Message);
        }

        [Theory]
        [InlineData("FTP")]
        [InlineData("SFTP")]
        public void FileTransferUploadsListsAndDownloads(string prefix)
        {
            // Loaded without the LocalServers config; the same query shape serves the FTP and SFTP
            // table sets through the prefix.
            var ftp = Load("FileTransferConnector");
            // The log table answers in the user interface's preview only.
            Func<string> latestLog = () =>
            {
                // A JSON writer on an in-memory response collects the LatestLog table. Finish must
                // run before the text is read.
                var log = new MemoryRequestAndResponse();
                var writer = new WebTableWriter(ftp.ConnectorId, "LatestLog", log, eResponseFormat.Json, new DummyLogger(), null);
                writer.Start();
                ftp.OnRequestTable(new RequestPackage("LatestLog", eEnvironment.Preview, true, Web.ParseQueryString("", false), writer, new WebServerProgress(),
                    new AdditionalRequestInfo(null, eRequestType.Sync, "127.0.0.1", false, eResponseFormat.Json)));
                writer.Finish();
                return log.Text;
            };
            // Asked before any transfer, it asks for one, and the transfers below still log.
            Assert.Equal("Please run another table first.", Assert.Throws<APIConnectorException>(latestLog).Message);
            // Env(prefix) picks the FTP or SFTP port variable.
            var q = $"host={Host}&port={Env(prefix)}&userName={User}&password={Pwd}&";
            var source = Path.Combine(_dir, "sales.csv");
            // The content is 21 bytes: "id,amount\n" is 10, "1,250\n" is 6 and "2,75\n" is 5.
            File.WriteAllText(source, "id,amount\n1,250\n2,75\n");
            // The prefix in the remote name keeps the FTP and SFTP runs from overwriting each
            // other's file.
            var remote = $"{Home}/files/{prefix}-sales.csv";
            Assert.Equal(new[] { "OK" }, Column(ftp, prefix + "UploadFile", q + $"sourceFile={source}&remotePath={remote}", "Status"));

            var listed = JArray.Parse(Run(ftp, prefix + "ListFilesAndFolders", q + $"remoteDirectory={Home}/files")).Single(f => (string)f["Name"] == prefix + "-sales.csv");
            // Size is the 21 bytes written above, and the path is the one uploaded to.
            Assert.Equal(new[] { remote, "False", "21" }, new[] { "Path", "IsDirectory", "Size" }.Select(c => (string)listed[c]));
            // Raw format returns the file unchanged, with its \n line ends kept.
            Assert.Equal("id,amount\n1,250\n2,75\n", Run(ftp, prefix + "GetRawFile", q + "remotePath=" + remote, eResponseFormat.Raw));

            var target = Path.Combine(_dir, "in");
            Directory.CreateDirectory(target);
            // The pattern FTP-*.csv or SFTP-*.csv matches only this run's upload, so FileCount is
            // 1.
            Assert.Equal(new[] { "OK", "1" }, new[] { "Status", "FileCount" }.Select(c => (string)Row(ftp, prefix + "Download", q + $"remotePath={Home}/files/{prefix}-*.csv&targetDirectory={target}")[c]));
            Assert.Equal(new[] { prefix + "-sales.csv" }, Column(ftp, prefix + "DownloadAndList", q + $"remotePath={remote}&targetDirectory={target}", "FileName"));
            Assert.Equal("id,amount\n1,250\n2,75\n", File.ReadAllText(Path.Combine(target, prefix + "-sales.csv")));
            // After the transfers, the log table answers, and its rows include the connector's
            // login message.
            Assert.Contains("Logging in as " + User + ".", JArray.Parse(latestLog()).Select(row => (string)row["Message"]));

            // A missing remote path is reported in the Status column of a normal row, not thrown.
            Assert.Equal($"Path '{Home}/files/missing.csv' does not exist.", (string)Row(ftp, prefix + "Download", q + $"remotePath={Home}/files/missing.csv&targetDirectory={target}")["Status"]);
        }
    }
}
