using DoubleClickConnector.DFP_201708_Reports;
using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Xml;

namespace DoubleClickConnector.DFP_201708_PQLEx {
    [GeneratedCode("System.Xml", "4.7.2102.0"), Serializable]
    [XmlType(TypeName="OrderError.Reason", Namespace="https://www.google.com/apis/ads/publisher/v201708")]
    public enum OrderErrorReason
    {
        UPDATE_CANCELED_ORDER_NOT_ALLOWED,
        UPDATE_PENDING_APPROVAL_ORDER_NOT_ALLOWED,
        UPDATE_ARCHIVED_ORDER_NOT_ALLOWED,
        CANNOT_MODIFY_PROPOSAL_ID,
        PRIMARY_USER_REQUIRED,
        PRIMARY_USER_CANNOT_BE_SECONDARY,
        ORDER_TEAM_NOT_ASSOCIATED_WITH_ADVERTISER,
        USER_NOT_ON_ORDERS_TEAMS,
        AGENCY_NOT_ON_ORDERS_TEAMS,
        INVALID_FIELDS_SET_FOR_NON_PROGRAMMATIC_ORDER,
        UNKNOWN,
    }
}
