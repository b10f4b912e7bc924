using DoubleClickConnector.DFP_201708_Reports;
using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;

namespace DoubleClickConnector.DFP_201708_PQLEx {
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace="https://www.google.com/apis/ads/publisher/v201708", ConfigurationName="DFP_201708_PQLEx.PublisherQueryLanguageServiceInterface")]
    public interface PublisherQueryLanguageServiceInterface {
        // CODEGEN: Generating message contract since the operation select is neither RPC nor document wrapped.
        [OperationContract(Action="", ReplyAction="*")]
        [FaultContract(typeof(ApiException), Action="", Name="ApiExceptionFault")]
        [XmlSerializerFormat(SupportFaults=true)]
        [ServiceKnownType(typeof(ApplicationException))]
        selectResponse select(selectRequest request);

        [OperationContract(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<selectResponse> selectAsync(selectRequest request);
    }
}
