/*
 * Declares fixed selector lists that map each section of a text-analysis result, read as XML, to
 * named and typed fields. Most entries are SelectorXPath objects that pair a relative path such as
 * "emotion/joy" with an output name and an eDataType. A few entries are SelectorFunction objects
 * whose value comes from the listOfElements helper, which joins every matching child into one
 * comma-separated string. Each list is a static field, so all callers share the same instances,
 * built once when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace TextAnalyser_WatsonConnector
{
    /// <summary>
    /// Holds only static lists. readonly stops the fields from being reassigned, but any code in
    /// the assembly can still change the List contents, and that change would affect every later
    /// user.
    /// </summary>
    internal class SELS
    {
        /// <summary>
        /// Category rows hold a text label and a decimal score, both read from direct children of
        /// the node.
        /// </summary>
        internal static readonly List<Selector> Categories = new List<Selector>
        {
            new SelectorXPath() {XPath = "label", Name = "Label", Type = eDataType.TEXT },
            new SelectorXPath() {XPath = "score", Name = "Score", Type = eDataType.DECIMAL }
        };

        /// <summary>
        /// Concept rows; dbpedia_resource is kept as plain text rather than any link type.
        /// </summary>
        internal static readonly List<Selector> Concepts = new List<Selector>
        {
            new SelectorXPath() {XPath = "text", Name = "Text", Type = eDataType.TEXT },
            new SelectorXPath() {XPath = "relevance", Name = "Relevance", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "dbpedia_resource", Name = "Dbpedia_Resource", Type = eDataType.TEXT }
        };

        /// <summary>
        /// Reads the five emotion scores nested under an emotion child. TargetEmotions uses the
        /// same paths with an extra leading Text field.
        /// </summary>
        internal static readonly List<Selector> Emotions = new List<Selector>
        {
            new SelectorXPath() {XPath = "emotion/sadness", Name = "Sadness", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/joy", Name = "Joy", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/fear", Name = "Fear", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/disgust", Name = "Disgust", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/anger", Name = "Anger", Type = eDataType.DECIMAL }
        };

        /// <summary>
        /// Uses the same five emotion paths as Emotions, preceded by the target's own text so each
        /// row names what it scores.
        /// </summary>
        internal static readonly List<Selector> TargetEmotions = new List<Selector>
        {
            new SelectorXPath() {XPath = "text", Name = "Text", Type = eDataType.TEXT },
            new SelectorXPath() {XPath = "emotion/sadness", Name = "Sadness", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/joy", Name = "Joy", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/fear", Name = "Fear", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/disgust", Name = "Disgust", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/anger", Name = "Anger", Type = eDataType.DECIMAL }
        };

        // Some Selectors include XPath strings that need to list several of the same form of element,
        // such as {APIConnectorInterfaces.Tables_and_Data.Sels.SelectorXPath} for <authors/name/>.
        // To do this, we need to use the {SelectorFunction}, and for this we use the function {listOfElements}
        private static Func<System.Xml.XmlNode, System.Xml.XmlNamespaceManager, object> listOfElements(string element) => (n, nsm) =>
        {
            // SelectNodes evaluates the path relative to n, so "authors/name" matches every name
            // under every authors child of the current result node. Only InnerText is kept, which
            // drops any markup inside the matches.
            var elementsInfoFromNode = ((from System.Xml.XmlNode node in n.SelectNodes(element) select node.InnerText).ToArray()); // NodeList --> XML Nodes
            // For example, two matches "A" and "B" give "A, B", and one match gives just its text.
            // No match gives an empty string rather than null.
            return string.Join(", ", elementsInfoFromNode); // Join the XML Nodes categories
        };

        /// <summary>
        /// Entity rows mix single-value paths with Disambiguation_SubType, which can repeat and so
        /// goes through listOfElements. Count is the only INT field here.
        /// </summary>
        internal static readonly List<Selector> Entities = new List<Selector>
        {
            new SelectorXPath() {XPath = "type", Name = "Type", Type = eDataType.TEXT },
            new SelectorXPath() {XPath = "text", Name = "Text", Type = eDataType.TEXT },
            new SelectorXPath() {XPath = "sentiment/score", Name = "Sentiment_Score", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/sadness", Name = "Sadness", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/joy", Name = "Joy", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/fear", Name = "Fear", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/disgust", Name = "Disgust", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/anger", Name = "Anger", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "relevance", Name = "Relevance", Type = eDataType.DECIMAL },

            new SelectorFunction("Disambiguation_SubType") {GetValue = listOfElements("disambiguation/subtype") },
            new SelectorXPath() {XPath = "disambiguation/name", Name = "Disambiguation_Name", Type = eDataType.TEXT },
            new SelectorXPath() {XPath = "disambiguation/dbpedia_resource", Name = "Disambiguation_Dbpedia_Resource", Type = eDataType.TEXT },

            new SelectorXPath() {XPath = "count", Name = "Count", Type = eDataType.INT },
        };

        /// <summary>
        /// Keyword rows; the sentiment score is exposed under the name Sentiment, while Entities
        /// calls the same path Sentiment_Score.
        /// </summary>
        internal static readonly List<Selector> Keywords = new List<Selector>
        {
            new SelectorXPath() {XPath = "text", Name = "Text", Type = eDataType.TEXT },
            new SelectorXPath() {XPath = "sentiment/score", Name = "Sentiment", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "relevance", Name = "Relevance", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/sadness", Name = "Sadness", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/joy", Name = "Joy", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/fear", Name = "Fear", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/disgust", Name = "Disgust", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "emotion/anger", Name = "Anger", Type = eDataType.DECIMAL }           
        };

        /// <summary>
        /// Document-level metadata. publication_date is read as a DATE with the pattern
        /// "yyyy-MM-ddTHH:mm:ss", where T is a literal character between the date and the time.
        /// Feed links and author names can repeat, so both are joined by listOfElements.
        /// </summary>
        internal static readonly List<Selector> Metadata = new List<Selector>
        {
            new SelectorXPath() {XPath = "title", Name = "Title", Type = eDataType.TEXT },
            new SelectorXPath() {XPath = "publication_date", Name = "Publication_Date", Type = eDataType.DATE, FormatString = "yyyy-MM-ddTHH:mm:ss" },
            new SelectorXPath() {XPath = "image", Name = "Image_Url", Type = eDataType.TEXT },
            new SelectorFunction("RSS_or_ATOM_Links") {GetValue = listOfElements("feeds/link") },
            new SelectorFunction("Authors") {GetValue = listOfElements("authors/name") }
        };

        /// <summary>
        /// Semantic-role rows are split into subject, action and object parts. Only the keyword
        /// lists under subject and object repeat, so those two use listOfElements, while the verb
        /// fields are read as single values.
        /// </summary>
        internal static readonly List<Selector> SemanticRoles = new List<Selector>
        {
            new SelectorXPath() {XPath = "sentence", Name = "Sentence", Type = eDataType.TEXT },

            new SelectorXPath() {XPath = "subject/text", Name = "Subject_Text", Type = eDataType.TEXT },
            new SelectorFunction("Subject_Keywords") {GetValue = listOfElements("subject/keywords/text") },

            new SelectorXPath() {XPath = "action/text", Name = "Action_Text", Type = eDataType.TEXT },
            new SelectorXPath() {XPath = "action/verb/tense", Name = "Action_Verb_Tense", Type = eDataType.TEXT },
            new SelectorXPath() {XPath = "action/verb/text", Name = "Action_Verb_Text", Type = eDataType.TEXT },
            new SelectorXPath() {XPath = "action/normalized", Name = "Action_Normalized", Type = eDataType.TEXT },

            new SelectorXPath() {XPath = "object/text", Name = "Object_Text", Type = eDataType.TEXT },
            new SelectorFunction("Object_Keywords") {GetValue = listOfElements("object/keywords/text") }
        };

        /// <summary>
        /// Targeted sentiment; the text path is renamed Target so each row names the phrase its
        /// score and label belong to.
        /// </summary>
        internal static readonly List<Selector> TargetSentiment = new List<Selector>
        {
            new SelectorXPath() {XPath = "text", Name = "Target", Type = eDataType.TEXT },
            new SelectorXPath() {XPath = "score", Name = "Score", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "label", Name = "Label", Type = eDataType.TEXT }
        };

        /// <summary>
        /// Whole-document sentiment uses the same score and label paths as TargetSentiment, without
        /// a target column.
        /// </summary>
        internal static readonly List<Selector> Sentiment = new List<Selector>
        {
            new SelectorXPath() {XPath = "score", Name = "Score", Type = eDataType.DECIMAL },
            new SelectorXPath() {XPath = "label", Name = "Label", Type = eDataType.TEXT }
        };
    }
}
