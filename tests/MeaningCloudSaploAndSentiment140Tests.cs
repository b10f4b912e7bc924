/*
 * Runs three text analyser connectors over HTTP through the proxy set in the constructor, checking
 * authentication, sentiment scores, batch rows, parameter limits and error reporting. Rows runs a
 * table as JSON and can add batch rows, each given as a query string. The Saplo test is one chain:
 * each step uses the collection, text, group and model ids that earlier steps created or returned.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using APIConnectorEngine.Dalnebex;
using APIConnectorEngine.Dalnebex.WebServer;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    /// <summary>
    /// The MeaningCloud, Saplo and Sentiment140 text analysers, answered by their stand-ins in
    /// stubs/WebApis through the program's proxy setting.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class MeaningCloudSaploAndSentiment140Tests
    {
        public MeaningCloudSaploAndSentiment140Tests()
        {
            // WEBAPIS_PROXY overrides the fixed local proxy address used when the variable is
            // unset.
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        private static JArray Rows(IAPIConnector conn, string table, string query, params string[] batchRows)
        {
            // Without batch rows, null is passed and the table runs once on the query. Otherwise
            // each row string is parsed into its own parameter set.
            return JArray.Parse(Run(conn, table, query, eResponseFormat.Json, batchRows.Length > 0 ? batchRows.Select(row => Web.ParseQueryString(row, false)).ToList() : null));
        }

        /// <summary>
        /// This overload reads a column from rows already parsed, next to the imported Column that
        /// runs the table itself.
        /// </summary>
        private static string[] Column(JArray rows, string column) => rows.Select(row => (string)row[column]).ToArray();

        [Fact]
        public void MeaningCloudScoresTheTextWithTheKeyGiven()
        {
            var mc = Load("TextAnalyser_MeaningCloudConnector");
            Assert.Equal(new[] { "true" }, Column(Rows(mc, "CanAuthenticate", "APIKey=mc-key-1"), "authenticated"));
            const string text = "I love this great phone, but the battery is bad.";
            // The text is escaped so that its commas and spaces survive the query string. Its
            // length, 48, comes back in the length column.
            var row = Rows(mc, "Sentiment", "APIKey=mc-key-1&requestsPerSecond=5&text=" + Uri.EscapeDataString(text)).Single();
            Assert.Equal(new[] { "OK", "general_en", "P", "DISAGREEMENT", "SUBJECTIVE", "50", text.Length.ToString() },
                new[] { "status", "model", "score_tag", "agreement", "subjectivity", "confidence", "length" }.Select(c => (string)row[c]));

            row = Rows(mc, "Sentiment", "APIKey=not-a-key&text=good").Single();
            // A rejected key gives a row with status Error and the service's message, not an
            // exception.
            Assert.Equal(("Error", "Error in response: Operation denied (code=100)"), ((string)row["status"], (string)row["status_info"]));
        }

        [Fact]
        public void Sentiment140ClassifiesEachTextInItsLanguage()
        {
            var s140 = Load("TextAnalyser_Sentiment140Connector");
            // This connector needs no key, so an empty query authenticates.
            Assert.Equal(new[] { "true" }, Column(Rows(s140, "CanAuthenticate", ""), "authenticated"));
            var row = Rows(s140, "Sentiment", "text=I love this film&query=film").Single();
            Assert.Equal(new[] { "OK", "I love this film", "1" }, new[] { "status", "text", "score" }.Select(c => (string)row[c]));
            Assert.Equal(new[] { "-1" }, Column(Rows(s140, "Sentiment", "Language=auto&text=odio la lluvia"), "score"));
            // Although the text begins with "Good", it names the query phrase, and the score is 0.
            Assert.Equal(new[] { "0" }, Column(Rows(s140, "Sentiment", "text=Good Charlotte played tonight&query=good charlotte"), "score"));
            // The base query sets text and Language for the batch. Each row brings its own rowKey
            // and text, and the second row also brings a query. The rowKey in each result row maps
            // it back to its input.
            var batch = Rows(s140, "Sentiment", "text=rows&Language=es", "rowKey=r1&text=un día genial", "rowKey=r2&text=odio el tráfico&query=tráfico");
            Assert.Equal(new[] { "r1:1", "r2:-1" }, batch.Select(row => row["rowKey"] + ":" + row["score"]));

            // A text of 1001 characters is refused before any call, and ParameterKey names the
            // offending parameter.
            Assert.Equal("text", Assert.Throws<APIConnectorInvalidParameterException>(() => Rows(s140, "Sentiment", "text=" + new string('a', 1001))).ParameterKey);
        }

        [Fact]
        public void SaploKeepsTheCollectionsTextsAndGroupsItsCallsMake()
        {
            var saplo = Load("TextAnalyser_SaploConnector");
            const string keys = "Saplo_APIKey=saplo-key-1&Saplo_SecretKeyEncrypted=saplo-secret-1&";
            // This helper adds the keys, requires exactly one row and returns one column from it.
            Func<string, string, string, string> one = (table, query, column) => (string)Rows(saplo, table, keys + query).Single()[column];
            Assert.Equal("4711", one("Account", "", "account_id"));
            var c = "Saplo_collection_id=" + one("CreateCollection", "Saplo_Name=News&Saplo_language=en", "collection_id") + "&";
            // Text ids are given in order of adding within the collection: 1, 2, 3.
            Assert.Equal("1", one("AddText", c + "text=Ericsson had a great year in Stockholm. Volvo fell.", "text_id"));
            Assert.Equal("2", one("AddText", c + "text=Ericsson and Spotify had a strong year in Stockholm.&Saplo_ext_text_id=news-2", "text_id"));
            Assert.Equal("3", one("AddText", c + "text=Rain fell on Paris.", "text_id"));
            Assert.Equal("Ericsson and Spotify had a strong year in Stockholm.", one("TextGet", c + "Saplo_ext_text_id=news-2", "headline"));
            // The tags come back in this order for the first text.
            Assert.Equal(new[] { "Ericsson", "Stockholm", "Volvo" }, Column(Rows(saplo, "EntityTags", keys + c + "Saplo_text_id=1"), "tag"));

            var g = "Saplo_group_id=" + one("CreateGroup", "Saplo_Name=Tech&Saplo_language=en", "group_id") + "&";
            Assert.Equal("true", one("AddTextToGroup", g + c + "Saplo_text_id=1", "success"));
            Assert.Contains("Tech", Column(Rows(saplo, "ListGroups", keys), "name"));
            Assert.Equal("0.6", one("TextRelatedGroups", c + "Saplo_text_id=2", "relevance"));
            // Asking by text_id or by the external id news-2 gives the same related texts.
            Assert.Equal(new[] { "2", "3" }, Column(Rows(saplo, "CollectionRelatedGroups", keys + c + "Saplo_text_id=1"), "text_id"));
            Assert.Equal(new[] { "2", "3" }, Column(Rows(saplo, "CollectionRelatedGroups", keys + c + "Saplo_ext_text_id=news-2"), "text_id"));
            // An unknown collection throws, and the service's code is kept in APIErrorCode.
            Assert.Equal("1101", Assert.Throws<APIConnectorException>(() => Rows(saplo, "CollectionRelatedGroups", keys + "Saplo_collection_id=99&Saplo_text_id=1")).APIErrorCode);

            var model = c + "Saplo_model_id=1&";
            Assert.Equal("negative", one("TextPredict", model + "Saplo_text_id=1&Saplo_target_word=volvo", "value"));
            Assert.Equal(new[] { "1", "-1" }, Column(Rows(saplo, "CollectionPredict", keys + model + "Saplo_text_id=2"), "value_numeric"));
            // An unknown model is also thrown, with its own code.
            Assert.Equal("1501", Assert.Throws<APIConnectorException>(() => Rows(saplo, "CollectionPredict", keys + c + "Saplo_model_id=99")).APIErrorCode);

            // Each batch row carries its own collection id, and the ids continue at 4 and 5. Row a
            // has no external id, so its ext_text_id is empty.
            var added = Rows(saplo, "AddText", keys + c + "text=rows", "rowKey=a&text=Volvo rose.&" + c, "rowKey=b&text=IKEA won.&Saplo_ext_text_id=n5&" + c);
            Assert.Equal(new[] { "a:4:", "b:5:n5" }, added.Select(row => row["rowKey"] + ":" + row["text_id"] + ":" + row["ext_text_id"]));

            Assert.Equal("true", one("DeleteGroup", g, "success"));
            Assert.Equal("true", one("EmptyCollection", c, "success"));
            // After EmptyCollection the collection is still listed; only DeleteCollection removes
            // it.
            Assert.Contains("News", Column(Rows(saplo, "ListCollections", keys), "name"));
            Assert.Equal("true", one("DeleteCollection", c, "success"));

            // The token cached for the first key and secret is not lent to another secret.
            Assert.StartsWith("Error returned when establishing access token", Assert.Throws<APIConnectorException>(() =>
                Rows(saplo, "Account", "Saplo_APIKey=saplo-key-1&Saplo_SecretKeyEncrypted=wrong")).Message);
        }
    }
}
