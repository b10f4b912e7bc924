// Stands in for Rebex's mail message types (Rebex.Mail, Rebex.Mime, Rebex.Mime.Headers; Rebex is paid
// and not used): a message read from a server or written to be sent, handed on to MimeKit, which
// parses and builds the MIME.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Mail
{
    /// <summary>
    /// A mail message: what was parsed from a server, or what is set to be sent.
    /// </summary>
    public class MailMessage
    {
        public MailMessage()
        {
        }

        internal MailMessage(MimeMessage message)
        {
            From = new MailAddressCollection(message.From);
            To = new MailAddressCollection(message.To);
            CC = new MailAddressCollection(message.Cc);
            Bcc = new MailAddressCollection(message.Bcc);
            Subject = message.Subject;
            Date = message.Headers.Contains(HeaderId.Date) ? new MailDateTime(message.Date) : null;
            InReplyTo = new MessageIdCollection(message.InReplyTo);
            BodyText = message.TextBody;
            BodyHtml = message.HtmlBody;
            foreach (var part in message.Attachments.OfType<MimePart>())
                Attachments.Add(new Attachment(part));
        }

        public MailAddressCollection From { get; set; } = new MailAddressCollection();
        public MailAddressCollection To { get; } = new MailAddressCollection();
        public MailAddressCollection CC { get; } = new MailAddressCollection();
        public MailAddressCollection Bcc { get; } = new MailAddressCollection();
        public string Subject { get; set; }
        public MailDateTime Date { get; set; }
        public MessageIdCollection InReplyTo { get; } = new MessageIdCollection(null);
        public string BodyText { get; set; }
        public string BodyHtml { get; set; }
        public bool HasBodyText => BodyText != null;
        public bool HasBodyHtml => BodyHtml != null;
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();

        /// <summary>
        /// The MIME message to send.
        /// </summary>
        internal MimeMessage ToMimeMessage()
        {
            var message = new MimeMessage { Subject = Subject ?? "" };
            From.CopyTo(message.From);
            To.CopyTo(message.To);
            CC.CopyTo(message.Cc);
            Bcc.CopyTo(message.Bcc);
            var body = new BodyBuilder { TextBody = BodyText, HtmlBody = BodyHtml };
            foreach (var attachment in Attachments)
                body.Attachments.Add(attachment.FileName, attachment.Content, MimeKit.ContentType.Parse(attachment.ContentType.MediaType));
            message.Body = body.ToMessageBody();
            return message;
        }
    }

    /// <summary>
    /// A file attached to a message, held in memory.
    /// </summary>
    public class Attachment
    {
        public Attachment(string path)
        {
            FileName = Path.GetFileName(path);
            Content = File.ReadAllBytes(path);
            ContentType = new Rebex.Mime.Headers.ContentType(MimeTypes.GetMimeType(path));
        }

        internal Attachment(MimePart part)
        {
            FileName = part.FileName;
            ContentType = new Rebex.Mime.Headers.ContentType(part.ContentType.MimeType);
            using (var ms = new MemoryStream())
            {
                part.Content.DecodeTo(ms);
                Content = ms.ToArray();
            }
        }

        internal byte[] Content { get; }
        public string FileName { get; }
        public Rebex.Mime.Headers.ContentType ContentType { get; }

        public void Save(string path) => File.WriteAllBytes(path, Content);

        public void Save(Stream output) => output.Write(Content, 0, Content.Length);
    }

    public class AttachmentCollection : IEnumerable<Attachment>
    {
        private readonly List<Attachment> _items = new List<Attachment>();

        public int Count => _items.Count;
        public void Add(Attachment attachment) => _items.Add(attachment);
        public IEnumerator<Attachment> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rebex.Mime
{
    /// <summary>
    /// One header of a message as the server sent it.
    /// </summary>
    public class MimeHeader
    {
        internal MimeHeader(Header header)
        {
            Name = header.Field;
            Raw = header.Value;
        }

        public string Name { get; }
        public string Raw { get; }
    }
}

namespace Rebex.Mime.Headers
{
    public class ContentType
    {
        public ContentType(string mediaType)
        {
            MediaType = mediaType;
        }

        public string MediaType { get; }
    }

    public class MailAddress
    {
        internal MailAddress(MailboxAddress address)
        {
            DisplayName = address.Name;
            Address = address.Address;
        }

        /// <summary>
        /// DisplayName is internal in this stub, so callers cannot read it, unlike Rebex's
        /// MailAddress, where it is public; only ToString and CopyTo use it here.
        /// </summary>
        internal string DisplayName { get; }
        public string Address { get; }

        public override string ToString() => string.IsNullOrEmpty(DisplayName) ? Address : new MailboxAddress(DisplayName, Address).ToString();
    }

    /// <summary>
    /// The addresses of one header (From, To, CC, Bcc); a string of addresses converts to one.
    /// </summary>
    public class MailAddressCollection : IEnumerable<MailAddress>
    {
        private readonly List<MailAddress> _items = new List<MailAddress>();

        public MailAddressCollection()
        {
        }

        internal MailAddressCollection(InternetAddressList list)
        {
            _items.AddRange(list.Mailboxes.Select(m => new MailAddress(m)));
        }

        public static implicit operator MailAddressCollection(string addresses)
        {
            var collection = new MailAddressCollection();
            collection.Add(addresses);
            return collection;
        }

        public int Count => _items.Count;
        public MailAddress this[int index] => _items[index];

        public void Add(string addresses)
        {
            _items.AddRange(InternetAddressList.Parse(addresses).Mailboxes.Select(m => new MailAddress(m)));
        }

        internal void CopyTo(InternetAddressList list)
        {
            list.AddRange(_items.Select(a => new MailboxAddress(a.DisplayName, a.Address)));
        }

        public IEnumerator<MailAddress> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => string.Join(", ", _items);
    }

    /// <summary>
    /// A message's date: as written in the header, in local time and in UTC.
    /// </summary>
    public class MailDateTime
    {
        internal MailDateTime(DateTimeOffset date)
        {
            OriginalTime = date.DateTime;
            LocalTime = date.LocalDateTime;
            UniversalTime = date.UtcDateTime;
        }

        public DateTime OriginalTime { get; }
        public DateTime LocalTime { get; }
        public DateTime UniversalTime { get; }
    }

    public class MessageId
    {
        private readonly string _id;

        internal MessageId(string id)
        {
            _id = id;
        }

        public override string ToString() => "<" + _id + ">";
    }

    /// <summary>
    /// The message id of the In-Reply-To header (MimeKit reads one); empty when there is none.
    /// </summary>
    public class MessageIdCollection
    {
        private readonly List<MessageId> _items = new List<MessageId>();

        /// <summary>
        /// This stub keeps at most one id, with its angle brackets trimmed, and offers only
        /// ToString; Rebex's MessageIdCollection can hold several ids and be counted and indexed.
        /// </summary>
        internal MessageIdCollection(string ids)
        {
            if (!string.IsNullOrEmpty(ids))
                _items.Add(new MessageId(ids.Trim('<', '>')));
        }

        public override string ToString() => string.Join(" ", _items);
    }
}
