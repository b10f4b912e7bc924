/*
 * Exposes Box's version 2.0 REST API to a host as named tables. PopulateTableSet builds the OAuth2
 * helper and every parameter, then registers each table with its required and optional parameters.
 * onRequestTable validates a request, copies current parameter values into an Inputs object and
 * dispatches on the table name. Most tables fetch JSON with the refresh token, convert it to XML
 * and map it to DataTables through selector lists, in one call or page by page. Raw tables return
 * text, bytes or XML, and DownloadFile writes bytes to disk. PopulateTableSet must run first,
 * since it assigns _httpAPI and every parameter field.
 */
using APIConnectorInterfaces;
using APIConnectorInterfaces.Dummy_Implementations;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Interfaces;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;
using APIConnectorInterfaces.Tables_and_Data.Parameters.Tables;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;
using APIConnectorInterfaces.Tables_and_Data.Sels;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;

namespace BoxConnector
{
    /// <summary>
    /// Parameter objects and the HTTP helper are instance fields reused by every request, while the
    /// values for one request travel in an Inputs object built in onRequestTable.
    /// </summary>
    internal class BoxConnector : APIConnectorBase
    {
        /// <summary>
        /// Optional folder parameter used by ListFilesAndFolders and FolderInfo; it defaults to "0"
        /// and must be numeric and at most 50 characters.
        /// </summary>
        private ParameterSimple pFolderId;

        public override string Name
        {
            get
            {
                return "Garvovex Box Connector";
            }
        }

        public override string HelpUrl
        {
            get
            {
                return APIConnectorBase.ConvertHelpIdToURL("helpid:Box_connector");
            }
        }

        public override string APIVersion
        {
            get
            {
                // Matches the version segment in ROOT_URL and in the literal request URLs below.
                return "2.0";
            }
        }

        protected override void PopulateTableSet(TableSet ts)
        {
            // Both start empty and are overwritten by whichever branch runs.
            string clientSecret = "";
            string clientID = "";
            // When the host supplies external XML configuration, credentials come from its
            // ClientID and ClientSecret child elements; otherwise built-in encrypted values are
            // decrypted with the host's encryptor.
            XmlElement externalConfig = this.HostServices.Environment.ExternalConfig;
            if (externalConfig == null)
            {
                clientID = this.HostServices.Encryptor.Decrypt("ENCRYPTED_CLIENT_ID_PLACEHOLDER");
                clientSecret = this.HostServices.Encryptor.Decrypt("ENCRYPTED_CLIENT_SECRET_PLACEHOLDER");
            }
            else
            {
                // The null-conditional leaves clientID or clientSecret null, not empty, when that
                // element is absent, and the null is passed on to BoxOAuth2.
                clientID = externalConfig["ClientID"]?.InnerText;
                clientSecret = externalConfig["ClientSecret"]?.InnerText;
            }
            // Order matters: the OAuth2 implementation must exist before the HTTP helper and token
            // parameter that wrap it, and all three are shared by every table.
            this._oauth2Implementation = new BoxOAuth2(this.HostServices.APICallTracker, clientID, clientSecret);
            this._httpAPI = this.HostServices.GetOAuth2WithRefreshTokenAPIHelper(this._oauth2Implementation);
            this._pOauthToken = new ParameterOAuth2Token(this._oauth2Implementation);
            this.pFolderId = new ParameterSimple("folderId")
            {
                Label = "Folder ID",
                ParameterMode = eInputParameterMode.ADDITIONAL,
                Type = eInputParameterType.NORMAL,
                Notes = "The folder ID. The root folder of a Box account is always represented by the id '0'.",
                DefaultValue = "0"
            };
            // Same 50-character, numeric rules as pFolderId, so a non-numeric ID fails validation
            // before any request is sent.
            this.pFolderId.AddValidationRule(new LengthValidationRule(50));
            this.pFolderId.AddValidationRule(new NumericValidationRule());
            // Shares the first constructor argument "folderId" with pFolderId but has its own
            // second argument, has no default, and is required only by Collaborations.
            this.pCollaborationFolderId = new ParameterSimple("folderId", "collaborationFolderId")
            {
                Label = "Folder ID",
                ParameterMode = eInputParameterMode.ADDITIONAL,
                Type = eInputParameterType.NORMAL,
                Notes = "Not available on the root folder."
            };
            this.pCollaborationFolderId.AddValidationRule(new LengthValidationRule(50));
            this.pCollaborationFolderId.AddValidationRule(new NumericValidationRule());
            this.pFileId = new ParameterSimple("fileId")
            {
                Label = "File ID",
                ParameterMode = eInputParameterMode.ADDITIONAL,
                Type = eInputParameterType.NORMAL,
                Notes = "The file ID."
            };
            this.pFileId.AddValidationRule(new LengthValidationRule(50));
            this.pFileId.AddValidationRule(new NumericValidationRule());
            // No validation rules here; DownloadFile checks the path against the host's permission
            // checker when the request runs.
            this.pLocalPath = new ParameterSimple("localPath")
            {
                Label = "Local path",
                ParameterMode = eInputParameterMode.ADDITIONAL,
                Type = eInputParameterType.NORMAL,
                Notes = "The local file path (including filename and extension)."
            };
            this.pQuery = new ParameterSimple("query")
            {
                Label = "Query",
                ParameterMode = eInputParameterMode.ADDITIONAL,
                Type = eInputParameterType.NORMAL,
                Notes = "The string to search for; can be matched against item names, descriptions, text content of a file, and other fields of the different item types."
            };
            // The empty default leaves the value unset, so onRequestTable substitutes 1; -1 is the
            // lowest accepted value and means unlimited depth.
            this.pRecurseDepth = new ParameterSimple("recurseDepth")
            {
                Label = "Recurse Depth",
                ParameterMode = eInputParameterMode.ADDITIONAL,
                Type = eInputParameterType.INTEGER_NUMBER,
                DefaultValue = "",
                Minimum = -1,
                Notes = "Recursively search subdirectories up to this depth. Set to -1 to go all the way the bottom."
            };
            // Passed unchanged as the file_extensions query value of Search.
            this.pFileExtensions = new ParameterSimple("fileExtensions")
            {
                Label = "File extensions",
                ParameterMode = eInputParameterMode.ADDITIONAL,
                Type = eInputParameterType.NORMAL,
                Notes = "Limit searches to specific file extensions like pdf,png,doc. Requires one or a set of comma delimited file extensions."
            };
            // Normalised by TidyCommaSeparatedList before being sent as event_type.
            this.pEEType = new ParameterSimple("EEType")
            {
                Label = "Event type(s)",
                ParameterMode = eInputParameterMode.ADDITIONAL,
                Type = eInputParameterType.NORMAL,
                Notes = "A comma-separated list of event types to filter by. Please see the help page for valid values."
            };
            // Both date bounds are converted to RFC 3339 strings before being added to the
            // enterprise events query.
            this.pEECreatedAfter = new ParameterSimple("EECreatedAfter")
            {
                Label = "Created after",
                ParameterMode = eInputParameterMode.ADDITIONAL,
                Type = eInputParameterType.DATE,
                Notes = "A lower bound on the timestamp of the events returned."
            };
            this.pEECreatedBefore = new ParameterSimple("EECreatedBefore")
            {
                Label = "Created before",
                ParameterMode = eInputParameterMode.ADDITIONAL,
                Type = eInputParameterType.DATE,
                Notes = "An upper bound on the timestamp of the events returned."
            };
            // The note is built from ROOT_URL, so the prefix it tells users to omit is the one
            // CustomRequest strips and re-adds.
            this.pCustomRequestUrl = new ParameterSimple("customRequestUrl")
            {
                Label = "Custom request URL",
                ParameterMode = eInputParameterMode.ADDITIONAL,
                Type = eInputParameterType.NORMAL,
                Notes = string.Format("This will make a HTTP GET request - you should only enter the part after {0} e.g. events?stream_type=admin_logs&limit=500", BoxConnector.ROOT_URL)
            };
            // The connection check reads the authenticated column, expects "true", and takes
            // failure text from error_message; WriteAuthCheckTable writes exactly these two
            // columns.
            ts.AddTableDefinition("CanAuthenticate").SetIsConnectionCheckTable("authenticated", "true", "error_message").AsRequired(new ParameterBase[]
            {
                this._pOauthToken
            }).SetNotes(CONSTS.BUILD_CAN_AUTH_DESCRIPTION(this.GetRevokeAccessURL()));
            // Requiring the token parameter puts this table under the missing-token check in
            // onRequestTable, even though its handler reads only a stored setting.
            ts.AddTableDefinition("GetEncryptedRefreshToken").AsRequired(new ParameterBase[]
            {
                this._pOauthToken
            }).SetNotes("Get the encrypted refresh token.");
            // Both parameters are optional: folderId falls back to the root "0" and recurseDepth
            // to 1.
            ts.AddTableDefinition("ListFilesAndFolders").AsRequired(new ParameterBase[]
            {
                this._pOauthToken
            }).AsOptional(new ParameterBase[]
            {
                this.pFolderId,
                this.pRecurseDepth
            }).SetNotes("Retrieves the files and/or folders contained within this folder without any other metadata about the folder.");
            ts.AddTableDefinition("FolderInfo").AsRequired(new ParameterBase[]
            {
                this._pOauthToken
            }).AsOptional(new ParameterBase[]
            {
                this.pFolderId
            }).SetNotes("Retrieves the full metadata about a folder, including information about when it was last updated as well as the files and folders contained in it. The root folder of a Box account is always represented by the id '0'.");
            // The collaboration folder ID is required here, unlike the optional folder ID of the
            // folder tables.
            ts.AddTableDefinition("Collaborations").AsRequired(new ParameterBase[]
            {
                this._pOauthToken,
                this.pCollaborationFolderId
            }).SetNotes("Collaborations are Box's equivalent of access control lists. They can be used to set and apply permissions for users or groups to folders. Collaborations are not available on the root folder.");
            ts.AddTableDefinition("FileInfo").AsRequired(new ParameterBase[]
            {
                this._pOauthToken,
                this.pFileId
            }).SetNotes("Used to retrieve the metadata about a file.");
            ts.AddTableDefinition("FileVersions").AsRequired(new ParameterBase[]
            {
                this._pOauthToken,
                this.pFileId
            }).SetNotes("If there are previous versions of this file, this method can be used to retrieve metadata about the older versions. Versions are only available for enterprise accounts.");
            ts.AddTableDefinition("FileComments").AsRequired(new ParameterBase[]
            {
                this._pOauthToken,
                this.pFileId
            }).SetNotes("Comments are messages generated by Box users. Each message is tied to a specific file.");
            ts.AddTableDefinition("FileTasks").AsRequired(new ParameterBase[]
            {
                this._pOauthToken,
                this.pFileId
            }).SetNotes("Tasks enabled file-centric workflows in Box. User can create tasks on files and assign them to collaborators on Box.");
            // Marked raw, so onRequestTable answers with WriteRAW rather than DataTable rows; the
            // binary variant below uses the same content URL.
            ts.AddTableDefinition("GetRawFileAsText").AsRequired(new ParameterBase[]
            {
                this._pOauthToken,
                this.pFileId
            }).SetIsRaw(TableDefinition.eRawDataType.TEXT).SetNotes("Returns the raw contents of a file as text.");
            ts.AddTableDefinition("GetRawFileAsBinary").AsRequired(new ParameterBase[]
            {
                this._pOauthToken,
                this.pFileId
            }).SetIsRaw(TableDefinition.eRawDataType.BINARY).SetNotes("Returns the raw contents of a file.");
            // Needs a local path as well as the file ID, and reports the outcome as a status row
            // instead of file data.
            ts.AddTableDefinition("DownloadFile").AsRequired(new ParameterBase[]
            {
                this._pOauthToken,
                this.pFileId,
                this.pLocalPath
            }).AddSpecialTableRequirements(new eSpecialTableRequirement[]
            {
                eSpecialTableRequirement.ONLY_GET_NEIGHBOURING_JOINED_TABLES_IF_FETCH_SINGLE
            }).SetNotes("Downloads a file to the specified local path.");
            ts.AddTableDefinition("UserEvents").AsRequired(new ParameterBase[]
            {
                this._pOauthToken
            }).SetNotes("Use this to get events for a given user.");
            // The three filters are optional; absent values still pass through Param.Get with the
            // remaining query parameters.
            ts.AddTableDefinition("EnterpriseEvents").AsRequired(new ParameterBase[]
            {
                this._pOauthToken
            }).AsOptional(new ParameterBase[]
            {
                this.pEEType,
                this.pEECreatedAfter,
                this.pEECreatedBefore
            }).SetNotes("Use this to get up to a year's events for all users in an enterprise. Note this will only work with an auth token from an enterprise admin account.");
            // Query text is required, while extensions only narrow the search.
            ts.AddTableDefinition("Search").AsRequired(new ParameterBase[]
            {
                this._pOauthToken,
                this.pQuery
            }).AsOptional(new ParameterBase[]
            {
                this.pFileExtensions
            }).SetNotes("A way of finding items that are accessible by a single user.");
            ts.AddTableDefinition("Users").AsRequired(new ParameterBase[]
            {
                this._pOauthToken
            }).SetNotes("Returns a list of all users. Users are only available for enterprise accounts.");
            ts.AddTableDefinition("Groups").AsRequired(new ParameterBase[]
            {
                this._pOauthToken
            }).SetNotes("Retrieves all of the groups for the authenticated user. Groups are only available for enterprise accounts.");
            ts.AddTableDefinition("Trash").AsRequired(new ParameterBase[]
            {
                this._pOauthToken
            }).SetNotes("Retrieves the files and/or folders that have been moved to the trash.");
            // Raw XML output: the JSON reply is converted and returned whole, without selectors.
            ts.AddTableDefinition("CustomRequest").AsRequired(new ParameterBase[]
            {
                this._pOauthToken,
                this.pCustomRequestUrl
            }).SetIsRaw(TableDefinition.eRawDataType.XML).SetNotes("See <a href='https://developers.box.com/docs-overview/' target='_blank'>API docs</a> to construct a custom request. Returns the results as XML.");
        }

        /// <summary>
        /// Validates the request, copies parameter values into an Inputs object, enforces the token
        /// check, then routes on the table name to a URL and a writer method. Each handled case
        /// returns; names not in the switch reach the unsupported-table exception at the end.
        /// </summary>
        public override void onRequestTable(RequestPackage r)
        {

            // Filled inside the validation callback, so the rest of this method reads this
            // per-request object rather than the shared parameter fields.
            BoxConnector.Inputs inputs = new BoxConnector.Inputs();
            this.tableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe(r, delegate
            {
                inputs.folderId = this.pFolderId.CurrentValue;
                inputs.fileId = this.pFileId.CurrentValue;
                inputs.localPath = this.pLocalPath.CurrentValue;
                inputs.query = this.pQuery.CurrentValue;
                inputs.fileExtensions = this.pFileExtensions.CurrentValue;
                inputs.refresh_token = this._pOauthToken.refresh_token;
                inputs.recurseDepth = this.pRecurseDepth.CurrentValueAsInt();
                inputs.eeType = this.pEEType.CurrentValue;
                inputs.eeCreatedAfter = this.pEECreatedAfter.CurrentValueAsDate();
                inputs.eeCreatedBefore = this.pEECreatedBefore.CurrentValueAsDate();
                inputs.urlPartAfterRootUrl = this.pCustomRequestUrl.CurrentValue;
                inputs.collaborationFolderId = this.pCollaborationFolderId.CurrentValue;
                // An unset recurse depth becomes 1, which lists only the starting folder, as
                // traced at the recursion check below.
                if (!inputs.recurseDepth.HasValue)
                {
                    inputs.recurseDepth = new int?(1);
                }
            });
            // A missing token shows a balloon for any table that takes the token parameter;
            // CanAuthenticate then continues and reports "false", while every other such table
            // throws.
            if (string.IsNullOrEmpty(inputs.refresh_token) && this.tableSet.ContainsTableAndParameter(r.TableName, this._pOauthToken))
            {
                base.HostServices.AttemptToShowUserBalloon(this.Name + " not authenticated.");
                if (!r.TableName.EXT_AreSameLetters("CanAuthenticate", true))
                {
                    throw new APIConnectorException(string.Format("No refresh_token found for {0}", this.Name), this, null);
                }
            }
            // Table names are matched exactly here, while the CanAuthenticate test above uses
            // EXT_AreSameLetters.
            string text = r.TableName;
            switch (text)
            {
                case "CanAuthenticate":
                    this.WriteAuthCheckTable(r, inputs.refresh_token);
                    return;
                case "GetEncryptedRefreshToken":
                    // The using block disposes the one-row table after it is written.
                    using (DataTable encryptedRefreshTokenTable = this.GetEncryptedRefreshTokenTable())
                    {
                        r.WriteSingle(encryptedRefreshTokenTable);
                        return;
                    }
                case "ListFilesAndFolders":
                    {
                        // Asks Box for only these item fields and up to MaxGeneralLimit items per
                        // page; WriteLoopedTable appends this string to each page URL.
                        string fields = string.Format("fields=id,type,name,sequence_id,etag,tags&limit={0}", BoxConnector.MaxGeneralLimit);
                        // Lists one folder through paged calls and writes each page, returning the
                        // (id, name) pairs of its subfolders and adding path and parentFolderId
                        // columns to every row. Page progress goes to a DummyProgress, leaving
                        // r.Progress for the folder count that rec sets, while cancellation still
                        // reads r.Progress.
                        Func<string, string, IEnumerable<Tuple<string, string>>> writeFilesAndFoldersAndGetSubFolders = delegate (string folderId, string folderName)
                        {
                            List<Tuple<string, string>> ids = new List<Tuple<string, string>>();
                            string url = "https://api.box.com/2.0/folders/" + folderId + "/items";
                            this.WriteLoopedTable(url, r, inputs, SELS.Box_folderItems, fields, delegate (DataTable dt)
                            {
                                foreach (object obj in dt.Rows)
                                {
                                    DataRow dataRow = (DataRow)obj;
                                    // Subfolders are collected before the extra columns are added,
                                    // reading the id, name and type columns produced by
                                    // SELS.Box_folderItems.
                                    if (dataRow["type"].ToString() == "folder")
                                    {
                                        ids.Add(new Tuple<string, string>(dataRow["id"].ToString(), dataRow["name"].ToString()));
                                    }
                                }
                                // path holds the slash-joined names of the folders between the
                                // starting folder and this one, so rows of the starting folder get
                                // an empty path.
                                dt.Columns.Add("path");
                                dt.Columns.Add("parentFolderId");
                                base.DataHelper.SetAllRowValues(dt, "path", folderName);
                                base.DataHelper.SetAllRowValues(dt, "parentFolderId", folderId);
                            }, new DummyProgress(), () => r.Progress.Cancelled);
                            return ids;
                        };
                        // Declared as null first so the anonymous method below can call itself
                        // through this variable.
                        Action<string, string, List<string>> rec = null;
                        int depth = 0;
                        int totalRetrieved = 0;
                        // Depth-first walk: depth counts the current nesting level and path is one
                        // shared list of folder names, pushed before each recursive call and
                        // popped after it.
                        rec = delegate (string folderId, string folderName, List<string> path)
                        {
                            depth++;
                            string arg = string.Join("/", path.ToArray());
                            IEnumerable<Tuple<string, string>> enumerable = writeFilesAndFoldersAndGetSubFolders(folderId, arg);
                            // Counts subfolders found so far, so the progress message does not
                            // include the starting folder itself.
                            totalRetrieved += enumerable.Count<Tuple<string, string>>();
                            r.Progress.Set(0, 0, "Searched " + totalRetrieved + " folders.");
                            // The starting folder runs at depth 1. With recurseDepth 1 (or 0), 1 <
                            // 1 is false and only the starting folder is listed; with 2 its direct
                            // subfolders are listed too, at depth 2; -1 recurses until no
                            // subfolders remain.
                            if (inputs.recurseDepth == -1 || depth < inputs.recurseDepth)
                            {
                                foreach (Tuple<string, string> tuple in enumerable)
                                {
                                    // Cancellation is checked before each subfolder, so a
                                    // cancelled walk stops without starting further listings.
                                    if (r.Progress.Cancelled)
                                    {
                                        return;
                                    }
                                    // Push the child's name, recurse, then pop, so path is back to
                                    // this folder's chain for the next sibling.
                                    path.Add(tuple.Item2);
                                    rec(tuple.Item1, tuple.Item2, path);
                                    path.RemoveAt(path.Count - 1);
                                }
                            }
                            depth--;
                        };
                        // Starts from the requested folder with an empty path.
                        rec(inputs.folderId, "", new List<string>());
                        return;
                    }
                case "FolderInfo":
                    {
                        // A single call; selecting "/DATA" makes the whole converted response into
                        // one row.
                        string url2 = "https://api.box.com/2.0/folders/" + inputs.folderId;
                        this.WriteTable(url2, r, inputs, SELS.Box_folderInfo, "/DATA");
                        return;
                    }
                case "Collaborations":
                    {
                        string startUrl = "https://api.box.com/2.0/folders/" + inputs.collaborationFolderId + "/collaborations";
                        // No field list or hook, so WriteLoopedTable falls back to r.Progress and
                        // its own cancellation check.
                        this.WriteLoopedTable(startUrl, r, inputs, SELS.Box_folderCollaborations, null, null, null, null);
                        return;
                    }
                case "FileInfo":
                    {
                        string url3 = "https://api.box.com/2.0/files/" + inputs.fileId;
                        this.WriteTable(url3, r, inputs, SELS.Box_fileInfo, "/DATA");
                        return;
                    }
                case "FileVersions":
                    {
                        string startUrl2 = "https://api.box.com/2.0/files/" + inputs.fileId + "/versions";
                        this.WriteLoopedTable(startUrl2, r, inputs, SELS.Box_fileVersions, null, null, null, null);
                        return;
                    }
                case "FileComments":
                    {
                        string startUrl3 = "https://api.box.com/2.0/files/" + inputs.fileId + "/comments";
                        this.WriteLoopedTable(startUrl3, r, inputs, SELS.Box_fileComments, null, null, null, null);
                        return;
                    }
                case "FileTasks":
                    {
                        string startUrl4 = "https://api.box.com/2.0/files/" + inputs.fileId + "/tasks";
                        this.WriteLoopedTable(startUrl4, r, inputs, SELS.Box_fileTasks, null, null, null, null);
                        return;
                    }
                case "GetRawFileAsText":
                    {
                        string url4 = "https://api.box.com/2.0/files/" + inputs.fileId + "/content";
                        this.WriteRawTableAsText(url4, r, inputs);
                        return;
                    }
                case "GetRawFileAsBinary":
                    {
                        string url5 = "https://api.box.com/2.0/files/" + inputs.fileId + "/content";
                        this.WriteRawTableAsBinary(url5, r, inputs);
                        return;
                    }
                case "DownloadFile":
                    {
                        string url6 = "https://api.box.com/2.0/files/" + inputs.fileId + "/content";
                        this.DownloadFile(url6, r, inputs, inputs.localPath);
                        return;
                    }
                case "UserEvents":
                    {
                        // The user event stream pages by stream position rather than offset, so it
                        // uses WriteLoopedEventTable.
                        string startUrl5 = string.Format("https://api.box.com/2.0/events?limit={0}", BoxConnector.MaxUserEventsLimit);
                        this.WriteLoopedEventTable(startUrl5, r, inputs, SELS.Box_userEvents);
                        return;
                    }
                case "EnterpriseEvents":
                    {
                        // stream_type=admin_logs selects the enterprise stream; the event types
                        // are normalised by TidyCommaSeparatedList and the optional dates become
                        // RFC 3339 strings before Param.Get assembles the query string.
                        string arg2 = Param.Get(new Param[]
                        {
                        new Param("stream_type", "admin_logs", true),
                        new Param("limit", BoxConnector.MaxEnterpriseEventsLimit),
                        new Param("event_type", BoxConnector.TidyCommaSeparatedList(inputs.eeType), true),
                        new Param("created_after", ConnectorHelpers.ToRFC3339DateTime(inputs.eeCreatedAfter), true),
                        new Param("created_before", ConnectorHelpers.ToRFC3339DateTime(inputs.eeCreatedBefore), true)
                        });
                        string startUrl6 = "https://api.box.com/2.0/events" + arg2;
                        this.WriteLoopedEventTable(startUrl6, r, inputs, SELS.Box_enterpriseEvents);
                        return;
                    }
                case "Search":
                    {
                        // Search pages by offset like the other listings, with MaxSearchLimit
                        // items per page.
                        string arg3 = Param.Get(new Param[]
                        {
                        new Param("query", inputs.query, true),
                        new Param("file_extensions", inputs.fileExtensions, true),
                        new Param("limit", BoxConnector.MaxSearchLimit)
                        });
                        string startUrl7 = "https://api.box.com/2.0/search" + arg3;
                        this.WriteLoopedTable(startUrl7, r, inputs, SELS.Box_searchResults, null, null, null, null);
                        return;
                    }
                case "Users":
                    {
                        string startUrl8 = string.Format("https://api.box.com/2.0/users?limit={0}", BoxConnector.MaxGeneralLimit);
                        this.WriteLoopedTable(startUrl8, r, inputs, SELS.Box_users, null, null, null, null);
                        return;
                    }
                case "Groups":
                    {
                        // No limit parameter is sent for groups, unlike users and trash.
                        string startUrl9 = "https://api.box.com/2.0/groups";
                        this.WriteLoopedTable(startUrl9, r, inputs, SELS.Box_groups, null, null, null, null);
                        return;
                    }
                case "Trash":
                    {
                        string startUrl10 = string.Format("https://api.box.com/2.0/folders/trash/items?limit={0}", BoxConnector.MaxGeneralLimit);
                        this.WriteLoopedTable(startUrl10, r, inputs, SELS.Box_trashItems, null, null, null, null);
                        return;
                    }
                case "CustomRequest":
                    if (inputs.urlPartAfterRootUrl.StartsWith(BoxConnector.ROOT_URL, true, null))
                    {
                        inputs.urlPartAfterRootUrl = inputs.urlPartAfterRootUrl.Substring(BoxConnector.ROOT_URL.Length, inputs.urlPartAfterRootUrl.Length - BoxConnector.ROOT_URL.Length);
                    }
                    this.WriteRawTableAsXml(string.Format("{0}{1}", BoxConnector.ROOT_URL, inputs.urlPartAfterRootUrl), r, inputs);
                    return;
            }
            // Reached only for names no case handles.
            throw new APIConnectorUnsupportedTableException(this, r.TableName, null);
        }

        /// <summary>
        /// Writes one row with authenticated and error_message. It gives "false" when no token is
        /// held, "true" when the helper returns a non-empty access token, and "false" with a
        /// message when the token is empty or the call throws.
        /// </summary>
        private void WriteAuthCheckTable(RequestPackage r, string refresh_token)
        {
            using (DataTable dataTable = new DataTable())
            {
                dataTable.Columns.Add("authenticated");
                dataTable.Columns.Add("error_message");
                if (string.IsNullOrEmpty(refresh_token))
                {
                    dataTable.Rows.Add(new object[]
                    {
                        "false",
                        "No refresh_token found."
                    });
                }
                else
                {
                    try
                    {
                        // Exchanging the refresh token for a current access token is the whole
                        // test; no Box endpoint is called here.
                        if (!string.IsNullOrEmpty(this._httpAPI.GetCurrentToken(refresh_token, false).AccessToken))
                        {
                            dataTable.Rows.Add(new object[]
                            {
                                "true",
                                "NA"
                            });
                        }
                        else
                        {
                            dataTable.Rows.Add(new object[]
                            {
                                "false",
                                "Can't retrieve token for refresh_token"
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        string text = ex.Message;
                        // When a web exception is found in the error, its summary is appended to
                        // the message, so the row shows the HTTP details and not just the
                        // exception text.
                        WebExceptionDetails webExceptionDetails = WebExceptionDetails.FindAndParseWebException(ex);
                        if (webExceptionDetails != null)
                        {
                            text = text + ", " + webExceptionDetails.GetAsSummaryString(", ", false);
                        }
                        dataTable.Rows.Add(new object[]
                        {
                            "false",
                            text
                        });
                    }
                }
                // Exactly one row is written whatever the outcome, because failures are caught
                // above.
                r.WriteSingle(dataTable);
            }
        }

        /// <summary>
        /// Returns a one-row table holding the stored encrypted refresh token, or an empty string
        /// when no such setting exists; the caller owns and disposes the table.
        /// </summary>
        private DataTable GetEncryptedRefreshTokenTable()
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("encrypted_refresh_token");
            string value = this.Settings.GetSetting("encrypted_refresh_token", "").ToString();
            dataTable.Rows.Add(new object[]
            {
                value
            });
            return dataTable;
        }

        /// <summary>
        /// Single-request fetch: the JSON body is converted to XML, the nodes at xpath become rows
        /// through the selectors, and the table is written once with WriteSingle.
        /// </summary>
        private void WriteTable(string url, RequestPackage r, BoxConnector.Inputs inputs, IEnumerable<Selector> sels, string xpath)
        {
            string xml = this._httpAPI.GetWithRefreshToken(url, inputs.refresh_token, TrackingInfo.Table(r.TableName, null)).ReadString(null);
            XmlNodeList source = base.DataHelper.ConvertJsonToXml(xml, null).SelectNodes(xpath);
            using (DataTable dataTable = base.DataHelper.ConvertToDataTable(source.Cast<XmlNode>(), sels, null))
            {
                r.WriteSingle(dataTable);
            }
        }

        /// <summary>
        /// Offset-paged fetch that writes each page with r.Write as it arrives. Optional arguments
        /// add a field list to each page URL, a hook that can change each page's table before it is
        /// written, and a different progress sink and cancellation test.
        /// </summary>
        private void WriteLoopedTable(string startUrl, RequestPackage r, BoxConnector.Inputs inputs, IEnumerable<Selector> sels, string fields = null, Action<DataTable> onBeforeDataTableWritten = null, IProgress prog = null, Func<bool> cancelled = null)
        {
            // Defaults let callers pass null for any optional argument; the no-op hook avoids a
            // null check per page.
            if (onBeforeDataTableWritten == null)
            {
                onBeforeDataTableWritten = BoxConnector._dummyOnBeforeDataTableWritten;
            }
            if (prog == null)
            {
                prog = r.Progress;
            }
            if (cancelled == null)
            {
                // The default cancellation test reads prog, which by this point is r.Progress
                // unless a caller supplied another sink.
                cancelled = (() => prog.Cancelled);
            }
            // text is the URL of the page being fetched; after the first page it is rebuilt from
            // startUrl plus the next offset.
            string text = startUrl;
            int num = 0;
            int num2 = 1;
            for (;;)
            {
                // The field list is appended on every pass because text is rebuilt from startUrl
                // each time, so it is never added twice.
                if (fields != null)
                {
                    if (!text.Contains("?"))
                    {
                        text = text + "?" + fields;
                    }
                    else
                    {
                        text = text + "&" + fields;
                    }
                }
                string xml = this._httpAPI.GetWithRefreshToken(text, inputs.refresh_token, TrackingInfo.Table(r.TableName, null)).ReadString(null);
                XmlDocument xmlDocument = base.DataHelper.ConvertJsonToXml(xml, null);
                XmlNodeList xmlNodeList = xmlDocument.SelectNodes("/DATA/entries");
                // Running total of entries across pages, used only for the progress message.
                num += xmlNodeList.Count;
                XmlNode xmlNode = xmlDocument.SelectSingleNode("/DATA/total_count");
                XmlNode xmlNode2 = xmlDocument.SelectSingleNode("/DATA/limit");
                XmlNode xmlNode3 = xmlDocument.SelectSingleNode("/DATA/offset");
                bool flag;
                // Paging continues only when total_count, limit and offset are all present and
                // non-empty; otherwise this page is treated as the last.
                if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText) && xmlNode2 != null && !string.IsNullOrEmpty(xmlNode2.InnerText) && xmlNode3 != null && !string.IsNullOrEmpty(xmlNode3.InnerText))
                {
                    int num3 = int.Parse(xmlNode.InnerText);
                    int num4 = int.Parse(xmlNode2.InnerText);
                    int num5 = int.Parse(xmlNode3.InnerText);
                    prog.Set(num3, num, string.Format("Retrieving page " + num2++ + " of results ({0} of approx {1})", num, num3));
                    // Next offset is offset plus limit. With total_count 2500 and limit 1000:
                    // offsets 0, 1000 and 2000 are fetched, then 3000 >= 2500 ends the loop.
                    int num6 = num5 + num4;
                    text = this.AddParameter(startUrl, "offset", num6.ToString());
                    // An empty page also ends the loop, even if total_count says more items exist.
                    flag = (num6 >= num3 || xmlNodeList.Count == 0);
                }
                else
                {
                    flag = true;
                }
                // Each page is written before the stop test, so the final page and a page fetched
                // just before cancellation are still output.
                using (DataTable dataTable = base.DataHelper.ConvertToDataTable(xmlNodeList, sels, null))
                {
                    onBeforeDataTableWritten(dataTable);
                    r.Write(dataTable);
                }
                if (cancelled() || flag)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Stream-paged event fetch: each reply gives next_stream_position, the next URL is
        /// startUrl plus stream_position, and the loop ends when a reply reports chunk_size 0,
        /// lacks either field, or progress is cancelled.
        /// </summary>
        private void WriteLoopedEventTable(string startUrl, RequestPackage r, BoxConnector.Inputs inputs, List<Selector> sels)
        {
            string text = startUrl;
            // Tracks event_id across all pages, so an event returned on more than one page is
            // written only once.
            ColumnValueChecker columnValueChecker = new ColumnValueChecker("event_id");
            int num = 1;
            // The access token is fetched once and reused for every page through
            // GetWithAccessToken, unlike the other fetches, which pass the refresh token on each
            // call.
            CachedOAuth2AccessToken currentToken = this._httpAPI.GetCurrentToken(inputs.refresh_token, true);
            bool flag;
            do
            {
                r.Progress.Set(0, 0, "Retrieving page " + num++ + " of results");
                string xml = this._httpAPI.GetWithAccessToken(text, currentToken.AccessToken, TrackingInfo.Table(r.TableName, null)).ReadString(null);
                XmlDocument xmlDocument = base.DataHelper.ConvertJsonToXml(xml, null);
                XmlNodeList xmlNodeList = xmlDocument.SelectNodes("/DATA/entries");
                List<XmlNode> list = new List<XmlNode>();
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    if (columnValueChecker.IsUnique(xmlNode))
                    {
                        list.Add(xmlNode);
                    }
                }
                XmlNode xmlNode2 = xmlDocument.SelectSingleNode("/DATA/chunk_size");
                XmlNode xmlNode3 = xmlDocument.SelectSingleNode("/DATA/next_stream_position");
                bool flag2;
                if (xmlNode2 != null && !string.IsNullOrEmpty(xmlNode2.InnerText) && xmlNode3 != null && !string.IsNullOrEmpty(xmlNode3.InnerText))
                {
                    int num2 = int.Parse(xmlNode2.InnerText);
                    string innerText = xmlNode3.InnerText;
                    // Built from startUrl each time, so only one stream_position parameter is ever
                    // present.
                    text = this.AddParameter(startUrl, "stream_position", innerText);
                    // A chunk of zero events ends the loop, after this page's unique entries have
                    // been written.
                    flag2 = (num2 == 0);
                }
                else
                {
                    flag2 = true;
                }
                // Cancellation is checked before writing, so a page fetched after cancellation is
                // dropped rather than written.
                if (r.Progress.Cancelled)
                {
                    break;
                }
                using (DataTable dataTable = base.DataHelper.ConvertToDataTable(list, sels, null))
                {
                    r.Write(dataTable);
                }
                flag = flag2;
            }
            while (!r.Progress.Cancelled && !flag);
        }

        /// <summary>
        /// Appends name=value with "?" or "&amp;" depending on whether the URL already has a query;
        /// "events?limit=5" with offset 10 gives "events?limit=5&amp;offset=10". The value is not
        /// URL-encoded.
        /// </summary>
        private string AddParameter(string url, string name, string value)
        {
            if (!url.Contains("?"))
            {
                return url + "?" + name + "=" + value;
            }
            return url + "&" + name + "=" + value;
        }

        /// <summary>
        /// Trims and upper-cases each comma-separated item and drops empty ones: " upload, ,delete
        /// " splits into " upload", " ", "delete " and becomes "UPLOAD,DELETE". Null or whitespace
        /// input gives an empty string.
        /// </summary>
        private static string TidyCommaSeparatedList(string csList)
        {
            if (string.IsNullOrWhiteSpace(csList))
            {
                return string.Empty;
            }
            IEnumerable<string> tidyValues = from value in csList.Split(new string[]
            {
                ","
            }, StringSplitOptions.RemoveEmptyEntries)
                                        select value.Trim().ToUpperInvariant() into tidyValue
                                        where tidyValue.Length > 0
                                        select tidyValue;
            return string.Join(",", tidyValues);
        }

        /// <summary>
        /// Reads the response body as a string and writes it as raw text/plain.
        /// </summary>
        private void WriteRawTableAsText(string url, RequestPackage r, BoxConnector.Inputs inputs)
        {
            string raw = this._httpAPI.GetWithRefreshToken(url, inputs.refresh_token, TrackingInfo.Table(r.TableName, null)).ReadString(null);
            r.WriteRAW(raw, "text/plain", false);
        }

        /// <summary>
        /// Converts the JSON body to XML and writes the whole document as raw XML, without
        /// selectors.
        /// </summary>
        private void WriteRawTableAsXml(string url, RequestPackage r, BoxConnector.Inputs inputs)
        {
            string xml = this._httpAPI.GetWithRefreshToken(url, inputs.refresh_token, TrackingInfo.Table(r.TableName, null)).ReadString(null);
            XmlDocument xmlDocument = base.DataHelper.ConvertJsonToXml(xml, null);
            r.WriteRAW(xmlDocument.InnerXml, RequestPackage.eCommonRawForm.XML, false);
        }

        /// <summary>
        /// Reads the response body as bytes and writes them unchanged as application/octet-stream.
        /// </summary>
        private void WriteRawTableAsBinary(string url, RequestPackage r, BoxConnector.Inputs inputs)
        {
            byte[] raw = this._httpAPI.GetWithRefreshToken(url, inputs.refresh_token, TrackingInfo.Table(r.TableName, null)).ReadBytes();
            r.WriteRAW(raw, "application/octet-stream", false);
        }

        /// <summary>
        /// Writes one status row: "OK" with an empty message on success, or "error" with the
        /// exception message. Any exception, including a denied path, is caught and reported as a
        /// row rather than thrown.
        /// </summary>
        private void DownloadFile(string url, RequestPackage r, BoxConnector.Inputs inputs, string localPath)
        {
            using (DataTable dataTable = new DataTable())
            {
                dataTable.Columns.Add("status");
                dataTable.Columns.Add("error_message");
                try
                {
                    // The path is checked before the download, so a disallowed path fails without
                    // fetching the file.
                    base.HostServices.Environment.FileSystemAccess.PathPermissionChecker.ThrowExceptionIfAccessNotAllowed(localPath);
                    byte[] contents = this._httpAPI.GetWithRefreshToken(url, inputs.refresh_token, TrackingInfo.Table(r.TableName, null)).ReadBytes();
                    // File.WriteAllBytes creates the file or overwrites an existing one at that
                    // path.
                    File.WriteAllBytes(localPath, contents);
                    dataTable.Rows.Add(new object[]
                    {
                        "OK",
                        string.Empty
                    });
                }
                catch (Exception ex)
                {
                    dataTable.Rows.Add(new object[]
                    {
                        "error",
                        ex.Message
                    });
                }
                r.WriteSingle(dataTable);
            }
        }

        /// <summary>
        /// For a column whose selector type is TIMESTAMP, returns three derived fields: a timestamp
        /// from characters 1–10 and 12–19, a date from characters 1–10 and a time from characters
        /// 12–19, skipping the separator at position 11. Other columns and unknown tables get null.
        /// </summary>
        public override string[] GetAdditionalFields(string tableName, string columnName, string qualifier)
        {
            // SingleOrDefault throws if two selectors of one table share the name and timestamp
            // type.
            if (SELS.TableToSelector.ContainsKey(tableName) && SELS.TableToSelector[tableName].SingleOrDefault((Selector x) => x.Name == columnName && x.Type == eDataType.TIMESTAMP) != null)
            {
                return new string[]
                {
                    GetAdditionalFieldsHelper.Timestamp(string.Format("left({0}, 10) & ' ' & mid({1}, 12, 8)", columnName, columnName), "YYYY-MM-DD hh:mm:ss", qualifier, columnName),
                    GetAdditionalFieldsHelper.Date(string.Format("left({0}, 10)", columnName), "YYYY-MM-DD", qualifier, columnName),
                    GetAdditionalFieldsHelper.Time(string.Format("mid({0}, 12, 8)", columnName), "hh:mm:ss", qualifier, columnName)
                };
            }
            return null;
        }

        /// <summary>
        /// Lists the OAuth URLs once each, then adds the API host if it is not already present.
        /// </summary>
        public override IRequiredPermissions GetRequiredPermissions()
        {
            string[] array = this._oauth2Implementation.GetOAuthUrls().Distinct<string>().ToArray<string>();
            return new SimpleRequiredPermissionsList(array).AddIfNotPresent(new string[]
            {
                "https://api.box.com"
            });
        }

        /// <summary>
        /// Defers to the base class; no Box-specific terms link is given.
        /// </summary>
        public override IEnumerable<UsefulLink> GetAPITermsOfUse()
        {
            return base.GetAPITermsOfUse();
        }

        public override IEnumerable<UsefulLink> GetAPIChangeLog()
        {
            return UsefulLink.Single("box blog", "https://www.box.com/blog/platform/", null);
        }

        public override IEnumerable<UsefulLink> GetAPIDocs()
        {
            return UsefulLink.Single("Box API docs", "https://developers.box.com/docs-overview/", null);
        }

        public override IEnumerable<UsefulLink> GetAPIStatusPage()
        {
            return UsefulLink.Single("Box status", "http://status.box.com/", null);
        }

        public override string GetRevokeAccessURL()
        {
            return "https://developers.box.com/oauth/";
        }

        public override string GetRSSFeedForAPI()
        {
            return "https://blog.box.com/blog/feed/";
        }

        public override ePriceBand GetPriceBand()
        {
            // Places this connector in the premium band.
            return ePriceBand.PREMIUM;
        }

        private ParameterSimple pFileId;

        private ParameterSimple pLocalPath;

        private ParameterSimple pQuery;

        private ParameterSimple pFileExtensions;

        private ParameterSimple pRecurseDepth;

        private ParameterSimple pEEType;

        private ParameterSimple pEECreatedAfter;

        private ParameterSimple pEECreatedBefore;

        private ParameterSimple pCustomRequestUrl;

        private ParameterSimple pCollaborationFolderId;

        private ParameterOAuth2Token _pOauthToken;

        private IOAuth2ImplementationRefreshToken _oauth2Implementation;

        private IOAuth2WithRefreshTokenAPIHelper _httpAPI;

        /// <summary>
        /// Page sizes sent as the limit parameter: 1000 for folder items, users and trash, 800 for
        /// user events, 500 for enterprise events, 200 for search.
        /// </summary>
        private static readonly int MaxGeneralLimit = 1000;

        private static readonly int MaxUserEventsLimit = 800;

        private static readonly int MaxEnterpriseEventsLimit = 500;

        private static readonly int MaxSearchLimit = 200;

        /// <summary>
        /// Shared no-op used when WriteLoopedTable gets no hook, so the page loop can call it
        /// without a null check.
        /// </summary>
        private static readonly Action<DataTable> _dummyOnBeforeDataTableWritten = delegate (DataTable dt)
        {
        };

        /// <summary>
        /// Ends with a slash, so CustomRequest can join it directly to the stripped URL part.
        /// </summary>
        private static readonly string ROOT_URL = "https://api.box.com/2.0/";

        /// <summary>
        /// Per-request copy of parameter values, filled inside the validation callback in
        /// onRequestTable and passed to every fetch method.
        /// </summary>
        private class Inputs
        {
            internal string folderId;

            internal string fileId;

            internal string localPath;

            internal string query;

            internal string fileExtensions;

            internal string refresh_token;

            /// <summary>
            /// Nullable so an unset value can be told apart; onRequestTable replaces null with 1
            /// before the recursion reads it.
            /// </summary>
            internal int? recurseDepth;

            internal string eeType;

            internal DateTime? eeCreatedAfter;

            internal DateTime? eeCreatedBefore;

            internal string urlPartAfterRootUrl;

            internal string collaborationFolderId;
        }
    }
}
