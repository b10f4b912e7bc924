/*
 * Holds the column definitions for the Graph API tables as static lists of SelectorXPath entries.
 * Each entry ties a path inside a returned JSON record to a column name and a data type, and may
 * add a format string, a display renderer or URL post-processing. TableToSelector, at the end,
 * registers six of these lists under the table names the connector looks up. The lists are static
 * and shared by every caller, and List instances are mutable, so adding to or changing an entry at
 * run time changes that table for every later request.
 */
using APIConnectorInterfaces;
using static APIConnectorInterfaces.CONSTS;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Rendering;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;

/// <summary>
/// This class maps entity names to Selector lists
/// </summary>
internal class SELS_V3
{
    /// <summary>
    /// Each list is one table's column set; every entry pairs a source path with a column name, a
    /// type and optionally a display renderer.
    /// </summary>
    internal static readonly List<Selector> TYPE = new List<Selector>
    {
           new SelectorXPath("status")
           {
               // The types are nullable throughout, so a field missing from a record gives an
               // empty cell instead of a failed row.
               Type = eDataType.NULLABLE_STRING,
           },
           new SelectorXPath(){
               XPath = "id",
               Name = "id",
               Type = eDataType.NULLABLE_STRING,
          },new SelectorXPath(){
               XPath = "metadata/type",
               Name = "type",
               Type = eDataType.NULLABLE_STRING,
          },

    };

    /// <summary>
    /// Both the constructor argument and a path can be passed, as in ("picture",
    /// "picture/data/url"): the first names the column and the second gives the nested path to
    /// read.
    /// </summary>
    internal static readonly List<Selector> USER_OR_PAGE = new List<Selector>
    {
        new SelectorXPath("status")
        {
            // Most entries in this list give only the constructor argument and a type. Only
            // "picture" passes a separate nested path. "id" sets XPath and Name through properties
            // instead, which is the form the later lists use throughout. A "status" column leads
            // this list, TYPE, USER_INFO and PAGE. FEED, LIKESFORITEM and the two comment lists
            // have no "status" column.
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath("picture", "picture/data/url")
        {
            Type = eDataType.NULLABLE_STRING,
            Renderer = ImageColumnRenderer.Global
        },new SelectorXPath(){
            XPath = "id",
            Name = "id",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath("type"){
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath("link"){
            Type = eDataType.NULLABLE_STRING,
            Renderer = LinkColumnRenderer.Global
        },new SelectorXPath("name"){
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath("about"){
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath("email"){
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath("gender"){
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath("founded"){
            Type = eDataType.NULLABLE_STRING,
        }
    };

    /// <summary>
    /// Columns for a person. "installed" and "is_verified" are read as nullable booleans, so a
    /// record without them stays empty, not false.
    /// </summary>
    internal static readonly List<Selector> USER_INFO = new List<Selector>
    {
        new SelectorXPath("status")
        {
            // In this list every column name equals its path except the two nested ones.
            // "cover/source" becomes "cover_url" and "picture/data/url" becomes "picture_url", so
            // no column name holds a slash. "updated_time" is typed as a nullable DateTime and is
            // parsed with FormatStrings.FB_TIMESTAMP. A value in another layout therefore depends
            // on how that format string is applied.
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "id",
            Name = "id",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "name",
            Name = "name",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "first_name",
            Name = "first_name",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "last_name",
            Name = "last_name",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "name_format",
            Name = "name_format",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "install_type",
            Name = "install_type",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "installed",
            Name = "installed",
            Type = eDataType.NULLABLE_BOOL,
        },new SelectorXPath(){
            XPath = "is_verified",
            Name = "is_verified",
            Type = eDataType.NULLABLE_BOOL,
        },new SelectorXPath(){
            XPath = "link",
            Name = "link",
            Type = eDataType.NULLABLE_STRING,
            Renderer = LinkColumnRenderer.Global
        },new SelectorXPath(){
            XPath = "third_party_id",
            Name = "third_party_id",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "updated_time",
            Name = "updated_time",
            Type = eDataType.NULLABLE_DATETIME,
            FormatString = FormatStrings.FB_TIMESTAMP,
        },new SelectorXPath(){
            XPath = "cover/source",
            Name = "cover_url",
            Type = eDataType.NULLABLE_STRING,
            Renderer = ImageColumnRenderer.Global
        },new SelectorXPath(){
            XPath = "picture/data/url",
            Name = "picture_url",
            Type = eDataType.NULLABLE_STRING,
            Renderer = ImageColumnRenderer.Global
        },
    };

    /// <summary>
    /// Columns for a page. The source field "fan_count" is exposed under the column name "likes",
    /// so the column name and the field name differ here.
    /// </summary>
    internal static readonly List<Selector> PAGE = new List<Selector>
    {
        new SelectorXPath("status")
        {
            // The two count columns, "likes" (read from fan_count) and "talking_about_count", are
            // nullable ints. A page that lacks either field gets an empty cell, not zero.
            // "talking_about_count" is the only entry in this file that sets a Description.
            // "website" and "link" both use the link renderer, so they show as links rather than
            // plain text.
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "id",
            Name = "id",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "about",
            Name = "about",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "category",
            Name = "category",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "company_overview",
            Name = "company_overview",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "description",
            Name = "description",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "founded",
            Name = "founded",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "general_info",
            Name = "general_info",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "link",
            Name = "link",
            Type = eDataType.NULLABLE_STRING,
            Renderer = LinkColumnRenderer.Global
        },new SelectorXPath(){
            XPath = "mission",
            Name = "mission",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "name",
            Name = "name",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "products",
            Name = "products",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "username",
            Name = "username",
            Type = eDataType.NULLABLE_STRING,
        },new SelectorXPath(){
            XPath = "website",
            Name = "website",
            Type = eDataType.NULLABLE_STRING,
            Renderer = LinkColumnRenderer.Global
        },new SelectorXPath(){
            XPath = "fan_count",
            Name = "likes",
            Type = eDataType.NULLABLE_INT,
        },new SelectorXPath(){
            XPath = "talking_about_count",
            Name = "talking_about_count",
            Type = eDataType.NULLABLE_INT,
            Description = "The number of people talking about this Page.",
        },new SelectorXPath(){
            XPath = "picture/data/url",
            Renderer = LinkColumnRenderer.Global,
            Name = "picture_url",
            Type = eDataType.NULLABLE_STRING,
        },
    };

    /// <summary>
    /// Columns for posts. "message" is read twice: once as-is and once through URL post-processing
    /// into "message_urlEncoded", so both forms of the same text appear side by side.
    /// </summary>
    internal static readonly List<Selector> FEED = new List<Selector>
    {
        new SelectorXPath(){
            // Unlike the user and page lists, FEED has no "status" column and starts with "id",
            // which every list in the file includes. Nested fields are flattened into underscore
            // names: "from/id" becomes from_id and "to/data/name" becomes to_name. The three
            // totals come from each connection's "summary/total_count" and are typed as nullable
            // ints. For example, a post with reactions.summary.total_count = 12 shows
            // total_reactions 12. If the summary is absent, the cell stays empty. Both timestamps
            // use FB_TIMESTAMP.
            XPath = "id",
            Name = "id",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "from/id",
            Name = "from_id",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "caption",
            Name = "caption",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "created_time",
            Name = "created_time",
            Type = eDataType.NULLABLE_DATETIME,
            FormatString = FormatStrings.FB_TIMESTAMP
        },new SelectorXPath(){
            XPath = "description",
            Name = "description",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "from/name",
            Name = "from_name",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "link",
            Name = "link",
            Type = eDataType.NULLABLE_STRING,
            Renderer = LinkColumnRenderer.Global
        },new SelectorXPath(){
            XPath = "message",
            Name = "message",
            Type = eDataType.NULLABLE_STRING,
            Renderer = TruncateLongTextRenderer.Global_Max100
        },new SelectorXPath(SelectorXPath.ePostProcessing.URL){
            XPath = "message",
            Name = "message_urlEncoded",
            Type = eDataType.NULLABLE_STRING,
            Renderer = TruncateLongTextRenderer.Global_Max100
        },new SelectorXPath(){
            XPath = "name",
            Name = "name",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "object_id",
            Name = "object_id",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "picture",
            Name = "picture",
            Type = eDataType.NULLABLE_STRING,
            Renderer = ImageColumnRenderer.Global
        },new SelectorXPath(){
            XPath = "shares",
            Name = "shares",
            Type = eDataType.NULLABLE_INT
        },new SelectorXPath(){
            XPath = "status_type",
            Name = "status_type",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "to/data/id",
            Name = "to_id",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "to/data/name",
            Name = "to_name",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "type",
            Name = "type",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "updated_time",
            Name = "updated_time",
            Type = eDataType.NULLABLE_DATETIME,
            FormatString = FormatStrings.FB_TIMESTAMP
        },new SelectorXPath(){
            XPath = "likes/summary/total_count",
            Name = "total_likes",
            Type = eDataType.NULLABLE_INT
        },new SelectorXPath(){
            XPath = "comments/summary/total_count",
            Name = "total_comments",
            Type = eDataType.NULLABLE_INT
        },new SelectorXPath(){
            XPath = "reactions/summary/total_count",
            Name = "total_reactions",
            Type = eDataType.NULLABLE_INT
        },
    };


    /// <summary>
    /// Columns for the people or pages that liked an item; "picture/data/url" is flattened into a
    /// single "picture_url" column shown as an image.
    /// </summary>
    internal static readonly List<Selector> LIKESFORITEM = new List<Selector>
    {
        new SelectorXPath(){
            // This list has five columns, all nullable strings, and none are times, so no entry
            // needs a FormatString. "link" uses the link renderer and "picture_url" the image
            // renderer. The other three columns are shown as plain values.
            XPath = "id",
            Name = "id",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "link",
            Name = "link",
            Type = eDataType.NULLABLE_STRING,
            Renderer = LinkColumnRenderer.Global
            },new SelectorXPath(){
            XPath = "name",
            Name = "name",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "profile_type",
            Name = "profile_type",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "picture/data/url",
            Name = "picture_url",
            Type = eDataType.NULLABLE_STRING,
            Renderer = ImageColumnRenderer.Global
        },
    };

    /// <summary>
    /// Columns for comments on an item. The plain "message" here has no renderer, so it is shown at
    /// full length; only the URL-processed copy is shortened to 100 characters.
    /// </summary>
    internal static readonly List<Selector> COMMENTSFORITEM = new List<Selector>
    {
        new SelectorXPath(){
            // Here the counts are read from the top-level fields "comment_count" and "like_count"
            // as nullable ints. FEED instead reads totals from summary/total_count paths, so the
            // two lists need different paths for similar figures. "created_time" is parsed with
            // FB_TIMESTAMP, as in FEED. Both "message" columns read the same source field, and
            // only the URL-processed one has a renderer.
            XPath = "id",
            Name = "id",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "from/id",
            Name = "from_id",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "created_time",
            Name = "created_time",
            Type = eDataType.NULLABLE_DATETIME,
            FormatString = FormatStrings.FB_TIMESTAMP
        },new SelectorXPath(){
            XPath = "from/name",
            Name = "from_name",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "message",
            Name = "message",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(SelectorXPath.ePostProcessing.URL){
            XPath = "message",
            Name = "message_urlEncoded",
            Type = eDataType.NULLABLE_STRING,
            Renderer = TruncateLongTextRenderer.Global_Max100
        },new SelectorXPath(){
            XPath = "comment_count",
            Name = "comment_count",
            Type = eDataType.NULLABLE_INT
        },new SelectorXPath(){
            XPath = "like_count",
            Name = "like_count",
            Type = eDataType.NULLABLE_INT
        },
    };
    /// <summary>
    /// Same columns as COMMENTSFORITEM plus "parent_id". A top-level comment has no "parent" branch
    /// and so gets an empty parent_id, which is what tells it apart from a reply.
    /// </summary>
    internal static readonly List<Selector> COMMENTS_AND_REPLIES_FOR_ITEM = new List<Selector>
    {
        new SelectorXPath(){
            // These entries are separate objects from the ones in COMMENTSFORITEM, not shared
            // references. A change made to one list, such as a renderer or a type, must be
            // repeated in the other to keep the two tables matching. The only extra column,
            // parent_id, sits between message_urlEncoded and comment_count. The counts and
            // timestamp are read exactly as in COMMENTSFORITEM.
            XPath = "id",
            Name = "id",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "from/id",
            Name = "from_id",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "created_time",
            Name = "created_time",
            Type = eDataType.NULLABLE_DATETIME,
            FormatString = FormatStrings.FB_TIMESTAMP
        },new SelectorXPath(){
            XPath = "from/name",
            Name = "from_name",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(){
            XPath = "message",
            Name = "message",
            Type = eDataType.NULLABLE_STRING
        },new SelectorXPath(SelectorXPath.ePostProcessing.URL){
            XPath = "message",
            Name = "message_urlEncoded",
            Type = eDataType.NULLABLE_STRING,
            Renderer = TruncateLongTextRenderer.Global_Max100
        },new SelectorXPath(){
            XPath = "parent/id",
            Name = "parent_id",
            Type = eDataType.NULLABLE_STRING
        },
        new SelectorXPath(){
            XPath = "comment_count",
            Name = "comment_count",
            Type = eDataType.NULLABLE_INT
        },new SelectorXPath(){
            XPath = "like_count",
            Name = "like_count",
            Type = eDataType.NULLABLE_INT
        },
    };

    /// <summary>
    /// Static field initializers run in textual order, so every list added here must be declared
    /// above this field; a list declared below would still be null when it is added. The keys are
    /// the table names the connector looks up, so renaming a key renames the table.
    /// </summary>
    internal static Dictionary<string, List<Selector>> TableToSelector = new Dictionary<string, List<Selector>>()
            .EXT_AddTo("User", USER_INFO)
            .EXT_AddTo("Page", PAGE)
            .EXT_AddTo("Feed", FEED)
            .EXT_AddTo("LikesForItem", LIKESFORITEM)
            .EXT_AddTo("CommentsForItem", COMMENTSFORITEM)
            .EXT_AddTo("CommentsAndRepliesForItem", COMMENTS_AND_REPLIES_FOR_ITEM)
            ;


}
