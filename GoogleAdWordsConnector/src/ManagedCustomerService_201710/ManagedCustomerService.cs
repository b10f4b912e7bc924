namespace GoogleAdWordsConnector.ManagedCustomerService_201710 {
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System;
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201710", ConfigurationName="GoogleAdWordsConnector.ManagedCustomerService_201710.ManagedCustomerServiceInterface")]
    public interface ManagedCustomerServiceInterface {
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        getResponse get(getRequest request);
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201710")]
    public class Selector : INotifyPropertyChanged {
        
        private string[] fieldsField;
        
        [XmlElementAttribute("fields", Order=0)]
        public string[] fields {
            get {
                return this.fieldsField;
            }
            set {
                this.fieldsField = value;
                this.RaisePropertyChanged("fields");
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201710")]
    public class ManagedCustomerPage : INotifyPropertyChanged {
        
        private ManagedCustomer[] entriesField;
        
        [XmlElementAttribute("entries", Order=0)]
        public ManagedCustomer[] entries {
            get {
                return this.entriesField;
            }
            set {
                this.entriesField = value;
                this.RaisePropertyChanged("entries");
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201710")]
    public class ManagedCustomer : INotifyPropertyChanged {
        
        private string nameField;
        
        private long customerIdField;
        
        private bool canManageClientsField;
        
        private string currencyCodeField;
        
        private string dateTimeZoneField;
        
        private bool testAccountField;
        
        private AccountLabel[] accountLabelsField;
        
        [XmlElementAttribute(Order=0)]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("name");
            }
        }
        
        [XmlElementAttribute(Order=1)]
        public long customerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
                this.RaisePropertyChanged("customerId");
            }
        }
        
        [XmlElementAttribute(Order=2)]
        public bool canManageClients {
            get {
                return this.canManageClientsField;
            }
            set {
                this.canManageClientsField = value;
                this.RaisePropertyChanged("canManageClients");
            }
        }
        
        [XmlElementAttribute(Order=3)]
        public string currencyCode {
            get {
                return this.currencyCodeField;
            }
            set {
                this.currencyCodeField = value;
                this.RaisePropertyChanged("currencyCode");
            }
        }
        
        [XmlElementAttribute(Order=4)]
        public string dateTimeZone {
            get {
                return this.dateTimeZoneField;
            }
            set {
                this.dateTimeZoneField = value;
                this.RaisePropertyChanged("dateTimeZone");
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
        
        [XmlElementAttribute("accountLabels", Order=6)]
        public AccountLabel[] accountLabels {
            get {
                return this.accountLabelsField;
            }
            set {
                this.accountLabelsField = value;
                this.RaisePropertyChanged("accountLabels");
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201710")]
    public class AccountLabel : INotifyPropertyChanged {
        
        private string nameField;
        
        [XmlElementAttribute(Order=0)]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("name");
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
    [MessageContractAttribute(WrapperName="get", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201710", IsWrapped=true)]
    public class getRequest {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201710")]
        public SoapHeader RequestHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201710", Order=0)]
        public Selector serviceSelector;
        
        public getRequest() {
        }
        
        public getRequest(SoapHeader RequestHeader, Selector serviceSelector) {
            this.RequestHeader = RequestHeader;
            this.serviceSelector = serviceSelector;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="getResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201710", IsWrapped=true)]
    public class getResponse {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201710")]
        public SoapResponseHeader ResponseHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201710", Order=0)]
        public ManagedCustomerPage rval;
        
        public getResponse() {
        }
        
        public getResponse(SoapResponseHeader ResponseHeader, ManagedCustomerPage rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ManagedCustomerServiceInterfaceClient : ClientBase<ManagedCustomerServiceInterface>, ManagedCustomerServiceInterface {
        
        public ManagedCustomerServiceInterfaceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        getResponse ManagedCustomerServiceInterface.get(getRequest request) {
            return base.Channel.get(request);
        }
        
        public SoapResponseHeader get(SoapHeader RequestHeader, Selector serviceSelector, out ManagedCustomerPage rval) {
            getRequest inValue = new getRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.serviceSelector = serviceSelector;
            getResponse retVal = ((ManagedCustomerServiceInterface)(this)).get(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }
    }
}
