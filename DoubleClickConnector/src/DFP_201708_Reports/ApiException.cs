using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201708_Reports
{
    // Also a data contract: Mono's WCF writes and reads message headers with the DataContractSerializer,
    // even under XmlSerializerFormat; the contract gives the same elements the XmlSerializer does.
    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DataContract(Name = "SoapRequestHeader", Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class SoapRequestHeader : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private string networkCodeField;

        private string applicationNameField;

        /// <remarks />
        [XmlElement(Order = 0)]
        [DataMember(Order = 0, EmitDefaultValue = false)]
        public string networkCode
        {
            get
            {
                return networkCodeField;
            }
            set
            {
                networkCodeField = value;
                RaisePropertyChanged("networkCode");
            }
        }

        /// <remarks />
        [XmlElement(Order = 1)]
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string applicationName
        {
            get
            {
                return applicationNameField;
            }
            set
            {
                applicationNameField = value;
                RaisePropertyChanged("applicationName");
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    // Also a data contract: Mono's WCF writes and reads message headers with the DataContractSerializer,
    // even under XmlSerializerFormat; the contract gives the same elements the XmlSerializer does.
    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DataContract(Name = "SoapResponseHeader", Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class SoapResponseHeader : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private string requestIdField;

        private long responseTimeField;

        private bool responseTimeFieldSpecified;

        /// <remarks />
        [XmlElement(Order = 0)]
        [DataMember(Order = 0, EmitDefaultValue = false)]
        public string requestId
        {
            get
            {
                return requestIdField;
            }
            set
            {
                requestIdField = value;
                RaisePropertyChanged("requestId");
            }
        }

        /// <remarks />
        [XmlElement(Order = 1)]
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public long responseTime
        {
            get
            {
                return responseTimeField;
            }
            set
            {
                responseTimeField = value;
                RaisePropertyChanged("responseTime");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool responseTimeSpecified
        {
            get
            {
                return responseTimeFieldSpecified;
            }
            set
            {
                responseTimeFieldSpecified = value;
                RaisePropertyChanged("responseTimeSpecified");
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <remarks />
    [XmlInclude(typeof(ApiException))]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DataContract(Name = "ApplicationException", Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class ApplicationException : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private string messageField;

        /// <remarks />
        [XmlElement(Order = 0)]
        [DataMember(Order = 0, EmitDefaultValue = false)]
        public string message
        {
            get
            {
                return messageField;
            }
            set
            {
                messageField = value;
                RaisePropertyChanged("message");
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    // Also a data contract named as the fault's detail element: Mono's WCF reads fault details with the
    // DataContractSerializer alone, so FaultException<ApiException> is thrown there too (with the message).
    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DataContract(Name = "ApiExceptionFault", Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class ApiException : ApplicationException
    {
        private ApiError[] errorsField;

        /// <remarks />
        [XmlElement("errors", Order = 0)]
        public ApiError[] errors
        {
            get
            {
                return errorsField;
            }
            set
            {
                errorsField = value;
                RaisePropertyChanged("errors");
            }
        }
    }

    /// <remarks />
    [XmlInclude(typeof(AuthenticationError))]
    [XmlInclude(typeof(ApiVersionError))]
    [XmlInclude(typeof(CollectionSizeError))]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public abstract class ApiError : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private string fieldPathField;

        private string triggerField;

        private string errorStringField;

        /// <remarks />
        [XmlElement(Order = 0)]
        public string fieldPath
        {
            get
            {
                return fieldPathField;
            }
            set
            {
                fieldPathField = value;
                RaisePropertyChanged("fieldPath");
            }
        }

        /// <remarks />
        [XmlElement(Order = 1)]
        public string trigger
        {
            get
            {
                return triggerField;
            }
            set
            {
                triggerField = value;
                RaisePropertyChanged("trigger");
            }
        }

        /// <remarks />
        [XmlElement(Order = 2)]
        public string errorString
        {
            get
            {
                return errorStringField;
            }
            set
            {
                errorStringField = value;
                RaisePropertyChanged("errorString");
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class AuthenticationError : ApiError
    {
        private AuthenticationErrorReason reasonField;

        private bool reasonFieldSpecified;

        /// <remarks />
        [XmlElement(Order = 0)]
        public AuthenticationErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class ApiVersionError : ApiError
    {
        private ApiVersionErrorReason reasonField;

        private bool reasonFieldSpecified;

        /// <remarks />
        [XmlElement(Order = 0)]
        public ApiVersionErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class CollectionSizeError : ApiError
    {
        private CollectionSizeErrorReason reasonField;

        private bool reasonFieldSpecified;

        /// <remarks />
        [XmlElement(Order = 0)]
        public CollectionSizeErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }
}
