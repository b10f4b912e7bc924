/*
 * Defines how items from YouTube API responses become typed table columns, each an XPath selector
 * read relative to one item node, with a name, a data type and sometimes a renderer or format
 * string. Most columns copy a node's text as it stands, while the link columns are computed by a
 * function that joins a fixed URL prefix to an id read from the item. The named lists are then
 * gathered into a lookup from table name to selector list. Several table names share the same list
 * object, so one list drives every table that points at it.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Rendering;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using APIConnectorInterfaces.Tables_and_Data.Sels.Converters;
using System;
using System.Collections.Generic;

namespace YouTubeConnector
{
    /// <summary>
    /// Holds only static data and one private factory. Field initializers run in textual order, so
    /// each selector list exists before the lookup at the bottom reads it.
    /// </summary>
    public class SELS_V3
    {
        /// <summary>
        /// Format string attached to every DB_DateTimeOffset column below. In .NET custom format
        /// strings, T and Z are not specifiers and pass through as literal characters. The pattern
        /// has no fractional-second part and no offset specifier.
        /// </summary>
        public const string DATE_FORMAT = "yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>
        /// Columns for search result items, used by both the user-videos and video-search tables.
        /// The video id sits under id/videoId, not at the item root. It is read once as a plain
        /// column and again by buildLinkSelector to form the watch URL. The channel id gets the
        /// same plain-plus-link treatment.
        /// </summary>
        internal static List<Selector> YT_searchVideos = new List<Selector>()
        {
            new SelectorXPath() { XPath = "id/kind", Name = "kind", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "id/videoId", Name = "videoId", Type = eDataType.DB_String },
            buildLinkSelector("https://www.youtube.com/watch?v=", "id/videoId", "videoLink"),
            new SelectorXPath() { XPath = "snippet/publishedAt", Name = "publishedAt", Type = eDataType.DB_DateTimeOffset , FormatString = DATE_FORMAT },
            new SelectorXPath() { XPath = "snippet/channelId", Name = "channelId", Type = eDataType.DB_String },
            buildLinkSelector("https://www.youtube.com/channel/", "snippet/channelId", "channelLink"),
             new SelectorXPath() { XPath = "snippet/channelTitle", Name = "channelTitle", Type = eDataType.DB_String },
              new SelectorXPath() { XPath = "snippet/title", Name = "title", Type = eDataType.DB_String },
              new SelectorXPath() { XPath = "snippet/description", Name = "description", Type = eDataType.DB_String },
               new SelectorXPath() { XPath = "snippet/thumbnails/default/url", Name = "thumbnailDefaultUrl", Type = eDataType.DB_String, Renderer = ImageColumnRenderer.Global },
                new SelectorXPath() { XPath = "snippet/liveBroadcastContent", Name = "liveBroadcastContent", Type = eDataType.DB_String },
        };

        /// <summary>
        /// Same shape as the video search list, but for channel results. The id comes from
        /// id/channelId, and there is no channelTitle column because the title column already holds
        /// the channel name. The link column uses the same /channel/ prefix as the channelLink
        /// column in YT_searchVideos.
        /// </summary>
        internal static List<Selector> YT_searchChannels = new List<Selector>()
        {
            new SelectorXPath() { XPath = "id/kind", Name = "kind", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "id/channelId", Name = "channelId", Type = eDataType.DB_String },
            buildLinkSelector("https://www.youtube.com/channel/", "id/channelId", "channelLink"),
            new SelectorXPath() { XPath = "snippet/publishedAt", Name = "publishedAt", Type = eDataType.DB_DateTimeOffset, FormatString = DATE_FORMAT },
            new SelectorXPath() { XPath = "snippet/title", Name = "title", Type = eDataType.DB_String },
              new SelectorXPath() { XPath = "snippet/description", Name = "description", Type = eDataType.DB_String },
               new SelectorXPath() { XPath = "snippet/thumbnails/default/url", Name = "thumbnailDefaultUrl", Type = eDataType.DB_String, Renderer = ImageColumnRenderer.Global },
                new SelectorXPath() { XPath = "snippet/liveBroadcastContent", Name = "liveBroadcastContent", Type = eDataType.DB_String },
        };

        /// <summary>
        /// Columns for video resources that carry a statistics part. Here kind and id are read
        /// straight from the item root, unlike the search lists where both are nested under id.
        /// viewCount is typed Int64, while the other counts use DB_Int.
        /// </summary>
        internal static List<Selector> YT_videoStatistics = new List<Selector>()
        {
            new SelectorXPath() { XPath = "kind", Name = "kind", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "id", Name = "id", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/title", Name = "title", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/description", Name = "description", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "statistics/viewCount", Name = "viewCount", Type = eDataType.Int64 },
            new SelectorXPath() { XPath = "statistics/likeCount", Name = "likeCount", Type = eDataType.DB_Int },
            new SelectorXPath() { XPath = "statistics/dislikeCount", Name = "dislikeCount", Type = eDataType.DB_Int },
            new SelectorXPath() { XPath = "statistics/commentCount", Name = "commentCount", Type = eDataType.DB_Int },
        };

        /// <summary>
        /// Reads contentDetails/duration three times to produce three columns: the raw text, a
        /// converted span string, and a total-seconds integer. Both derived columns come from
        /// SelectorCreator converters given the same XPath. Under ISO 8601 durations, PT1M5S is one
        /// minute five seconds, which is 65 seconds in total.
        /// </summary>
        internal static List<Selector> YT_videoStatisticsContentDetails = new List<Selector>()
        {
            new SelectorXPath() { XPath = "contentDetails/duration", Name = "duration", Type = eDataType.DB_String },
            SelectorCreator.ConvertFromISO8601("contentDetails/duration", "duration_timespan",   eDataType.DB_String),
            SelectorCreator.ConvertFromISO8601ToSeconds("contentDetails/duration", "duration_total_seconds", eDataType.DB_Int),
            new SelectorXPath() { XPath = "contentDetails/dimension", Name = "dimension", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/definition", Name = "definition", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/caption", Name = "caption", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/licensedContent", Name = "licensedContent", Type = eDataType.DB_String },
        };

        /// <summary>
        /// Status part of a video resource. Of these five columns, only embeddable and
        /// publicStatsViewable are typed DB_Boolean; the other three stay strings.
        /// </summary>
        internal static List<Selector> YT_videoStatisticsStatus = new List<Selector>()
        {
            new SelectorXPath() { XPath = "status/uploadStatus", Name = "uploadStatus", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "status/privacyStatus", Name = "privacyStatus", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "status/license", Name = "license", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "status/embeddable", Name = "embeddable", Type = eDataType.DB_Boolean },
            new SelectorXPath() { XPath = "status/publicStatsViewable", Name = "publicStatsViewable", Type = eDataType.DB_Boolean },
        };

        /// <summary>
        /// Columns for channel resources with a statistics part. Like the video statistics list,
        /// kind and id come from the item root. hiddenSubscriberCount is read as a boolean, while
        /// the counts next to it are numeric.
        /// </summary>
        internal static List<Selector> YT_channelStatistics = new List<Selector>()
        {
            new SelectorXPath() { XPath = "kind", Name = "kind", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "id", Name = "id", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "statistics/viewCount", Name = "viewCount", Type = eDataType.Int64 },
            new SelectorXPath() { XPath = "statistics/commentCount", Name = "commentCount", Type = eDataType.DB_Int },
            new SelectorXPath() { XPath = "statistics/subscriberCount", Name = "subscriberCount", Type = eDataType.DB_Int },
            new SelectorXPath() { XPath = "statistics/hiddenSubscriberCount", Name = "hiddenSubscriberCount", Type = eDataType.DB_Boolean },
            new SelectorXPath() { XPath = "statistics/videoCount", Name = "videoCount", Type = eDataType.DB_Int },
        };

        /// <summary>
        /// Shared by the home-page, own and per-channel activity tables. The item id is exposed
        /// under the column name activityId rather than id. Columns after the thumbnail are grouped
        /// by the contentDetails branch they read, such as upload, like, favorite, comment,
        /// subscription, playlistItem, recommendation, bulletin and social. Each branch prefixes
        /// its column names so that identically named fields, such as resourceId/kind, stay
        /// distinct across branches.
        /// </summary>
        internal static List<Selector> YT_activities = new List<Selector>()
        {
            new SelectorXPath() { XPath = "id", Name = "activityId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/publishedAt", Name = "publishedAt", Type = eDataType.DB_DateTimeOffset, FormatString = DATE_FORMAT },
            new SelectorXPath() { XPath = "snippet/channelId", Name = "channelId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/channelTitle", Name = "channelTitle", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/title", Name = "title", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/description", Name = "description" },
             new SelectorXPath() { XPath = "snippet/type", Name = "type", Type = eDataType.DB_String},
              new SelectorXPath() { XPath = "snippet/groupId", Name = "groupId", Type = eDataType.DB_String},

               new SelectorXPath() { XPath = "snippet/thumbnails/default/url", Name = "thumbnailDefaultUrl", Type = eDataType.DB_String, Renderer = ImageColumnRenderer.Global },

            new SelectorXPath() { XPath = "contentDetails/upload/videoId", Name = "uploadVideoId", Type = eDataType.DB_String },

            new SelectorXPath() { XPath = "contentDetails/like/resourceId/kind", Name = "likeResourceKind", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/like/resourceId/videoId", Name = "likeResourceVideoId", Type = eDataType.DB_String },

            new SelectorXPath() { XPath = "contentDetails/favorite/resourceId/kind", Name = "favoriteResourceKind", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/favorite/resourceId/videoId", Name = "favoriteResourceVideoId", Type = eDataType.DB_String },

            new SelectorXPath() { XPath = "contentDetails/comment/resourceId/kind", Name = "commentResourceKind", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/comment/resourceId/videoId", Name = "commentResourceVideoId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/comment/resourceId/channelId", Name = "commentResourceChannelId", Type = eDataType.DB_String },


            new SelectorXPath() { XPath = "contentDetails/subscription/resourceId/kind", Name = "subscriptionResourceKind", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/subscription/resourceId/channelId", Name = "subscriptionResourceChannelId", Type = eDataType.DB_String },

            new SelectorXPath() { XPath = "contentDetails/playlistItem/resourceId/kind", Name = "playlistItemResourceKind", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/playlistItem/resourceId/channelId", Name = "playlistItemResourceChannelId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/playlistItem/playlistId", Name = "playlistId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/playlistItem/playlistItemId", Name = "playlistItemId", Type = eDataType.DB_String },

            new SelectorXPath() { XPath = "contentDetails/recommendation/resourceId/kind", Name = "recommendationResourceKind", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/recommendation/resourceId/videoId", Name = "recommendationResourceVideoId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/recommendation/resourceId/channelId", Name = "recommendationResourceChannelId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/recommendation/reason", Name = "recommendationReason", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/recommendation/seedResourceId/kind", Name = "recommendationSeedResourceKind", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/recommendation/seedResourceId/videoId", Name = "recommendationSeedResourceVideoId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/recommendation/seedResourceId/channelId", Name = "recommendationSeedResourceChannelId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/recommendation/seedResourceId/playlistId", Name = "recommendationSeedResourcePlaylistId", Type = eDataType.DB_String },

            new SelectorXPath() { XPath = "contentDetails/bulletin/resourceId/kind", Name = "bulletinResourceKind", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/bulletin/resourceId/videoId", Name = "bulletinResourceVideoId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/bulletin/resourceId/channelId", Name = "bulletinResourceChannelId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/bulletin/resourceId/playlistId", Name = "bulletinResourcePlaylistId", Type = eDataType.DB_String },

            new SelectorXPath() { XPath = "contentDetails/social/type", Name = "socialType", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/social/resourceId/videoId", Name = "socialResourceVideoId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/social/resourceId/channelId", Name = "socialResourceChannelId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/social/resourceId/playlistId", Name = "socialResourcePlaylistId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/social/author", Name = "socialAuthor", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "contentDetails/social/referenceUrl", Name = "socialReferenceUrl", Type = eDataType.DB_String , Renderer = LinkColumnRenderer.Global },
            new SelectorXPath() { XPath = "contentDetails/social/imageUrl", Name = "socialImageUrl", Type = eDataType.DB_String, Renderer = ImageColumnRenderer.Global },
            
        };

        /// <summary>
        /// Columns for comment thread items. Most fields come from the nested
        /// snippet/topLevelComment/snippet path, while canReply, totalReplyCount and isPublic are
        /// read from the thread's own outer snippet. textDisplay is read twice: once unchanged and
        /// once through the URLEncoded post-processing option, which gives two columns from one
        /// node. canRate is kept as a string.
        /// </summary>
        internal static List<Selector> YT_comments = new List<Selector>()
        {
            new SelectorXPath() { XPath = "id", Name = "id", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/channelId", Name = "channelId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/videoId", Name = "videoId", Type = eDataType.DB_String },

            new SelectorXPath() { XPath = "snippet/topLevelComment/snippet/textDisplay", Name = "textDisplay", Type = eDataType.DB_String },
            new SelectorXPath(SelectorXPath.ePostProcessing.URLEncoded) { XPath = "snippet/topLevelComment/snippet/textDisplay", Name = "textDisplay_urlEncoded", Type = eDataType.DB_String},
            new SelectorXPath() { XPath = "snippet/topLevelComment/snippet/authorDisplayName", Name = "authorDisplayName", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/topLevelComment/snippet/authorProfileImageUrl", Name = "authorProfileImageUrl", Type = eDataType.DB_String, Renderer = ImageColumnRenderer.Global },
            new SelectorXPath() { XPath = "snippet/topLevelComment/snippet/authorChannelUrl", Name = "authorChannelUrl", Type = eDataType.DB_String, Renderer = LinkColumnRenderer.Global},
            new SelectorXPath() { XPath = "snippet/topLevelComment/snippet/authorChannelId/value", Name = "authorChannelId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/topLevelComment/snippet/canRate", Name = "canRate", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/topLevelComment/snippet/viewerRating", Name = "viewerRating", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/topLevelComment/snippet/likeCount", Name = "likeCount", Type = eDataType.DB_Int },
            new SelectorXPath() { XPath = "snippet/topLevelComment/snippet/publishedAt", Name = "publishedAt", Type = eDataType.DB_DateTimeOffset, FormatString = DATE_FORMAT },
            new SelectorXPath() { XPath = "snippet/topLevelComment/snippet/updatedAt", Name = "updatedAt", Type = eDataType.DB_DateTimeOffset, FormatString = DATE_FORMAT },

            new SelectorXPath() { XPath = "snippet/canReply", Name = "canReply", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/totalReplyCount", Name = "totalReplyCount", Type = eDataType.DB_Int },

            new SelectorXPath() { XPath = "snippet/isPublic", Name = "isPublic", Type = eDataType.DB_String },
        };

        /// <summary>
        /// Columns for reply comments. These read the same fields as the top-level comment, but
        /// directly under snippet because there is no thread wrapper here. The list adds parentId,
        /// which links each reply to the comment it answers. It has no channelId column and no
        /// thread-level reply counts.
        /// </summary>
        internal static List<Selector> YT_commentResponses = new List<Selector>()
        {
            new SelectorXPath() { XPath = "id", Name = "id", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/videoId", Name = "videoId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/textDisplay", Name = "textDisplay", Type = eDataType.DB_String },
            new SelectorXPath(SelectorXPath.ePostProcessing.URLEncoded) { XPath = "snippet/textDisplay", Name = "textDisplay_urlEncoded", Type = eDataType.DB_String},
            new SelectorXPath() { XPath = "snippet/parentId", Name = "parentId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/authorDisplayName", Name = "authorDisplayName", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/authorProfileImageUrl", Name = "authorProfileImageUrl", Type = eDataType.DB_String, Renderer = ImageColumnRenderer.Global },
            new SelectorXPath() { XPath = "snippet/authorChannelUrl", Name = "authorChannelUrl", Type = eDataType.DB_String, Renderer = LinkColumnRenderer.Global},
            new SelectorXPath() { XPath = "snippet/authorChannelId/value", Name = "authorChannelId", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/canRate", Name = "canRate", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/viewerRating", Name = "viewerRating", Type = eDataType.DB_String },
            new SelectorXPath() { XPath = "snippet/likeCount", Name = "likeCount", Type = eDataType.DB_Int },
            new SelectorXPath() { XPath = "snippet/publishedAt", Name = "publishedAt", Type = eDataType.DB_DateTimeOffset, FormatString = DATE_FORMAT },
            new SelectorXPath() { XPath = "snippet/updatedAt", Name = "updatedAt", Type = eDataType.DB_DateTimeOffset, FormatString = DATE_FORMAT },
        };

        /// <summary>
        /// Builds a computed column that holds a full URL instead of a bare id, shown through the
        /// link renderer. The column is typed DB_String and is empty whenever the id is absent.
        /// </summary>
        private static Selector buildLinkSelector(string baseUrl, string xpathToAppend, string columnName)
        {
            // The lambda captures baseUrl and xpathToAppend, so each call produces an independent
            // selector bound to its own prefix and path. Both values are fixed when the selector
            // is built.
            return new SelectorFunction()
            {
                Name = columnName,
                GetValue = (n, ns) =>
                {
                    // The XPath is evaluated relative to n, the current item node, so paths like
                    // id/videoId resolve per row. The ns argument is not used here.
                    var id = n.SelectSingleNode(xpathToAppend);
                    // A missing node and an id of only whitespace are treated alike, so the prefix
                    // is never emitted on its own as a broken link.
                    if (id != null && !string.IsNullOrWhiteSpace(id.InnerText))
                    {
                        return baseUrl + id.InnerText;
                    }
                    // An empty string, not null, is returned when there is no usable id, so the
                    // column always receives a string.
                    return string.Empty;
                },
                Renderer = LinkColumnRenderer.Global,
                Type = eDataType.DB_String
            };
        }

        /// <summary>
        /// Maps each table name to its selector list through chained EXT_AddTo calls, and the
        /// chain's result is what gets stored. Because this initializer comes after the lists, they
        /// are already built when it runs; moving it above them would read null fields. Names that
        /// point at one list (the two video-search tables, the three activity tables and the two
        /// comment tables) share the same List instance, so adding or removing a selector changes
        /// every table that uses it.
        /// </summary>
        internal static Dictionary<string, List<Selector>> TableToSelector = new Dictionary<string, List<Selector>>()
            .EXT_AddTo("UserVideos", YT_searchVideos)
            .EXT_AddTo("VideoSearch", YT_searchVideos)
            .EXT_AddTo("ChannelSearch", YT_searchChannels)
            .EXT_AddTo("VideoStatistics", YT_videoStatistics)
            .EXT_AddTo("ChannelStatistics", YT_channelStatistics)
            .EXT_AddTo("HomePageActivities", YT_activities)
            .EXT_AddTo("MyActivities", YT_activities)
            .EXT_AddTo("ChannelActivities", YT_activities)
            .EXT_AddTo("VideoComments", YT_comments)
            .EXT_AddTo("ChannelComments", YT_comments)
            .EXT_AddTo("CommentResponses", YT_commentResponses);
    }
}
