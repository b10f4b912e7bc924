/*
 * Exposes two regular-expression tables to the connector framework: one lists captured matches in
 * a supplied text, the other replaces every match. PopulateTableSet builds three parameter objects
 * and registers them with two table definitions. onRequestTable later reads their current values,
 * compiles the pattern case-insensitively and writes one DataTable back through the request. The
 * parameter fields are shared between these two methods, so the table set must be populated before
 * a request is served.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Exceptions;

namespace TextAnalyser_RegExConnector
{
    public class TextAnalyser_RegExConnector : APIConnectorBase
    {
        /// <summary>
        /// Created in PopulateTableSet and read back in onRequestTable, so both methods work on the
        /// same parameter objects.
        /// </summary>
        ParameterSimple pText;
        ParameterSimple pRegEx;
        ParameterSimple pReplaceText;



        public override string Name { get { return "Garvovex RegEx Connector"; } }

        public override string HelpUrl
        {
            get
            {
                return ConvertHelpIdToURL("helpid:Text_analyser_connector");
            }
        }

        protected override void PopulateTableSet(TableSet ts)
        {
            pText = new ParameterSimple("text");
            pText.Label = "Message";
            pText.Type = eInputParameterType.STRING;
            pText.UiType = eParameterExUIType.MULTILINE;

            pRegEx = new ParameterSimple("regEx");
            pRegEx.Label = "Regular Expression";
            pRegEx.Notes = @"Use brackets (..) to capture a match. e.g. (\d+) should find any integers with one or more digit" +
                    ", 'left (.*) right' should capture any text between the words left and right.";
            pRegEx.Type = eInputParameterType.STRING;
            pRegEx.ParameterMode = eInputParameterMode.SINGLE;

            pReplaceText = new ParameterSimple("replaceText");
            pReplaceText.Label = "Replace Text";
            pReplaceText.Notes = @"Text to replace for any/all matches.";
            pReplaceText.Type = eInputParameterType.STRING;
            pReplaceText.ParameterMode = eInputParameterMode.SINGLE;

            // SimpleMatch requires only the text and the pattern; the replacement parameter plays
            // no part in it.
            ts.AddTableDefinition("SimpleMatch").AddParameterSets(
                ParameterSetCreator.Required(pText,pRegEx)
                ).Notes = "Use a simple expression like '.*(matchString).*' to find matches in the supplied text. This currently performs a case insensitive find." +
                "<br /<br />You can see an example <a href='" + HelpUrl + "' target='_blank'>here</a>.";

            // Replace adds the replacement as an optional set, so a request may leave it out.
            ts.AddTableDefinition("Replace").AddParameterSets(
                ParameterSetCreator.Required(pText, pRegEx),
                ParameterSetCreator.Optional(pReplaceText)
                ).Notes = "Use a simple expression like '.*(matchString).*' to find and replace matches in the supplied text. This currently performs a case insensitive find.";
        }

        public override void onRequestTable(RequestPackage r)
        {
            string tableDefinition = r.TableName;

            string text = String.Empty;
            string regex = String.Empty;
            string replace = String.Empty;

            // The current values are copied into locals inside the callback that the framework
            // runs while validating, and all later steps work only on those copies.
            tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
            {
                text = pText.CurrentValue;
                regex = pRegEx.CurrentValue;

                replace = pReplaceText.CurrentValue;
                // A missing replacement becomes empty, so Replace then deletes each match: pattern
                // "\d+" on "a12b3" gives "ab".
                if (replace == null) replace = "";
            });

            // Both tables share this case-insensitive regex, and an invalid pattern throws here
            // before any table is chosen.
            Regex regexer = new Regex(regex, RegexOptions.IgnoreCase);

            switch (tableDefinition)
            {
                case "SimpleMatch":
                    MatchCollection matches = regexer.Matches(text);

                    using (DataTable dtMatch = DataHelper.CreateEmptyDataTable("Match", "Index","Length"))
                    {
                        foreach (Match match in matches)
                        {
                            // Only the first capturing group is reported. With pattern "(\d+)" on
                            // "a12b3" the rows are ("12", 1, 2) and ("3", 4, 1); a pattern without
                            // brackets yields an empty value.
                            Group capturedValue = match.Groups[1];

                            dtMatch.Rows.Add(capturedValue.Value, capturedValue.Index, capturedValue.Length);
                        }
                        r.Write(dtMatch);
                    }
                    break;

                case "Replace":
                    // Every match is replaced, and the replacement may refer to groups with
                    // $1-style references.
                    string result = regexer.Replace(text, replace);

                    // The result is one row with one column holding the whole rewritten text.
                    using (DataTable dtResult = DataHelper.CreateEmptyDataTable("Result"))
                    {
                        dtResult.Rows.Add(result);
                        r.Write(dtResult);
                    }
                    break;

                default:
                    // Any table name other than the two registered ones is rejected.
                    throw new APIConnectorUnsupportedTableException(this, tableDefinition);
            }
        }

        public override ePriceBand GetPriceBand()
        {
            // The same price band is reported for both tables.
            return ePriceBand.PRICE_BAND_D;
        }
    }
}
