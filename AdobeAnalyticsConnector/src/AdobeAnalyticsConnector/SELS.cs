/*
 * Keeps two fixed lists of XPath selectors, each naming the fields to pick out: one for checking a
 * data warehouse request and one for segment records.
 */
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System.Collections.Generic;
using Sels = APIConnectorInterfaces.Tables_and_Data.Sels;

namespace AdobeAnalyticsConnector
{
    class SELS
    {
		/// <summary>
		/// Readonly fixes only the field, not the list, so every caller shares the same mutable
		/// list object.
		/// </summary>
		internal static readonly List<Selector> DataWarehouseCheckRequest = new List<Selector>
		{
            new SelectorXPath("status"),
            new SelectorXPath("message"),
            new SelectorXPath("filesize"),
            new SelectorXPath("data_url")
        };


		internal static readonly List<Selector> Segments = new List<Selector>
		{
			new SelectorXPath("rsid"),
			new SelectorXPath("element_name"),
            new SelectorXPath("id"),
			new SelectorXPath("name"),
            new SelectorXPath("folder"),
            new SelectorXPath("class"),
            new SelectorXPath("suite_enabled"),
            new SelectorXPath("read_only")
		};
	}
}
