/*
 * Defines the column layouts used to turn SurveyMonkey XML records (users, surveys, survey
 * details, respondents and collectors) into typed table rows. Each list holds selectors that are
 * evaluated against one record node: XPath selectors read a child element by relative path and
 * name the resulting column, while function selectors compute a value from the node. Every date
 * column shares one format string. Two helper methods supply the computed values: one trims
 * fractional seconds from the last-login date, and one joins scope lists with commas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Rendering;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System.Xml;


namespace SurveyMonkeyConnector
{
    /// <summary>
    /// Holds only static, shared selector lists and their helpers. A list is built once when the
    /// class is first used, and every table that references it sees the same instances.
    /// </summary>
    internal class SELS
    {
        /// <summary>
        /// Static field initializers run in textual order, so this field must stay above the lists
        /// that read it. If it were moved below them, those selectors would get null as their
        /// format. The pattern has no fractional-seconds part, and "K" accepts the trailing offset.
        /// </summary>
        internal static string SM_DATETIME_FORMAT = "yyyy-MM-ddTHH:mm:ssK";

        /// <summary>
        /// User Details
        /// </summary>

        internal static List<Selector> SM_userDetails = new List<Selector>()
        {
            new SelectorXPath() { XPath = "id", Name = "user_id", Type = eDataType.String },
            new SelectorXPath() { XPath = "username", Name = "username", Type = eDataType.String },
            new SelectorXPath() { XPath = "first_name", Name = "first_name", Type = eDataType.String },
            new SelectorXPath() { XPath = "last_name", Name = "last_name", Type = eDataType.String },
            new SelectorXPath() { XPath = "email", Name = "email", Type = eDataType.String },
            new SelectorXPath() { XPath = "account_type", Name = "account_type", Type = eDataType.String },
            new SelectorXPath() { XPath = "language", Name = "language", Type = eDataType.String },
            new SelectorXPath() { XPath = "date_created", Name = "date_created", Type = eDataType.DateTime, FormatString=SM_DATETIME_FORMAT },
            new SelectorFunction("date_last_login") { GetValue=StripDateTime, Type = eDataType.DateTime, FormatString=SM_DATETIME_FORMAT },
            new SelectorFunction("scopes_available") { GetValue = GetScopes("scopes/available"), Type = eDataType.String },
            new SelectorFunction("scopes_granted") { GetValue = GetScopes("scopes/granted"), Type = eDataType.String },
        };


        /// <summary>
        /// Survey List
        /// </summary>

        internal static List<Selector> SM_surveyList = new List<Selector>()
        {
            new SelectorXPath() { XPath = "id", Name = "survey_id", Type = eDataType.String },
            new SelectorXPath() { XPath = "title", Name = "title", Type = eDataType.String },
            new SelectorXPath() { XPath = "nickname", Name = "nickname", Type = eDataType.String },
            new SelectorXPath() { XPath = "question_count", Name = "question_count", Type = eDataType.Double },
            new SelectorXPath() { XPath = "response_count", Name = "response_count", Type = eDataType.Double },
            new SelectorXPath() { XPath = "language", Name = "language", Type = eDataType.String },
            new SelectorXPath() { XPath = "date_created", Name = "date_created", Type = eDataType.DateTime, FormatString=SM_DATETIME_FORMAT },
            new SelectorXPath() { XPath = "date_modified", Name = "date_modified", Type = eDataType.DateTime, FormatString=SM_DATETIME_FORMAT },
            new SelectorXPath() { XPath = "preview", Name = "preview", Type = eDataType.String, Renderer=LinkColumnRenderer.Global },
            new SelectorXPath() { XPath = "analyze_url", Name = "analysis_url", Type = eDataType.String, Renderer=LinkColumnRenderer.Global },
        };


        /// <summary>
        /// Survey Details
        /// </summary>

        internal static List<Selector> SM_surveyDetails = new List<Selector>()
        {
            new SelectorXPath() { XPath = "id", Name = "survey_id", Type = eDataType.String },
            new SelectorXPath() { XPath = "nickname", Name = "nickname", Type = eDataType.String },
            new SelectorXPath() { XPath = "title", Name = "title", Type = eDataType.String },
            new SelectorXPath() { XPath = "date_created", Name = "date_created", Type = eDataType.DateTime, FormatString=SM_DATETIME_FORMAT },
            new SelectorXPath() { XPath = "date_modified", Name = "date_modified", Type = eDataType.DateTime, FormatString=SM_DATETIME_FORMAT },
            new SelectorXPath() { XPath = "question_count", Name = "question_count", Type = eDataType.String },
            new SelectorXPath() { XPath = "response_count", Name = "num_responses", Type = eDataType.String },
        };


        /// <summary>
        /// Respondent List
        /// </summary>

        internal static List<Selector> SM_respondents = new List<Selector>()
        {
            new SelectorXPath() { XPath = "id", Name = "respondent_id", Type = eDataType.String },
            new SelectorXPath() { XPath = "recipient_id", Name = "recipient_id", Type = eDataType.String },
            new SelectorXPath() { XPath = "survey_id", Name = "survey_id", Type = eDataType.String },
            new SelectorXPath() { XPath = "collector_id", Name = "collector_id", Type = eDataType.String },
            new SelectorXPath() { XPath = "collection_mode", Name = "collection_mode", Type = eDataType.String },
            new SelectorXPath() { XPath = "response_status", Name = "response_status", Type = eDataType.String },
            new SelectorXPath() { XPath = "ip_address", Name = "ip_address", Type = eDataType.String },
            new SelectorXPath() { XPath = "total_time", Name = "total_time_in_seconds", Type = eDataType.Double },
            new SelectorXPath() { XPath = "date_created", Name = "date_created", Type = eDataType.DateTime, FormatString=SM_DATETIME_FORMAT },
            new SelectorXPath() { XPath = "date_modified", Name = "date_modified", Type = eDataType.DateTime, FormatString=SM_DATETIME_FORMAT },
            new SelectorXPath() { XPath = "analyze_url", Name = "analysis_url", Type = eDataType.String, Renderer=LinkColumnRenderer.Global },
            new SelectorXPath() { XPath = "edit_url", Name = "edit_url", Type = eDataType.String, Renderer=LinkColumnRenderer.Global },
        };


        /// <summary>
        /// Collector List
        /// </summary>

        internal static List<Selector> SM_collectors = new List<Selector>()
        {
            new SelectorXPath() { XPath = "id", Name = "collector_id", Type = eDataType.String },
            new SelectorXPath() { XPath = "name", Name = "name", Type = eDataType.String },
            new SelectorXPath() { XPath = "response_count", Name = "response_count", Type = eDataType.Double },
            new SelectorXPath() { XPath = "date_created", Name = "date_created", Type = eDataType.DateTime, FormatString=SM_DATETIME_FORMAT },
            new SelectorXPath() { XPath = "date_modified", Name = "date_modified", Type = eDataType.DateTime, FormatString=SM_DATETIME_FORMAT },
            new SelectorXPath() { XPath = "status", Name = "status", Type = eDataType.String },
            new SelectorXPath() { XPath = "type", Name = "type", Type = eDataType.String },
            new SelectorXPath() { XPath = "url", Name = "url", Type = eDataType.String, Renderer=LinkColumnRenderer.Global },
        };

        /// <summary>
        /// Serves as a selector GetValue delegate, so it receives the whole record node and reads
        /// the date_last_login child itself. The namespace manager is accepted but not used.
        /// </summary>
        static object StripDateTime(XmlNode n, XmlNamespaceManager nsm)
        {
            // Selects relative to the record node, so the element must be a direct child of it.
            var dateVal = n.SelectSingleNode("date_last_login");
            // A date with seconds and a "+00:00" style offset is exactly 25 characters long, for
            // example 2015-03-12T19:35:21+00:00. Anything longer is treated as carrying a
            // fractional-seconds part that the shared format cannot parse.
            if (dateVal != null && dateVal.InnerText.Length > 25)
            {
                // Removes every dot followed by digits. For example, 2015-03-12T19:35:21.123+00:00
                // (29 characters) becomes 2015-03-12T19:35:21+00:00, which fits
                // SM_DATETIME_FORMAT.
                return System.Text.RegularExpressions.Regex.Replace(dateVal.InnerText, @"\.\d+", ""); // The timezone shenanigans in .net means we have some weird results we would otherwise prefer not to see
            }
            else if (dateVal == null)
            {
                return string.Empty; // The value is null when no loging has occured for user
            }
            else
            {
                // Texts of 25 characters or fewer are passed through unchanged, whatever their
                // shape.
                return dateVal.InnerText;
            }
        }

        /// <summary>
        /// Works as a factory: each call captures its own path and returns a new delegate. This
        /// lets the available and granted scope columns share one implementation.
        /// </summary>
        static Func<XmlNode, XmlNamespaceManager, object> GetScopes(string elementName)
        {
            // The lambda matches the GetValue signature, and it also ignores the namespace
            // manager.
            return (XmlNode n, XmlNamespaceManager nsm) =>
            {
                // The path is relative to the record node. All matching nodes are taken in
                // document order, so a path such as scopes/available yields one entry per child
                // element. If nothing matches, the array is empty.
                var vals = n.SelectNodes(elementName).Cast<XmlNode>().Select(x => x.InnerText).ToArray();
                // Joins with a comma and no space, so ["surveys_read","users_read"] becomes
                // "surveys_read,users_read". With no matches, the result is an empty string.
                return string.Join(",", vals);
            };
        }
    }
}
