using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201611_PQL
{
    /// <remarks />
    [XmlInclude(typeof(ApiException))]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201611")]
    public class ApplicationException : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private string messageField;

        /// <remarks />
        [XmlElement(Order = 0)]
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

    /// <remarks />
    [XmlInclude(typeof(TypeError))]
    [XmlInclude(typeof(UniqueError))]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201611")]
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
    [XmlInclude(typeof(CustomCriteriaLeaf))]
    [XmlInclude(typeof(AudienceSegmentCriteria))]
    [XmlInclude(typeof(CustomCriteria))]
    [XmlInclude(typeof(CustomCriteriaSet))]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201611")]
    public abstract class CustomCriteriaNode : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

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
    [XmlType(TypeName = "AudienceSegmentCriteria.ComparisonOperator", Namespace = "https://www.google.com/apis/ads/publisher/v201611")]
    public enum AudienceSegmentCriteriaComparisonOperator
    {
        /// <remarks />
        IS,

        /// <remarks />
        IS_NOT,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(TypeName = "CustomCriteria.ComparisonOperator", Namespace = "https://www.google.com/apis/ads/publisher/v201611")]
    public enum CustomCriteriaComparisonOperator
    {
        /// <remarks />
        IS,

        /// <remarks />
        IS_NOT,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(TypeName = "CustomCriteriaSet.LogicalOperator", Namespace = "https://www.google.com/apis/ads/publisher/v201611")]
    public enum CustomCriteriaSetLogicalOperator
    {
        /// <remarks />
        AND,

        /// <remarks />
        OR,
    }
}
