namespace GoogleAdWordsConnector.ReportDefinitionService_201710 {
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System;
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201710", ConfigurationName="GoogleAdWordsConnector.ReportDefinitionService_201710.ReportDefinitionServiceInterface")]
    public interface ReportDefinitionServiceInterface {
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        getReportFieldsResponse getReportFields(getReportFieldsRequest request);
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201710")]
    // A data contract too: Mono's WCF client writes message headers with the DataContractSerializer.
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201710")]
    public class SoapHeader : INotifyPropertyChanged {
        
        private string clientCustomerIdField;
        
        private string developerTokenField;
        
        [XmlElementAttribute(Order=0)]
        [System.Runtime.Serialization.DataMemberAttribute(Order=0, EmitDefaultValue=false)]
        public string clientCustomerId {
            get {
                return this.clientCustomerIdField;
            }
            set {
                this.clientCustomerIdField = value;
                this.RaisePropertyChanged("clientCustomerId");
            }
        }
        
        [XmlElementAttribute(Order=1)]
        [System.Runtime.Serialization.DataMemberAttribute(Order=1, EmitDefaultValue=false)]
        public string developerToken {
            get {
                return this.developerTokenField;
            }
            set {
                this.developerTokenField = value;
                this.RaisePropertyChanged("developerToken");
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201710")]
    public class SoapResponseHeader : INotifyPropertyChanged {
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(TypeName="ReportDefinition.ReportType", Namespace="https://adwords.google.com/api/adwords/cm/v201710")]
    public enum ReportDefinitionReportType {
        
        /// <remarks/>
        KEYWORDS_PERFORMANCE_REPORT,
        
        /// <remarks/>
        AD_PERFORMANCE_REPORT,
        
        /// <remarks/>
        URL_PERFORMANCE_REPORT,
        
        /// <remarks/>
        ADGROUP_PERFORMANCE_REPORT,
        
        /// <remarks/>
        CAMPAIGN_PERFORMANCE_REPORT,
        
        /// <remarks/>
        ACCOUNT_PERFORMANCE_REPORT,
        
        /// <remarks/>
        GEO_PERFORMANCE_REPORT,
        
        /// <remarks/>
        SEARCH_QUERY_PERFORMANCE_REPORT,
        
        /// <remarks/>
        AUTOMATIC_PLACEMENTS_PERFORMANCE_REPORT,
        
        /// <remarks/>
        CAMPAIGN_NEGATIVE_KEYWORDS_PERFORMANCE_REPORT,
        
        /// <remarks/>
        CAMPAIGN_NEGATIVE_PLACEMENTS_PERFORMANCE_REPORT,
        
        /// <remarks/>
        AD_CUSTOMIZERS_FEED_ITEM_REPORT,
        
        /// <remarks/>
        SHARED_SET_REPORT,
        
        /// <remarks/>
        CAMPAIGN_SHARED_SET_REPORT,
        
        /// <remarks/>
        SHARED_SET_CRITERIA_REPORT,
        
        /// <remarks/>
        CREATIVE_CONVERSION_REPORT,
        
        /// <remarks/>
        CALL_METRICS_CALL_DETAILS_REPORT,
        
        /// <remarks/>
        KEYWORDLESS_QUERY_REPORT,
        
        /// <remarks/>
        KEYWORDLESS_CATEGORY_REPORT,
        
        /// <remarks/>
        CRITERIA_PERFORMANCE_REPORT,
        
        /// <remarks/>
        CLICK_PERFORMANCE_REPORT,
        
        /// <remarks/>
        BUDGET_PERFORMANCE_REPORT,
        
        /// <remarks/>
        BID_GOAL_PERFORMANCE_REPORT,
        
        /// <remarks/>
        DISPLAY_KEYWORD_PERFORMANCE_REPORT,
        
        /// <remarks/>
        PLACEHOLDER_FEED_ITEM_REPORT,
        
        /// <remarks/>
        PLACEMENT_PERFORMANCE_REPORT,
        
        /// <remarks/>
        CAMPAIGN_NEGATIVE_LOCATIONS_REPORT,
        
        /// <remarks/>
        GENDER_PERFORMANCE_REPORT,
        
        /// <remarks/>
        AGE_RANGE_PERFORMANCE_REPORT,
        
        /// <remarks/>
        CAMPAIGN_LOCATION_TARGET_REPORT,
        
        /// <remarks/>
        CAMPAIGN_AD_SCHEDULE_TARGET_REPORT,
        
        /// <remarks/>
        PAID_ORGANIC_QUERY_REPORT,
        
        /// <remarks/>
        AUDIENCE_PERFORMANCE_REPORT,
        
        /// <remarks/>
        DISPLAY_TOPICS_PERFORMANCE_REPORT,
        
        /// <remarks/>
        USER_AD_DISTANCE_REPORT,
        
        /// <remarks/>
        SHOPPING_PERFORMANCE_REPORT,
        
        /// <remarks/>
        PRODUCT_PARTITION_REPORT,
        
        /// <remarks/>
        CAMPAIGN_GROUP_PERFORMANCE_REPORT,
        
        /// <remarks/>
        CAMPAIGN_CRITERIA_REPORT,
        
        /// <remarks/>
        VIDEO_PERFORMANCE_REPORT,
        
        /// <remarks/>
        PLACEHOLDER_REPORT,
        
        /// <remarks/>
        LABEL_REPORT,
        
        /// <remarks/>
        FINAL_URL_REPORT,
        
        /// <remarks/>
        PARENTAL_STATUS_PERFORMANCE_REPORT,
        
        /// <remarks/>
        MARKETPLACE_PERFORMANCE_REPORT,
        
        /// <remarks/>
        UNKNOWN,
        
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201710")]
    public class ReportDefinitionField : INotifyPropertyChanged {
        
        private string fieldNameField;
        
        private string displayFieldNameField;
        
        private string xmlAttributeNameField;
        
        private string fieldTypeField;
        
        private string fieldBehaviorField;
        
        private bool canSelectField;
        
        private bool canFilterField;
        
        private bool isBetaField;
        
        private bool isZeroRowCompatibleField;
        
        [XmlElementAttribute(Order=0)]
        public string fieldName {
            get {
                return this.fieldNameField;
            }
            set {
                this.fieldNameField = value;
                this.RaisePropertyChanged("fieldName");
            }
        }
        
        [XmlElementAttribute(Order=1)]
        public string displayFieldName {
            get {
                return this.displayFieldNameField;
            }
            set {
                this.displayFieldNameField = value;
                this.RaisePropertyChanged("displayFieldName");
            }
        }
        
        [XmlElementAttribute(Order=2)]
        public string xmlAttributeName {
            get {
                return this.xmlAttributeNameField;
            }
            set {
                this.xmlAttributeNameField = value;
                this.RaisePropertyChanged("xmlAttributeName");
            }
        }
        
        [XmlElementAttribute(Order=3)]
        public string fieldType {
            get {
                return this.fieldTypeField;
            }
            set {
                this.fieldTypeField = value;
                this.RaisePropertyChanged("fieldType");
            }
        }
        
        [XmlElementAttribute(Order=4)]
        public string fieldBehavior {
            get {
                return this.fieldBehaviorField;
            }
            set {
                this.fieldBehaviorField = value;
                this.RaisePropertyChanged("fieldBehavior");
            }
        }
        
        [XmlElementAttribute(Order=5)]
        public bool canSelect {
            get {
                return this.canSelectField;
            }
            set {
                this.canSelectField = value;
                this.RaisePropertyChanged("canSelect");
            }
        }
        
        [XmlElementAttribute(Order=6)]
        public bool canFilter {
            get {
                return this.canFilterField;
            }
            set {
                this.canFilterField = value;
                this.RaisePropertyChanged("canFilter");
            }
        }
        
        [XmlElementAttribute(Order=7)]
        public bool isBeta {
            get {
                return this.isBetaField;
            }
            set {
                this.isBetaField = value;
                this.RaisePropertyChanged("isBeta");
            }
        }
        
        [XmlElementAttribute(Order=8)]
        public bool isZeroRowCompatible {
            get {
                return this.isZeroRowCompatibleField;
            }
            set {
                this.isZeroRowCompatibleField = value;
                this.RaisePropertyChanged("isZeroRowCompatible");
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="getReportFields", WrapperNamespace="https://adwords.google.com/api/adwords/cm/v201710", IsWrapped=true)]
    public class getReportFieldsRequest {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201710")]
        public SoapHeader RequestHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201710", Order=0)]
        public ReportDefinitionReportType reportType;
        
        public getReportFieldsRequest() {
        }
        
        public getReportFieldsRequest(SoapHeader RequestHeader, ReportDefinitionReportType reportType) {
            this.RequestHeader = RequestHeader;
            this.reportType = reportType;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="getReportFieldsResponse", WrapperNamespace="https://adwords.google.com/api/adwords/cm/v201710", IsWrapped=true)]
    public class getReportFieldsResponse {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201710")]
        public SoapResponseHeader ResponseHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201710", Order=0)]
        [XmlElementAttribute("rval")]
        public ReportDefinitionField[] rval;
        
        public getReportFieldsResponse() {
        }
        
        public getReportFieldsResponse(SoapResponseHeader ResponseHeader, ReportDefinitionField[] rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ReportDefinitionServiceInterfaceClient : ClientBase<ReportDefinitionServiceInterface>, ReportDefinitionServiceInterface {
        
        public ReportDefinitionServiceInterfaceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        getReportFieldsResponse ReportDefinitionServiceInterface.getReportFields(getReportFieldsRequest request) {
            return base.Channel.getReportFields(request);
        }
        
        public SoapResponseHeader getReportFields(SoapHeader RequestHeader, ReportDefinitionReportType reportType, out ReportDefinitionField[] rval) {
            getReportFieldsRequest inValue = new getReportFieldsRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.reportType = reportType;
            getReportFieldsResponse retVal = ((ReportDefinitionServiceInterface)(this)).getReportFields(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }
    }
}
