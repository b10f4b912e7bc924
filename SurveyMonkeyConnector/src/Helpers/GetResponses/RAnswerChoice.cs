using System.Xml;

namespace SurveyMonkeyConnector.Helpers.GetResponses
{
    class RAnswerChoice
    {
        public readonly string Id;
        public readonly string TextOrWeight;   // Counter-intuitively, the text is contained within a weight node for Single and Multi-Menu answers

        public RAnswerChoice(XmlNode choiceNode)
        {
            Id = choiceNode.GetString("id");
            var text = choiceNode.GetString("text");
            // Empty text falls back to weight, and weight is then required, so a choice with
            // neither throws.
            if (string.IsNullOrEmpty(text))
                text = choiceNode.GetString("weight");
            TextOrWeight = text;
        }

        public RAnswerChoice(string choiceId, string text)
        {
            Id = choiceId;
            TextOrWeight = text;
        }
    }
}
