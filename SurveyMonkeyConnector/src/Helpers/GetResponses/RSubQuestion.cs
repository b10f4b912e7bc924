/*
 * Read-only id and text pair returned by RQuestion.FindSubQuestion: a matrix row's id and text, or
 * else the choice id with the question heading.
 */
namespace SurveyMonkeyConnector.Helpers.GetResponses
{
    class RSubQuestion
    {
        private readonly string _id;
        private readonly string _text;

        public string Id
        {
            get { return _id; }
        }

        public string Text
        {
            get { return _text; }
        }

        public RSubQuestion(string id, string text)
        {
            _id = id;
            _text = text;
        }
    }
}
