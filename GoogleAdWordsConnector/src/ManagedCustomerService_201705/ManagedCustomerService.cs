namespace GoogleAdWordsConnector.ManagedCustomerService_201705 {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="mutateLabel", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201705", IsWrapped=true)]
    public class mutateLabelRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
        public SoapHeader RequestHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("operations")]
        public ManagedCustomerLabelOperation[] operations;
        
        public mutateLabelRequest() {
        }
        
        public mutateLabelRequest(SoapHeader RequestHeader, ManagedCustomerLabelOperation[] operations) {
            this.RequestHeader = RequestHeader;
            this.operations = operations;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="mutateLabelResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201705", IsWrapped=true)]
    public class mutateLabelResponse {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
        public SoapResponseHeader ResponseHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("value", IsNullable=false)]
        public ManagedCustomerLabel[] rval;
        
        public mutateLabelResponse() {
        }
        
        public mutateLabelResponse(SoapResponseHeader ResponseHeader, ManagedCustomerLabel[] rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="mutateLink", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201705", IsWrapped=true)]
    public class mutateLinkRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
        public SoapHeader RequestHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("operations")]
        public LinkOperation[] operations;
        
        public mutateLinkRequest() {
        }
        
        public mutateLinkRequest(SoapHeader RequestHeader, LinkOperation[] operations) {
            this.RequestHeader = RequestHeader;
            this.operations = operations;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="mutateLinkResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201705", IsWrapped=true)]
    public class mutateLinkResponse {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
        public SoapResponseHeader ResponseHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("links", IsNullable=false)]
        public ManagedCustomerLink[] rval;
        
        public mutateLinkResponse() {
        }
        
        public mutateLinkResponse(SoapResponseHeader ResponseHeader, ManagedCustomerLink[] rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="mutateManager", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201705", IsWrapped=true)]
    public class mutateManagerRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
        public SoapHeader RequestHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("operations")]
        public MoveOperation[] operations;
        
        public mutateManagerRequest() {
        }
        
        public mutateManagerRequest(SoapHeader RequestHeader, MoveOperation[] operations) {
            this.RequestHeader = RequestHeader;
            this.operations = operations;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="mutateManagerResponse", WrapperNamespace="https://adwords.google.com/api/adwords/mcm/v201705", IsWrapped=true)]
    public class mutateManagerResponse {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705")]
        public SoapResponseHeader ResponseHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201705", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("links", IsNullable=false)]
        public ManagedCustomerLink[] rval;
        
        public mutateManagerResponse() {
        }
        
        public mutateManagerResponse(SoapResponseHeader ResponseHeader, ManagedCustomerLink[] rval) {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ManagedCustomerServiceInterfaceClient : System.ServiceModel.ClientBase<ManagedCustomerServiceInterface>, ManagedCustomerServiceInterface {
        
        public ManagedCustomerServiceInterfaceClient() {
        }
        
        public ManagedCustomerServiceInterfaceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ManagedCustomerServiceInterfaceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ManagedCustomerServiceInterfaceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ManagedCustomerServiceInterfaceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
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
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getResponse> ManagedCustomerServiceInterface.getAsync(getRequest request) {
            return base.Channel.getAsync(request);
        }
        
        public System.Threading.Tasks.Task<getResponse> getAsync(SoapHeader RequestHeader, Selector serviceSelector) {
            getRequest inValue = new getRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.serviceSelector = serviceSelector;
            return ((ManagedCustomerServiceInterface)(this)).getAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getPendingInvitationsResponse ManagedCustomerServiceInterface.getPendingInvitations(getPendingInvitationsRequest request) {
            return base.Channel.getPendingInvitations(request);
        }
        
        public SoapResponseHeader getPendingInvitations(SoapHeader RequestHeader, PendingInvitationSelector selector, out PendingInvitation[] rval) {
            getPendingInvitationsRequest inValue = new getPendingInvitationsRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.selector = selector;
            getPendingInvitationsResponse retVal = ((ManagedCustomerServiceInterface)(this)).getPendingInvitations(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getPendingInvitationsResponse> ManagedCustomerServiceInterface.getPendingInvitationsAsync(getPendingInvitationsRequest request) {
            return base.Channel.getPendingInvitationsAsync(request);
        }
        
        public System.Threading.Tasks.Task<getPendingInvitationsResponse> getPendingInvitationsAsync(SoapHeader RequestHeader, PendingInvitationSelector selector) {
            getPendingInvitationsRequest inValue = new getPendingInvitationsRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.selector = selector;
            return ((ManagedCustomerServiceInterface)(this)).getPendingInvitationsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mutateResponse ManagedCustomerServiceInterface.mutate(mutateRequest request) {
            return base.Channel.mutate(request);
        }
        
        public SoapResponseHeader mutate(SoapHeader RequestHeader, ManagedCustomerOperation[] operations, out ManagedCustomer[] rval) {
            mutateRequest inValue = new mutateRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.operations = operations;
            mutateResponse retVal = ((ManagedCustomerServiceInterface)(this)).mutate(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mutateResponse> ManagedCustomerServiceInterface.mutateAsync(mutateRequest request) {
            return base.Channel.mutateAsync(request);
        }
        
        public System.Threading.Tasks.Task<mutateResponse> mutateAsync(SoapHeader RequestHeader, ManagedCustomerOperation[] operations) {
            mutateRequest inValue = new mutateRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.operations = operations;
            return ((ManagedCustomerServiceInterface)(this)).mutateAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mutateLabelResponse ManagedCustomerServiceInterface.mutateLabel(mutateLabelRequest request) {
            return base.Channel.mutateLabel(request);
        }
        
        public SoapResponseHeader mutateLabel(SoapHeader RequestHeader, ManagedCustomerLabelOperation[] operations, out ManagedCustomerLabel[] rval) {
            mutateLabelRequest inValue = new mutateLabelRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.operations = operations;
            mutateLabelResponse retVal = ((ManagedCustomerServiceInterface)(this)).mutateLabel(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mutateLabelResponse> ManagedCustomerServiceInterface.mutateLabelAsync(mutateLabelRequest request) {
            return base.Channel.mutateLabelAsync(request);
        }
        
        public System.Threading.Tasks.Task<mutateLabelResponse> mutateLabelAsync(SoapHeader RequestHeader, ManagedCustomerLabelOperation[] operations) {
            mutateLabelRequest inValue = new mutateLabelRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.operations = operations;
            return ((ManagedCustomerServiceInterface)(this)).mutateLabelAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mutateLinkResponse ManagedCustomerServiceInterface.mutateLink(mutateLinkRequest request) {
            return base.Channel.mutateLink(request);
        }
        
        public SoapResponseHeader mutateLink(SoapHeader RequestHeader, LinkOperation[] operations, out ManagedCustomerLink[] rval) {
            mutateLinkRequest inValue = new mutateLinkRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.operations = operations;
            mutateLinkResponse retVal = ((ManagedCustomerServiceInterface)(this)).mutateLink(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mutateLinkResponse> ManagedCustomerServiceInterface.mutateLinkAsync(mutateLinkRequest request) {
            return base.Channel.mutateLinkAsync(request);
        }
        
        public System.Threading.Tasks.Task<mutateLinkResponse> mutateLinkAsync(SoapHeader RequestHeader, LinkOperation[] operations) {
            mutateLinkRequest inValue = new mutateLinkRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.operations = operations;
            return ((ManagedCustomerServiceInterface)(this)).mutateLinkAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mutateManagerResponse ManagedCustomerServiceInterface.mutateManager(mutateManagerRequest request) {
            return base.Channel.mutateManager(request);
        }
        
        public SoapResponseHeader mutateManager(SoapHeader RequestHeader, MoveOperation[] operations, out ManagedCustomerLink[] rval) {
            mutateManagerRequest inValue = new mutateManagerRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.operations = operations;
            mutateManagerResponse retVal = ((ManagedCustomerServiceInterface)(this)).mutateManager(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<mutateManagerResponse> ManagedCustomerServiceInterface.mutateManagerAsync(mutateManagerRequest request) {
            return base.Channel.mutateManagerAsync(request);
        }
        
        public System.Threading.Tasks.Task<mutateManagerResponse> mutateManagerAsync(SoapHeader RequestHeader, MoveOperation[] operations) {
            mutateManagerRequest inValue = new mutateManagerRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.operations = operations;
            return ((ManagedCustomerServiceInterface)(this)).mutateManagerAsync(inValue);
        }
    }
}
