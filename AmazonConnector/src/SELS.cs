using System.Collections.Generic;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace AmazonConnector
{
	/// <summary>
	/// Columns of the S3 list answers. The XPaths use the "ns" prefix that
	/// AmazonConnector.GetNameSpaceManager binds to the S3 document namespace.
	/// </summary>
	internal class SELS
	{
		internal const string AWS_DATETIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fffZ";

		/// <summary>
		/// One row per ns:Bucket of ListAllMyBucketsResult.
		/// </summary>
		internal static readonly List<Selector> AWS_ListBuckets = new List<Selector>
		{
			new SelectorXPath { XPath = "ns:Name", Name = "name", Type = eDataType.S },
			new SelectorXPath { XPath = "ns:CreationDate", Name = "creation_date", Type = eDataType.DateTime, FormatString = AWS_DATETIME_FORMAT },
		};

		/// <summary>
		/// One row per ns:Contents of ListBucketResult.
		/// </summary>
		internal static readonly List<Selector> AWS_ListObjects = new List<Selector>
		{
			new SelectorXPath { XPath = "ns:Key", Name = "key", Type = eDataType.S },
			new SelectorXPath { XPath = "ns:LastModified", Name = "last_modified", Type = eDataType.DateTime, FormatString = AWS_DATETIME_FORMAT },
			new SelectorXPath { XPath = "ns:ETag", Name = "etag", Type = eDataType.S },
			new SelectorXPath { XPath = "ns:Size", Name = "size", Type = eDataType.Int64 },
			new SelectorXPath { XPath = "ns:StorageClass", Name = "storage_class", Type = eDataType.S },
			new SelectorXPath { XPath = "ns:Owner/ns:ID", Name = "owner_id", Type = eDataType.S },
			new SelectorXPath { XPath = "ns:Owner/ns:DisplayName", Name = "owner_display_name", Type = eDataType.S },
		};
	}
}
