namespace DoubleClickConnector.DFP_201611_Reports {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ReportServiceInterfaceClient : System.ServiceModel.ClientBase<ReportServiceInterface>, ReportServiceInterface {
        
        public ReportServiceInterfaceClient() {
        }
        
        public ReportServiceInterfaceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ReportServiceInterfaceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ReportServiceInterfaceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ReportServiceInterfaceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getReportDownloadURLResponse ReportServiceInterface.getReportDownloadURL(getReportDownloadURLRequest request) {
            return base.Channel.getReportDownloadURL(request);
        }
        
        public SoapResponseHeader getReportDownloadURL(SoapRequestHeader RequestHeader, long reportJobId, DoubleClickConnector.DFP_201611_Reports.ExportFormat exportFormat, out string rval) {
            getReportDownloadURLRequest inValue = new getReportDownloadURLRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            inValue.exportFormat = exportFormat;
            getReportDownloadURLResponse retVal = ((ReportServiceInterface)(this)).getReportDownloadURL(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getReportDownloadURLResponse> ReportServiceInterface.getReportDownloadURLAsync(getReportDownloadURLRequest request) {
            return base.Channel.getReportDownloadURLAsync(request);
        }
        
        public System.Threading.Tasks.Task<getReportDownloadURLResponse> getReportDownloadURLAsync(SoapRequestHeader RequestHeader, long reportJobId, DoubleClickConnector.DFP_201611_Reports.ExportFormat exportFormat) {
            getReportDownloadURLRequest inValue = new getReportDownloadURLRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            inValue.exportFormat = exportFormat;
            return ((ReportServiceInterface)(this)).getReportDownloadURLAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getReportDownloadUrlWithOptionsResponse ReportServiceInterface.getReportDownloadUrlWithOptions(getReportDownloadUrlWithOptionsRequest request) {
            return base.Channel.getReportDownloadUrlWithOptions(request);
        }
        
        public SoapResponseHeader getReportDownloadUrlWithOptions(SoapRequestHeader RequestHeader, long reportJobId, ReportDownloadOptions reportDownloadOptions, out string rval) {
            getReportDownloadUrlWithOptionsRequest inValue = new getReportDownloadUrlWithOptionsRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            inValue.reportDownloadOptions = reportDownloadOptions;
            getReportDownloadUrlWithOptionsResponse retVal = ((ReportServiceInterface)(this)).getReportDownloadUrlWithOptions(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getReportDownloadUrlWithOptionsResponse> ReportServiceInterface.getReportDownloadUrlWithOptionsAsync(getReportDownloadUrlWithOptionsRequest request) {
            return base.Channel.getReportDownloadUrlWithOptionsAsync(request);
        }
        
        public System.Threading.Tasks.Task<getReportDownloadUrlWithOptionsResponse> getReportDownloadUrlWithOptionsAsync(SoapRequestHeader RequestHeader, long reportJobId, ReportDownloadOptions reportDownloadOptions) {
            getReportDownloadUrlWithOptionsRequest inValue = new getReportDownloadUrlWithOptionsRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            inValue.reportDownloadOptions = reportDownloadOptions;
            return ((ReportServiceInterface)(this)).getReportDownloadUrlWithOptionsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getReportJobStatusResponse ReportServiceInterface.getReportJobStatus(getReportJobStatusRequest request) {
            return base.Channel.getReportJobStatus(request);
        }
        
        public SoapResponseHeader getReportJobStatus(SoapRequestHeader RequestHeader, long reportJobId, out DoubleClickConnector.DFP_201611_Reports.ReportJobStatus rval) {
            getReportJobStatusRequest inValue = new getReportJobStatusRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            getReportJobStatusResponse retVal = ((ReportServiceInterface)(this)).getReportJobStatus(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getReportJobStatusResponse> ReportServiceInterface.getReportJobStatusAsync(getReportJobStatusRequest request) {
            return base.Channel.getReportJobStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<getReportJobStatusResponse> getReportJobStatusAsync(SoapRequestHeader RequestHeader, long reportJobId) {
            getReportJobStatusRequest inValue = new getReportJobStatusRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            return ((ReportServiceInterface)(this)).getReportJobStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSavedQueriesByStatementResponse ReportServiceInterface.getSavedQueriesByStatement(getSavedQueriesByStatementRequest request) {
            return base.Channel.getSavedQueriesByStatement(request);
        }
        
        public SoapResponseHeader getSavedQueriesByStatement(SoapRequestHeader RequestHeader, Statement filterStatement, out DoubleClickConnector.DFP_201611_Reports.SavedQueryPage rval) {
            getSavedQueriesByStatementRequest inValue = new getSavedQueriesByStatementRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.filterStatement = filterStatement;
            getSavedQueriesByStatementResponse retVal = ((ReportServiceInterface)(this)).getSavedQueriesByStatement(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getSavedQueriesByStatementResponse> ReportServiceInterface.getSavedQueriesByStatementAsync(getSavedQueriesByStatementRequest request) {
            return base.Channel.getSavedQueriesByStatementAsync(request);
        }
        
        public System.Threading.Tasks.Task<getSavedQueriesByStatementResponse> getSavedQueriesByStatementAsync(SoapRequestHeader RequestHeader, Statement filterStatement) {
            getSavedQueriesByStatementRequest inValue = new getSavedQueriesByStatementRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.filterStatement = filterStatement;
            return ((ReportServiceInterface)(this)).getSavedQueriesByStatementAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        runReportJobResponse ReportServiceInterface.runReportJob(runReportJobRequest request) {
            return base.Channel.runReportJob(request);
        }
        
        public SoapResponseHeader runReportJob(SoapRequestHeader RequestHeader, ReportJob reportJob, out ReportJob rval) {
            runReportJobRequest inValue = new runReportJobRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJob = reportJob;
            runReportJobResponse retVal = ((ReportServiceInterface)(this)).runReportJob(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<runReportJobResponse> ReportServiceInterface.runReportJobAsync(runReportJobRequest request) {
            return base.Channel.runReportJobAsync(request);
        }
        
        public System.Threading.Tasks.Task<runReportJobResponse> runReportJobAsync(SoapRequestHeader RequestHeader, ReportJob reportJob) {
            runReportJobRequest inValue = new runReportJobRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJob = reportJob;
            return ((ReportServiceInterface)(this)).runReportJobAsync(inValue);
        }
    }
}
