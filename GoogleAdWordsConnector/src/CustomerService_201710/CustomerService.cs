namespace GoogleAdWordsConnector.CustomerService_201710 {
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System;
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201710", ConfigurationName="GoogleAdWordsConnector.CustomerService_201710.CustomerServiceInterface")]
    public interface CustomerServiceInterface {
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        getCustomersResponse getCustomers(getCustomersRequest request);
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
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201710")]
    public class Customer : INotifyPropertyChanged {
        
        private long customerIdField;
        
        private string currencyCodeField;
        
        private string dateTimeZoneField;
        
        private string descriptiveNameField;
        
        private bool canManageClientsField;
        
        private bool testAccountField;
        
        [XmlElementAttribute(Order=0)]
        public long customerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
                this.RaisePropertyChanged("customerId");
            }
        }
        
        [XmlElementAttribute(Order=1)]
        public string currencyCode {
            get {
                return this.currencyCodeField;
            }
            set {
                this.currencyCodeField = value;
                this.RaisePropertyChanged("currencyCode");
            }
        }
        
        [XmlElementAttribute(Order=2)]
        public string dateTimeZone {
            get {
                return this.dateTimeZoneField;
            }
            set {
                this.dateTimeZoneField = value;
                this.RaisePropertyChanged("dateTimeZone");
            }
        }
        
        [XmlElementAttribute(Order=3)]
        public string descriptiveName {
            get {
                return this.descriptiveNameField;
            }
            set {
                this.descriptiveNameField = value;
                this.RaisePropertyChanged("descriptiveName");
            }
        }
        
        [XmlElementAttribute(Order=4)]
        public bool canManageClients {
            get {
                return this.canManageClientsField;
            }
            set {
                this.canManageClientsField = value;
                this.RaisePropertyChanged("canManageClients");
            }
        }
        
        [XmlElementAttribute(Order=5)]
        public bool testAccount {
            get {
                return this.testAccountField;
            }
            set {
                this.testAccountField = value;
                this.RaisePropertyChanged("testAccount");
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
    [MessageContractAttribute(WrapperName="getCustomers", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201710", IsWrapped=true)]
    public class getCustomersRequest {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201710")]
        public SoapHeader RequestHeader;
        
        public getCustomersRequest() {
        }
        
        public getCustomersRequest(SoapHeader RequestHeader) {
            this.RequestHeader = RequestHeader;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="getCustomersResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201710", IsWrapped=true)]
    public class getCustomersResponse {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201710")]
        public SoapResponseHeader ResponseHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201710", Order=0)]
        [XmlElementAttribute("rval")]
        public Customer[] rval;
        
        public getCustomersResponse() {
        }
        
        public getCustomersResponse(SoapResponseHeader ResponseHeader, Customer[] rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CustomerServiceInterfaceClient : ClientBase<CustomerServiceInterface>, CustomerServiceInterface {
        
        public CustomerServiceInterfaceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        getCustomersResponse CustomerServiceInterface.getCustomers(getCustomersRequest request) {
            return base.Channel.getCustomers(request);
        }
        
        public SoapResponseHeader getCustomers(SoapHeader RequestHeader, out Customer[] rval) {
            getCustomersRequest inValue = new getCustomersRequest();
            inValue.RequestHeader = RequestHeader;
            getCustomersResponse retVal = ((CustomerServiceInterface)(this)).getCustomers(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }
    }
}
