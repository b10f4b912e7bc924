namespace DoubleClickConnector.DFP_201702_PQL
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public class ApiException : ApplicationException
    {
        private ApiError[] errorsField;

        [System.Xml.Serialization.XmlElement("errors", Order = 0)]
        public ApiError[] errors
        {
            get { return this.errorsField; }
            set
            {
                this.errorsField = value;
                this.RaisePropertyChanged("errors");
            }
        }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(UniqueError))]
    [System.Xml.Serialization.XmlInclude(typeof(TypeError))]
    [System.Xml.Serialization.XmlInclude(typeof(StringLengthError))]
    [System.Xml.Serialization.XmlInclude(typeof(StatementError))]
    [System.Xml.Serialization.XmlInclude(typeof(ServerError))]
    [System.Xml.Serialization.XmlInclude(typeof(AudienceSegmentError))]
    [System.Xml.Serialization.XmlInclude(typeof(ReservationDetailsError))]
    [System.Xml.Serialization.XmlInclude(typeof(RequiredSizeError))]
    [System.Xml.Serialization.XmlInclude(typeof(RequiredNumberError))]
    [System.Xml.Serialization.XmlInclude(typeof(RequiredError))]
    [System.Xml.Serialization.XmlInclude(typeof(RequiredCollectionError))]
    [System.Xml.Serialization.XmlInclude(typeof(RegExError))]
    [System.Xml.Serialization.XmlInclude(typeof(RangeError))]
    [System.Xml.Serialization.XmlInclude(typeof(QuotaError))]
    [System.Xml.Serialization.XmlInclude(typeof(PublisherQueryLanguageSyntaxError))]
    [System.Xml.Serialization.XmlInclude(typeof(PublisherQueryLanguageContextError))]
    [System.Xml.Serialization.XmlInclude(typeof(PermissionError))]
    [System.Xml.Serialization.XmlInclude(typeof(ParseError))]
    [System.Xml.Serialization.XmlInclude(typeof(OrderError))]
    [System.Xml.Serialization.XmlInclude(typeof(OrderActionError))]
    [System.Xml.Serialization.XmlInclude(typeof(NullError))]
    [System.Xml.Serialization.XmlInclude(typeof(NotNullError))]
    [System.Xml.Serialization.XmlInclude(typeof(LineItemOperationError))]
    [System.Xml.Serialization.XmlInclude(typeof(LineItemFlightDateError))]
    [System.Xml.Serialization.XmlInclude(typeof(InventoryUnitError))]
    [System.Xml.Serialization.XmlInclude(typeof(InventoryTargetingError))]
    [System.Xml.Serialization.XmlInclude(typeof(InvalidUrlError))]
    [System.Xml.Serialization.XmlInclude(typeof(InvalidEmailError))]
    [System.Xml.Serialization.XmlInclude(typeof(InternalApiError))]
    [System.Xml.Serialization.XmlInclude(typeof(FileError))]
    [System.Xml.Serialization.XmlInclude(typeof(FeatureError))]
    [System.Xml.Serialization.XmlInclude(typeof(ExchangeRateError))]
    [System.Xml.Serialization.XmlInclude(typeof(CreativeError))]
    [System.Xml.Serialization.XmlInclude(typeof(CommonError))]
    [System.Xml.Serialization.XmlInclude(typeof(CollectionSizeError))]
    [System.Xml.Serialization.XmlInclude(typeof(AuthenticationError))]
    [System.Xml.Serialization.XmlInclude(typeof(ApiVersionError))]
    [System.Xml.Serialization.XmlInclude(typeof(AdUnitHierarchyError))]
    [System.Xml.Serialization.XmlInclude(typeof(AdUnitCodeError))]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public abstract class ApiError : System.ComponentModel.INotifyPropertyChanged
    {
        private string fieldPathField;

        private FieldPathElement[] fieldPathElementsField;

        private string triggerField;

        private string errorStringField;

        [System.Xml.Serialization.XmlElement(Order = 0)]
        public string fieldPath
        {
            get { return this.fieldPathField; }
            set
            {
                this.fieldPathField = value;
                this.RaisePropertyChanged("fieldPath");
            }
        }

        [System.Xml.Serialization.XmlElement("fieldPathElements", Order = 1)]
        public FieldPathElement[] fieldPathElements
        {
            get { return this.fieldPathElementsField; }
            set
            {
                this.fieldPathElementsField = value;
                this.RaisePropertyChanged("fieldPathElements");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 2)]
        public string trigger
        {
            get { return this.triggerField; }
            set
            {
                this.triggerField = value;
                this.RaisePropertyChanged("trigger");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 3)]
        public string errorString
        {
            get { return this.errorStringField; }
            set
            {
                this.errorStringField = value;
                this.RaisePropertyChanged("errorString");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public class FieldPathElement : System.ComponentModel.INotifyPropertyChanged
    {
        private string fieldField;

        private int indexField;

        private bool indexFieldSpecified;

        [System.Xml.Serialization.XmlElement(Order = 0)]
        public string @field
        {
            get { return this.fieldField; }
            set
            {
                this.fieldField = value;
                this.RaisePropertyChanged("field");
            }
        }

        [System.Xml.Serialization.XmlElement(Order = 1)]
        public int index
        {
            get { return this.indexField; }
            set
            {
                this.indexField = value;
                this.RaisePropertyChanged("index");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool indexSpecified
        {
            get { return this.indexFieldSpecified; }
            set
            {
                this.indexFieldSpecified = value;
                this.RaisePropertyChanged("indexSpecified");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(ApiException))]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public class ApplicationException : System.ComponentModel.INotifyPropertyChanged
    {
        private string messageField;

        [System.Xml.Serialization.XmlElement(Order = 0)]
        public string message
        {
            get { return this.messageField; }
            set
            {
                this.messageField = value;
                this.RaisePropertyChanged("message");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public class ColumnType : System.ComponentModel.INotifyPropertyChanged
    {
        private string labelNameField;

        [System.Xml.Serialization.XmlElement(Order = 0)]
        public string labelName
        {
            get { return this.labelNameField; }
            set
            {
                this.labelNameField = value;
                this.RaisePropertyChanged("labelName");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201702")]
    public class ResultSet : System.ComponentModel.INotifyPropertyChanged
    {
        private ColumnType[] columnTypesField;

        private Value[][] rowsField;

        [System.Xml.Serialization.XmlElement("columnTypes", Order = 0)]
        public ColumnType[] columnTypes
        {
            get { return this.columnTypesField; }
            set
            {
                this.columnTypesField = value;
                this.RaisePropertyChanged("columnTypes");
            }
        }

        [System.Xml.Serialization.XmlArray(Order = 1)]
        [System.Xml.Serialization.XmlArrayItem("values", typeof(Value[]), IsNullable = false)]
        public Value[][] rows
        {
            get { return this.rowsField; }
            set
            {
                this.rowsField = value;
                this.RaisePropertyChanged("rows");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
