namespace DoubleClickConnector.DFP_201611_PQL {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://www.google.com/apis/ads/publisher/v201611")]
    public class ApiException : ApplicationException {
        
        private ApiError[] errorsField;
        
        [System.Xml.Serialization.XmlElementAttribute("errors", Order=0)]
        public ApiError[] errors {
            get {
                return this.errorsField;
            }
            set {
                this.errorsField = value;
                this.RaisePropertyChanged("errors");
            }
        }
        
        public ApiException() {
        }
    }
}
