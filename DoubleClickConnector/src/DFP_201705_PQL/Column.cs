using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201705_PQL
{
    [GeneratedCode("System.Xml", "4.6.1586.0")]
    [Serializable]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class FieldPathElement : System.ComponentModel.INotifyPropertyChanged
    {

        private string fieldField;

        private int indexField;

        private bool indexFieldSpecified;

        [XmlElementAttribute(Order = 0)]
        public string field
        {
            get
            {
                return this.fieldField;
            }
            set
            {
                this.fieldField = value;
                this.RaisePropertyChanged("field");
            }
        }

        [XmlElementAttribute(Order = 1)]
        public int index
        {
            get
            {
                return this.indexField;
            }
            set
            {
                this.indexField = value;
                this.RaisePropertyChanged("index");
            }
        }

        [XmlIgnoreAttribute()]
        public bool indexSpecified
        {
            get
            {
                return this.indexFieldSpecified;
            }
            set
            {
                this.indexFieldSpecified = value;
                this.RaisePropertyChanged("indexSpecified");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [GeneratedCode("System.Xml", "4.6.1586.0")]
    [Serializable]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    [XmlInclude(typeof(ApiException))]
    public class ApplicationException : System.ComponentModel.INotifyPropertyChanged
    {

        private string messageField;

        [XmlElementAttribute(Order = 0)]
        public string message
        {
            get
            {
                return this.messageField;
            }
            set
            {
                this.messageField = value;
                this.RaisePropertyChanged("message");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [GeneratedCode("System.Xml", "4.6.1586.0")]
    [Serializable]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class ColumnType : System.ComponentModel.INotifyPropertyChanged
    {

        private string labelNameField;

        [XmlElementAttribute(Order = 0)]
        public string labelName
        {
            get
            {
                return this.labelNameField;
            }
            set
            {
                this.labelNameField = value;
                this.RaisePropertyChanged("labelName");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [GeneratedCode("System.Xml", "4.6.1586.0")]
    [Serializable]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    public class ResultSet : System.ComponentModel.INotifyPropertyChanged
    {

        private ColumnType[] columnTypesField;

        private Value[][] rowsField;

        [XmlElementAttribute("columnTypes", Order = 0)]
        public ColumnType[] columnTypes
        {
            get
            {
                return this.columnTypesField;
            }
            set
            {
                this.columnTypesField = value;
                this.RaisePropertyChanged("columnTypes");
            }
        }

        [XmlArrayAttribute(Order = 1)]
        [XmlArrayItemAttribute("values", typeof(Value[]), IsNullable = false)]
        public Value[][] rows
        {
            get
            {
                return this.rowsField;
            }
            set
            {
                this.rowsField = value;
                this.RaisePropertyChanged("rows");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [GeneratedCode("System.Xml", "4.6.1586.0")]
    [Serializable]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201705")]
    [XmlInclude(typeof(TextValue))]
    [XmlInclude(typeof(SetValue))]
    [XmlInclude(typeof(NumberValue))]
    [XmlInclude(typeof(DateValue))]
    [XmlInclude(typeof(DateTimeValue))]
    [XmlInclude(typeof(BooleanValue))]
    [XmlInclude(typeof(ObjectValue))]
    [XmlInclude(typeof(TargetingValue))]
    [XmlInclude(typeof(ChangeHistoryValue))]
    public abstract class Value : System.ComponentModel.INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
