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
	public class Predicate : INotifyPropertyChanged
	{
		private string fieldField;

		private PredicateOperator operatorField;

		private bool operatorFieldSpecified;

		private string[] valuesField;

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
		public PredicateOperator @operator
		{
			get
			{
				return this.operatorField;
			}
			set
			{
				this.operatorField = value;
				this.RaisePropertyChanged("operator");
			}
		}

		[XmlIgnore]
		public bool operatorSpecified
		{
			get
			{
				return this.operatorFieldSpecified;
			}
			set
			{
				this.operatorFieldSpecified = value;
				this.RaisePropertyChanged("operatorSpecified");
			}
		}

		[XmlElement("values", Order = 2)]
		public string[] values
		{
			get
			{
				return this.valuesField;
			}
			set
			{
				this.valuesField = value;
				this.RaisePropertyChanged("values");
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
