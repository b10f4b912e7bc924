/*
 * Integration tests for four web-service connectors, which reach their services through the proxy
 * set in the constructor and are checked against known rows. Three of the connectors sign in with
 * OAuth2. For those, SignIn finds the table's OAuth2 token parameter, exchanges a code through the
 * connector's own implementation, and returns the token as an access_token query prefix that later
 * table runs reuse. The local Load passes client credentials as external configuration, while
 * Klout is loaded through the shared Load without them. Each test ends by showing how a bad token
 * or an unknown id is reported.
 */
using System;
using System.Globalization;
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
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    /// <summary>
    /// Slack, GitHub, Klout and Strava, answered by their stand-ins in stubs/WebApis.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class SocialAndCodeConnectorTests
    {
        /// <summary>
        /// The client ID and secret passed as external configuration to every connector built with
        /// the local Load.
        /// </summary>
        private const string Credentials = "<ExternalConfig><ClientID>client1</ClientID><ClientSecret>secret1</ClientSecret></ExternalConfig>";

        public SocialAndCodeConnectorTests()
        {
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        /// <summary>
        /// This hides the shared Load with a one-argument version that always passes Credentials,
        /// so the full class name is needed wherever the shared one is meant.
        /// </summary>
        private static IAPIConnector Load(string id) => WebServiceConnectorTests.Load(id, Credentials);

        /// <summary>
        /// The token the connector's own sign-in gets for a code, as the query parameter that carries it.
        /// </summary>
        private static string SignIn(IAPIConnector conn, string table, string expectedUser)
        {
            // Single requires exactly one OAuth2 token parameter across all of the table's
            // parameter sets; its implementation exchanges the code "test" for a token.
            var token = conn.GetTableSet().Find(table).ParameterSets.SelectMany(ps => ps.Parameters).OfType<ParameterOAuth2Token>().Single()
                .OAuth2Implementation.ConvertCodeToToken("test");
            // ExtraInfoForUI names the signed-in user, which shows that the token belongs to the
            // expected account.
            Assert.Equal("User: " + expectedUser, token.ExtraInfoForUI);
            // The trailing '&' lets callers append more parameters.
            return "access_token=" + token.access_token + "&";
        }

        private static JArray Rows(IAPIConnector conn, string table, string query) => JArray.Parse(Run(conn, table, query));

        [Fact]
        public void SlackTablesComeFromTheStandInsTeamWithATokenFromTheConnectorsSignIn()
        {
            var slack = Load("SlackConnector");
            var q = SignIn(slack, "Channels", "ann");
            Assert.Equal(new[] { "true" }, Column(slack, "CanAuthenticate", q, "authenticated"));
            Assert.Equal(new[] { "Ann Lee", "Bob Day", "Cat Moss" }, Column(slack, "AllUsers", q, "Full_Name"));
            Assert.Equal(new[] { "U01ANN,U02BOB", "" }, Column(slack, "Channels", q, "User_Ids"));

            // Newest first, without the pinned_item; count caps the rows, sinceDate drops the older ones.
            var messages = Rows(slack, "Messages", q + "channelId=C01GEN");
            Assert.Equal(new[] { "Release on Friday", "Build passed", "Thanks Ann", "Welcome to the team" }, messages.Select(m => (string)m["Message"]));
            Assert.Equal(new[] { "U01ANN", "B01", "U02BOB", "U01ANN" }, messages.Select(m => (string)m["User_Id"]));
            // A reaction is written as its name, '|', and then the reacting user ids joined with
            // ','.
            Assert.Equal("tada|U02BOB,U03CAT", (string)messages[3]["Reactions_By_Users"]);
            // Thread_Id joins the channel id and the thread's timestamp with '_'.
            Assert.Equal("C01GEN_1500000100.000100", (string)messages[2]["Thread_Id"]);
            Assert.Equal(new[] { "Release on Friday", "Build passed" }, Column(slack, "Messages", q + "channelId=C01GEN&count=2", "Message"));
            // sinceDate is given as day-month-year, and Timestamp comes back as year-month-day
            // with the time.
            Assert.Equal(new[] { "2017-07-16 02:40:00", "2017-07-15 02:40:00" }, Column(slack, "Messages", q + "channelId=C01GEN&sinceDate=15-07-2017", "Timestamp"));

            Assert.Equal(new[] { "G01LEAD" }, Column(slack, "PrivateGroups", q, "Group_Id"));
            Assert.Equal(new[] { "Budget is approved" }, Column(slack, "PrivateMessages", q + "groupId=G01LEAD", "Message"));
            Assert.Equal(new[] { "U02BOB" }, Column(slack, "DirectMessageChannels", q, "User"));
            Assert.Equal(new[] { "Sure", "Lunch?" }, Column(slack, "DirectMessages", q + "DMId=D01BOB", "Message"));

            // An unknown channel throws, and the message starts with the service's error code
            // followed by a hint.
            Assert.StartsWith("channel_not_found - Please also ensure you enter a public channel ID", Assert.Throws<APIConnectorException>(() => Rows(slack, "Messages", q + "channelId=C99")).Message);
        }

        [Fact]
        public void GitHubTablesFollowTheStandInsPagesOfReposCommitsAndIssues()
        {
            var github = Load("GitHubConnector");
            var q = SignIn(github, "UserRepositories", "ann");
            var widgets = q + "repoName=ann/widgets&";
            Assert.Equal(new[] { "true" }, Column(github, "CanAuthenticate", q, "authenticated"));
            // The local Column returns one string per repository, even for numeric values.
            Assert.Equal(new[] { "2", "0" }, Column(github, "UserRepositories", q, "Open_Issues_Count"));
            // Two a page in data/github.json: these take two pages each.
            Assert.Equal(new[] { "garvo-org/site", "garvo-org/api", "garvo-org/docs" }, Column(github, "OrganisationRepositories", q + "organizationName=garvo-org", "Full_Name"));
            Assert.Equal(new[] { "c3e0", "d4f1" }, Column(github, "Branches", widgets, "SHA"));
            // Commits come back newest first. In the next call the last row has no parent, so its
            // Parent_SHAs is empty.
            Assert.Equal(new[] { "c3e0", "b2c3", "a1b2" }, Column(github, "Commits", widgets, "SHA"));
            Assert.Equal(new[] { "b2c3", "a1b2", "" }, Column(github, "Commits", widgets + "branchSha=dev&sinceDate=2017-07-01", "Parent_SHAs"));
            Assert.Equal(new[] { "Layout breaks on resize", "Add dark theme" }, Column(github, "Issues", widgets + "state=open", "Title"));
            // issuesSinceDate leaves only issue 3.
            Assert.Equal(new[] { "3" }, Column(github, "Issues", widgets + "issuesSinceDate=2017-07-15", "Number"));
            var stats = Rows(github, "SingleCommitStats", widgets + "commitSha=b2c3").Single();
            // File_Count 2 matches the two FileChanges rows checked below.
            Assert.Equal(("45", "2", "2"), ((string)stats["File_Additions"], (string)stats["File_Deletions"], (string)stats["File_Count"]));
            Assert.Equal(new[] { "40", "7" }, Column(github, "FileChanges", widgets + "commitSha=b2c3", "Total_Changes"));
            Assert.Equal(new[] { "5000" }, Column(github, "RateLimit", q, "Limit"));

            // A bad token is reported as a row with authenticated false and the HTTP 401 in
            // error_message, not as an exception.
            var refused = Rows(github, "CanAuthenticate", "access_token=not-a-token").Single();
            Assert.Equal("false", (string)refused["authenticated"]);
            Assert.Contains("401", (string)refused["error_message"]);
        }

        [Fact]
        public void KloutLooksUpIdsAndReadsScoresTopicsAndInfluenceWithTheCodesOwnKey()
        {
            // Klout uses the shared Load without Credentials, and none of its tables below take a
            // token.
            var klout = WebServiceConnectorTests.Load("KloutConnector");
            // The leading @ is accepted; the later queries pass the same screen name without it.
            Assert.Equal(new[] { "635263" }, Column(klout, "KloutIDFromTwitterScreenName", "TwitterId=@annlee", "KloutID"));
            Assert.Equal(new[] { "1001" }, Column(klout, "TwitterIdFromKloutId", "KloutId=635263", "TwitterID"));
            Assert.Equal(new[] { "777" }, Column(klout, "KloutIDFromGooglePlusId", "GooglePlusId=gp-bob", "KloutID"));
            Assert.Equal(new[] { "888" }, Column(klout, "KloutIDFromInstagramId", "InstagramId=ig-cat", "KloutID"));

            var score = Rows(klout, "UserScoreFromTwitterScreenName", "TwitterId=annlee").Single();
            Assert.Equal(("OK", "63.42", "60-69", "-1.25"), ((string)score["status"], (string)score["score"], (string)score["score_bucket"], (string)score["weekChange"]));
            Assert.Equal(new[] { "71.9" }, Column(klout, "UserScoreFromKloutId", "KloutId=888", "score"));
            // A development-mode row: a random score with its bucket, deltas within ±2, ±4 and ±6.
            var random = Rows(klout, "UserScoreFromKloutId", "KloutId=888&DevelopmentMode=true").Single();
            // The bucket is the score's tens range. For example, 63.42 / 10 = 6.342, truncated to
            // 6 and multiplied back to 60, gives "60-69". Invariant culture keeps '.' as the
            // decimal point on every machine.
            var tens = (int)(double.Parse((string)random["score"], CultureInfo.InvariantCulture) / 10) * 10;
            Assert.Equal(("random", $"{tens}-{tens + 9}"), ((string)random["status"], (string)random["score_bucket"]));
            // Each change column must lie between minus and plus its bound: 2 for dayChange, 4 for
            // weekChange and 6 for monthChange.
            Assert.All(new[] { ("dayChange", 2), ("weekChange", 4), ("monthChange", 6) }, c => Assert.InRange(double.Parse((string)random[c.Item1], CultureInfo.InvariantCulture), -c.Item2, c.Item2));
            Assert.Equal(new[] { "Photography", "Cycling" }, Column(klout, "UserTopicsFromTwitterScreenName", "TwitterId=annlee", "displayName"));
            Assert.Equal(new[] { "cycling" }, Column(klout, "UserTopicsFromKloutId", "KloutId=777", "slug"));
            // Whom Ann influences (Cat lists her), then who influences her (Bob).
            Assert.Equal(new[] { "influencee:catmoss", "influencer:bobday" }, Rows(klout, "UserInfluenceFromTwitterScreenName", "TwitterId=annlee").Select(x => x["type"] + ":" + x["nick"]));
            Assert.Equal(new[] { "influencee:annlee", "influencer:catmoss" }, Rows(klout, "UserInfluenceFromKloutId", "KloutId=777").Select(x => x["type"] + ":" + x["nick"]));

            // An unknown screen name gives a row with an empty KloutID and a status that contains
            // 404, instead of throwing.
            var unknown = Rows(klout, "KloutIDFromTwitterScreenName", "TwitterId=nobody").Single();
            Assert.Equal("", (string)unknown["KloutID"]);
            Assert.Contains("404", (string)unknown["status"]);
            Assert.Contains("404", (string)Rows(klout, "UserInfluenceFromTwitterScreenName", "TwitterId=nobody").Single()["status"]);
        }

        [Fact]
        public void StravaTablesAreComputedFromTheStandInsActivitiesAcrossPages()
        {
            var strava = Load("StravaConnector");
            // This sign-in reports the athlete's full name rather than a short user name.
            var q = SignIn(strava, "Athlete", "Ann Lee");
            Assert.Equal(new[] { "true" }, Column(strava, "CanAuthenticate", q, "authenticated"));
            var bob = Rows(strava, "Athlete", q + "athleteId=102").Single();
            // The follower, friend and mutual friend counts come back as strings, and bikes_ids
            // holds the gear id.
            Assert.Equal(("Bob", "1", "2", "1", "b3001"), ((string)bob["firstname"], (string)bob["follower_count"], (string)bob["friend_count"], (string)bob["mutual_friend_count"], (string)bob["bikes_ids"]));
            Assert.Equal(new[] { "Bob", "Cat" }, Column(strava, "Friends", q + "athleteId=101", "firstname"));
            Assert.Equal(new[] { "Ann", "Bob" }, Column(strava, "Followers", q + "athleteId=103", "firstname"));

            // 2 activities and 240 daily commutes: two pages of 200.
            var activities = Column(strava, "Activities", q, "activity_id");
            // 242 rows with ids 5001 to 5242 in order; getting them all requires the connector to
            // fetch the second page after the first 200.
            Assert.Equal((242, "5001", "5002", "5003", "5242"), (activities.Length, activities[0], activities[1], activities[2], activities[241]));
            Assert.Equal(new[] { "Box Hill attempt", "Sprint practice" }, Column(strava, "FriendsActivities", q, "name"));

            // The 28 days to "now" (2017-07-20 12:00) hold the Box Hill loop and 22 commutes; the year so far 195 commutes.
            var stats = Rows(strava, "Stats", q).Single();
            // The totals add up: 23 recent rides are the loop plus 22 commutes, 196 rides this
            // year are 195 commutes plus one other ride, and 241 rides plus 1 run make all 242
            // activities.
            Assert.Equal(("101", "23", "218000", "196", "241", "1"), ((string)stats["athlete_id"], (string)stats["recent_ride_totals_count"], (string)stats["recent_ride_totals_distance"],
                (string)stats["ytd_ride_totals_count"], (string)stats["all_ride_totals_count"], (string)stats["all_run_totals_count"]));
            Assert.Equal(new[] { "Box Hill climb" }, Column(strava, "KOMs", q + "athleteId=101", "segment_name"));
            Assert.Equal(new[] { "1962000" }, Column(strava, "Gear", q + "gearId=b1001", "distance"));
            Assert.Equal(new[] { "Surrey hills", "Park loop" }, Column(strava, "ListRoutes", q, "name"));
            Assert.Equal(new[] { "3001" }, Column(strava, "Route", q + "routeId=8001", "segment_ids"));
            // The same segment gives different leaderboards as dateRangeType or gender narrows the
            // rows.
            Assert.Equal(new[] { "Ann L.", "Bob D." }, Column(strava, "SegmentLeaderboards", q + "segmentId=3001&dateRangeType=this_week", "athlete_name"));
            Assert.Equal(new[] { "Bob D." }, Column(strava, "SegmentLeaderboards", q + "segmentId=3001&gender=M", "athlete_name"));
            Assert.Equal(new[] { "Ann L." }, Column(strava, "SegmentLeaderboards", q + "segmentId=3002&dateRangeType=this_year", "athlete_name"));

            // As with GitHub, a bad token comes back as a row with authenticated false and an
            // error message, not as an exception.
            var refused = Rows(strava, "CanAuthenticate", "access_token=not-a-token").Single();
            Assert.Equal("false", (string)refused["authenticated"]);
            Assert.Contains("Authorization Error", (string)refused["error_message"]);
        }
    }
}
