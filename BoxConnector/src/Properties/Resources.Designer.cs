namespace BoxConnector
{
    /// <summary>
    /// The strings of Properties/Resources.resx: the names of the tables the connector defines.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("BoxConnector.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>"ListFilesAndFolders"</summary>
        internal static string Table_Box_folderItems => ResourceManager.GetString("Table_Box_folderItems", Culture);

        /// <summary>"FolderInfo"</summary>
        internal static string Table_Box_folderInfo => ResourceManager.GetString("Table_Box_folderInfo", Culture);

        /// <summary>"Collaborations"</summary>
        internal static string Table_Box_folderCollaborations => ResourceManager.GetString("Table_Box_folderCollaborations", Culture);

        /// <summary>"FileInfo"</summary>
        internal static string Table_Box_fileInfo => ResourceManager.GetString("Table_Box_fileInfo", Culture);

        /// <summary>"FileVersions"</summary>
        internal static string Table_Box_fileVersions => ResourceManager.GetString("Table_Box_fileVersions", Culture);

        /// <summary>"FileComments"</summary>
        internal static string Table_Box_fileComments => ResourceManager.GetString("Table_Box_fileComments", Culture);

        /// <summary>"FileTasks"</summary>
        internal static string Table_Box_fileTasks => ResourceManager.GetString("Table_Box_fileTasks", Culture);

        /// <summary>"UserEvents"</summary>
        internal static string Table_Box_userEvents => ResourceManager.GetString("Table_Box_userEvents", Culture);

        /// <summary>"EnterpriseEvents"</summary>
        internal static string Table_Box_enterpriseEvents => ResourceManager.GetString("Table_Box_enterpriseEvents", Culture);

        /// <summary>"Search"</summary>
        internal static string Table_Box_searchResults => ResourceManager.GetString("Table_Box_searchResults", Culture);

        /// <summary>"Users"</summary>
        internal static string Table_Box_users => ResourceManager.GetString("Table_Box_users", Culture);

        /// <summary>"Groups"</summary>
        internal static string Table_Box_groups => ResourceManager.GetString("Table_Box_groups", Culture);

        /// <summary>"Trash"</summary>
        internal static string Table_Box_trashItems => ResourceManager.GetString("Table_Box_trashItems", Culture);
    }
}
