/*
 * Declares, as static data, which fields each table reads from Bitly API responses. Each selector
 * gives a source path, an output column name, a data type and, for some columns, a renderer for
 * links or images. Each table's selectors sit in one list, and TableToSelector at the end maps a
 * table name string to its list so callers can look up columns by name. Most epoch-second fields
 * are paired with a companion selector built by SelectorCreator.UnixEpochToUtc from the raw
 * field's name and a new "_utc" column name. Everything is built once when the class's static
 * fields initialize, and no other state is kept.
 */
using System;
using System.Collections.Generic;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using Rendering = APIConnectorInterfaces.Tables_and_Data.Rendering;

namespace BitlyConnector
{
    /// <summary>
    /// All members are internal and static. The lists are shared instances, so a change made to one
    /// by any caller is seen by every other caller and through TableToSelector.
    /// </summary>
    internal class SELS
    {
        #region User Info

        /// <summary>
        /// domain_options is the only column here not read by a plain path lookup. It comes from
        /// SelectorCreator.CreateConcatenatorSelectorFunction, which is given the same string as
        /// source and column name. member_since is read as epoch seconds and also gets a
        /// member_since_utc column. profile_image uses the image renderer and profile_url uses the
        /// link renderer.
        /// </summary>
        internal static List<Selector> UserInfo = new List<Selector>()
        {
            SelectorCreator.CreateConcatenatorSelectorFunction("domain_options", "domain_options", eDataType.String),
            new SelectorXPath(){ XPath = "login", Name = "login", Type = eDataType.String },
            new SelectorXPath(){ XPath = "display_name", Name = "display_name", Type = eDataType.String },
            new SelectorXPath(){ XPath = "full_name", Name = "full_name", Type = eDataType.String },
            new SelectorXPath(){ XPath = "member_since", Name = "member_since", Type = eDataType.DateTimeEpochUnixSeconds },
            SelectorCreator.UnixEpochToUtc("member_since", "member_since_utc"),
            new SelectorXPath(){ XPath = "profile_image", Name = "profile_image", Renderer = Rendering.ImageColumnRenderer.Global, Type = eDataType.String },
            new SelectorXPath(){ XPath = "profile_url", Name = "profile_url", Renderer = Rendering.LinkColumnRenderer.Global, Type = eDataType.String },
            new SelectorXPath(){ XPath = "has_master", Name = "has_master", Type = eDataType.String },
            new SelectorXPath(){ XPath = "is_verified", Name = "is_verified", Type = eDataType.Bool },
            new SelectorXPath(){ XPath = "is_enterprise", Name = "is_enterprise", Type = eDataType.Bool },
            new SelectorXPath(){ XPath = "custom_short_domain", Name = "custom_short_domain", Type = eDataType.String },
            new SelectorXPath(){ XPath = "default_link_privacy", Name = "default_link_privacy", Type = eDataType.String }
        };

        #endregion

        #region Share Accounts

        /// <summary>
        /// Uses the single-string SelectorXPath constructor, which passes only the field name and
        /// then sets Type. connected is typed as epoch seconds but, unlike the other tables' epoch
        /// fields, has no _utc companion selector.
        /// </summary>
        internal static List<Selector> ShareAccounts = new List<Selector>()
        {
            new SelectorXPath("numeric_id"){Type = eDataType.String},
            new SelectorXPath("account_id"){Type = eDataType.String},
            new SelectorXPath("account_login"){Type = eDataType.String},
            new SelectorXPath("account_type"){Type = eDataType.String},
            new SelectorXPath("account_name"){Type = eDataType.String},
            new SelectorXPath("connected"){Type = eDataType.DateTimeEpochUnixSeconds},
            new SelectorXPath("full_name"){Type = eDataType.String},
            new SelectorXPath("is_delegated"){Type = eDataType.Bool},
            new SelectorXPath("primary"){Type = eDataType.Bool},
            new SelectorXPath("visible"){Type = eDataType.Bool}
        };

        #endregion

        #region Link History

        /// <summary>
        /// created_at and modified_at are each followed by their own _utc selector. The five
        /// URL-like fields are rendered as links, while user_ts stays a plain String rather than an
        /// epoch type.
        /// </summary>
        internal static List<Selector> LinkHistory = new List<Selector>()
        {
            new SelectorXPath() { XPath = "title", Name = "title", Type = eDataType.String },
            new SelectorXPath() { XPath = "link", Name = "link", Renderer = Rendering.LinkColumnRenderer.Global, Type = eDataType.String },
            new SelectorXPath() { XPath = "long_url", Name = "long_url", Renderer = Rendering.LinkColumnRenderer.Global, Type = eDataType.String },
            new SelectorXPath() { XPath = "aggregate_link", Name = "aggregate_link", Renderer = Rendering.LinkColumnRenderer.Global, Type = eDataType.String },
            new SelectorXPath() { XPath = "bundle_links", Name = "bundle_links", Renderer = Rendering.LinkColumnRenderer.Global, Type = eDataType.String },
            new SelectorXPath() { XPath = "client_id", Name = "client_id", Type = eDataType.String },
            new SelectorXPath() { XPath = "user_ts", Name = "user_ts", Type = eDataType.String },
            new SelectorXPath() { XPath = "created_at", Name = "created_at", Type = eDataType.DateTimeEpochUnixSeconds },
            SelectorCreator.UnixEpochToUtc("created_at", "created_at_utc"),
            new SelectorXPath() { XPath = "modified_at", Name = "modified_at", Type = eDataType.DateTimeEpochUnixSeconds },
            SelectorCreator.UnixEpochToUtc("modified_at", "modified_at_utc"),
            new SelectorXPath() { XPath = "archived", Name = "archived", Type = eDataType.Bool },
            new SelectorXPath() { XPath = "private", Name = "private", Type = eDataType.Bool }
        };

        #endregion

        #region Clicks

        /// <summary>
        /// A single column, link_clicks, typed as String.
        /// </summary>
        internal static List<Selector> Clicks = new List<Selector>()
        {
            new SelectorXPath() { XPath = "link_clicks", Name = "link_clicks", Type = eDataType.String },
        };

        #endregion

        #region Countries

        /// <summary>
        /// Each row pairs a country with its clicks value, with both typed as String.
        /// </summary>
        internal static List<Selector> Countries = new List<Selector>()
        {
            new SelectorXPath() { XPath = "country", Name = "country", Type = eDataType.String },
            new SelectorXPath() { XPath = "clicks", Name = "clicks", Type = eDataType.String },
        };

        #endregion

        #region Referrers

        /// <summary>
        /// Uses the single-string constructor form, like ShareAccounts, and types all four columns
        /// as String, including clicks.
        /// </summary>
        internal static List<Selector> Referrers = new List<Selector>()
        {
            new SelectorXPath("referrer"){Type = eDataType.String},
            new SelectorXPath("clicks"){Type = eDataType.String},
            new SelectorXPath("referrer_app"){Type = eDataType.String},
            new SelectorXPath("url"){Type = eDataType.String},
        };

        #endregion

        #region Expand

        /// <summary>
        /// Carries an error column alongside the URL and hash fields, so the error text appears in
        /// the same row layout as a result. short_url and long_url use the link renderer.
        /// </summary>
        internal static List<Selector> Expand = new List<Selector>()
        {
            new SelectorXPath("short_url") { Renderer = Rendering.LinkColumnRenderer.Global, Type = eDataType.String},
            new SelectorXPath("hash") { Type = eDataType.String},
            new SelectorXPath("long_url") { Renderer = Rendering.LinkColumnRenderer.Global, Type = eDataType.String},
            new SelectorXPath("user_hash") { Type = eDataType.String},
            new SelectorXPath("global_hash") { Type = eDataType.String},
            new SelectorXPath("error") { Type = eDataType.String},
        };

        #endregion

        #region Info

        /// <summary>
        /// Shares the title, created_at and created_at_utc pattern with LinkHistory and adds
        /// created_by, the two hash fields and an error column.
        /// </summary>
        internal static List<Selector> Info = new List<Selector>()
        {
            new SelectorXPath() { XPath = "title", Name = "title", Type = eDataType.String },
            new SelectorXPath() { XPath = "short_url", Name = "short_url", Renderer = Rendering.LinkColumnRenderer.Global, Type = eDataType.String},
            new SelectorXPath() { XPath = "created_at", Name = "created_at", Type = eDataType.DateTimeEpochUnixSeconds },
            SelectorCreator.UnixEpochToUtc("created_at", "created_at_utc"),
            new SelectorXPath() { XPath = "created_by", Name = "created_by", Type = eDataType.String },
            new SelectorXPath() { XPath = "global_hash", Name = "global_hash", Type = eDataType.String},
            new SelectorXPath() { XPath = "user_hash", Name = "user_hash", Type = eDataType.String},
            new SelectorXPath() { XPath = "error", Name = "error", Type = eDataType.String},
        };

        #endregion

        #region Clicks By Day

        /// <summary>
        /// This is the only path selector whose XPath differs from its Name: field dt is exposed as
        /// day_start. The UTC companion is given the raw path "dt" as its source, not "day_start".
        /// For example, an item carrying dt and clicks yields the columns day_start, day_start_utc
        /// and clicks.
        /// </summary>
        internal static List<Selector> ClicksByDay = new List<Selector>()
        {
            new SelectorXPath() { XPath = "dt", Name = "day_start", Type = eDataType.DateTimeEpochUnixSeconds },
            SelectorCreator.UnixEpochToUtc("dt", "day_start_utc"),
            new SelectorXPath() { XPath = "clicks", Name = "clicks", Type = eDataType.String }
        };

        #endregion

        /// <summary>
        /// Static field initializers run in textual order, so this field must stay below the lists
        /// it references; placed above them, it would capture null values. Keys are spelled like
        /// the field names, so "ClicksByDay" returns the ClicksByDay list, and the stored values
        /// are those same list objects. The map is typed as read-only, but the lists inside it
        /// remain mutable.
        /// </summary>
        internal static IReadOnlyDictionary<string, List<Selector>> TableToSelector = new Dictionary<string, List<Selector>>()
        .EXT_AddTo("UserInfo", UserInfo)
        .EXT_AddTo("LinkHistory", LinkHistory)
        .EXT_AddTo("Clicks", Clicks)
        .EXT_AddTo("Countries", Countries)
        .EXT_AddTo("Referrers", Referrers)
        .EXT_AddTo("Expand", Expand)
        .EXT_AddTo("Info", Info)
        .EXT_AddTo("ClicksByDay", ClicksByDay);
    }
}
