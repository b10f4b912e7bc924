using DoubleClickConnector.DFP_201708_Reports;
using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Xml;

namespace DoubleClickConnector.DFP_201708_PQLEx {
    [GeneratedCode("System.Xml", "4.7.2102.0"), Serializable]
    [XmlType(TypeName="LineItemOperationError.Reason", Namespace="https://www.google.com/apis/ads/publisher/v201708")]
    public enum LineItemOperationErrorReason
    {
        NOT_ALLOWED,
        NOT_APPLICABLE,
        HAS_COMPLETED,
        HAS_NO_ACTIVE_CREATIVES,
        CANNOT_ACTIVATE_LEGACY_DFP_LINE_ITEM,
        CANNOT_DELETE_DELIVERED_LINE_ITEM,
        CANNOT_RESERVE_COMPANY_CREDIT_STATUS_NOT_ACTIVE,
        CANNOT_ACTIVATE_INVALID_COMPANY_CREDIT_STATUS,
        UNKNOWN,
    }
}
