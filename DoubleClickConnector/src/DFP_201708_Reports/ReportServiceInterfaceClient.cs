using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201708_Reports
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "https://www.google.com/apis/ads/publisher/v201708", ConfigurationName = "DFP_201708_Reports.ReportServiceInterface")]
    public interface ReportServiceInterface
    {
        // CODEGEN: Generating message contract since the operation getReportDownloadUrlWithOptions is neither RPC nor document wrapped.
        [OperationContract(Action = "", ReplyAction = "*")]
        [FaultContract(typeof(ApiException), Action = "", Name = "ApiExceptionFault")]
        [XmlSerializerFormat(SupportFaults = true)]
        [ServiceKnownType(typeof(ApplicationException))]
        getReportDownloadUrlWithOptionsResponse getReportDownloadUrlWithOptions(getReportDownloadUrlWithOptionsRequest request);

        [OperationContract(Action = "", ReplyAction = "*")]
        Task<getReportDownloadUrlWithOptionsResponse> getReportDownloadUrlWithOptionsAsync(getReportDownloadUrlWithOptionsRequest request);

        // CODEGEN: Generating message contract since the operation getReportJobStatus is neither RPC nor document wrapped.
        [OperationContract(Action = "", ReplyAction = "*")]
        [FaultContract(typeof(ApiException), Action = "", Name = "ApiExceptionFault")]
        [XmlSerializerFormat(SupportFaults = true)]
        [ServiceKnownType(typeof(ApplicationException))]
        getReportJobStatusResponse getReportJobStatus(getReportJobStatusRequest request);

        [OperationContract(Action = "", ReplyAction = "*")]
        Task<getReportJobStatusResponse> getReportJobStatusAsync(getReportJobStatusRequest request);

        // CODEGEN: Generating message contract since the operation getSavedQueriesByStatement is neither RPC nor document wrapped.
        [OperationContract(Action = "", ReplyAction = "*")]
        [FaultContract(typeof(ApiException), Action = "", Name = "ApiExceptionFault")]
        [XmlSerializerFormat(SupportFaults = true)]
        [ServiceKnownType(typeof(ApplicationException))]
        getSavedQueriesByStatementResponse getSavedQueriesByStatement(getSavedQueriesByStatementRequest request);

        [OperationContract(Action = "", ReplyAction = "*")]
        Task<getSavedQueriesByStatementResponse> getSavedQueriesByStatementAsync(getSavedQueriesByStatementRequest request);

        // CODEGEN: Generating message contract since the operation runReportJob is neither RPC nor document wrapped.
        [OperationContract(Action = "", ReplyAction = "*")]
        [FaultContract(typeof(ApiException), Action = "", Name = "ApiExceptionFault")]
        [XmlSerializerFormat(SupportFaults = true)]
        [ServiceKnownType(typeof(ApplicationException))]
        runReportJobResponse runReportJob(runReportJobRequest request);

        [OperationContract(Action = "", ReplyAction = "*")]
        Task<runReportJobResponse> runReportJobAsync(runReportJobRequest request);
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getReportDownloadUrlWithOptions", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201708", IsWrapped = true)]
    public class getReportDownloadUrlWithOptionsRequest
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
        public SoapRequestHeader RequestHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201708", Order = 0)]
        public long reportJobId;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201708", Order = 1)]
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
    [MessageContract(WrapperName = "getReportDownloadUrlWithOptionsResponse", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201708", IsWrapped = true)]
    public class getReportDownloadUrlWithOptionsResponse
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
        public SoapResponseHeader ResponseHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201708", Order = 0)]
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
    [MessageContract(WrapperName = "getReportJobStatus", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201708", IsWrapped = true)]
    public class getReportJobStatusRequest
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
        public SoapRequestHeader RequestHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201708", Order = 0)]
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
    [MessageContract(WrapperName = "getReportJobStatusResponse", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201708", IsWrapped = true)]
    public class getReportJobStatusResponse
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
        public SoapResponseHeader ResponseHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201708", Order = 0)]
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

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getSavedQueriesByStatement", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201708", IsWrapped = true)]
    public class getSavedQueriesByStatementRequest
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
        public SoapRequestHeader RequestHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201708", Order = 0)]
        public Statement filterStatement;

        public getSavedQueriesByStatementRequest()
        {
        }

        public getSavedQueriesByStatementRequest(SoapRequestHeader RequestHeader, Statement filterStatement)
        {
            this.RequestHeader = RequestHeader;
            this.filterStatement = filterStatement;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getSavedQueriesByStatementResponse", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201708", IsWrapped = true)]
    public class getSavedQueriesByStatementResponse
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
        public SoapResponseHeader ResponseHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201708", Order = 0)]
        public SavedQueryPage rval;

        public getSavedQueriesByStatementResponse()
        {
        }

        public getSavedQueriesByStatementResponse(SoapResponseHeader ResponseHeader, SavedQueryPage rval)
        {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "runReportJob", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201708", IsWrapped = true)]
    public class runReportJobRequest
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
        public SoapRequestHeader RequestHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201708", Order = 0)]
        public ReportJob reportJob;

        public runReportJobRequest()
        {
        }

        public runReportJobRequest(SoapRequestHeader RequestHeader, ReportJob reportJob)
        {
            this.RequestHeader = RequestHeader;
            this.reportJob = reportJob;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "runReportJobResponse", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201708", IsWrapped = true)]
    public class runReportJobResponse
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
        public SoapResponseHeader ResponseHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201708", Order = 0)]
        public ReportJob rval;

        public runReportJobResponse()
        {
        }

        public runReportJobResponse(SoapResponseHeader ResponseHeader, ReportJob rval)
        {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class ReportServiceInterfaceClient : ClientBase<ReportServiceInterface>, ReportServiceInterface
    {
        public ReportServiceInterfaceClient()
        {
        }

        public ReportServiceInterfaceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public ReportServiceInterfaceClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ReportServiceInterfaceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ReportServiceInterfaceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        getReportDownloadUrlWithOptionsResponse ReportServiceInterface.getReportDownloadUrlWithOptions(getReportDownloadUrlWithOptionsRequest request)
        {
            return base.Channel.getReportDownloadUrlWithOptions(request);
        }

        public SoapResponseHeader getReportDownloadUrlWithOptions(SoapRequestHeader RequestHeader, long reportJobId, ReportDownloadOptions reportDownloadOptions, out string rval)
        {
            getReportDownloadUrlWithOptionsRequest inValue = new getReportDownloadUrlWithOptionsRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            inValue.reportDownloadOptions = reportDownloadOptions;
            getReportDownloadUrlWithOptionsResponse retVal = ((ReportServiceInterface)this).getReportDownloadUrlWithOptions(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<getReportDownloadUrlWithOptionsResponse> ReportServiceInterface.getReportDownloadUrlWithOptionsAsync(getReportDownloadUrlWithOptionsRequest request)
        {
            return base.Channel.getReportDownloadUrlWithOptionsAsync(request);
        }

        public Task<getReportDownloadUrlWithOptionsResponse> getReportDownloadUrlWithOptionsAsync(SoapRequestHeader RequestHeader, long reportJobId, ReportDownloadOptions reportDownloadOptions)
        {
            getReportDownloadUrlWithOptionsRequest inValue = new getReportDownloadUrlWithOptionsRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            inValue.reportDownloadOptions = reportDownloadOptions;
            return ((ReportServiceInterface)this).getReportDownloadUrlWithOptionsAsync(inValue);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        getReportJobStatusResponse ReportServiceInterface.getReportJobStatus(getReportJobStatusRequest request)
        {
            return base.Channel.getReportJobStatus(request);
        }

        public SoapResponseHeader getReportJobStatus(SoapRequestHeader RequestHeader, long reportJobId, out ReportJobStatus rval)
        {
            getReportJobStatusRequest inValue = new getReportJobStatusRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            getReportJobStatusResponse retVal = ((ReportServiceInterface)this).getReportJobStatus(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<getReportJobStatusResponse> ReportServiceInterface.getReportJobStatusAsync(getReportJobStatusRequest request)
        {
            return base.Channel.getReportJobStatusAsync(request);
        }

        public Task<getReportJobStatusResponse> getReportJobStatusAsync(SoapRequestHeader RequestHeader, long reportJobId)
        {
            getReportJobStatusRequest inValue = new getReportJobStatusRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            return ((ReportServiceInterface)this).getReportJobStatusAsync(inValue);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        getSavedQueriesByStatementResponse ReportServiceInterface.getSavedQueriesByStatement(getSavedQueriesByStatementRequest request)
        {
            return base.Channel.getSavedQueriesByStatement(request);
        }

        public SoapResponseHeader getSavedQueriesByStatement(SoapRequestHeader RequestHeader, Statement filterStatement, out SavedQueryPage rval)
        {
            getSavedQueriesByStatementRequest inValue = new getSavedQueriesByStatementRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.filterStatement = filterStatement;
            getSavedQueriesByStatementResponse retVal = ((ReportServiceInterface)this).getSavedQueriesByStatement(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<getSavedQueriesByStatementResponse> ReportServiceInterface.getSavedQueriesByStatementAsync(getSavedQueriesByStatementRequest request)
        {
            return base.Channel.getSavedQueriesByStatementAsync(request);
        }

        public Task<getSavedQueriesByStatementResponse> getSavedQueriesByStatementAsync(SoapRequestHeader RequestHeader, Statement filterStatement)
        {
            getSavedQueriesByStatementRequest inValue = new getSavedQueriesByStatementRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.filterStatement = filterStatement;
            return ((ReportServiceInterface)this).getSavedQueriesByStatementAsync(inValue);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        runReportJobResponse ReportServiceInterface.runReportJob(runReportJobRequest request)
        {
            return base.Channel.runReportJob(request);
        }

        public SoapResponseHeader runReportJob(SoapRequestHeader RequestHeader, ReportJob reportJob, out ReportJob rval)
        {
            runReportJobRequest inValue = new runReportJobRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJob = reportJob;
            runReportJobResponse retVal = ((ReportServiceInterface)this).runReportJob(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<runReportJobResponse> ReportServiceInterface.runReportJobAsync(runReportJobRequest request)
        {
            return base.Channel.runReportJobAsync(request);
        }

        public Task<runReportJobResponse> runReportJobAsync(SoapRequestHeader RequestHeader, ReportJob reportJob)
        {
            runReportJobRequest inValue = new runReportJobRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJob = reportJob;
            return ((ReportServiceInterface)this).runReportJobAsync(inValue);
        }
    }
}
