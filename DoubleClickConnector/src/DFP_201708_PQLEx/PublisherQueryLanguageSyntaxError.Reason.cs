using DoubleClickConnector.DFP_201708_Reports;
using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Xml;

namespace DoubleClickConnector.DFP_201708_PQLEx {
    [GeneratedCode("System.Xml", "4.7.2102.0"), Serializable]
    [XmlType(TypeName="PublisherQueryLanguageSyntaxError.Reason", Namespace="https://www.google.com/apis/ads/publisher/v201708")]
    public enum PublisherQueryLanguageSyntaxErrorReason
    {
        UNPARSABLE,
        UNKNOWN,
    }
}
