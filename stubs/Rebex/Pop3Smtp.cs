// Stands in for Rebex's POP3 and SMTP clients (Rebex.Net.Pop3, Rebex.Net.Smtp; Rebex is paid and not
// used): each hands on to MailKit's client of the same protocol.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MailKit;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using Rebex.Mail;

namespace Rebex.Net
{
    public class Pop3 : MailSession
    {
        private readonly Pop3Client _client = new Pop3Client();

        internal override MailService Service => _client;

        /// <summary>
        /// The mailbox's messages, numbered from 1, with their unique ids (UIDL).
        /// </summary>
        public Pop3MessageCollection GetMessageList()
        {
            var uids = _client.Capabilities.HasFlag(Pop3Capabilities.UIDL) ? _client.GetMessageUids() : null;
            return new Pop3MessageCollection(Enumerable.Range(0, _client.Count).Select(i => new Pop3MessageInfo(i + 1, uids?[i])));
        }

        public MailMessage GetMailMessage(int sequenceNumber)
        {
            Log("Retrieving message " + sequenceNumber + ".");
            return new MailMessage(_client.GetMessage(sequenceNumber - 1));
        }
    }

    public class Pop3MessageInfo
    {
        internal Pop3MessageInfo(int sequenceNumber, string uniqueId)
        {
            SequenceNumber = sequenceNumber;
            UniqueId = uniqueId;
        }

        public int SequenceNumber { get; }
        public string UniqueId { get; }
    }

    public class Pop3MessageCollection : IEnumerable<Pop3MessageInfo>
    {
        private readonly List<Pop3MessageInfo> _items;

        internal Pop3MessageCollection(IEnumerable<Pop3MessageInfo> items)
        {
            _items = items.ToList();
        }

        public int Count => _items.Count;

        /// <summary>
        /// The message with this unique id, or null.
        /// </summary>
        public Pop3MessageInfo Find(string uniqueId) => _items.FirstOrDefault(m => m.UniqueId == uniqueId);

        public IEnumerator<Pop3MessageInfo> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Smtp : MailSession
    {
        private readonly SmtpClient _client = new SmtpClient();

        internal override MailService Service => _client;

        public void Send(MailMessage message)
        {
            Log("Sending message '" + message.Subject + "'.");
            _client.Send(message.ToMimeMessage());
        }
    }
}
