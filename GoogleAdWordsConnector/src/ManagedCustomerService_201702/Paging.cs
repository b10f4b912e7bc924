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
	public class Paging : INotifyPropertyChanged
	{
		private int startIndexField;

		private bool startIndexFieldSpecified;

		private int numberResultsField;

		private bool numberResultsFieldSpecified;

		[XmlElement(Order = 0)]
		public int startIndex
		{
			get
			{
				return this.startIndexField;
			}
			set
			{
				this.startIndexField = value;
				this.RaisePropertyChanged("startIndex");
			}
		}

		[XmlIgnore]
		public bool startIndexSpecified
		{
			get
			{
				return this.startIndexFieldSpecified;
			}
			set
			{
				this.startIndexFieldSpecified = value;
				this.RaisePropertyChanged("startIndexSpecified");
			}
		}

		[XmlElement(Order = 1)]
		public int numberResults
		{
			get
			{
				return this.numberResultsField;
			}
			set
			{
				this.numberResultsField = value;
				this.RaisePropertyChanged("numberResults");
			}
		}

		[XmlIgnore]
		public bool numberResultsSpecified
		{
			get
			{
				return this.numberResultsFieldSpecified;
			}
			set
			{
				this.numberResultsFieldSpecified = value;
				this.RaisePropertyChanged("numberResultsSpecified");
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
