// Stands in for Rebex's IMAP client (Rebex.Net.Imap and its folder, message, search and response
// types; Rebex is paid and not used): it hands on to MailKit's ImapClient.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Net
{
    public enum ImapFolderListMode { All }

    [Flags]
    public enum ImapListFields
    {
        Envelope = 1,
        FullHeaders = 2,
        MessageStructure = 4
    }

    [Flags]
    public enum ImapMessageFlags
    {
        None = 0,
        Seen = 1,
        Answered = 2,
        Flagged = 4,
        Deleted = 8,
        Draft = 16,
        Recent = 32
    }

    public enum ImapResponseCode { Ok, Bad }

    public class ImapException : Exception
    {
        public ImapException(string message) : base(message)
        {
        }
    }

    public class ImapSettings
    {
        /// <summary>
        /// Fetching a message leaves its seen flag as it was (MailKit always fetches so).
        /// </summary>
        public bool UsePeekForGetMessage { get; set; }
    }

    public class Imap : MailSession
    {
        private readonly ImapClient _client = new ImapClient();
        private IMailFolder _folder;
        private string _command;

        internal override MailService Service => _client;

        public ImapSettings Settings { get; } = new ImapSettings();
        public bool IsBusy { get; private set; }
        public ImapFolder CurrentFolder => _folder == null ? null : new ImapFolder(_folder.FullName, true, _folder.Count);

        public ImapFolderCollection GetFolderList(string folderName, ImapFolderListMode mode, bool recursive)
        {
            var root = string.IsNullOrEmpty(folderName) ? _client.GetFolder(_client.PersonalNamespaces[0]) : Folder(folderName);
            var folders = root.GetSubfolders(false).ToList();
            if (string.IsNullOrEmpty(folderName) && !folders.Any(f => f.FullName == _client.Inbox.FullName))
                folders.Insert(0, _client.Inbox);
            var all = new List<IMailFolder>();
            Action<IMailFolder> add = null;
            add = f =>
            {
                all.Add(f);
                if (recursive && (f.Attributes & FolderAttributes.HasNoChildren) == 0 && f != _client.Inbox)
                    foreach (var sub in f.GetSubfolders(false))
                        add(sub);
            };
            folders.ForEach(add);
            return new ImapFolderCollection(all.Select(f => new ImapFolder(f.FullName, (f.Attributes & (FolderAttributes.NoSelect | FolderAttributes.NonExistent)) == 0, 0)));
        }

        public ImapFolder GetFolderInfo(string folderName)
        {
            var folder = Folder(folderName);
            folder.Status(StatusItems.Count);
            return new ImapFolder(folder.FullName, true, folder.Count);
        }

        public void SelectFolder(string folderName, bool readOnly)
        {
            Log("Selecting folder " + folderName + ".");
            var folder = Folder(folderName);
            folder.Open(readOnly ? FolderAccess.ReadOnly : FolderAccess.ReadWrite);
            _folder = folder;
        }

        public ImapMessageCollection Search(params ImapSearchParameter[] parameters)
        {
            var query = parameters.Select(p => p.Query).Aggregate(SearchQuery.All, (a, b) => a == SearchQuery.All ? b : a.And(b));
            return new ImapMessageCollection(_folder.Search(query).Select(uid => new ImapMessageInfo(uid)));
        }

        /// <summary>
        /// Fetches the set's messages and hands each, with its details, to the receiver.
        /// </summary>
        public void GetMessages(ImapMessageSet set, ImapListFields fields, Action<ImapMessage> receiver)
        {
            var summaries = set.UniqueIds == null ? _folder.Fetch(0, -1, Items(fields)) : _folder.Fetch(set.UniqueIds, Items(fields));
            IsBusy = true;
            try
            {
                foreach (var summary in summaries)
                {
                    if (!_client.IsConnected)
                        throw new ImapException("The connection was closed while receiving messages.");
                    receiver(new ImapMessage(new ImapMessageInfo(summary), _folder.GetMessage(summary.UniqueId)));
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public ImapMessageInfo GetMessageInfo(string uniqueId, ImapListFields fields)
        {
            var summary = _folder.Fetch(new[] { UniqueId.Parse(uniqueId) }, Items(fields)).FirstOrDefault();
            return summary == null ? null : new ImapMessageInfo(summary);
        }

        /// <summary>
        /// The message with this unique id, or null when the folder has none.
        /// </summary>
        public MailMessage GetMailMessage(string uniqueId)
        {
            try
            {
                return new MailMessage(_folder.GetMessage(UniqueId.Parse(uniqueId)));
            }
            catch (MessageNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a command on the selected folder; only FETCH of one message's Gmail attributes
        /// (X-GM-MSGID, X-GM-THRID, X-GM-LABELS) is known, and only to a server with Gmail's extensions.
        /// </summary>
        public void SendCommand(string command, params string[] arguments)
        {
            // Nothing goes to the server here, whereas Rebex sends the command as written. The
            // text is only kept for ReadResponse, which answers it itself from a MailKit fetch.
            _command = command + " " + string.Join(" ", arguments);
        }

        public ImapResponse ReadResponse()
        {
            var parts = (_command ?? "").Split(' ');
            _command = null;
            int sequenceNumber;
            if (parts.Length != 3 || !parts[0].Equals("FETCH", StringComparison.OrdinalIgnoreCase) || !int.TryParse(parts[1], out sequenceNumber)
                || (_client.Capabilities & ImapCapabilities.GMailExt1) == 0)
                return new ImapResponse(ImapResponseCode.Bad);
            var tag = parts[2].ToUpperInvariant();
            var item = tag == "X-GM-MSGID" ? MessageSummaryItems.GMailMessageId : tag == "X-GM-THRID" ? MessageSummaryItems.GMailThreadId : tag == "X-GM-LABELS" ? MessageSummaryItems.GMailLabels : MessageSummaryItems.None;
            if (item == MessageSummaryItems.None)
                return new ImapResponse(ImapResponseCode.Bad);
            var s = _folder.Fetch(new[] { sequenceNumber - 1 }, item).Single();
            var value = tag == "X-GM-MSGID" ? s.GMailMessageId.ToString() : tag == "X-GM-THRID" ? s.GMailThreadId.ToString()
                : "(" + string.Join(" ", s.GMailLabels.Select(l => "\"" + l.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")) + ")";
            return new ImapResponse(ImapResponseCode.Ok, new ImapResponseLine($"FETCH ({tag} {value})"));
        }

        private IMailFolder Folder(string name)
        {
            return name.Equals("INBOX", StringComparison.OrdinalIgnoreCase) ? _client.Inbox : _client.GetFolder(name);
        }

        private static MessageSummaryItems Items(ImapListFields fields)
        {
            var items = MessageSummaryItems.UniqueId | MessageSummaryItems.Flags | MessageSummaryItems.Size | MessageSummaryItems.Envelope;
            if ((fields & ImapListFields.FullHeaders) != 0)
                items |= MessageSummaryItems.Headers;
            if ((fields & ImapListFields.MessageStructure) != 0)
                items |= MessageSummaryItems.BodyStructure;
            return items;
        }
    }

    public class ImapFolder
    {
        internal ImapFolder(string name, bool isSelectable, int totalMessageCount)
        {
            Name = name;
            IsSelectable = isSelectable;
            TotalMessageCount = totalMessageCount;
        }

        public string Name { get; }
        public bool IsSelectable { get; }
        public int TotalMessageCount { get; }
    }

    public class ImapFolderCollection : IEnumerable<ImapFolder>
    {
        private readonly List<ImapFolder> _items;

        internal ImapFolderCollection(IEnumerable<ImapFolder> items)
        {
            _items = items.ToList();
        }

        public int Count => _items.Count;
        public IEnumerator<ImapFolder> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A search criterion; several given together must all hold.
    /// </summary>
    public class ImapSearchParameter
    {
        private ImapSearchParameter(SearchQuery query)
        {
            Query = query;
        }

        internal SearchQuery Query { get; }

        public static ImapSearchParameter Subject(string text) => new ImapSearchParameter(SearchQuery.SubjectContains(text));

        /// <summary>
        /// Sent on or after the first date and before the second; DateTime.MinValue leaves no lower bound.
        /// </summary>
        public static ImapSearchParameter Sent(DateTime from, DateTime to)
        {
            var before = SearchQuery.SentBefore(to);
            return new ImapSearchParameter(from == DateTime.MinValue ? before : SearchQuery.SentSince(from).And(before));
        }
    }

    /// <summary>
    /// Messages by unique id, or all of the folder.
    /// </summary>
    public class ImapMessageSet
    {
        public static readonly ImapMessageSet All = new ImapMessageSet();

        private ImapMessageSet()
        {
        }

        public ImapMessageSet(params string[] uniqueIds)
        {
            UniqueIds = uniqueIds.Select(UniqueId.Parse).ToList();
        }

        internal IList<UniqueId> UniqueIds { get; }
    }

    public class ImapMessageInfo
    {
        internal ImapMessageInfo(UniqueId uid)
        {
            UniqueId = uid.Id.ToString();
        }

        internal ImapMessageInfo(IMessageSummary summary)
        {
            var envelope = summary.Envelope;
            UniqueId = summary.UniqueId.Id.ToString();
            SequenceNumber = summary.Index + 1;
            Subject = envelope?.Subject;
            Date = envelope?.Date == null ? null : new MailDateTime(envelope.Date.Value);
            From = new MailAddressCollection(envelope?.From ?? new MimeKit.InternetAddressList());
            To = new MailAddressCollection(envelope?.To ?? new MimeKit.InternetAddressList());
            CC = new MailAddressCollection(envelope?.Cc ?? new MimeKit.InternetAddressList());
            Bcc = new MailAddressCollection(envelope?.Bcc ?? new MimeKit.InternetAddressList());
            InReplyTo = new MessageIdCollection(envelope?.InReplyTo);
            MessageId = string.IsNullOrEmpty(envelope?.MessageId) ? null : new MessageId(envelope.MessageId.Trim('<', '>'));
            Length = summary.Size ?? 0;
            Flags = (ImapMessageFlags)((int)(summary.Flags ?? MessageFlags.None) & 63);
            Headers = summary.Headers?.Select(h => new MimeHeader(h)).ToList() ?? new List<MimeHeader>();
        }

        public string UniqueId { get; }
        public int SequenceNumber { get; }
        public string Subject { get; }
        public MailDateTime Date { get; }
        public MailAddressCollection From { get; }
        public MailAddressCollection To { get; }
        public MailAddressCollection CC { get; }
        public MailAddressCollection Bcc { get; }
        public MessageIdCollection InReplyTo { get; }
        public MessageId MessageId { get; }
        public long Length { get; }
        public ImapMessageFlags Flags { get; }
        public bool IsSeen => (Flags & ImapMessageFlags.Seen) != 0;
        public IList<MimeHeader> Headers { get; }
    }

    public class ImapMessageCollection : IEnumerable<ImapMessageInfo>
    {
        private readonly List<ImapMessageInfo> _items;

        internal ImapMessageCollection(IEnumerable<ImapMessageInfo> items)
        {
            _items = items.ToList();
        }

        public int Count => _items.Count;
        public IEnumerator<ImapMessageInfo> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A message received by GetMessages: its details and its content.
    /// </summary>
    public class ImapMessage
    {
        private readonly MimeKit.MimeMessage _message;

        internal ImapMessage(ImapMessageInfo info, MimeKit.MimeMessage message)
        {
            Info = info;
            _message = message;
        }

        public ImapMessageInfo Info { get; }
        public MailMessage ToMailMessage() => new MailMessage(_message);
    }

    public class ImapResponse
    {
        private readonly ImapResponseLine[] _lines;

        internal ImapResponse(ImapResponseCode code, params ImapResponseLine[] lines)
        {
            Code = code;
            _lines = lines;
        }

        public ImapResponseCode Code { get; }
        public ImapResponseLine[] GetLines() => _lines;
    }

    public class ImapResponseLine
    {
        internal ImapResponseLine(string parameters)
        {
            Parameters = parameters;
        }

        public string Parameters { get; }
    }
}
