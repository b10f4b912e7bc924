using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace APIConnectorInterfaces.HTTP_and_Authorisation.SOAP
{
    /// <summary>
    /// Added to a WCF client's endpoint, keeps the text of the last SOAP response it received
    /// (the whole envelope), for tables that return the raw answer.
    /// </summary>
    public class LoggingEndPointBehaviour : IEndpointBehavior, IClientMessageInspector
    {
        /// <summary>
        /// The last response envelope; null before any.
        /// </summary>
        public string SOAPResponse { get; private set; }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(this);
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            // A message can be read once: the copy is read here, a fresh one goes on to the client.
            MessageBuffer buffer = reply.CreateBufferedCopy(int.MaxValue);
            SOAPResponse = buffer.CreateMessage().ToString();
            reply = buffer.CreateMessage();
        }

        public object BeforeSendRequest(ref Message request, System.ServiceModel.IClientChannel channel)
        {
            return null;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
