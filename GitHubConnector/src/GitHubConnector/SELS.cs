/*
 * Defines the column sets that turn XML record nodes into typed table rows, one list for each kind
 * of query: repositories, branches, commits, commit statistics, issues, changed files and rate
 * limits. Most columns are XPath selectors read relative to a single record node. A few are
 * function selectors that compute a value from that node. Every date column shares one format
 * string, and the rate-limit reset column produces its text in that same format, so all date
 * values take one shape.
 */
namespace GitHubConnector
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using APIConnectorInterfaces;
	using APIConnectorInterfaces.Helpers;
	using APIConnectorInterfaces.Tables_and_Data;
	using APIConnectorInterfaces.Tables_and_Data.Rendering;
	using APIConnectorInterfaces.Tables_and_Data.Sels;

	internal class SELS
	{

		#region CONSTS

		/// <summary>
		/// In .NET custom date formats T and Z are not specifiers, so they stand for literal
		/// characters rather than a time zone offset.
		/// </summary>
		private static readonly string GITHUB_DATE = "yyyy-MM-ddTHH:mm:ssZ"; 

		#endregion



		#region SELECTORD

		// Query, Repository
		internal static readonly List<Selector> Repository = new List<Selector>
		{
			new SelectorXPath
			{
				// Each XPath is evaluated against one record node, so a nested path such as
				// owner/login reads the login child of that record's owner element.
				XPath = "full_name",
				Name = "Full_Name",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "owner/login",
				Name = "Owner",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "description",
				Name = "Description",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "private",
				Name = "Is_Private",
				Type = eDataType.BIT,
			},
			new SelectorXPath
			{

				XPath = "created_at",
				Name = "Created",
				Type = eDataType.DAT,
				FormatString = GITHUB_DATE,
			},
			new SelectorXPath
			{

				XPath = "updated_at",
				Name = "Updated",
				Type = eDataType.DAT,
				FormatString = GITHUB_DATE,
			},
			new SelectorXPath
			{

				XPath = "pushed_at",
				Name = "Pushed",
				Type = eDataType.DAT,
				FormatString = GITHUB_DATE,
			},
			new SelectorXPath
			{

				XPath = "forks_count",
				Name = "Forks_Count",
				Type = eDataType.INT,
			},
			new SelectorXPath
			{

				XPath = "size",
				Name = "Size",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "language",
				Name = "Language",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "open_issues_count",
				Name = "Open_Issues_Count",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "permissions/admin",
				Name = "Admin",
				Type = eDataType.BIT,
			},
			new SelectorXPath
			{

				XPath = "permissions/push",
				Name = "Push_Permission",
				Type = eDataType.BIT,
			},
			new SelectorXPath
			{

				XPath = "permissions/pull",
				Name = "Pull_Permission",
				Type = eDataType.BIT,
			},
		};

		// Query, Branch
		internal static readonly List<Selector> Branch = new List<Selector>
		{
			new SelectorXPath
			{
				// A branch row holds only its name and the sha found under the nested commit
				// element.
				XPath = "name",
				Name = "Name",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "commit/sha",
				Name = "SHA",
				Type = eDataType.TEXT,
			}
		};

		// Query, Commits
		internal static readonly List<Selector> Commits = new List<Selector>
		{
			new SelectorXPath
			{
				// Paths under commit/ and the top-level author and committer paths read different
				// elements of the same record. Only the Author_Avatar column is given the image
				// renderer; Committer_Avatar stays plain text.
				XPath = "commit/committer/date",
				Name = "DateTime",
				Type = eDataType.DAT,
				FormatString = GITHUB_DATE,
			},
			new SelectorXPath
			{

				XPath = "sha",
				Name = "SHA",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "commit/author/name",
				Name = "Author",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "author/login",
				Name = "Author_Username",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "author/avatar_url",
				Name = "Author_Avatar",
				Renderer = ImageColumnRenderer.Global,
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "commit/committer/name",
				Name = "Committer",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "committer/login",
				Name = "Committer_Username",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "committer/avatar_url",
				Name = "Committer_Avatar",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "commit/message",
				Name = "Message",
				Type = eDataType.TEXT,
			},
			new SelectorFunction("Parent_SHAs")
			{
				GetValue = GetParentShas,
				Type = eDataType.TEXT,
			}
		};

		// Query, Commits, Stats
		internal static readonly List<Selector> Stats = new List<Selector>
		{
			new SelectorXPath
			{
				// File_Count counts the files/sha nodes, so a file entry without a sha child is
				// not counted; three entries that each have one give 3. The lambda ignores the
				// namespace manager.
				XPath = "stats/additions",
				Name = "File_Additions",
				Type = eDataType.INT,
			},
			new SelectorXPath
			{

				XPath = "stats/deletions",
				Name = "File_Deletions",
				Type = eDataType.TEXT,
			},
			new SelectorFunction("File_Count")
			{
				GetValue = (n, nsm) => n.SelectNodes("files/sha").Count,
				Type = eDataType.INT,
			},
		};

		// Paged
		internal static readonly List<Selector> Issues = new List<Selector>
		{
			new SelectorXPath
			{
				// Issue rows also carry closed_at as the Closed date alongside created and
				// updated.
				XPath = "id",
				Name = "Id",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "number",
				Name = "Number",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "title",
				Name = "Title",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "state",
				Name = "State",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "assignee/login",
				Name = "Assignee",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "comments",
				Name = "Comments",
				Type = eDataType.INT,
			},
			new SelectorXPath
			{

				XPath = "created_at",
				Name = "Created",
				Type = eDataType.DAT,
				FormatString = GITHUB_DATE,
			},
			new SelectorXPath
			{

				XPath = "updated_at",
				Name = "Updated",
				Type = eDataType.DAT,
				FormatString = GITHUB_DATE,
			},
			new SelectorXPath
			{
				XPath = "closed_at",
				Name = "Closed",
				Type = eDataType.DAT,
				FormatString = GITHUB_DATE,
			},
			new SelectorXPath
			{

				XPath = "html_url",
				Name = "Html_Url",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "body",
				Name = "Body",
				Type = eDataType.TEXT,
			},
		};

		// Paged, Files
		internal static readonly List<Selector> FileChanges = new List<Selector>
		{
			new SelectorXPath
			{
				// Each record here is one changed file, with its own addition, deletion and total
				// change counts.
				XPath = "filename",
				Name = "Filename",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "sha",
				Name = "SHA",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "status",
				Name = "Status",
				Type = eDataType.TEXT,
			},
			new SelectorXPath
			{

				XPath = "additions",
				Name = "File_Addition",
				Type = eDataType.INT,
			},
			new SelectorXPath
			{

				XPath = "deletions",
				Name = "File_Deletion",
				Type = eDataType.INT,
			},
			new SelectorXPath
			{

				XPath = "changes",
				Name = "Total_Changes",
				Type = eDataType.INT,
			}
		};

		// Rate_Limit
		internal static readonly List<Selector> RateLimit = new List<Selector>
		{
			new SelectorXPath
			{
				// Reset_Time parses resources/core/reset as a double and passes it to the
				// Unix-time conversion. It then formats the result with GITHUB_DATE, so this DAT
				// column receives text shaped like the other date columns. If the reset element is
				// missing, SelectSingleNode returns null and reading InnerText throws.
				XPath = "resources/core/limit",
				Name = "Limit",
				Type = eDataType.INT,
			},
			new SelectorXPath
			{

				XPath = "resources/core/remaining",
				Name = "Remaining_Limit",
				Type = eDataType.INT,
			},
			new SelectorFunction("Reset_Time")
			{
				GetValue = (n, nsm) => UnixTime.ConvertFromUnixTimeToUtc(Parsing.ParseStandardDouble(n.SelectSingleNode("resources/core/reset").InnerText)).EXT_ToStringInvariant(GITHUB_DATE),
				FormatString = GITHUB_DATE,
				Type = eDataType.DAT,
			}
		};

		/// <summary>
		/// Matches the function-selector signature of node plus namespace manager, which it does
		/// not use. It gathers every parents/sha value in document order and joins them, so two
		/// parents give "first, second".
		/// </summary>
		private static object GetParentShas(XmlNode n, XmlNamespaceManager nsm)
		{
			XmlNodeList parents = n.SelectNodes("parents/sha");
			// The array is sized to the node count so that each parent fills exactly one slot in
			// order.
			var values = new string[parents.Count];

			int i = 0;
			// InnerXml returns markup, so any reserved characters in the value would stay escaped;
			// for plain text it matches InnerText.
			foreach (XmlNode parent in parents)
				values[i++] = parent.InnerXml;

			// With no parent nodes the array is empty and String.Join returns an empty string.
			return String.Join(", ", values);
		}

		#endregion

	}
}
