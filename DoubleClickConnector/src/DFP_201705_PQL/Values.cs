using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201705_PQL
{
    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class ApiException : ApplicationException
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public abstract class ObjectValue : Value
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class TextValue : Value
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class SetValue : Value
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class NumberValue : Value
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class DateValue : Value
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class DateTimeValue : Value
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class BooleanValue : Value
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class TargetingValue : ObjectValue
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class ChangeHistoryValue : ObjectValue
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class TechnologyTargeting : INotifyPropertyChanged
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
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class CustomCriteriaSet : INotifyPropertyChanged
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
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class UserDomainTargeting : INotifyPropertyChanged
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
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class ContentTargeting : INotifyPropertyChanged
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
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class MobileApplicationTargeting : INotifyPropertyChanged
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
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class VideoPositionTarget : INotifyPropertyChanged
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
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class TimeOfDay : INotifyPropertyChanged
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
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public enum DeliveryTimeZone
    {
        /// <remarks />
        PUBLISHER,

        /// <remarks />
        BROWSER,
    }
}
