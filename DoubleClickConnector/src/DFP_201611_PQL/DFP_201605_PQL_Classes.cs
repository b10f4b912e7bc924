using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DoubleClickConnector.DFP_201611_PQL
{
    [SerializableAttribute()]
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.google.com/apis/ads/publisher/v201611")]
    public class TypeError : ApiError
    {

    }

    [SerializableAttribute()]
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.google.com/apis/ads/publisher/v201611")]
    public class UniqueError : ApiError
    {

    }

    [SerializableAttribute()]
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.google.com/apis/ads/publisher/v201611")]
    [XmlIncludeAttribute(typeof(CustomCriteria))]
    [XmlIncludeAttribute(typeof(AudienceSegmentCriteria))]
    public abstract class CustomCriteriaLeaf : CustomCriteriaNode
    {
        protected CustomCriteriaLeaf()
        {
        }
    }

    [SerializableAttribute()]
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.google.com/apis/ads/publisher/v201611")]
    public class AudienceSegmentCriteria : CustomCriteriaLeaf
    {
        private AudienceSegmentCriteriaComparisonOperator operatorField;
        private bool operatorFieldSpecified;
        private long[] audienceSegmentIdsField;

        [XmlElementAttribute(Order = 0)]
        public AudienceSegmentCriteriaComparisonOperator @operator
        {
            get { return operatorField; }
            set
            {
                operatorField = value;
                RaisePropertyChanged("operator");
            }
        }

        [XmlIgnoreAttribute()]
        public bool operatorSpecified
        {
            get { return operatorFieldSpecified; }
            set
            {
                operatorFieldSpecified = value;
                RaisePropertyChanged("operatorSpecified");
            }
        }

        [XmlElementAttribute("audienceSegmentIds", Order = 1)]
        public long[] audienceSegmentIds
        {
            get { return audienceSegmentIdsField; }
            set
            {
                audienceSegmentIdsField = value;
                RaisePropertyChanged("audienceSegmentIds");
            }
        }
    }

    [SerializableAttribute()]
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.google.com/apis/ads/publisher/v201611")]
    public class CustomCriteria : CustomCriteriaLeaf
    {
        private long keyIdField;
        private bool keyIdFieldSpecified;
        private long[] valueIdsField;
        private CustomCriteriaComparisonOperator operatorField;
        private bool operatorFieldSpecified;

        [XmlElement(Order = 0)]
        public long keyId
        {
            get { return keyIdField; }
            set
            {
                keyIdField = value;
                RaisePropertyChanged("keyId");
            }
        }

        [XmlIgnoreAttribute()]
        public bool keyIdSpecified
        {
            get { return keyIdFieldSpecified; }
            set
            {
                keyIdFieldSpecified = value;
                RaisePropertyChanged("keyIdSpecified");
            }
        }

        [XmlElementAttribute("valueIds", Order = 1)]
        public long[] valueIds
        {
            get { return valueIdsField; }
            set
            {
                valueIdsField = value;
                RaisePropertyChanged("valueIds");
            }
        }

        [XmlElementAttribute(Order = 2)]
        public CustomCriteriaComparisonOperator @operator
        {
            get { return operatorField; }
            set
            {
                operatorField = value;
                RaisePropertyChanged("operator");
            }
        }

        [XmlIgnoreAttribute()]
        public bool operatorSpecified
        {
            get { return operatorFieldSpecified; }
            set
            {
                operatorFieldSpecified = value;
                RaisePropertyChanged("operatorSpecified");
            }
        }
    }

    [SerializableAttribute()]
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "https://www.google.com/apis/ads/publisher/v201611")]
    public class CustomCriteriaSet : CustomCriteriaNode
    {
        private CustomCriteriaSetLogicalOperator logicalOperatorField;
        private bool logicalOperatorFieldSpecified;
        private CustomCriteriaNode[] childrenField;

        [XmlElementAttribute(Order = 0)]
        public CustomCriteriaSetLogicalOperator logicalOperator
        {
            get { return logicalOperatorField; }
            set
            {
                logicalOperatorField = value;
                RaisePropertyChanged("logicalOperator");
            }
        }

        [XmlIgnoreAttribute()]
        public bool logicalOperatorSpecified
        {
            get { return logicalOperatorFieldSpecified; }
            set
            {
                logicalOperatorFieldSpecified = value;
                RaisePropertyChanged("logicalOperatorSpecified");
            }
        }

        [XmlElementAttribute("children", Order = 1)]
        public CustomCriteriaNode[] children
        {
            get { return childrenField; }
            set
            {
                childrenField = value;
                RaisePropertyChanged("children");
            }
        }
    }
}
