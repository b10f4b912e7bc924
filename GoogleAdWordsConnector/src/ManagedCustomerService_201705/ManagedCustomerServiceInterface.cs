namespace GoogleAdWordsConnector.ManagedCustomerService_201705 {
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System;
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705", ConfigurationName="GoogleAdWordsConnector.ManagedCustomerService_201705.ManagedCustomerServiceInterface")]
    public interface ManagedCustomerServiceInterface {
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        getResponse get(getRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getResponse> getAsync(getRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        getPendingInvitationsResponse getPendingInvitations(getPendingInvitationsRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getPendingInvitationsResponse> getPendingInvitationsAsync(getPendingInvitationsRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        mutateResponse mutate(mutateRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<mutateResponse> mutateAsync(mutateRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        mutateLabelResponse mutateLabel(mutateLabelRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<mutateLabelResponse> mutateLabelAsync(mutateLabelRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        mutateLinkResponse mutateLink(mutateLinkRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<mutateLinkResponse> mutateLinkAsync(mutateLinkRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        mutateManagerResponse mutateManager(mutateManagerRequest request);
        
        [OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<mutateManagerResponse> mutateManagerAsync(mutateManagerRequest request);
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="get", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201705", IsWrapped=true)]
    public class getRequest {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
        public SoapHeader RequestHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705", Order=0)]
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
    [MessageContractAttribute(WrapperName="getResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201705", IsWrapped=true)]
    public class getResponse {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
        public SoapResponseHeader ResponseHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705", Order=0)]
        public ManagedCustomerPage rval;
        
        public getResponse() {
        }
        
        public getResponse(SoapResponseHeader ResponseHeader, ManagedCustomerPage rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="getPendingInvitations", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201705", IsWrapped=true)]
    public class getPendingInvitationsRequest {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
        public SoapHeader RequestHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705", Order=0)]
        public PendingInvitationSelector selector;
        
        public getPendingInvitationsRequest() {
        }
        
        public getPendingInvitationsRequest(SoapHeader RequestHeader, PendingInvitationSelector selector) {
            this.RequestHeader = RequestHeader;
            this.selector = selector;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="getPendingInvitationsResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201705", IsWrapped=true)]
    public class getPendingInvitationsResponse {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
        public SoapResponseHeader ResponseHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705", Order=0)]
        [XmlElementAttribute("rval")]
        public PendingInvitation[] rval;
        
        public getPendingInvitationsResponse() {
        }
        
        public getPendingInvitationsResponse(SoapResponseHeader ResponseHeader, PendingInvitation[] rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="mutate", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201705", IsWrapped=true)]
    public class mutateRequest {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
        public SoapHeader RequestHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705", Order=0)]
        [XmlElementAttribute("operations")]
        public ManagedCustomerOperation[] operations;
        
        public mutateRequest() {
        }
        
        public mutateRequest(SoapHeader RequestHeader, ManagedCustomerOperation[] operations) {
            this.RequestHeader = RequestHeader;
            this.operations = operations;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName="mutateResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201705", IsWrapped=true)]
    public class mutateResponse {
        
        [MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
        public SoapResponseHeader ResponseHeader;
        
        [MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705", Order=0)]
        [XmlElementAttribute("rval")]
        public ManagedCustomer[] rval;
        
        public mutateResponse() {
        }
        
        public mutateResponse(SoapResponseHeader ResponseHeader, ManagedCustomer[] rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201705")]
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201705")]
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201705")]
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
    public class ManagedCustomerPage : INotifyPropertyChanged {
        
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
    public class PendingInvitationSelector : INotifyPropertyChanged {
        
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
    public class PendingInvitation : INotifyPropertyChanged {
        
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
    public class ManagedCustomer : INotifyPropertyChanged {
        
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
    public class ManagedCustomerLabel : INotifyPropertyChanged {
        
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
    public class ManagedCustomerLink : INotifyPropertyChanged {
        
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
    public class ManagedCustomerOperation : INotifyPropertyChanged {
        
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
    public class ManagedCustomerLabelOperation : INotifyPropertyChanged {
        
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
    public class LinkOperation : INotifyPropertyChanged {
        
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
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
    public class MoveOperation : INotifyPropertyChanged {
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
