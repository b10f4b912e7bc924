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
	public class DateRange : INotifyPropertyChanged
	{
		private string minField;

		private string maxField;

		[XmlElement(Order = 0)]
		public string min
		{
			get
			{
				return this.minField;
			}
			set
			{
				this.minField = value;
				this.RaisePropertyChanged("min");
			}
		}

		[XmlElement(Order = 1)]
		public string max
		{
			get
			{
				return this.maxField;
			}
			set
			{
				this.maxField = value;
				this.RaisePropertyChanged("max");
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
