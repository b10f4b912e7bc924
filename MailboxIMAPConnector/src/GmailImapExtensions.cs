/*
 * Pulls Gmail-specific values out of raw IMAP response text. It finds " (TAG " and returns
 * everything after it, with trailing ')' removed. ParseValues also splits a list into a
 * comma-joined string.
 */
using System;
using System.Collections.Generic;

namespace MailboxIMAPConnector
{
    public class GmailImapExtensions
    {
        public string ParseSingleValue(string tag, string input)
        {
            // For example, "x (X-GM-MSGID 42)" with tag X-GM-MSGID gives "42".
            return Parse($" ({tag} ", input);
        }

        public string ParseValues(string tag, string input)
        {
            var label = Parse($" ({tag} (", input);

            if (label.Length == 0)
            {
                return string.Empty;
            }

            var keywords = label.Split(new [] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            var result = new List<string>();
            foreach (var keyword in keywords)
            {
                // Strips quotes and halves doubled backslashes. For example, ("\\Inbox" Work))
                // becomes "\Inbox,Work".
                var t = keyword.Trim(new char[] { '\"' }).Replace("\\\\", "\\");
                result.Add(t);
            }

            return string.Join(",", result);
        }

        private static string Parse(string searchExpression, string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            var labelIndex = input.IndexOf(searchExpression);

            if (labelIndex < 0)
            {
                return string.Empty;
            }

            var start = labelIndex + searchExpression.Length;

            // The result is the whole rest of the input, not only this tag's value, with every
            // trailing ')' removed.
            return input.Substring(start).TrimEnd(new char[] { ')' });
        }
    }
}
