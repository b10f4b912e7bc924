using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201708_PQLEx
{
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "select", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201708", IsWrapped = true)]
    public class selectRequest
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
        public SoapRequestHeader RequestHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201708", Order = 0)]
        public Statement selectStatement;

        public selectRequest()
        {
        }

        public selectRequest(SoapRequestHeader RequestHeader, Statement selectStatement)
        {
            this.RequestHeader = RequestHeader;
            this.selectStatement = selectStatement;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "selectResponse", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201708", IsWrapped = true)]
    public class selectResponse
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
        public SoapResponseHeader ResponseHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201708", Order = 0)]
        public ResultSet rval;

        public selectResponse()
        {
        }

        public selectResponse(SoapResponseHeader ResponseHeader, ResultSet rval)
        {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class PublisherQueryLanguageServiceInterfaceClient : ClientBase<PublisherQueryLanguageServiceInterface>, PublisherQueryLanguageServiceInterface
    {
        public PublisherQueryLanguageServiceInterfaceClient()
        {
        }

        public PublisherQueryLanguageServiceInterfaceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public PublisherQueryLanguageServiceInterfaceClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public PublisherQueryLanguageServiceInterfaceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public PublisherQueryLanguageServiceInterfaceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        selectResponse PublisherQueryLanguageServiceInterface.select(selectRequest request)
        {
            return base.Channel.select(request);
        }

        public SoapResponseHeader select(SoapRequestHeader RequestHeader, Statement selectStatement, out ResultSet rval)
        {
            selectRequest inValue = new selectRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.selectStatement = selectStatement;
            selectResponse retVal = ((PublisherQueryLanguageServiceInterface)this).select(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<selectResponse> PublisherQueryLanguageServiceInterface.selectAsync(selectRequest request)
        {
            return base.Channel.selectAsync(request);
        }

        public Task<selectResponse> selectAsync(SoapRequestHeader RequestHeader, Statement selectStatement)
        {
            selectRequest inValue = new selectRequest();
            inValue.RequestHeader = RequestHeader;
            inValue.selectStatement = selectStatement;
            return ((PublisherQueryLanguageServiceInterface)this).selectAsync(inValue);
        }
    }
}
