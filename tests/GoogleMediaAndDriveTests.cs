/*
 * Drives the YouTube, YouTube Analytics and Google Drive connectors through their tables against
 * test services. Each test signs in with GoogleTests.SignIn, which returns the connector and a
 * query prefix that holds the escaped refresh token and ends in '&'. The test then appends table
 * parameters to that prefix and reads the results with Column or Run. Some tests extend the prefix
 * in place, so later calls carry earlier parameters. The Drive test writes a temporary file that
 * it downloads into, uploads from, and deletes at the end.
 */
using System;
using System.IO;
using System.Linq;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.GoogleTests;
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    /// <summary>
    /// YouTube, YouTube Analytics and Google Drive, signed in through GoogleOAuth2Implementation with
    /// the client of stubs/WebApis/data/google-oauth.json, on the stand-ins YouTubeData.cs,
    /// YouTubeAnalytics.cs and GoogleDrive.cs.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class GoogleMediaAndDriveTests
    {
        public GoogleMediaAndDriveTests()
        {
            // Set anew for every test, since xUnit builds one instance per test; WEBAPIS_PROXY
            // overrides the default proxy address.
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        [Fact]
        public void YouTubeSearchesVideosAndChannelsAndReadsStatisticsActivitiesAndComments()
        {
            var (yt, q) = SignIn("YouTubeConnector");
            Assert.Equal(new[] { "true" }, Column(yt, "CanAuthenticate", q, "authenticated"));
            // Three videos over two pages of the stand-in's two.
            Assert.Equal(new[] { "vidBread01", "vidFlat003", "vidTrain04" }, Column(yt, "VideoSearch", q + "query=bread", "videoId"));
            // UserVideos answers the same query with a subset of VideoSearch's three results.
            Assert.Equal(new[] { "vidBread01", "vidFlat003" }, Column(yt, "UserVideos", q + "query=bread", "videoId"));
            Assert.Equal(new[] { "UCgarvoBo" }, Column(yt, "ChannelSearch", q + "query=train", "channelId"));

            // vidFlat003 is asked for twice but yields one row, and the rows follow the order in
            // which the ids first appear.
            var stats = JArray.Parse(Run(yt, "VideoStatistics", q + "videoIds=vidFlat003,vidSoup002,vidFlat003&includeContentDetails=true&includeStatus=true"));
            Assert.Equal(new[] { "vidFlat003:600:3723:unlisted", "vidSoup002:1500:480:public" },
                stats.Select(row => $"{row["id"]}:{row["viewCount"]}:{row["duration_total_seconds"]}:{row["privacyStatus"]}"));
            Assert.Equal(new[] { "310", "45" }, Column(yt, "ChannelStatistics", q + "channelIds=UCgarvoAnn,UCgarvoBo", "subscriberCount"));

            Assert.Equal(new[] { "act1", "act2", "act3" }, Column(yt, "MyActivities", q, "activityId"));
            // publishedAfter narrows MyActivities to the one later activity, whose video id sits
            // in likeResourceVideoId.
            Assert.Equal(new[] { "vidTrain04" }, Column(yt, "MyActivities", q + "publishedAfter=2024-02-15", "likeResourceVideoId"));
            Assert.Equal(new[] { "vidTrain04" }, Column(yt, "HomePageActivities", q, "uploadVideoId"));
            Assert.Equal(new[] { "thr2" }, Column(yt, "VideoComments", q + "videoId=vidBread01&commentSearchTerms=rise", "id"));
            Assert.Equal(new[] { "2", "0", "0" }, Column(yt, "ChannelComments", q + "channelId=UCgarvoAnn", "totalReplyCount"));
            Assert.Equal(new[] { "Glad it worked!", "Mine too" }, Column(yt, "CommentResponses", q + "commentId=thr1", "textDisplay"));

            // A region code must be two letters, so the three-letter GBR raises
            // APIConnectorInvalidParameterException with this message.
            Assert.Equal("Please enter a valid 2 letter ISO 3166-1 alpha-2 code.",
                Assert.Throws<APIConnectorInvalidParameterException>(() => Run(yt, "VideoSearch", q + "query=bread&regionCode=GBR")).Message);
        }
        [Fact]
        public void YouTubeAnalyticsSumsTheDailyFiguresPerDimensionForTheDatesAsked()
        {
            var (ya, q) = SignIn("YouTubeAnalyticsConnector");
            Assert.Equal(new[] { "Ann Garvo" }, Column(ya, "MyChannel", q, "snippet_title"));
            // The channel id and the date range go into q once and serve both reports below.
            q += "ids=channel==MINE&startDate=2024-03-01&endDate=2024-03-31&";
            // The space after the comma in the metrics list is accepted.
            var days = JArray.Parse(Run(ya, "Report", q + "metrics=views, likes&dimensions=day"));
            Assert.Equal(new[] { "2024-03-01:195:9", "2024-03-02:105:4", "2024-03-03:60:3" }, days.Select(row => $"{row["dim_day"]}:{row["metric_views"]}:{row["metric_likes"]}"));
            // sort=-views orders the videos by views, descending, and maxResults=1 keeps only the
            // top one among the GB figures.
            var videos = JArray.Parse(Run(ya, "Report", q + "metrics=estimatedMinutesWatched,views&dimensions=video&filters=country==GB&sort=-views&maxResults=1"));
            Assert.Equal(new[] { "vidBread01:1600:210" }, videos.Select(row => $"{row["dim_video"]}:{row["metric_estimatedMinutesWatched"]}:{row["metric_views"]}"));

            // Replacing '==' with '=' leaves an ids value without the key==value form, and the
            // message repeats that value as given.
            Assert.Equal("The following ids are not valid: channel=MINE",
                Assert.Throws<APIConnectorInvalidParameterException>(() => Run(ya, "Report", q.Replace("==MINE", "=MINE") + "metrics=views")).Message);
        }
        [Fact]
        public void DriveListsFilesSpreadsheetsAndSheetsReadsFilesAndUploadsSpreadsheets()
        {
            var (drive, q) = SignIn("GoogleDriveConnector");
            // Five files over three pages of the stand-in's two.
            Assert.Equal(new[] { "Reports", "Sales 2024", "Budget", "notes.txt", "stock.csv" }, Column(drive, "ListFiles", q, "title"));
            // The Drive query syntax limits the listing to files whose parents include the folder
            // id.
            Assert.Equal(new[] { "Sales 2024", "stock.csv" }, Column(drive, "ListFiles", q + "query=" + Uri.EscapeDataString("'fldReports' in parents"), "title"));
            Assert.Equal(new[] { "901", "902" }, Column(drive, "ListFileRevisions", q + "fileId=0txtNotes", "id"));
            Assert.Equal(new[] { "1ssSales2024", "1ssBudget01" }, Column(drive, "ListSpreadsheets", q, "key"));
            // A worksheet key is the spreadsheet key and the worksheet's id joined by a colon.
            Assert.Equal(new[] { "1ssSales2024:_0", "1ssSales2024:_1520731" }, Column(drive, "ListWorksheets", q + "spreadsheetKey=1ssSales2024", "worksheetKey"));
            // With skipRows=1, one row is skipped before the column names, here Region, are read.
            Assert.Equal(new[] { "South", "West" }, Column(drive, "GetWorksheet", q + "worksheetKey=1ssSales2024:_1520731&skipRows=1", "Region"));
            Assert.Equal(new[] { "140", "90", "20" }, Column(drive, "GetWorksheet", q + "worksheetKey=1ssSales2024:1", "Apr"));

            var notes = "https://www.googleapis.com/drive/v2/files/0txtNotes?alt=media";
            Assert.Equal("Buy flour\nCall Bo about the train\n", Run(drive, "GetRawFileByIdAsText", q + "fileId=0txtNotes", eResponseFormat.Raw));
            Assert.StartsWith("Buy flour", Run(drive, "GetRawFileAsText", q + "exportPath=" + Uri.EscapeDataString(notes), eResponseFormat.Raw));
            // In raw format even the binary table returns the file's text.
            Assert.StartsWith("Buy flour", Run(drive, "GetRawFileAsBinary", q + "exportPath=" + Uri.EscapeDataString(notes), eResponseFormat.Raw));
            var target = Path.GetTempFileName();
            // The temporary file is the download target, and its text is read back to check that
            // the content arrived.
            Assert.Equal(new[] { "OK" }, Column(drive, "DownloadRawFile", q + "exportPath=" + Uri.EscapeDataString(notes) + "&targetPath=" + Uri.EscapeDataString(target), "status"));
            Assert.Contains("Call Bo", File.ReadAllText(target));

            File.WriteAllText(target, "item,count\nflour,2\n");
            // The spreadsheet is made from the CSV just written; the space in the file name is
            // passed unescaped.
            var made = JArray.Parse(Run(drive, "CreateGoogleSpreadSheet", q + "fileName=Stock take&folderId=fldReports&filePath=" + Uri.EscapeDataString(target)))[0];
            Assert.Equal(("Stock take", "fldReports", "application/vnd.google-apps.spreadsheet"), ((string)made["title"], (string)made["parents_id"], (string)made["mimeType"]));
            File.WriteAllText(target, "item,count\nflour,5\nsalt,1\n");
            // From here on, q carries the new file's id, which UpdateGoogleSpreadSheet needs.
            q += "fileId=" + made["id"] + "&";
            Assert.Equal(new[] { "Stock take" }, Column(drive, "UpdateGoogleSpreadSheet", q + "filePath=" + Uri.EscapeDataString(target), "title"));
            // Single asserts that the uploaded CSV became exactly one worksheet.
            var sheet = Column(drive, "ListWorksheets", q + "spreadsheetKey=" + made["id"], "worksheetKey").Single();
            // The counts 5 and 1 come from the second CSV, so the update replaced the first
            // upload's 2.
            Assert.Equal(new[] { "5", "1" }, Column(drive, "GetWorksheet", q + "worksheetKey=" + sheet, "count"));
            File.Delete(target);

            // A key without the part after the colon fails with a message that starts 'No gid
            // parameter found.'
            Assert.StartsWith("No gid parameter found.", Assert.Throws<APIConnectorException>(() => Run(drive, "GetWorksheet", q + "worksheetKey=1ssSales2024")).Message);
        }
    }
}
