/*
 * Static selector lists turn Slack channel, private group, user and DM channel XML nodes into
 * named, typed columns. A per-channel selector list does the same for messages. Each XPath
 * selector reads the text of one child path. Each function selector computes its value from the
 * whole node through a delegate that takes the node and a namespace manager. The private helper
 * methods below supply those delegates: Unix-seconds-to-date conversion, member and reaction
 * summaries, and message text and user id chosen by subtype.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using APIConnectorInterfaces;
using static APIConnectorInterfaces.CONSTS;
using APIConnectorInterfaces.Helpers;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Rendering;
using APIConnectorInterfaces.Tables_and_Data.Sels;

namespace SlackConnector
{
	/// <summary>
	/// Holds only static readonly lists and static factory methods, so there is no per-instance
	/// state.
	/// </summary>
	internal class SELS
	{
		#region Static Class object for XPath Selectors
		/// <summary>
		/// Columns for a public channel node. Created is converted from the Unix seconds in the
		/// created child, and User_Ids joins every members child into one comma-separated string.
		/// </summary>
		internal static readonly List<Selector> Channels = new List<Selector>
			{
				new SelectorFunction("Created") {GetValue = BuildConvertUnixToDateFunc("created"), FormatString = FormatStrings.DATE_TIME_FORMAT_STRING, Type = eDataType.DateTime},
				new SelectorXPath { XPath = "id", Name = "Channel_Id", Type = eDataType.String},
				new SelectorXPath { XPath = "name", Name = "Channel_Name", Type = eDataType.String},
				new SelectorFunction("User_Ids") {GetValue = GetCsvListOfMembers, Type = eDataType.String},
				new SelectorXPath { XPath = "creator", Name = "Creator_Id", Type = eDataType.String},
				new SelectorXPath { XPath = "num_members", Name = "Current_Member_Count", Type = eDataType.Int},
				new SelectorXPath { XPath = "purpose/value", Name = "Purpose", Type = eDataType.String},
				new SelectorXPath { XPath = "is_archived", Name = "Is_Archived", Type = eDataType.Bool}
			};

		/// <summary>
		/// Same shape as Channels, but the id column is named Group_Id. It has no member count
		/// column and adds Is_Group.
		/// </summary>
		internal static readonly List<Selector> PrivateGroups = new List<Selector>
			{
				new SelectorFunction("Created") {GetValue = BuildConvertUnixToDateFunc("created"), FormatString = FormatStrings.DATE_TIME_FORMAT_STRING, Type = eDataType.DateTime},
				new SelectorXPath { XPath = "id", Name = "Group_Id", Type = eDataType.String},
				new SelectorXPath { XPath = "name", Name = "Channel_Name", Type = eDataType.String},
				new SelectorFunction("User_Ids") { GetValue = GetCsvListOfMembers, Type = eDataType.String},
				new SelectorXPath { XPath = "creator", Name = "Creator_Id", Type = eDataType.String},
				new SelectorXPath { XPath = "purpose/value", Name = "Purpose", Type = eDataType.String},
				new SelectorXPath { XPath = "is_group", Name = "Is_Group", Type = eDataType.Bool},
				new SelectorXPath { XPath = "is_archived", Name = "Is_Archived", Type = eDataType.Bool}
			};

		/// <summary>
		/// Columns for a user node. Most values come from the nested profile element, and the
		/// 48-pixel image path is shown through the shared image renderer.
		/// </summary>
		internal static readonly List<Selector> AllUsers = new List<Selector>
			{
				new SelectorXPath { XPath = "team_id", Name = "Team_Id", Type = eDataType.String},
				new SelectorXPath { XPath = "id", Name = "User_Id", Type = eDataType.String},
				new SelectorXPath { XPath = "real_name ", Name = "Full_Name", Type = eDataType.String},
				new SelectorXPath { XPath = "profile/real_name ", Name = "Profile_Full_Name", Type = eDataType.String},
				new SelectorXPath { XPath = "profile/image_48", Name = "Profile_Picture", Renderer = ImageColumnRenderer.Global, Type = eDataType.String},
				new SelectorXPath { XPath = "profile/email", Name = "Email", Type = eDataType.String},
				new SelectorXPath { XPath = "profile/title", Name = "Title", Type = eDataType.String},
				new SelectorXPath { XPath = "tz", Name = "Time_Zone", Type = eDataType.String},
				new SelectorXPath { XPath = "is_admin", Name = "Is_Admin", Type = eDataType.Bool},
				new SelectorXPath { XPath = "deleted", Name = "Deleted", Type = eDataType.Bool}
		};

		/// <summary>
		/// Columns for a direct-message channel node. The User column holds the id of the other
		/// participant as given in the user child.
		/// </summary>
		internal static readonly List<Selector> DmChannels = new List<Selector>
			{
				new SelectorXPath { XPath = "id", Name = "Channel_Id", Type = eDataType.String},
				new SelectorXPath { XPath = "is_im", Name = "Is_DM_Channel", Type = eDataType.Bool},
				new SelectorXPath { XPath = "user", Name = "User", Type = eDataType.String},
				new SelectorFunction("Created") {GetValue = BuildConvertUnixToDateFunc("created"), FormatString = FormatStrings.DATE_TIME_FORMAT_STRING, Type = eDataType.DateTime},
				new SelectorXPath { XPath = "is_user_deleted", Name = "Is_User_Deleted", Type = eDataType.Bool}
			};

		#region Element XML elements.

		/// <summary>
		/// Good to read: https://api.slack.com/events/message
		/// </summary>
		public static List<Selector> BuildMessageSels(string channelId)
		{
			// Built per call rather than cached because Id and Thread_Id capture channelId, so
			// each channel gets its own closures. Attachment_Count and File_Count count direct
			// children with those names and give 0 when there are none.
			var ret = new List<Selector>()
			{
				new SelectorFunction("Timestamp") {GetValue = BuildConvertUnixToDateFunc(), FormatString = FormatStrings.DATE_TIME_FORMAT_STRING, Type = eDataType.DateTime},
				new SelectorFunction("Id") {GetValue = CreatesIdFromTsAndChannelId(channelId), Type = eDataType.String},
				new SelectorFunction("User_Id") {GetValue = GetUserId(), Type = eDataType.String},
				new SelectorXPath{XPath = "type", Name = "Type", Type = eDataType.String},
				new SelectorXPath{XPath = "subtype", Name = "Subtype", Type = eDataType.String},
				new SelectorFunction("Message") {GetValue = Messages(), Type = eDataType.String},
				new SelectorFunction("Reactions_By_Users") {GetValue = GetReactionTypeAndUser, Type = eDataType.String},
				new SelectorFunction("Reaction_Count") {GetValue = CountReactions, Type = eDataType.Int},
				new SelectorFunction("Attachment_Count") {GetValue = (n, nsm) => n.SelectNodes("attachments").Count, Type = eDataType.Int},
				new SelectorFunction("File_Count") {GetValue = (n, nsm) => n.SelectNodes("file").Count, Type = eDataType.Int},
				new SelectorFunction("Thread_Id") {GetValue = CreatesIdFromThreadTsAndChannelId(channelId), Type = eDataType.String},
				new SelectorXPath{XPath = "reply_count", Name = "Reply_Count", Type = eDataType.Int},
				new SelectorXPath{XPath = "unread_count", Name = "Unread_Count", Type = eDataType.Int},
				new SelectorXPath{XPath = "subscribed", Name = "Subscribed", Type = eDataType.Bool},
				new SelectorXPath{XPath = "parent_user_id", Name = "Parent_User_Id", Type = eDataType.String},
				new SelectorFunction("Edited_Timestamp") {GetValue = BuildConvertUnixToDateFunc("edited"), FormatString = FormatStrings.DATE_TIME_FORMAT_STRING, Type = eDataType.DateTime},
				new SelectorXPath{XPath = "edited/user", Name = "Edited_User_Id", Type = eDataType.String},

				new SelectorXPath{XPath = "file/id", Name = "File_Id", Type = eDataType.String},
				new SelectorXPath{XPath = "file/name", Name = "File_Name", Type = eDataType.String},
				new SelectorXPath{XPath = "file/title", Name = "File_Title", Type = eDataType.String},
				new SelectorXPath{XPath = "file/filetype", Name = "File_Filetype", Type = eDataType.String},
				new SelectorXPath{XPath = "file/comments_count", Name = "File_Comments_Count", Type = eDataType.Int},
				new SelectorXPath{XPath = "file/user", Name = "File_User", Type = eDataType.String},
				new SelectorXPath{XPath = "file/size", Name = "File_Size", Type = eDataType.Int},
				new SelectorXPath{XPath = "file/url_private_download", Name = "File_Url_Private_Download", Renderer = LinkColumnRenderer.Global, Type = eDataType.String},
				new SelectorXPath{XPath = "is_starred", Name = "Starred", Type = eDataType.Bool}
			};
			return ret;
		}

		/// <summary>
		/// Sums the text of every reactions/count element. For counts 2 and 3 it returns 5, and
		/// with no reactions it returns 0.
		/// </summary>
		private static object CountReactions(XmlNode n, XmlNamespaceManager nsm)
		{
			var contents = from node in n.SelectNodes("reactions/count").Cast<XmlNode>() select node.InnerText;
			// int.Parse uses the current culture and throws if a count is not an integer.
			return contents.Select(str => int.Parse(str)).Sum();
		}

		/// <summary>
		/// For members children U1 and U2 this yields "U1,U2", and with no members it yields an
		/// empty string.
		/// </summary>
		private static object GetCsvListOfMembers(XmlNode n, XmlNamespaceManager nsm)
		{
			var members = n.SelectNodes("members").Cast<XmlNode>().Select(x => x.InnerText).ToArray();
			return string.Join(",", members);
		}

		/// <summary>
		/// Reactions are read from the comment child first, then the file child, and only then from
		/// the message itself, so a file comment reports the comment's reactions. Each reaction
		/// becomes "name|user1,user2", and reactions are separated by a single space, e.g.
		/// "thumbsup|U1,U2 smile|U3".
		/// </summary>
		private static object GetReactionTypeAndUser(XmlNode n, XmlNamespaceManager nsm)
		{
			var r = new List<string>();
			var files = n["file"];
			var comments = n["comment"];
			XmlNodeList reactions;
			if (comments != null)
			{
				reactions = comments.SelectNodes("reactions");
			}
			else if (files != null)
			{
				reactions = files.SelectNodes("reactions");
			}
			else
			{
				reactions = n.SelectNodes("reactions");
			}

			foreach (XmlNode node in reactions)
			{
				if (node != null)
				{
					var sb = new StringBuilder();
					sb.Append(node["name"].InnerText).Append("|");
					var count = 0;
					// count makes sure a comma goes only between user ids, never before the first
					// one.
					foreach (XmlNode child in node.SelectNodes("users"))
					{
						if (count > 0)
						{
							sb.Append(",");
						}
						sb.Append(child.InnerText);
						count++;
					}
					r.Add(sb.ToString());
				}
			}
			return string.Join(" ", r);
		}

		/// <summary>
		/// elementName selects the time source. "edited" reads edited/ts, "created" reads the
		/// created text, and anything else reads the message timestamp. When an edited or created
		/// element is absent, the delegate returns an empty string instead of a date.
		/// </summary>
		private static Func<XmlNode, XmlNamespaceManager, object> BuildConvertUnixToDateFunc(string elementName = "")
		{
			return (n, nsm) =>
			{
				string val = "";
				XmlNode comment = n.SelectSingleNode("comment");
				XmlNode file = n.SelectSingleNode("file");
				XmlNode ts = n.SelectSingleNode("ts");
				XmlElement ele = n[elementName];
				switch (elementName)
				{
					case "edited":
						if (ele != null)
						{
							val = ele.SelectSingleNode("ts").InnerText;
						}
						else
						{
							return "";
						}
						break;

					case "created":
						if (ele != null)
						{
							val = ele.InnerText;
						}
						else
						{
							return "";
						}
						break;

					default:
						// Reached for the default empty elementName used by the Timestamp column.
						// A node with both file and comment children takes the comment's
						// timestamp; any other node uses its ts.
						if (file != null && comment != null)
						{
							val = comment["timestamp"].InnerText;
							if (val == null)
							{
								val = ts.InnerText;
							}
						}
						else
						{
							val = ts.InnerText;
						}
						break;
				}
				// The seconds are parsed as a double, so fractional values such as "1500.25" keep
				// their fraction. They are then converted to UTC and returned as an
				// invariant-culture string in the shared date format, not as a DateTime.
				return MyExtensions.EXT_ToStringInvariant(UnixTime.ConvertFromUnixTimeToUtc(Parsing.ParseStandardDouble(val)), FormatStrings.DATE_TIME_FORMAT_STRING);
			};
		}

		/// <summary>
		/// For the file_comment subtype the text comes from comment/comment, and the
		/// null-conditional chain returns null when either element is missing. For every other
		/// message, including one with no subtype, the text child is used.
		/// </summary>
		private static Func<XmlNode, XmlNamespaceManager, object> Messages()
		{
			return (n, nsm) =>
			{
				var subtype = n.SelectSingleNode("subtype")?.InnerText;

				return subtype == "file_comment"
					? n["comment"]?.SelectSingleNode("comment")?.InnerText
					: n.SelectSingleNode("text").InnerText;
			};
		}

		/// <summary>
		/// The channel id is prefixed so that equal ts values in different channels give distinct
		/// Ids. For channel C1 and ts 1500.0001 the Id is "C1_1500.0001".
		/// </summary>
		private static Func<XmlNode, XmlNamespaceManager, object> CreatesIdFromTsAndChannelId(string channelId)
		{
			return (n, nsm) => string.Format("{0}_{1}", channelId, n.SelectSingleNode("ts").InnerText);
		}

		/// <summary>
		/// Messages that share a thread_ts get the same Thread_Id, in the same channel_ts form as
		/// Id. A message without thread_ts gets an empty string.
		/// </summary>
		private static Func<XmlNode, XmlNamespaceManager, object> CreatesIdFromThreadTsAndChannelId(string channelId)
		{
			return (n, nsm) => { var threadTs = n.SelectSingleNode("thread_ts")?.InnerText;
				return string.IsNullOrEmpty(threadTs) ? "" : string.Format("{0}_{1}", channelId, threadTs); };
		}

		/// <summary>
		/// A file comment is attributed to comment/user, and a bot message to its bot_id. Every
		/// other subtype, and a message with no subtype, uses the user child.
		/// </summary>
		private static Func<XmlNode, XmlNamespaceManager, object> GetUserId()
		{
			return (n, nsm) =>
			{
				var subType = n.SelectSingleNode("subtype");
				if (subType != null)
				{
					switch (subType.InnerText)
					{
						case "file_comment":
							return n.SelectSingleNode("comment/user").InnerText;
						case "bot_message":
							return n.SelectSingleNode("bot_id").InnerText;
						default:
							return n.SelectSingleNode("user").InnerText;
					}
				}
				return n.SelectSingleNode("user").InnerText;

			};
		}
		#endregion Element XML elements

		#endregion Static Class object for XPath Selectors
	}
}
