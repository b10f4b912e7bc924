using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201708_Network
{
    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class SoapResponseHeader : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private string requestIdField;

        private long responseTimeField;

        private bool responseTimeFieldSpecified;

        /// <remarks />
        [XmlElement(Order = 0)]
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
}
