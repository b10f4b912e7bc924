namespace GoogleAdWordsConnector.ManagedCustomerService_201702 {
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System;
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public class NotEmptyError : ApiError {
        
        private NotEmptyErrorReason reasonField;
        
        private bool reasonFieldSpecified;
        
        [XmlElementAttribute(Order=0)]
        public NotEmptyErrorReason reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
                this.RaisePropertyChanged("reason");
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool reasonSpecified {
            get {
                return this.reasonFieldSpecified;
            }
            set {
                this.reasonFieldSpecified = value;
                this.RaisePropertyChanged("reasonSpecified");
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public class InternalApiError : ApiError {
        
        private InternalApiErrorReason reasonField;
        
        private bool reasonFieldSpecified;
        
        [XmlElementAttribute(Order=0)]
        public InternalApiErrorReason reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
                this.RaisePropertyChanged("reason");
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool reasonSpecified {
            get {
                return this.reasonFieldSpecified;
            }
            set {
                this.reasonFieldSpecified = value;
                this.RaisePropertyChanged("reasonSpecified");
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public class IdError : ApiError {
        
        private IdErrorReason reasonField;
        
        private bool reasonFieldSpecified;
        
        [XmlElementAttribute(Order=0)]
        public IdErrorReason reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
                this.RaisePropertyChanged("reason");
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool reasonSpecified {
            get {
                return this.reasonFieldSpecified;
            }
            set {
                this.reasonFieldSpecified = value;
                this.RaisePropertyChanged("reasonSpecified");
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public class DistinctError : ApiError {
        
        private DistinctErrorReason reasonField;
        
        private bool reasonFieldSpecified;
        
        [XmlElementAttribute(Order=0)]
        public DistinctErrorReason reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
                this.RaisePropertyChanged("reason");
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool reasonSpecified {
            get {
                return this.reasonFieldSpecified;
            }
            set {
                this.reasonFieldSpecified = value;
                this.RaisePropertyChanged("reasonSpecified");
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public class DateError : ApiError {
        
        private DateErrorReason reasonField;
        
        private bool reasonFieldSpecified;
        
        [XmlElementAttribute(Order=0)]
        public DateErrorReason reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
                this.RaisePropertyChanged("reason");
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool reasonSpecified {
            get {
                return this.reasonFieldSpecified;
            }
            set {
                this.reasonFieldSpecified = value;
                this.RaisePropertyChanged("reasonSpecified");
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public class ClientTermsError : ApiError {
        
        private ClientTermsErrorReason reasonField;
        
        private bool reasonFieldSpecified;
        
        [XmlElementAttribute(Order=0)]
        public ClientTermsErrorReason reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
                this.RaisePropertyChanged("reason");
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool reasonSpecified {
            get {
                return this.reasonFieldSpecified;
            }
            set {
                this.reasonFieldSpecified = value;
                this.RaisePropertyChanged("reasonSpecified");
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public class AuthorizationError : ApiError {
        
        private AuthorizationErrorReason reasonField;
        
        private bool reasonFieldSpecified;
        
        [XmlElementAttribute(Order=0)]
        public AuthorizationErrorReason reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
                this.RaisePropertyChanged("reason");
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool reasonSpecified {
            get {
                return this.reasonFieldSpecified;
            }
            set {
                this.reasonFieldSpecified = value;
                this.RaisePropertyChanged("reasonSpecified");
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public class AuthenticationError : ApiError {
        
        private AuthenticationErrorReason reasonField;
        
        private bool reasonFieldSpecified;
        
        [XmlElementAttribute(Order=0)]
        public AuthenticationErrorReason reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
                this.RaisePropertyChanged("reason");
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool reasonSpecified {
            get {
                return this.reasonFieldSpecified;
            }
            set {
                this.reasonFieldSpecified = value;
                this.RaisePropertyChanged("reasonSpecified");
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class ManagedCustomerServiceError : ApiError {
        
        private ManagedCustomerServiceErrorReason reasonField;
        
        private bool reasonFieldSpecified;
        
        private long[] customerIdsField;
        
        [XmlElementAttribute(Order=0)]
        public ManagedCustomerServiceErrorReason reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
                this.RaisePropertyChanged("reason");
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool reasonSpecified {
            get {
                return this.reasonFieldSpecified;
            }
            set {
                this.reasonFieldSpecified = value;
                this.RaisePropertyChanged("reasonSpecified");
            }
        }
        
        [XmlElementAttribute("customerIds", Order=1)]
        public long[] customerIds {
            get {
                return this.customerIdsField;
            }
            set {
                this.customerIdsField = value;
                this.RaisePropertyChanged("customerIds");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="get", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class getRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
        public SoapHeader RequestHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", Order=0)]
        public Selector serviceSelector;
        
        public getRequest() {
        }
        
        public getRequest(SoapHeader RequestHeader, Selector serviceSelector) {
            this.RequestHeader = RequestHeader;
            this.serviceSelector = serviceSelector;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class getResponse {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
        public SoapResponseHeader ResponseHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", Order=0)]
        public ManagedCustomerPage rval;
        
        public getResponse() {
        }
        
        public getResponse(SoapResponseHeader ResponseHeader, ManagedCustomerPage rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getPendingInvitations", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class getPendingInvitationsRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
        public SoapHeader RequestHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", Order=0)]
        public PendingInvitationSelector selector;
        
        public getPendingInvitationsRequest() {
        }
        
        public getPendingInvitationsRequest(SoapHeader RequestHeader, PendingInvitationSelector selector) {
            this.RequestHeader = RequestHeader;
            this.selector = selector;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getPendingInvitationsResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class getPendingInvitationsResponse {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
        public SoapResponseHeader ResponseHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("rval")]
        public PendingInvitation[] rval;
        
        public getPendingInvitationsResponse() {
        }
        
        public getPendingInvitationsResponse(SoapResponseHeader ResponseHeader, PendingInvitation[] rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class ManagedCustomerOperation : Operation {
        
        private ManagedCustomer operandField;
        
        [XmlElementAttribute(Order=0)]
        public ManagedCustomer operand {
            get {
                return this.operandField;
            }
            set {
                this.operandField = value;
                this.RaisePropertyChanged("operand");
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class MoveOperation : Operation {
        
        private ManagedCustomerLink operandField;
        
        private long oldManagerCustomerIdField;
        
        private bool oldManagerCustomerIdFieldSpecified;
        
        [XmlElementAttribute(Order=0)]
        public ManagedCustomerLink operand {
            get {
                return this.operandField;
            }
            set {
                this.operandField = value;
                this.RaisePropertyChanged("operand");
            }
        }
        
        [XmlElementAttribute(Order=1)]
        public long oldManagerCustomerId {
            get {
                return this.oldManagerCustomerIdField;
            }
            set {
                this.oldManagerCustomerIdField = value;
                this.RaisePropertyChanged("oldManagerCustomerId");
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool oldManagerCustomerIdSpecified {
            get {
                return this.oldManagerCustomerIdFieldSpecified;
            }
            set {
                this.oldManagerCustomerIdFieldSpecified = value;
                this.RaisePropertyChanged("oldManagerCustomerIdSpecified");
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class LinkOperation : Operation {
        
        private ManagedCustomerLink operandField;
        
        [XmlElementAttribute(Order=0)]
        public ManagedCustomerLink operand {
            get {
                return this.operandField;
            }
            set {
                this.operandField = value;
                this.RaisePropertyChanged("operand");
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class ManagedCustomerLabelOperation : Operation {
        
        private ManagedCustomerLabel operandField;
        
        [XmlElementAttribute(Order=0)]
        public ManagedCustomerLabel operand {
            get {
                return this.operandField;
            }
            set {
                this.operandField = value;
                this.RaisePropertyChanged("operand");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="mutate", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class mutateRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
        public SoapHeader RequestHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("operations")]
        public ManagedCustomerOperation[] operations;
        
        public mutateRequest() {
        }
        
        public mutateRequest(SoapHeader RequestHeader, ManagedCustomerOperation[] operations) {
            this.RequestHeader = RequestHeader;
            this.operations = operations;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="mutateResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201702", IsWrapped=true)]
    public class mutateResponse {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
        public SoapResponseHeader ResponseHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("value", IsNullable=false)]
        public ManagedCustomer[] rval;
        
        public mutateResponse() {
        }
        
        public mutateResponse(SoapResponseHeader ResponseHeader, ManagedCustomer[] rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
}
