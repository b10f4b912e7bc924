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
    public class Date : System.ComponentModel.INotifyPropertyChanged
    {

        private int yearField;

        private bool yearFieldSpecified;

        private int monthField;

        private bool monthFieldSpecified;

        private int dayField;

        private bool dayFieldSpecified;

        [XmlElementAttribute(Order = 0)]
        public int year
        {
            get
            {
                return this.yearField;
            }
            set
            {
                this.yearField = value;
                this.RaisePropertyChanged("year");
            }
        }

        [XmlIgnoreAttribute()]
        public bool yearSpecified
        {
            get
            {
                return this.yearFieldSpecified;
            }
            set
            {
                this.yearFieldSpecified = value;
                this.RaisePropertyChanged("yearSpecified");
            }
        }

        [XmlElementAttribute(Order = 1)]
        public int month
        {
            get
            {
                return this.monthField;
            }
            set
            {
                this.monthField = value;
                this.RaisePropertyChanged("month");
            }
        }

        [XmlIgnoreAttribute()]
        public bool monthSpecified
        {
            get
            {
                return this.monthFieldSpecified;
            }
            set
            {
                this.monthFieldSpecified = value;
                this.RaisePropertyChanged("monthSpecified");
            }
        }

        [XmlElementAttribute(Order = 2)]
        public int day
        {
            get
            {
                return this.dayField;
            }
            set
            {
                this.dayField = value;
                this.RaisePropertyChanged("day");
            }
        }

        [XmlIgnoreAttribute()]
        public bool daySpecified
        {
            get
            {
                return this.dayFieldSpecified;
            }
            set
            {
                this.dayFieldSpecified = value;
                this.RaisePropertyChanged("daySpecified");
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
    public class DateTime : System.ComponentModel.INotifyPropertyChanged
    {

        private Date dateField;

        private int hourField;

        private bool hourFieldSpecified;

        private int minuteField;

        private bool minuteFieldSpecified;

        private int secondField;

        private bool secondFieldSpecified;

        private string timeZoneIDField;

        [XmlElementAttribute(Order = 0)]
        public Date date
        {
            get
            {
                return this.dateField;
            }
            set
            {
                this.dateField = value;
                this.RaisePropertyChanged("date");
            }
        }

        [XmlElementAttribute(Order = 1)]
        public int hour
        {
            get
            {
                return this.hourField;
            }
            set
            {
                this.hourField = value;
                this.RaisePropertyChanged("hour");
            }
        }

        [XmlIgnoreAttribute()]
        public bool hourSpecified
        {
            get
            {
                return this.hourFieldSpecified;
            }
            set
            {
                this.hourFieldSpecified = value;
                this.RaisePropertyChanged("hourSpecified");
            }
        }

        [XmlElementAttribute(Order = 2)]
        public int minute
        {
            get
            {
                return this.minuteField;
            }
            set
            {
                this.minuteField = value;
                this.RaisePropertyChanged("minute");
            }
        }

        [XmlIgnoreAttribute()]
        public bool minuteSpecified
        {
            get
            {
                return this.minuteFieldSpecified;
            }
            set
            {
                this.minuteFieldSpecified = value;
                this.RaisePropertyChanged("minuteSpecified");
            }
        }

        [XmlElementAttribute(Order = 3)]
        public int second
        {
            get
            {
                return this.secondField;
            }
            set
            {
                this.secondField = value;
                this.RaisePropertyChanged("second");
            }
        }

        [XmlIgnoreAttribute()]
        public bool secondSpecified
        {
            get
            {
                return this.secondFieldSpecified;
            }
            set
            {
                this.secondFieldSpecified = value;
                this.RaisePropertyChanged("secondSpecified");
            }
        }

        [XmlElementAttribute(Order = 4)]
        public string timeZoneID
        {
            get
            {
                return this.timeZoneIDField;
            }
            set
            {
                this.timeZoneIDField = value;
                this.RaisePropertyChanged("timeZoneID");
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
    public class Targeting : System.ComponentModel.INotifyPropertyChanged
    {

        private GeoTargeting geoTargetingField;

        private InventoryTargeting inventoryTargetingField;

        private DayPartTargeting dayPartTargetingField;

        private TechnologyTargeting technologyTargetingField;

        private CustomCriteriaSet customTargetingField;

        private UserDomainTargeting userDomainTargetingField;

        private ContentTargeting contentTargetingField;

        private VideoPositionTarget[] videoPositionTargetingField;

        private MobileApplicationTargeting mobileApplicationTargetingField;

        [XmlElementAttribute(Order = 0)]
        public GeoTargeting geoTargeting
        {
            get
            {
                return this.geoTargetingField;
            }
            set
            {
                this.geoTargetingField = value;
                this.RaisePropertyChanged("geoTargeting");
            }
        }

        [XmlElementAttribute(Order = 1)]
        public InventoryTargeting inventoryTargeting
        {
            get
            {
                return this.inventoryTargetingField;
            }
            set
            {
                this.inventoryTargetingField = value;
                this.RaisePropertyChanged("inventoryTargeting");
            }
        }

        [XmlElementAttribute(Order = 2)]
        public DayPartTargeting dayPartTargeting
        {
            get
            {
                return this.dayPartTargetingField;
            }
            set
            {
                this.dayPartTargetingField = value;
                this.RaisePropertyChanged("dayPartTargeting");
            }
        }

        [XmlElementAttribute(Order = 3)]
        public TechnologyTargeting technologyTargeting
        {
            get
            {
                return this.technologyTargetingField;
            }
            set
            {
                this.technologyTargetingField = value;
                this.RaisePropertyChanged("technologyTargeting");
            }
        }

        [XmlElementAttribute(Order = 4)]
        public CustomCriteriaSet customTargeting
        {
            get
            {
                return this.customTargetingField;
            }
            set
            {
                this.customTargetingField = value;
                this.RaisePropertyChanged("customTargeting");
            }
        }

        [XmlElementAttribute(Order = 5)]
        public UserDomainTargeting userDomainTargeting
        {
            get
            {
                return this.userDomainTargetingField;
            }
            set
            {
                this.userDomainTargetingField = value;
                this.RaisePropertyChanged("userDomainTargeting");
            }
        }

        [XmlElementAttribute(Order = 6)]
        public ContentTargeting contentTargeting
        {
            get
            {
                return this.contentTargetingField;
            }
            set
            {
                this.contentTargetingField = value;
                this.RaisePropertyChanged("contentTargeting");
            }
        }

        [XmlArrayAttribute(Order = 7)]
        [XmlArrayItemAttribute("targetedPositions", IsNullable = false)]
        public VideoPositionTarget[] videoPositionTargeting
        {
            get
            {
                return this.videoPositionTargetingField;
            }
            set
            {
                this.videoPositionTargetingField = value;
                this.RaisePropertyChanged("videoPositionTargeting");
            }
        }

        [XmlElementAttribute(Order = 8)]
        public MobileApplicationTargeting mobileApplicationTargeting
        {
            get
            {
                return this.mobileApplicationTargetingField;
            }
            set
            {
                this.mobileApplicationTargetingField = value;
                this.RaisePropertyChanged("mobileApplicationTargeting");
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
    public class GeoTargeting : System.ComponentModel.INotifyPropertyChanged
    {

        private Location[] targetedLocationsField;

        private Location[] excludedLocationsField;

        [XmlElementAttribute("targetedLocations", Order = 0)]
        public Location[] targetedLocations
        {
            get
            {
                return this.targetedLocationsField;
            }
            set
            {
                this.targetedLocationsField = value;
                this.RaisePropertyChanged("targetedLocations");
            }
        }

        [XmlElementAttribute("excludedLocations", Order = 1)]
        public Location[] excludedLocations
        {
            get
            {
                return this.excludedLocationsField;
            }
            set
            {
                this.excludedLocationsField = value;
                this.RaisePropertyChanged("excludedLocations");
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
    public class Location : System.ComponentModel.INotifyPropertyChanged
    {

        private long idField;

        private bool idFieldSpecified;

        private string typeField;

        private int canonicalParentIdField;

        private bool canonicalParentIdFieldSpecified;

        private string displayNameField;

        [XmlElementAttribute(Order = 0)]
        public long id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
                this.RaisePropertyChanged("id");
            }
        }

        [XmlIgnoreAttribute()]
        public bool idSpecified
        {
            get
            {
                return this.idFieldSpecified;
            }
            set
            {
                this.idFieldSpecified = value;
                this.RaisePropertyChanged("idSpecified");
            }
        }

        [XmlElementAttribute(Order = 1)]
        public string type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
                this.RaisePropertyChanged("type");
            }
        }

        [XmlElementAttribute(Order = 2)]
        public int canonicalParentId
        {
            get
            {
                return this.canonicalParentIdField;
            }
            set
            {
                this.canonicalParentIdField = value;
                this.RaisePropertyChanged("canonicalParentId");
            }
        }

        [XmlIgnoreAttribute()]
        public bool canonicalParentIdSpecified
        {
            get
            {
                return this.canonicalParentIdFieldSpecified;
            }
            set
            {
                this.canonicalParentIdFieldSpecified = value;
                this.RaisePropertyChanged("canonicalParentIdSpecified");
            }
        }

        [XmlElementAttribute(Order = 3)]
        public string displayName
        {
            get
            {
                return this.displayNameField;
            }
            set
            {
                this.displayNameField = value;
                this.RaisePropertyChanged("displayName");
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
    public class InventoryTargeting : System.ComponentModel.INotifyPropertyChanged
    {
        private AdUnitTargeting[] targetedAdUnitsField;

        private AdUnitTargeting[] excludedAdUnitsField;

        private long[] targetedPlacementIdsField;

        [XmlElementAttribute("targetedAdUnits", Order = 0)]
        public AdUnitTargeting[] targetedAdUnits
        {
            get
            {
                return this.targetedAdUnitsField;
            }
            set
            {
                this.targetedAdUnitsField = value;
                this.RaisePropertyChanged("targetedAdUnits");
            }
        }

        [XmlElementAttribute("excludedAdUnits", Order = 1)]
        public AdUnitTargeting[] excludedAdUnits
        {
            get
            {
                return this.excludedAdUnitsField;
            }
            set
            {
                this.excludedAdUnitsField = value;
                this.RaisePropertyChanged("excludedAdUnits");
            }
        }

        [XmlElementAttribute("targetedPlacementIds", Order = 2)]
        public long[] targetedPlacementIds
        {
            get
            {
                return this.targetedPlacementIdsField;
            }
            set
            {
                this.targetedPlacementIdsField = value;
                this.RaisePropertyChanged("targetedPlacementIds");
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
    public class AdUnitTargeting : System.ComponentModel.INotifyPropertyChanged
    {

        private string adUnitIdField;

        private bool includeDescendantsField;

        private bool includeDescendantsFieldSpecified;

        [XmlElementAttribute(Order = 0)]
        public string adUnitId
        {
            get
            {
                return this.adUnitIdField;
            }
            set
            {
                this.adUnitIdField = value;
                this.RaisePropertyChanged("adUnitId");
            }
        }

        [XmlElementAttribute(Order = 1)]
        public bool includeDescendants
        {
            get
            {
                return this.includeDescendantsField;
            }
            set
            {
                this.includeDescendantsField = value;
                this.RaisePropertyChanged("includeDescendants");
            }
        }

        [XmlIgnoreAttribute()]
        public bool includeDescendantsSpecified
        {
            get
            {
                return this.includeDescendantsFieldSpecified;
            }
            set
            {
                this.includeDescendantsFieldSpecified = value;
                this.RaisePropertyChanged("includeDescendantsSpecified");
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
    public class DayPartTargeting : System.ComponentModel.INotifyPropertyChanged
    {

        private DayPart[] dayPartsField;

        private DeliveryTimeZone timeZoneField;

        private bool timeZoneFieldSpecified;

        [XmlElementAttribute("dayParts", Order = 0)]
        public DayPart[] dayParts
        {
            get
            {
                return this.dayPartsField;
            }
            set
            {
                this.dayPartsField = value;
                this.RaisePropertyChanged("dayParts");
            }
        }

        [XmlElementAttribute(Order = 1)]
        public DeliveryTimeZone timeZone
        {
            get
            {
                return this.timeZoneField;
            }
            set
            {
                this.timeZoneField = value;
                this.RaisePropertyChanged("timeZone");
            }
        }

        [XmlIgnoreAttribute()]
        public bool timeZoneSpecified
        {
            get
            {
                return this.timeZoneFieldSpecified;
            }
            set
            {
                this.timeZoneFieldSpecified = value;
                this.RaisePropertyChanged("timeZoneSpecified");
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
    public class DayPart : System.ComponentModel.INotifyPropertyChanged
    {

        private DayOfWeek dayOfWeekField;

        private bool dayOfWeekFieldSpecified;

        private TimeOfDay startTimeField;

        private TimeOfDay endTimeField;

        [XmlElementAttribute(Order = 0)]
        public DayOfWeek dayOfWeek
        {
            get
            {
                return this.dayOfWeekField;
            }
            set
            {
                this.dayOfWeekField = value;
                this.RaisePropertyChanged("dayOfWeek");
            }
        }

        [XmlIgnoreAttribute()]
        public bool dayOfWeekSpecified
        {
            get
            {
                return this.dayOfWeekFieldSpecified;
            }
            set
            {
                this.dayOfWeekFieldSpecified = value;
                this.RaisePropertyChanged("dayOfWeekSpecified");
            }
        }

        [XmlElementAttribute(Order = 1)]
        public TimeOfDay startTime
        {
            get
            {
                return this.startTimeField;
            }
            set
            {
                this.startTimeField = value;
                this.RaisePropertyChanged("startTime");
            }
        }

        [XmlElementAttribute(Order = 2)]
        public TimeOfDay endTime
        {
            get
            {
                return this.endTimeField;
            }
            set
            {
                this.endTimeField = value;
                this.RaisePropertyChanged("endTime");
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
}
