/*
 * Static selector lists that say, for each kind of text-analysis result, which output columns to
 * fill and how to read each one from a result node. A column is read either by an XPath relative
 * to the node or by a function over the node itself. The lists are shared static state, not built
 * per request.
 */
using System;
using System.Collections.Generic;
using static APIConnectorInterfaces.CONSTS;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace TextAnalyser_RepustateConnector
{
	class SELS
	{
		/// <summary>
		/// The three row-key selectors come first, so the caller's keys travel with each sentiment
		/// row, and status defaults to "OK".
		/// </summary>
		internal static List<Selector> SentimentWithRowKeys = new List<Selector>()
			{
				new SelectorXPath (ReservedParameterNames.rowKey), //is required by all tables
				new SelectorXPath (ReservedParameterNames.rowKey2),
				new SelectorXPath (ReservedParameterNames.rowKey3),
				new SelectorXPath ("status") {DefaultValue="OK" },
				new SelectorXPath ("score"),
			};

		/// <summary>
		/// Both columns come from the node itself rather than a child path: its text becomes the
		/// category, and its element name becomes the entity.
		/// </summary>
		internal static readonly List<Selector> ENTITIES = new List<Selector>()
			{
				new SelectorFunction()
				{
					Name="category",
					GetValue = (n,_) => n.InnerText
				},
				new SelectorFunction()
				{
					Name="entity",
					GetValue = (n,_) => n.Name
				},
			};

		/// <summary>
		/// The XPath "." takes each theme from the matched node's own content.
		/// </summary>
		internal static readonly List<Selector> THEMES = new List<Selector>()
			{
				new SelectorXPath () {Name="theme", Type=eDataType.String, XPath="."},
			};

		internal static readonly List<Selector> CATEGORIES = new List<Selector>()
			{
				new SelectorFunction()
				{
					// Here the element name is the category, the reverse of ENTITIES, where the
					// element name is the entity.
					Name="category",
					GetValue = (n,_) => n.Name
				},
				new SelectorXPath () {Name="chunk", Type=eDataType.String, XPath="chunk"},
				new SelectorXPath () {Name="score", Type=eDataType.Float, XPath="score"},
			};

		internal static readonly List<Selector> SENTIMENT = new List<Selector>()
			{
				new SelectorXPath () {Name="score", Type=eDataType.Float, XPath="score"},
				new SelectorXPath () {Name="status", Type=eDataType.String, XPath="status"},
			};
		internal static readonly List<Selector> SENTIMENTCHUNKED = new List<Selector>()
			{
				new SelectorXPath () {Name="chunk", Type=eDataType.String, XPath="chunk"},
				new SelectorXPath () {Name="score", Type=eDataType.Float, XPath="score"},
			};

		/// <summary>
		/// Frequency is read from the "freq" child and kept as a string, while score is typed as a
		/// float.
		/// </summary>
		internal static readonly List<Selector> SENTIMENTBYTOPIC = new List<Selector>()
			{
				new SelectorXPath () {Name="topic", Type=eDataType.String, XPath="topic"},
				new SelectorXPath () {Name="score", Type=eDataType.Float, XPath="score"},
				new SelectorXPath () {Name="frequency", Type=eDataType.String, XPath="freq"},
			};

		internal static readonly List<Selector> LANGUAGE = new List<Selector>()
			{
				new SelectorXPath () {Name="status", Type=eDataType.String, XPath="status"},
				new SelectorXPath () {Name="language", Type=eDataType.String, XPath="language"},
			};

		internal static readonly List<Selector> PARTOFSPEECH = new List<Selector>()
			{
				new SelectorXPath () {Name="word", Type=eDataType.String, XPath="word"},
				new SelectorXPath () {Name="tag", Type=eDataType.String, XPath="tag"},
			};
	}
}
