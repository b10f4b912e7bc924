/*
 * Declares the column layouts used to turn drive and drive-item records into flat table rows.
 * There are four static lists of selectors: `Drives`, `Items`, `SearchFiles` and `Files`. Each
 * selector pairs a slash-separated path into a nested record with a column name, a data type and,
 * where needed, a date format string or a link renderer. The class has no methods and holds no
 * state beyond these lists and one format string. Because the lists are `static readonly` fields
 * holding mutable `List` objects, any code that adds or removes entries changes the layout for
 * every later user of that list.
 */
using static APIConnectorInterfaces.CONSTS;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Rendering;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System.Collections.Generic;
using static APIConnectorInterfaces.Tables_and_Data.Sels.SelectorXPath;

namespace OneDriveConnectorV2
{
    /// <summary>
    /// Holds only static members, so callers read the lists directly from the type. Column names
    /// mostly come from the path with each slash replaced by an underscore, so `owner/user/email`
    /// becomes `owner_user_email`. One entry in `Files` departs from this: the path
    /// `remoteItem/parentReference/id` is named `remoteItem_parentReference_parentId`. Code that
    /// looks up columns by name must use the `Name` value, not a name derived from the path. The
    /// same path can also carry a different type in different lists: `folder/childCount` is
    /// `STRING` in `Items` but `NUMBER` in `SearchFiles` and `Files`.
    /// </summary>
    internal class SELS
    {
        /// <summary>
        /// A .NET custom date-time pattern with seven fractional-second digits. `T` and `Z` are not
        /// format specifiers here, so they appear as literal characters, for example
        /// `2021-03-04T05:06:07.1234567Z`. In this class it is used by only two `Files` columns,
        /// `fileSystemInfo_lastAccessedDateTime` and
        /// `remoteItem_fileSystemInfo_lastAccessedDateTime`. Every other `DATETIME` column uses
        /// `DATE_TIME_FORMAT_STRING_WITH_ZULU` from `CONSTS.FormatStrings`, so changing this
        /// pattern affects only those two columns.
        /// </summary>
        public static readonly string DATE_TIME_FORMAT_STRING_WITH_FFFFFFF_ZULU = @"yyyy-MM-ddTHH:mm:ss.fffffffZ";

        /// <summary>
        /// Column layout for drive records. `quota/total`, `quota/used`, `quota/remaining` and
        /// `quota/deleted` are typed as `NUMBER`, while `quota/state` stays a `STRING`. The two
        /// timestamps use the shared zulu format. `webUrl` is given `LinkColumnRenderer.Global` so
        /// that it is displayed as a link rather than plain text. Unlike the item lists, this one
        /// reads only the creator's display name, while it takes both display name and id for
        /// `lastModifiedBy` and id, display name and email for `owner`.
        /// </summary>
        internal static readonly List<Selector> Drives = new List<Selector>
        {
            new SelectorXPath {XPath="id", Name="id", Type=eDataType.STRING},
            new SelectorXPath {XPath="driveType", Name="driveType", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdBy/user/displayName", Name="createdBy_user_displayName", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdDateTime", Name="createdDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="description", Name="description", Type=eDataType.STRING},
            new SelectorXPath {XPath="name", Name="name", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedBy/user/displayName", Name="lastModifiedBy_user_displayName", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedBy/user/id", Name="lastModifiedBy_user_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedDateTime", Name="lastModifiedDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="owner/user/id", Name="owner_user_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="owner/user/displayName", Name="owner_user_displayName", Type=eDataType.STRING},
            new SelectorXPath {XPath="owner/user/email", Name="owner_user_email", Type=eDataType.STRING},
            new SelectorXPath {XPath="quota/total", Name="quota_total", Type=eDataType.NUMBER},
            new SelectorXPath {XPath="quota/used", Name="quota_used", Type=eDataType.NUMBER},
            new SelectorXPath {XPath="quota/remaining", Name="quota_remaining", Type=eDataType.NUMBER},
            new SelectorXPath {XPath="quota/deleted", Name="quota_deleted", Type=eDataType.NUMBER},
            new SelectorXPath {XPath="quota/state", Name="quota_state", Type=eDataType.STRING},
            new SelectorXPath {XPath="webUrl", Name="webUrl", Type=eDataType.STRING, Renderer= LinkColumnRenderer.Global}
        };
        /// <summary>
        /// https://docs.microsoft.com/en-us/graph/api/driveitem-list-children?view=graph-rest-1.0&tabs=http
        /// </summary>
        internal static readonly List<Selector> Items = new List<Selector>
        {
            new SelectorXPath {XPath="id", Name="id", Type=eDataType.STRING},
            new SelectorXPath {XPath="name", Name="name", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdDateTime", Name="createdDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="createdBy/user/displayName", Name="createdBy_user_displayName", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdBy/user/email", Name="createdBy_user_email", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdBy/user/id", Name="createdBy_user_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="cTag", Name="cTag", Type=eDataType.STRING},
            new SelectorXPath {XPath="eTag", Name="eTag", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedBy/user/displayName", Name="lastModifiedBy_user_displayName", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedBy/user/email", Name="lastModifiedBy_user_email", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedBy/user/id", Name="lastModifiedBy_user_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedDateTime", Name="lastModifiedDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="parentReference/driveId", Name="parentReference_driveId", Type=eDataType.STRING},
            new SelectorXPath {XPath="parentReference/driveType", Name="parentReference_driveType", Type=eDataType.STRING},
            new SelectorXPath {XPath="parentReference/id", Name="parentReference_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="parentReference/path", Name="parentReference_path", Type=eDataType.STRING},
            new SelectorXPath {XPath="specialFolder/name", Name="specialFolder_name", Type=eDataType.STRING},
            new SelectorXPath {XPath="file/mimeType", Name="file_mimeType", Type=eDataType.STRING},
            new SelectorXPath {XPath="fileSystemInfo/createdDateTime", Name="fileSystemInfo_createdDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="fileSystemInfo/lastModifiedDateTime", Name="fileSystemInfo_lastModifiedDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="folder/childCount", Name="folder_childCount", Type=eDataType.STRING},
            new SelectorXPath {XPath="size", Name="size", Type=eDataType.NUMBER},
            new SelectorXPath {XPath="webUrl", Name="webUrl", Type=eDataType.STRING, Renderer= LinkColumnRenderer.Global}
        };
        /// <summary>
        /// https://docs.microsoft.com/en-us/graph/api/driveitem-search?view=graph-rest-1.0&tabs=http
        /// </summary>
        internal static readonly List<Selector> SearchFiles = new List<Selector>
        {
            new SelectorXPath {XPath="id", Name="id", Type=eDataType.STRING},
            new SelectorXPath {XPath="name", Name="name", Type=eDataType.STRING},
            new SelectorXPath {XPath="size", Name="size", Type=eDataType.NUMBER},
            new SelectorXPath {XPath="createdBy/user/displayName", Name="createdBy_user_displayName", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdBy/user/email", Name="createdBy_user_email", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdBy/user/id", Name="createdBy_user_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdDateTime", Name="createdDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="lastModifiedBy/user/displayName", Name="lastModifiedBy_user_displayName", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedBy/user/email", Name="lastModifiedBy_user_email", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedBy/user/id", Name="lastModifiedBy_user_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedDateTime", Name="lastModifiedDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="parentReference/driveId", Name="parentReference_driveId", Type=eDataType.STRING},
            new SelectorXPath {XPath="parentReference/driveType", Name="parentReference_driveType", Type=eDataType.STRING},
            new SelectorXPath {XPath="parentReference/id", Name="parentReference_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="file/hashes/crc32Hash", Name="file_hashes_crc32Hash", Type=eDataType.STRING},
            new SelectorXPath {XPath="file/hashes/sha1Hash", Name="file_hashes_sha1Hash", Type=eDataType.STRING},
            new SelectorXPath {XPath="file/mimeType", Name="file_mimeType", Type=eDataType.STRING},
            new SelectorXPath {XPath="fileSystemInfo/createdDateTime", Name="fileSystemInfo_createdDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="fileSystemInfo/lastModifiedDateTime", Name="fileSystemInfo_lastModifiedDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="webUrl", Name="webUrl", Type=eDataType.STRING, Renderer= LinkColumnRenderer.Global},
            new SelectorXPath {XPath="folder/childCount", Name="folder_childCount", Type=eDataType.NUMBER},
        };
        /// <summary>
        /// https://docs.microsoft.com/en-us/onedrive/developer/rest-api/api/driveitem_get?view=odsp-graph-online&tabs=HTTP#example
        /// </summary>
        internal static readonly List<Selector> Files = new List<Selector>
        {
            new SelectorXPath {XPath="id", Name="id", Type=eDataType.STRING},
            new SelectorXPath {XPath="name", Name="name", Type=eDataType.STRING},
            new SelectorXPath {XPath="size", Name="size", Type=eDataType.NUMBER},
            new SelectorXPath {XPath="eTag", Name="eTag", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdBy/user/displayName", Name="createdBy_user_displayName", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdBy/user/email", Name="createdBy_user_email", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdBy/user/id", Name="createdBy_user_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdBy/application/displayName", Name="createdBy_application_displayName", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdBy/application/id", Name="createdBy_application_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="createdDateTime", Name="createdDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="lastModifiedBy/application/displayName", Name="lastModifiedBy_application_displayName", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedBy/application/id", Name="lastModifiedBy_application_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedBy/user/displayName", Name="lastModifiedBy_user_displayName", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedBy/user/email", Name="lastModifiedBy_user_email", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedBy/user/id", Name="lastModifiedBy_user_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="lastModifiedDateTime", Name="lastModifiedDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="fileSystemInfo/createdDateTime", Name="fileSystemInfo_createdDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="fileSystemInfo/lastModifiedDateTime", Name="fileSystemInfo_lastModifiedDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="fileSystemInfo/lastAccessedDateTime", Name="fileSystemInfo_lastAccessedDateTime", Type=eDataType.DATETIME, FormatString=DATE_TIME_FORMAT_STRING_WITH_FFFFFFF_ZULU},
            new SelectorXPath {XPath="remoteItem/createdBy/user/displayName", Name="remoteItem_createdBy_user_displayName", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/createdBy/user/email", Name="remoteItem_createdBy_user_email", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/createdBy/user/id", Name="remoteItem_createdBy_user_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/createdBy/application/id", Name="remoteItem_createdBy_application_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/createdDateTime", Name="remoteItem_createdDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="webUrl", Name="webUrl", Type=eDataType.STRING, Renderer= LinkColumnRenderer.Global},
            new SelectorXPath {XPath="folder/childCount", Name="folder_childCount", Type=eDataType.NUMBER},
            new SelectorXPath {XPath="remoteItem/id", Name="remoteItem_id", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/name", Name="remoteItem_name", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/fileSystemInfo/lastAccessedDateTime", Name="remoteItem_fileSystemInfo_lastAccessedDateTime", Type=eDataType.DATETIME, FormatString=DATE_TIME_FORMAT_STRING_WITH_FFFFFFF_ZULU},
            new SelectorXPath {XPath="remoteItem/file/hashes/sha1Hash", Name="remoteItem_file_hashes_sha1Hash", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/file/mimeType", Name="remoteItem_file_mimeType", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/parentReference/driveId", Name="remoteItem_parentReference_driveId", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/parentReference/id", Name="remoteItem_parentReference_parentId", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/shared/scope", Name="remoteItem_shared_scope", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/shared/sharedDateTime", Name="remoteItem_shared_sharedDateTime", Type=eDataType.DATETIME, FormatString = APIConnectorInterfaces.CONSTS.FormatStrings.DATE_TIME_FORMAT_STRING_WITH_ZULU},
            new SelectorXPath {XPath="remoteItem/sharepointIds/listId", Name="remoteItem_sharepointIds_listId", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/sharepointIds/listItemId", Name="remoteItem_sharepointIds_listItemId", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/sharepointIds/listItemUniqueId", Name="remoteItem_sharepointIds_listItemUniqueId", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/sharepointIds/siteId", Name="remoteItem_sharepointIds_siteId", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/sharepointIds/siteUrl", Name="remoteItem_sharepointIds_siteUrl", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/sharepointIds/webId", Name="remoteItem_sharepointIds_webId", Type=eDataType.STRING},
            new SelectorXPath {XPath="remoteItem/size", Name="remoteItem_size", Type=eDataType.NUMBER},
            new SelectorXPath {XPath="remoteItem/webDavUrl", Name="remoteItem_webDavUrl", Type=eDataType.STRING, Renderer = LinkColumnRenderer.Global},
            new SelectorXPath {XPath="remoteItem/webUrl", Name="remoteItem_webUrl", Type=eDataType.STRING, Renderer = LinkColumnRenderer.Global}
        };
    }
}
