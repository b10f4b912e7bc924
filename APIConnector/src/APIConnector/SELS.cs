/*
 * Declares the column layouts for tables built from XML responses: accounts, web properties,
 * profiles, custom dimensions, custom metrics, goals, segments and metadata. Each list pairs a
 * column name with either an XPath read relative to one record node or a function that computes
 * the value from that node. The lists are static and shared, so whatever code consumes them sees
 * the same instances. The only computed column, permissions_effective, is produced by the private
 * helper at the end, which joins a record's effective permission entries into one comma-separated
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System.Data;

namespace APIConnector
{
    /// <summary>
    /// Holds only static data plus one helper; nothing here keeps per-call state, so the order in
    /// which the lists are read does not matter.
    /// </summary>
    class SELS
    {
        /// <summary>
        /// Column layout for account records. The first four entries use the single-string
        /// SelectorXPath constructor, whose effect is defined in that type, while created and
        /// updated set XPath, Name and Type explicitly. Readonly fixes only the field reference;
        /// the list itself can still be changed, and every user of SELS shares that one instance.
        /// </summary>
        internal static readonly List<Selector> ACCOUNTS = new List<Selector>
        {
            new SelectorXPath("id"),
            new SelectorXPath("kind"),
            new SelectorXPath("selfLink"),
            new SelectorXPath("name"),
            new SelectorFunction("permissions_effective") { GetValue=getCSVOfEffectivePermissions},
            new SelectorXPath() { XPath="created",Name = "created", Type = eDataType.BIGINT } ,
            new SelectorXPath() { XPath="updated",Name = "updated", Type = eDataType.BIGINT } 
        };

        /// <summary>
        /// Column layout for web property records. Entries are listed in a fixed order, which is
        /// presumably the column order of the resulting table, so inserting a selector mid-list
        /// shifts every later column. Only profileCount, created and updated carry an explicit
        /// Type; the rest keep whatever default Selector defines.
        /// </summary>
        internal static readonly List<Selector> WEB_PROPERTIES = new List<Selector>
        {
            new SelectorXPath() { XPath="id",Name = "id"},
            new SelectorXPath() { XPath="accountId",Name = "accountId"},
            new SelectorXPath() { XPath="internalWebPropertyId",Name = "internalWebPropertyId"},
            new SelectorXPath() { XPath="name",Name = "name"},
            new SelectorXPath() { XPath="websiteUrl",Name = "websiteUrl"},
            new SelectorXPath() { XPath="level",Name = "level"},
            new SelectorXPath() { XPath="profileCount",Name = "profileCount", Type = eDataType.INT},
            new SelectorFunction("permissions_effective") { GetValue=getCSVOfEffectivePermissions},
            new SelectorXPath() { XPath="created",Name = "created", Type = eDataType.BIGINT } ,
            new SelectorXPath() { XPath="updated",Name = "updated", Type = eDataType.BIGINT } ,
            new SelectorXPath() { XPath="industryVertical",Name = "industryVertical"},
            new SelectorXPath() { XPath="defaultProfileId",Name = "defaultProfileId"}
        };

        /// <summary>
        /// Column layout for profile records, which add accountId and webPropertyId alongside
        /// internalWebPropertyId so rows can be tied back to both parents. eCommerceTracking is
        /// typed BIT, but the other flag-like fields such as botFilteringEnabled set no Type and so
        /// fall back to the default.
        /// </summary>
        internal static readonly List<Selector> WEB_PROFILES = new List<Selector>
        {
            new SelectorXPath() { XPath="id",Name = "id"},
            new SelectorXPath() { XPath="accountId",Name = "accountId"},
            new SelectorXPath() { XPath="webPropertyId",Name = "webPropertyId"},
            new SelectorXPath() { XPath="internalWebPropertyId",Name = "internalWebPropertyId"},
            new SelectorXPath() { XPath="name",Name = "name"},
            new SelectorXPath() { XPath="currency",Name = "currency"},
            new SelectorXPath() { XPath="timezone",Name = "timezone"},
            new SelectorXPath() { XPath="websiteUrl",Name = "websiteUrl"},
            new SelectorXPath() { XPath="type",Name = "type"},
            new SelectorFunction("permissions_effective") { GetValue=getCSVOfEffectivePermissions},
            new SelectorXPath() { XPath="created",Name = "created", Type = eDataType.BIGINT } ,
            new SelectorXPath() { XPath="updated",Name = "updated", Type = eDataType.BIGINT } ,
            new SelectorXPath() { XPath="eCommerceTracking",Name = "eCommerceTracking", Type = eDataType.BIT},
            new SelectorXPath() { XPath="defaultPage",Name = "defaultPage"},
            new SelectorXPath() { XPath="siteSearchQueryParameters",Name = "siteSearchQueryParameters"},
            new SelectorXPath() { XPath="stripSiteSearchQueryParameters",Name = "stripSiteSearchQueryParameters"},
            new SelectorXPath() { XPath="botFilteringEnabled",Name = "botFilteringEnabled"},
            new SelectorXPath() { XPath="enhancedECommerceTracking",Name = "enhancedECommerceTracking"},
        };

        /// <summary>
        /// Column layout for custom dimensions, where every selector sets its Type explicitly:
        /// identifiers and text as VARCHAR, index as INT, active as BIT.
        /// </summary>
        internal static readonly List<Selector> CUSTOM_DIMENSIONS = new List<Selector>
        {
            new SelectorXPath() { XPath="id",Name = "id",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="accountId",Name = "accountId",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="webPropertyId",Name = "webPropertyId",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="name",Name = "name",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="index",Name = "index",Type = eDataType.INT},
            new SelectorXPath() { XPath="scope",Name = "scope",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="active",Name = "active",Type = eDataType.BIT},
            new SelectorXPath() { XPath="created",Name = "created", Type = eDataType.BIGINT } ,
            new SelectorXPath() { XPath="updated",Name = "updated", Type = eDataType.BIGINT } ,
        };

        /// <summary>
        /// Column layout for custom metrics; it matches the dimension layout and adds type,
        /// min_value and max_value, the two bounds typed INT.
        /// </summary>
        internal static readonly List<Selector> CUSTOM_METRICS = new List<Selector>
        {
            new SelectorXPath() { XPath="id",Name = "id",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="accountId",Name = "accountId",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="webPropertyId",Name = "webPropertyId",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="name",Name = "name",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="index",Name = "index",Type = eDataType.INT},
            new SelectorXPath() { XPath="scope",Name = "scope",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="active",Name = "active",Type = eDataType.BIT},
            new SelectorXPath() { XPath="type",Name = "type",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="min_value",Name = "min_value",Type = eDataType.INT},
            new SelectorXPath() { XPath="max_value",Name = "max_value",Type = eDataType.INT},
            new SelectorXPath() { XPath="created",Name = "created", Type = eDataType.BIGINT } ,
            new SelectorXPath() { XPath="updated",Name = "updated", Type = eDataType.BIGINT } ,
        };

        /// <summary>
        /// Column layout for goals. Nested fields are flattened into one row: an XPath such as
        /// urlDestinationDetails/url becomes a column named urlDestinationDetails_url. The
        /// visitNumPagesDetails columns are named _Type and _Value rather than following the path,
        /// so queries must use the Name given here. Paths through steps and eventConditions go into
        /// child elements of the goal; the XPath alone does not show what value those columns
        /// receive when a goal has several such children.
        /// </summary>
        internal static readonly List<Selector> GOALS = new List<Selector>
        {
            new SelectorXPath() { XPath="id",Name = "id",Type = eDataType.VARCHAR },
            new SelectorXPath() { XPath="accountId",Name = "accountId",Type = eDataType.VARCHAR },
            new SelectorXPath() { XPath="webPropertyId",Name = "webPropertyId",Type = eDataType.VARCHAR },
            new SelectorXPath() { XPath="internalWebPropertyId",Name = "internalWebPropertyId",Type = eDataType.VARCHAR },
            new SelectorXPath() { XPath="profileId",Name = "profileId",Type = eDataType.VARCHAR },
            new SelectorXPath() { XPath="name",Name = "name",Type = eDataType.VARCHAR },
            new SelectorXPath() { XPath="value",Name = "value",Type = eDataType.INT },
            new SelectorXPath() { XPath="active",Name = "active",Type = eDataType.BIT },
            new SelectorXPath() { XPath="type",Name = "type",Type = eDataType.VARCHAR },
            new SelectorXPath() { XPath="created",Name = "created", Type = eDataType.BIGINT } ,
            new SelectorXPath() { XPath="updated",Name = "updated", Type = eDataType.BIGINT } ,
            new SelectorXPath() { XPath="urlDestinationDetails/url",Name = "urlDestinationDetails_url" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="urlDestinationDetails/caseSensitive",Name = "urlDestinationDetails_caseSensitive" , Type = eDataType.BIT},
            new SelectorXPath() { XPath="urlDestinationDetails/matchType",Name = "urlDestinationDetails_matchType" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="urlDestinationDetails/firstStepRequired",Name = "urlDestinationDetails_firstStepRequired" , Type = eDataType.BIT},
            new SelectorXPath() { XPath="urlDestinationDetails/steps/number",Name = "urlDestinationDetails_steps_number" , Type = eDataType.INT},
            new SelectorXPath() { XPath="urlDestinationDetails/steps/name",Name = "urlDestinationDetails_steps_name" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="urlDestinationDetails/steps/url",Name = "urlDestinationDetails_steps_url" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="visitTimeOnSiteDetails/comparisonType",Name="visitTimeOnSiteDetails_comparisonType" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="visitTimeOnSiteDetails/comparisonValue",Name="visitTimeOnSiteDetails_comparisonValue" , Type = eDataType.INT},
            new SelectorXPath() { XPath="visitNumPagesDetails/comparisonType",Name="visitNumPagesDetails_Type" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="visitNumPagesDetails/comparisonValue",Name="visitNumPagesDetails_Value" , Type = eDataType.INT},
            new SelectorXPath() { XPath="eventDetails/useEventValue",Name="eventDetails_useEventValue" , Type = eDataType.BIT},
            new SelectorXPath() { XPath="eventDetails/eventConditions/type",Name="eventDetails_eventConditions_type" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="eventDetails/eventConditions/matchType",Name="eventDetails_eventConditions_matchType" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="eventDetails/eventConditions/expression",Name="eventDetails_eventConditions_expression" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="eventDetails/eventConditions/comparisonType",Name="eventDetails_eventConditions_comparisonType" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="eventDetails/eventConditions/comparisonValue",Name="eventDetails_eventConditions_comparisonValue" , Type = eDataType.INT},
        };
        /// <summary>
        /// Column layout for segment records; definition is stored as a single VARCHAR column, as
        /// the other text fields are.
        /// </summary>
        internal static readonly List<Selector> SEGMENTS = new List<Selector>
        {
            new SelectorXPath() { XPath="id",Name = "id",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="segmentId",Name = "segmentId",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="name",Name = "name",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="definition",Name = "definition",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="type",Name = "type",Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="created",Name = "created", Type = eDataType.BIGINT } ,
            new SelectorXPath() { XPath="updated",Name = "updated", Type = eDataType.BIGINT } ,
        };
        /// <summary>
        /// Column layout for metadata column records. All descriptive values are read from the
        /// attributes child, flattened with the attributes_ prefix. The four template index bounds
        /// are typed INT and allowedInSegments is typed BIT; everything else is VARCHAR.
        /// </summary>
        internal static readonly List<Selector> METADATA = new List<Selector>
        {
            new SelectorXPath() { XPath="id",Name = "id", Type = eDataType.VARCHAR },
            new SelectorXPath() { XPath="kind",Name = "kind", Type = eDataType.VARCHAR },
            new SelectorXPath() { XPath="attributes/type",Name="attributes_type" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="attributes/dataType",Name="attributes_dataType" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="attributes/group",Name="attributes_group" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="attributes/status",Name="attributes_status" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="attributes/uiName",Name="attributes_uiName" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="attributes/description",Name="attributes_description" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="attributes/allowedInSegments",Name="attributes_allowedInSegments" , Type = eDataType.BIT},
            new SelectorXPath() { XPath="attributes/addedInApiVersion",Name="attributes_addedInApiVersion" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="attributes/replacedBy",Name="attributes_replacedBy" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="attributes/calculation",Name="attributes_calculation" , Type = eDataType.VARCHAR},
            new SelectorXPath() { XPath="attributes/minTemplateIndex",Name="attributes_minTemplateIndex" , Type = eDataType.INT},
            new SelectorXPath() { XPath="attributes/maxTemplateIndex",Name="attributes_maxTemplateIndex" , Type = eDataType.INT},
            new SelectorXPath() { XPath="attributes/premiumMinTemplateIndex",Name="attributes_premiumMinTemplateIndex" , Type = eDataType.INT},
            new SelectorXPath() { XPath="attributes/premiumMaxTemplateIndex",Name="attributes_premiumMaxTemplateIndex" , Type = eDataType.INT}
        };

        /// <summary>
        /// Matches the GetValue signature used by the permissions_effective selectors in the
        /// account, web property and profile layouts. The namespace manager is accepted only for
        /// that signature and is not used, so the lookups below match on unqualified element names.
        /// </summary>
        private static object getCSVOfEffectivePermissions(XmlNode n, XmlNamespaceManager nsm)
        {
            // The indexer returns the first child element named permissions, or null when there is
            // none, in which case the SelectNodes call throws a NullReferenceException. The
            // relative path effective selects the direct effective children of that element, in
            // document order.
            var effective = n["permissions"].SelectNodes("effective");
            // Takes only each node's text, so any attributes or nested markup under an effective
            // element do not reach the output.
            var items = from x in effective.Cast<XmlNode>() select x.InnerText;
            // Materialises the query into a string array for String.Join; until this call the LINQ
            // query has not run.
            var asStrings = items.ToArray();
            // Joins the values with a bare comma and no spaces. For example, effective children
            // with texts A and B give "A,B". A permissions element with no effective children
            // gives an empty string rather than null, so the column is still filled.
            return String.Join(",", asStrings);
        }
    }
}
