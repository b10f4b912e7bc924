namespace GoogleAdWordsConnector.CustomerService_201702 {
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using System.CodeDom.Compiler;
    
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    public class CustomerServiceInterfaceClient : ClientBase<CustomerServiceInterface>, CustomerServiceInterface {

        public CustomerServiceInterfaceClient() {
        }
        
        public CustomerServiceInterfaceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CustomerServiceInterfaceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CustomerServiceInterfaceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CustomerServiceInterfaceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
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

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Task<getCustomersResponse> CustomerServiceInterface.getCustomersAsync(getCustomersRequest request) {
            return base.Channel.getCustomersAsync(request);
        }
        
        public Task<getCustomersResponse> getCustomersAsync(SoapHeader RequestHeader) {
            getCustomersRequest inValue = new getCustomersRequest();
            inValue.RequestHeader = RequestHeader;
            return ((CustomerServiceInterface)(this)).getCustomersAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getServiceLinksResponse CustomerServiceInterface.getServiceLinks(getServiceLinksRequest request) {
            return base.Channel.getServiceLinks(request);
        }
        
        public SoapResponseHeader getServiceLinks(SoapHeader RequestHeader, GoogleAdWordsConnector.CustomerService_201702.Selector selector, out ServiceLink[] rval) {
            getServiceLinksRequest inValue = new getServiceLinksRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.selector = selector;
            getServiceLinksResponse retVal = ((CustomerServiceInterface)(this)).getServiceLinks(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Task<getServiceLinksResponse> CustomerServiceInterface.getServiceLinksAsync(getServiceLinksRequest request) {
            return base.Channel.getServiceLinksAsync(request);
        }
        
        public Task<getServiceLinksResponse> getServiceLinksAsync(SoapHeader RequestHeader, GoogleAdWordsConnector.CustomerService_201702.Selector selector) {
            getServiceLinksRequest inValue = new getServiceLinksRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.selector = selector;
            return ((CustomerServiceInterface)(this)).getServiceLinksAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mutateResponse CustomerServiceInterface.mutate(mutateRequest request) {
            return base.Channel.mutate(request);
        }
        
        public SoapResponseHeader mutate(SoapHeader RequestHeader, GoogleAdWordsConnector.CustomerService_201702.Customer customer, out GoogleAdWordsConnector.CustomerService_201702.Customer rval) {
            mutateRequest inValue = new mutateRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.customer = customer;
            mutateResponse retVal = ((CustomerServiceInterface)(this)).mutate(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Task<mutateResponse> CustomerServiceInterface.mutateAsync(mutateRequest request) {
            return base.Channel.mutateAsync(request);
        }
        
        public Task<mutateResponse> mutateAsync(SoapHeader RequestHeader, GoogleAdWordsConnector.CustomerService_201702.Customer customer) {
            mutateRequest inValue = new mutateRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.customer = customer;
            return ((CustomerServiceInterface)(this)).mutateAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        mutateServiceLinksResponse CustomerServiceInterface.mutateServiceLinks(mutateServiceLinksRequest request) {
            return base.Channel.mutateServiceLinks(request);
        }
        
        public SoapResponseHeader mutateServiceLinks(SoapHeader RequestHeader, ServiceLinkOperation[] operations, out ServiceLink[] rval) {
            mutateServiceLinksRequest inValue = new mutateServiceLinksRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.operations = operations;
            mutateServiceLinksResponse retVal = ((CustomerServiceInterface)(this)).mutateServiceLinks(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Task<mutateServiceLinksResponse> CustomerServiceInterface.mutateServiceLinksAsync(mutateServiceLinksRequest request) {
            return base.Channel.mutateServiceLinksAsync(request);
        }
        
        public Task<mutateServiceLinksResponse> mutateServiceLinksAsync(SoapHeader RequestHeader, ServiceLinkOperation[] operations) {
            mutateServiceLinksRequest inValue = new mutateServiceLinksRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.operations = operations;
            return ((CustomerServiceInterface)(this)).mutateServiceLinksAsync(inValue);
        }
    }
}
