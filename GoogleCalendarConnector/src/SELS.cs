/*
 * Defines the column selectors that turn XML nodes of calendar data into named values, with one
 * list for events, one for event attendees and one for calendars. Each SelectorXPath pairs an
 * XPath, such as creator/email, with an output name. A SelectorFunction computes its value in code
 * instead. The lists are static and shared, so any caller that changes one changes it for every
 * later use.
 */
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GoogleCalendarConnector
{
    /// <summary>
    /// Holds only static fields, so nothing here depends on an instance.
    /// </summary>
    class SELS
    {
        /// <summary>
        /// Event columns. The (SelectorXPath.ePostProcessing?)null cast picks the constructor
        /// overload that takes the nullable post-processing value, so these selectors use no
        /// post-processing. Nested fields are flattened into underscore names such as
        /// creator_email. Both start and end are read whole and also as their date and dateTime
        /// children, since the Calendar API gives all-day events a date and timed events a
        /// dateTime.
        /// </summary>
        internal static System.Collections.Generic.List<APIConnectorInterfaces.Tables_and_Data.Sels.Selector> EVENTS = new List<Selector>()
        {
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="id", Name="id"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="status", Name="status"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="htmlLink", Name="htmlLink"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="created", Name="created"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="updated", Name="updated"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="summary", Name="summary"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="description", Name="description"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="location", Name="location"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="creator/email", Name="creator_email"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="creator/displayName", Name="creator_displayName"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="creator/self", Name="creator_self"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="organizer/email", Name="organizer_email"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="organizer/displayName", Name="organizer_displayName"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="organizer/self", Name="organizer_self"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="start/date", Name="start_date"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="end/date", Name="end_date"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="start", Name="start"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="start/dateTime", Name="start_dateTime"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="end", Name="end"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="end/dateTime", Name="end_dateTime"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="recurrence", Name="recurrence"},
            new SelectorFunction() {  Name="attendee_emails", GetValue= (n, _)=> {
                 // Collects the email of every attendee into one comma-separated value, and the
                 // second lambda argument is unused. With two attendees whose emails are a@x and
                 // b@x, this returns "a@x,b@x". With no attendees it returns an empty string.
                 XmlNodeList ns = n.SelectNodes("attendees/email");
                 string[] strs = new string[ns.Count];
                 int i = 0;
                 // InnerXml returns markup in escaped form, so an email containing & would come
                 // out as &amp;.
                 foreach (XmlNode c in ns) strs[i++] = c.InnerXml;
                 return string.Join(",", strs);
            } },
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="iCalUID", Name="iCalUID"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="sequence", Name="sequence"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="privateCopy", Name="privateCopy"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="guestsCanSeeOtherGuests", Name="guestsCanSeeOtherGuests"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="guestsCanInviteOthers", Name="guestsCanInviteOthers"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="guestsCanModify", Name="guestsCanModify"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="visibility", Name="visibility"},
            new SelectorXPath((SelectorXPath.ePostProcessing?)null) { XPath="transparency", Name="transparency"},
        };

        /// <summary>
        /// Attendee columns, each built with the single-string constructor.
        /// </summary>
        internal static System.Collections.Generic.List<APIConnectorInterfaces.Tables_and_Data.Sels.Selector> EVENT_ATTENDEES = new List<Selector>() {
            new SelectorXPath("email"),
            new SelectorXPath("displayName"),
            new SelectorXPath("organizer"),
            new SelectorXPath("responseStatus"),
            new SelectorXPath("self"),
        };

        /// <summary>
        /// Calendar columns. The id is read twice, once raw and once with UrlEncoded
        /// post-processing under the name id_urlEncoded, so each row carries both forms.
        /// </summary>
        internal static System.Collections.Generic.List<APIConnectorInterfaces.Tables_and_Data.Sels.Selector> CALENDAR = new List<Selector>() {
            new SelectorXPath("id"),
             new SelectorXPath(SelectorXPath.ePostProcessing.UrlEncoded) { XPath = "id", Name = "id_urlEncoded"},
            new SelectorXPath("summary"),
            new SelectorXPath("description"),
            new SelectorXPath("location"),
            new SelectorXPath("timeZone"),
            new SelectorXPath("summaryOverride"),
            new SelectorXPath("hidden"),
            new SelectorXPath("selected"),
            new SelectorXPath("accessRole"),
            new SelectorXPath("primary"),
            new SelectorXPath("deleted"),
        };
    }
}
