using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201708_Network
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "https://www.google.com/apis/ads/publisher/v201708", ConfigurationName = "DFP_201708_Network.NetworkServiceInterface")]
    public interface NetworkServiceInterface
    {
        // CODEGEN: Generating message contract since the operation getAllNetworks is neither RPC nor document wrapped.
        [OperationContract(Action = "", ReplyAction = "*")]
        [FaultContract(typeof(ApiException), Action = "", Name = "ApiExceptionFault")]
        [XmlSerializerFormat(SupportFaults = true)]
        [ServiceKnownType(typeof(ApplicationException))]
        getAllNetworksResponse getAllNetworks(getAllNetworksRequest request);

        [OperationContract(Action = "", ReplyAction = "*")]
        Task<getAllNetworksResponse> getAllNetworksAsync(getAllNetworksRequest request);
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getAllNetworks", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201708", IsWrapped = true)]
    public class getAllNetworksRequest
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
        public SoapRequestHeader RequestHeader;

        public getAllNetworksRequest()
        {
        }

        public getAllNetworksRequest(SoapRequestHeader RequestHeader)
        {
            this.RequestHeader = RequestHeader;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "getAllNetworksResponse", WrapperNamespace = "https://www.google.com/apis/ads/publisher/v201708", IsWrapped = true)]
    public class getAllNetworksResponse
    {
        [MessageHeader(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
        public SoapResponseHeader ResponseHeader;

        [MessageBodyMember(Namespace = "https://www.google.com/apis/ads/publisher/v201708", Order = 0)]
        [XmlElement("rval")]
        public Network[] rval;

        public getAllNetworksResponse()
        {
        }

        public getAllNetworksResponse(SoapResponseHeader ResponseHeader, Network[] rval)
        {
            this.ResponseHeader = ResponseHeader;
            this.rval = rval;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class NetworkServiceInterfaceClient : ClientBase<NetworkServiceInterface>, NetworkServiceInterface
    {
        public NetworkServiceInterfaceClient()
        {
        }

        public NetworkServiceInterfaceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public NetworkServiceInterfaceClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public NetworkServiceInterfaceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public NetworkServiceInterfaceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        getAllNetworksResponse NetworkServiceInterface.getAllNetworks(getAllNetworksRequest request)
        {
            return base.Channel.getAllNetworks(request);
        }

        public SoapResponseHeader getAllNetworks(SoapRequestHeader RequestHeader, out Network[] rval)
        {
            getAllNetworksRequest inValue = new getAllNetworksRequest();
            inValue.RequestHeader = RequestHeader;
            getAllNetworksResponse retVal = ((NetworkServiceInterface)this).getAllNetworks(inValue);
            rval = retVal.rval;
            return retVal.ResponseHeader;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<getAllNetworksResponse> NetworkServiceInterface.getAllNetworksAsync(getAllNetworksRequest request)
        {
            return base.Channel.getAllNetworksAsync(request);
        }

        public Task<getAllNetworksResponse> getAllNetworksAsync(SoapRequestHeader RequestHeader)
        {
            getAllNetworksRequest inValue = new getAllNetworksRequest();
            inValue.RequestHeader = RequestHeader;
            return ((NetworkServiceInterface)this).getAllNetworksAsync(inValue);
        }
    }
}
