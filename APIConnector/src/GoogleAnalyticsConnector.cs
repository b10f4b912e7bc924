/*
 * Exposes Google Analytics reporting and management data as named tables that a host requests one
 * at a time. PopulateTableSet builds the OAuth2 helper, the shared parameter objects and the table
 * definitions; the request path in onRequestTable depends on the fields it sets, so it must run
 * first. onRequestTable copies the current parameter values into an Inputs object, builds a v3 URL
 * or a v4 JSON body, and writes DataTables to the request package. Paged v3 calls go through
 * EnumeratePagedAPIResponse and get, which wait on a per-user call throttler and then run the HTTP
 * call inside a per-profile synchronisation runner. processTable, getTypedDataTable and
 * createTable turn each converted XML page into rows.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.SynchronisationAndThrottling;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using APIConnector;

// ReSharper disable once CheckNamespace
public class GoogleAnalyticsConnector : APIConnectorInterfaces.APIConnectorBase, 
	APIConnectorInterfaces.Interfaces.Connector_Interfaces.ICanRunCommand,
	APIConnectorInterfaces.Interfaces.Connector_Interfaces.IAmAnInterfaceWhichCanBeAppliedToAConnector
{
    public override string Name
	{
		get { return "Garvovex Google Analytics Connector"; }
	}

	public override string HelpUrl { get { return ConvertHelpIdToURL("helpid:Google_analytics_connector"); } }
    public override string APIVersion { get { return "v3"; } }
    
    private const string API_ROOT = "https://www.googleapis.com/analytics/v3";
    private const string API_ROOT_V4 = "https://analyticsreporting.googleapis.com/v4";
    /// <summary>
    /// Both feed roots are matched as plain, case-sensitive string prefixes by the feed validator
    /// and by FixFeed. A full URI counts as a feed only when it starts with exactly one of these
    /// values, scheme included.
    /// </summary>
    private const string OLD_FEED_ROOT = "https://www.google.com/analytics/feeds/data";
    private const string NEW_FEED_ROOT = "https://www.googleapis.com/analytics/v3/data/ga";
    /// <summary>
    /// The pattern has no separator characters, so two dates joined with '-' in the TimePeriod
    /// picker values can be split apart again on that character in getDates.
    /// </summary>
    private const string FORMAT = "ddMMyyyy";

    /// <summary>
    /// Runs before any table request. It creates the quota user, the OAuth2 implementation and
    /// helper, and every ParameterSimple field. It then registers the tables, each with its
    /// required and optional parameters. The parameter objects are instance fields shared by all
    /// later requests, and onRequestTable reads their CurrentValue. Picker populators are attached
    /// only when IsRunningIntegratedInSense is false. In that mode the pickers load their lists
    /// lazily from the API.
    /// </summary>
    protected override void PopulateTableSet(TableSet ts)
    {
        // onRequestTable, getSegments, getWebProfiles and EnumeratePagedAPIResponse all call
        // _quotaUser.GetWithParam, so this field must be set before any of them run.
        _quotaUser = new QuotaUser(Encryptor, "quotaUser", HostServices.Environment.UserID, 40);
        var extConfig = new APIConnectorInterfaces.ExternalConfigWrapper(HostServices.Environment.ExternalConfig);
        // Client credentials come from external configuration only when AreAllOAuth2ValuesPresent
        // is true, and only that branch passes a redirect URL. Otherwise the embedded encrypted id
        // and secret are decrypted and no redirect URL is given. Both branches request the same
        // scope string.
        if (extConfig.AreAllOAuth2ValuesPresent())
        {
            _oauth2Implementation = 
                new GoogleOAuth2Implementation(HostServices.APICallTracker,
                extConfig.CLIENT_ID, extConfig.CLIENT_SECRET, "email profile https://www.googleapis.com/auth/analytics.readonly", extConfig.REDIRECT_URL);
        }
        else
        {
            string client_ID = Encryptor.Decrypt("ENCRYPTED_CLIENT_ID_PLACEHOLDER");
            string client_secret = Encryptor.Decrypt("ENCRYPTED_CLIENT_SECRET_PLACEHOLDER");
            _oauth2Implementation = 
                new GoogleOAuth2Implementation(HostServices.APICallTracker,
                client_ID, client_secret, "email profile https://www.googleapis.com/auth/analytics.readonly");
        }
        // The helper wraps the implementation just built. get and the direct GET/POST calls in
        // onRequestTable all go through it, so the request hook and retry strategy attached next
        // apply to each of those calls. getMetricOrDimension uses a separate plain HTTP helper
        // instead.
        _oauth2APIHelper = HostServices.GetOAuth2WithRefreshTokenAPIHelper(_oauth2Implementation);
        _oauth2APIHelper.ConfigureRequest += _httpOAuth2_ConfigureRequest;
        // The retry strategy is passed as a factory method, not an instance, so
        // getGoogleRetryStrategy decides per use what a retryable failure is.
        _oauth2APIHelper.UnderlyingHttpHelper.SetRetryStrategy(getGoogleRetryStrategy);
        // onRequestTable reads refresh_token from this parameter, and every authenticated call
        // needs that token.
        pOAuth2 = new ParameterOAuth2Token(_oauth2Implementation);
        pFeed = new ParameterSimple("feed")
        {
            Label = "Query URI",
            Notes = "Note that you only need to enter the part after the ?. See also table note about samplingLevel parameter.",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING
        };
        // The feed is trimmed only for these checks. Only APIConnectorException is turned into an
        // invalid-parameter error keyed to the feed parameter. Other exceptions raised by the
        // parse propagate unchanged, such as a Uri format error.
        pFeed.AddValidationRule(new CustomValidationRule(feed =>
        {
            try
            {
                if (!string.IsNullOrEmpty(feed))
                {
                    feed = feed.Trim();
                    // Anything IsQueryOnly accepts skips the prefix test, including a relative
                    // query string. An absolute URI passes only if it starts with one of the two
                    // feed roots.
                    if (!IsQueryOnly(feed) && !feed.StartsWith(OLD_FEED_ROOT) && !feed.StartsWith(NEW_FEED_ROOT))
                    {
                        throw new APIConnectorInterfaces.Exceptions.APIConnectorInvalidParameterException(
                            "If you specify a full URI it must be a valid Google Analytics feed URI. " +
                            "Try entering only the part after the ?.", pFeed.Key, this);
                    }
                }

                // The returned profile id is discarded. The call is here only so that a feed with
                // no usable ids=ga:<id> entry fails validation now instead of at request time.
                GetProfileIdFromUrl(feed);
            }
            catch (APIConnectorInterfaces.Exceptions.APIConnectorException ex)
            {
                throw new APIConnectorInterfaces.Exceptions.APIConnectorInvalidParameterException(ex.Message, null, pFeed.Key, this);
            }
        }));
        pWebPropertyID = new ParameterSimple("webPropertyID")
        {
            Label = "Web Property ID",
            Notes = "You can get this from the id column of the WebProperties table.",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING
        };
        pAccountID = new ParameterSimple("accountID")
        {
            Label = "Account ID",
            Notes = "You can get this from the id column of the Accounts table.",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING
        };
        pUnsampledReportID = new ParameterSimple("unsampledReportID")
        {
            Label = "Unsampled Report ID",
            Notes = "You can get this from the UnsampledReportInsert or UnsampledReportsList tables.",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING
        };
        // The id may be entered bare or already prefixed with ga:. buildFeed in onRequestTable
        // adds the prefix only when it is missing.
        pMCFIDs = new ParameterSimple("mcfIDs")
        {
            Label = "Web Profile ID",
            Notes = "e.g. 12345678. You can take this from the id column of the WebProfiles table.",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING // Yes 'string' with ids=ga:...
        };
        pMCFMetrics = new ParameterSimple("mcfMetrics")
        {
            Label = "Metrics",
            Notes = "e.g. mcf:totalConversions,mcf:totalConversionValue. Can specify a comma separated list of up to 10 metrics.",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING
        };
        pMCFDimensions = new ParameterSimple("mcfDimensions")
        {
            Label = "Dimensions",
            Notes = "e.g. mcf:source,mcf:keyword. Can specify a comma separated list of up to 7 dimensions.",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING
        };
        pMCFFilters = new ParameterSimple("mcfFilters")
        {
            Label = "Filters",
            Notes = "e.g. mcf:source==google",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING
        };
        // onRequestTable adds a leading '?' when it is missing and appends this text directly to
        // the realtime path. It must therefore hold only query parameters, and it needs an
        // ids=ga:<id> entry because GetProfileIdFromUrl is called on it before the request.
        pRealtimeQuery = new ParameterSimple("realtimeQuery")
        {
            Label = "Realtime Query",
            Notes = "e.g. ids=ga:25403314&dimensions=rt:userType&metrics=rt:activeUsers",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING
        };
        // Read with CurrentValueAsDate. The MCF URL builder passes both dates to ToGoogleDate,
        // which throws when a date is null. DataFromTemplateQuery adds each date only when it has
        // a value.
        pStartDate = new ParameterSimple("startDate")
        {
            Label = "Start Date",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.DATETIME
        };
        pEndDate = new ParameterSimple("endDate")
        {
            Label = "End Date",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.DATETIME
        };
        // The link markup goes into the notes here. In integrated mode it is replaced below by
        // plain text with the address in brackets.
        var unsampledLink = buildLink("https://developers.google.com/analytics/devguides/config/mgmt/v3/mgmtReference/management/unsampledReports#resource", 
            "management.unsampledReport", true);
        var notes = "You should supply a " + unsampledLink + " JSON object.";
        pUnsampledReportJSON = new ParameterSimple("unsampledReportJSON")
        {
            Label = "Unsampled Report Request (JSON)",
            Notes = notes,
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.JSON,
            UiType = eParameterExUIType.JSON,
            InputHeight = 400
        };
        if (HostServices.Environment.IsRunningIntegratedInSense)
        {
            pUnsampledReportJSON.Notes = "You should supply a management.unsampledReport JSON object. " +
                "[https://developers.google.com/analytics/devguides/config/mgmt/v3/mgmtReference/management/unsampledReports#resource]";
        }

        // Uses the same "profileId" key as pProfileId but a separate second identifier. The
        // unsampled-report tables use it, while DataFromTemplateQuery uses pProfileId. When the
        // optional value is missing, its additional-URL mode substitutes for a string constant in
        // the URL.
        pProfileIdDefaultsToAll = new ParameterSimple("profileId", "profileIdDefaultsToAll")
        {
            Label = "Profile ID",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING,
            AdditionalUrlParameterMode = eIncludeInAdditionalUrlParametersMode.SUBSTITUTE_FOR_STRING_CONSTANT_IN_URL_IF_OPTIONAL_AND_MISSING,
            UiType = eParameterExUIType.PICKER,
            PossibleValueSource = ParameterSimple.ePossibleValueSource.LIVE
        };
        // Regex.Match is unanchored, so the rule passes whenever a run of digits appears anywhere
        // in the value. The error message reports pProfileId's key.
        pProfileIdDefaultsToAll.AddValidationRule(new CustomValidationRule(str =>
        {
            if (!Regex.Match(str, "[0-9]+").Success)
            {
                throw new APIConnectorInterfaces.Exceptions.APIConnectorInvalidParameterException(
                    $"The following profile id is not valid: {str}. Only digits are accepted.", pProfileId.Key, this);
            }
        }));
        pProfileId = new ParameterSimple("profileId")
        {
            Label = "Profile ID",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING,
            UiType = eParameterExUIType.PICKER,
            PossibleValueSource = ParameterSimple.ePossibleValueSource.LIVE
        };
        // The same unanchored digit test as the rule above, here applied to the profile id used by
        // DataFromTemplateQuery.
        pProfileId.AddValidationRule(new CustomValidationRule(str =>
        {
            if (!Regex.Match(str, "[0-9]+").Success)
            {
                throw new APIConnectorInterfaces.Exceptions.APIConnectorInvalidParameterException(
                    $"The following profile id is not valid: {str}. Only digits are accepted.", pProfileId.Key, this);
            }
        }));
        // buildJSON splits the current value on commas, and each piece becomes one metric
        // expression in the v4 request.
        pMetrics = new ParameterSimple("Metrics")
        {
            Label = "Metrics",
            Notes = "List up to 10 metrics.",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING,
            UiType = eParameterExUIType.STRING_ARRAY
        };
        // Split on commas in buildJSON, with each piece sent as one dimension name. Supplying
        // segments adds ga:segment to this list.
        pDimensions = new ParameterSimple("Dimensions")
        {
            Label = "Dimensions",
            Notes = "List up to 7 dimensions.",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING,
            UiType = eParameterExUIType.STRING_ARRAY
        };
        // Filled by the same populator as the two profile-id pickers. The chosen id is sent
        // unchanged as viewId in the v4 reports:batchGet body.
        pViewId = new ParameterSimple("ViewId")
        {
            Label = "View",
            Notes = "",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING,
            UiType = eParameterExUIType.PICKER
        };
        pMetricExpression = new ParameterSimple("MetricExpression")
        {
            Label = "Metric Expression",
            Notes = "Add the metric expression and the friendly name, format example: ga:newUser/ga:Users, Precentage of new users",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING
        };
        // Comma-separated segment ids. When any are supplied, buildJSON also adds a ga:segment
        // dimension, so the response has a segment column.
        pSegments = new ParameterSimple("Segments")
        {
            Label = "Segments",
            Notes = "Add this to request a subset of your Analytics data.",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING,
            UiType = eParameterExUIType.STRING_ARRAY
        };
        pTimePeriod = new ParameterSimple("TimePeriod")
        {
            Label = "Time Period",
            Notes = "With the \".... back\" options, you can adjust your script to match the specific date range you require.",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING,
            UiType = eParameterExUIType.PICKER
        };
        // These three values are computed from DateTime.Today when the table set is populated, not
        // when a request runs. An instance that stays alive past midnight keeps offering the
        // earlier ranges. For example, "One Week back" is today minus 7 days through today minus 1
        // day, each formatted as ddMMyyyy and joined by '-'. The trailing* values are resolved
        // later by getDates, at request time.
        var d = DateTime.Today;
        pTimePeriod.SetPossibleValues(new[]
        {
            new PossibleParameterValue($"{d.AddDays(-7).EXT_ToStringInvariant(FORMAT)}-{d.AddDays(-1).EXT_ToStringInvariant(FORMAT)}", "One Week back"),
            new PossibleParameterValue($"{d.AddDays(-1).AddMonths(-1).EXT_ToStringInvariant(FORMAT)}-{d.AddDays(-1).EXT_ToStringInvariant(FORMAT)}", "One Month back"),
            new PossibleParameterValue($"{d.AddDays(-1).AddYears(-1).EXT_ToStringInvariant(FORMAT)}-{d.AddDays(-1).EXT_ToStringInvariant(FORMAT)}", "One Year back"),
            new PossibleParameterValue("trailingweek", "Trailing Week"),
            new PossibleParameterValue("trailingmonth", "Trailing Month"),
            new PossibleParameterValue("trailingyear", "Trailing Year")
        });

        // The default "DEFAULT" is one of the samplingLevel values. buildJSON sends any non-empty
        // value as samplingLevel.
        pSampling = new ParameterSimple("Sampling")
        {
            Label = "Sampling",
            Notes = "Use this parameter to set the sampling level (i.e. the number of sessions used to calculate the result).",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING,
            UiType = eParameterExUIType.PICKER,
            DefaultValue = "DEFAULT"
        };
        pSampling.SetPossibleValues(samplingLevel);

        // The refresh-token setting is read once here and captured by the lambdas below. The
        // profile and segment pickers therefore use the token saved at population time. With an
        // empty token those two populators do nothing and their lists stay empty. The metric and
        // dimension populators run regardless, because they call the metadata endpoint without a
        // token.
        if (!HostServices.Environment.IsRunningIntegratedInSense)
        {
            var encryptedRefreshToken = Settings.GetSetting(APIConnectorInterfaces.CONSTS.WellKnownSettingsKeys.OAUTH2_ENCRYPTED_REFRESH_TOKEN, "").ToString();
            Action updateProfilesFunc = () =>
            {
                if (!string.IsNullOrEmpty(encryptedRefreshToken))
                {
                    populateWebProfiles(encryptedRefreshToken);
                }
            };
            Action updateSegmentsFunc = () =>
            {
                if (!string.IsNullOrEmpty(encryptedRefreshToken))
                {
                    getSegments(encryptedRefreshToken);
                }
            };
            Action updateDimensionsFunc = () =>
            {
                getMetricOrDimension("DIMENSION");
            };
            Action updateMetricsFunc = () =>
            {
                getMetricOrDimension("METRIC");
            };
            // The three profile-related pickers share one populator. populateWebProfiles sets the
            // lists of all three, so triggering any one of them fills the others too.
            pProfileIdDefaultsToAll.PopulatePossibleValues = updateProfilesFunc;
            pProfileId.PopulatePossibleValues = updateProfilesFunc;
            pViewId.PopulatePossibleValues = updateProfilesFunc;
            pDimensions.PopulatePossibleValues = updateDimensionsFunc;
            pMetrics.PopulatePossibleValues = updateMetricsFunc;
            pSegments.PopulatePossibleValues = updateSegmentsFunc;
        }
        pPrebuiltQuery = new ParameterSimple("prebuiltQuery")
        {
            Label = "Query",
            ParameterMode = eInputParameterMode.OPTIONAL,
            Type = eInputParameterType.STRING,
            UiType = eParameterExUIType.PICKER
        };
        // Each template's Url becomes the stored value. DataFromTemplateQuery appends it with '&'
        // after the ids and max-results parameters, so it must be a query fragment.
        pPrebuiltQuery.SetPossibleValues(GATemplateFeeds.Feeds.Select(x => new PossibleParameterValue(x.Url, x.Name)).ToArray());

        // GoogleOAuth2Implementation.CheckAuthTable marks this as the connection check. Its notes
        // embed the revoke-access URL from GetRevokeAccessURL.
        ts.AddTableDefinition(new GoogleTable("CanAuthenticate"))
            .SetIsConnectionCheckTable(GoogleOAuth2Implementation.CheckAuthTable)
            .AsRequired(pOAuth2).SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(GetRevokeAccessURL()));

        // CreateReport is registered only outside integrated mode, which is also the only mode in
        // which its View, Dimensions, Metrics and Segments pickers get populators.
        if (!HostServices.Environment.IsRunningIntegratedInSense)
        {
            ts.AddTableDefinition(new GoogleTable("CreateReport"))
                .AsRequired(pOAuth2, pViewId)
                .AsOptional(pTimePeriod, pDimensions, pMetrics, pSegments, pSampling)
                .SetTags("Create Reports")
                .SetNotes("Select dimensions, metrics and segments to create your own report for a web profile during a specific time period.");
        }
        // onRequestTable builds the request URLs for the tables given an empty UrlTemplate. These
        // typed tables take their columns from the response's column headers through
        // getTypedDataTable.
        ts.AddTableDefinition(new GoogleTable("DataFromQueryURI") { UrlTemplate = "" })
                        .SetNotes("You should build and test your query <a target='_blank' href='" + "http://ga-dev-tools.appspot.com/explorer/" + "'>here</a> and then copy the Query URI into the input for this table." +
                                  "<br /><br />Note that you only need to enter the part from the ? onwards.")
            .AsRequired(pOAuth2, pFeed).SetAsTyped();

        ts.AddTableDefinition(new GoogleTable("DataFromQueryURIQueryInfo") { UrlTemplate = "" })
            .SetNotes("Returns information about the specified query (to the DataFromQueryURI table). This can be particularly useful to check whether the data coming back is <a target='_blank' href='" +
                      "https://developers.google.com/analytics/resources/concepts/gaConceptsSampling" + "'>sampled</a>.")
            .AsRequired(pOAuth2, pFeed).SetAsTyped();

        ts.AddTableDefinition(new GoogleTable("DataFromTemplateQuery") { UrlTemplate = "" })
                .SetNotes("Allows you to select from a number of common prebuilt queries." + 
                    "<br /><br />Note that these are taken mainly from <a href='https://developers.google.com/analytics/devguides/reporting/core/v3/common-queries' " +
                     "target='_blank'>this page</a>.")
            .AsRequired(pOAuth2, pProfileId, pPrebuiltQuery, pStartDate, pEndDate).SetAsTyped();

        // MCFData and MCFDataQueryInfo share the same required and optional parameters because
        // both build their URL with the same buildFeed function.
        ts.AddTableDefinition(new GoogleTable("MCFData"))
            .SetNotes("Allows you to query for Google Analytics Multi-Channel Funnels report data." +
                      "<br /><br />See <a target='_blank' href='" + "https://developers.google.com/analytics/devguides/reporting/mcf/dimsmets/" +
                      "'>this link</a> for a full list of dimensions and metrics which you can enter and <a target='_blank' href='" +
                      "https://developers.google.com/analytics/devguides/reporting/mcf/v3/reference" + "'>this link</a> for some example inputs.")
            .AsRequired(pOAuth2, pMCFIDs, pMCFMetrics, pStartDate, pEndDate)
            .AsOptional(pMCFDimensions, pMCFFilters)
            .SetAsTyped();

        ts.AddTableDefinition(new GoogleTable("MCFDataQueryInfo"))
            .SetNotes("Returns information about the specified query (to the MCFData table). This can be particularly useful to check whether the data coming back is <a target='_blank' href='" +
                      "https://developers.google.com/analytics/devguides/reporting/mcf/v3/reference#sampling" + "'>sampled</a>.")
            .AsRequired(pOAuth2, pMCFIDs, pMCFMetrics, pStartDate, pEndDate)
            .AsOptional(pMCFDimensions, pMCFFilters);

        ts.AddTableDefinition(new GoogleTable("RealtimeData") { UrlTemplate = "" })
                .SetNotes("Enables you to request real time data allowing you to report on the activity occurring on your property right now." +
                          "<br /><br />Your query should be of the form 'ids=ga:XXXXXX&dimensions=DIM1,DIM2&metrics=METRIC1,METRIC2'. You can find information on the " +
                          "supported dimensions and metrics <a target='_blank' href='https://developers.google.com/analytics/devguides/reporting/realtime/dimsmets/" + "'>here</a>.")
            .AsRequired(pOAuth2, pRealtimeQuery).SetAsTyped();

        ts.AddTableDefinition(new GoogleTable("MetaDataColumns") { UrlTemplate = "/metadata/reportType/columns" })
            .SetNotes("Returns a list of the supported dimensions and metrics with additional info about each.")
            .AsRequired(pOAuth2);

        ts.AddTableDefinition(new GoogleTable("Accounts") { UrlTemplate = "/v3/management/accounts/" }
            .SetColsToRemove("childLink_href", "childLink_type"))
            .SetNotes("Lists all accounts to which the user has access.")
            .AsRequired(pOAuth2);

        ts.AddTableDefinition(new GoogleTable("WebProperties") { UrlTemplate = "" }
            .SetColsToRemove("selfLink", "kind", "parentLink_href", "parentLink_type", "childLink_href", "childLink_type"))
            .SetNotes("Lists web properties to which the user has access.")
            .AsRequired(pOAuth2); 

        // onRequestTable requests the same ~all profile listing for this table as getWebProfiles
        // uses for the pickers.
        ts.AddTableDefinition(new GoogleTable("WebProfiles") { UrlTemplate = "/management/accounts/~all/webproperties/~all/profiles" }
            .SetColsToRemove("selfLink", "kind", "parentLink_href", "parentLink_type", "childLink_href", "childLink_type"))
            .SetNotes("Lists views (profiles) to which the user has access.").AsRequired(pOAuth2);

        ts.AddTableDefinition(new GoogleTable("CustomDimensions")
            .SetNotes("Lists custom dimensions to which the user has access.").AsRequired(pOAuth2, pAccountID, pWebPropertyID));

        ts.AddTableDefinition(new GoogleTable("CustomMetrics")
            .SetNotes("Lists custom metrics to which the user has access.").AsRequired(pOAuth2, pAccountID, pWebPropertyID));

        ts.AddTableDefinition(new GoogleTable("Segments") { UrlTemplate = "/management/segments" }
            .SetNotes("Lists advanced segments to which the user has access.").AsRequired(pOAuth2));

        ts.AddTableDefinition(new GoogleTable("Goals") { UrlTemplate = "/management/accounts/{accountId}/webproperties/{webPropertyId}/profiles/{profileId}/goals" }
            .SetNotes("Lists goals to which the user has access.").AsRequired(pOAuth2));

        // The three unsampled-report tables build their paths from the same accountID,
        // webPropertyID and pProfileIdDefaultsToAll values. An id returned by Insert or List can
        // therefore be passed to Get with the same three inputs.
        ts.AddTableDefinition(new GoogleTable("UnsampledReportsInsert")).AsRequired(pOAuth2, 
                pAccountID, pWebPropertyID, pProfileIdDefaultsToAll, pUnsampledReportJSON)
            .SetTags("Unsampled Reports") // this is how we specify an optional folder for these tables to belong to.
            .SetNotes($"{"Available to Google Analytics Premium (Analytics 360) users only."}<br /><br />" +
                      $"Creates a new unsampled report. You should supply a " +
                      $"<a href='{"https://developers.google.com/analytics/devguides/config/mgmt/v3/mgmtReference/management/unsampledReports#resource"}' " +
                      $"target='_blank'>management.unsampledReport JSON</a> " +
                      $"object with end-date, metrics, start-date and title properties and optionally dimensions, filters and segment properties " +
                      $"(see also <a href='{"https://developers.google.com/analytics/devguides/config/mgmt/v3/mgmtReference/management/unsampledReports/insert#examples"}' " +
                      $"target='_blank'>this page</a>).");

        ts.AddTableDefinition(new GoogleTable("UnsampledReportsList")).AsRequired(pOAuth2, pAccountID, pWebPropertyID, pProfileIdDefaultsToAll)
            .SetTags("Unsampled Reports") // this is how we specify an optional folder for these tables to belong to
            .SetNotes($"{"Available to Google Analytics Premium (Analytics 360) users only."}<br /><br />" +
                      "Lists unsampled reports to which the user has access.");

        ts.AddTableDefinition(new GoogleTable("UnsampledReportsGet")).AsRequired(pOAuth2, 
                pAccountID, pWebPropertyID, pProfileIdDefaultsToAll, pUnsampledReportID)
            .SetTags("Unsampled Reports") // this is how we specify an optional folder for these tables to belong to.
            .SetNotes($"{"Available to Google Analytics Premium (Analytics 360) users only."}<br /><br />" +
                      "Returns information for a single unsampled report. You can get the input ID from the UnsampledReportInsert or UnsampledReportsList tables.");
    }

    /// <summary>
    /// Returns true for null or empty input. It also returns true for anything the Uri constructor
    /// rejects, such as "ids=ga:1&amp;metrics=ga:users" with no scheme. For an absolute URI,
    /// GetLeftPart(UriPartial.Path) returns at least the scheme and authority, so the result is
    /// false. The feed validator then requires such a URI to start with one of the feed roots.
    /// </summary>
    public static bool IsQueryOnly(string url)
    {
        if (string.IsNullOrEmpty(url)) return true;
        try
        {
            Uri uri = new Uri(url);
            if (!string.IsNullOrEmpty(uri.GetLeftPart(UriPartial.Path)))
            {
                return false;
            }
            return true;
        }
        catch (Exception)
        {
            return true;
        }
    }

    /// <summary>
    /// Fetches the whole metadata column list on each call, so populating dimensions and metrics
    /// makes two separate requests. Only PUBLIC items of the requested type are kept. Each becomes
    /// a picker entry whose value is the column id and whose label is "uiName (group)". Any type
    /// other than "METRIC" writes to the dimensions picker.
    /// </summary>
    private void getMetricOrDimension(string type)
    {
        var content = HostServices.GetHttpHelper().Get("https://www.googleapis.com/analytics/v3/metadata/ga/columns");
        var dims = DataHelper.ConvertJsonToXml(content).SelectNodes("DATA/items").Cast<XmlNode>()
                .Where(a => a["attributes"]["status"].InnerText == "PUBLIC")
                .Where(a => a["attributes"]["type"].InnerText == type)
                .Select(a => new PossibleParameterValue(a["id"].InnerText, a["attributes"]["uiName"].InnerText + " (" + a["attributes"]["group"].InnerText + ")"))
                .ToArray();
        if (type == "METRIC") pMetrics.SetPossibleValues(dims);
        else pDimensions.SetPossibleValues(dims);
    }

    /// <summary>
    /// Walks every page of the segment listing and gathers each item's segmentId as the value and
    /// its name as the label. The list then replaces the Segments picker's values. A dummy progress
    /// object is used because no table request is running, and the no-op runner means no
    /// per-profile synchronisation is applied.
    /// </summary>
    private void getSegments(string encryptedRefreshToken)
    {
        var refreshToken = Encryptor.Decrypt(encryptedRefreshToken);
        var q = _quotaUser.GetWithParam();
        IProgress progress = new APIConnectorInterfaces.Dummy_Implementations.DummyProgress();
        var trackingInfo = TrackingInfo.Operation("getSegments");
        var docs = EnumeratePagedAPIResponse($"/management/segments/?{q}", progress, trackingInfo, refreshToken, NoSynchronisationPrimitive.DEFAULT_NO_RUNNER);
        var possibleValues = new System.Collections.Generic.List<PossibleParameterValue>();
        foreach (var doc in docs)
        {
            foreach (var item in doc.SelectNodes("DATA/items").Cast<XmlNode>()
                .Select(a => new PossibleParameterValue(a["segmentId"].InnerText, a["name"].InnerText))
                .ToArray())
            {
                possibleValues.Add(item);
            }
        }
        pSegments.SetPossibleValues(possibleValues.ToArray());
    }

    /// <summary>
    /// Handles only the "GetItemsByProperty" command with data "DataFromTemplateQuery_profileId".
    /// It returns the profile id-to-label collection from getWebProfiles. Any other command id or
    /// data returns null. A missing or empty encrypted refresh token in connectionProperties throws
    /// instead of returning.
    /// </summary>
    public object RunCommand(string dalnebexCommandID, System.Collections.Specialized.NameValueCollection connectionProperties, string dalnebexCommandData)
    {
        if (dalnebexCommandID == "GetItemsByProperty" && dalnebexCommandData == "DataFromTemplateQuery_profileId")
        {
            if (string.IsNullOrEmpty(connectionProperties[CONSTS.WellKnownSettingsKeys.OAUTH2_ENCRYPTED_REFRESH_TOKEN]))
            {
                throw new APIConnectorInterfaces.Exceptions.APIConnectorException(
                    $"Cannot find value for {CONSTS.WellKnownSettingsKeys.OAUTH2_ENCRYPTED_REFRESH_TOKEN} in parameters passed to " +
                    "GoogleAnalyticsConnector.RunCommand for command=" + dalnebexCommandID + ".", this);
            }
            else
            {
                return this.getWebProfiles(connectionProperties[CONSTS.WellKnownSettingsKeys.OAUTH2_ENCRYPTED_REFRESH_TOKEN]);
            }
        }
        return null;
    }

    /// <summary>
    /// Only HTTP 403 responses whose body names a rate-limit or quota reason are reported as
    /// retryable. The filter returns false for other 403 bodies and for every other status code.
    /// </summary>
    private IRetryWebRequestStrategy getGoogleRetryStrategy()
    {
        return WaitRetryStrategy.GetGoogleExponentialStrategy(wed =>
        {
            if (wed.StatusCode == 403)
            {
                var responseBody = wed.ResponseBody;
                if (responseBody.Contains("userRateLimitExceeded")) return true; // 10qps per user;
                // "userRateLimitExceeded" also contains "rateLimitExceeded", so this test alone
                // would already match the line above.
                if (responseBody.Contains("rateLimitExceeded")) return true;
                if (responseBody.Contains("quotaExceeded")) return true;
            }
            return false;
        });
    }

    /// <summary>
    /// Formats a date as yyyy-MM-dd with invariant culture, the form the v3 and v4 date parameters
    /// take. A null input throws, so callers with optional dates must check HasValue first.
    /// </summary>
    internal static string ToGoogleDate(DateTime? d)
    {
        if (d == null)
        {
            throw new APIConnectorInterfaces.Exceptions.APIConnectorException($"{nameof(ToGoogleDate)} passed null DateTime d.",
                typeof(GoogleAnalyticsConnector));
        }
        return d.Value.EXT_ToStringInvariant("yyyy-MM-dd");
    }

    /// <summary>
    /// Builds profile id to display label pairs in two paged passes. The first loads every web
    /// property into memory. The second walks every profile and labels it "&lt;property name&gt;
    /// (&lt;profile name&gt;)". The result is sorted by label, so picker entries appear
    /// alphabetically by site.
    /// </summary>
    private System.Collections.Specialized.NameValueCollection getWebProfiles(string encryptedRefreshToken)
    {
        var refreshToken = Encryptor.Decrypt(encryptedRefreshToken);
        var q = _quotaUser.GetWithParam();
        IProgress progress = new APIConnectorInterfaces.Dummy_Implementations.DummyProgress();
        var trackingInfo = TrackingInfo.Operation("getWebProfiles");
        var webProperties = EnumeratePagedAPIResponse($"/management/accounts/~all/webproperties/?{q}", progress, trackingInfo, refreshToken, NoSynchronisationPrimitive.DEFAULT_NO_RUNNER)
            .SelectMany(a => a.SelectNodes("DATA/items").Cast<XmlElement>()).ToList();
        // Single throws when no property or more than one property has the id. The catch turns
        // both cases into null, and the caller then falls back to the profile's websiteUrl.
        Func<string, string> findNameForWebSite = (uaId) =>
        {
            try
            {
                return webProperties.Single(a => a["id"].InnerText == uaId)["name"].InnerText;
            }
            catch (Exception)
            {
                return null;
            }
        };
        
        // Dictionary.Add throws on a repeated profile id. Each profile id must therefore appear
        // only once across all pages.
        Dictionary<string, string> dic = new Dictionary<string, string>();
        foreach (var xml in EnumeratePagedAPIResponse($"/management/accounts/~all/webproperties/~all/profiles/?{q}", progress, trackingInfo, refreshToken, NoSynchronisationPrimitive.DEFAULT_NO_RUNNER))
        {
            xml.SelectNodes("DATA/items").Cast<XmlElement>().ToList().ForEach(n =>
            {
                var webPropertyId = n["webPropertyId"].InnerText;
                var siteName = findNameForWebSite(webPropertyId);
                if (siteName == null) siteName = n["websiteUrl"].InnerText;
                dic.Add(n["id"].InnerText, $"{siteName} ({n["name"].InnerText})");
            });
        }
        var nvc = new System.Collections.Specialized.NameValueCollection();
        foreach (var keyValuePair in dic.OrderBy(a => a.Value))
        {
            nvc.Add(keyValuePair.Key, keyValuePair.Value);
        }
        return nvc;
    }

    /// <summary>
    /// Any failure here is logged and swallowed, including a decrypt error, an HTTP error or a
    /// duplicate id. The three profile pickers then keep whatever values they had before the call.
    /// </summary>
    private void populateWebProfiles(string encryptedRefreshToken)
    {
        try
        {
            var nvc = getWebProfiles(encryptedRefreshToken);
            var possibleValues = new System.Collections.Generic.List<PossibleParameterValue>();
            foreach (var o in nvc.AllKeys)
            {
                possibleValues.Add(new PossibleParameterValue(o, nvc[o]));
            }
            var possibleValuesArr = possibleValues.ToArray();
            pProfileIdDefaultsToAll.SetPossibleValues(possibleValuesArr);
            pProfileId.SetPossibleValues(possibleValuesArr);
            pViewId.SetPossibleValues(possibleValuesArr);
        }
        catch (Exception ex)
        {
            Logger.Error(this, ex, "Error in " + nameof(populateWebProfiles) + ".");
        }
    }

    /// <summary>
    /// A per-request snapshot of the parameter values, filled inside onRequestTable's validation
    /// callback. The shared parameter fields can then change without affecting a request already in
    /// progress.
    /// </summary>
    public class Inputs
    {
        public String refresh_token;
        public String feed;
        internal DateTime? startDate;
        internal DateTime? endDate;
        public String realtimeQuery;
        public String profileIdDefaultsToAll;
        public String profileId;
        public String prebuiltQuery;
        public String mcfIDs;
        public String mcfDims;
        public String pmcfMets;
        public String pMCFFilters;
        public String webPropertyID;
        public String accountID;
        public string unsampledReportJSON;
        public string unsampledReportID;
        public string dimension;
        public string metric;
        public string viewId;
        public string metricExpression;
        public string segments;
        public string timePeriod;
        public string sampling;
    };

    private QuotaUser _quotaUser;
    /// <summary>
    /// Created once in PopulateTableSet and shared by every request. Their CurrentValue depends on
    /// the request, so onRequestTable reads them only inside
    /// ValidateAndUpdateParameterCurrentValuesThreadSafe.
    /// </summary>
    private ParameterSimple pFeed, pMCFIDs, pMCFMetrics, pMCFDimensions, pMCFFilters, pRealtimeQuery, pStartDate, pEndDate, pProfileIdDefaultsToAll,
        pProfileId, pPrebuiltQuery, pWebPropertyID, pAccountID, pUnsampledReportJSON, pUnsampledReportID, pMetrics, pDimensions, pViewId,
        pMetricExpression, pSegments, pTimePeriod, pSampling;

    private APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.IOAuth2WithRefreshTokenAPIHelper _oauth2APIHelper;
    private ParameterOAuth2Token pOAuth2;
    private APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2.OAuth2Implementations.GoogleOAuth2Implementation _oauth2Implementation;
    /// <summary>
    /// Used as the Sampling picker's values, and sent unchanged as samplingLevel in the v4 body.
    /// </summary>
    private readonly string[] samplingLevel = { "SMALL", "LARGE", "DEFAULT" };

    /// <summary>
    /// Attached to the OAuth2 helper's ConfigureRequest event. It sets the request's content type
    /// only when the state carried with the request is the exact string "application/json". Any
    /// other state, including null, leaves the request unchanged.
    /// </summary>
    private void _httpOAuth2_ConfigureRequest(object sender, HttpHelperBeforeRequestEventArgs e)
    {
        var state = e.State as string;
        if (state != null && state == "application/json")
        {
            e.WebRequest.ContentType = "application/json";
        }
    }

    /// <summary>
    /// Makes one throttled and synchronised GET, then writes a single row of query metadata, such
    /// as total results, sampling figures, the date range and profile info. The st helper returns
    /// "" for any node missing from the response, so absent fields become empty cells rather than
    /// errors.
    /// </summary>
    private DataTable getSampledDataTable(string url, string refresh_token, string tableName, Action<Action> runSynchronised)
    {
        var d = get(refresh_token, url, TrackingInfo.Table(tableName), runSynchronised);
        var doc = DataHelper.ConvertJsonToXml(d);
        var st = new Func<string, string>(a =>
        {
            var t = doc.SelectSingleNode(a);
            if (t == null) return "";
            return t.InnerText;
        });
        using (var dt = new DataTable())
        {
            dt.Columns.Add("totalResults");
            dt.Columns.Add("containsSampledData");
            dt.Columns.Add("sampleSize");
            dt.Columns.Add("sampleSpace");
            dt.Columns.Add("startDate");
            dt.Columns.Add("endDate");
            dt.Columns.Add("profileId");
            dt.Columns.Add("accountId");
            dt.Columns.Add("webPropertyId");
            dt.Columns.Add("internalWebPropertyId");
            dt.Columns.Add("profileName");
            dt.Rows.Add(
                st("DATA/totalResults"), st("DATA/containsSampledData"), st("DATA/sampleSize"), st("DATA/sampleSpace"),
                st("DATA/query/start-date"), st("DATA/query/end-date"), st("DATA/profileInfo/profileId"), st("DATA/profileInfo/accountId"),
                st("DATA/profileInfo/webPropertyId"), st("DATA/profileInfo/internalWebPropertyId"), st("DATA/profileInfo/profileName")
                );
            return dt;
        }
    }

    /// <summary>
    /// Accepts a full URL, a query starting with "ids=", or one starting with "?ids=". The two bare
    /// forms are prefixed with a fixed absolute base so that Uri can parse them. For example,
    /// "ids=ga:12345&amp;metrics=ga:users" yields the query value "ga:12345" and returns "12345".
    /// </summary>
    public string GetProfileIdFromUrl(string urlOrQueryPart)
    {
        try
        {
            var url = urlOrQueryPart;
            if (urlOrQueryPart.ToLower().StartsWith("ids="))
            {
                url = $"http://www.domain.com?{urlOrQueryPart}";
            }
            if (urlOrQueryPart.ToLower().StartsWith("?ids="))
            {
                url = $"http://www.domain.com{urlOrQueryPart}";
            }
            var d = Web.ParseQueryString(new Uri(url).Query, false).EXT_ToDictionary();
            // The key match ignores case, so "IDS" also works. SingleOrDefault throws if more than
            // one key matches. When none matches, the default pair has a null key, which the next
            // test catches.
            var kvp = d.SingleOrDefault(a => a.Key.ToLower() == "ids");

            if (string.IsNullOrEmpty(kvp.Key))
            {
                throw new APIConnectorInterfaces.Exceptions.APIConnectorException($"Error locating ids=ga:XXXXXXX in {urlOrQueryPart}", this);
            }
            // Exactly two parts are required, and the first must be "ga" in any case. "ga:1:2" and
            // "mcf:1" are both rejected. The returned id is not checked for digits.
            var spl = kvp.Value.Split(':');
            if (spl.Count() != 2 || spl[0].ToLower() != "ga")
            {
                throw new APIConnectorInterfaces.Exceptions.APIConnectorException($"Error locating ids=ga:XXXXXXX in {urlOrQueryPart}", this);
            }
            return spl[1];
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// First normalises the feed with FixFeed. It then either rewrites every existing
    /// max-results=&lt;n&gt; or appends one. For example, "metrics=ga:users" with 1 becomes
    /// NEW_FEED_ROOT + "?metrics=ga:users&amp;max-results=1". A feed already ending in '&amp;' gets
    /// no second separator.
    /// </summary>
    public static string ReplaceOrAddMaxResultsParam(string feed, int maxResults)
    {
        feed = FixFeed(feed);
        if (Regex.Match(feed, "max-results=([0-9]+)").Success)
        {
            feed = Regex.Replace(feed, "max-results=([0-9]+)", "max-results=" + maxResults);
        }
        else
        {
            if (!feed.EndsWith("&"))
            {
                feed += "&";
            }
            feed += "max-results=" + maxResults;
        }
        return feed;

    }

    /// <summary>
    /// Null or empty input is returned unchanged. Otherwise the text is trimmed and an old-root
    /// prefix is swapped for the new root. Anything else not starting with the new root is treated
    /// as a query: a '?' is added if missing and the new root is prepended. For example, "ids=ga:1"
    /// becomes NEW_FEED_ROOT + "?ids=ga:1".
    /// </summary>
    public static string FixFeed(string feed)
    {
        if (!string.IsNullOrEmpty(feed))
        {
            feed = feed.Trim();
            if (feed.StartsWith(OLD_FEED_ROOT)) feed = feed.Replace(OLD_FEED_ROOT, NEW_FEED_ROOT);

            if (!feed.StartsWith(NEW_FEED_ROOT))
            {
                if (!feed.StartsWith("?")) feed = "?" + feed;
                feed = NEW_FEED_ROOT + feed;
            }
        }
        return feed;
    }
    /// <summary>
    /// Validates the request's parameters, copies them into Inputs, checks for a refresh token, and
    /// then dispatches on the table name. Analytics data tables are paged through processTable with
    /// a per-profile runner. Management tables use the no-op runner. Unsampled reports and
    /// CreateReport call the OAuth2 helper directly, so they skip the call throttler.
    /// </summary>
    public override void onRequestTable(APIConnectorInterfaces.RequestPackage r)
    {
        var t = this.tableSet.FindInTopLevelOrLinked(r.TableName) as GoogleTable;
        if (t == null)
        {
            throw new APIConnectorInterfaces.Exceptions.APIConnectorUnsupportedTableException(this, r.TableName);
        }
        // The names "Data" and "QueryInfo" are rejected with a message naming the replacement
        // table, but only if the table lookup above found them.
        switch (r.TableName)
        {
            case "Data":
                throw new APIConnectorInterfaces.Exceptions.APIConnectorUnsupportedTableException(this, "Data table should now be named DataFromQueryURI");
            case "QueryInfo":
                throw new APIConnectorInterfaces.Exceptions.APIConnectorUnsupportedTableException(this, "Data table should now be named DataFromQueryURIQueryInfo");
        }
        
        var i = new Inputs();
        tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, () =>
        {
            i.feed = pFeed.CurrentValue;
            i.realtimeQuery = pRealtimeQuery.CurrentValue;
            // The realtime query is later appended straight after "/data/realtime", so it must
            // begin with '?'. For example, "ids=ga:1&metrics=rt:activeUsers" becomes
            // "?ids=ga:1&metrics=rt:activeUsers".
            if (!string.IsNullOrEmpty(i.realtimeQuery) && !i.realtimeQuery.StartsWith("?")) i.realtimeQuery = "?" + i.realtimeQuery;
            i.refresh_token = pOAuth2.refresh_token;
            i.profileIdDefaultsToAll = pProfileIdDefaultsToAll.CurrentValue;
            i.profileId = pProfileId.CurrentValue;
            i.startDate = pStartDate.CurrentValueAsDate();
            i.endDate = pEndDate.CurrentValueAsDate();
            i.prebuiltQuery = pPrebuiltQuery.CurrentValue;
            i.mcfIDs = pMCFIDs.CurrentValue;
            i.mcfDims = pMCFDimensions.CurrentValue;
            i.pmcfMets = pMCFMetrics.CurrentValue;
            i.pMCFFilters = pMCFFilters.CurrentValue;
            i.accountID = pAccountID.CurrentValue;
            i.webPropertyID = pWebPropertyID.CurrentValue;
            i.unsampledReportJSON = pUnsampledReportJSON.CurrentValue;
            i.unsampledReportID = pUnsampledReportID.CurrentValue;
            i.dimension = pDimensions.CurrentValue;
            i.metric = pMetrics.CurrentValue;
            i.refresh_token = pOAuth2.refresh_token;
            i.viewId = pViewId.CurrentValue;
            i.metricExpression = pMetricExpression.CurrentValue;
            i.segments = pSegments.CurrentValue;
            i.timePeriod = pTimePeriod.CurrentValue;
            i.sampling = pSampling.CurrentValue;
        });
        // This applies only to tables that declare the OAuth2 parameter. The balloon is shown even
        // for CanAuthenticate, but that table is allowed through so it can report the
        // unauthenticated state itself. Every other such table stops here.
        if (string.IsNullOrEmpty(i.refresh_token) && tableSet.ContainsTableAndParameter(r.TableName, pOAuth2))
        {
            HostServices.AttemptToShowUserBalloon(Name + " not authenticated.");
            if (!r.TableName.EXT_AreSameLetters("CanAuthenticate", true))
            {
                throw new APIConnectorInterfaces.Exceptions.APIConnectorException("No refresh_token found for " + Name, this);
            }
        }
        // Used as max-results for the URI and MCF data tables and for template queries. In preview
        // within integrated mode it drops to CONSTS.SENSE_PREVIEW_ROW_LIMIT. Unsampled reports,
        // management tables and CreateReport do not use it.
        var rowLimit = 10000;
        if (r.Environment == APIConnectorInterfaces.Tables_and_Data.eEnvironment.PREVIEW
            && HostServices.Environment.IsRunningIntegratedInSense)
        {
            rowLimit = CONSTS.SENSE_PREVIEW_ROW_LIMIT; // sometimes useful to restrict for Sense or Connector Preview
        }
        // Builds the MCF data URL for a given max-results value. The ids get a ga: prefix when
        // missing, so "12345678" becomes "ga:12345678". Both dates go through ToGoogleDate and
        // throw when unset. Dimensions are appended as entered, while filters are URL-encoded
        // because they contain characters such as "==".
        var buildFeed = new Func<int, string>((int maxResults) =>
        {
            var mcfIDs = i.mcfIDs;
            if (!mcfIDs.ToLower().StartsWith("ga:"))
            {
                mcfIDs = $"ga:{mcfIDs}";
            }
            var url = $"{API_ROOT}/data/mcf?ids={mcfIDs}&metrics={i.pmcfMets}&start-date={ToGoogleDate(i.startDate)}&end-date={ToGoogleDate(i.endDate)}";
            if (!string.IsNullOrEmpty(i.mcfDims))
            {
                url += $"&dimensions={i.mcfDims}";
            }
            if (!string.IsNullOrEmpty(i.pMCFFilters))
            {
                url += $"&filters={Web.UrlEncode(i.pMCFFilters)}";
            }
            url += $"&max-results={maxResults}";
            return url;
        });

        // The quota-user fragment is appended to every v3 request URL below, always after a '?' or
        // '&'.
        var q = _quotaUser.GetWithParam();
        switch (r.TableName)
        {
            case "CanAuthenticate":
                // The auth-check table comes straight from the OAuth2 implementation. It is
                // written even when the refresh token is empty, which the earlier check allows
                // only for this table.
                using (var dt = _oauth2Implementation.GetAuthCheckTable(i.refresh_token, DataHelper, Logger))
                {
                    r.WriteSingle(dt);
                }
                break;

            case "RealtimeData":
                {
                    // The profile id from the ids parameter selects the synchronisation runner.
                    // Realtime requests for the same profile therefore share one lock or
                    // semaphore.
                    var profileId = GetProfileIdFromUrl(i.realtimeQuery);
                    processTable($"/data/realtime{i.realtimeQuery}&{q}", r, i.refresh_token, getTypedDataTable, null, null, null, runSynchronised: getSynchronisationRunner(profileId));
                }
                break;

            case "MetaDataColumns":
                {
                    processTable($"/metadata/ga/columns?{q}", r, i.refresh_token, sels: SELS.METADATA, runSynchronised: NoSynchronisationPrimitive.DEFAULT_NO_RUNNER);
                }
                break;

            // The profile id goes after an encoded "ga:" and the template fragment after
            // max-results. For example, profile 123 with template "metrics=ga:users" gives
            // ".../data/ga?ids=ga%3a123&max-results=10000&metrics=ga:users", and the dates are
            // appended only when set.
            case "DataFromTemplateQuery":
                {   
                    var d = $"{API_ROOT}/data/ga?ids=ga%3a{i.profileId}&max-results={rowLimit}&{i.prebuiltQuery}";
                    if (i.startDate.HasValue) d += $"&start-date={ToGoogleDate(i.startDate)}";
                    if (i.endDate.HasValue) d += $"&end-date={ToGoogleDate(i.endDate)}";

                    var profileId = GetProfileIdFromUrl(d);
                    processTable($"{d}&{q}", r, i.refresh_token, getTypedDataTable, null, null, t.ColsToRemove, runSynchronised: getSynchronisationRunner(profileId));
                }
                break;

            case "MCFDataQueryInfo":
                {
                    // A max-results of 1 is enough here, because the QueryInfo table reads only
                    // response-level fields such as totalResults and the sampling flags, never the
                    // rows.
                    var f = buildFeed(1);
                    var profileId = GetProfileIdFromUrl(f);
                    using (var dt = getSampledDataTable($"{f}&{q}", i.refresh_token, r.TableName, runSynchronised: getSynchronisationRunner(profileId)))
                    {
                        r.WriteSingle(dt);
                    }
                }
                break;

            case "MCFData":
                {
                    var f = buildFeed(rowLimit);
                    var profileId = GetProfileIdFromUrl(f);
                    processTable($"{f}&{q}", r, i.refresh_token, getTypedDataTable, null, null, null, runSynchronised: getSynchronisationRunner(profileId));
                }
                break;

            case "DataFromQueryURIQueryInfo":
                {
                    // As with MCFDataQueryInfo, one result row is requested, because only the
                    // response's summary fields are written.
                    var feed = ReplaceOrAddMaxResultsParam(i.feed, 1);
                    var profileId = GetProfileIdFromUrl(feed);
                    using (var dt = getSampledDataTable($"{feed}&{q}", i.refresh_token, r.TableName, runSynchronised: getSynchronisationRunner(profileId)))
                    {
                        r.WriteSingle(dt);
                    }
                }
                break;

            case "DataFromQueryURI":
                {
                    // The user's feed is normalised to a full URL and its max-results is forced to
                    // the row limit. EnumeratePagedAPIResponse leaves the URL as is, because it
                    // already starts with API_ROOT.
                    var feed = ReplaceOrAddMaxResultsParam(i.feed, rowLimit);
                    var profileId = GetProfileIdFromUrl(feed);
                    processTable($"{feed}&{q}", r, i.refresh_token, getTypedDataTable, null, null, null, runSynchronised: getSynchronisationRunner(profileId));
                    break;
                }

            case "WebProperties":
                {
                    // Management listings use the no-op runner, so they are not serialised per
                    // profile. get still waits on the per-user throttler before each call.
                    processTable($"/management/accounts/~all/webproperties/?{q}", r, i.refresh_token, sels: SELS.WEB_PROPERTIES, runSynchronised: NoSynchronisationPrimitive.DEFAULT_NO_RUNNER);
                    break;
                }

            case "CustomDimensions":
                {
                    processTable($"/management/accounts/{i.accountID}/webproperties/{i.webPropertyID}/customDimensions/?{q}", 
                        r, i.refresh_token, sels: SELS.CUSTOM_DIMENSIONS, runSynchronised: NoSynchronisationPrimitive.DEFAULT_NO_RUNNER);
                    break;
                }

            case "CustomMetrics":
                {
                    processTable($"/management/accounts/{i.accountID}/webproperties/{i.webPropertyID}/customMetrics/?{q}", 
                        r, i.refresh_token, sels: SELS.CUSTOM_METRICS, runSynchronised: NoSynchronisationPrimitive.DEFAULT_NO_RUNNER);
                    break;
                }

            case "WebProfiles":
                {
                    processTable($"/management/accounts/~all/webproperties/~all/profiles/?{q}", r, i.refresh_token, sels: SELS.WEB_PROFILES, runSynchronised: NoSynchronisationPrimitive.DEFAULT_NO_RUNNER);
                    break;
                }

            // The first page asks for 100 accounts. Later pages follow the nextLink the API
            // returns.
            case "Accounts":
                {
                    processTable($"/management/accounts/?max-results=100&{q}", r, i.refresh_token, sels: SELS.ACCOUNTS, runSynchronised: NoSynchronisationPrimitive.DEFAULT_NO_RUNNER);
                    break;
                }

            case "Goals":
                {
                    // Requests the ~all listing of goals across all accounts, properties and
                    // profiles, rather than any one profile's goals.
                    processTable($"/management/accounts/~all/webproperties/~all/profiles/~all/goals/?{q}", r, i.refresh_token, colsToRemove: t.ColsToRemove, runSynchronised: NoSynchronisationPrimitive.DEFAULT_NO_RUNNER);
                    break;
                }

            case "Segments":
                {
                    processTable($"/management/segments/?{q}", r, i.refresh_token, sels: SELS.SEGMENTS, runSynchronised: NoSynchronisationPrimitive.DEFAULT_NO_RUNNER);
                    break;
                }

            // The ~all-style substitution that pProfileIdDefaultsToAll is configured for applies
            // to this path when the profile value is missing.
            case "UnsampledReportsList":
                {
                    processTable($"/management/accounts/{i.accountID}/webproperties/{i.webPropertyID}/profiles/{i.profileIdDefaultsToAll}/unsampledReports?{q}", r, i.refresh_token, colsToRemove: t.ColsToRemove, runSynchronised: NoSynchronisationPrimitive.DEFAULT_NO_RUNNER);
                    break;
                }

            case "UnsampledReportsGet":
                {
                    // A single direct GET outside get. No per-user throttle or synchronisation
                    // runner is applied, and the whole DATA node becomes one table.
                    var url = $"{API_ROOT}/management/accounts/{i.accountID}/webproperties/{i.webPropertyID}/profiles/{i.profileIdDefaultsToAll}/unsampledReports/{i.unsampledReportID}?{q}";
                    var x = _oauth2APIHelper.MakeRequestWithRefreshToken(eHTTPMethod.GET, url, i.refresh_token, TrackingInfo.Table(r.TableName)).ReadString();
                    var data = DataHelper.ConvertJsonToXml(x);
                    r.WriteSingle(DataHelper.ConvertToDataTable(data.SelectNodes("//DATA")));
                    break;
                }
            case "UnsampledReportsInsert":
                {
                    var url = $"{API_ROOT}/management/accounts/{i.accountID}/webproperties/{i.webPropertyID}/profiles/{i.profileIdDefaultsToAll}/unsampledReports?{q}";
                    // The JSON body is sent unchanged with the media type "application/json". The
                    // response describing the new report is written as one table, and its id can
                    // be passed to UnsampledReportsGet.
                    var x = _oauth2APIHelper.MakeRequestWithRefreshToken(eHTTPMethod.POST, url, i.refresh_token, i.unsampledReportJSON, "application/json", TrackingInfo.Table(r.TableName)).ReadString();
                    var data = DataHelper.ConvertJsonToXml(x);
                    r.WriteSingle(DataHelper.ConvertToDataTable(data.SelectNodes("//DATA")));
                    break;
                }

            case "CreateReport":
                {
                    // Does the equivalent of POST https://analyticsreporting.googleapis.com/v4/reports:batchGet
                    // https://developers.google.com/analytics/devguides/reporting/core/v4/migration#get_request

                    var url = $"{API_ROOT_V4}/reports:batchGet";
                    // The first request carries the page token "0". Each response's nextPageToken
                    // is sent in the next body. The loop ends when a response has no nextPageToken
                    // node, so pages are written one by one as they arrive.
                    var nextPageToken = "0";
                    bool moreToDo = true;
                    do
                    {
                        var json = buildJSON(i, nextPageToken);

                        var response = _oauth2APIHelper.MakeRequestWithRefreshToken(
                            eHTTPMethod.POST, url, i.refresh_token, 
                            json, "application/json", TrackingInfo.Table(r.TableName)).ReadString();
                        var d = DataHelper.ConvertJsonToXml(response);
                        createTable(d, r);
                        nextPageToken = d.SelectSingleNode("//DATA/reports/nextPageToken")?.InnerText;
                        if (nextPageToken == null) moreToDo = false;
                    }
                    while (moreToDo);
                    break;
                }
            default:
                throw new APIConnectorInterfaces.Exceptions.APIConnectorUnsupportedTableException(this, r.TableName);
        }
    }

    /// <summary>
    /// Builds columns from the first report's headers: each dimension name, then each metric
    /// header's name. Every row is sized to dimension count plus metric count. The rows come from
    /// the converted response, with one table written per response page.
    /// </summary>
    private void createTable(XmlDocument doc, APIConnectorInterfaces.RequestPackage r)
    {
        using (var dt = new DataTable())
        {
            var dimensionNodes = doc.SelectNodes("DATA/reports/columnHeader/dimensions");
            var metricNodes = doc.SelectNodes("DATA/reports/columnHeader/metricHeader/metricHeaderEntries");
            foreach (XmlNode dimensionNode in dimensionNodes)
            {
                dt.Columns.Add(dimensionNode.InnerText);
            }
            foreach (XmlNode metricNode in metricNodes)
            {
                dt.Columns.Add(metricNode["name"].InnerText);
            }
            var rowNodes = doc.SelectNodes("DATA/reports/data/rows");
            foreach (XmlNode rowNode in rowNodes)
            {
                // Values are filled left to right in node order. They match the columns only if
                // the row's dimension values come before its metric values, as the header order
                // assumes.
                var vals = new object[dimensionNodes.Count + metricNodes.Count];
                int i = 0;
                foreach (XmlNode child in rowNode.ChildNodes)
                {
                    var subList = child.ChildNodes;
                    // A child node with several sub-nodes, such as a list of dimension values,
                    // contributes one value per sub-node. A child with zero or one sub-node
                    // contributes its whole text as a single value.
                    if (subList.Count > 1)
                    {
                        foreach (XmlNode subListChild in subList)
                        {
                            vals[i++] = subListChild.InnerText;
                        }
                    }
                    else
                    {
                        vals[i++] = child.InnerText;
                    }
                }
                dt.Rows.Add(vals);
            }
            r.Write(dt);
        }
    }

    /// <summary>
    /// Holds dates already formatted by ToGoogleDate as yyyy-MM-dd, ready to place in the v4
    /// dateRanges object.
    /// </summary>
    private class DateRange
    {
        internal string StartDate;
        internal string EndDate;
    }
    /// <summary>
    /// Resolves the TimePeriod value at request time. The trailing options are relative to today
    /// and always end yesterday. Any other value must be two ddMMyyyy dates joined by '-', as the
    /// fixed picker options are, or ParseExact throws. The caller calls this only for a non-empty
    /// time period.
    /// </summary>
    private DateRange getDates(Inputs i)
    {
        var d = i.timePeriod;
        switch (d)
        {
            // Runs from one month before yesterday to yesterday. AddMonths clamps to the last
            // valid day, so when yesterday is the 31st, the start is the last day of the previous
            // month.
            case "trailingmonth":
                var x = new DateRange();
                DateTime y = DateTime.Today;
                y = y.AddDays(-1);
                x.StartDate = ToGoogleDate(y.AddMonths(-1));
                y = DateTime.Today;
                x.EndDate = ToGoogleDate(y.AddDays(-1));
                return x;
            // Seven days ending yesterday: today minus 7 through today minus 1. The two log lines
            // record the same dates for tests only.
            case "trailingweek":
                this.Logger.LogToTestOnly(this, $"Start date - {ToGoogleDate(DateTime.Today.AddDays(-7))}");
                this.Logger.LogToTestOnly(this, $"End date - {ToGoogleDate(DateTime.Today.AddDays(-1))}");
                var x1 = new DateRange();
                DateTime y1 = DateTime.Today;
                x1.StartDate = ToGoogleDate(y1.AddDays(-7));
                y1 = DateTime.Today;
                x1.EndDate = ToGoogleDate(y1.AddDays(-1));
                return x1;
            // Runs from one year before yesterday to yesterday. When yesterday is 29 February,
            // AddYears gives 28 February.
            case "trailingyear":
                var x2 = new DateRange();
                DateTime y2 = DateTime.Today;
                y2 = y2.AddDays(-1);
                x2.StartDate= ToGoogleDate(y2.AddYears(-1));
                y2 = DateTime.Today;
                x2.EndDate = ToGoogleDate(y2.AddDays(-1));
                return x2;
            default:
                // The pattern has no '-', so a value such as "<ddMMyyyy>-<ddMMyyyy>" splits into
                // exactly two parts: the start date and the end date.
                var spl = d.Split('-');
                return new DateRange
                {
                    StartDate = ToGoogleDate(DateTime.ParseExact(spl[0], FORMAT, System.Globalization.CultureInfo.InvariantCulture)),
                    EndDate = ToGoogleDate(DateTime.ParseExact(spl[1], FORMAT, System.Globalization.CultureInfo.InvariantCulture))
                };
        }
    }

    /// <summary>
    /// Builds the reportRequests body for reports:batchGet. It includes dimensions, optional
    /// segments, metrics, viewId, optional dateRanges and samplingLevel, a fixed page size of
    /// 10000, and the page token passed by CreateReport's loop. Keys are added only when their
    /// inputs are non-empty, except dimensions, metrics, viewId, pageSize and pageToken, which are
    /// always set.
    /// </summary>
    public string buildJSON(Inputs i, string PageToken)
    {
        var jobject = new Dictionary<string, object>();
        // A null dimension list leaves d null, and the key is still written with a null value.
        // "ga:country,ga:city" becomes two objects named by the "dimension" property.
        var d = i.dimension?.Split(',').Select(s => new { dimension = s }).ToList();
        jobject["dimensions"] = d;
        if (!string.IsNullOrEmpty(i.segments))
        {
            var temp = i.segments.Split(',').Select(s => new { segmentId = s }).ToList();
            if (string.IsNullOrEmpty(i.dimension))
            {
                // With segments but no dimensions, the key holds a single object instead of a
                // list, and ga:segment is the only dimension.
                jobject["dimensions"] = new { dimension = "ga:segment" };
            }
            else
            {
                // Appends ga:segment to the existing list. Because d is the object already stored
                // under "dimensions", the stored value sees the addition.
                d.Add(new { dimension = "ga:segment" });
            }
            jobject["segments"] = temp;
        }
        var metrics = new List<object>();
        if (!string.IsNullOrEmpty(i.metric))
        {
            var temp = i.metric.Split(',').Select(s => new { expression = s });
            metrics.AddRange(temp);
        }
        // An empty metrics list is still sent when no metric was chosen.
        jobject["metrics"] = metrics;
        jobject["viewId"] = i.viewId;
        if (!string.IsNullOrEmpty(i.timePeriod))
        {
            var dates = getDates(i);
            // Sent as a single object, not an array. When no time period was chosen, the key is
            // left out entirely.
            jobject["dateRanges"] = new { startDate = dates.StartDate, endDate = dates.EndDate };
        }
        if (!string.IsNullOrEmpty(i.sampling))
        {
            jobject["samplingLevel"] = i.sampling;
        }
        jobject["pageSize"] = "10000";
        jobject["pageToken"] = PageToken;
        // The dictionary sits under "reportRequests", and its keys become the JSON property names.
        var json = Json.ToJson(new { reportRequests = jobject }, false);
        return json;
    }

    /// <summary>
    /// Tags any column named exactly "created" or "updated" as a datetime with the given pattern.
    /// processTable applies this to every page table, so management listings with those fields get
    /// typed dates.
    /// </summary>
    private static void setDataTableTypedColumns(DataTable dt)
    {
        foreach (DataColumn dc in dt.Columns)
        {
            var col = dc.ColumnName;
            if (col == "created" || col == "updated")
            {
                dc.EXT_SetDataColumnTag(eDataType.DATETIME, "yyyy-MM-ddTHH:mm:ss.FFFZ");
            }
        }

    }

    /// <summary>
    /// Builds columns from the v3 columnHeaders. Each name has its "ga:" removed and is prefixed
    /// "dim_" or "metric_", so "ga:pagePath" becomes "dim_pagePath" and "ga:users" becomes
    /// "metric_users". Every metric is tagged as a double. Of the dimensions, only ga:date,
    /// ga:dateHour and ga:hour get a date or time tag with the pattern they arrive in.
    /// </summary>
    private static DataTable getTypedDataTable(XmlDocument doc)
    {
        var t = new DataTable();
        foreach (XmlNode n in doc.SelectNodes("DATA/columnHeaders"))
        {
            var type = n["columnType"].InnerText;
            var name = n["name"].InnerText;
            if (type == "DIMENSION")
            {
                // Only the first "ga:" is meaningful here, but Replace removes every occurrence in
                // the name.
                var c = t.Columns.Add("dim_" + name.Replace("ga:", ""));
                switch (name)
                {
                    case "ga:date":
                        c.EXT_SetDataColumnTag(eDataType.DATE, "yyyyMMdd");
                        break;
                    case "ga:dateHour":
                        c.EXT_SetDataColumnTag(eDataType.DATETIME, "yyyyMMddHH");
                        break;
                    case "ga:hour":
                        c.EXT_SetDataColumnTag(eDataType.TIME, "HH");
                        break;
                }
            }
            else
            {
                var c = t.Columns.Add("metric_" + name.Replace("ga:", ""));
                c.EXT_SetDataColumnTag(eDataType.DOUBLE);
            }
        }
        
        // Each row's values are taken in node order and must line up with the header columns. A
        // cell that has a primitiveValue child uses that child's text, which covers response
        // shapes that wrap values in objects.
        foreach (XmlNode n in doc.SelectNodes("DATA/rows"))
        {
            var vals = new object[n.ChildNodes.Count];
            int i = 0;
            foreach (XmlNode child in n.ChildNodes)
            {
                var primitive = child["primitiveValue"];
                if (primitive != null) vals[i++] = primitive.InnerText;
                else vals[i++] = child.InnerText;
            }
            t.Rows.Add(vals);
        }
        return t;
    }

    /// <summary>
    /// Returns a wrapper that runs an action while holding a synchronisation primitive chosen by
    /// getSynchronisationPrimitiveType. The names are keyed by this connector's name and the
    /// profile id, so only requests for the same profile contend. Any type not handled here throws.
    /// </summary>
    private Action<System.Action> getSynchronisationRunner(string profileId)
    {
        Type t = getSynchronisationPrimitiveType(profileId);
        switch (t.Name)
        {
            case nameof(MutexSynchronisationPrimitive):
                return ac =>
                {
                    // A new named mutex is built and disposed for each call. Requests for the same
                    // profile are serialised only because they share the name.
                    using (var mutex = new MutexSynchronisationPrimitive($"{nameof(GoogleAnalyticsConnector)}_{profileId}"))
                    {
                        try
                        {
                            mutex.Wait();
                            ac();
                        }
                        finally
                        {
                            mutex.Release();
                        }
                    }
                };

            case nameof(SemaphoreSynchronisationPrimitive):
                return ac =>
                {
                    // Created with a count of 5 and the same per-profile name, once per call, in
                    // the same way as the mutex case.
                    using (var mutex = new SemaphoreSynchronisationPrimitive(5, $"{nameof(GoogleAnalyticsConnector)}_{profileId}"))
                    {
                        try
                        {
                            mutex.Wait();
                            ac();
                        }
                        finally
                        {
                            mutex.Release();
                        }
                    }
                };


            case nameof(SemaphoreSlimSynchronisationPrimitive):
                // The instance is fetched from ConnectorScopedInMemoryStore by a per-profile key,
                // so every runner for a profile shares one object, created with 10 the first time.
                // Unlike the named primitives, it is not disposed after each call.
                var sync = ConnectorScopedInMemoryStore.Get($"{nameof(SemaphoreSlimSynchronisationPrimitive)}_{profileId}",
                    () => new SemaphoreSlimSynchronisationPrimitive(10) );
                return ac =>
                {
                    try
                    {
                        sync.Wait();
                        ac();
                    }
                    finally
                    {
                        sync.Release();
                    }
                };

            default:
                throw new APIConnectorInterfaces.Exceptions.APIConnectorException($"Unsupported synchronisation type {t.Name}.", this);
        }
    }

    /// <summary>
    /// In integrated mode, an external-config ThrottlingStrategy of exactly "Mutex" selects the
    /// named mutex, and any other value or a missing node selects the named semaphore. Outside
    /// integrated mode the in-memory SemaphoreSlim is used. The profile id does not affect the
    /// choice.
    /// </summary>
    private Type getSynchronisationPrimitiveType(string profleId)
    {
        if (HostServices.Environment.IsRunningIntegratedInSense)
        {
            return HostServices.Environment?.ExternalConfig?["ThrottlingStrategy"]?.InnerText == "Mutex" ?
                typeof(MutexSynchronisationPrimitive) : typeof(SemaphoreSynchronisationPrimitive);
        }
        return typeof(SemaphoreSlimSynchronisationPrimitive);
    }

    /// <summary>
    /// The value passed to CallThrottler. Read as a gap in milliseconds, 1000/120 gives about 8.3
    /// calls per second, below the 10-per-second per-user limit noted in the retry filter.
    /// </summary>
    private const int MIN_MS_BETWEEN_USER_REQUESTS = 120;
    /// <summary>
    /// In integrated mode the last request time is stored through a connector- and user-scoped
    /// serialisation service under "LastRequest". Otherwise one throttler is kept in the connector-
    /// and user-scoped in-memory store, so all requests for a user share it.
    /// </summary>
    private ICallThrottler getUserBased10QPSCallThrottler()
    {
        ICallThrottler ct = null;
        if (HostServices.Environment.IsRunningIntegratedInSense)
        {
            ISerialisationService ss = HostServices.GetConnectorAndUserScopedSerializationServiceCreator("UserCallThrottler");
            ct = new CallThrottler(MIN_MS_BETWEEN_USER_REQUESTS, ss, "LastRequest");
        }
        else
        {
            ct = ConnectorAndUserScopedInMemoryStore.Get(() => new CallThrottler(MIN_MS_BETWEEN_USER_REQUESTS));
        }
        return ct;
    }

    /// <summary>
    /// Rejects an empty token before any waiting. It waits on the per-user throttler first and only
    /// then enters the per-profile runner, so time spent throttled does not hold the profile's lock
    /// or semaphore. The response text is captured from inside the runner's action.
    /// </summary>
    private string get(string refresh_token, string url, TrackingInfo trackingInfo, Action<Action> runSynchronised)
    {
        if (string.IsNullOrEmpty(refresh_token))
        {
            throw new APIConnectorInterfaces.Exceptions.APIConnectorException("Empty refresh_token passed in request.", this);
        }
        var ct = getUserBased10QPSCallThrottler();
        string res = null;
        ct.Wait();
        runSynchronised(() =>
        {
            res = _oauth2APIHelper.MakeRequestWithRefreshToken(eHTTPMethod.GET, url, refresh_token, trackingInfo).ReadString();
        });
        return res;
    }

    /// <summary>
    /// A lazy iterator: no request is made until the caller starts enumerating, and each later page
    /// is fetched only when the next item is requested. Relative paths get API_ROOT prefixed. Each
    /// page after the first follows the response's nextLink with a fresh quota-user fragment
    /// appended, and paging ends when nextLink is absent or progress reports a cancellation.
    /// </summary>
    private IEnumerable<XmlDocument> EnumeratePagedAPIResponse(string url, IProgress p, TrackingInfo trackingInfo, string refresh_token, Action<Action> runSynchronised)
    {
        if (!url.ToLower().StartsWith(API_ROOT)) url = API_ROOT + url;
        var s = get(refresh_token, url, trackingInfo.AddPage(1), runSynchronised);
        var doc = DataHelper.ConvertJsonToXml(s);
        yield return doc;

        var itemsPerPage = doc.SelectSingleNode("//itemsPerPage").EXT_ParseInnerTextAsInt();
        var totalResults = doc.SelectSingleNode("//totalResults").EXT_ParseInnerTextAsInt();
        var progressMax = 0;
        if (itemsPerPage != null && totalResults != null)
        {
            // The page count is rounded up, so 2500 results at 1000 per page gives 3. If either
            // value is missing, progressMax stays 0.
            progressMax = (int)Math.Ceiling((decimal)totalResults.Value / itemsPerPage.Value);
        }
        // The first page has already been yielded, so the counter starts at the next page number.
        // Progress is reported before that page is fetched, which lets a cancellation stop it
        // early.
        var page = 2;
        p.Set(progressMax, page, $"Downloading page {page} of {progressMax}");
        if (p.Cancelled) yield break;
        var nl = doc.SelectSingleNode("//nextLink");
        while (nl != null)
        {
            s = get(refresh_token, $"{nl.InnerText}&{_quotaUser.GetWithParam()}", trackingInfo.AddPage(page), runSynchronised);
            doc = DataHelper.ConvertJsonToXml(s);
            yield return doc;
            nl = doc.SelectSingleNode("//nextLink");
            p.Set(progressMax, ++page, $"Downloading page {page} of {progressMax}");
            if (p.Cancelled) yield break;
        }
    }
    /// <summary>
    /// Writes one table per response page to the request package. Without a converter, the page's
    /// items nodes are converted using the given selectors. Otherwise the converter builds the
    /// table. In both paths the listed columns are removed, created/updated are typed, and
    /// postProcessDT runs after the write.
    /// </summary>
    private void processTable(string url, APIConnectorInterfaces.RequestPackage r, string refresh_token,
        Func<XmlDocument, DataTable> funcConvertXmlToDT = null, Action<DataTable> postProcessDT = null,
        List<Selector> sels = null, string[] colsToRemove = null, Action<Action> runSynchronised = null)

    {
        foreach (var xml in EnumeratePagedAPIResponse(url, r.Progress, TrackingInfo.Table(r.TableName), refresh_token, runSynchronised))
        {
            if (funcConvertXmlToDT == null)
            {
                var items = xml.SelectNodes("//items");
                using (var dt = DataHelper.ConvertToDataTable(items, sels))
                {
                    DataHelper.RemoveColumns(dt, colsToRemove);
                    setDataTableTypedColumns(dt);
                    r.Write(dt);
                    if (postProcessDT != null) postProcessDT(dt);
                }
            }
            else
            {
                using (var dt = funcConvertXmlToDT(xml))
                {
                    DataHelper.RemoveColumns(dt, colsToRemove);
                    setDataTableTypedColumns(dt);
                    r.Write(dt);
                    if (postProcessDT != null) postProcessDT(dt);
                }
            }
        }
    }

    /// <summary>
    /// Adds a date field only for dim_date. It reads the first 8 characters as YYYYMMDD, which
    /// matches the yyyyMMdd tag getTypedDataTable puts on that column. Any other column returns
    /// null.
    /// </summary>
    public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
    {
        if (columnName == "dim_date")
        {
            return new string[] {
                GetAdditionalFieldsHelper.Date($"left({columnName}, 8)", "YYYYMMDD", qualifier, columnName)
            };
        }
        return null;
    }

    /// <summary>
    /// Combines the OAuth2 implementation's own URLs with wildcards for the v3 and v4 API roots.
    /// AddIfNotPresent is used so that a root the OAuth list already holds is not added twice.
    /// </summary>
    public override IRequiredPermissions GetRequiredPermissions()
    {
        return new SimpleRequiredPermissionsList(_oauth2Implementation.GetOAuthUrls().ToArray()).AddIfNotPresent(API_ROOT + "/*").AddIfNotPresent(API_ROOT_V4 + "/*");
    }

    /// <summary>
    /// The list holds one entry for each v3 API family the tables call, plus the v4 reporting API
    /// used by CreateReport.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<UsefulLink> GetAPIDocs()
    {
        return new System.Collections.Generic.List<UsefulLink>()
        {
            new UsefulLink("Google Analytics Core Reporting API (v3)", "https://developers.google.com/analytics/devguides/reporting/core/v3/"),
            new UsefulLink("Google Analytics Management API (v3)", "https://developers.google.com/analytics/devguides/config/mgmt/v3/"),
            new UsefulLink("Google Analytics Real Time Reporting API (v3)", "https://developers.google.com/analytics/devguides/reporting/realtime/v3/"),
            new UsefulLink("Google Analytics Multi-Channel Funnels Reporting API (v3)", "https://developers.google.com/analytics/devguides/reporting/mcf/v3/"),
            new UsefulLink("Google Analytics Analytics Metadata API (v3)", "https://developers.google.com/analytics/devguides/reporting/metadata/v3/"),
            new UsefulLink("Google Analytics Reporting API v4", "https://developers.google.com/analytics/devguides/reporting/core/v4/"),
        };
    }
    public override System.Collections.Generic.IEnumerable<UsefulLink> GetAPITermsOfUse()
    {
        return new System.Collections.Generic.List<UsefulLink>()
        {
            new UsefulLink("Analytics Core Reporting API - Terms & Conditions", "https://developers.google.com/analytics/devguides/reporting/reportingApiTermsOfService"),
            new UsefulLink("Configuration and Reporting API Limits and Quotas", "https://developers.google.com/analytics/devguides/reporting/mcf/v3/limits-quotas")
        };
    }

    public override System.Collections.Generic.IEnumerable<UsefulLink> GetAPIStatusPage()
    {
        return UsefulLink.Single("Google Apps Status Dashboard", "http://www.google.com/appsstatus", null);
    }

    public override System.Collections.Generic.IEnumerable<UsefulLink> GetAPIChangeLog()
    {
        return new System.Collections.Generic.List<UsefulLink>()
        {
            new UsefulLink("Google Analytics Release Notes", "https://support.google.com/analytics/topic/6179391"),
            new UsefulLink("Google Analytics Management API Changelog", "https://developers.google.com/analytics/devguides/config/mgmt/v2/changelog"),
        };
    }

    /// <summary>
    /// PopulateTableSet also embeds this URL in the CanAuthenticate table's notes.
    /// </summary>
    public override string GetRevokeAccessURL()
    {
        return GoogleOAuth2Implementation.OAUTH_REVOKE_URL;
    }

    public override APIConnectorInterfaces.Interfaces.Connector_Interfaces.ePriceBand GetPriceBand()
    {
        return APIConnectorInterfaces.Interfaces.Connector_Interfaces.ePriceBand.INCLUDED_WITH_GARVOVEX_SENSE;
    }

    public override string LefAttributeName { get { return "GOOGLEANALYTICS"; } }
}
