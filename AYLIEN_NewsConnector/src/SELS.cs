/*
 * Static column definitions for news query results: each list maps relative XPath expressions to a
 * named, typed output column. The four lists cover full articles, single stories, time series and
 * trends. Each list is a static field built once when the class is first used and shared by every
 * caller, so any change to a list or its selectors is seen by all later reads. The date columns in
 * every list share one format constant.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

using APIConnectorInterfaces.Tables_and_Data.Sels;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Rendering;
using AYLIEN_NewsConnector;

namespace AYLIEN_NewsConnector
{
    class SELS
    {
        /// <summary>
        /// Format passed to every TIMESTAMP column. It describes text such as 2021-03-05T14:07:09Z:
        /// four-digit year, month, day, a literal T, a 24-hour time, then Z. Changing it changes
        /// every list at once.
        /// </summary>
        const String DATE_FORMAT = "yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>
        /// Columns for the full article listing. None of the XPaths starts with a slash, so each is
        /// resolved relative to the node the selector is applied to. For example,
        /// source/locations/country reads a child of source, not the document root. The count
        /// fields (characters, words, sentences, paragraphs) are typed Alphanumeric, while the two
        /// sentiment scores are Real. Keywords and hashtags come from
        /// SelectorCreator.ConcatenateToCsv, with the source field and the column name given as the
        /// same string.
        /// </summary>
        internal static List<Selector> News = new List<Selector>
        {
            new SelectorXPath(null) { XPath = "id", Name = "id", Type = eDataType.Alphanumeric },
            new SelectorXPath(null) { XPath = "title", Name = "title", Type = eDataType.String },
            new SelectorXPath(null) { XPath = "source/id", Name = "source_id", Type = eDataType.Alphanumeric },
            new SelectorXPath(null) { XPath = "source/name", Name = "source_name", Type = eDataType.String },
            new SelectorXPath(null) { XPath = "source/domain", Name = "source_domain", Type = eDataType.String },
            new SelectorXPath(null) { XPath = "source/locations/country", Name = "location_country", Type = eDataType.String },
            new SelectorXPath(null) { XPath = "source/scopes/country", Name = "scope_country", Type = eDataType.String },
            new SelectorXPath(null) { XPath = "source/scopes/level", Name = "scope_level", Type = eDataType.String },
            new SelectorXPath(null) { XPath = "author/id", Name = "author_id", Type = eDataType.Alphanumeric },
            new SelectorXPath(null) { XPath = "author/name", Name = "author_name", Type = eDataType.String },
            SelectorCreator.ConcatenateToCsv("keywords", "keywords", eDataType.String),
            SelectorCreator.ConcatenateToCsv("hashtags", "hashtags", eDataType.String),
            new SelectorXPath(null) { XPath = "characters_count", Name = "charactersCount", Type = eDataType.Alphanumeric },
            new SelectorXPath(null) { XPath = "words_count", Name = "wordsCount", Type = eDataType.Alphanumeric },
            new SelectorXPath(null) { XPath = "sentences_count", Name = "sentencesCount", Type = eDataType.Alphanumeric },
            new SelectorXPath(null) { XPath = "paragraphs_count", Name = "paragraphsCount", Type = eDataType.Alphanumeric },
            new SelectorXPath(null) { XPath = "sentiment/title/polarity", Name = "sentiment_title_polarity", Type = eDataType.String },
            new SelectorXPath(null) { XPath = "sentiment/title/score", Name = "sentiment_title_score", Type = eDataType.Real },
            new SelectorXPath(null) { XPath = "sentiment/body/polarity", Name = "sentiment_body_polarity", Type = eDataType.String },
            new SelectorXPath(null) { XPath = "sentiment/body/score", Name = "sentiment_body_score", Type = eDataType.Real },
            new SelectorXPath(null) { XPath = "language", Name = "language", Type = eDataType.String },
            new SelectorXPath(null) {XPath = "published_at", Name = "publishedAt", Type = eDataType.TIMESTAMP, FormatString= DATE_FORMAT},
            new SelectorXPath(null) { XPath = "links/permalink", Name = "permalink", Renderer = LinkColumnRenderer.Global, Type = eDataType.String },
        };

        /// <summary>
        /// A smaller column set than News. It adds body, but leaves out source, keyword, count and
        /// sentiment fields. It keeps the same column names for the fields the two lists share,
        /// such as publishedAt and permalink.
        /// </summary>
        internal static List<Selector> NewsStory = new List<Selector>
        {
            new SelectorXPath(null) { XPath = "id", Name = "id", Type = eDataType.Alphanumeric },
            new SelectorXPath(null) { XPath = "title", Name = "title", Type = eDataType.String },
            new SelectorXPath(null) { XPath = "body", Name = "body", Type = eDataType.String },
            new SelectorXPath(null) { XPath = "author/id", Name = "author_id", Type = eDataType.Alphanumeric },
            new SelectorXPath(null) { XPath = "author/name", Name = "author_name", Type = eDataType.String },
            new SelectorXPath(null) { XPath = "language", Name = "language", Type = eDataType.String },
            new SelectorXPath(null) {XPath = "published_at", Name = "publishedAt", Type = eDataType.TIMESTAMP, FormatString = DATE_FORMAT},
            new SelectorXPath(null) { XPath = "links/permalink", Name = "permalink", Renderer = LinkColumnRenderer.Global, Type = eDataType.String },
        };

        /// <summary>
        /// Two columns per time series point: the timestamp, parsed with DATE_FORMAT, and its
        /// count. The count is typed Alphanumeric, as in News.
        /// </summary>
        internal static List<Selector> NewsTimeSeries = new List<Selector>
        {
            new SelectorXPath(null) {XPath = "published_at", Name = "publishedAt", Type = eDataType.TIMESTAMP, FormatString=DATE_FORMAT},
            new SelectorXPath(null) { XPath = "count", Name = "count", Type = eDataType.Alphanumeric },
        };

        /// <summary>
        /// Two columns per trend entry: the trend value as text and its count, typed Alphanumeric.
        /// </summary>
        internal static List<Selector> NewsTrends = new List<Selector>
        {
            new SelectorXPath(null) { XPath = "value", Name = "value", Type = eDataType.String },
            new SelectorXPath(null) { XPath = "count", Name = "count", Type = eDataType.Alphanumeric },
        };
    }
}
