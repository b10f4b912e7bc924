using DoubleClickConnector.DFP_201708_Reports;
using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Xml;

namespace DoubleClickConnector.DFP_201708_PQLEx {
    [GeneratedCode("System.Xml", "4.7.2102.0"), Serializable]
    [XmlType(TypeName="OrderActionError.Reason", Namespace="https://www.google.com/apis/ads/publisher/v201708")]
    public enum OrderActionErrorReason
    {
        PERMISSION_DENIED,
        NOT_APPLICABLE,
        IS_ARCHIVED,
        HAS_ENDED,
        CANNOT_APPROVE_WITH_UNRESERVED_LINE_ITEMS,
        CANNOT_DELETE_ORDER_WITH_DELIVERED_LINEITEMS,
        CANNOT_APPROVE_COMPANY_CREDIT_STATUS_NOT_ACTIVE,
        UNKNOWN,
    }
}
