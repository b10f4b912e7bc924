using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201708_Network
{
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
    public class Network : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private long idField;

        private bool idFieldSpecified;

        private string displayNameField;

        private string networkCodeField;

        private string propertyCodeField;

        private string timeZoneField;

        private string currencyCodeField;

        private bool isTestField;

        private bool isTestFieldSpecified;

        /// <remarks />
        [XmlElement(Order = 0)]
        public long id
        {
            get
            {
                return idField;
            }
            set
            {
                idField = value;
                RaisePropertyChanged("id");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool idSpecified
        {
            get
            {
                return idFieldSpecified;
            }
            set
            {
                idFieldSpecified = value;
                RaisePropertyChanged("idSpecified");
            }
        }

        /// <remarks />
        [XmlElement(Order = 1)]
        public string displayName
        {
            get
            {
                return displayNameField;
            }
            set
            {
                displayNameField = value;
                RaisePropertyChanged("displayName");
            }
        }

        /// <remarks />
        [XmlElement(Order = 2)]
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
        [XmlElement(Order = 3)]
        public string propertyCode
        {
            get
            {
                return propertyCodeField;
            }
            set
            {
                propertyCodeField = value;
                RaisePropertyChanged("propertyCode");
            }
        }

        /// <remarks />
        [XmlElement(Order = 4)]
        public string timeZone
        {
            get
            {
                return timeZoneField;
            }
            set
            {
                timeZoneField = value;
                RaisePropertyChanged("timeZone");
            }
        }

        /// <remarks />
        [XmlElement(Order = 5)]
        public string currencyCode
        {
            get
            {
                return currencyCodeField;
            }
            set
            {
                currencyCodeField = value;
                RaisePropertyChanged("currencyCode");
            }
        }

        /// <remarks />
        [XmlElement(Order = 6)]
        public bool isTest
        {
            get
            {
                return isTestField;
            }
            set
            {
                isTestField = value;
                RaisePropertyChanged("isTest");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool isTestSpecified
        {
            get
            {
                return isTestFieldSpecified;
            }
            set
            {
                isTestFieldSpecified = value;
                RaisePropertyChanged("isTestSpecified");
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
}
