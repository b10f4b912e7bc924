using System;
using System.Collections.Generic;
using System.Linq;

namespace SurveyMonkeyConnector.Helpers.GetResponses
{
    /// <summary>
    /// Holds one question's choices and matrix rows, used to turn an answer's ids or text back into
    /// readable text.
    /// </summary>
    class RQuestion
    {
        public readonly string Id;
        public readonly string Family;
        public readonly string Text;

        private List<RAnswerChoice> _answerChoices;
        private List<RAnswerRow> _answerRows;

        public RQuestion(string id, string family, string text)
        {
            Id = id;
            Family = family;
            Text = text;
            _answerChoices = new List<RAnswerChoice>();
            _answerRows = new List<RAnswerRow>();
        }

        public void AddAnswerChoice(RAnswerChoice answerChoice)
        {
            _answerChoices.Add(answerChoice);
        }

        public void AddAnswerRow(RAnswerRow answerRow)
        {
            _answerRows.Add(answerRow);
        }

        /// <summary>
        /// Matrix answers use the row's text as the sub-question. Otherwise the question text
        /// itself is used, so non-matrix answers repeat the heading.
        /// </summary>
        public RSubQuestion FindSubQuestion(string answerChoiceId, string answerRowId)
        {
            // if matrix row
            if (!string.IsNullOrEmpty(answerRowId))
            {
                var foundRow = _answerRows.Single(x => x.Id == answerRowId);
                return new RSubQuestion(id:answerRowId, text:foundRow.Text);
            }
            else
            {
                return new RSubQuestion(id:answerChoiceId, text:Text);
            }
        }

        public RAnswerChoice FindAnswer(string answerChoiceId, string answerRowId, string choiceText)
        {
            // if matrix row
            if (!string.IsNullOrEmpty(answerRowId))
            {
                // Single throws if the choice id is absent or duplicated among the choices.
                var foundChoice = _answerChoices.Single(x => x.Id == answerChoiceId);
                return new RAnswerChoice(choiceId:answerChoiceId, text:foundChoice.TextOrWeight);
            }
            else
            {
                 // For Single and Multi-Menu answers, the text is contained inside the weight node as text() child and is surrounded within &lt; and &gt;
                // so need to escape when search is applied.
                var escapedChoiceText = System.Security.SecurityElement.Escape(choiceText);

                // The text is escaped before comparing, so "a<b" matches a stored "a&lt;b". Zero
                // matches, or two choices with the same text, make Single throw.
                var foundChoice = _answerChoices.Single(x => x.TextOrWeight == escapedChoiceText);
                return new RAnswerChoice(choiceId:foundChoice.Id, text:foundChoice.TextOrWeight);
            }
        }
    }
}
