/*
 * Holds static lists of Selector entries, one list per kind of Dropbox response, each mapping an
 * XPath inside a response object to a named output column with an eDataType and, for dates, a
 * format string. Nothing here runs beyond type initialization; callers pick a list and pass it on
 * to whatever applies the selectors. Nested paths become column names by replacing each slash with
 * an underscore, so "media_info/metadata/dimensions/height" becomes
 * "media_info_metadata_dimensions_height". Several lists repeat the same file-entry fields as
 * separate copies, so editing one list leaves the others unchanged.
 */
using System.Collections.Generic;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace DropboxConnector
{
    // ReSharper disable once InconsistentNaming
    internal class SELS
    {
        /// <summary>
        /// Shared by every DateTime2 selector below. In .NET custom format strings neither T nor Z
        /// is a specifier, so both are copied literally: a value reads as year-month-day, a literal
        /// T, hours:minutes:seconds, then a literal Z. Static initializers run in textual order, so
        /// this field has to stay above the lists. If it moved below them, they would copy its
        /// default null. Assigning it later does not change selectors that were already built.
        /// </summary>
        internal static string DB_DATETIME_FORMAT = "yyyy-MM-ddTHH:mm:ssZ";
        /// <summary>
        /// Twelve columns for an account object. Each part of the nested name object (given,
        /// surname, familiar, display) becomes its own column. email_verified and is_paired are
        /// read as Bool, and the account type is taken from the tag inside account_type.
        /// </summary>
        internal static readonly List<Selector> AccountInfo = new List<Selector>
        {
            new SelectorXPath { XPath = "account_id", Name = "account_id", Type = eDataType.S },
            new SelectorXPath { XPath = "name/given_name", Name = "name_given_name", Type = eDataType.S },
            new SelectorXPath { XPath = "name/surname", Name = "name_surname", Type = eDataType.S },
            new SelectorXPath { XPath = "name/familiar_name", Name = "name_familiar_name", Type = eDataType.S },
            new SelectorXPath { XPath = "name/display_name", Name = "name_display_name", Type = eDataType.S },
            new SelectorXPath { XPath = "email", Name = "email", Type = eDataType.S },
            new SelectorXPath { XPath = "email_verified", Name = "email_verified", Type = eDataType.Bool },
            new SelectorXPath { XPath = "country", Name = "country", Type = eDataType.S },
            new SelectorXPath { XPath = "locale", Name = "locale", Type = eDataType.S },
            new SelectorXPath { XPath = "referral_link", Name = "referral_link", Type = eDataType.S },
            new SelectorXPath { XPath = "is_paired", Name = "is_paired", Type = eDataType.Bool },
            new SelectorXPath { XPath = "account_type/tag", Name = "account_type_tag", Type = eDataType.S },
        };

        /// <summary>
        /// Both used and allocation/allocated are read as Int64. allocation/tag holds the
        /// allocation kind, and allocation/allocated is read from the same nested object.
        /// </summary>
        internal static readonly List<Selector> Usage = new List<Selector>
        {
            new SelectorXPath { XPath = "used", Name = "used", Type = eDataType.Int64 },
            new SelectorXPath { XPath = "allocation/tag", Name = "allocation_tag", Type = eDataType.S },
            new SelectorXPath { XPath = "allocation/allocated", Name = "allocation_allocated", Type = eDataType.Int64 },
        };

        /// <summary>
        /// Sixteen columns for a single file or folder entry. The fields read directly from the
        /// entry cover tag, name, the two path forms, id, both modified times, rev, size,
        /// content_hash and has_explicit_shared_members. After them come media_info columns
        /// reaching up to three levels deep: the image dimensions are read as Int32, while size is
        /// read as Int64. content_hash and has_explicit_shared_members pass their path to the
        /// SelectorXPath constructor and set only Type, so any Name they get comes from that
        /// constructor rather than from an initializer here.
        /// </summary>
        internal static readonly List<Selector> Metadata = new List<Selector>
        {
            new SelectorXPath { XPath = "tag", Name = "tag", Type = eDataType.S },
            new SelectorXPath { XPath = "name", Name = "name", Type = eDataType.S },
            new SelectorXPath { XPath = "path_lower", Name = "path_lower", Type = eDataType.S },
            new SelectorXPath { XPath = "path_display", Name = "path_display", Type = eDataType.S },
            new SelectorXPath { XPath = "id", Name = "id", Type = eDataType.S },
            new SelectorXPath { XPath = "client_modified", Name = "client_modified", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
            new SelectorXPath { XPath = "server_modified", Name = "server_modified", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
            new SelectorXPath { XPath = "rev", Name = "rev", Type = eDataType.S },
            new SelectorXPath { XPath = "size", Name = "size", Type = eDataType.Int64 },
            new SelectorXPath("content_hash") { Type = eDataType.S },
            new SelectorXPath("has_explicit_shared_members") { Type = eDataType.S },
            new SelectorXPath { XPath = "media_info/tag", Name = "media_info_tag", Type = eDataType.S },
            new SelectorXPath { XPath = "media_info/metadata/tag", Name = "media_info_metadata_tag", Type = eDataType.S },
            new SelectorXPath { XPath = "media_info/metadata/dimensions/height", Name = "media_info_metadata_dimensions_height", Type = eDataType.Int32 },
            new SelectorXPath { XPath = "media_info/metadata/dimensions/width", Name = "media_info_metadata_dimensions_width", Type = eDataType.Int32 },
            new SelectorXPath { XPath = "media_info/metadata/time_taken", Name = "media_info_metadata_time_taken", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
        };

        /// <summary>
        /// Matches Metadata entry for entry, in the same order, plus one final column:
        /// media_info/metadata/duration, read as Int32. This list has its own entries, so a change
        /// made to Metadata is not reflected here, and a change here is not reflected there.
        /// </summary>
        internal static readonly List<Selector> List = new List<Selector>
        {
            new SelectorXPath { XPath = "tag", Name = "tag", Type = eDataType.S },
            new SelectorXPath { XPath = "name", Name = "name", Type = eDataType.S },
            new SelectorXPath { XPath = "path_lower", Name = "path_lower", Type = eDataType.S },
            new SelectorXPath { XPath = "path_display", Name = "path_display", Type = eDataType.S },
            new SelectorXPath { XPath = "id", Name = "id", Type = eDataType.S },
            new SelectorXPath { XPath = "client_modified", Name = "client_modified", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
            new SelectorXPath { XPath = "server_modified", Name = "server_modified", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
            new SelectorXPath { XPath = "rev", Name = "rev", Type = eDataType.S },
            new SelectorXPath { XPath = "size", Name = "size", Type = eDataType.Int64 },
            new SelectorXPath("content_hash") { Type = eDataType.S },
            new SelectorXPath("has_explicit_shared_members") { Type = eDataType.S },
            new SelectorXPath { XPath = "media_info/tag", Name = "media_info_tag", Type = eDataType.S },
            new SelectorXPath { XPath = "media_info/metadata/tag", Name = "media_info_metadata_tag", Type = eDataType.S },
            new SelectorXPath { XPath = "media_info/metadata/dimensions/height", Name = "media_info_metadata_dimensions_height", Type = eDataType.Int32 },
            new SelectorXPath { XPath = "media_info/metadata/dimensions/width", Name = "media_info_metadata_dimensions_width", Type = eDataType.Int32 },
            new SelectorXPath { XPath = "media_info/metadata/time_taken", Name = "media_info_metadata_time_taken", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
            new SelectorXPath { XPath = "media_info/metadata/duration", Name = "media_info_metadata_duration", Type = eDataType.Int32 },
        };

        /// <summary>
        /// Nine columns for a file revision. The list keeps content_hash but drops tag,
        /// has_explicit_shared_members and all media_info columns compared with Metadata. Both
        /// modified times are parsed with the shared date format.
        /// </summary>
        internal static readonly List<Selector> Revisions = new List<Selector>
        {
            new SelectorXPath { XPath = "name", Name = "name", Type = eDataType.S },
            new SelectorXPath { XPath = "path_lower", Name = "path_lower", Type = eDataType.S },
            new SelectorXPath { XPath = "path_display", Name = "path_display", Type = eDataType.S },
            new SelectorXPath { XPath = "id", Name = "id", Type = eDataType.S },
            new SelectorXPath { XPath = "client_modified", Name = "client_modified", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
            new SelectorXPath { XPath = "server_modified", Name = "server_modified", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
            new SelectorXPath { XPath = "rev", Name = "rev", Type = eDataType.S },
            new SelectorXPath { XPath = "size", Name = "size", Type = eDataType.Int64 },
            new SelectorXPath("content_hash") { Type = eDataType.S },
        };

        /// <summary>
        /// Eleven columns for a search match. The file fields sit one level down under metadata/,
        /// so every path carries that prefix and every column name carries a matching metadata_
        /// prefix, for example metadata/size becomes metadata_size. match_type/tag is the only
        /// field read from outside the metadata object. Unlike Metadata, there are no media_info
        /// columns and no sharing flag.
        /// </summary>
        internal static readonly List<Selector> Search = new List<Selector>
        {
            new SelectorXPath { XPath = "match_type/tag", Name = "match_type_tag", Type = eDataType.S },
            new SelectorXPath { XPath = "metadata/tag", Name = "metadata_tag", Type = eDataType.S },
            new SelectorXPath { XPath = "metadata/name", Name = "metadata_name", Type = eDataType.S },
            new SelectorXPath { XPath = "metadata/path_lower", Name = "metadata_path_lower", Type = eDataType.S },
            new SelectorXPath { XPath = "metadata/path_display", Name = "metadata_path_display", Type = eDataType.S },
            new SelectorXPath { XPath = "metadata/id", Name = "metadata_id", Type = eDataType.S },
            new SelectorXPath { XPath = "metadata/client_modified", Name = "metadata_client_modified", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
            new SelectorXPath { XPath = "metadata/server_modified", Name = "metadata_server_modified", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
            new SelectorXPath { XPath = "metadata/rev", Name = "metadata_rev", Type = eDataType.S },
            new SelectorXPath { XPath = "metadata/size", Name = "metadata_size", Type = eDataType.Int64 },
            new SelectorXPath { XPath = "metadata/content_hash", Name = "metadata_content_hash", Type = eDataType.S },
        };

        /// <summary>
        /// Eight columns describing the entry returned after an upload: name, both path forms, id,
        /// both modified times, rev and size. Compared with Revisions, content_hash is left out.
        /// </summary>
        internal static readonly List<Selector> Upload = new List<Selector>
        {
            new SelectorXPath { XPath = "name", Name = "name", Type = eDataType.S },
            new SelectorXPath { XPath = "path_lower", Name = "path_lower", Type = eDataType.S },
            new SelectorXPath { XPath = "path_display", Name = "path_display", Type = eDataType.S },
            new SelectorXPath { XPath = "id", Name = "id", Type = eDataType.S },
            new SelectorXPath { XPath = "client_modified", Name = "client_modified", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
            new SelectorXPath { XPath = "server_modified", Name = "server_modified", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
            new SelectorXPath { XPath = "rev", Name = "rev", Type = eDataType.S },
            new SelectorXPath { XPath = "size", Name = "size", Type = eDataType.Int64 },
        };

        /// <summary>
        /// Has the same eight entries as Upload, in the same order, but is built as a separate list
        /// instance. Editing one of the two therefore does not change the other.
        /// </summary>
        internal static readonly List<Selector> Download = new List<Selector>
        {
            new SelectorXPath { XPath = "name", Name = "name", Type = eDataType.S },
            new SelectorXPath { XPath = "path_lower", Name = "path_lower", Type = eDataType.S },
            new SelectorXPath { XPath = "path_display", Name = "path_display", Type = eDataType.S },
            new SelectorXPath { XPath = "id", Name = "id", Type = eDataType.S },
            new SelectorXPath { XPath = "client_modified", Name = "client_modified", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
            new SelectorXPath { XPath = "server_modified", Name = "server_modified", Type = eDataType.DateTime2, FormatString = DB_DATETIME_FORMAT },
            new SelectorXPath { XPath = "rev", Name = "rev", Type = eDataType.S },
            new SelectorXPath { XPath = "size", Name = "size", Type = eDataType.Int64 },
        };
    }
}
