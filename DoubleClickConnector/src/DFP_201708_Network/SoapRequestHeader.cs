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
    public class SoapRequestHeader : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private string networkCodeField;

        private string applicationNameField;

        /// <remarks />
        [XmlElement(Order = 0)]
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
}
