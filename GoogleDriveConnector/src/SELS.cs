/*
 * Holds fixed lists of selectors that turn records into named columns, one list each for file,
 * worksheet, spreadsheet and revision records. Each SelectorXPath pairs an XPath evaluated against
 * a single record with the column name its value is stored under. The file and revision lists use
 * bare relative paths. The worksheet and spreadsheet lists use paths with the x and gs namespace
 * prefixes, so they fit data with a different shape. No selector is evaluated here; the lists are
 * only declared, for other code to read.
 */
using System.Collections.Generic;
using APIConnectorInterfaces.Tables_and_Data.Sels;


namespace GoogleDriveConnector
{
    /// <summary>
    /// A container for the four selector lists and nothing else. Each list is an internal static
    /// field, set up once by the type's static initialisation. Each is a mutable List shared by
    /// every caller, so adding, removing or reordering entries at runtime changes that list for all
    /// later readers.
    /// </summary>
    class SELS
    {



        /// <summary>
        /// Flattens nested fields by turning each path step into an underscore in the column name.
        /// For example, "labels/starred" reads the starred child of labels and is stored as
        /// labels_starred, and "owners/picture/url" goes two levels down to become
        /// owners_picture_url. In the exportLinks entries, MIME types are spelled with "_slash_"
        /// and "_plus_". In XPath a "/" would start a new step and "+" is not allowed in an element
        /// name, so these paths only match if the data's element names use the same spelling. The
        /// column names are not formed by one rule: application_slash_rtf becomes exportLinks_rtf
        /// and text_slash_html becomes exportLinks_text_html, while the office formats keep
        /// "_slash_". Code that reads these columns must use the exact strings listed.
        /// </summary>
        internal static List<Selector> FILES = new List<Selector>
        {
            new SelectorXPath { XPath = "id", Name = "id", },
            new SelectorXPath { XPath = "downloadUrl", Name = "downloadUrl" },
            new SelectorXPath { XPath = "kind", Name = "kind" },
            new SelectorXPath { XPath = "title", Name = "title" },
            new SelectorXPath { XPath = "description", Name = "description" },
            new SelectorXPath { XPath = "createdDate", Name = "createdDate" },
            new SelectorXPath { XPath = "modifiedDate", Name = "modifiedDate" },
            new SelectorXPath { XPath = "modifiedByMeDate", Name = "modifiedByMeDate" },
            new SelectorXPath { XPath = "lastViewedByMeDate", Name = "lastViewedByMeDate" },
            new SelectorXPath { XPath = "sharedWithMeDate", Name = "sharedWithMeDate" },
            new SelectorXPath { XPath = "mimeType", Name = "mimeType" },
            new SelectorXPath { XPath = "labels/starred", Name = "labels_starred" },
            new SelectorXPath { XPath = "labels/hidden", Name = "labels_hidden" },
            new SelectorXPath { XPath = "labels/trashed", Name = "labels_trashed" },
            new SelectorXPath { XPath = "labels/restricted", Name = "labels_restricted" },
            new SelectorXPath { XPath = "labels/viewed", Name = "labels_viewed" },
            new SelectorXPath { XPath = "parents/kind", Name = "parents_kind" },
            new SelectorXPath { XPath = "parents/id", Name = "parents_id" },
            new SelectorXPath { XPath = "parents/selfLink", Name = "parents_selfLink" },
            new SelectorXPath { XPath = "parents/parentLink", Name = "parents_parentLink" },
            new SelectorXPath { XPath = "parents/isRoot", Name = "parents_isRoot" },
            new SelectorXPath { XPath = "userPermission/kind", Name = "userPermission_kind" },
            new SelectorXPath { XPath = "userPermission/etag", Name = "userPermission_etag" },
            new SelectorXPath { XPath = "userPermission/id", Name = "userPermission_id" },
            new SelectorXPath { XPath = "userPermission/selfLink", Name = "userPermission_selfLink" },
            new SelectorXPath { XPath = "userPermission/role", Name = "userPermission_role" },
            new SelectorXPath { XPath = "userPermission/type", Name = "userPermission_type" },
            new SelectorXPath { XPath = "quotaBytesUsed", Name = "quotaBytesUsed" },
            new SelectorXPath { XPath = "ownerNames", Name = "ownerNames" },
            new SelectorXPath { XPath = "owners/kind", Name = "owners_kind" },
            new SelectorXPath { XPath = "owners/displayName", Name = "owners_displayName" },
            new SelectorXPath { XPath = "owners/picture/url", Name = "owners_picture_url" },
            new SelectorXPath { XPath = "owners/isAuthenticatedUser", Name = "owners_isAuthenticatedUser" },
            new SelectorXPath { XPath = "owners/permissionId", Name = "owners_permissionId" },
            new SelectorXPath { XPath = "lastModifyingUserName", Name = "lastModifyingUserName" },
            new SelectorXPath { XPath = "lastModifyingUser/kind", Name = "lastModifyingUser_kind" },
            new SelectorXPath { XPath = "lastModifyingUser/displayName", Name = "lastModifyingUser_displayName" },
            new SelectorXPath { XPath = "lastModifyingUser/picture/url", Name = "lastModifyingUser_picture_url" },
            new SelectorXPath { XPath = "lastModifyingUser/isAuthenticatedUser", Name = "lastModifyingUser_isAuthenticatedUser" },
            new SelectorXPath { XPath = "lastModifyingUser/permissionId", Name = "lastModifyingUser_permissionId" },
            new SelectorXPath { XPath = "editable", Name = "editable" },
            new SelectorXPath { XPath = "writersCanShare", Name = "writersCanShare" },
            new SelectorXPath { XPath = "shared", Name = "shared"},
            new SelectorXPath { XPath = "explicitlyTrashed", Name = "explicitlyTrashed"},
            new SelectorXPath { XPath = "webContentLink", Name = "webContentLink"},
            new SelectorXPath { XPath = "fileExtension", Name = "fileExtension"},
            new SelectorXPath { XPath = "fileSize", Name = "fileSize"},
            new SelectorXPath { XPath = "md5Checksum", Name = "md5Checksum"},
            new SelectorXPath { XPath = "webViewLink", Name = "webViewLink"},
            new SelectorXPath { XPath = "originalFilename", Name = "originalFilename"},
            new SelectorXPath { XPath = "imageMediaMetadata/width", Name = "imageMediaMetadata_width"},
            new SelectorXPath { XPath = "imageMediaMetadata/height", Name = "imageMediaMetadata_height"},
            new SelectorXPath { XPath = "imageMediaMetadata/rotation", Name = "imageMediaMetadata_rotation"},
            new SelectorXPath { XPath = "imageMediaMetadata/date", Name = "imageMediaMetadata_date"},
            new SelectorXPath { XPath = "imageMediaMetadata/cameraMake", Name = "imageMediaMetadata_cameraMake"},
            new SelectorXPath { XPath = "imageMediaMetadata/cameraModel", Name = "imageMediaMetadata_cameraModel"},
            new SelectorXPath { XPath = "imageMediaMetadata/exposureTime", Name = "imageMediaMetadata_exposureTime"},
            new SelectorXPath { XPath = "imageMediaMetadata/aperture", Name = "imageMediaMetadata_aperture"},
            new SelectorXPath { XPath = "imageMediaMetadata/flashUsed", Name = "imageMediaMetadata_flashUsed"},
            new SelectorXPath { XPath = "imageMediaMetadata/focalLength", Name = "imageMediaMetadata_focalLength"},
            new SelectorXPath { XPath = "imageMediaMetadata/isoSpeed", Name = "imageMediaMetadata_isoSpeed"},
            new SelectorXPath { XPath = "imageMediaMetadata/meteringMode", Name = "imageMediaMetadata_meteringMode"},
            new SelectorXPath { XPath = "imageMediaMetadata/sensor", Name = "imageMediaMetadata_sensor"},
            new SelectorXPath { XPath = "imageMediaMetadata/exposureMode", Name = "imageMediaMetadata_exposureMode"},
            new SelectorXPath { XPath = "imageMediaMetadata/colorSpace", Name = "imageMediaMetadata_colorSpace"},
            new SelectorXPath { XPath = "imageMediaMetadata/whiteBalance", Name = "imageMediaMetadata_whiteBalance"},
            new SelectorXPath { XPath = "imageMediaMetadata/exposureBias", Name = "imageMediaMetadata_exposureBias"},
            new SelectorXPath { XPath = "imageMediaMetadata/maxApertureValue", Name = "imageMediaMetadata_maxApertureValue"},
            new SelectorXPath { XPath = "exportLinks/text_slash_html", Name = "exportLinks_text_html"},
            new SelectorXPath { XPath = "exportLinks/text_slash_plain", Name = "exportLinks_text_plain"},
            new SelectorXPath { XPath = "exportLinks/application_slash_rtf", Name = "exportLinks_rtf"},
            new SelectorXPath { XPath = "exportLinks/application_slash_pdf", Name = "exportLinks_application_pdf"},
            new SelectorXPath { XPath = "exportLinks/image_slash_svg_plus_xml", Name = "exportLinks_image_svg_plus_xml"},
            new SelectorXPath { XPath = "exportLinks/image_slash_jpeg", Name = "exportLinks_image_jpeg"},
            new SelectorXPath { XPath = "exportLinks/image_slash_png", Name = "exportLinks_image_png"},
            new SelectorXPath { XPath = "exportLinks/application_slash_x-vnd.oasis.opendocument.spreadsheet", Name = "exportLinks_application_slash_x-vnd.oasis.opendocument.spreadsheet"},
            new SelectorXPath { XPath = "exportLinks/application_slash_vnd.openxmlformats-officedocument.spreadsheetml.sheet", Name = "exportLinks_application_slash_vnd.openxmlformats-officedocument.spreadsheetml.sheet"},
            new SelectorXPath { XPath = "exportLinks/application_slash_vnd.openxmlformats-officedocument.wordprocessingml.document", Name = "exportLinks_application_slash_vnd.openxmlformats-officedocument.wordprocessingml.document"},
            new SelectorXPath { XPath = "exportLinks/application_slash_vnd.openxmlformats-officedocument.presentationml.presentation", Name = "exportLinks_application_slash_vnd.openxmlformats-officedocument.presentationml.presentation"},
            new SelectorXPath { XPath = "exportLinks/application_slash_vnd.oasis.opendocument.text", Name = "exportLinks_application_slash_vnd.oasis.opendocument.text"},

        };

        /// <summary>
        /// Most entries use the constructor form with a prefixed path as the second argument. Those
        /// paths only resolve if the evaluator binds the x and gs prefixes to the namespaces of the
        /// source document. The last path picks the x:link element whose rel attribute equals the
        /// given visualization value and returns that element's href attribute, not its text. So a
        /// link with that rel and an href of "abc" yields "abc". If no link carries that rel, the
        /// path selects nothing.
        /// </summary>
        internal static List<Selector> WORKSHEET = new List<Selector>
        {
            new SelectorXPath( "worksheetKey" ),
            new SelectorXPath ( "id", "x:id"),
            new SelectorXPath ( "updated", "x:updated"),
            new SelectorXPath ( "title", "x:title"),
            new SelectorXPath ( "rowCount", "gs:rowCount"),
            new SelectorXPath ( "colCount", "gs:colCount"),
            new SelectorXPath ( "visualizationApi", "x:link[@rel='http://schemas.google.com/visualization/2008#visualizationApi']/@href")
        };

        /// <summary>
        /// The author entries step through two namespaced elements, x:author and then x:name or
        /// x:email, and each step carries the x prefix. In XPath 1.0 an unprefixed step matches
        /// only elements with no namespace, so writing "author/name" would not find them in
        /// namespaced data. Unlike the worksheet list, this one has no gs-prefixed paths.
        /// </summary>
        internal static List<Selector> SPREADSHEET = new List<Selector>
        {
            new SelectorXPath ( "key"),
            new SelectorXPath ( "id", "x:id"),
            new SelectorXPath ( "updated", "x:updated"),
            new SelectorXPath ( "title", "x:title"),
            new SelectorXPath ( "author_name", "x:author/x:name"),
            new SelectorXPath ( "author_email", "x:author/x:email"),
        };

        /// <summary>
        /// Uses the same bare-path style as the file list and repeats several of its fields, such
        /// as mimeType, md5Checksum, fileSize and downloadUrl, under the same column names. The six
        /// exportLinks entries are named differently, though: all of them keep "_slash_" in the
        /// column name. For example, text_slash_html is stored as exportLinks_text_slash_html here
        /// but as exportLinks_text_html in the file list. Code that joins or compares revision
        /// columns with file columns has to allow for this difference.
        /// </summary>
        internal static List<Selector> REVISION = new List<Selector>
        {
            new SelectorXPath { XPath = "kind", Name = "kind" },
            new SelectorXPath { XPath = "etag", Name = "etag" },
            new SelectorXPath { XPath = "id", Name = "id" },
            new SelectorXPath { XPath = "selfLink", Name = "selfLink" },
            new SelectorXPath { XPath = "mimeType", Name = "mimeType" },
            new SelectorXPath { XPath = "originalFilename", Name = "originalFilename"},
            new SelectorXPath { XPath = "md5Checksum", Name = "md5Checksum"},
            new SelectorXPath { XPath = "fileSize", Name = "fileSize"},
            new SelectorXPath { XPath = "lastModifyingUserName", Name = "lastModifyingUserName"},
            new SelectorXPath { XPath = "modifiedDate", Name = "modifiedDate" },
            new SelectorXPath { XPath = "pinned", Name = "pinned"},
            new SelectorXPath { XPath = "published", Name = "published"},
            new SelectorXPath { XPath = "publishedLink", Name = "publishedLink"},
            new SelectorXPath { XPath = "publishAuto", Name = "publishAuto"},
            new SelectorXPath { XPath = "publishedOutsideDomain", Name = "publishedOutsideDomain"},
            new SelectorXPath { XPath = "downloadUrl", Name = "downloadUrl" },
            new SelectorXPath { XPath = "exportLinks/application_slash_vnd.openxmlformats-officedocument.wordprocessingml.document", Name = "exportLinks_application_slash_vnd.openxmlformats-officedocument.wordprocessingml.document"},
            new SelectorXPath { XPath = "exportLinks/application_slash_vnd.oasis.opendocument.text", Name = "exportLinks_application_slash_vnd.oasis.opendocument.text"},
            new SelectorXPath { XPath = "exportLinks/text_slash_html", Name = "exportLinks_text_slash_html"},
            new SelectorXPath { XPath = "exportLinks/application_slash_rtf", Name = "exportLinks_application_slash_rtf"},
            new SelectorXPath { XPath = "exportLinks/text_slash_plain", Name = "exportLinks_text_slash_plain"},
            new SelectorXPath { XPath = "exportLinks/application_slash_pdf", Name = "exportLinks_application_slash_pdf"}
        };

    }
}
