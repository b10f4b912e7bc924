/*
 * Round-trips a mail message record through XML text using one shared XmlSerializer. Serialise
 * writes the current instance to an in-memory stream and returns it as UTF-8 text. Get parses such
 * text back into a new instance, retrying once on sanitised text if the first parse fails.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace MailboxPOP3Connector
{
    public class Email
    {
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

        public int NoAttachments { get; set; }

        /// <summary>
        /// Built once for the type and shared by both Serialise and Get.
        /// </summary>
        private static readonly XmlSerializer EMAIL_SERIALISER = new XmlSerializer(typeof(Email));

        public string Serialise()
        {
            using (System.IO.MemoryStream writer = new System.IO.MemoryStream())
            {
                EMAIL_SERIALISER.Serialize(writer, this);
                writer.Position = 0;

                // Encodes as UTF-8, the same encoding Get uses to turn text back into bytes.
                return Encoding.UTF8.GetString(writer.ToArray());
            }
        }

        public static Email Get(string xml)
        {
            try
            {
                using (System.IO.MemoryStream reader = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(xml)))
                {
                    // XmlSerializer reports malformed XML as InvalidOperationException, which
                    // sends control to the retry below.
                    return (Email)EMAIL_SERIALISER.Deserialize(reader);
                }
            }
            catch (InvalidOperationException)
            {
                // Body text can cause invalid XML characters to exist.
                xml = APIConnectorInterfaces.XmlSanitiser.SanitiseForQlik(xml);

                // The retry has no handler, so if the sanitised text still fails to parse, the
                // exception reaches the caller.
                using (System.IO.MemoryStream reader = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(xml)))
                {
                    return (Email)EMAIL_SERIALISER.Deserialize(reader);
                }
            }
        }
    }
}
