/*
 * Holds static selector lists, one for each analysis call made through the generic table builder
 * in the connector. Each list names the output columns and the path used to read each one from a
 * matched response node. Every list starts with status and statusInfo. When a call does not return
 * OK, the connector looks for those two names to build its error row. Where a selector takes two
 * arguments, the first is the Name the connector matches on and the second is the path to read,
 * which is needed for nested or hyphenated elements.
 */
using System.Collections.Generic;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace TextAnalyser_AlchemyConnector
{
    class SELS
    {
        /// <summary>
        /// Used for the KeywordsWithSentiment table and applied to each //keywords/keyword node, so
        /// sentiment type and score come from the sentiment child of each keyword.
        /// </summary>
        internal static List<Selector> Alchemy_SentimentWithKeywords = new List<Selector> {
            new SelectorXPath("status"),
            new SelectorXPath("statusInfo"),
            new SelectorXPath("text"),
            new SelectorXPath("relevance"),
            new SelectorXPath("sentiment_type","sentiment/type"),
            new SelectorXPath("sentiment_score","sentiment/score"),
        };

        /// <summary>
        /// Applied to the single results node. The hyphenated element names are mapped to
        /// underscore column names.
        /// </summary>
        internal static List<Selector> Alchemy_Language = new List<Selector>
        {
            new SelectorXPath("status"),
            new SelectorXPath("statusInfo"),

            new SelectorXPath("language"),
            new SelectorXPath("iso_639_1","iso-639-1"),
            new SelectorXPath("iso_639_2", "iso-639-2"),
            new SelectorXPath("iso_639_3", "iso-639-3"),
            new SelectorXPath("ethnologue"),
            new SelectorXPath("native_speakers","native-speakers"),
            new SelectorXPath("wikipedia"),  
            
        };

        /// <summary>
        /// Applied to the single results node, so the Category table has one row.
        /// </summary>
        internal static List<Selector> Alchemy_Category = new List<Selector>
        {
            new SelectorXPath("status"),
            new SelectorXPath("statusInfo"),
            new SelectorXPath("url"),
            new SelectorXPath("category"),
            new SelectorXPath("language"),
            new SelectorXPath("score")
        };

        /// <summary>
        /// Used for the plain Keywords table, where sentiment is turned off in the request, so only
        /// text and relevance are read for each keyword node.
        /// </summary>
        internal static List<Selector> Alchemy_Keywords = new List<Selector>
        {
            new SelectorXPath("status"),
            new SelectorXPath("statusInfo"),
            new SelectorXPath("text"),
            new SelectorXPath("relevance")
        };
        /// <summary>
        /// Applied to each //concepts/concept node. The columns after relevance read linked-data
        /// references that may be missing for a given concept.
        /// </summary>
        internal static List<Selector> Alchemy_Concepts = new List<Selector>
        {
            new SelectorXPath("status"),
            new SelectorXPath("statusInfo"),
            new SelectorXPath("text"),
            new SelectorXPath("relevance"),
            new SelectorXPath("website"),
            new SelectorXPath("dbpedia"),
            new SelectorXPath("yago"),
            new SelectorXPath("opencyc"),
            new SelectorXPath("freebase"),
            new SelectorXPath("ciaFactbook"),
            new SelectorXPath("census"),
            new SelectorXPath("geonames"),
            new SelectorXPath("crunchbase"),
            new SelectorXPath("semanticCrunchbase"),
        };


/// <summary>
/// Applied to the results node. Each emotion score is read from the docEmotions child.
/// </summary>
internal static List<Selector> Alchemy_EMOTION = new List<Selector>
        {
            new SelectorXPath("status"),
            new SelectorXPath("statusInfo"),
            new SelectorXPath("language"),
            new SelectorXPath("anger", "docEmotions/anger"),
            new SelectorXPath("disgust", "docEmotions/disgust"),
            new SelectorXPath("fear", "docEmotions/fear"),
            new SelectorXPath("joy", "docEmotions/joy"),
            new SelectorXPath("sadness", "docEmotions/sadness")
              
        };

    }
}
