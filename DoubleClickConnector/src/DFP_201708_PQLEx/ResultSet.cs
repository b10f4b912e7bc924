using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201708_PQLEx
{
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
    public class DateTime : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private Date dateField;

        private int hourField;

        private bool hourFieldSpecified;

        private int minuteField;

        private bool minuteFieldSpecified;

        private int secondField;

        private bool secondFieldSpecified;

        private string timeZoneIDField;

        /// <remarks />
        [XmlElement(Order = 0)]
        public Date date
        {
            get
            {
                return dateField;
            }
            set
            {
                dateField = value;
                RaisePropertyChanged("date");
            }
        }

        /// <remarks />
        [XmlElement(Order = 1)]
        public int hour
        {
            get
            {
                return hourField;
            }
            set
            {
                hourField = value;
                RaisePropertyChanged("hour");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool hourSpecified
        {
            get
            {
                return hourFieldSpecified;
            }
            set
            {
                hourFieldSpecified = value;
                RaisePropertyChanged("hourSpecified");
            }
        }

        /// <remarks />
        [XmlElement(Order = 2)]
        public int minute
        {
            get
            {
                return minuteField;
            }
            set
            {
                minuteField = value;
                RaisePropertyChanged("minute");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool minuteSpecified
        {
            get
            {
                return minuteFieldSpecified;
            }
            set
            {
                minuteFieldSpecified = value;
                RaisePropertyChanged("minuteSpecified");
            }
        }

        /// <remarks />
        [XmlElement(Order = 3)]
        public int second
        {
            get
            {
                return secondField;
            }
            set
            {
                secondField = value;
                RaisePropertyChanged("second");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool secondSpecified
        {
            get
            {
                return secondFieldSpecified;
            }
            set
            {
                secondFieldSpecified = value;
                RaisePropertyChanged("secondSpecified");
            }
        }

        /// <remarks />
        [XmlElement(Order = 4)]
        public string timeZoneID
        {
            get
            {
                return timeZoneIDField;
            }
            set
            {
                timeZoneIDField = value;
                RaisePropertyChanged("timeZoneID");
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
    public class ColumnType : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private string labelNameField;

        /// <remarks />
        [XmlElement(Order = 0)]
        public string labelName
        {
            get
            {
                return labelNameField;
            }
            set
            {
                labelNameField = value;
                RaisePropertyChanged("labelName");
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
    public class Row : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private Value[] valuesField;

        /// <remarks />
        [XmlElement("values", Order = 0)]
        public Value[] values
        {
            get
            {
                return valuesField;
            }
            set
            {
                valuesField = value;
                RaisePropertyChanged("values");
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
    public class ResultSet : INotifyPropertyChanged
    {
        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        private ColumnType[] columnTypesField;

        private Row[] rowsField;

        /// <remarks />
        [XmlElement("columnTypes", Order = 0)]
        public ColumnType[] columnTypes
        {
            get
            {
                return columnTypesField;
            }
            set
            {
                columnTypesField = value;
                RaisePropertyChanged("columnTypes");
            }
        }

        /// <remarks />
        [XmlElement("rows", Order = 1)]
        public Row[] rows
        {
            get
            {
                return rowsField;
            }
            set
            {
                rowsField = value;
                RaisePropertyChanged("rows");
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
    [XmlInclude(typeof(ObjectValue))]
    [XmlInclude(typeof(ChangeHistoryValue))]
    [XmlInclude(typeof(TargetingValue))]
    [XmlInclude(typeof(TextValue))]
    [XmlInclude(typeof(SetValue))]
    [XmlInclude(typeof(NumberValue))]
    [XmlInclude(typeof(DateValue))]
    [XmlInclude(typeof(DateTimeValue))]
    [XmlInclude(typeof(BooleanValue))]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public abstract class Value : INotifyPropertyChanged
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
    [XmlInclude(typeof(ChangeHistoryValue))]
    [XmlInclude(typeof(TargetingValue))]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public abstract class ObjectValue : Value
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class TargetingValue : ObjectValue
    {
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class TextValue : Value
    {
        private string valueField;

        /// <remarks />
        [XmlElement(Order = 0)]
        public string value
        {
            get
            {
                return valueField;
            }
            set
            {
                valueField = value;
                RaisePropertyChanged("value");
            }
        }
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class NumberValue : Value
    {
        private string valueField;

        /// <remarks />
        [XmlElement(Order = 0)]
        public string value
        {
            get
            {
                return valueField;
            }
            set
            {
                valueField = value;
                RaisePropertyChanged("value");
            }
        }
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class BooleanValue : Value
    {
        private bool valueField;

        private bool valueFieldSpecified;

        /// <remarks />
        [XmlElement(Order = 0)]
        public bool value
        {
            get
            {
                return valueField;
            }
            set
            {
                valueField = value;
                RaisePropertyChanged("value");
            }
        }

        /// <remarks />
        [XmlIgnore]
        public bool valueSpecified
        {
            get
            {
                return valueFieldSpecified;
            }
            set
            {
                valueFieldSpecified = value;
                RaisePropertyChanged("valueSpecified");
            }
        }
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class DateValue : Value
    {
        private Date valueField;

        /// <remarks />
        [XmlElement(Order = 0)]
        public Date value
        {
            get
            {
                return valueField;
            }
            set
            {
                valueField = value;
                RaisePropertyChanged("value");
            }
        }
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class DateTimeValue : Value
    {
        private DateTime valueField;

        /// <remarks />
        [XmlElement(Order = 0)]
        public DateTime value
        {
            get
            {
                return valueField;
            }
            set
            {
                valueField = value;
                RaisePropertyChanged("value");
            }
        }
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    public class SetValue : Value
    {
        private Value[] valuesField;

        /// <remarks />
        [XmlElement("values", Order = 0)]
        public Value[] values
        {
            get
            {
                return valuesField;
            }
            set
            {
                valuesField = value;
                RaisePropertyChanged("values");
            }
        }
    }
}
