/*
 * Classifies the current process environment: which build server the machine belongs to, judged by
 * matching the lowercased machine name against fixed name lists, and whether the OS is Windows or
 * Unix-like. On Windows it can also test the OS caption read through a WMI query, which is run on
 * first use and cached in a static field.
 */
using System;
using System.Linq;
using System.Management;

namespace Common
{
    public static class EnvironmentHelper
    {
        #region public ============================ types ========================================
        /// <summary>
        /// Result of RunningOn; Other covers any machine matched by neither name list.
        /// </summary>
        public enum eWhere
        {
            Jenkins,
            TeamCity,
            Other
        }
        #endregion ================================= types ========================================

        /// <summary>
        /// Jenkins is tested before TeamCity, so a machine name that satisfies both checks is
        /// reported as Jenkins.
        /// </summary>
        public static eWhere RunningOn()
        {
            if (IsRunningOnJenkins)
            {
                return eWhere.Jenkins;
            }
            else if (IsRunningOnTeamCity)
            {
                return eWhere.TeamCity;
            }
            else
            {
                return eWhere.Other;
            }
        }

        public static bool IsRunningOnTeamCity
        {
            get
            {
                // Exact match only: the lowercased machine name must equal a list entry in full.
                return _tcMachineNames.Contains(Environment.MachineName.ToLowerInvariant());
            }
        }

        public static bool IsRunningOnJenkins
        {
            get
            {
                // Substring match: for example a machine named "CICentral-07" lowercases to
                // "cicentral-07", which contains "cicentral", so it counts as Jenkins.
                return _jenkinsMachineNames.Any(Environment.MachineName.ToLowerInvariant().Contains);
            }
        }

        public static bool IsWindows
        {
            get
            {
                return Environment.OSVersion.Platform == PlatformID.Win32NT;
            }
        }

        public static bool IsLinux
        {
            get
            {
                // MacOSX, Unix and the raw value 128 all yield true; every other platform value
                // yields false.
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.MacOSX:
                    case PlatformID.Unix:
                    case (PlatformID)128:
                        return true;
                    default:
                        return false;
                }
            }
        }

        #region private ============================ methods ======================================

        #region private ============================ members ======================================
        /// <summary>
        /// Null means the WMI query has not yet produced a caption; OSName fills it in.
        /// </summary>
        private static string _osName;
        #endregion =============================== members ======================================
        #endregion =============================== methods ======================================

        #region private ============================ properties ===================================
        /// <summary>
        /// Entries are compared against the lowercased machine name, so they must be written in
        /// lowercase to ever match.
        /// </summary>
        private static readonly string[] _tcMachineNames = { "rd-bap-tc10" };
        private static readonly string[] _jenkinsMachineNames = { "cicentral", "ciwtk", "cisystemtest", "zconcat", "citrunk" };

        private static string OSName
        {
            get
            {
                if (_osName == null)
                {
                    // Seeded before the query so that, if the query throws, the cached value stays
                    // "Unknown" and later reads do not query again.
                    _osName = "Unknown";

                    try
                    {
                        // Takes the Caption of the first Win32_OperatingSystem instance, or null
                        // if there is none or the caption is not a string.
                        _osName = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem")
                            .Get()
                            .OfType<ManagementObject>()
                            .Select(x => x.GetPropertyValue("Caption"))
                            .FirstOrDefault() as string;
                    }
                    catch (Exception)
                    {
                    }
                }

                return _osName;
            }
        }

        public static bool IsWinServer2012R2
        {
            get
            {
                // Substring test on the cached caption; the first read of either OS check triggers
                // the WMI query.
                return OSName.Contains("2012 R2");
            }
        }

        public static bool IsWin81
        {
            get
            {
                return OSName.Contains("8.1");
            }
        }

        #endregion ============================= properties ===================================

    }
}
