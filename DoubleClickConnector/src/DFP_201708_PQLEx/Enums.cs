using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201708_PQLEx
{
    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum ChangeHistoryEntityType
    {
        /// <remarks />
        BASE_RATE,

        /// <remarks />
        COMPANY,

        /// <remarks />
        CONTACT,

        /// <remarks />
        CREATIVE,

        /// <remarks />
        CREATIVE_SET,

        /// <remarks />
        CUSTOM_FIELD,

        /// <remarks />
        CUSTOM_KEY,

        /// <remarks />
        CUSTOM_VALUE,

        /// <remarks />
        PLACEMENT,

        /// <remarks />
        AD_UNIT,

        /// <remarks />
        LABEL,

        /// <remarks />
        LINE_ITEM,

        /// <remarks />
        NETWORK,

        /// <remarks />
        ORDER,

        /// <remarks />
        PREMIUM_RATE,

        /// <remarks />
        PRODUCT,

        /// <remarks />
        PRODUCT_PACKAGE,

        /// <remarks />
        PRODUCT_PACKAGE_ITEM,

        /// <remarks />
        PRODUCT_TEMPLATE,

        /// <remarks />
        PROPOSAL,

        /// <remarks />
        PROPOSAL_LINK,

        /// <remarks />
        PROPOSAL_LINE_ITEM,

        /// <remarks />
        PACKAGE,

        /// <remarks />
        RATE_CARD,

        /// <remarks />
        ROLE,

        /// <remarks />
        TEAM,

        /// <remarks />
        USER,

        /// <remarks />
        WORKFLOW,

        /// <remarks />
        UNKNOWN,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum ChangeHistoryOperation
    {
        /// <remarks />
        CREATE,

        /// <remarks />
        UPDATE,

        /// <remarks />
        DELETE,

        /// <remarks />
        COPY,

        /// <remarks />
        UNKNOWN,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(TypeName = "AudienceSegmentError.Reason", Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum AudienceSegmentErrorReason
    {
        /// <remarks />
        FIRST_PARTY_AUDIENCE_SEGMENT_NOT_SUPPORTED,

        /// <remarks />
        ONLY_RULE_BASED_FIRST_PARTY_AUDIENCE_SEGMENTS_CAN_BE_CREATED,

        /// <remarks />
        AUDIENCE_SEGMENT_ID_NOT_FOUND,

        /// <remarks />
        INVALID_AUDIENCE_SEGMENT_RULE,

        /// <remarks />
        AUDIENCE_SEGMENT_RULE_TOO_LONG,

        /// <remarks />
        INVALID_AUDIENCE_SEGMENT_NAME,

        /// <remarks />
        DUPLICATE_AUDIENCE_SEGMENT_NAME,

        /// <remarks />
        INVALID_AUDIENCE_SEGMENT_DESCRIPTION,

        /// <remarks />
        INVALID_AUDIENCE_SEGMENT_PAGEVIEWS,

        /// <remarks />
        INVALID_AUDIENCE_SEGMENT_RECENCY,

        /// <remarks />
        INVALID_AUDIENCE_SEGMENT_MEMBERSHIP_EXPIRATION,

        /// <remarks />
        INVALID_AUDIENCE_SEGMENT_CUSTOM_KEY_NAME,

        /// <remarks />
        INVALID_AUDIENCE_SEGMENT_CUSTOM_VALUE_NAME,

        /// <remarks />
        INVALID_AUDIENCE_SEGMENT_CUSTOM_VALUE_MATCH_TYPE,

        /// <remarks />
        INVALID_NESTED_FIRST_PARTY_AUDIENCE_SEGMENT,

        /// <remarks />
        INVALID_NESTED_THIRD_PARTY_AUDIENCE_SEGMENT,

        /// <remarks />
        INACTIVE_NESTED_AUDIENCE_SEGMENT,

        /// <remarks />
        AUDIENCE_SEGMENT_GLOBAL_LICENSE_ERROR,

        /// <remarks />
        UNKNOWN,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(TypeName = "LineItemFlightDateError.Reason", Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum LineItemFlightDateErrorReason
    {
        /// <remarks />
        START_DATE_TIME_IS_IN_PAST,

        /// <remarks />
        END_DATE_TIME_IS_IN_PAST,

        /// <remarks />
        END_DATE_TIME_NOT_AFTER_START_TIME,

        /// <remarks />
        END_DATE_TIME_TOO_LATE,

        /// <remarks />
        UNKNOWN,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(TypeName = "InventoryUnitError.Reason", Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum InventoryUnitErrorReason
    {
        /// <remarks />
        EXPLICIT_TARGETING_NOT_ALLOWED,

        /// <remarks />
        TARGET_PLATFORM_NOT_APPLICABLE,

        /// <remarks />
        ADSENSE_CANNOT_BE_ENABLED,

        /// <remarks />
        MISSING_FEATURE,

        /// <remarks />
        INVALID_PARENT,

        /// <remarks />
        UNKNOWN,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(TypeName = "InventoryTargetingError.Reason", Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum InventoryTargetingErrorReason
    {
        /// <remarks />
        AT_LEAST_ONE_PLACEMENT_OR_INVENTORY_UNIT_REQUIRED,

        /// <remarks />
        INVENTORY_CANNOT_BE_TARGETED_AND_EXCLUDED,

        /// <remarks />
        INVENTORY_UNIT_CANNOT_BE_TARGETED_IF_ANCESTOR_IS_TARGETED,

        /// <remarks />
        INVENTORY_UNIT_CANNOT_BE_TARGETED_IF_ANCESTOR_IS_EXCLUDED,

        /// <remarks />
        INVENTORY_UNIT_CANNOT_BE_EXCLUDED_IF_ANCESTOR_IS_EXCLUDED,

        /// <remarks />
        EXPLICITLY_TARGETED_INVENTORY_UNIT_CANNOT_BE_TARGETED,

        /// <remarks />
        EXPLICITLY_TARGETED_INVENTORY_UNIT_CANNOT_BE_EXCLUDED,

        /// <remarks />
        SELF_ONLY_INVENTORY_UNIT_NOT_ALLOWED,

        /// <remarks />
        SELF_ONLY_INVENTORY_UNIT_WITHOUT_DESCENDANTS,

        /// <remarks />
        YOUTUBE_AUDIENCE_SEGMENTS_CAN_ONLY_BE_TARGETED_WITH_YOUTUBE_SHARED_INVENTORY,

        /// <remarks />
        UNKNOWN,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(TypeName = "InvalidUrlError.Reason", Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum InvalidUrlErrorReason
    {
        /// <remarks />
        ILLEGAL_CHARACTERS,

        /// <remarks />
        INVALID_FORMAT,

        /// <remarks />
        INSECURE_SCHEME,

        /// <remarks />
        NO_SCHEME,

        /// <remarks />
        UNKNOWN,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(TypeName = "InvalidEmailError.Reason", Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum InvalidEmailErrorReason
    {
        /// <remarks />
        INVALID_FORMAT,

        /// <remarks />
        UNKNOWN,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(TypeName = "InternalApiError.Reason", Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public enum InternalApiErrorReason
    {
        /// <remarks />
        UNEXPECTED_INTERNAL_API_ERROR,

        /// <remarks />
        TRANSIENT_ERROR,

        /// <remarks />
        UNKNOWN,

        /// <remarks />
        DOWNTIME,

        /// <remarks />
        ERROR_GENERATING_RESPONSE,
    }
}
