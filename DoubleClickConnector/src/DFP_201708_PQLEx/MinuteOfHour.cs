using DoubleClickConnector.DFP_201708_Reports;
using System;
using System.CodeDom.Compiler;
using System.Xml;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201708_PQLEx {
    [GeneratedCode("System.Xml", "4.7.2102.0"), Serializable]
    [XmlType(Namespace="https://www.google.com/apis/ads/publisher/v201708")]
    public enum MinuteOfHour
    {
        ZERO,
        FIFTEEN,
        THIRTY,
        FORTY_FIVE,
    }
}
