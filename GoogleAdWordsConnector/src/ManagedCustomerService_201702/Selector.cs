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
	public class Selector : INotifyPropertyChanged
	{
		private string[] fieldsField;

		private Predicate[] predicatesField;

		private DateRange dateRangeField;

		private OrderBy[] orderingField;

		private Paging pagingField;

		[XmlElement("fields", Order = 0)]
		public string[] fields
		{
			get
			{
				return this.fieldsField;
			}
			set
			{
				this.fieldsField = value;
				this.RaisePropertyChanged("fields");
			}
		}

		[XmlElement("predicates", Order = 1)]
		public Predicate[] predicates
		{
			get
			{
				return this.predicatesField;
			}
			set
			{
				this.predicatesField = value;
				this.RaisePropertyChanged("predicates");
			}
		}

		[XmlElement(Order = 2)]
		public DateRange dateRange
		{
			get
			{
				return this.dateRangeField;
			}
			set
			{
				this.dateRangeField = value;
				this.RaisePropertyChanged("dateRange");
			}
		}

		[XmlElement("ordering", Order = 3)]
		public OrderBy[] ordering
		{
			get
			{
				return this.orderingField;
			}
			set
			{
				this.orderingField = value;
				this.RaisePropertyChanged("ordering");
			}
		}

		[XmlElement(Order = 4)]
		public Paging paging
		{
			get
			{
				return this.pagingField;
			}
			set
			{
				this.pagingField = value;
				this.RaisePropertyChanged("paging");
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
