/*
 * Runs the web, MailChimp and SugarCRM connectors against test endpoints and checks selected
 * columns or raw output of their tables. Each test loads a connector, then calls Run or Column
 * with a table name and an ampersand-joined parameter string. Those helpers, the Connectors list
 * and ConnectorCfg come from the static import. Some calls depend on state left by earlier calls:
 * cookies, request stamps, the file cache and the OAuth2 token cache.
 */
using System;
using System.IO;
using System.Linq;
using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorEngine.Dalnebex;
using APIConnectorInterfaces.Tables_and_Data;
using Newtonsoft.Json.Linq;
using Xunit;
using static Backend.Tests.WebServiceConnectorTests;

namespace Backend.Tests
{
    /// <summary>
    /// Sharing the WebServiceConnectorTests collection makes xUnit run these tests one at a time
    /// with those tests, so none of them runs while the constructor replaces the static settings.
    /// </summary>
    [Collection(nameof(WebServiceConnectorTests))]
    public class WebAndCrmConnectorTests
    {
        public WebAndCrmConnectorTests()
        {
            Injected.GlobalSettingsMgr = new FixedGlobalSettings { UseProxy = true, proxyAddress = Environment.GetEnvironmentVariable("WEBAPIS_PROXY") ?? "127.0.0.1:8877" };
        }

        [Fact]
        public void WebConnectorTurnsJsonXmlAndTextPagesIntoTablesAndKeepsTheCookiesItGets()
        {
            var web = Load("WebConnector");
            const string site = "url=https://webpages.test/";
            // The encoded %3F puts the target's own query string inside the url value.
            // xpath=//products picks the rows, and name picks the column.
            Assert.Equal(new[] { "Tulip bulbs", "Lavender" }, Column(web, "JsonToTable", site + "products.json%3Fcategory=plants&xpath=//products", "name"));
            Assert.Equal(new[] { "24.5", "18.0", "6.25", "9.99", "4.75" }, Column(web, "RawXmlToTable", site + "products.xml&xpath=//product", "price"));
            Assert.Contains("<name>Compost</name>", Run(web, "JsonToXmlRaw", site + "products.json%3Fcategory=soil", eResponseFormat.Raw));
            // %2B is an encoded plus sign, so the regex keeps its one-or-more quantifier. The
            // first capture group, 18.00, becomes the whole result.
            Assert.Equal("18.00", Run(web, "RawResponse", site + "price-list.txt&regEx=Rake: ([0-9.]%2B)", eResponseFormat.Raw));
            // The credentials are sent as userName and pwd parameters, and the account page
            // answers with user ann.
            Assert.Equal(new[] { "ann" }, Column(web, "RawXmlToTable", site + "account&userName=ann&pwd=spade-42", "user"));

            // The session cookie that /login sets is kept, listed and sent with the next request.
            Assert.Equal("Welcome ann", Run(web, "RawResponse", site + "login&verb=POST&contentType=application/x-www-form-urlencoded&data=user%3Dann%26password%3Dspade-42&requestStampParent=s1", eResponseFormat.Raw));
            // The cookie table lists both cookies from the login response in this order: session,
            // then theme.
            Assert.Equal(new[] { "session", "theme" }, Column(web, "Cookies", "", "Name"));
            // requestStampChild=s1 looks up the response of the request tagged
            // requestStampParent=s1 and lists its headers.
            Assert.Contains("Set-Cookie", Column(web, "ResponseMetaData", "requestStampChild=s1", "HeaderName"));
            // No credentials are passed here, so ann is returned only if the session cookie from
            // the login is sent back.
            Assert.Equal(new[] { "ann" }, Column(web, "RawXmlToTable", site + "account", "user"));

            // %0A is a newline that separates the two headers. The echo endpoint returns the verb
            // and body it received.
            var echo = JArray.Parse(Run(web, "JsonToTable", site + "echo&verb=PUT&data=hello&headers=X-One: 1%0AX-Two: 2"))[0];
            Assert.Equal(("PUT", "hello"), ((string)echo["verb"], (string)echo["body"]));
            // headersDelimiter=| splits the headers on the pipe instead. In the column name, the
            // hyphen of the X-Two header becomes an underscore.
            Assert.Equal(new[] { "2" }, Column(web, "JsonToTable", site + "echo&headers=X-One: 1|X-Two: 2&headersDelimiter=|&xpath=//headers", "X_Two"));

            // verb=FILE reads a local file, after the connector's own local-path check, instead of a URL.
            var local = Path.GetTempFileName();
            File.WriteAllText(local, "{\"items\":[{\"name\":\"Rake\"},{\"name\":\"Hoe\"}]}");
            Assert.Equal(new[] { "Rake", "Hoe" }, Column(web, "JsonToTable", "verb=FILE&xpath=//items&url=" + local, "name"));
            // The same temp file is overwritten with XML, so one path serves both the JSON and the
            // XML reads.
            File.WriteAllText(local, "<shed><tool><name>Spade</name></tool></shed>");
            Assert.Equal(new[] { "Spade" }, Column(web, "RawXmlToTable", "verb=FILE&xpath=//tool&url=" + local, "name"));
            File.Delete(local);

            var file = Path.GetTempFileName();
            // GetTempFileName has already created an empty file at this path, so
            // overwriteIfFileExists=true is needed before the download can be saved there.
            Assert.Equal(new[] { "File written successfully" }, Column(web, "SaveToDisk", site + "price-list.txt&overwriteIfFileExists=true&fileLocation=" + file, "action"));
            Assert.StartsWith("Garden supplies price list", File.ReadAllText(file));
            File.Delete(file);

            // An empty url value fails the required-parameter check and throws before any request
            // is sent.
            Assert.Equal("Parameter 'url' (URL) is required for table RawResponse.", Assert.Throws<APIConnectorException>(() => Run(web, "RawResponse", "url=")).Message);
        }

        [Fact]
        public void MailChimpTablesComeFromTheDataCentreOfTheApiKey()
        {
            var mailChimp = Load("MailChimpConnectorV2");
            // The part of the key after the hyphen, us7, is the data centre, as UserInfo shows.
            // The trailing & lets more parameters be appended.
            const string key = "APIKeyEncrypted=5f1c0d2a9b-us7&";
            Assert.Equal(new[] { "true" }, Column(mailChimp, "CanAuthenticate", key, "authenticated"));
            Assert.Equal(new[] { "us7" }, Column(mailChimp, "UserInfo", key, "dc"));
            Assert.Equal(new[] { "Newsletter", "Plant swap" }, Column(mailChimp, "Lists", key, "name"));
            Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, Column(mailChimp, "List", key + "listId=l1", "Email_Address"));
            Assert.Equal(new[] { "1", "0" }, Column(mailChimp, "ListGrowthHistory", key + "listId=l1", "optins"));

            // Campaign c1 of data/mailchimp.json: opened 2+1 times by Ann and Bob, its links clicked 3+1 times by them.
            var report = JArray.Parse(Run(mailChimp, "CampaignReport", key + "campaignId=c1"))[0];
            Assert.Equal(("3", "2", "4", "3"), ((string)report["open_total"], (string)report["unique_opens"], (string)report["click_total"], (string)report["unique_clicks"]));
            Assert.Equal(new[] { "3", "1" }, Column(mailChimp, "CampaignClickReport", key + "campaignId=c1", "total_clicks"));
            Assert.Equal(new[] { "2", "1" }, Column(mailChimp, "CampaignTimeSeriesReport", key + "campaignId=c1", "unique_opens"));
            Assert.Equal(7, Column(mailChimp, "CampaignEmailActivityReport", key + "campaignId=c1", "email_action").Length);
            // The email is given in mixed case and still matches Ann's record, so the member
            // lookup here ignores case.
            Assert.Equal(new[] { "l1:Gmail" }, JArray.Parse(Run(mailChimp, "MemberInfo", key + "listId=l1&email=Ann@Example.com")).Select(m => m["list_id"] + ":" + m["member_email_client"]));
            Assert.Equal(new[] { "l2" }, Column(mailChimp, "MemberInfo", key + "listId=l2&email=dee@example.com", "list_id"));

            // The program's file cache keeps one email's member records in two lists apart.
            const string id = "MailChimpConnectorV2";
            // A fresh GUID-named temp folder gives this wrapper an empty file cache, so no earlier
            // run can answer from the cache.
            var cached = DalnebexApp.CreateNewAPIConnectorWrapper(id, Connectors, APIConnectorWeb.Services.ConnectorServicesCfg.Create(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), id, null)).Connector;
            // Both lookups use the same email. Different clients come back only if the cache entry
            // also depends on the list.
            Assert.Equal(new[] { "Gmail", "Outlook" }, new[] { "l1", "l2" }.Select(list => Column(cached, "MemberInfo", key + "listId=" + list + "&email=ann@example.com", "member_email_client").Single()));

            // A rejected key is reported in the error_message column as a 401, not thrown.
            Assert.Contains("(401) Unauthorized", Column(mailChimp, "CanAuthenticate", "APIKeyEncrypted=0000000000-us7", "error_message")[0]);
        }

        [Fact]
        public void SugarCrmPagesAModulesRecordsAndSignsInAgainWhenItsCachedTokenIsRefused()
        {
            // The config is kept in a variable so its token cache can be seeded before the first
            // call.
            var cfg = ConnectorCfg.DummyServicesStandalone;
            var sugar = DalnebexApp.CreateNewAPIConnectorWrapper("SugarCRMConnector", Connectors, cfg).Connector;
            const string baseUrl = "https://sugarcrm.garvo.test/";
            const string login = "userName=ann&passwordEncrypted=sugar-42&baseUrl=" + baseUrl + "&";
            // A token of another server, cached until tomorrow: refused once, then the connector signs in again.
            cfg.OAuth2AccessTokenCachingService.Save("ann_sugar-42_" + baseUrl, new CachedOAuth2AccessToken { AccessToken = "ann.0.forged", Expires = DateTime.Now.AddDays(1) });

            // This first call meets the seeded token, gets it refused, signs in again and still
            // returns all five contacts.
            Assert.Equal(new[] { "c1", "c2", "c3", "c4", "c5" }, Column(sugar, "Contacts", login, "id"));
            // Accounts are sorted by account_type ascending, and within each type by name
            // descending.
            Assert.Equal(new[] { "Green Fingers Ltd", "Bloom & Co", "Acorn Nurseries" }, Column(sugar, "Accounts", login + "order_by=account_type:ASC,name:DESC", "name"));
            Assert.Equal(new[] { "o1", "o2" }, Column(sugar, "CustomModule", login + "moduleName=Opportunities", "id"));
            // max_num=2 keeps the first two accounts by name, which are Acorn Nurseries and then
            // Bloom & Co.
            Assert.Equal(new[] { "Acorn Nurseries", "Bloom & Co" }, Column(sugar, "CustomRequest", login + "customRequest=Accounts%3Forder_by=name&max_num=2", "name"));
            // The count, 5, matches the five contacts read at the start of this test.
            Assert.Contains("<record_count>5</record_count>", Run(sugar, "CustomRequestAsXml", login + "customRequest=Contacts/count", eResponseFormat.Raw));
            Assert.Equal(new[] { "OK" }, Column(sugar, "CanAuthenticate", login, "Status"));

            // A wrong password is reported in the Status column as a 401, not thrown.
            Assert.Contains("(401) Unauthorized", Column(sugar, "CanAuthenticate", "userName=ann&passwordEncrypted=wrong&baseUrl=" + baseUrl, "Status")[0]);
        }
    }
}
