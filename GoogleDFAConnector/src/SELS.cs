/*
 * Holds the fixed column selectors applied to each page of the Reports table, so every page
 * written by the paging loop maps to the same set of columns.
 */
using System.Collections.Generic;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace GoogleDFAConnector {
    class SELS {
        /// <summary>
        /// Two-argument selectors flatten a nested field into one column: the schedule/active path,
        /// for example, becomes the schedule_active column.
        /// </summary>
        internal static readonly IList<Selector> REPORTS = new List<Selector> {
            new SelectorXPath("id"),
            new SelectorXPath("name"),
            new SelectorXPath("fileName"),
            new SelectorXPath("ownerProfileId"),
            new SelectorXPath("accountId"),
            new SelectorXPath("subAccountId"),
            new SelectorXPath("lastModifiedTime"),
            new SelectorXPath("format"),
            new SelectorXPath("type"),
            new SelectorXPath("schedule_active", "schedule/active"),
            new SelectorXPath("schedule_repeats", "schedule/repeats"),
            new SelectorXPath("schedule_every", "schedule/every"),
            new SelectorXPath("schedule_startDate", "schedule/startDate"),
            new SelectorXPath("schedule_expirationDate", "schedule/expirationDate"),
            new SelectorXPath("delivery_emailOwner", "delivery/emailOwner")
        };
    }
}
