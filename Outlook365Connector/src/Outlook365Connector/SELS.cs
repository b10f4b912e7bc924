/*
 * Defines, per Outlook 365 object kind, the ordered column schema used to turn each returned XML
 * item into a typed row. A SelectorXPath copies the text at a relative path under the item node
 * into a named column, while a SelectorFunction runs a lambda over that node for nested or
 * repeated data. The lambdas rely on the private helpers at the bottom, which collapse several
 * values into one comma-separated string or return an empty string when nothing matches. Each
 * datetime column shares one format string. Static initializers run in textual order, so that
 * string must stay declared above the lists that read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Rendering;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace Outlook365Connector
{
    /// <summary>
    /// Every member is static, so each selector list is built once when the type initializes and is
    /// shared by all callers. The fields are readonly but the lists themselves are mutable, so
    /// adding or removing a selector at run time changes the schema for everyone.
    /// </summary>
    internal class SELS
    {
        /// <summary>
        /// Read by every datetime selector below when they are built, which is why it must be
        /// declared before them; a field initializer placed after the lists would still be null
        /// when they capture it.
        /// </summary>
        private static string _dateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>
        /// Calendar event columns, in output order. Nested paths such as start/dateTime are exposed
        /// with an underscore instead of the slash, and the id is renamed eventId. Attendee
        /// addresses come from buildEmailSelector. The recurrence lambda indexes the recurrence
        /// child directly and keeps its InnerXml, so the column holds the raw nested markup rather
        /// than flattened text.
        /// </summary>
        internal static readonly List<Selector> Event = new List<Selector>
        {
            new SelectorXPath { XPath = "subject", Name = "subject", Type = eDataType.text },
            new SelectorXPath { XPath = "start/dateTime", Name = "start_dateTime", Type = eDataType.datetime, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "start/timeZone", Name = "start_timeZone", Type = eDataType.text },
            new SelectorXPath { XPath = "end/dateTime", Name = "end_dateTime", Type = eDataType.datetime, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "end/timeZone", Name = "end_timeZone", Type = eDataType.text },
            new SelectorXPath { XPath = "id", Name = "eventId", Type = eDataType.text },
            new SelectorFunction
            {
                Name = "attendees",
                GetValue = buildEmailSelector("attendees"),
                Type = eDataType.text
            },
            new SelectorXPath { XPath = "location/displayName", Name = "location_displayName", Type = eDataType.text },
            new SelectorXPath { XPath = "importance", Name = "importance", Type = eDataType.text },
            new SelectorXPath { XPath = "bodyPreview", Name = "body_preview", Type = eDataType.text },
            new SelectorFunction
            {
                Name = "recurrence",
                GetValue = (n, _) => n["recurrence"].InnerXml,
                Type = eDataType.text
            },
            new SelectorXPath { XPath = "categories", Name = "categories", Type = eDataType.text },
            new SelectorXPath { XPath = "hasAttachments", Name = "hasAttachments", Type = eDataType.boolean },
            new SelectorXPath { XPath = "webLink", Name = "webLink", Type = eDataType.text, Renderer = LinkColumnRenderer.Global}
        };
        
        /// <summary>
        /// Mail message columns. All six address fields (from, toRecipients, ccRecipients,
        /// bccRecipients, replyTo, sender) go through buildEmailSelector, so single-address and
        /// multi-address fields both end up as comma-separated address lists. Only toRecipients
        /// (100 characters), bodyPreview and body_content (200 each) get a truncating renderer. The
        /// id is exposed as message_id.
        /// </summary>
        internal static readonly List<Selector> Message = new List<Selector>()
        {
            new SelectorXPath { XPath = "subject", Name = "subject", Type = eDataType.text },
            new SelectorXPath { XPath = "id", Name = "message_id", Type = eDataType.text },
            new SelectorFunction
            {
                Name = "from",
                GetValue = buildEmailSelector("from"),
                Type = eDataType.text
            },
            new SelectorFunction
            {
                Name = "toRecipients",
                GetValue = buildEmailSelector("toRecipients"),
                Type = eDataType.text,
                Renderer = TruncateLongTextRenderer.Global_Max100,
            },
            new SelectorFunction
            {
                Name = "ccRecipients",
                GetValue = buildEmailSelector("ccRecipients"),
                Type = eDataType.text
            },
            new SelectorFunction
            {
                Name = "bccRecipients",
                GetValue = buildEmailSelector("bccRecipients"),
                Type = eDataType.text
            },
            new SelectorXPath{ XPath = "createdDateTime", Name = "createdDateTime", Type = eDataType.datetime, FormatString = _dateTimeFormat },
            new SelectorXPath{ XPath = "receivedDateTime", Name = "receivedDateTime", Type = eDataType.datetime, FormatString = _dateTimeFormat },
            new SelectorXPath{ XPath = "sentDateTime", Name = "sentDateTime", Type = eDataType.datetime, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "parentFolderId", Name = "parentFolderId", Type = eDataType.text },
            new SelectorXPath {
                XPath = "bodyPreview", Name = "bodyPreview", Type = eDataType.text,
                Renderer = TruncateLongTextRenderer.Global_Max200,
            },
            new SelectorXPath { XPath = "categories", Name = "categories", Type = eDataType.text },
            new SelectorXPath { XPath = "hasAttachments", Name = "hasAttachments", Type = eDataType.boolean },
            new SelectorXPath { XPath = "importance", Name = "importance", Type = eDataType.text },
            new SelectorXPath { XPath = "body/content", Name = "body_content", Type = eDataType.text, Renderer = TruncateLongTextRenderer.Global_Max200 },
            new SelectorXPath { XPath = "body/contentType", Name = "body_contentType", Type = eDataType.text },
            new SelectorXPath { XPath = "changeKey", Name = "changeKey", Type = eDataType.text },
            new SelectorXPath { XPath = "conversationId", Name = "conversationId", Type = eDataType.text },
            new SelectorXPath { XPath = "inferenceClassification", Name = "inferenceClassification", Type = eDataType.text },
            new SelectorXPath { XPath = "internetMessageId", Name = "internetMessageId", Type = eDataType.text },
            new SelectorXPath { XPath = "isDeliveryReceiptRequested", Name = "isDeliveryReceiptRequested", Type = eDataType.boolean },
            new SelectorXPath { XPath = "isDraft", Name = "isDraft", Type = eDataType.boolean },
            new SelectorXPath { XPath = "isRead", Name = "isRead", Type = eDataType.boolean },
            new SelectorXPath { XPath = "isReadReceiptRequested", Name = "isReadReceiptRequested", Type = eDataType.boolean },
            new SelectorXPath{ XPath = "lastModifiedDateTime", Name = "lastModifiedDateTime", Type = eDataType.datetime, FormatString = _dateTimeFormat },
            new SelectorFunction
            {
                Name = "replyTo",
                GetValue = buildEmailSelector("replyTo"),
                Type = eDataType.text
            },
            new SelectorFunction
            {
                Name = "sender",
                GetValue = buildEmailSelector("sender"),
                Type = eDataType.text
            },
            new SelectorXPath { XPath = "webLink", Name = "webLink", Type = eDataType.text, Renderer = LinkColumnRenderer.Global }
        };

        /// <summary>
        /// Mail folder columns. The id is renamed folderId, and the three count fields are typed as
        /// text, so they carry the raw node text rather than a number.
        /// </summary>
        internal static readonly List<Selector> MailFolder = new List<Selector>
        {
            new SelectorXPath { XPath = "displayName", Name = "displayName", Type = eDataType.text },
            new SelectorXPath { XPath = "id", Name = "folderId", Type = eDataType.text },
            new SelectorXPath { XPath = "childFolderCount", Name = "childFolderCount", Type = eDataType.text },
            new SelectorXPath {XPath = "parentFolderId", Name = "parentFolderId", Type = eDataType.text},
            new SelectorXPath {XPath = "totalItemCount", Name = "totalItemCount", Type = eDataType.text},
            new SelectorXPath {XPath = "unreadItemCount", Name = "unreadItemCount", Type = eDataType.text}
        };

        /// <summary>
        /// Attachment columns. The id is renamed attachmentId, and size and isInline are typed as
        /// text, unlike the boolean and datetime typing used elsewhere.
        /// </summary>
        internal static readonly List<Selector> Attachment = new List<Selector>
        {
            new SelectorXPath {XPath = "name", Name = "name", Type = eDataType.text},
            new SelectorXPath {XPath = "size", Name = "size", Type = eDataType.text},
            new SelectorXPath {XPath = "id", Name = "attachmentId", Type = eDataType.text},
            new SelectorXPath {XPath = "contentType", Name = "contentType", Type = eDataType.text},
            new SelectorXPath {XPath = "isInline", Name = "isInline", Type = eDataType.text},
            new SelectorXPath{ XPath = "lastModifiedDateTime", Name = "lastModifiedDateTime", Type = eDataType.datetime, FormatString = _dateTimeFormat },
        };
        
        /// <summary>
        /// Fuller profile schema. It differs from User below by adding contact and job fields and
        /// by renaming id to userId.
        /// </summary>
        internal static readonly List<Selector> UserProfile = new List<Selector>
        {
            new SelectorXPath {XPath = "displayName", Name = "displayName", Type = eDataType.text},
            new SelectorXPath {XPath = "mail", Name = "mail", Type = eDataType.text},
            new SelectorXPath {XPath = "id", Name = "userId", Type = eDataType.text},
            new SelectorXPath {XPath = "givenName", Name = "givenName", Type = eDataType.text},
            new SelectorXPath {XPath = "surname", Name = "surname", Type = eDataType.text},
            new SelectorXPath {XPath = "userPrincipalName", Name = "userPrincipalName", Type = eDataType.text},
            new SelectorXPath {XPath = "jobTitle", Name = "jobTitle", Type = eDataType.text},
            new SelectorXPath {XPath = "businessPhones", Name = "businessPhones", Type = eDataType.text},
            new SelectorXPath {XPath = "mobilePhone", Name = "mobilePhone", Type = eDataType.text},
            new SelectorXPath {XPath = "officeLocation", Name = "officeLocation", Type = eDataType.text},
            new SelectorXPath {XPath = "preferredLanguage", Name = "preferredLanguage", Type = eDataType.text},
        };
        
        /// <summary>
        /// Reduced user schema that keeps the id column under its source name "id".
        /// </summary>
        internal static readonly List<Selector> User = new List<Selector>
        {
            new SelectorXPath {XPath = "displayName", Name = "displayName", Type = eDataType.text},
            new SelectorXPath {XPath = "mail", Name = "mail", Type = eDataType.text},
            new SelectorXPath {XPath = "id", Name = "id", Type = eDataType.text},
            new SelectorXPath {XPath = "givenName", Name = "givenName", Type = eDataType.text},
            new SelectorXPath {XPath = "surname", Name = "surname", Type = eDataType.text},
            new SelectorXPath {XPath = "userPrincipalName", Name = "userPrincipalName", Type = eDataType.text},
        };
        
        /// <summary>
        /// Contact columns. The id is renamed userId, as in UserProfile. Address blocks are
        /// flattened child by child, emailAddresses keep only each entry's address child, and phone
        /// lists and children use the per-node flattener because each value is its own same-named
        /// element.
        /// </summary>
        internal static readonly List<Selector> Contact = new List<Selector>
        {
            new SelectorXPath {XPath = "displayName", Name = "displayName", Type = eDataType.text},
            new SelectorXPath {XPath = "id", Name = "userId", Type = eDataType.text},
            new SelectorXPath {XPath = "surname", Name = "surname", Type = eDataType.text},
            new SelectorXPath {XPath = "givenName", Name = "givenName", Type = eDataType.text},
            new SelectorXPath {XPath = "middleName", Name = "middleName", Type = eDataType.text},
            new SelectorXPath {XPath = "nickName", Name = "nickName", Type = eDataType.text},
            new SelectorXPath {XPath = "title", Name = "title", Type = eDataType.text},
            new SelectorFunction
            {
                Name = "homeAddress",
                GetValue = (n, _) => FlattenXmlNodeList(n.SelectNodes("homeAddress")),
                Type = eDataType.text
            },
            new SelectorFunction
            {
                Name = "otherAddress",
                GetValue = (n, _) => FlattenXmlNodeList(n.SelectNodes("otherAddress")),
                Type = eDataType.text
            },
            new SelectorFunction
            {
                Name = "emailAddresses",
                GetValue = (n, _) => FlattenXmlNodeList(n.SelectNodes("emailAddresses"), "address"),
                Type = eDataType.text
            },
            new SelectorFunction
            {
                Name = "homePhones",
                GetValue = (n, _) => FlattenXmlNodeListWithDuplicatedFields(n.SelectNodes("homePhones")),
                Type = eDataType.text
            },
            new SelectorFunction
            {
                Name = "mobilePhone",
                GetValue = (n, _) => FlattenXmlNodeListWithDuplicatedFields(n.SelectNodes("mobilePhone")),
                Type = eDataType.text
            },
            new SelectorFunction
            {
                Name = "businessPhones",
                GetValue = (n, _) => FlattenXmlNodeListWithDuplicatedFields(n.SelectNodes("businessPhones")),
                Type = eDataType.text
            },
            new SelectorXPath {XPath = "assistantName", Name = "assistantName", Type = eDataType.text},
            new SelectorXPath {XPath = "initials", Name = "initials", Type = eDataType.text},
            new SelectorXPath {XPath = "jobTitle", Name = "jobTitle", Type = eDataType.text},
            new SelectorXPath {XPath = "companyName", Name = "companyName", Type = eDataType.text},
            new SelectorXPath {XPath = "manager", Name = "manager", Type = eDataType.text},
            new SelectorXPath {XPath = "officeLocation", Name = "officeLocation", Type = eDataType.text},
            new SelectorXPath {XPath = "createdDateTime", Name = "createdDateTime", Type = eDataType.datetime, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "birthday", Name = "birthday", Type = eDataType.datetime, FormatString = _dateTimeFormat },
            new SelectorFunction
            {
                Name = "businessAddress",
                GetValue = (n, _) => FlattenXmlNodeList(n.SelectNodes("businessAddress")),
                Type = eDataType.text
            },
            new SelectorXPath {XPath = "businessHomePage", Name = "businessHomePage", Type = eDataType.text},
            new SelectorXPath {XPath = "categories", Name = "categories", Type = eDataType.text},
            new SelectorXPath {XPath = "changeKey", Name = "changeKey", Type = eDataType.text},
            new SelectorFunction
            {
                Name = "children",
                GetValue = (n, _) => FlattenXmlNodeListWithDuplicatedFields(n.SelectNodes("children")),
                Type = eDataType.text
            },
            new SelectorXPath {XPath = "department", Name = "department", Type = eDataType.text},
            new SelectorXPath {XPath = "fileAs", Name = "fileAs", Type = eDataType.text},
            new SelectorXPath {XPath = "generation", Name = "generation", Type = eDataType.text},
            new SelectorXPath {XPath = "imAddresses", Name = "imAddresses", Type = eDataType.text},
            new SelectorXPath { XPath = "lastModifiedDateTime", Name = "lastModifiedDateTime", Type = eDataType.datetime, FormatString = _dateTimeFormat },
            new SelectorXPath {XPath = "parentFolderId", Name = "parentFolderId", Type = eDataType.text},
            new SelectorXPath {XPath = "personalNotes", Name = "personalNotes", Type = eDataType.text},
            new SelectorXPath {XPath = "profession", Name = "profession", Type = eDataType.text},
            new SelectorXPath {XPath = "spouseName", Name = "spouseName", Type = eDataType.text},
            new SelectorXPath {XPath = "yomiCompanyName", Name = "yomiCompanyName", Type = eDataType.text},
            new SelectorXPath {XPath = "yomiGivenName", Name = "yomiGivenName", Type = eDataType.text},
            new SelectorXPath {XPath = "yomiSurname", Name = "yomiSurname", Type = eDataType.text},
        };

        private static string FlattenXmlNodeList(XmlNodeList nodes, string key)
        {
            // A null or empty node list yields an empty string, not null, so the column always
            // receives a string.
            if (nodes == null || nodes.Count == 0)
            {
                return "";
            }

            // Values are collected in document order, which fixes the order of the output.
            List<string> flatList = new List<string>();
            foreach (XmlNode node in nodes)
            {
                // The string indexer returns the first child element with that name. Nodes that
                // lack it are skipped silently, leaving no empty slot in the output.
                if (node[key] != null)
                {
                    flatList.Add(node[key].InnerText);
                }
            }
            
            // Values are joined without escaping, so a value that itself contains a comma cannot
            // be told apart from two values.
            return string.Join(",",flatList);
        }
        
        /// <summary>
        /// Flattens structured nodes such as an address by taking the text of every child in order
        /// and dropping the field names. For example, a homeAddress with street "1 Main", city
        /// "Town" and an empty state becomes "1 Main,Town".
        /// </summary>
        private static string FlattenXmlNodeList(XmlNodeList nodes)
        {
            // Same empty-string rule as the keyed overload.
            if (nodes == null || nodes.Count == 0)
            {
                return "";
            }

            // Parts from every matched node go into one list, so two matched address nodes would
            // run together in a single comma-separated string.
            List<string> flatList = new List<string>();
            // Each matched node is expanded through its child nodes.
            foreach (XmlNode node in nodes)
            {
                // Skips null entries in the node list.
                if (node != null)
                {
                    // ChildNodes also includes text nodes. A node that holds plain text instead of
                    // child elements therefore contributes that text as a single part.
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        // Blank or whitespace-only children are left out, so empty fields do not
                        // produce runs like ",,".
                        if (!(string.IsNullOrWhiteSpace(n.InnerText)))
                        {
                            // InnerText is used, so a child with its own nested elements
                            // contributes their text concatenated with no separator.
                            flatList.Add(n.InnerText);
                        }
                    }
                }
            }
            
            // The result joins the parts with commas, in the same way as the keyed overload.
            return string.Join(",",flatList);
        }
        
        /// <summary>
        /// Handles collections that appear as repeated elements with the same name, one value each.
        /// It takes each node's whole InnerText, so two homePhones elements "111" and "222" give
        /// "111,222".
        /// </summary>
        private static string FlattenXmlNodeListWithDuplicatedFields(XmlNodeList nodes)
        {
            // An empty or null list again maps to an empty string.
            if (nodes == null || nodes.Count == 0)
            {
                return "";
            }

            // Unlike the child-wise flattener, nothing is filtered here.
            List<string> flatList = new List<string>();
            // Every matched node becomes one entry.
            foreach (XmlNode node in nodes)
            {
                // An empty element adds an empty entry, so blank nodes can leave adjacent commas
                // in the result.
                flatList.Add(node.InnerText);
            }
            
            // The entries are joined with commas, without escaping.
            return string.Join(",",flatList);
        }

        /// <summary>
        /// Builds a column function that reads every address under field/emailAddress/address. The
        /// same function therefore serves a single recipient such as from and a repeated list such
        /// as toRecipients. The namespace manager argument is ignored because the path uses no
        /// prefixes.
        /// </summary>
        private static Func<XmlNode, XmlNamespaceManager, object> buildEmailSelector(string field)
        {
            // SelectNodes returns a non-generic XmlNodeList, so OfType<XmlElement> makes it usable
            // with LINQ and drops any non-element matches. When nothing matches, an empty sequence
            // is passed to EXT_Join with "," as the separator.
            return (n, _) => n.SelectNodes($"{field}/emailAddress/address")
                .OfType<XmlElement>()
                .Select(x => x.InnerText)
                .EXT_Join(",");
        }
    }
}
