namespace GoogleAdWordsConnector.ManagedCustomerService_201702 {
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System;
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public abstract class ApiError : INotifyPropertyChanged {
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public abstract class Operation : INotifyPropertyChanged {
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public class SoapHeader : INotifyPropertyChanged {
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public class SoapResponseHeader : INotifyPropertyChanged {
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class ManagedCustomerPage : Page {
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class PendingInvitationSelector : INotifyPropertyChanged {
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class PendingInvitation : INotifyPropertyChanged {
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class ManagedCustomerLink : INotifyPropertyChanged {
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class ManagedCustomerLabel : INotifyPropertyChanged {
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public class AccountLabel : INotifyPropertyChanged {
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(TypeName="NotEmptyError.Reason", Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public enum NotEmptyErrorReason {
        
        /// <remarks/>
        EMPTY_LIST,
        
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(TypeName="InternalApiError.Reason", Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public enum InternalApiErrorReason {
        
        /// <remarks/>
        UNEXPECTED_INTERNAL_API_ERROR,
        
        /// <remarks/>
        TRANSIENT_ERROR,
        
        /// <remarks/>
        UNKNOWN,
        
        /// <remarks/>
        DOWNTIME,
        
        /// <remarks/>
        ERROR_GENERATING_RESPONSE,
        
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(TypeName="IdError.Reason", Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public enum IdErrorReason {
        
        /// <remarks/>
        NOT_FOUND,
        
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(TypeName="DistinctError.Reason", Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public enum DistinctErrorReason {
        
        /// <remarks/>
        DUPLICATE_ELEMENT,
        
        /// <remarks/>
        DUPLICATE_TYPE,
        
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(TypeName="DateError.Reason", Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public enum DateErrorReason {
        
        /// <remarks/>
        INVALID_FIELD_VALUES_IN_DATE,
        
        /// <remarks/>
        INVALID_STRING_DATE,
        
        /// <remarks/>
        EARLIER_THAN_MINIMUM_DATE,
        
        /// <remarks/>
        LATER_THAN_MAXIMUM_DATE,
        
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(TypeName="ClientTermsError.Reason", Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public enum ClientTermsErrorReason {
        
        /// <remarks/>
        INCOMPLETE_SIGNUP_CURRENT_ADWORDS_TNC_NOT_AGREED,
        
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(TypeName="AuthorizationError.Reason", Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public enum AuthorizationErrorReason {
        
        /// <remarks/>
        UNABLE_TO_AUTHORIZE,
        
        /// <remarks/>
        USER_PERMISSION_DENIED,
        
        /// <remarks/>
        CUSTOMER_NOT_ACTIVE,
        
        /// <remarks/>
        UNKNOWN,
        
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(TypeName="AuthenticationError.Reason", Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public enum AuthenticationErrorReason {
        
        /// <remarks/>
        AUTHENTICATION_FAILED,
        
        /// <remarks/>
        CLIENT_CUSTOMER_ID_INVALID,
        
        /// <remarks/>
        CUSTOMER_NOT_FOUND,
        
        /// <remarks/>
        OAUTH_TOKEN_INVALID,
        
        /// <remarks/>
        UNKNOWN,
        
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(TypeName="ManagedCustomerServiceError.Reason", Namespace="https://adwords.google.com/api/adwords/mcm/v201702")]
    public enum ManagedCustomerServiceErrorReason {
        
        /// <remarks/>
        UNKNOWN,
        
        /// <remarks/>
        INVALID_SELECTOR,
        
        /// <remarks/>
        INVALID_TIMEZONE,
        
        /// <remarks/>
        INVALID_CURRENCY,
        
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(TypeName="Predicate.Operator", Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public enum PredicateOperator {
        
        /// <remarks/>
        EQUALS,
        
        /// <remarks/>
        NOT_EQUALS,
        
        /// <remarks/>
        IN,
        
        /// <remarks/>
        NOT_IN,
        
        /// <remarks/>
        GREATER_THAN,
        
        /// <remarks/>
        LESS_THAN,
        
        /// <remarks/>
        CONTAINS,
        
        /// <remarks/>
        UNKNOWN,
        
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(TypeName="SortOrder", Namespace="https://adwords.google.com/api/adwords/cm/v201702")]
    public enum SortOrder {
        
        /// <remarks/>
        ASCENDING,
        
        /// <remarks/>
        DESCENDING,
        
    }
}
