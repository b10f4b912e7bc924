/*
 * Holds one mail message's fields and turns them into XML text and back, using one shared
 * XmlSerializer. Serialise writes the object to memory and decodes the bytes as UTF-8. Get encodes
 * the text as UTF-8 and deserialises it. If deserialising throws InvalidOperationException, Get
 * runs the text through XmlSanitiser.SanitiseForQlik and tries exactly once more.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using APIConnectorInterfaces;

namespace MailboxIMAPConnector
{
    public class Email
    {
        /// <summary>
        /// Built once per type and shared by Serialise and Get, so the serializer is not
        /// constructed again for each message.
        /// </summary>
        private static readonly XmlSerializer EMAIL_SERIALISER = new XmlSerializer(typeof(Email));

        public string Uid { get; set; }
        public string Id { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string From { get; set; }
        public string InReplyTo { get; set; }
        public DateTime SentLocalTime { get; set; }
        public DateTime SentOriginalTime { get; set; }
        public DateTime SentUniversalTime { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Html { get; set; }
        public long? Size { get; set; }
        public int NumberOfAttachments { get; set; }
        public string GmailMessageId { get; set; }
        public string GmailThreadId { get; set; }
        public string GmailLabels { get; set; }

        public string Serialise()
        {
            using (var ms = new MemoryStream())
            {
                EMAIL_SERIALISER.Serialize(ms, this);
                ms.Position = 0;
                // The bytes are decoded as UTF-8, the same encoding Get uses to turn text back
                // into bytes.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static Email Get(string xml)
        {
            try
            {
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                {
                    return (Email)EMAIL_SERIALISER.Deserialize(ms);
                }
            }
            catch (InvalidOperationException)
            {
                // Only the retry uses the sanitised text. If this second parse also fails, its
                // exception goes to the caller.
                xml = XmlSanitiser.SanitiseForQlik(xml);

                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                {
                    return (Email)EMAIL_SERIALISER.Deserialize(ms);
                }
            }
        }
    }
}
