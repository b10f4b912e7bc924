using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201708_Reports
{
    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class Date : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private int yearField;

        private bool yearFieldSpecified;

        private int monthField;

        private bool monthFieldSpecified;

        private int dayField;

        private bool dayFieldSpecified;

        /// <remarks />
        [XmlElement(Order = 0)]
        public int year
        {
            get
            {
                return yearField;
            }
            set
            {
                yearField = value;
                RaisePropertyChanged("year");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool yearSpecified
        {
            get
            {
                return yearFieldSpecified;
            }
            set
            {
                yearFieldSpecified = value;
                RaisePropertyChanged("yearSpecified");
            }
        }

        /// <remarks />
        [XmlElement(Order = 1)]
        public int month
        {
            get
            {
                return monthField;
            }
            set
            {
                monthField = value;
                RaisePropertyChanged("month");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool monthSpecified
        {
            get
            {
                return monthFieldSpecified;
            }
            set
            {
                monthFieldSpecified = value;
                RaisePropertyChanged("monthSpecified");
            }
        }

        /// <remarks />
        [XmlElement(Order = 2)]
        public int day
        {
            get
            {
                return dayField;
            }
            set
            {
                dayField = value;
                RaisePropertyChanged("day");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool daySpecified
        {
            get
            {
                return dayFieldSpecified;
            }
            set
            {
                dayFieldSpecified = value;
                RaisePropertyChanged("daySpecified");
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
    public class Statement : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private string queryField;

        /// <remarks />
        [XmlElement(Order = 0)]
        public string query
        {
            get
            {
                return queryField;
            }
            set
            {
                queryField = value;
                RaisePropertyChanged("query");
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
    public class ReportQuery : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private Dimension[] dimensionsField;

        private ReportQueryAdUnitView adUnitViewField;

        private bool adUnitViewFieldSpecified;

        private Column[] columnsField;

        private DimensionAttribute[] dimensionAttributesField;

        private long[] customFieldIdsField;

        private Date startDateField;

        private Date endDateField;

        private DateRangeType dateRangeTypeField;

        private bool dateRangeTypeFieldSpecified;

        private Statement statementField;

        /// <remarks />
        [XmlElement("dimensions", Order = 0)]
        public Dimension[] dimensions
        {
            get
            {
                return dimensionsField;
            }
            set
            {
                dimensionsField = value;
                RaisePropertyChanged("dimensions");
            }
        }

        /// <remarks />
        [XmlElement(Order = 1)]
        public ReportQueryAdUnitView adUnitView
        {
            get
            {
                return adUnitViewField;
            }
            set
            {
                adUnitViewField = value;
                RaisePropertyChanged("adUnitView");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool adUnitViewSpecified
        {
            get
            {
                return adUnitViewFieldSpecified;
            }
            set
            {
                adUnitViewFieldSpecified = value;
                RaisePropertyChanged("adUnitViewSpecified");
            }
        }

        /// <remarks />
        [XmlElement("columns", Order = 2)]
        public Column[] columns
        {
            get
            {
                return columnsField;
            }
            set
            {
                columnsField = value;
                RaisePropertyChanged("columns");
            }
        }

        /// <remarks />
        [XmlElement("dimensionAttributes", Order = 3)]
        public DimensionAttribute[] dimensionAttributes
        {
            get
            {
                return dimensionAttributesField;
            }
            set
            {
                dimensionAttributesField = value;
                RaisePropertyChanged("dimensionAttributes");
            }
        }

        /// <remarks />
        [XmlElement("customFieldIds", Order = 4)]
        public long[] customFieldIds
        {
            get
            {
                return customFieldIdsField;
            }
            set
            {
                customFieldIdsField = value;
                RaisePropertyChanged("customFieldIds");
            }
        }

        /// <remarks />
        [XmlElement(Order = 5)]
        public Date startDate
        {
            get
            {
                return startDateField;
            }
            set
            {
                startDateField = value;
                RaisePropertyChanged("startDate");
            }
        }

        /// <remarks />
        [XmlElement(Order = 6)]
        public Date endDate
        {
            get
            {
                return endDateField;
            }
            set
            {
                endDateField = value;
                RaisePropertyChanged("endDate");
            }
        }

        /// <remarks />
        [XmlElement(Order = 7)]
        public DateRangeType dateRangeType
        {
            get
            {
                return dateRangeTypeField;
            }
            set
            {
                dateRangeTypeField = value;
                RaisePropertyChanged("dateRangeType");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool dateRangeTypeSpecified
        {
            get
            {
                return dateRangeTypeFieldSpecified;
            }
            set
            {
                dateRangeTypeFieldSpecified = value;
                RaisePropertyChanged("dateRangeTypeSpecified");
            }
        }

        /// <remarks />
        [XmlElement(Order = 8)]
        public Statement statement
        {
            get
            {
                return statementField;
            }
            set
            {
                statementField = value;
                RaisePropertyChanged("statement");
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
    public class ReportJob : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private long idField;

        private bool idFieldSpecified;

        private ReportQuery reportQueryField;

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
        public ReportQuery reportQuery
        {
            get
            {
                return reportQueryField;
            }
            set
            {
                reportQueryField = value;
                RaisePropertyChanged("reportQuery");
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
    public class ReportDownloadOptions : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private ExportFormat exportFormatField;

        private bool exportFormatFieldSpecified;

        private bool includeReportPropertiesField;

        private bool includeReportPropertiesFieldSpecified;

        private bool includeTotalsRowField;

        private bool includeTotalsRowFieldSpecified;

        private bool useGzipCompressionField;

        private bool useGzipCompressionFieldSpecified;

        /// <remarks />
        [XmlElement(Order = 0)]
        public ExportFormat exportFormat
        {
            get
            {
                return exportFormatField;
            }
            set
            {
                exportFormatField = value;
                RaisePropertyChanged("exportFormat");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool exportFormatSpecified
        {
            get
            {
                return exportFormatFieldSpecified;
            }
            set
            {
                exportFormatFieldSpecified = value;
                RaisePropertyChanged("exportFormatSpecified");
            }
        }

        /// <remarks />
        [XmlElement(Order = 1)]
        public bool includeReportProperties
        {
            get
            {
                return includeReportPropertiesField;
            }
            set
            {
                includeReportPropertiesField = value;
                RaisePropertyChanged("includeReportProperties");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool includeReportPropertiesSpecified
        {
            get
            {
                return includeReportPropertiesFieldSpecified;
            }
            set
            {
                includeReportPropertiesFieldSpecified = value;
                RaisePropertyChanged("includeReportPropertiesSpecified");
            }
        }

        /// <remarks />
        [XmlElement(Order = 2)]
        public bool includeTotalsRow
        {
            get
            {
                return includeTotalsRowField;
            }
            set
            {
                includeTotalsRowField = value;
                RaisePropertyChanged("includeTotalsRow");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool includeTotalsRowSpecified
        {
            get
            {
                return includeTotalsRowFieldSpecified;
            }
            set
            {
                includeTotalsRowFieldSpecified = value;
                RaisePropertyChanged("includeTotalsRowSpecified");
            }
        }

        /// <remarks />
        [XmlElement(Order = 3)]
        public bool useGzipCompression
        {
            get
            {
                return useGzipCompressionField;
            }
            set
            {
                useGzipCompressionField = value;
                RaisePropertyChanged("useGzipCompression");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool useGzipCompressionSpecified
        {
            get
            {
                return useGzipCompressionFieldSpecified;
            }
            set
            {
                useGzipCompressionFieldSpecified = value;
                RaisePropertyChanged("useGzipCompressionSpecified");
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
    public class SavedQuery : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private long idField;

        private bool idFieldSpecified;

        private string nameField;

        private ReportQuery reportQueryField;

        private bool isCompatibleWithApiVersionField;

        private bool isCompatibleWithApiVersionFieldSpecified;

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
        public string name
        {
            get
            {
                return nameField;
            }
            set
            {
                nameField = value;
                RaisePropertyChanged("name");
            }
        }

        /// <remarks />
        [XmlElement(Order = 2)]
        public ReportQuery reportQuery
        {
            get
            {
                return reportQueryField;
            }
            set
            {
                reportQueryField = value;
                RaisePropertyChanged("reportQuery");
            }
        }

        /// <remarks />
        [XmlElement(Order = 3)]
        public bool isCompatibleWithApiVersion
        {
            get
            {
                return isCompatibleWithApiVersionField;
            }
            set
            {
                isCompatibleWithApiVersionField = value;
                RaisePropertyChanged("isCompatibleWithApiVersion");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool isCompatibleWithApiVersionSpecified
        {
            get
            {
                return isCompatibleWithApiVersionFieldSpecified;
            }
            set
            {
                isCompatibleWithApiVersionFieldSpecified = value;
                RaisePropertyChanged("isCompatibleWithApiVersionSpecified");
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
    public class SavedQueryPage : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private SavedQuery[] resultsField;

        /// <remarks />
        [XmlElement("results", Order = 0)]
        public SavedQuery[] results
        {
            get
            {
                return resultsField;
            }
            set
            {
                resultsField = value;
                RaisePropertyChanged("results");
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
