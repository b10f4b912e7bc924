/*
 * Holds one matrix-question row as an id and text, read from a survey-details XML node (a missing
 * id or text node throws) or passed in directly.
 */
using System.Xml;

namespace SurveyMonkeyConnector.Helpers.GetResponses
{
    class RAnswerRow
    {
        public readonly string Id;
        public readonly string Text;

        public RAnswerRow(XmlNode choiceNode)
        {
            Id = choiceNode.GetString("id");
            var text = choiceNode.GetString("text");
            Text = text;
        }

        public RAnswerRow(string choiceId, string text)
        {
            Id = choiceId;
            Text = text;
        }
    }
}
