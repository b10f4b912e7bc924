/*
 * Builds named column selectors that turn XML elements into typed values, one static list per kind
 * of record. Each SelectorFunction pairs a column name with a lambda that reads one value from the
 * row node itself, from a child element such as stats or settings, or from the row's ParentNode
 * for ids the row inherits. Results are text, Int32, Int64, Boolean or DateTime, and most
 * timestamps are reparsed and rewritten as text with _dateTimeFormat. No lambda reads its second
 * argument. The lists are created once by the static initializer and shared by every caller.
 */
using System;
using System.Collections.Generic;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace MailChimpConnectorV2
{
    /// <summary>
    /// Every member is static, so the lists are reached through the class name, and a change made
    /// to one list is seen by every code path that reads it.
    /// </summary>
    internal class SELS
    {
        /// <summary>
        /// Gives a 12-hour clock with no leading zero on the hour and a culture-dependent AM/PM
        /// designator, so a time of 14:07:09 appears as 2:07:09 PM after the date part.
        /// Convert.ToDateTime parses with the current culture and turns timestamps that carry an
        /// offset into local time before they are formatted. The lambdas read this field when they
        /// run, not when the lists are built.
        /// </summary>
        private static readonly string _dateTimeFormat = "yyyy-MM-dd h:mm:ss tt";

        /// <summary>
        /// Four plain text columns read straight from the row node. A missing element yields null
        /// rather than an error, and total_subscribers stays text here, unlike the numeric counts
        /// in LISTS.
        /// </summary>
        internal static List<Selector> AUTHED_USER = new List<Selector>
        {
            new SelectorFunction("dc", (node, ns) => node.GetNodeValueSafe("dc")),
            new SelectorFunction("api_endpoint", (node, ns) => node.GetNodeValueSafe("api_endpoint")),
            new SelectorFunction("list_name", (node, ns) => node.GetNodeValueSafe("list_name")),
            new SelectorFunction("total_subscribers", (node, ns) => node.GetNodeValueSafe("total_subscribers"))
        };

        /// <summary>
        /// The first eight columns are text read from the list element itself, and the rest read
        /// its stats child. A list without stats throws a NullReferenceException inside
        /// GetNodeValueSafe, because that method indexes the null node. Counts go through
        /// Convert.ToInt32 and the three sub and unsub rate columns through Convert.ToInt64. Both
        /// give 0 for a missing element and need whole-number text: "42" becomes 42, while "2.5"
        /// throws FormatException. campaign_last_sent, last_sub_date and last_unsub_date stay raw
        /// text and are not reformatted.
        /// </summary>
        internal static List<Selector> LISTS = new List<Selector>
        {
            new SelectorFunction("id", (node, ns) => node.GetNodeValueSafe("id")),
            new SelectorFunction("name", (node, ns) => node.GetNodeValueSafe("name")),
            new SelectorFunction("date_created", (node, ns) => node.GetNodeValueSafe("date_created")),
            new SelectorFunction("email_type_option", (node, ns) => node.GetNodeValueSafe("email_type_option")),
            new SelectorFunction("subscribe_url_short", (node, ns) => node.GetNodeValueSafe("subscribe_url_short")),
            new SelectorFunction("subscribe_url_long", (node, ns) => node.GetNodeValueSafe("subscribe_url_long")),
            new SelectorFunction("beamer_address", (node, ns) => node.GetNodeValueSafe("beamer_address")),
            new SelectorFunction("visibility", (node, ns) => node.GetNodeValueSafe("visibility")),
            // from stats...
            new SelectorFunction("member_count", (node, ns) => Convert.ToInt32(node["stats"].GetNodeValueSafe("member_count"))),
            new SelectorFunction("unsubscribe_count", (node, ns) => Convert.ToInt32(node["stats"].GetNodeValueSafe("unsubscribe_count"))),
            new SelectorFunction("cleaned_count", (node, ns) => Convert.ToInt32(node["stats"].GetNodeValueSafe("cleaned_count"))),
            new SelectorFunction("member_count_since_send", (node, ns) => Convert.ToInt32(node["stats"].GetNodeValueSafe("member_count_since_send"))),
            new SelectorFunction("unsubscribe_count_since_send", (node, ns) => Convert.ToInt32(node["stats"].GetNodeValueSafe("unsubscribe_count_since_send"))),
            new SelectorFunction("cleaned_count_since_send", (node, ns) => Convert.ToInt32(node["stats"].GetNodeValueSafe("cleaned_count_since_send"))),
            new SelectorFunction("campaign_count", (node, ns) => Convert.ToInt32(node["stats"].GetNodeValueSafe("campaign_count"))),
            new SelectorFunction("campaign_last_sent", (node, ns) => node["stats"].GetNodeValueSafe("campaign_last_sent")),
            new SelectorFunction("merge_field_count", (node, ns) => Convert.ToInt32(node["stats"].GetNodeValueSafe("merge_field_count"))),
            new SelectorFunction("avg_sub_rate", (node, ns) => Convert.ToInt64(node["stats"].GetNodeValueSafe("avg_sub_rate"))),
            new SelectorFunction("avg_unsub_rate", (node, ns) => Convert.ToInt64(node["stats"].GetNodeValueSafe("avg_unsub_rate"))),
            new SelectorFunction("target_sub_rate", (node, ns) => Convert.ToInt64(node["stats"].GetNodeValueSafe("target_sub_rate"))),
            new SelectorFunction("open_rate", (node, ns) => Convert.ToInt32(node["stats"].GetNodeValueSafe("open_rate"))),
            new SelectorFunction("click_rate", (node, ns) => Convert.ToInt32(node["stats"].GetNodeValueSafe("click_rate"))),
            new SelectorFunction("last_sub_date", (node, ns) => node["stats"].GetNodeValueSafe("last_sub_date")),
            new SelectorFunction("last_unsub_date", (node, ns) => node["stats"].GetNodeValueSafe("last_unsub_date"))
        };

        /// <summary>
        /// The segment id is converted to Int32, while list_id stays text. created_at and
        /// updated_at are parsed and then rewritten with _dateTimeFormat. A missing timestamp
        /// becomes DateTime.MinValue rendered in that format, not null.
        /// </summary>
        internal static List<Selector> LIST_SEGMENTS = new List<Selector>
        {
            new SelectorFunction("id", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("id"))),
            new SelectorFunction("name", (node, ns) => node.GetNodeValueSafe("name")),
            new SelectorFunction("member_count", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("member_count"))),
            new SelectorFunction("type", (node, ns) => node.GetNodeValueSafe("type")),
            new SelectorFunction("created_at", (node, ns) => Convert.ToDateTime(node.GetNodeValueSafe("created_at")).ToString(_dateTimeFormat)),
            new SelectorFunction("updated_at", (node, ns) => Convert.ToDateTime(node.GetNodeValueSafe("updated_at")).ToString(_dateTimeFormat)),
            new SelectorFunction("list_id", (node, ns) => node.GetNodeValueSafe("list_id"))
        };

        /// <summary>
        /// Top-level columns come from the campaign node. The campaign_recipient_* columns read the
        /// recipients child and the settings_* columns read the settings child, so each of those
        /// children must exist or the lambda throws. The two flags use Convert.ToBoolean, which
        /// accepts "true" or "false" in any letter case, gives false for a missing element and
        /// throws on any other text. list_is_active is kept as text. A campaign with no send_time
        /// or create_time element gets DateTime.MinValue formatted as text.
        /// </summary>
        internal static List<Selector> CAMPAIGN = new List<Selector>
        {
            new SelectorFunction("id", (node, ns) => node.GetNodeValueSafe("id")),
            new SelectorFunction("type", (node, ns) => node.GetNodeValueSafe("type")),
            new SelectorFunction("create_time", (node, ns) => Convert.ToDateTime(node.GetNodeValueSafe("create_time")).ToString(_dateTimeFormat)),
            new SelectorFunction("archive_url", (node, ns) => node.GetNodeValueSafe("archive_url")),
            new SelectorFunction("long_archive_url", (node, ns) => node.GetNodeValueSafe("long_archive_url")),
            new SelectorFunction("status", (node, ns) => node.GetNodeValueSafe("status")),
            new SelectorFunction("emails_sent", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("emails_sent"))),
            new SelectorFunction("send_time", (node, ns) => Convert.ToDateTime(node.GetNodeValueSafe("send_time")).ToString(_dateTimeFormat)),
            new SelectorFunction("content_type", (node, ns) => node.GetNodeValueSafe("content_type")),
            new SelectorFunction("needs_block_refresh", (node, ns) => Convert.ToBoolean(node.GetNodeValueSafe("needs_block_refresh"))),
            new SelectorFunction("has_logo_merge_tag", (node, ns) => Convert.ToBoolean(node.GetNodeValueSafe("has_logo_merge_tag"))),
            // Campaign recipient
            new SelectorFunction("campaign_recipient_list_id", (node, ns) => node["recipients"].GetNodeValueSafe("list_id")),
            new SelectorFunction("campaign_recipient_list_is_active", (node, ns) => node["recipients"].GetNodeValueSafe("list_is_active")),
            new SelectorFunction("campaign_recipient_list_name", (node, ns) => node["recipients"].GetNodeValueSafe("list_name")),
            new SelectorFunction("campaign_recipient_segment_text", (node, ns) => node["recipients"].GetNodeValueSafe("segment_text")),
            new SelectorFunction("campaign_recipient_recipient_count", (node, ns) => Convert.ToInt32(node["recipients"].GetNodeValueSafe("recipient_count"))),
            // settings
            new SelectorFunction("settings_subject_line", (node, ns) => node["settings"].GetNodeValueSafe("subject_line")),
            new SelectorFunction("settings_preview_text", (node, ns) => node["settings"].GetNodeValueSafe("preview_text")),
            new SelectorFunction("settings_title", (node, ns) => node["settings"].GetNodeValueSafe("title")),
            new SelectorFunction("settings_from_name", (node, ns) => node["settings"].GetNodeValueSafe("from_name")),
            new SelectorFunction("settings_reply_to", (node, ns) => node["settings"].GetNodeValueSafe("reply_to"))
        };

        /// <summary>
        /// The bounce and forward columns index the bounces and forwards children directly and read
        /// InnerText. Unlike GetNodeValueSafe, this throws when an element is missing, and the
        /// values stay text. open_total and click_total read the elements named opens and clicks,
        /// so the column names differ from the element names. open_rate and click_rate stay raw
        /// text. last_open and last_click are reformatted and become DateTime.MinValue text when
        /// absent.
        /// </summary>
        internal static List<Selector> CAMPAIGN_REPORT = new List<Selector>
        {
            new SelectorFunction("id", (node, ns) => node.GetNodeValueSafe("id")),
            new SelectorFunction("campaign_title", (node, ns) => node.GetNodeValueSafe("campaign_title")),
            new SelectorFunction("type", (node, ns) => node.GetNodeValueSafe("type")),
            new SelectorFunction("emails_sent", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("emails_sent"))),
            new SelectorFunction("abuse_reports", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("abuse_reports"))),
            new SelectorFunction("unsubscribed", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("unsubscribed"))),
            new SelectorFunction("send_time", (node, ns) => Convert.ToDateTime(node.GetNodeValueSafe("send_time")).ToString(_dateTimeFormat)),
            // bounces
            new SelectorFunction("hard_bounces", (node, ns) => node["bounces"]["hard_bounces"].InnerText),
            new SelectorFunction("soft_bounces", (node, ns) => node["bounces"]["soft_bounces"].InnerText),
            new SelectorFunction("syntax_errors", (node, ns) => node["bounces"]["syntax_errors"].InnerText),
            // forwords
            new SelectorFunction("forwards_count", (node, ns) => node["forwards"]["forwards_count"].InnerText),
            new SelectorFunction("forwards_opens", (node, ns) => node["forwards"]["forwards_opens"].InnerText),
            // opens
            new SelectorFunction("open_total", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("opens"))),
            new SelectorFunction("unique_opens", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("unique_opens"))),
            new SelectorFunction("open_rate", (node, ns) => node.GetNodeValueSafe("open_rate")),
            new SelectorFunction("last_open", (node, ns) => Convert.ToDateTime(node.GetNodeValueSafe("last_open")).ToString(_dateTimeFormat)),
            // clicks
            new SelectorFunction("click_total", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("clicks"))),
            new SelectorFunction("unique_clicks", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("unique_clicks"))),
            new SelectorFunction("click_rate", (node, ns) => node.GetNodeValueSafe("click_rate")),
            new SelectorFunction("last_click", (node, ns) => Convert.ToDateTime(node.GetNodeValueSafe("last_click")).ToString(_dateTimeFormat)),
            // subscriber_clicks
            new SelectorFunction("unique_subscriber_clicks", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("unique_subscriber_clicks"))),
        };

        /// <summary>
        /// Each row node is one time-series entry. campaign_report_id comes from the id of the
        /// row's parent, so entries must be direct children of the element that carries that id.
        /// The three counts are Int32 and fall back to 0 when an element is missing.
        /// </summary>
        internal static List<Selector> CAMPAIGN_TIME_SERIES = new List<Selector>
        {
            new SelectorFunction("campaign_report_id", (node, ns) => node.ParentNode.GetNodeValueSafe("id")),
            new SelectorFunction("timestamp", (node, ns) => Convert.ToDateTime(node.GetNodeValueSafe("timestamp")).ToString(_dateTimeFormat)),
            new SelectorFunction("emails_sent", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("emails_sent"))),
            new SelectorFunction("unique_opens", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("unique_opens"))),
            new SelectorFunction("recipients_clicks", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("recipients_clicks")))
        };

        /// <summary>
        /// Each row is one activity entry whose parent holds campaign_id, list_id, email_address
        /// and email_id. Those four columns are therefore repeated on every activity of the same
        /// parent. email_timestamp is read from the timestamp element and kept as a DateTime rather
        /// than formatted text. A missing timestamp gives DateTime.MinValue.
        /// </summary>
        internal static List<Selector> CAMPAIGN_EMAIL_ACTIVITY = new List<Selector>
        {
            new SelectorFunction("campaign_id", (node, ns) => node.ParentNode.GetNodeValueSafe("campaign_id")),
            new SelectorFunction("list_id", (node, ns) => node.ParentNode.GetNodeValueSafe("list_id")),
            new SelectorFunction("email_address", (node, ns) => node.ParentNode.GetNodeValueSafe("email_address")),
            new SelectorFunction("email_id", (node, ns) => node.ParentNode.GetNodeValueSafe("email_id")),
            new SelectorFunction("email_timestamp", (node, ns) => Convert.ToDateTime(node.GetNodeValueSafe("timestamp"))),
            new SelectorFunction("email_action", (node, ns) => node.GetNodeValueSafe("action")),
            new SelectorFunction("email_type", (node, ns) => node.GetNodeValueSafe("type")),
            new SelectorFunction("email_ip", (node, ns) => node.GetNodeValueSafe("ip"))
        };

        /// <summary>
        /// list_id is taken from the parent, so each month entry must be a direct child of the
        /// element that holds it. month is left as text, and the four counts are Int32 that default
        /// to 0 when missing.
        /// </summary>
        internal static List<Selector> LIST_GROWTH_HISTORY = new List<Selector>
        {
            new SelectorFunction("list_id", (node, ns) => node.ParentNode.GetNodeValueSafe("list_id")),
            new SelectorFunction("month", (node, ns) => node.GetNodeValueSafe("month")),
            new SelectorFunction("existing", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("existing"))),
            new SelectorFunction("imports", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("imports"))),
            new SelectorFunction("optins", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("optins"))),
            new SelectorFunction("unsubscribes", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("unsubscribes")))
        };

        /// <summary>
        /// Each row node carries one url with its click counts, and campaign_report_id comes from
        /// the parent's id, as in CAMPAIGN_TIME_SERIES. last_click is reformatted with
        /// _dateTimeFormat, so a row without a last_click element shows DateTime.MinValue text
        /// rather than an empty value.
        /// </summary>
        internal static List<Selector> CAMPAIGN_CLICKS = new List<Selector>
        {
            new SelectorFunction("campaign_report_id", (node, ns) => node.ParentNode.GetNodeValueSafe("id")),
            new SelectorFunction("unique_clicks", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("unique_clicks"))),
            new SelectorFunction("total_clicks", (node, ns) => Convert.ToInt32(node.GetNodeValueSafe("total_clicks"))),
            new SelectorFunction("url", (node, ns) => node.GetNodeValueSafe("url")),
            new SelectorFunction("last_click", (node, ns) => Convert.ToDateTime(node.GetNodeValueSafe("last_click")).ToString(_dateTimeFormat))
        };

        /// <summary>
        /// Each row is one member element, which holds list_id. campaign_id comes from the parent.
        /// member_timestamp is a DateTime, not formatted text, and a missing one gives
        /// DateTime.MinValue. vip and abuse_report are left as raw text rather than converted to
        /// booleans.
        /// </summary>
        internal static List<Selector> MEMBER_INFO = new List<Selector>
        {
            new SelectorFunction("campaign_id", (node, ns) => node.ParentNode.GetNodeValueSafe("campaign_id")),
            new SelectorFunction("list_id", (node, ns) => node.GetNodeValueSafe("list_id")),
            new SelectorFunction("member_email_address", (node, ns) => node.GetNodeValueSafe("email_address")),
            new SelectorFunction("member_id", (node, ns) => node.GetNodeValueSafe("id")),
            new SelectorFunction("member_vip", (node, ns) => node.GetNodeValueSafe("vip")),
            new SelectorFunction("member_status", (node, ns) => node.GetNodeValueSafe("status")),
            new SelectorFunction("member_timestamp", (node, ns) => Convert.ToDateTime(node.GetNodeValueSafe("timestamp"))),
            new SelectorFunction("member_email_client", (node, ns) => node.GetNodeValueSafe("email_client")),
            new SelectorFunction("unsubscribe_reason", (node, ns) => node.GetNodeValueSafe("unsubscribe_reason")),
            new SelectorFunction("abuse_report", (node, ns) => node.GetNodeValueSafe("abuse_report"))
        };
    }
}
