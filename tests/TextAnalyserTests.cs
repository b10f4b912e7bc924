/*
 * Runs the text-analysis and news connectors end to end against locally served web APIs and checks
 * the rows their tables return. Each test loads one connector by id, builds flat query strings of
 * credentials plus table parameters, and reads results back through the helpers shared with
 * WebServiceConnectorTests. Rows parses a JSON response into objects when several fields must be
 * checked together. Every test also checks that a bad parameter raises an invalid-parameter
 * exception carrying that parameter's key.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using APIConnectorEngine.Dalnebex;
using APIConnectorEngine.Dalnebex.WebServer;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorWeb.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    /// <summary>
    /// The text-analysis and news connectors, answered by their stand-ins in stubs/WebApis.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class TextAnalyserTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this runs before each one.
        /// Injected.GlobalSettingsMgr is a static setting, and sharing WebServiceConnectorTests'
        /// collection keeps xUnit from running these classes in parallel while they overwrite it.
        /// The proxy comes from WEBAPIS_PROXY, with a fixed local default when that variable is
        /// unset.
        /// </summary>
        public TextAnalyserTests()
        {
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        /// <summary>
        /// Asks Run for JSON and parses the whole answer as a JSON array of row objects. The
        /// optional batch is passed straight to Run, so one call can carry many input rows.
        /// </summary>
        private static JArray Rows(IAPIConnector conn, string table, string query, List<NameValueCollection> batch = null)
        {
            return JArray.Parse(Run(conn, table, query, eResponseFormat.Json, batch));
        }

        private static string Text(string text) => "text=" + Uri.EscapeDataString(text);

        [Fact]
        public void RepustateScoresTagsAndCategorisesTextWithTheKeyInThePath()
        {
            var repustate = Load("TextAnalyser_RepustateConnector");
            // The key ends in '&' so table parameters can be appended straight after it.
            const string key = "APIKey=repukey1&";
            Assert.Equal(new[] { "true" }, Column(repustate, "CanAuthenticate", key, "authenticated"));
            // The key "nokey" yields a row with authenticated false rather than an exception.
            Assert.Equal(new[] { "false" }, Column(repustate, "CanAuthenticate", "APIKey=nokey", "authenticated"));
            Assert.Equal(new[] { "1000" }, Column(repustate, "Usage", key, "max_calls_allowed"));
            const string review = "The room was great and the staff were rude. The price was terrible!";
            Assert.Equal(new[] { "-0.3333" }, Column(repustate, "Sentiment", key + Text(review), "score"));
            Assert.Equal(new[] { "1", "-1" }, Column(repustate, "SentimentChunked", key + Text("I love the hotel. I hate the bill!"), "score"));
            Assert.Equal(new[] { "room", "staff", "price" }, Column(repustate, "Categorise", key + "Niche=hotel&" + Text(review), "category"));
            Assert.Equal(new[] { "ART", "NN", "VB", "ADJ" }, Column(repustate, "PartsOfSpeech", key + Text("The room was great"), "tag"));
            Assert.Equal(new[] { "company.technology" }, Column(repustate, "Entities", key + Text("Apple sold a phone."), "category"));
            Assert.Equal(new[] { "technology" }, Column(repustate, "Themes", key + Text("Apple sold a phone."), "theme"));
            // Each row is joined as topic:score:frequency, so "price:-1:1" means the single
            // requested topic scored -1 and was counted once.
            Assert.Equal(new[] { "price:-1:1" }, Rows(repustate, "SentimentByTopic", key + "Topics=price&" + Text(review)).Select(row => row["topic"] + ":" + row["score"] + ":" + row["frequency"]).ToArray());
            Assert.Equal(new[] { "fr" }, Column(repustate, "DetectLanguage", key + Text("Le chat est dans la maison"), "language"));

            // The bulk call: every row of a processParams file in one post, scores matched back to the rows' keys.
            var rows = new[] { "great", "awful", "grey" }.Select((t, i) => new NameValueCollection { { "text", t }, { "rowKey", "r" + i } }).ToList();
            // The query carries only the key, and the texts travel in the batch. Select's index
            // gives the keys r0, r1 and r2 in input order.
            var scored = Rows(repustate, "Sentiment", key, rows);
            // Scores are read next to each row's own rowKey, so the check holds only if every
            // result keeps the key of the input it came from.
            Assert.Equal(new[] { "r0:1", "r1:-1", "r2:0" }, scored.Select(row => row["rowKey"] + ":" + row["score"]).ToArray());

            // "casino" is not an accepted niche, and the exception names the offending parameter
            // rather than failing the request.
            Assert.Equal("Niche", Assert.Throws<APIConnectorInvalidParameterException>(() => Run(repustate, "Categorise", key + "Niche=casino&" + Text(review))).ParameterKey);

            // The program's file cache keeps each niche's categories of one text apart.
            const string id = "TextAnalyser_RepustateConnector";
            // The cache folder is a new GUID under the temp path, so no earlier run's files can
            // answer these calls.
            var cached = DalnebexApp.CreateNewAPIConnectorWrapper(id, Connectors, ConnectorServicesCfg.Create(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), id, null)).Connector;
            Assert.Equal(new[] { "room", "staff", "price" }, Column(cached, "Categorise", key + "Niche=hotel&" + Text(review), "category"));
            Assert.Equal(new[] { "crew" }, Column(cached, "Categorise", key + "Niche=airline&" + Text(review), "category"));
        }

        [Fact]
        public void AlchemyAnswersInItsXmlWithTheKeyInTheForm()
        {
            var alchemy = Load("TextAnalyser_AlchemyConnector");
            // This connector's key parameter is named Alchemy_APIKey, not APIKey.
            const string key = "Alchemy_APIKey=alchemykey1&";
            Assert.Equal(new[] { "true" }, Column(alchemy, "CanAuthenticate", key, "authenticated"));
            // A bad key still returns a row, and its error_message carries the service's error
            // text.
            Assert.Equal(new[] { "false:ERROR:invalid-api-key" }, Rows(alchemy, "CanAuthenticate", "Alchemy_APIKey=nokey").Select(row => row["authenticated"] + ":" + row["error_message"]).ToArray());
            Assert.Equal(new[] { "1000" }, Column(alchemy, "Usage", key + "text=x", "dailyTransactionLimit"));
            const string review = "Apple launched a great phone. The phone screen is excellent but the app is slow.";
            // Four fields are checked in one string: status, score, language and the mixed flag.
            Assert.Equal(new[] { "OK:0.3333:english:1" }, Rows(alchemy, "Sentiment", key + Text(review)).Select(row => $"{row["status"]}:{row["score"]}:{row["language"]}:{row["mixed"]}").ToArray());
            Assert.Equal(new[] { "Smartphone" }, Column(alchemy, "RankedConcepts", key + Text(review), "text"));
            Assert.Equal(new[] { "computer_internet" }, Column(alchemy, "Categories", key + Text(review), "category"));
            // Take(3) checks only the order of the first three keywords and ignores any further
            // rows.
            Assert.Equal(new[] { "phone", "apple", "launched" }, Column(alchemy, "Keywords", key + Text(review), "text").Take(3).ToArray());
            Assert.Equal(new[] { "positive", "positive" }, Column(alchemy, "KeywordsWithSentiment", key + Text(review), "sentiment_type").Take(2).ToArray());
            Assert.Equal(new[] { "de" }, Column(alchemy, "Language", key + Text("Der Hund und die Katze sind nicht hier"), "iso_639_1"));
            Assert.Equal(new[] { "1" }, Column(alchemy, "EmotionAnalysis", key + Text("I love it, what fun"), "joy"));
            // Raw hands back the unparsed response, so these checks look for XML fragments with
            // Contains.
            Assert.Contains("<subject><text>Apple</text></subject>", Run(alchemy, "Relations", key + Text(review), eResponseFormat.Raw));
            Assert.Contains("<type>Company</type>", Run(alchemy, "RankedNamedEntities", key + Text(review), eResponseFormat.Raw));

            // An empty "text=" counts as missing. The exact message names the parameter, its label
            // and the table.
            Assert.Equal("Parameter 'text' (Message) is required for table Sentiment.", Assert.Throws<APIConnectorException>(() => Run(alchemy, "Sentiment", key + "text=")).Message);
        }

        [Fact]
        public void AylienNewsFindsPagesAndCountsTheStandInsStories()
        {
            var news = Load("AYLIEN_NewsConnector");
            // Both appId and appKey are sent with every call. apiCallsPerMinute goes in the same
            // string as the credentials.
            const string keys = "appId=newsapp1&appKey=newskey1&apiCallsPerMinute=6000&";
            Assert.Equal(new[] { "true" }, Column(news, "CanAuthenticate", keys, "authenticated"));
            Assert.Equal(new[] { "false" }, Column(news, "CanAuthenticate", "appId=newsapp1&appKey=wrong", "authenticated"));
            // The expected ids are listed in the order the connector returns them.
            Assert.Equal(new[] { "1006", "1001", "1002" }, Column(news, "Search", keys + "text=phone&language=en", "id"));
            Assert.Equal(new[] { "Apple launches a great new phone:positive:Tech Daily:Apple, phone, launch" },
                Rows(news, "Search", keys + "authorName=Ann&publishedAfter=2024-05-07").Select(s => $"{s["title"]}:{s["sentiment_title_polarity"]}:{s["source_name"]}:{s["keywords"]}").ToArray());
            Assert.Equal(new[] { "Hotels in London were full. Owners are happy with the best spring in years." }, Column(news, "Story", keys + "storyId=1003", "body"));
            Assert.Equal(new[] { "1005", "1006", "1002" }, Column(news, "RelatedSearch", keys + "storyId=1001", "id"));
            Assert.Equal(new[] { "1002", "1005" }, Column(news, "Coverage", keys + "storyId=1001", "id"));
            // The seven counts are compared in order, one per time bucket returned.
            Assert.Equal(new[] { "0", "0", "0", "1", "0", "1", "2" }, Column(news, "TimeSeries", keys, "count"));
            // Only the first trend row is checked, which here is the keyword phone with a count of
            // 3.
            Assert.Equal("phone:3", Rows(news, "Trends", keys + "field=keywords&language=en").Select(t => t["value"] + ":" + t["count"]).First());

            // A storyId that is not numeric is rejected before any story is fetched.
            Assert.Equal("storyId", Assert.Throws<APIConnectorInvalidParameterException>(() => Run(news, "Story", keys + "storyId=abc")).ParameterKey);
        }

        [Fact]
        public void WatsonAnalysesTheTextPostedWithBasicAuthentication()
        {
            var watson = Load("TextAnalyser_WatsonConnector");
            const string user = "Username=watson1&Password=w-secret&";
            Assert.Equal(new[] { "true" }, Column(watson, "CanAuthenticate", user, "authenticated"));
            Assert.Equal(new[] { "false" }, Column(watson, "CanAuthenticate", "Username=watson1&Password=nope", "authenticated"));
            // The shared query ends in '&', so later checks append Target or Limit to it directly.
            var q = user + Text("Apple launched a great phone in London. The phone screen is excellent but the battery is terrible.") + "&";
            Assert.Equal(new[] { "0.3333:positive" }, Rows(watson, "Sentiment", q).Select(row => row["Score"] + ":" + row["Label"]).ToArray());
            // A comma-separated Target list yields one row per target, in the order given.
            Assert.Equal(new[] { "Apple:positive", "battery:neutral" }, Rows(watson, "Sentiment", q + "Target=Apple,battery").Select(row => row["Target"] + ":" + row["Label"]).ToArray());
            Assert.Equal(new[] { "1" }, Column(watson, "Emotions", q, "Joy"));
            Assert.Equal(new[] { "Company:Brand, SoftwareDeveloper", "Location:City" }, Rows(watson, "Entities", q).Select(row => row["Type"] + ":" + row["Disambiguation_SubType"]).ToArray());
            // Limit=2 caps the keyword rows at two, and they are compared in returned order.
            Assert.Equal(new[] { "phone", "apple" }, Column(watson, "Keywords", q + "Limit=2", "Text"));
            Assert.Equal(new[] { "/technology and computing/consumer electronics" }, Column(watson, "Categories", q, "Label"));
            Assert.Equal(new[] { "Smartphone" }, Column(watson, "Concepts", q, "Text"));
            Assert.Equal(new[] { "Apple:past", "The phone screen:present" }, Rows(watson, "SemanticRoles", q).Select(row => row["Subject_Text"] + ":" + row["Action_Verb_Tense"]).ToArray());
            // The page holds a title, an author meta tag and an RSS link, which the Metadata table
            // reports as Title, Authors and RSS_or_ATOM_Links.
            const string page = "<html><head><title>Launch day</title><meta name=\"author\" content=\"Ann Lee, Bob Stone\">" +
                "<link rel=\"alternate\" type=\"application/rss+xml\" href=\"https://techdaily.example/feed\"></head><body>Apple launched a phone.</body></html>";
            // The HTML is escaped whole into HtmlText instead of text, and the three fields are
            // joined with ':' for one comparison.
            Assert.Equal(new[] { "Launch day:Ann Lee, Bob Stone:https://techdaily.example/feed" },
                Rows(watson, "Metadata", user + "HtmlText=" + Uri.EscapeDataString(page)).Select(row => $"{row["Title"]}:{row["Authors"]}:{row["RSS_or_ATOM_Links"]}").ToArray());

            // A limit of zero is rejected, and the exception names Limit.
            Assert.Equal("Limit", Assert.Throws<APIConnectorInvalidParameterException>(() => Run(watson, "Concepts", q + "Limit=0")).ParameterKey);
        }
    }
}
