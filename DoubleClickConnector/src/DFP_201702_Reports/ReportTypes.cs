using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201702_Reports
{
    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public class SoapRequestHeader : INotifyPropertyChanged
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
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public class SoapResponseHeader : INotifyPropertyChanged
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
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public class Statement : INotifyPropertyChanged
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
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public class Date : INotifyPropertyChanged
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
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public class ReportDownloadOptions : INotifyPropertyChanged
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
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public class SavedQueryPage : INotifyPropertyChanged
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
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public enum ExportFormat
    {
        /// <remarks />
        TSV,

        /// <remarks />
        TSV_EXCEL,

        /// <remarks />
        CSV_DUMP,

        /// <remarks />
        XML,

        /// <remarks />
        XLSX,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public enum ReportJobStatus
    {
        /// <remarks />
        COMPLETED,

        /// <remarks />
        IN_PROGRESS,

        /// <remarks />
        FAILED,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(TypeName = "ReportQuery.AdUnitView", Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public enum ReportQueryAdUnitView
    {
        /// <remarks />
        TOP_LEVEL,

        /// <remarks />
        FLAT,

        /// <remarks />
        HIERARCHICAL,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public enum DateRangeType
    {
        /// <remarks />
        TODAY,

        /// <remarks />
        YESTERDAY,

        /// <remarks />
        LAST_WEEK,

        /// <remarks />
        LAST_MONTH,

        /// <remarks />
        LAST_3_MONTHS,

        /// <remarks />
        REACH_LIFETIME,

        /// <remarks />
        CUSTOM_DATE,
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public enum Dimension
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public enum DimensionAttribute
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public enum Column
    {
    }
}
