using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201702_Reports
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "https://www.google.com/apis/ads/publisher/v201702", ConfigurationName = "DFP_201702_Reports.ReportServiceInterface")]
    public interface ReportServiceInterface
    {
        // CODEGEN: Generating message contract since the operation getReportDownloadURL is neither RPC nor document wrapped.
        [OperationContract(Action = "", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        getReportDownloadURLResponse getReportDownloadURL(getReportDownloadURLRequest request);

        [OperationContract(Action = "", ReplyAction = "*")]
        Task<getReportDownloadURLResponse> getReportDownloadURLAsync(getReportDownloadURLRequest request);

        // CODEGEN: Generating message contract since the operation getReportDownloadUrlWithOptions is neither RPC nor document wrapped.
        [OperationContract(Action = "", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        getReportDownloadUrlWithOptionsResponse getReportDownloadUrlWithOptions(getReportDownloadUrlWithOptionsRequest request);

        [OperationContract(Action = "", ReplyAction = "*")]
        Task<getReportDownloadUrlWithOptionsResponse> getReportDownloadUrlWithOptionsAsync(getReportDownloadUrlWithOptionsRequest request);

        // CODEGEN: Generating message contract since the operation getReportJobStatus is neither RPC nor document wrapped.
        [OperationContract(Action = "", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        getReportJobStatusResponse getReportJobStatus(getReportJobStatusRequest request);

        [OperationContract(Action = "", ReplyAction = "*")]
        Task<getReportJobStatusResponse> getReportJobStatusAsync(getReportJobStatusRequest request);

        // CODEGEN: Generating message contract since the operation getSavedQueriesByStatement is neither RPC nor document wrapped.
        [OperationContract(Action = "", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        getSavedQueriesByStatementResponse getSavedQueriesByStatement(getSavedQueriesByStatementRequest request);

        [OperationContract(Action = "", ReplyAction = "*")]
        Task<getSavedQueriesByStatementResponse> getSavedQueriesByStatementAsync(getSavedQueriesByStatementRequest request);

        // CODEGEN: Generating message contract since the operation runReportJob is neither RPC nor document wrapped.
        [OperationContract(Action = "", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        runReportJobResponse runReportJob(runReportJobRequest request);

        [OperationContract(Action = "", ReplyAction = "*")]
        Task<runReportJobResponse> runReportJobAsync(runReportJobRequest request);
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getReportDownloadURL", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201702", IsWrapped = true)]
    public class getReportDownloadURLRequest
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
        public SoapRequestHeader RequestHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201702", Order = 0)]
        public long reportJobId;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201702", Order = 1)]
        public ExportFormat exportFormat;

        public getReportDownloadURLRequest()
        {
        }

        public getReportDownloadURLRequest(SoapRequestHeader RequestHeader, long reportJobId, ExportFormat exportFormat)
        {
            this.RequestHeader = RequestHeader;
            this.reportJobId = reportJobId;
            this.exportFormat = exportFormat;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getReportDownloadURLResponse", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201702", IsWrapped = true)]
    public class getReportDownloadURLResponse
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
        public SoapResponseHeader ResponseHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201702", Order = 0)]
        public string rval;

        public getReportDownloadURLResponse()
        {
        }

        public getReportDownloadURLResponse(SoapResponseHeader ResponseHeader, string rval)
        {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getReportDownloadUrlWithOptions", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201702", IsWrapped = true)]
    public class getReportDownloadUrlWithOptionsRequest
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
        public SoapRequestHeader RequestHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201702", Order = 0)]
        public long reportJobId;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201702", Order = 1)]
        public ReportDownloadOptions reportDownloadOptions;

        public getReportDownloadUrlWithOptionsRequest()
        {
        }

        public getReportDownloadUrlWithOptionsRequest(SoapRequestHeader RequestHeader, long reportJobId, ReportDownloadOptions reportDownloadOptions)
        {
            this.RequestHeader = RequestHeader;
            this.reportJobId = reportJobId;
            this.reportDownloadOptions = reportDownloadOptions;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getReportDownloadUrlWithOptionsResponse", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201702", IsWrapped = true)]
    public class getReportDownloadUrlWithOptionsResponse
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
        public SoapResponseHeader ResponseHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201702", Order = 0)]
        public string rval;

        public getReportDownloadUrlWithOptionsResponse()
        {
        }

        public getReportDownloadUrlWithOptionsResponse(SoapResponseHeader ResponseHeader, string rval)
        {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getReportJobStatus", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201702", IsWrapped = true)]
    public class getReportJobStatusRequest
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
        public SoapRequestHeader RequestHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201702", Order = 0)]
        public long reportJobId;

        public getReportJobStatusRequest()
        {
        }

        public getReportJobStatusRequest(SoapRequestHeader RequestHeader, long reportJobId)
        {
            this.RequestHeader = RequestHeader;
            this.reportJobId = reportJobId;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getReportJobStatusResponse", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201702", IsWrapped = true)]
    public class getReportJobStatusResponse
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
        public SoapResponseHeader ResponseHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201702", Order = 0)]
        public ReportJobStatus rval;

        public getReportJobStatusResponse()
        {
        }

        public getReportJobStatusResponse(SoapResponseHeader ResponseHeader, ReportJobStatus rval)
        {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
}
