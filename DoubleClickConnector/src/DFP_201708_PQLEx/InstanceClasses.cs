using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201708_PQLEx
{
    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class ChangeHistoryValue : ObjectValue
    {
        private ChangeHistoryEntityType entityTypeField;
        private bool entityTypeFieldSpecified;
        private ChangeHistoryOperation operationField;
        private bool operationFieldSpecified;

        [XmlElement(Order = 0)]
        public ChangeHistoryEntityType entityType
        {
            get
            {
                return entityTypeField;
            }
            set
            {
                entityTypeField = value;
                RaisePropertyChanged("entityType");
            }
        }

        [XmlIgnore()]
        public bool entityTypeSpecified
        {
            get
            {
                return entityTypeFieldSpecified;
            }
            set
            {
                entityTypeFieldSpecified = value;
                RaisePropertyChanged("entityTypeSpecified");
            }
        }

        [XmlElement(Order = 1)]
        public ChangeHistoryOperation operation
        {
            get
            {
                return operationField;
            }
            set
            {
                operationField = value;
                RaisePropertyChanged("operation");
            }
        }

        [XmlIgnore()]
        public bool operationSpecified
        {
            get
            {
                return operationFieldSpecified;
            }
            set
            {
                operationFieldSpecified = value;
                RaisePropertyChanged("operationSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class UniqueError : ApiError
    {
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class TypeError : ApiError
    {
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class StringLengthError : ApiError
    {
        private StringLengthErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public StringLengthErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class StatementError : ApiError
    {
        private StatementErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public StatementErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class ServerError : ApiError
    {
        private ServerErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public ServerErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class AudienceSegmentError : ApiError
    {
        private AudienceSegmentErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public AudienceSegmentErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class ReservationDetailsError : ApiError
    {
        private ReservationDetailsErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public ReservationDetailsErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class RequiredSizeError : ApiError
    {
        private RequiredSizeErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public RequiredSizeErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class RequiredNumberError : ApiError
    {
        private RequiredNumberErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public RequiredNumberErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class RequiredError : ApiError
    {
        private RequiredErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public RequiredErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class RequiredCollectionError : ApiError
    {
        private RequiredCollectionErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public RequiredCollectionErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class RegExError : ApiError
    {
        private RegExErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public RegExErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class RangeError : ApiError
    {
        private RangeErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public RangeErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class QuotaError : ApiError
    {
        private QuotaErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public QuotaErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class PublisherQueryLanguageSyntaxError : ApiError
    {
        private PublisherQueryLanguageSyntaxErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public PublisherQueryLanguageSyntaxErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class PublisherQueryLanguageContextError : ApiError
    {
        private PublisherQueryLanguageContextErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public PublisherQueryLanguageContextErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class PermissionError : ApiError
    {
        private PermissionErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public PermissionErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class ParseError : ApiError
    {
        private ParseErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public ParseErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class OrderError : ApiError
    {
        private OrderErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public OrderErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class OrderActionError : ApiError
    {
        private OrderActionErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public OrderActionErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class NullError : ApiError
    {
        private NullErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public NullErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class NotNullError : ApiError
    {
        private NotNullErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public NotNullErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class LineItemOperationError : ApiError
    {
        private LineItemOperationErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public LineItemOperationErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class LineItemFlightDateError : ApiError
    {
        private LineItemFlightDateErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public LineItemFlightDateErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class InventoryUnitError : ApiError
    {
        private InventoryUnitErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public InventoryUnitErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class InventoryTargetingError : ApiError
    {
        private InventoryTargetingErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public InventoryTargetingErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class InvalidUrlError : ApiError
    {
        private InvalidUrlErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public InvalidUrlErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class InvalidEmailError : ApiError
    {
        private InvalidEmailErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public InvalidEmailErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [GeneratedCode("System.Xml", "4.7.2102.0")]
    [XmlType(Namespace = "https://www.google.com/apis/ads/publisher/v201708")]
    [DesignerCategory("code")]
    public partial class InternalApiError : ApiError
    {
        private InternalApiErrorReason reasonField;
        private bool reasonFieldSpecified;

        [XmlElement(Order = 0)]
        public InternalApiErrorReason reason
        {
            get
            {
                return reasonField;
            }
            set
            {
                reasonField = value;
                RaisePropertyChanged("reason");
            }
        }

        [XmlIgnore()]
        public bool reasonSpecified
        {
            get
            {
                return reasonFieldSpecified;
            }
            set
            {
                reasonFieldSpecified = value;
                RaisePropertyChanged("reasonSpecified");
            }
        }
    }
}
