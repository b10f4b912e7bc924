using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using System.ServiceModel;

namespace GoogleAdWordsConnector.ManagedCustomerService_201702
{
	[GeneratedCode("System.Xml", "4.6.1586.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace = "https://adwords.google.com/api/adwords/cm/v201702")]
	public class OrderBy : INotifyPropertyChanged
	{
		private string fieldField;

		private SortOrder sortOrderField;

		private bool sortOrderFieldSpecified;

		[XmlElement(Order = 0)]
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

		[XmlElement(Order = 1)]
		public SortOrder sortOrder
		{
			get
			{
				return this.sortOrderField;
			}
			set
			{
				this.sortOrderField = value;
				this.RaisePropertyChanged("sortOrder");
			}
		}

		[XmlIgnore]
		public bool sortOrderSpecified
		{
			get
			{
				return this.sortOrderFieldSpecified;
			}
			set
			{
				this.sortOrderFieldSpecified = value;
				this.RaisePropertyChanged("sortOrderSpecified");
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
