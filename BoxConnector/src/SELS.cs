/*
 * Builds, for each table this connector exposes, the ordered list of columns read from a response:
 * each selector pairs a path, taken relative to the node of one row, with a column name and a data
 * type. Paths that start with "../" step up to the container around the entries, so a paging or
 * count value from that container is repeated on every row. The static initializers run in textual
 * order, so the shared date format is set first, the per-table lists next, and the lookup keyed by
 * table resource name last. A helper yields a fixed group of twelve shared-link selectors under a
 * given path root and column prefix, and three of the lists append that group.
 */
namespace BoxConnector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using APIConnectorInterfaces.Tables_and_Data;
    using APIConnectorInterfaces.Tables_and_Data.Rendering;
    using APIConnectorInterfaces.Tables_and_Data.Sels;
    

    internal partial class SELS
    {
        /// <summary>
        /// Every DateTime6 selector that sets FormatString points at this pattern. The doubled
        /// backslash in the C# literal leaves one backslash in the pattern, and in a .NET custom
        /// date format a backslash makes the next character literal, so the Z is matched as a plain
        /// letter. The field must stay above every list that reads it. Static field initializers
        /// run in textual order, so a list declared above it would get a null FormatString.
        /// BuildSharedLinks also reads this field, and it runs while those lists are being built.
        /// </summary>
        static string _dateTimeFormat = "dd/MM/yyyy HH:mm:ss.sss \\Z";

        /// <summary>
        /// Columns for the items listed in a folder, eleven in all, each read straight from an item
        /// node with no parent-level paging fields. The eleven paths and names are the same as the
        /// first eleven in Box_folderInfo, so both tables share column names for those fields. Only
        /// interacted_at is typed as a date and size as a 64-bit integer. The rest, permissions
        /// included, are kept as strings, so nested values under those nodes are not split into
        /// their own columns.
        /// </summary>
        internal static List<Selector> Box_folderItems = new List<Selector>() {
            new SelectorXPath { XPath = "type", Name = "type", Type = eDataType.String },
            new SelectorXPath { XPath = "id", Name = "id", Type = eDataType.String },
            new SelectorXPath { XPath = "sequence_id", Name = "sequence_id", Type = eDataType.String },
            new SelectorXPath { XPath = "etag", Name = "etag", Type = eDataType.String },
            new SelectorXPath { XPath = "name", Name = "name", Type = eDataType.String },
            new SelectorXPath { XPath = "owned_by", Name = "owned_by", Type = eDataType.String },
            new SelectorXPath { XPath = "item_status", Name = "item_status", Type = eDataType.String },
            new SelectorXPath { XPath = "interacted_at", Name = "interacted_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "description", Name = "description", Type = eDataType.String, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "size", Name = "size", Type = eDataType.Int64 },
            new SelectorXPath { XPath = "permissions", Name = "permissions", Type = eDataType.String },
        };


        /// <summary>
        /// Columns for a single folder: thirteen written out here, then the twelve shared-link
        /// selectors from BuildSharedLinks with root "selected.folders/folder/" and prefix
        /// "selected_folders_". Example: the url selector reads
        /// "selected.folders/folder/shared_link/url" into column
        /// "selected_folders_shared_link_url", so none of the added names clash with the plain ones
        /// above. AppendUnique returns a sequence, and ToList turns it into the List the field
        /// needs. That call also enumerates the iterator at once, during type initialization.
        /// </summary>
        internal static List<Selector> Box_folderInfo = new List<Selector>() {
            new SelectorXPath { XPath = "type", Name = "type", Type = eDataType.String },
            new SelectorXPath { XPath = "id", Name = "id", Type = eDataType.String },
            new SelectorXPath { XPath = "sequence_id", Name = "sequence_id", Type = eDataType.String },
            new SelectorXPath { XPath = "etag", Name = "etag", Type = eDataType.String },
            new SelectorXPath { XPath = "name", Name = "name", Type = eDataType.String },
            new SelectorXPath { XPath = "owned_by", Name = "owned_by", Type = eDataType.String },
            new SelectorXPath { XPath = "item_status", Name = "item_status", Type = eDataType.String },
            new SelectorXPath { XPath = "interacted_at", Name = "interacted_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "description", Name = "description", Type = eDataType.String },
            new SelectorXPath { XPath = "size", Name = "size", Type = eDataType.Int64 },
            new SelectorXPath { XPath = "permissions", Name = "permissions", Type = eDataType.String },
            new SelectorXPath()
            {
                XPath = "selected.folders/folder/id",
                Name = "selected_folders_id",
                Type = eDataType.String
            },
            new SelectorXPath { XPath = "has_collaborations", Name = "has_collaborations", Type = eDataType.String },
        }.AppendUnique(BuildSharedLinks("selected.folders/folder/", "selected_folders_")).ToList();


        /// <summary>
        /// Columns for a folder's collaborations: type, id and accessible_by from each entry, then
        /// the shared-link group read from the entry's item node. With root "item/" and prefix
        /// "item_", the download url, for instance, is read from "item/shared_link/download_url"
        /// into column "item_shared_link_download_url". Because accessible_by is a string column,
        /// whatever object sits under it is not broken into separate fields.
        /// </summary>
        internal static List<Selector> Box_folderCollaborations = new List<Selector>() {
            new SelectorXPath { XPath = "type", Name = "type", Type = eDataType.String },
            new SelectorXPath { XPath = "id", Name = "id", Type = eDataType.String },
            new SelectorXPath { XPath = "accessible_by", Name = "accessible_by", Type = eDataType.String },
        }.AppendUnique(BuildSharedLinks("item/", "item_")).ToList();


        /// <summary>
        /// Columns for one file's details. Nested objects are flattened by joining the path steps
        /// with "_" in the column name, as in "lock/expires_at" becoming lock_expires_at. The
        /// shared-link group is added through the overload with no arguments, which uses an empty
        /// root and prefix. Its columns therefore read shared_link/... straight from the file node
        /// and are named shared_link_url and so on. None of those names match a column listed here,
        /// since the nearest one is "shared".
        /// </summary>
        internal static List<Selector> Box_fileInfo = new List<Selector>() {
            new SelectorXPath { XPath = "type", Name = "type", Type = eDataType.String },
            new SelectorXPath { XPath = "id", Name = "id", Type = eDataType.String },
            new SelectorXPath { XPath = "sequence_id", Name = "sequence_id", Type = eDataType.String },
            new SelectorXPath { XPath = "etag", Name = "etag", Type = eDataType.String },
            new SelectorXPath { XPath = "name", Name = "name", Type = eDataType.String },
            new SelectorXPath { XPath = "sha1", Name = "sha1", Type = eDataType.String },
            new SelectorXPath { XPath = "expiring_embed_link/url", Name = "expiring_embed_link_url", Type = eDataType.String },
            new SelectorXPath { XPath = "lock/created_by", Name = "lock_created_by", Type = eDataType.String },
            new SelectorXPath { XPath = "lock/created_at", Name = "lock_created_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "lock/expires_at", Name = "lock_expires_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "lock/is_download_prevented", Name = "lock_is_download_prevented", Type = eDataType.String },
            new SelectorXPath { XPath = "item_status", Name = "item_status", Type = eDataType.String },
            new SelectorXPath { XPath = "collections", Name = "collections", Type = eDataType.String},
            new SelectorXPath { XPath = "shared", Name = "shared", Type = eDataType.String },
            new SelectorXPath { XPath = "file_version/name", Name = "file_version_name", Type = eDataType.String },
            new SelectorXPath { XPath = "file_version/sha1", Name = "file_version_sha1", Type = eDataType.String },
        }.AppendUnique(BuildSharedLinks()).ToList();


        /// <summary>
        /// Columns for a file's versions: just type, id and sha1 from each entry, all strings.
        /// Unlike most list tables here, it takes no "../" paging or count field from the
        /// surrounding container.
        /// </summary>
        internal static List<Selector> Box_fileVersions = new List<Selector>() {
            new SelectorXPath { XPath = "type", Name = "type", Type = eDataType.String },
            new SelectorXPath { XPath = "id", Name = "id", Type = eDataType.String },
            new SelectorXPath { XPath = "sha1", Name = "sha1", Type = eDataType.String },
        };


        /// <summary>
        /// Columns for a file's comments, read from each entry. total_count sits beside the entries
        /// and is listed as a column alongside the per-entry fields.
        /// </summary>
        internal static List<Selector> Box_fileComments = new List<Selector>() {
            new SelectorXPath { XPath = "../total_count", Name = "total_count", Type = eDataType.String },
            new SelectorXPath { XPath = "type", Name = "type", Type = eDataType.String },
            new SelectorXPath { XPath = "id", Name = "id", Type = eDataType.String },
            new SelectorXPath { XPath = "is_reply_comment", Name = "is_reply_comment", Type = eDataType.String },
            new SelectorXPath { XPath = "message", Name = "message", Type = eDataType.String },
            new SelectorXPath { XPath = "created_by", Name = "created_by", Type = eDataType.String },
            new SelectorXPath { XPath = "created_at", Name = "created_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "modified_at", Name = "modified_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
        };


        /// <summary>
        /// Columns for a file's tasks, four per entry. due_at is typed DateTime6, and the other
        /// three are kept as strings, is_completed included.
        /// </summary>
        internal static List<Selector> Box_fileTasks = new List<Selector>() {
            new SelectorXPath { XPath = "type", Name = "type", Type = eDataType.String },
            new SelectorXPath { XPath = "id", Name = "id", Type = eDataType.String },
            new SelectorXPath { XPath = "due_at", Name = "due_at", Type = eDataType.DateTime6 },
            new SelectorXPath { XPath = "is_completed", Name = "is_completed", Type = eDataType.String },
        };


        /// <summary>
        /// Columns for the user event stream. chunk_size and next_stream_position come from the
        /// container around the events, so every row of one page repeats the same two values. The
        /// per-event fields come from created_by and from the source object, with each nested step
        /// joined by "_". From source/trashed_at onward the names drop the "source_" prefix
        /// (trashed_at, size, item_status and so on). This list goes further than the enterprise
        /// list: it also has collections, size, description, the deleted_by fields and item_status.
        /// </summary>
        internal static List<Selector> Box_userEvents = new List<Selector>() {
            new SelectorXPath { XPath = "../chunk_size", Name = "chunk_size", Type = eDataType.String },
            new SelectorXPath { XPath = "../next_stream_position", Name = "next_stream_position", Type = eDataType.String },
            new SelectorXPath { XPath = "type", Name = "type", Type = eDataType.String },
            new SelectorXPath { XPath = "event_id", Name = "event_id", Type = eDataType.String },
            new SelectorXPath { XPath = "event_type", Name = "event_type", Type = eDataType.String },
            new SelectorXPath { XPath = "created_by/type", Name = "created_by_type", Type = eDataType.String },
            new SelectorXPath { XPath = "created_by/id", Name = "created_by_id", Type = eDataType.String },
            new SelectorXPath { XPath = "created_by/name", Name = "created_by_name", Type = eDataType.String },
            new SelectorXPath { XPath = "created_by/login", Name = "created_by_login", Type = eDataType.String },
            new SelectorXPath { XPath = "source/type", Name = "source_type", Type = eDataType.String },
            new SelectorXPath { XPath = "source/id", Name = "source_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/etag", Name = "source_etag", Type = eDataType.String },
            new SelectorXPath { XPath = "source/sequence_id", Name = "source_sequence_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/name", Name = "source_name", Type = eDataType.String },
            new SelectorXPath { XPath = "source/sha1", Name = "source_sha1", Type = eDataType.String },
            new SelectorXPath { XPath = "source/file_version/type", Name = "source_file_version_type", Type = eDataType.String },
            new SelectorXPath { XPath = "source/file_version/id", Name = "source_file_version_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/file_version/sha1", Name = "source_file_version_sha1", Type = eDataType.String },
            new SelectorXPath { XPath = "source/path_collection/total_count", Name = "source_path_collection_total_count", Type = eDataType.String },
            new SelectorXPath { XPath = "source/path_collection/entries/type", Name = "source_path_collection_type", Type = eDataType.String },
            new SelectorXPath { XPath = "source/path_collection/entries/id", Name = "source_path_collection_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/path_collection/entries/sequence_id", Name = "source_path_collection_sequence_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/path_collection/entries/name", Name = "source_path_collection_name", Type = eDataType.String },
            new SelectorXPath { XPath = "source/created_by/type", Name = "source_created_by_type", Type = eDataType.String },
            new SelectorXPath { XPath = "source/created_by/id", Name = "source_created_by_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/created_by/name", Name = "source_created_by_name", Type = eDataType.String },
            new SelectorXPath { XPath = "source/created_by/login", Name = "source_created_by_login", Type = eDataType.String },
            new SelectorXPath { XPath = "source/created_at", Name = "source_created_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "source/modified_at", Name = "source_modified_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "source/modified_by/type", Name = "source_modified_by_type", Type = eDataType.String },
            new SelectorXPath { XPath = "source/modified_by/id", Name = "source_modified_by_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/modified_by/name", Name = "source_modified_by_name", Type = eDataType.String },
            new SelectorXPath { XPath = "source/modified_by/login", Name = "source_modified_by_login", Type = eDataType.String },
            new SelectorXPath { XPath = "source/trashed_at", Name = "trashed_at", Type = eDataType.String },
            new SelectorXPath { XPath = "source/purged_at", Name = "purged_at", Type = eDataType.String },
            new SelectorXPath { XPath = "source/content_created_at", Name = "content_created_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "source/content_modified_at", Name = "content_modified_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "source/collections", Name = "collections", Type = eDataType.String},
            new SelectorXPath { XPath = "source/size", Name = "size", Type = eDataType.String },
            new SelectorXPath { XPath = "source/description", Name = "description", Type = eDataType.String },
            new SelectorXPath { XPath = "source/deleted_by/type", Name = "source_deleted_by_type", Type = eDataType.String },
            new SelectorXPath { XPath = "source/deleted_by/id", Name = "source_deleted_by_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/deleted_by/name", Name = "source_deleted_by_name", Type = eDataType.String },
            new SelectorXPath { XPath = "source/deleted_by/login", Name = "source_deleted_by_login", Type = eDataType.String },
            new SelectorXPath { XPath = "source/item_status", Name = "item_status", Type = eDataType.String },
        };


        /// <summary>
        /// Columns for the enterprise event stream. The fields and paths match the user event list,
        /// each read from the entry. Column names match
        /// the user event table up to content_modified_at, so the two tables line up column for
        /// column that far.
        /// </summary>
        internal static List<Selector> Box_enterpriseEvents = new List<Selector>() {
            new SelectorXPath()
            {
                // The leading "../" moves from the event node to its parent, so this value is the
                // same for every row of one page, and so is next_stream_position below. Both are
                // typed as strings, so the stream position keeps its exact text.
                XPath = "../chunk_size", 
                Name = "chunk_size", 
                Type = eDataType.String
            },
            new SelectorXPath()
            {
                XPath = "../next_stream_position",
                Name = "next_stream_position", 
                Type = eDataType.String
            },
            new SelectorXPath { XPath = "type", Name = "type", Type = eDataType.String },
            new SelectorXPath { XPath = "event_id", Name = "event_id", Type = eDataType.String },
            new SelectorXPath { XPath = "event_type", Name = "event_type", Type = eDataType.String },
            new SelectorXPath { XPath = "created_by/type", Name = "created_by_type", Type = eDataType.String },
            new SelectorXPath { XPath = "created_by/id", Name = "created_by_id", Type = eDataType.String },
            new SelectorXPath { XPath = "created_by/name", Name = "created_by_name", Type = eDataType.String },
            new SelectorXPath { XPath = "created_by/login", Name = "created_by_login", Type = eDataType.String },
            new SelectorXPath { XPath = "source/type", Name = "source_type", Type = eDataType.String },
            new SelectorXPath { XPath = "source/id", Name = "source_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/etag", Name = "source_etag", Type = eDataType.String },
            new SelectorXPath { XPath = "source/sequence_id", Name = "source_sequence_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/name", Name = "source_name", Type = eDataType.String },
            new SelectorXPath { XPath = "source/sha1", Name = "source_sha1", Type = eDataType.String },
            new SelectorXPath { XPath = "source/file_version/type", Name = "source_file_version_type", Type = eDataType.String },
            new SelectorXPath { XPath = "source/file_version/id", Name = "source_file_version_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/file_version/sha1", Name = "source_file_version_sha1", Type = eDataType.String },
            new SelectorXPath { XPath = "source/path_collection/total_count", Name = "source_path_collection_total_count", Type = eDataType.String },
            new SelectorXPath { XPath = "source/path_collection/entries/type", Name = "source_path_collection_type", Type = eDataType.String },
            new SelectorXPath { XPath = "source/path_collection/entries/id", Name = "source_path_collection_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/path_collection/entries/sequence_id", Name = "source_path_collection_sequence_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/path_collection/entries/name", Name = "source_path_collection_name", Type = eDataType.String },
            new SelectorXPath { XPath = "source/created_by/type", Name = "source_created_by_type", Type = eDataType.String },
            new SelectorXPath { XPath = "source/created_by/id", Name = "source_created_by_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/created_by/name", Name = "source_created_by_name", Type = eDataType.String },
            new SelectorXPath { XPath = "source/created_by/login", Name = "source_created_by_login", Type = eDataType.String },
            new SelectorXPath { XPath = "source/created_at", Name = "source_created_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "source/modified_at", Name = "source_modified_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "source/modified_by/type", Name = "source_modified_by_type", Type = eDataType.String },
            new SelectorXPath { XPath = "source/modified_by/id", Name = "source_modified_by_id", Type = eDataType.String },
            new SelectorXPath { XPath = "source/modified_by/name", Name = "source_modified_by_name", Type = eDataType.String },
            new SelectorXPath { XPath = "source/modified_by/login", Name = "source_modified_by_login", Type = eDataType.String },
            new SelectorXPath { XPath = "source/trashed_at", Name = "trashed_at", Type = eDataType.String },
            new SelectorXPath { XPath = "source/purged_at", Name = "purged_at", Type = eDataType.String },
            new SelectorXPath { XPath = "source/content_created_at", Name = "content_created_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "source/content_modified_at", Name = "content_modified_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
        };


        /// <summary>
        /// Columns for search results. Paging fields sit next to the entries. Every entry field's
        /// column gets an "entries_" prefix, nested paths joined with "_". The shared-link fields are
        /// written out by hand instead of through BuildSharedLinks. That means they carry no link
        /// renderer, vanity_url is not included, and the counters are read as strings.
        /// </summary>
        internal static List<Selector> Box_searchResults = new List<Selector>() {
            new SelectorXPath { XPath = "../total_count", Name = "total_count", Type = eDataType.String },
            new SelectorXPath { XPath = "../limit", Name = "limit", Type = eDataType.String },
            new SelectorXPath { XPath = "../offset", Name = "offset", Type = eDataType.String },
            new SelectorXPath { XPath = "type", Name = "entries_type", Type = eDataType.String },
            new SelectorXPath { XPath = "id", Name = "entries_id", Type = eDataType.String },
            new SelectorXPath { XPath = "sequence_id", Name = "entries_sequence_id", Type = eDataType.String },
            new SelectorXPath { XPath = "etag", Name = "entries_etag", Type = eDataType.String },
            new SelectorXPath { XPath = "name", Name = "entries_name", Type = eDataType.String },
            new SelectorXPath { XPath = "sha1", Name = "entries_sha1", Type = eDataType.String },
            new SelectorXPath { XPath = "expiring_embed_link/url", Name = "entries_expiring_embed_link_url", Type = eDataType.String },
            new SelectorXPath { XPath = "lock/created_by", Name = "entries_lock_created_by", Type = eDataType.String },
            new SelectorXPath { XPath = "lock/created_at", Name = "entries_lock_created_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "lock/expires_at", Name = "entries_lock_expires_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "lock/is_download_prevented", Name = "entries_lock_is_download_prevented", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/url", Name = "entries_shared_link_url", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/download_url", Name = "entries_shared_link_download_url", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/access", Name = "entries_shared_link_access", Type = eDataType.String },
            new SelectorXPath { XPath = "permissions/can_preview", Name = "entries_permissions_can_preview", Type = eDataType.String },
            new SelectorXPath { XPath = "permissions/can_download", Name = "entries_permissions_can_download", Type = eDataType.String },
            new SelectorXPath { XPath = "permissions/can_upload", Name = "entries_permissions_can_upload", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/effective_access", Name = "entries_shared_link_effective_access", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/effective_permission", Name = "entries_shared_link_effective_permission", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/is_password_enabled", Name = "entries_shared_link_is_password_enabled", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/unshared_at", Name = "entries_shared_link_unshared_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "shared_link/download_count", Name = "entries_shared_link_download_count", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/preview_count", Name = "entries_shared_link_preview_count", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/permissions/can_preview", Name = "entries_shared_link_permissions_can_preview", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/permissions/can_download", Name = "entries_shared_link_permissions_can_download", Type = eDataType.String },
        };


        /// <summary>
        /// Columns for the user listing: total_count taken from the container around the entries,
        /// then four string fields per entry. The per-entry names carry the "entries_" prefix,
        /// which keeps them apart from the container-level total_count.
        /// </summary>
        internal static List<Selector> Box_users = new List<Selector>() {
            new SelectorXPath { XPath = "../total_count", Name = "total_count", Type = eDataType.String },
            new SelectorXPath { XPath = "type", Name = "entries_type", Type = eDataType.String },
            new SelectorXPath { XPath = "id", Name = "entries_id", Type = eDataType.String },
            new SelectorXPath { XPath = "name", Name = "entries_name", Type = eDataType.String },
            new SelectorXPath { XPath = "login", Name = "entries_login", Type = eDataType.String },
        };


        /// <summary>
        /// Columns for the group listing. It has the same shape as Box_users but without login: one
        /// container-level count and three prefixed fields per entry.
        /// </summary>
        internal static List<Selector> Box_groups = new List<Selector>() {
            new SelectorXPath { XPath = "../total_count", Name = "total_count", Type = eDataType.String },
            new SelectorXPath { XPath = "type", Name = "entries_type", Type = eDataType.String },
            new SelectorXPath { XPath = "id", Name = "entries_id", Type = eDataType.String },
            new SelectorXPath { XPath = "name", Name = "entries_name", Type = eDataType.String },
        };


        /// <summary>
        /// Columns for items in the trash, laid out like the search results: total_count from the
        /// container, then per-entry fields named "entries_" plus the path with "/" replaced by
        /// "_". Example: "path_collection/entries/name" becomes entries_path_collection_name. The
        /// shared-link fields are written out here rather than produced by BuildSharedLinks. So
        /// they include vanity_url but carry no link renderer, and download_count and preview_count
        /// are strings rather than the Int32 the helper uses.
        /// </summary>
        internal static List<Selector> Box_trashItems = new List<Selector>()
        {
            new SelectorXPath { XPath = "../total_count", Name = "total_count", Type = eDataType.String},
            new SelectorXPath { XPath = "type", Name = "entries_type", Type = eDataType.String},
            new SelectorXPath { XPath = "id", Name = "entries_id", Type = eDataType.String},
            new SelectorXPath { XPath = "sequence_id", Name = "entries_sequence_id", Type = eDataType.String},
            new SelectorXPath { XPath = "etag", Name = "entries_etag", Type = eDataType.String},
            new SelectorXPath { XPath = "name", Name = "entries_name", Type = eDataType.String},
            new SelectorXPath { XPath = "sha1", Name = "entries_sha1", Type = eDataType.String},
            new SelectorXPath { XPath = "file_version/type", Name = "entries_file_version_type", Type = eDataType.String },
            new SelectorXPath { XPath = "file_version/id", Name = "entries_file_version_id", Type = eDataType.String },
            new SelectorXPath { XPath = "file_version/sha1", Name = "entries_file_version_sha1", Type = eDataType.String },
            new SelectorXPath { XPath = "path_collection/total_count", Name = "entries_path_collection_total_count", Type = eDataType.String },
            new SelectorXPath { XPath = "path_collection/entries/type", Name = "entries_path_collection_type", Type = eDataType.String },
            new SelectorXPath { XPath = "path_collection/entries/id", Name = "entries_path_collection_id", Type = eDataType.String },
            new SelectorXPath { XPath = "path_collection/entries/sequence_id", Name = "entries_path_collection_sequence_id", Type = eDataType.String },
            new SelectorXPath { XPath = "path_collection/entries/name", Name = "entries_path_collection_name", Type = eDataType.String },
            new SelectorXPath { XPath = "created_by/type", Name = "entries_created_by_type", Type = eDataType.String },
            new SelectorXPath { XPath = "created_by/id", Name = "entries_created_by_id", Type = eDataType.String },
            new SelectorXPath { XPath = "created_by/name", Name = "entries_created_by_name", Type = eDataType.String },
            new SelectorXPath { XPath = "created_by/login", Name = "entries_created_by_login", Type = eDataType.String },
            new SelectorXPath { XPath = "created_at", Name = "entries_created_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "modified_at", Name = "entries_modified_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "modified_by/type", Name = "entries_modified_by_type", Type = eDataType.String },
            new SelectorXPath { XPath = "modified_by/id", Name = "entries_modified_by_id", Type = eDataType.String },
            new SelectorXPath { XPath = "modified_by/name", Name = "entries_modified_by_name", Type = eDataType.String },
            new SelectorXPath { XPath = "modified_by/login", Name = "entries_modified_by_login", Type = eDataType.String },
            new SelectorXPath { XPath = "trashed_at", Name = "entries_trashed_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "purged_at", Name = "entries_purged_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "content_created_at", Name = "entries_content_created_at", Type = eDataType.String },
            new SelectorXPath { XPath = "content_modified_at", Name = "entries_content_modified_at", Type = eDataType.String },
            new SelectorXPath { XPath = "collections", Name = "entries_collections", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "size", Name = "entries_size", Type = eDataType.Int64 },
            new SelectorXPath { XPath = "item_status", Name = "entries_item_status", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/url", Name = "entries_shared_link_url", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/download_url", Name = "entries_shared_link_download_url", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/vanity_url", Name = "entries_shared_link_vanity_url", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/effective_access", Name = "entries_shared_link_effective_access", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/effective_permission", Name = "entries_shared_link_effective_permission", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/is_password_enabled", Name = "entries_shared_link_is_password_enabled", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/unshared_at", Name = "entries_shared_link_unshared_at", Type = eDataType.DateTime6, FormatString = _dateTimeFormat },
            new SelectorXPath { XPath = "shared_link/download_count", Name = "entries_shared_link_download_count", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/preview_count", Name = "entries_shared_link_preview_count", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/access", Name = "entries_shared_link_access", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/permissions/can_preview", Name = "entries_shared_link_permissions_can_preview", Type = eDataType.String },
            new SelectorXPath { XPath = "shared_link/permissions/can_download", Name = "entries_shared_link_permissions_can_download", Type = eDataType.String },
        };


        /// <summary>
        /// Maps each table name, taken from the Resources strings, to its column list, thirteen
        /// pairs in all, one per list above. It is declared last because static initializers run
        /// top to bottom. Placed above the lists, every value would be stored as null. A collection
        /// initializer calls Add for each pair, so if two resource names held the same string, the
        /// type initializer would throw and the class could not be used at all. A new table needs
        /// its list declared above this lookup and a matching entry added here.
        /// </summary>
        internal static readonly IDictionary<string, List<Selector>> TableToSelector = new Dictionary<string, List<Selector>>()
        {
            { Resources.Table_Box_folderItems, SELS.Box_folderItems },
            { Resources.Table_Box_folderInfo, SELS.Box_folderInfo},
            { Resources.Table_Box_folderCollaborations, SELS.Box_folderCollaborations},
            { Resources.Table_Box_fileInfo, SELS.Box_fileInfo},
            { Resources.Table_Box_fileVersions, SELS.Box_fileVersions},
            { Resources.Table_Box_fileComments, SELS.Box_fileComments},
            { Resources.Table_Box_fileTasks, SELS.Box_fileTasks},
            { Resources.Table_Box_userEvents, SELS.Box_userEvents},
            { Resources.Table_Box_enterpriseEvents, SELS.Box_enterpriseEvents},
            { Resources.Table_Box_searchResults, SELS.Box_searchResults},
            { Resources.Table_Box_users, SELS.Box_users},
            { Resources.Table_Box_groups, SELS.Box_groups},
            { Resources.Table_Box_trashItems, SELS.Box_trashItems},
        };

        /// <summary>
        /// Yields the shared-link selectors with no path root and no column prefix, for a response
        /// whose shared_link object sits directly on the row node. Box_fileInfo is the list that
        /// uses it.
        /// </summary>
        static IEnumerable<APIConnectorInterfaces.Tables_and_Data.Sels.Selector> BuildSharedLinks()
        {
            // Two empty strings make each path start at "shared_link/" and each name at
            // "shared_link_". For example, the first selector reads "shared_link/url" into column
            // shared_link_url.
            return BuildSharedLinks("", "");
        }

        /// <summary>
        /// Yields twelve selectors for the fields of a shared_link object, always in the same
        /// order. root is put in front of every path and colPrefix in front of every name, with
        /// nothing inserted between them. So root must end with "/" and colPrefix normally ends
        /// with "_": root "item/" gives "item/shared_link/url", while "item" would give
        /// "itemshared_link/url". String.Format writes a null argument as an empty string, so null
        /// behaves like "". As an iterator, it builds nothing until enumerated, and each
        /// enumeration creates new selector objects.
        /// </summary>
        static IEnumerable<APIConnectorInterfaces.Tables_and_Data.Sels.Selector> BuildSharedLinks(string root, string colPrefix)
        {
            // The url, download_url and vanity_url selectors are the only three in the group that
            // carry LinkColumnRenderer.Global. The other nine set no Renderer. The hand-written
            // shared-link columns in Box_searchResults and Box_trashItems set no renderer either,
            // so only lists built through this helper get link rendering.
            yield return new SelectorXPath()
            {
                XPath = String.Format("{0}shared_link/url", root),
                Name = String.Format("{0}shared_link_url", colPrefix),
                Renderer = LinkColumnRenderer.Global,
                Type = eDataType.String,
            };
            // Same pattern as url: with root "selected.folders/folder/" and prefix
            // "selected_folders_", this reads "selected.folders/folder/shared_link/download_url"
            // into column selected_folders_shared_link_download_url.
            yield return new SelectorXPath()
            {
                XPath = String.Format("{0}shared_link/download_url", root),
                Name = String.Format("{0}shared_link_download_url", colPrefix),
                Renderer = LinkColumnRenderer.Global,
                Type = eDataType.String,
            };
            // vanity_url is part of this group, so each of the three lists built with the helper
            // gets the column. The hand-written shared-link columns in Box_searchResults have
            // none, while Box_trashItems has one but without the renderer.
            yield return new SelectorXPath()
            {
                XPath = String.Format("{0}shared_link/vanity_url", root),
                Name = String.Format("{0}shared_link_vanity_url", colPrefix),
                Renderer = LinkColumnRenderer.Global,
                Type = eDataType.String,
            };
            // From here on the selectors have no Renderer, so these fields are shown as ordinary
            // strings even when they are read from the same shared_link node as the three links.
            yield return new SelectorXPath()
            {
                XPath = String.Format("{0}shared_link/effective_access", root),
                Name = String.Format("{0}shared_link_effective_access", colPrefix),
                Type = eDataType.String,
            };
            // Kept as a string, like effective_access, so the value is passed through as text
            // rather than checked against a fixed set.
            yield return new SelectorXPath()
            {
                XPath = String.Format("{0}shared_link/effective_permission", root),
                Name = String.Format("{0}shared_link_effective_permission", colPrefix),
                Type = eDataType.String,
            };
            // Read as a string rather than a boolean type, the same as the other flag-like fields
            // in this class, for example lock_is_download_prevented.
            yield return new SelectorXPath()
            {
                XPath = String.Format("{0}shared_link/is_password_enabled", root),
                Name = String.Format("{0}shared_link_is_password_enabled", colPrefix),
                Type = eDataType.String,
            };
            // The only date in the group. It reads _dateTimeFormat at the moment this step runs,
            // that is, while a list initializer is enumerating the iterator through AppendUnique
            // and ToList. Because the format field is declared above all the lists, it is already
            // set by then.
            yield return new SelectorXPath()
            {
                XPath = String.Format("{0}shared_link/unshared_at", root),
                Name = String.Format("{0}shared_link_unshared_at", colPrefix),
                Type = eDataType.DateTime6,
                FormatString = _dateTimeFormat
            };
            // Typed Int32 here, while Box_searchResults and Box_trashItems read
            // shared_link/download_count as a string. The same field can therefore arrive with
            // different types depending on which table it comes from.
            yield return new SelectorXPath()
            {
                XPath = String.Format("{0}shared_link/download_count", root),
                Name = String.Format("{0}shared_link_download_count", colPrefix),
                Type = eDataType.Int32,
            };
            // Typed Int32 like download_count. With the empty root it reads
            // "shared_link/preview_count" into column shared_link_preview_count.
            yield return new SelectorXPath()
            {
                XPath = String.Format("{0}shared_link/preview_count", root),
                Name = String.Format("{0}shared_link_preview_count", colPrefix),
                Type = eDataType.Int32,
            };
            // access is read from the shared_link node, alongside the effective_access field
            // yielded earlier.
            yield return new SelectorXPath()
            {
                XPath = String.Format("{0}shared_link/access", root),
                Name = String.Format("{0}shared_link_access", colPrefix),
                Type = eDataType.String,
            };
            // This path goes two levels below shared_link, and the levels are joined with "_" in
            // the name. With root "item/" and prefix "item_", it reads
            // "item/shared_link/permissions/can_preview" into
            // item_shared_link_permissions_can_preview.
            yield return new SelectorXPath()
            {
                XPath = String.Format("{0}shared_link/permissions/can_preview", root),
                Name = String.Format("{0}shared_link_permissions_can_preview", colPrefix),
                Type = eDataType.String,
            };
            // The last of the twelve. Code that consumes the group, such as the ToList calls in
            // the list initializers, gets them in this fixed order, so these columns always appear
            // after the hand-written columns of Box_folderInfo, Box_folderCollaborations and
            // Box_fileInfo.
            yield return new SelectorXPath()
            {
                XPath = String.Format("{0}shared_link/permissions/can_download", root),
                Name = String.Format("{0}shared_link_permissions_can_download", colPrefix),
                Type = eDataType.String,
            };
        }
    }
}
