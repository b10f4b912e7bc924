namespace DoubleClickConnector.DFP_201702_Reports
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public class ReportQuery : System.ComponentModel.INotifyPropertyChanged
    {
        private Dimension[] dimensionsField;

        private ReportQueryAdUnitView adUnitViewField;

        private bool adUnitViewFieldSpecified;

        private Column[] columnsField;

        private DimensionAttribute[] dimensionAttributesField;

        private long[] customFieldIdsField;

        private long[] contentMetadataKeyHierarchyCustomTargetingKeyIdsField;

        private Date startDateField;

        private Date endDateField;

        private DateRangeType dateRangeTypeField;

        private bool dateRangeTypeFieldSpecified;

        private Statement statementField;

        private bool useSalesLocalTimeZoneField;

        private bool useSalesLocalTimeZoneFieldSpecified;

        private bool includeZeroSalesRowsField;

        private bool includeZeroSalesRowsFieldSpecified;

        [System.Xml.Serialization.XmlElement("dimensions", Order = 0)]
        public Dimension[] dimensions
        {
            get { return this.dimensionsField; }
            set
            {
                this.dimensionsField = value;
                this.RaisePropertyChanged("dimensions");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 1)]
        public ReportQueryAdUnitView adUnitView
        {
            get { return this.adUnitViewField; }
            set
            {
                this.adUnitViewField = value;
                this.RaisePropertyChanged("adUnitView");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool adUnitViewSpecified
        {
            get { return this.adUnitViewFieldSpecified; }
            set
            {
                this.adUnitViewFieldSpecified = value;
                this.RaisePropertyChanged("adUnitViewSpecified");
            }
        }

        [System.Xml.Serialization.XmlElement("columns", Order = 2)]
        public Column[] columns
        {
            get { return this.columnsField; }
            set
            {
                this.columnsField = value;
                this.RaisePropertyChanged("columns");
            }
        }

        [System.Xml.Serialization.XmlElement("dimensionAttributes", Order = 3)]
        public DimensionAttribute[] dimensionAttributes
        {
            get { return this.dimensionAttributesField; }
            set
            {
                this.dimensionAttributesField = value;
                this.RaisePropertyChanged("dimensionAttributes");
            }
        }

        [System.Xml.Serialization.XmlElement("customFieldIds", Order = 4)]
        public long[] customFieldIds
        {
            get { return this.customFieldIdsField; }
            set
            {
                this.customFieldIdsField = value;
                this.RaisePropertyChanged("customFieldIds");
            }
        }

        [System.Xml.Serialization.XmlElement("contentMetadataKeyHierarchyCustomTargetingKeyIds", Order = 5)]
        public long[] contentMetadataKeyHierarchyCustomTargetingKeyIds
        {
            get { return this.contentMetadataKeyHierarchyCustomTargetingKeyIdsField; }
            set
            {
                this.contentMetadataKeyHierarchyCustomTargetingKeyIdsField = value;
                this.RaisePropertyChanged("contentMetadataKeyHierarchyCustomTargetingKeyIds");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 6)]
        public Date startDate
        {
            get { return this.startDateField; }
            set
            {
                this.startDateField = value;
                this.RaisePropertyChanged("startDate");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 7)]
        public Date endDate
        {
            get { return this.endDateField; }
            set
            {
                this.endDateField = value;
                this.RaisePropertyChanged("endDate");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 8)]
        public DateRangeType dateRangeType
        {
            get { return this.dateRangeTypeField; }
            set
            {
                this.dateRangeTypeField = value;
                this.RaisePropertyChanged("dateRangeType");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool dateRangeTypeSpecified
        {
            get { return this.dateRangeTypeFieldSpecified; }
            set
            {
                this.dateRangeTypeFieldSpecified = value;
                this.RaisePropertyChanged("dateRangeTypeSpecified");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 9)]
        public Statement statement
        {
            get { return this.statementField; }
            set
            {
                this.statementField = value;
                this.RaisePropertyChanged("statement");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 10)]
        public bool useSalesLocalTimeZone
        {
            get { return this.useSalesLocalTimeZoneField; }
            set
            {
                this.useSalesLocalTimeZoneField = value;
                this.RaisePropertyChanged("useSalesLocalTimeZone");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool useSalesLocalTimeZoneSpecified
        {
            get { return this.useSalesLocalTimeZoneFieldSpecified; }
            set
            {
                this.useSalesLocalTimeZoneFieldSpecified = value;
                this.RaisePropertyChanged("useSalesLocalTimeZoneSpecified");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 11)]
        public bool includeZeroSalesRows
        {
            get { return this.includeZeroSalesRowsField; }
            set
            {
                this.includeZeroSalesRowsField = value;
                this.RaisePropertyChanged("includeZeroSalesRows");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool includeZeroSalesRowsSpecified
        {
            get { return this.includeZeroSalesRowsFieldSpecified; }
            set
            {
                this.includeZeroSalesRowsFieldSpecified = value;
                this.RaisePropertyChanged("includeZeroSalesRowsSpecified");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContract(WrapperName = "getSavedQueriesByStatement", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201702", IsWrapped = true)]
    public class getSavedQueriesByStatementRequest
    {
        [System.ServiceModel.MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
        public SoapRequestHeader RequestHeader;

        [System.ServiceModel.MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201702", Order = 0)]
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

    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContract(WrapperName = "getSavedQueriesByStatementResponse", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201702", IsWrapped = true)]
    public class getSavedQueriesByStatementResponse
    {
        [System.ServiceModel.MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
        public SoapResponseHeader ResponseHeader;

        [System.ServiceModel.MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201702", Order = 0)]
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

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public class ReportJob : System.ComponentModel.INotifyPropertyChanged
    {
        private long idField;

        private bool idFieldSpecified;

        private ReportQuery reportQueryField;

        [System.Xml.Serialization.XmlElement(Order = 0)]
        public long id
        {
            get { return this.idField; }
            set
            {
                this.idField = value;
                this.RaisePropertyChanged("id");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool idSpecified
        {
            get { return this.idFieldSpecified; }
            set
            {
                this.idFieldSpecified = value;
                this.RaisePropertyChanged("idSpecified");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 1)]
        public ReportQuery reportQuery
        {
            get { return this.reportQueryField; }
            set
            {
                this.reportQueryField = value;
                this.RaisePropertyChanged("reportQuery");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContract(WrapperName = "runReportJob", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201702", IsWrapped = true)]
    public class runReportJobRequest
    {
        [System.ServiceModel.MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
        public SoapRequestHeader RequestHeader;

        [System.ServiceModel.MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201702", Order = 0)]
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

    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContract(WrapperName = "runReportJobResponse", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201702", IsWrapped = true)]
    public class runReportJobResponse
    {
        [System.ServiceModel.MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
        public SoapResponseHeader ResponseHeader;

        [System.ServiceModel.MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201702", Order = 0)]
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

    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class ReportServiceInterfaceClient : System.ServiceModel.ClientBase<ReportServiceInterface>, ReportServiceInterface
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

        public ReportServiceInterfaceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ReportServiceInterfaceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        getReportDownloadURLResponse ReportServiceInterface.getReportDownloadURL(getReportDownloadURLRequest request)
        {
            return base.Channel.getReportDownloadURL(request);
        }

        public SoapResponseHeader getReportDownloadURL(SoapRequestHeader RequestHeader, long reportJobId, ExportFormat exportFormat, out string rval)
        {
            getReportDownloadURLRequest inValue = new getReportDownloadURLRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            inValue.exportFormat = exportFormat;
            getReportDownloadURLResponse retVal = ((ReportServiceInterface)this).getReportDownloadURL(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getReportDownloadURLResponse> ReportServiceInterface.getReportDownloadURLAsync(getReportDownloadURLRequest request)
        {
            return base.Channel.getReportDownloadURLAsync(request);
        }

        public System.Threading.Tasks.Task<getReportDownloadURLResponse> getReportDownloadURLAsync(SoapRequestHeader RequestHeader, long reportJobId, ExportFormat exportFormat)
        {
            getReportDownloadURLRequest inValue = new getReportDownloadURLRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            inValue.exportFormat = exportFormat;
            return ((ReportServiceInterface)this).getReportDownloadURLAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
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

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getReportDownloadUrlWithOptionsResponse> ReportServiceInterface.getReportDownloadUrlWithOptionsAsync(getReportDownloadUrlWithOptionsRequest request)
        {
            return base.Channel.getReportDownloadUrlWithOptionsAsync(request);
        }

        public System.Threading.Tasks.Task<getReportDownloadUrlWithOptionsResponse> getReportDownloadUrlWithOptionsAsync(SoapRequestHeader RequestHeader, long reportJobId, ReportDownloadOptions reportDownloadOptions)
        {
            getReportDownloadUrlWithOptionsRequest inValue = new getReportDownloadUrlWithOptionsRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            inValue.reportDownloadOptions = reportDownloadOptions;
            return ((ReportServiceInterface)this).getReportDownloadUrlWithOptionsAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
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

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getReportJobStatusResponse> ReportServiceInterface.getReportJobStatusAsync(getReportJobStatusRequest request)
        {
            return base.Channel.getReportJobStatusAsync(request);
        }

        public System.Threading.Tasks.Task<getReportJobStatusResponse> getReportJobStatusAsync(SoapRequestHeader RequestHeader, long reportJobId)
        {
            getReportJobStatusRequest inValue = new getReportJobStatusRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJobId = reportJobId;
            return ((ReportServiceInterface)this).getReportJobStatusAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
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

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getSavedQueriesByStatementResponse> ReportServiceInterface.getSavedQueriesByStatementAsync(getSavedQueriesByStatementRequest request)
        {
            return base.Channel.getSavedQueriesByStatementAsync(request);
        }

        public System.Threading.Tasks.Task<getSavedQueriesByStatementResponse> getSavedQueriesByStatementAsync(SoapRequestHeader RequestHeader, Statement filterStatement)
        {
            getSavedQueriesByStatementRequest inValue = new getSavedQueriesByStatementRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.filterStatement = filterStatement;
            return ((ReportServiceInterface)this).getSavedQueriesByStatementAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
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

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<runReportJobResponse> ReportServiceInterface.runReportJobAsync(runReportJobRequest request)
        {
            return base.Channel.runReportJobAsync(request);
        }

        public System.Threading.Tasks.Task<runReportJobResponse> runReportJobAsync(SoapRequestHeader RequestHeader, ReportJob reportJob)
        {
            runReportJobRequest inValue = new runReportJobRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportJob = reportJob;
            return ((ReportServiceInterface)this).runReportJobAsync(inValue);
        }
    }
}
