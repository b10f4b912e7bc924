/*
 * Holds one survey question and the answer choices and rows added to it, and matches the ids in a
 * response against them. Callers fill the two lists through the Add methods before any lookup,
 * because FindSubQuestion and FindAnswer search the lists at the moment they are called. Both
 * lookups branch on Family. Families the code does not handle get an ("N/A", "N/A") placeholder or
 * a choice built from the row id and text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SurveyMonkeyConnector.Helpers.GetResponses
{
    class RQuestion
    {
        public readonly string Id;
        public readonly string Family;
        public readonly string Text;

        /// <summary>
        /// Searched by id in both lookups. Duplicate ids make SingleOrDefault throw instead of
        /// returning a match.
        /// </summary>
        private readonly List<RAnswerChoice> _answerChoices = new List<RAnswerChoice>();
        private readonly List<RAnswerRow> _answerRows = new List<RAnswerRow>();

        public RQuestion(string id, string family, string text)
        {
            Id = id;
            Family = family;
            Text = text;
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
        /// Turns the ids in a response into an RSubQuestion, using ("N/A", "N/A") when the family
        /// has no sub question or no match applies.
        /// </summary>
        public RSubQuestion FindSubQuestion(string answerChoiceId, string answerRowId)
        {
            switch (Family)
            {
                case "multiple_choice":
                case "single_choice":
                    return new RSubQuestion("N/A", "N/A");

                case "matrix":
                    // A matrix with no rows, or a response with both ids empty, gets the
                    // placeholder instead of an exception.
                    if (_answerRows.Count == 0 || (string.IsNullOrEmpty(answerRowId) && string.IsNullOrEmpty(answerChoiceId)))
                    {
                        return new RSubQuestion("N/A", "N/A");
                    }
                    var subQuestion = _answerRows.SingleOrDefault(a => a.Id == answerRowId);
                    if (subQuestion != null)
                    {
                        return new RSubQuestion(subQuestion.Id, subQuestion.Text);
                    }
                    // Reached only for a matrix that has rows, where the row id matches none of
                    // them. For example, row id "7" against rows "5" and "6" throws here.
                    throw new Exception($"Could not locate sub question for answerChoideId={answerChoiceId}, answerRowId={answerRowId}");
                case "open_ended":
                    // Open-ended and demographic questions look up the row id among the answer
                    // choices, not among the rows.
                    var answerChoice = _answerChoices.SingleOrDefault(a => a.Id == answerRowId);
                    if (answerChoice != null)
                    {
                        return new RSubQuestion(answerChoice.Id, answerChoice.TextOrWeight);
                    }
                    return new RSubQuestion("N/A", "N/A");

                case "demographic":
                    var demographicAnswerChoice = _answerChoices.SingleOrDefault(a => a.Id == answerRowId);
                    if (demographicAnswerChoice != null)
                    {
                        return new RSubQuestion(demographicAnswerChoice.Id, demographicAnswerChoice.TextOrWeight);
                    }
                    return new RSubQuestion("N/A", "N/A");

                default:
                    return new RSubQuestion("N/A", "N/A");
            }
        }

        /// <summary>
        /// Open-ended, unhandled and unmatched single or multiple choice answers get a new choice
        /// built from the row id and the text. Only a matrix can reach the fallbacks after the
        /// switch.
        /// </summary>
        public RAnswerChoice FindAnswer(string answerChoiceId, string answerRowId, string text)
        {
            switch (Family)
            {
                case "multiple_choice":
                case "single_choice":
                    var answerChoice = _answerChoices.SingleOrDefault(a => a.Id == answerChoiceId);
                    if (answerChoice != null)
                    {
                        return answerChoice;
                    }
                    return new RAnswerChoice(answerRowId, text);
                case "matrix":
                    var matrixChoice = _answerChoices.SingleOrDefault(a => a.Id == answerChoiceId);
                    if (matrixChoice != null)
                    {
                        return matrixChoice;
                    }
                    // Leaves the switch only when a matrix answerChoiceId matches no choice. Every
                    // other case returns inside the switch.
                    break;
                case "open_ended":
                    return new RAnswerChoice(answerRowId, text);
                default:
                    return new RAnswerChoice(answerRowId, text);
            }

            // look for answer in list of choices, maybe the answerChoiceId is instead stored in the answerRowId...
            var tryChoiceById = _answerChoices.SingleOrDefault(ac => ac.Id == answerRowId);
            if (tryChoiceById != null)
            {
                return tryChoiceById;
            }

            // last try is to use the free-form text which is only supplied if
            // the answer choice is allowed to add an "other" custom answer
            if (!string.IsNullOrEmpty(text))
            {
                return new RAnswerChoice(answerRowId, text);
            }

            // Reached only for a matrix answer where neither id matches a choice and the text is
            // empty.
            throw new APIConnectorInterfaces.Exceptions.APIConnectorException("Could not find answerChoice", this);
        }
    }
}
