namespace GoogleAdWordsConnector.CustomerService_201702 {
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System;
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", ConfigurationName="GoogleAdWordsConnector.CustomerService_201702.CustomerServiceInterface")]
    public interface CustomerServiceInterface {
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        getCustomersResponse getCustomers(getCustomersRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getCustomersResponse> getCustomersAsync(getCustomersRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        getServiceLinksResponse getServiceLinks(getServiceLinksRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getServiceLinksResponse> getServiceLinksAsync(getServiceLinksRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        mutateResponse mutate(mutateRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<mutateResponse> mutateAsync(mutateRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        mutateServiceLinksResponse mutateServiceLinks(mutateServiceLinksRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<mutateServiceLinksResponse> mutateServiceLinksAsync(mutateServiceLinksRequest request);
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="getCustomers", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class getCustomersRequest {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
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
    [MessageContractAttribute(WrapperName="getCustomersResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class getCustomersResponse {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
        public SoapResponseHeader ResponseHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", Order=0)]
        [XmlElementAttribute("rval")]
        public Customer[] rval;
        
        public getCustomersResponse() {
        }
        
        public getCustomersResponse(SoapResponseHeader ResponseHeader, Customer[] rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="getServiceLinks", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class getServiceLinksRequest {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
        public SoapHeader RequestHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", Order=0)]
        public Selector selector;
        
        public getServiceLinksRequest() {
        }
        
        public getServiceLinksRequest(SoapHeader RequestHeader, Selector selector) {
            this.RequestHeader = RequestHeader;
            this.selector = selector;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="getServiceLinksResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class getServiceLinksResponse {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
        public SoapResponseHeader ResponseHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", Order=0)]
        [XmlElementAttribute("rval")]
        public ServiceLink[] rval;
        
        public getServiceLinksResponse() {
        }
        
        public getServiceLinksResponse(SoapResponseHeader ResponseHeader, ServiceLink[] rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="mutate", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class mutateRequest {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
        public SoapHeader RequestHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", Order=0)]
        public Customer customer;
        
        public mutateRequest() {
        }
        
        public mutateRequest(SoapHeader RequestHeader, Customer customer) {
            this.RequestHeader = RequestHeader;
            this.customer = customer;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="mutateResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class mutateResponse {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
        public SoapResponseHeader ResponseHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", Order=0)]
        public Customer rval;
        
        public mutateResponse() {
        }
        
        public mutateResponse(SoapResponseHeader ResponseHeader, Customer rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="mutateServiceLinks", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class mutateServiceLinksRequest {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
        public SoapHeader RequestHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", Order=0)]
        [XmlElementAttribute("operations")]
        public ServiceLinkOperation[] operations;
        
        public mutateServiceLinksRequest() {
        }
        
        public mutateServiceLinksRequest(SoapHeader RequestHeader, ServiceLinkOperation[] operations) {
            this.RequestHeader = RequestHeader;
            this.operations = operations;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="mutateServiceLinksResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class mutateServiceLinksResponse {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
        public SoapResponseHeader ResponseHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", Order=0)]
        [XmlElementAttribute("rval")]
        public ServiceLink[] rval;
        
        public mutateServiceLinksResponse() {
        }
        
        public mutateServiceLinksResponse(SoapResponseHeader ResponseHeader, ServiceLink[] rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public class SoapHeader : INotifyPropertyChanged {
        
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class Customer : INotifyPropertyChanged {
        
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public class Selector : INotifyPropertyChanged {
        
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class ServiceLink : INotifyPropertyChanged {
        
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class ServiceLinkOperation : INotifyPropertyChanged {
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
