using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Xml;

namespace DoubleClickConnector.DFP_201708_Reports {
    [GeneratedCode("System.Xml", "4.7.2102.0"), Serializable()]
    [XmlType(TypeName="AuthenticationError.Reason", Namespace="https://www.google.com/apis/ads/publisher/v201708")]
    public enum AuthenticationErrorReason {
        AMBIGUOUS_SOAP_REQUEST_HEADER,
        INVALID_EMAIL,
        AUTHENTICATION_FAILED,
        INVALID_OAUTH_SIGNATURE,
        INVALID_SERVICE,
        MISSING_SOAP_REQUEST_HEADER,
        MISSING_AUTHENTICATION_HTTP_HEADER,
        MISSING_AUTHENTICATION,
        NOT_WHITELISTED_FOR_API_ACCESS,
        NO_NETWORKS_TO_ACCESS,
        NETWORK_NOT_FOUND,
        NETWORK_CODE_REQUIRED,
        CONNECTION_ERROR,
        GOOGLE_ACCOUNT_ALREADY_ASSOCIATED_WITH_NETWORK,
        UNDER_INVESTIGATION,
        UNKNOWN,
    }
}
