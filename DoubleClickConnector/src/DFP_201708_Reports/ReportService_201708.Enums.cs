using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201708_Reports
{
    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum ReportJobStatus
    {
        /// <remarks />
        COMPLETED,

        /// <remarks />
        IN_PROGRESS,

        /// <remarks />
        FAILED,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum ExportFormat
    {
        /// <remarks />
        TSV,

        /// <remarks />
        TSV_EXCEL,

        /// <remarks />
        CSV_DUMP,

        /// <remarks />
        XML,

        /// <remarks />
        XLSX,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(TypeName = "ReportQuery.AdUnitView", Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum ReportQueryAdUnitView
    {
        /// <remarks />
        TOP_LEVEL,

        /// <remarks />
        FLAT,

        /// <remarks />
        HIERARCHICAL,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum DateRangeType
    {
        /// <remarks />
        TODAY,

        /// <remarks />
        YESTERDAY,

        /// <remarks />
        LAST_WEEK,

        /// <remarks />
        LAST_MONTH,

        /// <remarks />
        LAST_3_MONTHS,

        /// <remarks />
        REACH_LIFETIME,

        /// <remarks />
        CUSTOM_DATE,

        /// <remarks />
        NEXT_DAY,

        /// <remarks />
        NEXT_90_DAYS,

        /// <remarks />
        NEXT_WEEK,

        /// <remarks />
        NEXT_MONTH,

        /// <remarks />
        CURRENT_AND_NEXT_MONTH,

        /// <remarks />
        NEXT_QUARTER,

        /// <remarks />
        NEXT_3_MONTHS,

        /// <remarks />
        NEXT_12_MONTHS,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum Dimension
    {
        /// <remarks />
        MONTH_AND_YEAR,

        /// <remarks />
        WEEK,

        /// <remarks />
        DATE,

        /// <remarks />
        DAY_OF_WEEK,

        /// <remarks />
        HOUR,

        /// <remarks />
        LINE_ITEM_ID,

        /// <remarks />
        LINE_ITEM_NAME,

        /// <remarks />
        LINE_ITEM_TYPE,

        /// <remarks />
        AGGREGATED_DEMAND_CHANNEL,

        /// <remarks />
        ORDER_ID,

        /// <remarks />
        ORDER_NAME,

        /// <remarks />
        ORDER_DELIVERY_STATUS,

        /// <remarks />
        ADVERTISER_ID,

        /// <remarks />
        ADVERTISER_NAME,

        /// <remarks />
        AD_NETWORK_ID,

        /// <remarks />
        AD_NETWORK_NAME,

        /// <remarks />
        SALESPERSON_ID,

        /// <remarks />
        SALESPERSON_NAME,

        /// <remarks />
        CREATIVE_ID,

        /// <remarks />
        CREATIVE_NAME,

        /// <remarks />
        CREATIVE_TYPE,

        /// <remarks />
        CREATIVE_BILLING_TYPE,

        /// <remarks />
        CUSTOM_EVENT_ID,

        /// <remarks />
        CUSTOM_EVENT_NAME,

        /// <remarks />
        CUSTOM_EVENT_TYPE,

        /// <remarks />
        CREATIVE_SIZE,

        /// <remarks />
        AD_UNIT_ID,

        /// <remarks />
        AD_UNIT_NAME,

        /// <remarks />
        PARENT_AD_UNIT_ID,

        /// <remarks />
        PARENT_AD_UNIT_NAME,

        /// <remarks />
        PLACEMENT_ID,

        /// <remarks />
        PLACEMENT_NAME,

        /// <remarks />
        PLACEMENT_STATUS,

        /// <remarks />
        TARGETING,

        /// <remarks />
        BROWSER_NAME,

        /// <remarks />
        DEVICE_CATEGORY_ID,

        /// <remarks />
        DEVICE_CATEGORY_NAME,

        /// <remarks />
        COUNTRY_CRITERIA_ID,

        /// <remarks />
        COUNTRY_CODE,

        /// <remarks />
        COUNTRY_NAME,

        /// <remarks />
        REGION_CRITERIA_ID,

        /// <remarks />
        REGION_NAME,

        /// <remarks />
        CITY_CRITERIA_ID,

        /// <remarks />
        CITY_NAME,

        /// <remarks />
        METRO_CRITERIA_ID,

        /// <remarks />
        METRO_NAME,

        /// <remarks />
        POSTAL_CODE_CRITERIA_ID,

        /// <remarks />
        POSTAL_CODE,

        /// <remarks />
        CUSTOM_TARGETING_VALUE_ID,

        /// <remarks />
        CUSTOM_CRITERIA,

        /// <remarks />
        ACTIVITY_ID,

        /// <remarks />
        ACTIVITY_NAME,

        /// <remarks />
        ACTIVITY_GROUP_ID,

        /// <remarks />
        ACTIVITY_GROUP_NAME,

        /// <remarks />
        CONTENT_ID,

        /// <remarks />
        CONTENT_NAME,

        /// <remarks />
        CONTENT_BUNDLE_ID,

        /// <remarks />
        CONTENT_BUNDLE_NAME,

        /// <remarks />
        VIDEO_FALLBACK_POSITION,

        /// <remarks />
        POSITION_OF_POD,

        /// <remarks />
        POSITION_IN_POD,

        /// <remarks />
        PARTNER_MANAGEMENT_PARTNER_ID,

        /// <remarks />
        PARTNER_MANAGEMENT_PARTNER_NAME,

        /// <remarks />
        PARTNER_MANAGEMENT_PARTNER_LABEL_ID,

        /// <remarks />
        PARTNER_MANAGEMENT_PARTNER_LABEL_NAME,

        /// <remarks />
        PARTNER_MANAGEMENT_ASSIGNMENT_ID,

        /// <remarks />
        PARTNER_MANAGEMENT_ASSIGNMENT_NAME,

        /// <remarks />
        GRP_DEMOGRAPHICS,

        /// <remarks />
        AD_REQUEST_SIZE,

        /// <remarks />
        AD_REQUEST_AD_UNIT_SIZES,

        /// <remarks />
        AD_REQUEST_CUSTOM_CRITERIA,

        /// <remarks />
        BUYER_ID,

        /// <remarks />
        BUYER_NAME,

        /// <remarks />
        VERIFIED_ADVERTISER_ID,

        /// <remarks />
        VERIFIED_ADVERTISER_NAME,

        /// <remarks />
        MASTER_COMPANION_CREATIVE_ID,

        /// <remarks />
        MASTER_COMPANION_CREATIVE_NAME,

        /// <remarks />
        PROPOSAL_LINE_ITEM_ID,

        /// <remarks />
        PROPOSAL_LINE_ITEM_NAME,

        /// <remarks />
        PROPOSAL_ID,

        /// <remarks />
        PROPOSAL_NAME,

        /// <remarks />
        ALL_SALES_PERSON_ID,

        /// <remarks />
        ALL_SALES_PERSON_NAME,

        /// <remarks />
        PROPOSAL_AGENCY_ID,

        /// <remarks />
        PROPOSAL_AGENCY_NAME,

        /// <remarks />
        PRODUCT_ID,

        /// <remarks />
        PRODUCT_NAME,

        /// <remarks />
        PRODUCT_TEMPLATE_ID,

        /// <remarks />
        PRODUCT_TEMPLATE_NAME,

        /// <remarks />
        RATE_CARD_ID,

        /// <remarks />
        RATE_CARD_NAME,

        /// <remarks />
        WORKFLOW_ID,

        /// <remarks />
        WORKFLOW_NAME,

        /// <remarks />
        PACKAGE_ID,

        /// <remarks />
        PACKAGE_NAME,

        /// <remarks />
        PRODUCT_PACKAGE_ID,

        /// <remarks />
        PRODUCT_PACKAGE_NAME,

        /// <remarks />
        AUDIENCE_SEGMENT_ID,

        /// <remarks />
        AUDIENCE_SEGMENT_NAME,

        /// <remarks />
        AUDIENCE_SEGMENT_DATA_PROVIDER_NAME,

        /// <remarks />
        AD_EXCHANGE_INVENTORY_SIZE,

        /// <remarks />
        AD_EXCHANGE_INVENTORY_SIZE_CODE,

        /// <remarks />
        AD_EXCHANGE_DEVICE_CATEGORY,

        /// <remarks />
        AD_EXCHANGE_PRICING_RULE_NAME,

        /// <remarks />
        AD_EXCHANGE_TAG_NAME,

        /// <remarks />
        AD_EXCHANGE_URL,

        /// <remarks />
        AD_EXCHANGE_DATE,

        /// <remarks />
        AD_EXCHANGE_WEEK,

        /// <remarks />
        AD_EXCHANGE_MONTH_AND_YEAR,

        /// <remarks />
        AD_EXCHANGE_COUNTRY_CODE,

        /// <remarks />
        AD_EXCHANGE_COUNTRY_NAME,

        /// <remarks />
        AD_EXCHANGE_ADVERTISER_NAME,

        /// <remarks />
        AD_EXCHANGE_CHANNEL_NAME,

        /// <remarks />
        MOBILE_APP_RESOLVED_ID,

        /// <remarks />
        MOBILE_APP_NAME,

        /// <remarks />
        MOBILE_DEVICE_NAME,

        /// <remarks />
        MOBILE_INVENTORY_TYPE,

        /// <remarks />
        NATIVE_TEMPLATE_ID,

        /// <remarks />
        NATIVE_TEMPLATE_NAME,

        /// <remarks />
        NATIVE_STYLE_ID,

        /// <remarks />
        NATIVE_STYLE_NAME,

        /// <remarks />
        REQUEST_TYPE,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum DimensionAttribute
    {
        /// <remarks />
        LINE_ITEM_TRAFFICKER,

        /// <remarks />
        LINE_ITEM_START_DATE_TIME,

        /// <remarks />
        LINE_ITEM_END_DATE_TIME,

        /// <remarks />
        LINE_ITEM_FREQUENCY_CAP,

        /// <remarks />
        LINE_ITEM_CONTRACTED_QUANTITY,

        /// <remarks />
        LINE_ITEM_DISCOUNT,

        /// <remarks />
        LINE_ITEM_COST_PER_UNIT,

        /// <remarks />
        LINE_ITEM_COST_TYPE,

        /// <remarks />
        LINE_ITEM_NON_CPD_BOOKED_REVENUE,

        /// <remarks />
        LINE_ITEM_EXTERNAL_ID,

        /// <remarks />
        LINE_ITEM_PRIORITY,

        /// <remarks />
        LINE_ITEM_LIFETIME_IMPRESSIONS,

        /// <remarks />
        LINE_ITEM_LIFETIME_CLICKS,

        /// <remarks />
        LINE_ITEM_DELIVERY_INDICATOR,

        /// <remarks />
        LINE_ITEM_DELIVERY_PACING,

        /// <remarks />
        LINE_ITEM_LABELS,

        /// <remarks />
        LINE_ITEM_LABEL_IDS,

        /// <remarks />
        ORDER_TRAFFICKER,

        /// <remarks />
        ORDER_START_DATE_TIME,

        /// <remarks />
        ORDER_END_DATE_TIME,

        /// <remarks />
        ORDER_EXTERNAL_ID,

        /// <remarks />
        ORDER_PO_NUMBER,

        /// <remarks />
        ORDER_IS_PROGRAMMATIC,

        /// <remarks />
        ORDER_AGENCY,

        /// <remarks />
        ORDER_AGENCY_ID,

        /// <remarks />
        ORDER_LABELS,

        /// <remarks />
        ORDER_LABEL_IDS,

        /// <remarks />
        ORDER_SALESPERSON,

        /// <remarks />
        ORDER_SECONDARY_SALESPEOPLE,

        /// <remarks />
        ORDER_SECONDARY_TRAFFICKERS,

        /// <remarks />
        ORDER_LIFETIME_IMPRESSIONS,

        /// <remarks />
        ORDER_LIFETIME_CLICKS,

        /// <remarks />
        ORDER_BOOKED_CPM,

        /// <remarks />
        ORDER_BOOKED_CPC,

        /// <remarks />
        ADVERTISER_EXTERNAL_ID,

        /// <remarks />
        ADVERTISER_TYPE,

        /// <remarks />
        ADVERTISER_CREDIT_STATUS,

        /// <remarks />
        ADVERTISER_LABELS,

        /// <remarks />
        ADVERTISER_LABEL_IDS,

        /// <remarks />
        ADVERTISER_PRIMARY_CONTACT,

        /// <remarks />
        CREATIVE_OR_CREATIVE_SET,

        /// <remarks />
        CREATIVE_CLICK_THROUGH_URL,

        /// <remarks />
        CREATIVE_THIRD_PARTY_VENDOR,

        /// <remarks />
        AD_UNIT_CODE,

        /// <remarks />
        AD_UNIT_STATUS,

        /// <remarks />
        PLACEMENT_STATUS,
    }
}
