using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using System.ServiceModel;

namespace GoogleAdWordsConnector.ManagedCustomerService_201702
{
	[GeneratedCode("System.Xml", "4.6.1586.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlInclude(typeof(ManagedCustomerPage)), XmlType(Namespace = "https://adwords.google.com/api/adwords/cm/v201702")]
	public abstract class Page : INotifyPropertyChanged
	{
		private int totalNumEntriesField;

		private bool totalNumEntriesFieldSpecified;

		private string pageTypeField;

		[XmlElement(Order = 0)]
		public int totalNumEntries
		{
			get
			{
				return this.totalNumEntriesField;
			}
			set
			{
				this.totalNumEntriesField = value;
				this.RaisePropertyChanged("totalNumEntries");
			}
		}

		[XmlIgnore]
		public bool totalNumEntriesSpecified
		{
			get
			{
				return this.totalNumEntriesFieldSpecified;
			}
			set
			{
				this.totalNumEntriesFieldSpecified = value;
				this.RaisePropertyChanged("totalNumEntriesSpecified");
			}
		}

		[XmlElement("Page.Type", Order = 1)]
		public string PageType
		{
			get
			{
				return this.pageTypeField;
			}
			set
			{
				this.pageTypeField = value;
				this.RaisePropertyChanged("PageType");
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
