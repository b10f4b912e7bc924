using DoubleClickConnector.DFP_201708_Reports;
using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Xml;

namespace DoubleClickConnector.DFP_201708_PQLEx {
    [GeneratedCode("System.Xml", "4.7.2102.0"), Serializable]
    [XmlType(TypeName="ReservationDetailsError.Reason", Namespace="https://www.google.com/apis/ads/publisher/v201708")]
    public enum ReservationDetailsErrorReason
    {
        UNLIMITED_UNITS_BOUGHT_NOT_ALLOWED,
        UNLIMITED_END_DATE_TIME_NOT_ALLOWED,
        PERCENTAGE_UNITS_BOUGHT_TOO_HIGH,
        DURATION_NOT_ALLOWED,
        UNIT_TYPE_NOT_ALLOWED,
        COST_TYPE_NOT_ALLOWED,
        COST_TYPE_UNIT_TYPE_MISMATCH_NOT_ALLOWED,
        LINE_ITEM_TYPE_NOT_ALLOWED,
        NETWORK_REMNANT_ORDER_CANNOT_UPDATE_LINEITEM_TYPE,
        BACKFILL_WEBPROPERTY_CODE_NOT_ALLOWED,
        UNKNOWN,
    }
}
