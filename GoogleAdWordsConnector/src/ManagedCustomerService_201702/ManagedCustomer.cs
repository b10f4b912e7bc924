using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using System.ServiceModel;

namespace GoogleAdWordsConnector.ManagedCustomerService_201702
{
	[GeneratedCode("System.Xml", "4.6.1586.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace = "https://adwords.google.com/api/adwords/mcm/v201702")]
	public class ManagedCustomer : INotifyPropertyChanged
	{
		private string nameField;

		private long customerIdField;

		private bool customerIdFieldSpecified;

		private bool canManageClientsField;

		private bool canManageClientsFieldSpecified;

		private string currencyCodeField;

		private string dateTimeZoneField;

		private bool testAccountField;

		private bool testAccountFieldSpecified;

		private AccountLabel[] accountLabelsField;

		private bool excludeHiddenAccountsField;

		private bool excludeHiddenAccountsFieldSpecified;

		[XmlElement(Order = 0)]
		public string name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
				this.RaisePropertyChanged("name");
			}
		}

		[XmlElement(Order = 1)]
		public long customerId
		{
			get
			{
				return this.customerIdField;
			}
			set
			{
				this.customerIdField = value;
				this.RaisePropertyChanged("customerId");
			}
		}

		[XmlIgnore]
		public bool customerIdSpecified
		{
			get
			{
				return this.customerIdFieldSpecified;
			}
			set
			{
				this.customerIdFieldSpecified = value;
				this.RaisePropertyChanged("customerIdSpecified");
			}
		}

		[XmlElement(Order = 2)]
		public bool canManageClients
		{
			get
			{
				return this.canManageClientsField;
			}
			set
			{
				this.canManageClientsField = value;
				this.RaisePropertyChanged("canManageClients");
			}
		}

		[XmlIgnore]
		public bool canManageClientsSpecified
		{
			get
			{
				return this.canManageClientsFieldSpecified;
			}
			set
			{
				this.canManageClientsFieldSpecified = value;
				this.RaisePropertyChanged("canManageClientsSpecified");
			}
		}

		[XmlElement(Order = 3)]
		public string currencyCode
		{
			get
			{
				return this.currencyCodeField;
			}
			set
			{
				this.currencyCodeField = value;
				this.RaisePropertyChanged("currencyCode");
			}
		}

		[XmlElement(Order = 4)]
		public string dateTimeZone
		{
			get
			{
				return this.dateTimeZoneField;
			}
			set
			{
				this.dateTimeZoneField = value;
				this.RaisePropertyChanged("dateTimeZone");
			}
		}

		[XmlElement(Order = 5)]
		public bool testAccount
		{
			get
			{
				return this.testAccountField;
			}
			set
			{
				this.testAccountField = value;
				this.RaisePropertyChanged("testAccount");
			}
		}

		[XmlIgnore]
		public bool testAccountSpecified
		{
			get
			{
				return this.testAccountFieldSpecified;
			}
			set
			{
				this.testAccountFieldSpecified = value;
				this.RaisePropertyChanged("testAccountSpecified");
			}
		}

		[XmlElement("accountLabels", Order = 6)]
		public AccountLabel[] accountLabels
		{
			get
			{
				return this.accountLabelsField;
			}
			set
			{
				this.accountLabelsField = value;
				this.RaisePropertyChanged("accountLabels");
			}
		}

		[XmlElement(Order = 7)]
		public bool excludeHiddenAccounts
		{
			get
			{
				return this.excludeHiddenAccountsField;
			}
			set
			{
				this.excludeHiddenAccountsField = value;
				this.RaisePropertyChanged("excludeHiddenAccounts");
			}
		}

		[XmlIgnore]
		public bool excludeHiddenAccountsSpecified
		{
			get
			{
				return this.excludeHiddenAccountsFieldSpecified;
			}
			set
			{
				this.excludeHiddenAccountsFieldSpecified = value;
				this.RaisePropertyChanged("excludeHiddenAccountsSpecified");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
