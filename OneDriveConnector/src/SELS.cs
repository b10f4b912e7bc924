/*
 * Defines the column layouts for three kinds of OneDrive records: user profiles, drives and drive
 * items. Each SelectorXPath reads a path relative to one record node and emits it as a named,
 * typed column. Nested paths such as owner/user/id are flattened into underscore names like
 * user_id. The item layout also starts with one computed column. The lists are static and shared,
 * so any change to them affects every table built from them.
 */
using System;
using System.Collections.Generic;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Rendering;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace OneDriveConnector
{
    internal class SELS
    {
        /// <summary>
        /// "T" and "Z" are not .NET custom format specifiers, so they are matched literally. FFF
        /// allows up to three fractional-second digits and drops trailing zeros. This field must
        /// stay declared above OneDrive_items, because static initializers run in textual order and
        /// the item list would otherwise read it as null.
        /// </summary>
        private static string _dateTimeFormat = "yyyy-MM-ddTHH:mm:ss.FFFZ";

        /// <summary>
        /// Column names match the source field names one to one. Only link is drawn by the link
        /// renderer, and updated_time stays text rather than being parsed as a datetime.
        /// </summary>
        internal static List<Selector> OneDrive_userInfo = new List<Selector>
        {
            new SelectorXPath {XPath = "id", Name = "id", Type = eDataType.text},
            new SelectorXPath {XPath = "name", Name = "name", Type = eDataType.text},
            new SelectorXPath {XPath = "first_name", Name = "first_name", Type = eDataType.text},
            new SelectorXPath {XPath = "last_name", Name = "last_name", Type = eDataType.text},
            new SelectorXPath {XPath = "link", Name = "link", Renderer = LinkColumnRenderer.Global, Type = eDataType.text},
            new SelectorXPath {XPath = "gender", Name = "gender", Type = eDataType.text},
            new SelectorXPath {XPath = "locale", Name = "locale", Type = eDataType.text},
            new SelectorXPath {XPath = "updated_time", Name = "updated_time", Type = eDataType.text},
        };
        /// <summary>
        /// The quota numbers are typed as count so they are treated as numbers, while quota_state
        /// stays text.
        /// </summary>
        internal static List<Selector> OneDrive_drives = new List<Selector>
        {
            new SelectorXPath {XPath = "id", Name = "id", Type = eDataType.text},
            new SelectorXPath {XPath = "driveType", Name = "driveType", Type = eDataType.text},
            new SelectorXPath {XPath = "owner/user/id", Name = "user_id", Type = eDataType.text},
            new SelectorXPath {XPath = "owner/user/displayName", Name = "user_displayName", Type = eDataType.text},
            new SelectorXPath {XPath = "quota/total", Name = "quota_total", Type = eDataType.count},
            new SelectorXPath {XPath = "quota/used", Name = "quota_used", Type = eDataType.count},
            new SelectorXPath {XPath = "quota/remaining", Name = "quota_remaining", Type = eDataType.count},
            new SelectorXPath {XPath = "quota/deleted", Name = "quota_deleted", Type = eDataType.count},
            new SelectorXPath {XPath = "quota/state", Name = "quota_state", Type = eDataType.text},
        };
        /// <summary>
        /// The computed type column checks folder before file. A node with a folder child is
        /// "folder", one with only a file child is "file", and one with neither is "unknown". Of
        /// the numeric fields, size is typed text, whereas folder_childCount is a count.
        /// </summary>
        internal static List<Selector> OneDrive_items = new List<Selector>
        {
            new SelectorFunction("type") { GetValue = (n, ns) => n["folder"] == null ? n["file"] == null ? "unknown" : "file" : "folder" },
            new SelectorXPath {XPath = "id", Name = "id", Type = eDataType.text},
            new SelectorXPath {XPath = "name", Name = "name", Type = eDataType.text},
            new SelectorXPath {XPath = "createdBy/user/id", Name = "createdBy_id", Type = eDataType.text},
            new SelectorXPath {XPath = "createdBy/user/displayName", Name = "createdBy_displayName", Type = eDataType.text},
            new SelectorXPath {XPath = "createdDateTime", Name = "created_time", Type = eDataType.datetime, FormatString = _dateTimeFormat},
            new SelectorXPath {XPath = "lastModifiedDateTime", Name = "updated_time", Type = eDataType.datetime, FormatString = _dateTimeFormat},
            new SelectorXPath {XPath = "parentReference/driveId", Name = "parent_driveId", Type = eDataType.text},
            new SelectorXPath {XPath = "parentReference/id", Name = "parent_id", Type = eDataType.text},
            new SelectorXPath {XPath = "size", Name = "size", Type = eDataType.text},
            new SelectorXPath {XPath = "webUrl", Name = "link", Renderer = LinkColumnRenderer.Global, Type = eDataType.text},
            new SelectorXPath {XPath = "folder/childCount", Name = "folder_childCount", Type = eDataType.count},
            new SelectorXPath {XPath = "file/mimeType", Name = "file_mimeType", Type = eDataType.text},
            new SelectorXPath {XPath = "file/hashes/sha1Hash", Name = "file_sha1Hash", Type = eDataType.text},
            new SelectorXPath {XPath = "file/hashes/crc32Hash", Name = "file_crc32Hash", Type = eDataType.text},
        };
    }
}
