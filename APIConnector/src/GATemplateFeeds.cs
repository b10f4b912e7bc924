/*
 * Holds a fixed catalogue of Google Analytics report templates. Each template pairs a display name
 * and a description with a ready-made query-string fragment of dimensions and metrics, plus
 * segment, filters or sort parameters where needed. The static constructor fills the shared Feeds
 * list once, calling Encode on every parameter value while keeping parameter names and the '=' and
 * '&' separators literal. Callers read Feeds and use an entry's Url in their own request. The
 * fragment has no leading '?', no base address and no profile or date parameters.
 */
using APIConnectorInterfaces.Helpers;
using System.Collections.Generic;

/// <summary>
/// One report template; instances are only created inside the static constructor, and their public
/// fields stay writable afterwards.
/// </summary>
public class GATemplateFeeds {
    /// <summary>
    /// Query-string fragment such as "dimensions=...&amp;metrics=...", where only the part after
    /// each '=' has been passed through Encode, so joining it to other parameters needs an '&amp;'
    /// and no further encoding.
    /// </summary>
    public string Url;
    public string Name;
    /// <summary>
    /// Human-readable explanation shown alongside Name; it is plain text and is not used to build
    /// the query.
    /// </summary>
    public string Desc;

    /// <summary>
    /// Readonly fixes only the list reference, so code elsewhere can still add, remove or reorder
    /// entries, and that change is seen by every later reader. Entries stay in the order the static
    /// constructor adds them.
    /// </summary>
    public static readonly List<GATemplateFeeds> Feeds = new List<GATemplateFeeds>();

	/// <summary>
	/// Converting an entry to a string gives only its Name, so any display built on ToString shows
	/// the template name rather than the query. A null Name yields null.
	/// </summary>
	public override string ToString() {
		return Name;
	}

    /// <summary>
    /// Single point through which every parameter value is escaped. For example, the
    /// comma-separated metric list becomes one value that the '&amp;' and '=' separators around it
    /// cannot split.
    /// </summary>
    private static string Encode(string s)
    {
        return Web.UrlEncode(s);
    }

    /// <summary>
    /// Runs once, before Feeds is first read, so the list is already full by the time a caller
    /// enumerates it. Each entry concatenates literal parameter names with encoded values.
    /// </summary>
    static GATemplateFeeds()
    {
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Visitors and Pageviews Over Time",
            Url = "metrics=" + Encode("ga:sessions,ga:pageviews"),
            Desc = "This query returns the total visitors and pageviews for the specified time period. Note that this query doesn't require any dimensions."
        });
        // The segment parameter takes a "gaid::" reference; the description beside it names the
        // segment, and the value is passed through Encode like the other parameters.
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Mobile Traffic",
            Url = "dimensions=" + Encode("ga:browser,ga:operatingSystem,ga:source") + "&metrics=" + Encode("ga:sessions,ga:pageviews,ga:sessionDuration") + "&segment=" + Encode("gaid::-11"),
            Desc = "This query returns some information about visits which occurred from mobile devices. Note that \"Mobile Traffic\" is defined using the default segment ID -11"
        });

        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Revenue Generating Campaigns",
            Url = "dimensions=" + Encode("ga:source,ga:medium") + "&metrics=" + Encode("ga:sessions,ga:pageviews,ga:sessionDuration,ga:bounces") + "&segment=" + Encode("gaid::-10"),
            Desc = "This query returns campaign and site usage data for campaigns that led to more than one purchase through your site."
        });
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "New vs Returning Visits",
            Url = "dimensions=" + Encode("ga:visitorType") + "&metrics=" + Encode("ga:sessions"),
            Desc = "This query returns the number of new visits vs returning visits."
        });
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Visits by Country",
            Url = "dimensions=" + Encode("ga:country") + "&metrics=" + Encode("ga:sessions"),
            Desc = "This query returns a breakdown of your visits by country, sorted by number of visits."
        });
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Browser and Operating System",
            Url = "dimensions=" + Encode("ga:operatingSystem,ga:operatingSystemVersion,ga:browser,ga:browserVersion") + "&metrics=" + Encode("ga:sessions"),
            Desc = "This query returns a breakdown of visits by the Operating System, web browser, and browser version used."
        });
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Time on Site",
            Url = "metrics="+Encode("ga:sessions,ga:sessionDuration"),
            Desc = "This query returns the number of visits and total time on site, which can be used to calculate average time on site."
        });

        // In the sort parameter a leading '-' orders by that metric in descending order, here by
        // sessions.
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "All Traffic Sources - Usage",
            Url = "dimensions=" + Encode("ga:source,ga:medium") + "&metrics=" + Encode("ga:sessions,ga:pageviews,ga:sessionDuration ,ga:exits") + "&sort=" + Encode("-ga:sessions"),
            Desc = "This query returns the site usage data broken down by source and medium, sorted by visits in descending order."
        });

        Feeds.Add(new GATemplateFeeds()
        {
            Name = "All Traffic Sources - Goals",
            Url = "dimensions=" + Encode("ga:source,ga:medium") + "&metrics=" + Encode("ga:sessions,ga:goal1Starts,ga:goal1Completions,ga:goal1Value,ga:goalStartsAll,ga:goalCompletionsAll,ga:goalValueAll") + "&sort=" + Encode("-ga:goalCompletionsAll"),
            Desc = "This query returns data for the first and all goals defined, sorted by total goal completions in descending order."
        });

        Feeds.Add(new GATemplateFeeds()
        {
            Name = "All Traffic Sources - E-Commerce",
            Url = "dimensions=" + Encode("ga:source,ga:medium") + "&metrics=" + Encode("ga:sessions,ga:transactionRevenue,ga:transactions,ga:uniquePurchases") + "&sort=" + Encode("-ga:sessions"),
            Desc = "This query returns information on revenue generated through the site for the given time span, sorted by visits in descending order."
        });

        // The filters parameter restricts rows by a dimension condition, here keeping only rows
        // whose medium equals referral. The '==' is escaped together with the rest of the value.
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Referring Sites",
            Url = "dimensions=" + Encode("ga:source") + "&metrics=" + Encode("ga:pageviews,ga:sessionDuration,ga:exits") + "&filters=" + Encode("ga:medium==referral") + "&sort=" + Encode("-ga:pageviews"),
            Desc = "This query returns a list of domains and how many visits each referred to your site, sorted by pageviews in descending order."
        });
        // Within one filters value a comma joins conditions with OR, so a row matches if its
        // medium equals any of the listed values.
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Search Engines",
            Url = "dimensions=" + Encode("ga:source") + "&metrics=" + Encode("ga:pageviews,ga:sessionDuration ,ga:exits") + "&filters=" + Encode("ga:medium==cpa,ga:medium==cpc,ga:medium==cpm,ga:medium==cpp,ga:medium==cpv,ga:medium==organic,ga:medium==ppc") + "&sort=" + Encode("-ga:pageviews"),
            Desc = "This query returns site usage data for all traffic by search engine, sorted by pageviews in descending order."
        });
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Search Engines - Organic Search",
            Url = "dimensions=" + Encode("ga:source") + "&metrics=" + Encode("ga:pageviews,ga:sessionDuration,ga:exits") + "&filters=" + Encode("ga:medium==organic") + "&sort=" + Encode("-ga:pageviews"),
            Desc = "This query returns site usage data for organic traffic by search engine, sorted by pageviews in descending order."
        });
        // Same shape as the combined search-engine entry above, but the organic medium is left out
        // of the OR list, keeping only the paid mediums.
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Search Engines - Paid Search",
            Url = "dimensions=" + Encode("ga:source") + "&metrics=" + Encode("ga:pageviews,ga:sessionDuration,ga:exits") + "&filters=" + Encode("ga:medium==cpa,ga:medium==cpc,ga:medium==cpm,ga:medium==cpp,ga:medium==cpv,ga:medium==ppc") + "&sort=" + Encode("-ga:pageviews"),
            Desc = "This query returns site usage data for paid traffic by search engine, sorted by pageviews in descending order."
        });
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Keywords",
            Url = "dimensions=" + Encode("ga:keyword") + "&metrics=" + Encode("ga:sessions"),
            Desc ="This query returns visits broken down by search engine keywords used, sorted by visits in descending order."
        });

        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Top Content",
            Url = "dimensions=" + Encode("ga:pagePath") + "&metrics=" + Encode("ga:pageviews,ga:uniquePageviews,ga:sessionDuration ,ga:bounces,ga:entrances,ga:exits") + "&sort=" + Encode("-ga:pageviews"),
            Desc = "This query returns your most popular content, sorted by most pageviews."
        });
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Top Landing Pages",
            Url = "dimensions=" + Encode("ga:landingPagePath") + "&metrics=" + Encode("ga:entrances,ga:bounces") + "&sort=" + Encode("-ga:entrances"),
            Desc = "This query returns your most popular landing pages, sorted by entrances in descending order."
        });
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Top Exit Pages",
            Url = "dimensions=" + Encode("ga:exitPagePath") + "&metrics=" + Encode("ga:exits,ga:pageviews") + "&sort=" + Encode("-ga:exits"),
            Desc = "This query returns your most common exit pages, sorted by exits in descending order."
        });
        // Last entry added, so it ends up at the end of Feeds unless something else changes the
        // list later.
        Feeds.Add(new GATemplateFeeds()
        {
            Name = "Site Search - Search Terms",
            Url = "dimensions=" + Encode("ga:searchKeyword") + "&metrics=" + Encode("ga:searchUniques") + "&sort=" + Encode("-ga:searchUniques"),
            Desc = "This query returns the number of visits broken down by internal site search, sorted by number of unique searches for a keyword in descending order."
        });
    }
}
